using UnityEngine;


//This class represents a player in our game 
public class Player : MonoBehaviour
{
	public GameObject voiceChatPrefab;
	
	private NetworkController netController;
	private GameController gameController;
	private MenuController menuController;
	
	
	private SpeechDataController voiceChatController;
	private Avatar avatar;
	
	[HideInInspector]
	public bool isControllingPlayer = true;
	
	//The players name
	private string playerName = "New Player";
	
	//The current Players ping in milliseconds
	private int pingTime = 0;
	
	[HideInInspector]
	public PlayerState playerState;
	
	[HideInInspector]
	public NetworkPlayer netPlayer;
	
	[HideInInspector]
	public GameStats statistics = new GameStats();
	
	//How many consecutive times this player scored
	private int consecutiveScores;
		
	[HideInInspector]
	//The team of the current player
	public Team team;
	
	//How many continuous update loops this player has had a high ping for
	private int consecutiveHighPings;
	
	//Whether the current player is dead or not...true if dead
	private bool dead = false;
	
	//Weather the player is zoomed in or not
	private bool zoomed = false;
	
	//Watch if we are holding (true = hold to zoom) the button or not (false = toggle zoom)
	private bool holdToZoom = true;
	
	// Use this for initialization
	private void Start ()
	{
		netController = MonoBehaviourSingleton<NetworkController>.Instance;
		gameController = MonoBehaviourSingleton<GameController>.Instance;
		menuController = MonoBehaviourSingleton<MenuController>.Instance;
		
		holdToZoom = gameController.HoldToZoom;
				
		if ( isControllingPlayer == true ) {
			if( Network.isClient ) {
				gameController.DisableDeathCamera();
			}
		}
		
		//This is important! If we are owning this player, we must ask the server to make a new voice chat object for us
		if (isControllingPlayer == true)
		{
			// Only the owning player creates a voice chat object, and it is spawned across the
			// network. Parenting it here means it is destroyed along with this player.
			GameObject vcgo = Network.Instantiate(voiceChatPrefab, Vector3.zero, Quaternion.identity, 0) as GameObject;
			vcgo.transform.parent = transform;
			
			// The component may be missing from the prefab, so voice chat setup is skipped when it
			// is not found.
			voiceChatController = vcgo.GetComponent(typeof(SpeechDataController)) as SpeechDataController;
			if( voiceChatController ) {
				voiceChatController.InitVoiceChat(this.PlayerID);
			}
		}
	}
	
	//Update is called once per frame
	private void Update ()
	{
		
		
		// Input is read only for the local, living player while no victory has been declared and
		// no menu is open.
		if((dead == false)&&(gameController.LevelController.Victory == false)&&(isControllingPlayer == true)&&(menuController.MenuState == MenuState.None))
		{
			//Do input handling, movement, etc...
			HandleInput();
		}
		
		//if this is the local player on a client and not dead, send the avatar's state on
		if((avatar != null)&&(Network.isClient == true)&&(isControllingPlayer == true)&&(dead == false))
		{

			// Only clients stream their own avatar's state, so the server never sends state from
			// here.
			avatar.SendStateUpdate(PlayerID);
		}
	}
	
	/// <summary>
	/// Unity calls OnApplicationQuit before it destroys and disables objects on exit. This flag
	/// silences the errors below during a normal shutdown.
	/// </summary>
	bool isQuitting = false;
	
	void OnApplicationQuit() {
		isQuitting = true;	
	}
	
	//Game Object Lifetime Methods
	void OnDestroy() {
		if(isControllingPlayer == true && isQuitting == false)
		{
			Debug.LogError("Local Player has been destoryed!!");
		}
	}
	
	void OnDisable()
	{
		if(isControllingPlayer == true && isQuitting == false)
		{
			Debug.Break();
			Debug.LogError("The player should not be disabled, except when the game is quiting!");
		}
	}
	
	public void PushPlayerStatsToGA()
	{
		//Only push stats when this is the local player
		if(isControllingPlayer == false)
		{
			return;
		}
		
	}
	
	public void RestartGame()
	{
		// Stats are pushed before the counters below are zeroed, so the push sees the finished
		// game's values.
		PushPlayerStatsToGA();
		statistics.Deaths = 0;
		statistics.Swappee = 0;
		statistics.Intercepts = 0;
		statistics.StolenVirus = 0;
		statistics.Swapper = 0;
		statistics.TimesScored = 0;
		// Avatar must be set by now, or this call throws.
		this.Avatar.RestartGame();
	}
	
	private void HandleInput()
	{
		if ((avatar == null)||(dead))
		{
			return;//Nothing to see here!
		}

		//We have avatar input and updates here
		avatar.TakeInput();
		
		//Try to zoom
		if ( holdToZoom == true ) {
			//Test for hold to zoom
			if ( Input.GetButton("Zoom") )
			{	//If we are holding down the zoom key, then all good
				Zoomed = true;
				// In hold mode the field of view is reapplied every frame the button is held.
				// Letting go restores it on the next frame.
				gameController.MainCamera.camera.fieldOfView = gameController.zoomedFOV;
			} else {
				Zoomed = false;
				gameController.MainCamera.camera.fieldOfView = gameController.normalFOV;
			}
		} else {
			// Toggle mode reacts only on release, so one press flips the zoom exactly once.
			if( Input.GetButtonUp("Zoom") ) {
				//They have toggled zoom, so turn it on if it is off, or off if it is on
				if ( Zoomed == true )
				{
					Zoomed = false;
					gameController.MainCamera.camera.fieldOfView = gameController.normalFOV;
				} else {
					Zoomed = true;
					gameController.MainCamera.camera.fieldOfView = gameController.zoomedFOV;
				}
			}
		}
	}
	
	//Used from outside of this script to call for one of our players to play a swapped SFX for our avatar
	public void PlaySwapedSFX()
	{
		if ( ( isControllingPlayer == true ) && ( avatar != null ) ) {
			avatar.PlaySwapedSFX();
		}
	}
	
	//Gets the Network ID of this player object
    public NetworkViewID PlayerID
    {
        get
        {
            // The player's ID is its NetworkView's view ID. The server assigns it right after
            // spawning.
            return networkView.viewID;
        }
        set
        {
            networkView.viewID = value;
        }
    }

	public SpeechDataController VoiceChatController {
		get {
			return voiceChatController;
		}
	}
	
	//Gets or sets the avatar of this player
	public Avatar Avatar
	{
		get
		{
			return avatar;
		}
		set
		{
			// A null avatar is still stored; only an error is logged.
			avatar = value;
			
			if (avatar != null)
			{
				avatar.SetTeamColour(team, isControllingPlayer);
				avatar.SetCorrectVirusHoldingHand(this);
				
				if (isControllingPlayer == true)
				{	
					if(MonoBehaviourSingleton<GameController>.Instance.MainCamera != null)
					{
						//Aim the camera at our avatar
						CameraController cc = MonoBehaviourSingleton<GameController>.Instance.MainCamera.GetComponent<CameraController>();
						if(cc != null)
						{
							cc.AttachCamera(avatar.gameObject);
						} else {
							Debug.LogError("Problem setting avatar, no camera controller on the main camera.");
							GA.API.Error.NewEvent(GA_Error.SeverityType.debug, "Problem setting avatar, main camera is not set correctly.");
						}
					} else {
						Debug.LogError("Problem setting avatar, main camera is not set correctly.");
						GA.API.Error.NewEvent(GA_Error.SeverityType.debug, "Problem setting avatar, main camera is not set correctly.");
					}
					
					//If we are a end user we reveal all of our avatars, we are not going to render our own anyway (1st person mode)
					MonoBehaviourSingleton<GameController>.Instance.TurnOnAllAvatarMeshes();
					avatar.EnableFirstPersonMeshMode(true);
				}
			} else {
				Debug.LogError("Problem setting avatar, null avatar provided");
				GA.API.Error.NewEvent(GA_Error.SeverityType.debug, "Problem setting avatar, main camera is not set correctly.");
			}
		}
	}
	
	public string PlayerName
	{
		get
		{
			return playerName;
		}
		set
		{
			playerName = value;
			if (avatar != null)
			{
				// Renaming reapplies the team colour to the avatar. Nothing is applied while there
				// is no avatar.
				avatar.SetTeamColour(team, isControllingPlayer);
			}
		}
	}
	
	public int PingTime
	{
		get
		{
			return pingTime;
		}
		set
		{
			// The value is kept between 0 and 100000 ms, e.g. -5 becomes 0 and 250000 becomes
			// 100000.
			pingTime = Mathf.Clamp(value, 0 ,100000);
			
		}
	}
	
	public int ConsecutiveScores
	{
		get
		{
			return consecutiveScores;
		}
		set
		{
			consecutiveScores = value;
		}
	}
	
	public int ConsecutiveHighPings
	{
		get
		{
			return consecutiveHighPings;
		}
		set
		{
			consecutiveHighPings = value;
		}
	}
	
	public bool Dead
	{
		get
		{
			return dead;
		}
		set
		{
			// The flag is always stored, but the death and respawn effects below run only when an
			// avatar exists.
			dead = value;
			if (avatar != null)
			{
				if (dead == true)
				{
					if (isControllingPlayer == true && (Network.isClient == true))
					{
						gameController.EnableDeathCamera();
						gameController.DisableMainCamera();
						
						//Shortcut camera controller here just to make the switch more swift and save players from motion sickness
						gameController.MainCamera.gameObject.transform.localRotation = Quaternion.identity;
					}
					
					// Gib position and rotation are captured before the avatar is moved away.
					Vector3 gibspawnpos = avatar.transform.position + avatar.GibsSpawnOffset;
					Quaternion gibspawnrot = avatar.transform.rotation;
					// The avatar is parked far away rather than destroyed. Its real position and
					// time are set too, and it is snapped there, so it does not interpolate across
					// the map.
					avatar.transform.position = new Vector3(-9999f,-9999f,-9999f);
					avatar.SetRealPos(new Vector3(-9999f,-9999f,-9999f), Network.time);
					avatar.PopToRealTransform(); //Hide the poor bugger
					avatar.ClearEffects(this);
					
					if((avatar.GIBPrefab != null)&&(gameController.GibsEnabled == true))
					{	//Spawn the gibs
						Instantiate(avatar.GIBPrefab, gibspawnpos, gibspawnrot);
					}
					
					statistics.Deaths++;
					
					if(avatar.Missile != null)
					{
						//Test if the Missile contains / holds a virus, if it does we need to create a dropped virus as it would be lost otherwise
						MissileScript missile = avatar.Missile.GetComponent<MissileScript>();
						
						if(missile.HasVirus == true)
						{
							missile.OrphanMissile();
						} else {
							missile.MarkForDestory();
						}
					}

					if(Network.isServer == true)
					{	//On the server we need to tell our dear viewers that we are going to die (pun intended)
						// Only the server announces the death, and it sends it to everyone else.
						netController.networkView.RPC("Death",RPCMode.Others, PlayerID);
						
						if (avatar.HasVirus)
						{
							// If the dead avatar carried the virus, the server respawns it and
							// tells clients which pickup area's view ID now holds it.
							VirusPickupAreaScript vpas = gameController.LevelController.RespawnVirus();
							MonoBehaviourSingleton<ClientController>.Instance.networkView.RPC("ResetVirus", RPCMode.Others ,vpas.networkView.viewID);
						}
					}
					
				} else {
					
					if (isControllingPlayer == true && (Network.isClient == true))
					{
						// On revival the local client swaps back from the death camera.
						gameController.DisableDeathCamera();
						gameController.EnableMainCamera();
					}
				}
			}
			
		}
	}
	
	public bool Zoomed
	{
		get
		{
			return zoomed;
		}
		set
		{
			zoomed = value;
		}
	}

}
