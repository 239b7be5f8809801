/*
 * Plays a randomly chosen cheering clip. Start makes sure an AudioSource exists, registers it with
 * AudioController and sets its volume from GameController's SFX volume.
 */
using UnityEngine;

public class CheeringEffect : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip[] clips;


	void Start ()
    {
        // The check and all playback go through the audio component shortcut, which is the
        // AudioSource on this GameObject.
        if (audio == null)
        {
            Debug.LogWarning("No audio source attached to cheering Effect. Adding one.");
	        gameObject.AddComponent<AudioSource>();
            audio.loop = false;
        }
        MonoBehaviourSingleton<AudioController>.Instance.AddSFXSource(audio);
        audio.volume = MonoBehaviourSingleton<GameController>.Instance.SFXVolume;
	}
	
    public void PlayCheering()
    {
        if (audio != null && clips != null && clips.Length > 0)
        {
            // The integer overload excludes the upper bound, so 3 clips give an index of 0, 1 or
            // 2.
            int rndIdx = Random.Range(0, clips.Length);
            audio.PlayOneShot(clips[rndIdx]);
        }
    }
}
