/*
 * Plays one of three named legacy Animation clips on this object: melee, win or recoil. Each one
 * becomes the default clip before it is played.
 */
using UnityEngine;

public class FirstPersonMesh : MonoBehaviour
{
    public void Melee()
    {
        animation.clip = animation.GetClip("melee");
        animation.Play();
    }

    public void Victory()
    {
        animation.clip = animation.GetClip("win");
        animation.Play();
    }

    public void SwapShot()
    {
        animation.clip = animation.GetClip("recoil");
        animation.Play();
    }

}
