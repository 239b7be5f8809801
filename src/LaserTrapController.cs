/*
 * Plays the trap animation and a one-shot sound when an avatar or missile enters. At start it sets
 * its audio source to the SFX volume and registers it with the audio controller.
 */
using UnityEngine;

public class LaserTrapController : MonoBehaviour 
{
	Animator animator;
	public AudioClip soundEffect;
	
	public string animationTriggerName = "LaserTrapTriggered";

	// Use this for initialization
	void Start () 
	{
		animator = this.gameObject.GetComponent<Animator>();
		if(this.audio != null)
		{
			this.audio.volume = MonoBehaviourSingleton<GameController>.Instance.SFXVolume;
			AudioController audioCon = FindObjectOfType(typeof(AudioController)) as AudioController;
			if(audioCon != null)
			{
				audioCon.AddSFXSource(this.audio);
			}
		}
	}
	
	void OnTriggerEnter(Collider other) 
	{
		Avatar avatar = other.collider.gameObject.GetComponent<Avatar>();	
		MissileScript missileScript = other.collider.gameObject.GetComponent<MissileScript>();
		
		if( avatar || missileScript )
		{
			if (animator != null)
			{
				// Skips the trigger while layer 0 is already in the triggered state, so repeated
				// entries don't restart the animation or stack sounds.
				if(!animator.GetCurrentAnimatorStateInfo(0).IsName("Laser Trap Triggered"))
				{
					animator.SetTrigger(animationTriggerName);
					if(this.audio != null)
					{
						this.audio.PlayOneShot(soundEffect);
					}
				}
			}
		}
	}
}
