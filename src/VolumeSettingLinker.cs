/*
 * Registers this object's AudioSources with the scene's AudioController at Start, or its
 * UIPlaySound components when linkMenuSFX is set, and sets each one's volume to GameController's
 * SFX volume. OnDestroy searches again and unregisters the same kind. Passing true to
 * GetComponentsInChildren includes inactive children, so disabled sources are covered too.
 */
using UnityEngine;

public class VolumeSettingLinker : MonoBehaviour {
	
	/// <summary>
	/// Read in both Start and OnDestroy; if it changed in between, OnDestroy would unregister the
	/// other kind of component.
	/// </summary>
	public bool linkMenuSFX = false;
	
	void Start () 
	{
		AudioController audioController = FindObjectOfType(typeof(AudioController)) as AudioController;
		
		if(!linkMenuSFX)
		{
			AudioSource[] audioSources = gameObject.GetComponentsInChildren<AudioSource>(true);
			
			// Without an AudioController, nothing is registered and volumes are left as they are.
			if(audioController != null && audioSources != null && audioSources.Length > 0)
			{
				foreach(AudioSource audioSource in audioSources)
				{
					audioSource.volume = GameController.Instance.SFXVolume;
					audioController.AddSFXSource(audioSource);
				}
			}
		}
		else
		{
			UIPlaySound[] uiPlaySounds = gameObject.GetComponentsInChildren<UIPlaySound>(true);
			
			if(audioController != null && uiPlaySounds != null && uiPlaySounds.Length > 0)
			{
				foreach(UIPlaySound uiPlaySound in uiPlaySounds)
				{
					uiPlaySound.volume = GameController.Instance.SFXVolume;
					audioController.AddMenuSFXSource(uiPlaySound);
				}
			}
		}
	}
	
	void OnDestroy()
	{
		AudioController audioController = FindObjectOfType(typeof(AudioController)) as AudioController;
		
		if(!linkMenuSFX)
		{
			// A fresh search, so it covers children present at destroy time rather than the exact
			// set registered at Start.
			AudioSource[] audioSources = gameObject.GetComponentsInChildren<AudioSource>(true);
		
			if(audioController != null && audioSources != null && audioSources.Length > 0)
			{
				foreach(AudioSource audioSource in audioSources)
				{
					audioController.RemoveSFXSource(audioSource);
				}
			}
		}
		else
		{
			UIPlaySound[] uiPlaySounds = gameObject.GetComponentsInChildren<UIPlaySound>(true);
			
			if(audioController != null && uiPlaySounds != null && uiPlaySounds.Length > 0)
			{
				foreach(UIPlaySound uiPlaySound in uiPlaySounds)
				{
					audioController.RemoveMenuSFXSource(uiPlaySound);
				}
			}
		}
	}
}
