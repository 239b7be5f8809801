/*
 * Binds the settings widgets to values held by GameController. Start copies the current values
 * into the widgets and turns stored ranges into 0 to 1 slider positions. The Update callbacks
 * reverse that mapping and write back to GameController, and some also push the new value to the
 * audio controller or USpeaker at once. Apply validates and saves the settings, refreshes the
 * volumes and, during play, has every avatar and every player's voice chat controller reload them.
 * Widget references left unassigned are skipped.
 */
using UnityEngine;
using System.Collections;

public class UISettingsPanel : MonoBehaviour 
{
	// references -------------------------------------------
	public UIToggle gibs;
	public UIToggle invertX;
	public UIToggle invertY;
	public UISlider mouseSensitivity;
	public UISlider musicVolume;
	public UISlider sfxVolume;
	public UISlider announcementVolume;
	public UIToggle pushToTalk;
	public UIToggle VolumeActivation;
	public UIPopupList bandModeList;
	public UIPopupList microphoneList;
	public UISlider localGain;
	public UISlider remoteGain;
	public UISlider voiceVolume;
	public UISlider volumeActivationLevel;
	private void Start ( ) {
		if (gibs) {
			gibs.value = GameController.Instance.GibsEnabled;
		}
		if (invertX) {
			// InvertX is stored as a sign: positive means not inverted, so a value of zero or
			// below shows as checked.
			if (GameController.Instance.InvertX > 0) {
				invertX.value = false;
			} else {
				invertX.value = true;
			}
		}
		if (invertY) {
			if (GameController.Instance.InvertY > 0) {
				invertY.value = false;
			} else {
				invertY.value = true;
			}
		}
		if (mouseSensitivity) {
			// Maps the stored value into 0 to 1: with a minimum of 1 and a range of 9, a
			// sensitivity of 5.5 gives 0.5.
			mouseSensitivity.value = (GameController.Instance.MouseSensitivity - GameController.Settings.mouseSensitivityMin) / GameController.Settings.mouseSensitivityRange;
		}
		if (musicVolume) {
			musicVolume.value = GameController.Instance.MusicVolume;
		}
		if (sfxVolume) {
			sfxVolume.value = GameController.Instance.SFXVolume;
		}
		if (announcementVolume) {
			announcementVolume.value = GameController.Instance.AnnouncementVolume;
		}
		if ( pushToTalk ) {
			pushToTalk.value = GameController.Instance.VCPushToTalk;
		}
		if ( VolumeActivation ) {
			VolumeActivation.value = GameController.Instance.VCVolumeActivated;
		}
		if (bandModeList) {
			// The popup shows the enum name, which UpdateVCBandMode matches back by name.
			bandModeList.value = GameController.Instance.VCBandMode.ToString();
		}
		if (microphoneList != null) {
			// The list is rebuilt from the current devices; the stored index is used if it is in
			// range, otherwise the first device, and with no devices the value is left as is.
			microphoneList.items.Clear();
			for(int i = 0; i < Microphone.devices.Length; i++) {
				microphoneList.items.Add(Microphone.devices[i]);
			}
			if (GameController.Instance.VCMicrophone < Microphone.devices.Length && GameController.Instance.VCMicrophone >= 0) {
				microphoneList.value = Microphone.devices[GameController.Instance.VCMicrophone];
			} else if (Microphone.devices.Length > 0) {
				microphoneList.value = Microphone.devices[0];
			}
		}
		if (localGain) {
			// Gains are stored from zero upward, so the slider shows gain divided by range; a gain
			// of half the range shows 0.5.
			localGain.value = GameController.Instance.VCLocalGain / GameController.Settings.vcGainRange;
		}
		if (remoteGain) {
			remoteGain.value = GameController.Instance.VCRemoteGain / GameController.Settings.vcGainRange;
		}
		if (voiceVolume) {
			voiceVolume.value = GameController.Instance.VCVolume;
		}
		if (volumeActivationLevel) {
			// Same mapping as mouse sensitivity: the threshold minus its minimum, divided by the
			// range.
			volumeActivationLevel.value = (GameController.Instance.VCVolumeThreshold - GameController.Settings.vcVolumeThresholdMin) / GameController.Settings.vcVolumeThresholdRange;
		}
	}
	
	public void Apply ( ) {
		// Validation runs before saving, so only validated values reach storage.
		GameController.Instance.ValidateSettings();
		GameController.Instance.SaveSettings();
		
		PropergateVolumeSettings();

		// if playing, need to update the avatars for the other players to see
		if (NetworkController.Instance.netState == NetState.Playing) {
			ArrayList myAvatars = GameController.Instance.GetAvatars();
			if (myAvatars != null && myAvatars.Count > 0) {
				foreach (Avatar avatar in myAvatars) {
					avatar.UpdateSettings();
				}
			}
			
			// Update the locally controlled player's VC manager, if it exists, with this settings object
			ArrayList myPlayers = GameController.Instance.GetPlayers();
			if (myPlayers != null && myPlayers.Count > 0) {
				foreach (Player player in myPlayers) {
					if (player != null && player.VoiceChatController != null) {
						player.VoiceChatController.UpdateSettings();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Slider changes are heard at once but are stored only when Apply saves them.
	/// </summary>
	public void UpdateMusicVolue(float volume) {
		GameController.Instance.MusicVolume = volume;
		PropergateVolumeSettings();
	}
	
	public void UpdateSFXVolue(float volume) {
		GameController.Instance.SFXVolume = volume;
		PropergateVolumeSettings();
	}
	
	public void UpdateAnnouncementVolume(float volume) {
		GameController.Instance.AnnouncementVolume = volume;
		PropergateVolumeSettings();
	}
	
	private void PropergateVolumeSettings () {
		AudioController audioController = FindObjectOfType<AudioController>();
		if (audioController != null) {
			audioController.UpdateVolume();
		}
	}

	public void UpdateMouseSensitivity(float sensitivity) {
		// Reverses the mapping in Start: slider 0 gives the minimum and slider 1 gives the minimum
		// plus the range.
		GameController.Instance.MouseSensitivity = GameController.Settings.mouseSensitivityRange * sensitivity + GameController.Settings.mouseSensitivityMin;
	}
	
	public void UpdateMouseInvertX(bool invert) {
		// -1 flips the mouse axis and 1 leaves it as is, matching the sign check in Start.
		if (invert) {
			GameController.Instance.InvertX = -1.0f;
		} else {
			GameController.Instance.InvertX = 1.0f;
		}
	}
	
	public void UpdateMouseInvertY(bool invert) {
		if (invert) {
			GameController.Instance.InvertY = -1.0f;
		} else {
			GameController.Instance.InvertY = 1.0f;
		}
	}
	
	public void UpdateEnableGibs(bool enabled) {
		GameController.Instance.GibsEnabled = enabled;	
	}
	
	public void UpdateVCVolume(float volume) {
		GameController.Instance.VCVolume = volume;
	}
	
	public void UpdateVCLocalGain(float gain) {
		// Also sent straight to USpeaker so the change takes effect before Apply.
		GameController.Instance.VCLocalGain = GameController.Settings.vcGainRange * gain;
		USpeaker.LocalGain = GameController.Instance.VCLocalGain;
	}
	
	public void UpdateVCRemoteGain(float gain) {
		GameController.Instance.VCRemoteGain = GameController.Settings.vcGainRange * gain;
		USpeaker.RemoteGain = GameController.Instance.VCRemoteGain;
	}
	
	public void UpdateVCVolumeActivated(bool active) {
		GameController.Instance.VCVolumeActivated = active;
	}
	
	public void UpdateVCVolumeThreshold(float volume) {
		// Maps slider 0 to 1 onto the minimum up to the minimum plus the range, the reverse of
		// Start.
		GameController.Instance.VCVolumeThreshold = GameController.Settings.vcVolumeThresholdRange*volume + GameController.Settings.vcVolumeThresholdMin;
	}
	
	public void UpdateVCPushToTalk(bool active) {
		GameController.Instance.VCPushToTalk = active;
	}
	
	/// <summary>
	/// Matched against the enum names; an unknown string logs a warning and leaves the mode
	/// unchanged.
	/// </summary>
	public void UpdateVCBandMode( string value ) {
		if (value == BandMode.Narrow.ToString()) {
			GameController.Instance.VCBandMode = BandMode.Narrow;
		} else if (value == BandMode.Wide.ToString()) {
			GameController.Instance.VCBandMode = BandMode.Wide;
		} else if (value == BandMode.UltraWide.ToString()) {
			GameController.Instance.VCBandMode = BandMode.UltraWide;
		} else {
			Debug.LogWarning("Invalid band mode String: " + value.ToString());
		}
	}
	
	public void UpdateVCMicrophone(string value) {
		// Finds the device index by name and uses the first match; an unknown name leaves
		// VCMicrophone unchanged.
		for(int i = 0; i < Microphone.devices.Length; i++) {
			if (Microphone.devices[i] == value) {
				GameController.Instance.VCMicrophone = i;
				if (GameController.Instance.VCMicrophone < Microphone.devices.Length) {
					USpeaker.SetInputDevice(GameController.Instance.VCMicrophone);
				}
				return;
			}
		}
	}
}
