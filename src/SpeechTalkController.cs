using UnityEngine;
using MoPhoGames.USpeak.Core.DLL;
using MoPhoGames.USpeak.Core;
using MoPhoGames.USpeak.Interface;

[AddComponentMenu("USpeak/CI Custom Talk Controller")]
public class SpeechTalkController : MonoBehaviour, IUSpeakTalkController
{
	//The key used to start sending voice data.
	[HideInInspector]
	[SerializeField]
	public KeyCode TriggerKey;
	[HideInInspector]
	[SerializeField]
	public int ToggleMode = 0;
	/// <summary>
	/// Holds the toggled state between calls.
	/// </summary>
	private bool val;
	public void OnInspectorGUI()
	{
	}
	
	//Called to determine whether voice data should be sent or not.
	public bool ShouldSend(){
		// Mode 0 sends only while the button is held. Any other value flips sending on each press,
		// so a second call in the same frame flips it back.
		if (ToggleMode == 0) val = Input.GetButton("PushToTalk");
		else if (Input.GetButtonDown("PushToTalk")) val = !val;
		return val;
	}
}
