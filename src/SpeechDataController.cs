using UnityEngine;

using MoPhoGames.USpeak.Interface;
using MoPhoGames.USpeak.Core;

/// <summary>
/// Voice chat object for one player. It relays USpeak audio and codec settings through this
/// NetworkView's RPCs.
/// </summary>
public class SpeechDataController : MonoBehaviour, ISpeechDataHandler {
	
	private Player player;
	private Team receivingTeam = Team.NoTeam;
	NetworkViewID playerID;
	
	public Player Player
	{
		get
		{
			return player;
		}
	}
	
	int initdata;
	public int InitData
	{ get { return initdata; } }
	
	
	public Team ReceivingTeam
	{
		get { return receivingTeam; }
	}
	
	bool mute = false;
	public bool Mute { get { return mute; } }
	
	bool initialized = false;
	
	USpeaker speaker;
	
	HUD hud;
	
	// Use this for initialization
	void Start () {
		speaker = USpeaker.Get(this);
		
		// On the owner, Player.Start calls InitVoiceChat right after spawning, before this Start
		// runs, so player is already set there.
		if(player != null && player.isControllingPlayer == true)
		{
			receivingTeam = Team.NoTeam;

			GameController gc = MonoBehaviourSingleton<GameController>.Instance;
			UpdateSettings(gc);
			

			//In the Start() its fine to just send it all here, once during init
			networkView.RPC("InitVoiceChat", RPCMode.OthersBuffered, player.PlayerID);
		}
		
		hud = FindObjectOfType(typeof(HUD)) as HUD;
		// A HUD must exist in the scene, or this call throws.
		hud.UpdateVoiceTex();
	}

	public void UpdateSettings( )
	{
		UpdateSettings (MonoBehaviourSingleton<GameController>.Instance);
	}
	
	private void UpdateSettings( GameController gc )
	{
			
		speaker.SpeakerVolume = gc.VCVolume;
		speaker.BandwidthMode = gc.VCBandMode;
		speaker.VolumeThreshold = gc.VCVolumeThreshold;
		
		//Now find the talk controller and set the mode to toggle if needed...
		
		SpeechTalkController stc = gameObject.GetComponent(typeof(SpeechTalkController)) as SpeechTalkController;
		if( stc != null )
		{
			if( gc.VCPushToTalk == true )
			{
				// Push to talk maps to ToggleMode 0, and anything else maps to 1.
				stc.ToggleMode = 0;
			} else {
				stc.ToggleMode = 1;
			}
			
			
		}
	}

	void Update()
	{
		if(Network.isServer == true)
		{
			return;
		}
		
		// Remote copies can arrive before their Player is registered. The lookup is retried every
		// frame, and a warning is logged each time it fails.
		if(player == null)
		{
			player = MonoBehaviourSingleton<GameController>.Instance.LookUpPlayer(playerID);
			if(player != null)
			{
				transform.parent = player.gameObject.transform;	
				receivingTeam = Team.NoTeam;
				//Update hud...
				hud.UpdateVoiceTex();		
			} else {
				Debug.LogWarning("Warning, could not locate Voice Controllers player: " + playerID);
				return;
			}
		}
		
		if(Input.GetButtonUp("MuteVoice"))
		{	//Is our mute button pressed?
			// Mute is toggled on release. It stops both sending in USpeakOnSerializeAudio and
			// playback in ReceiveAudioData.
			mute = !mute;
			hud.UpdateVoiceTex();
		}
		
		if(player.isControllingPlayer == true && (Input.GetButtonUp("VoiceChatChanel") == true))
		{
			// The channel flips between everyone (NoTeam) and the player's own team.
			if(receivingTeam == Team.NoTeam)
			{
				receivingTeam = player.team;
				hud.UpdateVoiceTex();
				
			} else {
				receivingTeam = Team.NoTeam;
				hud.UpdateVoiceTex();
			}
			
		}
	}

	public void USpeakOnSerializeAudio(byte[] data)
	{
		if(player != null && !mute)
		{
			// Sent to all, the sender included. ReceiveAudioData decides who plays it.
			networkView.RPC("ReceiveAudioData",RPCMode.All, data,(int)receivingTeam);
		}
	}
	
	public void USpeakInitializeSettings(int data)
	{
		// Buffered so late joiners also receive the codec settings.
		networkView.RPC("InitVoiceChatData",RPCMode.AllBuffered,data);
		initdata = data;
		initialized = true;
	}
	
	[RPC]
	public void ReceiveAudioData(byte[] data, int iteam)
	{
		if(Network.isServer || mute)
		{
			return;
		}
		
		Team tm = (Team)iteam;
		
		if(MonoBehaviourSingleton<ClientController>.Instance.localPlayer != null)
		{
			// Audio plays only when it is addressed to everyone or to the local player's team.
			// Nothing plays until the local player is known.
			if(tm == Team.NoTeam || tm == MonoBehaviourSingleton<ClientController>.Instance.localPlayer.team)
			{
				speaker.ReceiveAudio(data);
			}
		}
	}
	
	[RPC]
	public void InitVoiceChatData(int data, NetworkMessageInfo info) {
		
		//We need to save this value, but only get it a single time, pass in the Network ID of the caller
		if ( speaker == null )
		{
			speaker = USpeaker.Get(this);
		}
		
		// Only the first settings are applied, and later calls are ignored.
		if(!initialized)
		{
			speaker.InitializeSettings(data);
			initdata = data;
			initialized = true;
		}
	}
	

	/// <summary>
	/// Initializes the voice chat for the player with the given network ID.
	/// </summary>
	[RPC]
	public void InitVoiceChat(NetworkViewID a_playerID) {
		
		player = MonoBehaviourSingleton<GameController>.Instance.LookUpPlayer(a_playerID);
		playerID = a_playerID;
		speaker = USpeaker.Get(this);
		
		if(player != null) {
			
			transform.parent = player.gameObject.transform;	
			receivingTeam = Team.NoTeam;
			
			//Set the proper speaker mode
			if(player.isControllingPlayer == false)
			{
				// The speaker mode follows ownership: Local for the controlling player, Remote for
				// everyone else.
				speaker.SpeakerMode = SpeakerMode.Remote;
			} else {
				speaker.SpeakerMode = SpeakerMode.Local;
			}
				
		} else {
			//Must be remote player cound't located, default to remote and look again later
			speaker.SpeakerMode = SpeakerMode.Remote;
			Debug.LogWarning("Could Not find player who owns this Speaker." + playerID + ", Will try again later.");
		}
		
		//Update hud...
		if ( hud == null ) {
			hud = FindObjectOfType(typeof(HUD)) as HUD;
		}
		hud.UpdateVoiceTex();	
		
	}
}
