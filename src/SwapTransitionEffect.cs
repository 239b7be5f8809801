/*
 * Fires the "Swapped" trigger on an Animator. Start fills in the sprite and animator from this
 * GameObject when they are unassigned, so Play needs Start to have run or animator to be set.
 */
using UnityEngine;

public class SwapTransitionEffect : MonoBehaviour
{
    public SpriteRenderer sprite;
    public Animator animator;

    void Start()
    {
        if (sprite == null)
        {
            sprite = gameObject.GetComponent<SpriteRenderer>();
        }

        if (animator == null)
        {
            animator = gameObject.GetComponent<Animator>();
        }
    }

    void Update()
    {
    }

    public void Play()
    {
        animator.SetTrigger("Swapped");
    }
}
