/*
 * Acts as the scene-wide hub for game tuning values, the player and avatar registries, team
 * assignment, user settings persistence, camera switching and debug console commands. Players are
 * kept in two tables, one keyed by network view ID and one by network player, and avatars in a
 * third keyed by their owner's view ID. SwapAvatars exchanges entries in that third table and
 * counts swaps, which Update turns into a periodic confusion announcement. On Awake the settings
 * are seeded from the editor defaults and then overwritten from the XML file; on quit they are
 * validated and written back, and every settings property reads or writes the single shared
 * Settings instance.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode] // Get us to bind to the editor
public class GameController : MonoBehaviourSingleton<GameController>
{
	/// <summary>
	/// Serializable so the editor can hold a default instance and so XmlSerializer can read and
	/// write it as the settings file; the Min/Max constants are the bounds ValidateSettings clamps
	/// to.
	/// </summary>
	[System.Serializable]
	public class Settings
	{
		public const float mouseSensitivityMin = 0.5f;
		public const float mouseSensitivityMax = 3.5f;
		/// <summary>
		/// Span of the slider range, 3.5 - 0.5 = 3.0, for mapping a 0..1 slider position onto the
		/// allowed values.
		/// </summary>
		public const float mouseSensitivityRange = mouseSensitivityMax - mouseSensitivityMin;
		public const float mouseSmoothingMin = 1f;
		public const float mouseSmoothingMax = 5f;
		public const float mouseSmoothingRange = mouseSmoothingMax - mouseSmoothingMin;
			
		public const float vcVolumeThresholdMin	= 0.0001f;
		public const float vcVolumeThresholdMax = 0.2f;
		/// <summary>
		/// Written as a literal but equal to vcVolumeThresholdMax - vcVolumeThresholdMin, 0.2 -
		/// 0.0001 = 0.1999.
		/// </summary>
		public const float vcVolumeThresholdRange = 0.1999f;

		public const float vcGainMin = 0.0f;
		public const float vcGainMax = 2.0f;
		public const float vcGainRange = vcGainMax - vcGainMin;

		/// <summary>
		/// Stored as a multiplier; ValidateSettings forces it to -1 (inverted) or 1 (normal) by its
		/// sign.
		/// </summary>
		public float invertX = 0.0f;
		public float invertY = 0.0f;
		public bool holdToZoom = true;
		public float mouseSensitivity = 0.0f;
		public float mouseSmoothing = 0.0f;
		public float musicVolume = 0.0f;
		public float sfxVolume = 0.0f;
		public float announcementVolume = 0.0f;
		public bool gibsEnabled = false;
		public bool spectatorMode = true;
		public string masterServerAddress;
		public int masterServerPort = 0;
		public int serverPort = 0;
		public string playerName = string.Empty;
		public bool dontShowHostMessage = false;
		public bool vcPushToTalk = false;
		public BandMode vcBandwidth = BandMode.Narrow;
		public bool vcVolumeActivated = false;
		public float vcVolumeThreshold = 0.0f;
		public float vcLocalGain = 1.0f;
		public float vcRemoteGain = 1.0f;
		public float vcVolume = 0.0f;
		public int vcMicrophone = 0;

		public Settings Copy()
		{
			// Shallow copy of every field, which lets SetSettingsToDefaultValues hand out a fresh
			// instance while the serialized defaults object stays unchanged.
			return (Settings)MemberwiseClone();
		}
	}

	#region Public Fields...
	public float walkSpeed;
	public float runSpeed;
	public float strafeSpeed;
	public float backwardsSpeed;
	public float meleeRange;
	public float meleeForceMin;
	public float meleeForceMax;
	public float meleeDuration;
	public float meleeCooldown;
	public float gravity;
	public float jetPackAccel;
	public float jetPackInitialKick;
	public float boostDampining;
	public GameObject playerPrefab;
	public GameObject avatarPrefab;
	public GameObject virusAvatar;
	public float avatarHeight;
	public float battery;
	public float batteryDrainOnJetpack;
	public float batteryDrainOnSprint;
	public float batteryDrainOnMelee;
	public float batteryRechargeRate; // per second
	public float batterySaftyLevel;
	public float swapFireCooldownAfterSwapping;
	public float normalFOV;
	public float zoomedFOV;
	public Vector2 clampMouseInDegrees;
	public float zoomedMouseSensivityReduction;
	public float afterSpawnInvulnerabilityTimeout;
	public Color redTeamColour;
	public Color blueTeamColour;
	public bool missileDebugGizmo;
	public float projectileSpeed;
	public float virusCarrySpeedPenalty;
	public float projectileLifetime;
	public float swapTransitionTime;
	public GameObject[] RenderCameras = new GameObject[1];
	public GameObject[] GUICameras = null;
	public GameObject MainCamera = null;
	public GameObject DeathCamera = null;
	public float missileTrackingDistanceSqr;
	public float missileTrackingAngle;
	public float missileTrackingStartDelay;
	public AnimationCurve missileTurningCurve;
	#endregion // Public Fields

	#region Private Variables...
	[SerializeField] // Get us to serialize this and edit through the editor
	public string netVersionString;
	/// <summary>
	/// Only stored and returned here; nothing in this class reads it.
	/// </summary>
	private bool headlessServer = false;
	private bool renderCamsDisabledDueToQuality = false;
	/// <summary>
	/// Both player tables hold the same Player objects and are filled and emptied together by
	/// RegisterPlayer, UnregisterPlayer and ResetState.
	/// </summary>
	private Hashtable playersByID     = new Hashtable();
	private Hashtable playersByNetPlayer = new Hashtable();
	/// <summary>
	/// Maps a player's view ID to the avatar that player currently controls; SwapAvatars exchanges
	/// the values for two keys.
	/// </summary>
	private Hashtable avatarsByPlayerID = new Hashtable();
	private Hashtable teamMemberCount = new Hashtable();
	private LevelController m_levelController;
	private AudioController m_audioController;
	private DebugManager    debugManager;
	private HUD 			hud;
	private PersistentData	persistentData;
	/// <summary>
	/// The live settings; replaced wholesale by SetSettingsToDefaultValues and LoadSettings, so
	/// other code should go through the properties and not hold on to this instance.
	/// </summary>
	private Settings settings = new Settings();
	[SerializeField] // Get us to serialize this and edit through the Editor
	private GameController.Settings defaultSettings;
	private List<string> levelFiles = new List<string>();
	private string selectedLevel = "./Levels/test.lvl";
	/// <summary>
	/// Counts successful SwapAvatars calls inside the current check window; Update resets it when
	/// the window ends.
	/// </summary>
	private int confusionSwapCounter = 0;
	private float timeSinceLastConfusionCheck = 0.0f;
	// after this number of swaps AnnouncementTypes.Confusion will be played
	public int minSwapsForConfusion = 10;
	// if less then minSwapsForConfusion happened in the last timeBetweenConfusionChecks seconds this counter resets to 0
	public float timeBetweenConfusionChecks = 10.0f;
	#endregion // Private Variables

	#region Advanced Variables...
	[SerializeField]
	public float maxNetworkUpdateInterval = 0.05f;
	
	[SerializeField]
	public int maxConnections = 16;

	[SerializeField]
	public float ignoreUpdateOnSwapTimeout = 0.1f;

	[SerializeField]
	public int maxPingTime = 200;

	[SerializeField]
	public int badChecksBeforeKick = 15;

	[SerializeField]
	public float minAvatarPosDelta = 2.0f;
	[SerializeField]
	public float minAvatarRotDelta = 15f;
	[SerializeField]
	public float minAvatarBatDelta = 20f;

	[SerializeField]
	public float maxAvatarPosDelta = 6.0f;
	[SerializeField]
	public float maxAvatarRotDelta = 45f;

	[SerializeField]
	public float lerpTimerBuffer = 0.120f;

	[SerializeField]
	public float forceAvatarStateSyncAfter = 0.2f;

	#endregion

	public bool HeadlessServer
	{
		get { return headlessServer; }
		set { headlessServer = value; }
	}

	/// <summary>
	/// Setting true disables the render cameras immediately; setting false only clears the flag and
	/// does not re-enable them.
	/// </summary>
	public bool RenderCamsDisabledDueToQuality
	{
		get { return renderCamsDisabledDueToQuality; }
		set
		{
			renderCamsDisabledDueToQuality = value;
			if (renderCamsDisabledDueToQuality)
			{
				DisableRenderCameras();
			}
		}
	}

	#region Settings...

	public float InvertX
	{
		get { return settings.invertX; }
		set { settings.invertX = value; }
	}

	public float InvertY
	{
		get { return settings.invertY; }
		set { settings.invertY = value; }
	}

	/// <summary>
	/// The setter clamps to 0.5..3.5, as ValidateSettings clamps the stored value on load and save.
	/// </summary>
	public float MouseSensitivity
	{
		get { return settings.mouseSensitivity; }
		// Clamped on write, so a value of 5 is stored as 3.5 and a value of 0.1 as 0.5.
		set { settings.mouseSensitivity = Mathf.Clamp(value, Settings.mouseSensitivityMin, Settings.mouseSensitivityMax); }
	}

	public float MouseSmoothing
	{
		get { return settings.mouseSmoothing; }
		// Unlike MouseSensitivity this is stored unclamped; values outside 1..5 are only brought
		// into range when ValidateSettings runs on load or save.
		set { settings.mouseSmoothing = value; }
	}

	public bool HoldToZoom
	{
		get { return settings.holdToZoom; }
		set { settings.holdToZoom = value; }
	}

	public float MusicVolume
	{
		get { return settings.musicVolume; }
		// Volumes are clamped to 0..1 on write, so 1.3 is stored as 1.
		set { settings.musicVolume = Mathf.Clamp01(value); }
	}

	public float SFXVolume
	{
		get { return settings.sfxVolume; }
		set { settings.sfxVolume = Mathf.Clamp01(value); }
	}

	public float AnnouncementVolume
	{
		get { return settings.announcementVolume; }
		set { settings.announcementVolume = Mathf.Clamp01(value); }
	}

	public bool GibsEnabled
	{
		get { return settings.gibsEnabled; }
		set { settings.gibsEnabled = value; }
	}

	public bool SpectatorMode
	{
		get { return settings.spectatorMode; }
		set { settings.spectatorMode = value; }
	}

	public string MasterServerIP
	{
		get { return settings.masterServerAddress; }
		set { settings.masterServerAddress = value; }
	}

	public int MasterServerPort
	{
		get { return settings.masterServerPort; }
		set { settings.masterServerPort = value; }
	}

	public int ServerPort
	{
		get { return settings.serverPort; }
		set { settings.serverPort = value; }
	}

	public string PlayerName
	{
		get { return settings.playerName; }
		set { settings.playerName = value; }
	}

	public bool DontShowHostMessage
	{
		get { return settings.dontShowHostMessage; }
		set { settings.dontShowHostMessage = value; }
	}

	public bool VCPushToTalk
	{
		get { return settings.vcPushToTalk; }
		set { settings.vcPushToTalk = value; }
	}

	public BandMode VCBandMode
	{
		get { return settings.vcBandwidth; }
		set { settings.vcBandwidth = value; }
	}
	
	public bool VCVolumeActivated
	{
		get { return settings.vcVolumeActivated; }
		set { settings.vcVolumeActivated = value; }
	}
	
	public float VCVolumeThreshold
	{
		get { return settings.vcVolumeThreshold; }
		// The voice chat values below are stored as given; their clamping to the Settings bounds
		// happens in ValidateSettings.
		set { settings.vcVolumeThreshold = value; }
	}

	public float VCVolume
	{
		get { return settings.vcVolume; }
		set { settings.vcVolume = value; }
	}

	public float VCLocalGain
	{
		get { return settings.vcLocalGain; }
		set { settings.vcLocalGain = value; }
	}

	public float VCRemoteGain
	{
		get { return settings.vcRemoteGain; }
		set { settings.vcRemoteGain = value; }
	}

	public int VCMicrophone
	{
		get { return settings.vcMicrophone; }
		set { settings.vcMicrophone = value; }
	}

	#endregion

	/// <summary>
	/// Fetched lazily from this GameObject and cached; Unity's null comparison also treats a
	/// destroyed component as null, so a destroyed controller triggers a fresh lookup.
	/// </summary>
	public LevelController LevelController
	{
		get
		{
			if (m_levelController == null)
			{
				m_levelController = gameObject.GetComponent<LevelController>();
			}
			return m_levelController;
		}
	}

	public AudioController AudioController
	{
		get
		{
			if (m_audioController == null)
			{
				// Searches the whole scene, not just this GameObject, and caches the first match.
				m_audioController = (AudioController)GameObject.FindObjectOfType(typeof(AudioController));
			}
			return m_audioController;
		}
	}

	public List<string> LevelFiles
	{
		get { return levelFiles; }
	}

	public string SelectedLevel
	{
		get { return selectedLevel; }
		// Besides storing the path, pushes it into the currently loaded level if there is one, so
		// both stay in step.
		set
		{
			selectedLevel = value;
			if (LevelController.Level != null)
			{
				LevelController.Level.LevelFile = value;
			}
		}
	}

	/// <summary>
	/// PersistentData is looked up first because LoadSettings needs its settings file path; the
	/// defaults are applied before loading so a missing file still leaves usable values.
	/// </summary>
	void Awake()
	{
		persistentData = (PersistentData)GameObject.FindObjectOfType(typeof(PersistentData));
		
		SetSettingsToDefaultValues();
		LoadSettings ();
	}

	// Use this for initialization
	void Start()
	{
		// Awake may have run before PersistentData existed in the scene, so the lookup is retried
		// here.
		if (persistentData == null)
		{
			persistentData = (PersistentData)GameObject.FindObjectOfType(typeof(PersistentData));
		}

		// Get a reference to the DebugManager if there is one
		debugManager = gameObject.GetComponent("DebugManager") as DebugManager;
		if (debugManager == null)
		{
			Debug.LogWarning("Could not find Debug Manager, debug console not available!");
		}
		// Starts in menu mode: world render and main cameras off, GUI cameras on.
		DisableRenderCameras();
		DisableMainCamera();
		EnableGUICamera();

		hud = (HUD)GameObject.FindObjectOfType(typeof(HUD));
	}

	/// <summary>
	/// Works in fixed windows of timeBetweenConfusionChecks seconds: with the defaults of 10
	/// seconds and 10 swaps, once more than 10 seconds have passed the counter is checked, 10 or
	/// more swaps play the announcement, and both timer and counter are reset whether or not it
	/// played.
	/// </summary>
	void Update()
	{
		timeSinceLastConfusionCheck += Time.deltaTime;
		if (timeBetweenConfusionChecks < timeSinceLastConfusionCheck)
		{
			if (minSwapsForConfusion <= confusionSwapCounter)
			{
				AudioController audioController = GameObject.FindObjectOfType(typeof(AudioController)) as AudioController;
				if (audioController)
				{
					audioController.PlayAnnouncement(AnnouncementTypes.Confusion, Team.NoTeam);
				}
			}
			timeSinceLastConfusionCheck = 0;
			confusionSwapCounter = 0;
		}
	}

	/// <summary>
	/// This is a Cleanup function called by Unity before the Application Quits.
	/// It submits queued analytics and saves the settings.
	/// </summary>
	void OnApplicationQuit()
	{
		// Analytics are submitted before the settings are saved.
		GA_Queue.ForceSubmit();
		SaveSettings();
	}	

	#region PlayerRegistration...

	public Player LookUpPlayer(NetworkViewID playerID)
	{
		// Returns null for unknown IDs instead of throwing, so callers must check the result.
		if (playersByID.ContainsKey(playerID))
		{
			return (playersByID[playerID] as Player);
		}
		return null;
	}

	public Player LookUpPlayer(NetworkPlayer player)
	{
		if (playersByNetPlayer.ContainsKey(player))
		{
			return (playersByNetPlayer[player] as Player);
		}
		return null;
	}
	
	public void RegisterPlayer(Player player, NetworkViewID playerID, NetworkPlayer netPlayer)
	{
		// An unassigned view ID is rejected only while a network session is running; offline,
		// players may register under the unassigned ID.
		if ((player == null) || ((playerID == NetworkViewID.unassigned) && ((Network.isClient || Network.isServer))))
		{
			return;
		}
		// Hashtable.Add throws on a duplicate key, so the same ID or network player must be
		// unregistered before being registered again.
		playersByID.Add(playerID,player);
		playersByNetPlayer.Add(netPlayer,player);
	}
	
	/// <summary>
	/// Each key is removed independently, so passing one known and one unknown key still removes
	/// the known entry.
	/// </summary>
	public void UnregisterPlayer(NetworkViewID playerID, NetworkPlayer netPlayer)
	{
		if (playersByID.ContainsKey(playerID))
		{
			playersByID.Remove(playerID);
		}
		
		if (playersByNetPlayer.ContainsKey(netPlayer))
		{
			playersByNetPlayer.Remove(netPlayer);
		}
	}
	
	/// <summary>
	/// Returns a new list on each call, so callers may modify it; the order follows the hashtable
	/// and is not stable.
	/// </summary>
	public ArrayList GetPlayers()
	{
		ArrayList results = new ArrayList();
		foreach (DictionaryEntry de in playersByID)
		{
			results.Add(de.Value);
		}
		return results;
	}

	public ArrayList GetPlayersTeam(Team team)
	{
		ArrayList results = new ArrayList();
		foreach (DictionaryEntry de in playersByID)
		{
			Player p = de.Value as Player;
			if (p.team == team)
			{
				results.Add(de.Value);
			}
		}
		return results;
	}

	
	#endregion

	#region AvatarRegistration...
	
	public Avatar LookUpAvatar(NetworkViewID playerID)
	{
		if (avatarsByPlayerID.ContainsKey(playerID))
		{
			return (avatarsByPlayerID[playerID] as Avatar);
		}
		return null;
	}

	/// <summary>
	/// Linear scan matching the avatar's own network view ID, not the owner's key; an unassigned ID
	/// short-circuits to null.
	/// </summary>
	public Avatar LookUpAvatarByID(NetworkViewID avatarID)
	{
		if (avatarID != NetworkViewID.unassigned)
		{
			foreach (DictionaryEntry de in avatarsByPlayerID)
			{
				Avatar result = de.Value as Avatar;
				if (result.networkView.viewID == avatarID)
				{
					return result;
				}
			}
		}		

		return null;
	}

	/// <summary>
	/// Reverse lookup by reference over all entries; returns unassigned when the avatar is null or
	/// not registered.
	/// </summary>
	public NetworkViewID LookUpAvatarOwnerID(Avatar avatar)
	{
		if (avatar != null)
		{
			foreach (DictionaryEntry de in avatarsByPlayerID)
			{
				Avatar result = de.Value as Avatar;
				if (result == avatar)
				{
					return (NetworkViewID)de.Key;
				}
			}
		}
		return NetworkViewID.unassigned;
	}

	/// <summary>
	/// Same reverse scan, then resolves the owner's view ID through the player table, so an avatar
	/// whose owner has been unregistered yields null.
	/// </summary>
	public Player LookUpAvatarOwner(Avatar avatar)
	{
		if (avatar != null)
		{
			foreach (DictionaryEntry de in avatarsByPlayerID)
			{
				Avatar result = de.Value as Avatar;
				if (result == avatar)
				{
					return LookUpPlayer((NetworkViewID)de.Key);
				}
			}
		}
		return null;
	}

	public ArrayList GetAvatars()
	{
		ArrayList results = new ArrayList();
		foreach (DictionaryEntry de in avatarsByPlayerID)
		{
			results.Add(de.Value);
		}		
		return results;
	}
	
	public void RegisterAvatar(Avatar avatar, NetworkViewID ownerID)
	{
		// Both a null avatar and an unassigned owner ID are silently ignored; a second
		// registration for the same owner throws from Hashtable.Add.
		if ((avatar == null) || (ownerID == NetworkViewID.unassigned))
		{
			return;
		}
		avatarsByPlayerID.Add(ownerID, avatar);
	}
	
	public void UnregisterAvatar(NetworkViewID ownerID)
	{
		if (avatarsByPlayerID.ContainsKey(ownerID))
		{
			avatarsByPlayerID.Remove(ownerID);
		}
	}
	
	/// <summary>
	/// Returns false only when a player or an avatar is missing from the tables. When either player
	/// is dead nothing is exchanged, yet the method still returns true and the swap still counts
	/// toward the confusion announcement.
	/// </summary>
	public bool SwapAvatars(NetworkViewID playerAID, NetworkViewID playerBID, double timeOfSwap)
	{
		if (playersByID.ContainsKey(playerAID) && playersByID.ContainsKey(playerBID))
		{
			Player playerA, playerB;
			Avatar avatarA, avatarB;

			if (avatarsByPlayerID.ContainsKey(playerAID) && avatarsByPlayerID.ContainsKey(playerBID))
			{
				playerA  = playersByID[playerAID] as Player;
				playerB  = playersByID[playerBID] as Player;
				avatarA = avatarsByPlayerID[playerAID] as Avatar;
				avatarB = avatarsByPlayerID[playerBID] as Avatar;
			}
			else
			{
				Debug.LogError("Could not complete Swap, one of the Avatars is missing");
				GA.API.Error.NewEvent(GA_Error.SeverityType.error, "Could not complete Swap, one of the Avatars is missing");
				return false;
			}

			// don't perform swaps where one or both player is dead
			if (!playerA.Dead && !playerB.Dead)
			{
				// save rotation
				Quaternion rotA = playerA.Avatar.transform.localRotation;
				playerA.statistics.Swapper++;

				// save rotation
				Quaternion rotB = playerB.Avatar.transform.localRotation;
				playerB.statistics.Swappee++;
				
				// Checked before the exchange, so this credits playerA when the avatar they are
				// about to take carries the virus.
				if (playerB.Avatar.HasVirus)
				{
					playerA.statistics.StolenVirus++;
				}
				
				// The registry and the players' own Avatar references are both updated, keeping
				// LookUpAvatar and Player.Avatar in agreement.
				avatarsByPlayerID[playerAID] = avatarB;
				avatarsByPlayerID[playerBID] = avatarA;
				
				playerA.Avatar = avatarB;
				playerB.Avatar = avatarA;
				
				avatarB.TimeOfLastSwap = timeOfSwap;
				avatarA.TimeOfLastSwap = timeOfSwap;
				
				// Both avatars get the same post-swap fire cooldown.
				avatarB.SwapCoolDown = swapFireCooldownAfterSwapping;
				avatarA.SwapCoolDown = swapFireCooldownAfterSwapping;

				avatarA.SetAvatarRotation(rotA);
				avatarB.SetAvatarRotation(rotB);
				
				// Snapping, effect clearing, forced sync, sound and the transition are done only
				// when one of the two is the controlling player on this machine.
				if (playerA.isControllingPlayer || playerB.isControllingPlayer)
				{
					avatarA.PopToRealTransform();
					avatarB.PopToRealTransform();
					avatarA.ClearEffects(playerB);
					avatarB.ClearEffects(playerA);
					avatarA.ForceStateSync();
					avatarB.ForceStateSync();

					playerA.PlaySwapedSFX();
					playerB.PlaySwapedSFX();

					// The transition effect is only searched for when a HUD was found in Start,
					// which is absent when the scene has no HUD.
					if (hud != null)
					{
						SwapTransitionEffect transition = (SwapTransitionEffect)GameObject.FindObjectOfType(typeof(SwapTransitionEffect));
						if (transition)
						{
							transition.Play();
						}
					}
				}
			}
		}
		else
		{
			Debug.LogError("Could not complete Swap, one of the Players is missing");
			GA.API.Error.NewEvent(GA_Error.SeverityType.error, "Could not complete Swap, one of the Players is missing");
			return false;
		}
		confusionSwapCounter++;
		return true;
	}

	#endregion

	#region team methods
	
	/// <summary>
	/// Counts by scanning every registered player, so the result reflects the registry at the time
	/// of the call.
	/// </summary>
	public int GetTeamCount(Team team)
	{
		int count = 0;
		foreach (DictionaryEntry de in playersByID)
		{
            if (((Player)de.Value).team == team)
			{
				count++;
			}
		}
		return count;
	}


	/// <summary>
	/// Both scores being 0 is treated as warmup. Any other preference, such as no team, falls
	/// through to automatic balancing.
	/// </summary>
	public Team ChooseTeam(Team teamPreference)
	{
		if (teamPreference == Team.Blue || teamPreference == Team.Red)
		{
			if (LevelController.BlueScore == 0 && LevelController.RedScore == 0)
			{
				// we are still in warmup => enforce keeping of team count difference of at most 2
				return ChooseTeamNewGameOnly(teamPreference);
			}
			else
			{
				// we are in an active game => enforce keeping count difference at most 1 and
				// make sure that if players are bad players can change teams should one team score count be superior
				return ChooseTeamExistingGame(teamPreference);
			}
		}
		
		return ChooseTeamNoPreference();
	}
		
	/// <summary>
	/// Chooses the team if there was no preference before it was called. This is either game start (from scoreboard or after joining server)
	/// or when player selects the random option.
	/// </summary>
	/// <returns>
	/// The team to join.
	/// </returns>
	private Team ChooseTeamNoPreference()
	{
		// Decides in order by fewer players, then lower score, then a coin toss. Example: 3 blue
		// and 3 red with scores 2 to 1 for blue gives Red. Random.Range(0, 9) returns 0..8, and
		// the 5 even values out of 9 pick Red.
		Team newTeam = Team.Blue;
		int teamCountBlue = GetTeamCount(Team.Blue);
		int teamCountRed = GetTeamCount(Team.Red);

		if (teamCountBlue > teamCountRed)
		{
			newTeam = Team.Red;
		}
		else if (teamCountBlue < teamCountRed)
		{
			newTeam = Team.Blue;
		}
		else if (LevelController.BlueScore > LevelController.RedScore)
		{
			newTeam = Team.Red;
		}
		else if (LevelController.BlueScore < LevelController.RedScore)
		{
			newTeam = Team.Blue;
		}
		else if (UnityEngine.Random.Range(0, 9)%2 == 0)
		{
			newTeam = Team.Red;
		}
		else
		{
			newTeam = Team.Blue;
		}

		return newTeam;
	}
	
	/// <summary>
	/// Chooses the team for preference where a new game is to be started. Ensures that the difference in player count is at most 2.
	/// </summary>
	/// <param name='teamPreference'>
	/// Team preference.
	/// </param>
	private Team ChooseTeamNewGameOnly(Team teamPreference)
	{
		// Only called with Blue or Red, so the else branch handles Red. Example: wanting Blue with
		// 5 blue and 2 red gives a difference of 3, so the player is sent to Red; with 4 and 2 the
		// preference is kept.
		int teamCountBlue = GetTeamCount(Team.Blue);
		int teamCountRed  = GetTeamCount(Team.Red);

		if (teamPreference == Team.Blue)
		{
			// player wants to join blue team
			if (teamCountBlue - teamCountRed >= 3)
			{
				return Team.Red;
			}
		}
		else
		{
			// player wants to join red team
			if (teamCountRed - teamCountBlue >= 3)
			{
				return Team.Blue;
			}
		}
		return teamPreference;
	}
	
	/// <summary>
	/// Chooses the team for preference when a game is in progress and this is a request before the round ending.
	/// </summary>
	/// <param name='teamPreference'>
	/// Team preference.
	/// </param>
	private Team ChooseTeamExistingGame(Team teamPreference)
	{
		// Stricter than warmup: a player-count lead of 2 or a score lead of 5 redirects the
		// player. Example: wanting Blue with 4 blue, 3 red and scores 7 to 2 gives a count lead of
		// 1 but a score lead of 5, so the result is Red.
		int teamCountBlue = GetTeamCount(Team.Blue);
		int teamCountRed  = GetTeamCount(Team.Red);

		if (teamPreference == Team.Blue)
		{
			// player wants to join blue team
			if (teamCountBlue - teamCountRed >= 2)
			{
				return Team.Red;
			}
			else if (LevelController.BlueScore - LevelController.RedScore >= 5)
			{
				return Team.Red;
			}
		}
		else
		{
			// player wants to join red team
			if (teamCountRed - teamCountBlue >= 2)
			{
				return Team.Blue;
			}
			else if (LevelController.RedScore - LevelController.BlueScore >= 5)
			{
				return Team.Blue;
			}
		}
		return teamPreference;
	}

	#endregion
	
	#region Avatar Functions...
	/// <summary>
	/// Passing false switches every registered avatar out of first-person mesh mode, so all avatar
	/// meshes are drawn.
	/// </summary>
	public void TurnOnAllAvatarMeshes()
	{
		foreach (DictionaryEntry de in avatarsByPlayerID)
		{
			Avatar avatar = de.Value as Avatar;
			avatar.EnableFirstPersonMeshMode(false);
		}
	}
	#endregion

	#region Settings...
	/// <summary>
	/// This assigns a copy of the serialized defaults object, so later edits leave the defaults
	/// untouched. The network fields are then forced to fixed values regardless of what the editor
	/// holds.
	/// </summary>
	public void SetSettingsToDefaultValues()
	{
		// When no defaults object is assigned, the current settings are left as they were.
		if (defaultSettings != null)
		{
			// Get default settings from properties set in editor
			settings = defaultSettings.Copy();

			// overwrite settings, that have no default set in the editor
			settings.spectatorMode = true;
			// The network fields are forced to fixed values regardless of the editor defaults.
			settings.masterServerAddress = "ms1.masterserver.example";
			settings.masterServerPort = 7777;
			settings.serverPort = 8888;
		}
		else 
		{
			Debug.Log ("default settings were null???");
		}
	}

	public void ValidateSettings()
	{
		// The condition holds for every value, so each call snaps the value by sign: negative
		// becomes -1, and zero or positive becomes 1.
		if (settings.invertX != 1.0f || settings.invertX != -1.0f)
		{
			if (settings.invertX < 0.0f)
			{
				settings.invertX = -1.0f; // Inverted X axis
			}
			else
			{
				settings.invertX = 1.0f; // Normal X axis
			}
		}

		if (settings.invertY != 1.0f || settings.invertY != -1.0f)
		{
			if (settings.invertY < 0.0f)
			{
				settings.invertY = -1.0f; // Inverted Y Axis
			}
			else
			{
				settings.invertY = 1.0f; // Normal Y axis
			}
		}

		// An empty or missing address falls back to the built-in default.
		if (settings.masterServerAddress == null || settings.masterServerAddress == String.Empty)
		{
			settings.masterServerAddress = "ms1.masterserver.example"; // default value
		}

		// Ports outside 1..49151 revert to the fixed defaults; for example 0 or 50000 is replaced,
		// while 27015 is kept.
		if (settings.masterServerPort > 49151 || settings.masterServerPort < 1)
		{
			settings.masterServerPort = 7777; // default value
		}

		if (settings.serverPort > 49151 || settings.serverPort < 1)
		{
			settings.serverPort = 8888; // default value
		}	

		// Every slider-backed value is clamped to its Settings bounds, so out-of-range values from
		// a hand-edited file are corrected here.
		settings.mouseSensitivity = Mathf.Clamp(settings.mouseSensitivity, Settings.mouseSensitivityMin, Settings.mouseSensitivityMax);
		settings.mouseSmoothing = Mathf.Clamp(settings.mouseSmoothing, Settings.mouseSmoothingMin, Settings.mouseSmoothingMax);
		settings.musicVolume = Mathf.Clamp01(settings.musicVolume);
		settings.sfxVolume = Mathf.Clamp01(settings.sfxVolume);
		settings.announcementVolume = Mathf.Clamp01(settings.announcementVolume);
		settings.vcVolume = Mathf.Clamp01(settings.vcVolume);
		settings.vcVolumeThreshold = Mathf.Clamp(settings.vcVolumeThreshold, Settings.vcVolumeThresholdMin, Settings.vcVolumeThresholdMax);
		settings.vcRemoteGain = Mathf.Clamp(settings.vcRemoteGain, Settings.vcGainMin, Settings.vcGainMax);
		settings.vcLocalGain = Mathf.Clamp(settings.vcLocalGain, Settings.vcGainMin, Settings.vcGainMax);
	}

	/// <summary>
	/// With no PersistentData or no file, the defaults are reapplied and validation is skipped.
	/// </summary>
	void LoadSettings()
	{
		string contents = string.Empty;
		
		//search "UserSettings" directory for exiting file
		if (persistentData != null && File.Exists(persistentData.SettingsFile))
		{
			contents = File.ReadAllText(persistentData.SettingsFile);
		}
		//else create default
		else
		{
			Debug.Log ("Error, Settings file not found, using default settings.");
			SetSettingsToDefaultValues();
			return;
		}
		
		// Read in  Settings
		using(System.IO.Stream SettingsStream = Level.GenerateStreamFromString(contents))
		{
			// XmlSerializer builds a new Settings through its parameterless constructor, so
			// elements missing from the file get the class field initializers, not the editor
			// defaults.
			var SettingsSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Settings));
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			// DTD processing is prohibited and no resolver is set, so the file cannot pull in
			// external entities.
			readerSettings.ProhibitDtd = true;
			readerSettings.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(SettingsStream, readerSettings))
			{
				settings = SettingsSerializer.Deserialize(reader) as Settings;
			}
			SettingsStream.Close();
		}

		// Validation runs only after a successful read, normalizing whatever the file contained.
		ValidateSettings ();
	}

	/// <summary>
	/// Settings are validated before writing, so the file always holds normalized values. Without
	/// persistentData there is no settings file, and nothing is written.
	/// </summary>
	public void SaveSettings()
	{
		// Validation runs before the PersistentData check, so the live values are normalized even
		// when nothing is saved.
		ValidateSettings ();

		if (persistentData == null)
		{
			return;
		}

		//get a shorter reference to the save file location
		string settingsDirectory = Path.GetDirectoryName(persistentData.SettingsFile);
		//check if the directory exists, if not create it
		if (!Directory.Exists(settingsDirectory))
		{
			Debug.Log("Creating " + settingsDirectory);
			Directory.CreateDirectory(settingsDirectory);
		}

		var SettingsSerializer =  new System.Xml.Serialization.XmlSerializer(typeof(Settings));
		// FileMode.Create truncates an existing file, so the old settings are fully replaced.
		var fileStream = new FileStream(persistentData.SettingsFile, FileMode.Create);

		// Write out the Settings File
		SettingsSerializer.Serialize(fileStream, settings);
		
		// Close out the file
		fileStream.Close();
	}

	/// <summary>
	/// Destroys every registered player and avatar GameObject and empties all tables. Unity's
	/// Destroy is deferred to the end of the frame, so the objects still exist until then.
	/// </summary>
	public void ResetState()
	{
		foreach (DictionaryEntry de in playersByID)
		{
			GameObject gameObj = (de.Value as Player).gameObject;
			Destroy(gameObj);
		}
		playersByID.Clear();
		playersByNetPlayer.Clear();

		foreach (DictionaryEntry de in avatarsByPlayerID)
		{
			GameObject gameObj = (de.Value as Avatar).gameObject;
			Destroy(gameObj);
		}
		avatarsByPlayerID.Clear();

		teamMemberCount.Clear();
	}
	#endregion
		
	#region Camera Control functions...
	/// <summary>
	/// Activates each GUI camera object, enables its Camera and turns its UICamera input handler
	/// back on if it has one.
	/// </summary>
	public void EnableGUICamera()
	{
		if (GUICameras != null)
		{
			foreach (GameObject camera in GUICameras)
			{
				NGUITools.SetActive(camera, true);
				camera.camera.enabled = true;
				UICamera uiCam = camera.GetComponent<UICamera>();
				if (uiCam != null) 
				{ 
					uiCam.enabled = true; 
				}
			}
		}
	}
		
	/// <summary>
	/// Deactivates the GUI camera objects; the UICamera component is left as it is.
	/// </summary>
	public void DisableGUICamera()
	{
		if (GUICameras != null)
		{
			foreach (GameObject camera in GUICameras)
			{
				NGUITools.SetActive(camera, false);
				camera.camera.enabled = false;
			}
		}
	}
	
	/// <summary>
	/// The audio listener is switched together with the camera; Enable/DisableDeathCamera do the
	/// same for the death camera.
	/// </summary>
	public void EnableMainCamera()
	{
		if (MainCamera != null)
		{
			MainCamera.camera.enabled = true;
			AudioListener listener = MainCamera.GetComponent<AudioListener>();
			if (listener)
			{
				listener.enabled = true;
			}
		}
	}
	
	public void DisableMainCamera()
	{
		if (MainCamera != null)
		{
			MainCamera.camera.enabled = false;
			AudioListener listener = MainCamera.GetComponent<AudioListener>();
			if (listener)
			{
				listener.enabled = false;
			}
		}
	}
	
	public void EnableDeathCamera()
	{
		if (DeathCamera != null)
		{
			DeathCamera.camera.enabled = true;
			AudioListener listener = DeathCamera.GetComponent<AudioListener>();
			if (listener)
			{
				listener.enabled = true;
			}
		}		
	}
	
	public void DisableDeathCamera()
	{
		if (DeathCamera != null)
		{
			DeathCamera.camera.enabled = false;
			AudioListener listener = DeathCamera.GetComponent<AudioListener>();
			if (listener)
			{
				listener.enabled = false;
			}
		}		
	}
	
	public void EnableRenderCameras()
	{
		foreach (GameObject camera in RenderCameras)
		{
			camera.camera.enabled = true;
		}
	}
	
	/// <summary>
	/// Null entries are skipped here, which matters because the array starts with one empty slot.
	/// </summary>
	public void DisableRenderCameras()
	{
		foreach (GameObject camera in RenderCameras)
		{
			if (camera != null)
			{
				camera.camera.enabled = false;
			}
		}
	}
	#endregion // Camera Control Functions
	
	#region Debug Console
	// Send this to the console and Unity's log
	public static void Log(object message)
	{
		Debug.Log(message);
		
		// Send this to the debug console if it exists
		if (GameController.Instance.debugManager != null)
		{
			GameController.Instance.debugManager.Log(message);
		}
	}

	// Send this to the console and Unity's log as a warning
	public static void LogWarning(object message)
	{
		Debug.LogWarning(message);
		
		// Send this to the debug console if it exists
		if (GameController.Instance.debugManager != null)
		{
			GameController.Instance.debugManager.LogWarning(message);
		}
	}
	
	// Send this to the console and Unity's log as an error
	public static void LogError(object message)
	{
		Debug.LogError(message);
		
		// Send this to the debug console if it exists
		if (GameController.Instance.debugManager != null)
		{
			GameController.Instance.debugManager.LogError(message);
		}
	}

	// Shows or hides the debug console
	public void DebugConsoleVisible(bool visible)
	{
		// Without a DebugManager, found in Start, the request is ignored.
		if (debugManager != null)
		{
			debugManager.ConsoleVisible = visible;
		}
	}

	#region DebugCommands...
	/// <summary>
	/// Console command. The "no players" message does not stop the method: the per-player listing
	/// and the separator line are still logged.
	/// </summary>
	[CysatorCommand("PrintPlayerInfo", HelpText = "Prints info on all connected players.")]
	public static void PrintPlayerInfo(string[] Params)
	{
		if ((!Network.isClient && !Network.isServer) || NetworkController.Instance.playerCount == 0)
		{
			Log("No players connected.");
		}

		string results = string.Empty;
		foreach (DictionaryEntry de in GameController.Instance.playersByID)
		{
			Player player = de.Value as Player;
			if (player != null)
			{
				results += "Player Name: " + player.name + ", Player ID: " + player.PlayerID + ", Team: " + player.team + ", State: " + player.playerState + ", Controlling Player: " + player.isControllingPlayer + ", HasVirus: " + player.Avatar.HasVirus + ", Address: " + player.netPlayer.ipAddress + ":" + player.netPlayer.port + ", Ping: " + Network.GetLastPing(player.netPlayer) + "\n";
			}
		}
		results += "==============================================================================\n";
		Log(results);
	}

	[CysatorCommand("LoadLevelEditor", HelpText = "Loads the Level Editor")]
	public static void LoadLevelEditor(string[] Params)
	{
		// The console commands below load scenes by name or, for ReLoad, by the index of the
		// current scene.
		Application.LoadLevel ("LevelEditor");
	}

	[CysatorCommand("LoadMainLevel", HelpText = "Loads the Main Level")]
	public static void LoadTestLevel(string[] Params)
	{
		Application.LoadLevel ("MainGame");
	}

	[CysatorCommand("ReLoad", HelpText = "Reloads the current level")]
	public static void ReloadLevel(string[] Params)
	{
		Application.LoadLevel (Application.loadedLevel);
	}

	[CysatorCommand("ReSpawn", HelpText = "Respawns the Avatar")]
	public static void RespawnAvatar(string[] Params)
	{
		// Respawns only when a local player with an avatar exists, at a random spawn point of that
		// player's team.
		if (ClientController.Instance.localPlayer != null && ClientController.Instance.localPlayer.Avatar != null)
		{
			GameObject spawn = GameController.Instance.LevelController.GetRandomSpawn(ClientController.Instance.localPlayer.team);
			if (spawn != null)
			{
				ClientController.Instance.localPlayer.Avatar.Respawn(spawn);
			}
		}
	}

	[CysatorCommand("Connect", HelpText = "Connects to the ip specified.")]
	public static void DebugConnectToServer(string[] Params)
	{
		// Params[1] is taken as the server address, so at least two entries are required;
		// otherwise the command does nothing.
		if (Params == null || Params.Length < 2)
		{
			return;
		}
		// A player name is required to connect, so an empty name is replaced.
		if (GameController.Instance.PlayerName == null || GameController.Instance.PlayerName == System.String.Empty)
		{
			GameController.Instance.PlayerName = "Debug Player";
		}
		NetworkController.Instance.serverIP = Params[1];
		// The port is fixed rather than read from ServerPort.
		NetworkController.Instance.serverPort = 8888;
		NetworkController.Instance.playerCount = 0;
		NetworkController.Instance.serverComment = "Debug!!!";
		Debug.Log ("Debug: Connecting to server...");
		NetworkController.Instance.netState = NetState.WaitServer;		
		Network.Connect(Params[1], NetworkController.Instance.serverPort);
		MenuController.Instance.MenuState = MenuState.None;
		// Switches to in-game view: main and render cameras on, GUI and death cameras off, then
		// hides the main menu.
		GameController.Instance.EnableMainCamera();
		GameController.Instance.EnableRenderCameras();
		GameController.Instance.DisableGUICamera();
		GameController.Instance.DisableDeathCamera();
		MenuController.Instance.TurnOffMainMenu();
	}
	
	[CysatorCommand("Microphones", HelpText = "Lists all Microphones connected to the system.")]
	public static void DebugMicrophones(string[] Params)
	{
		if (Microphone.devices.Length > 0)
		{
			// Each device is listed with its index in Microphone.devices.
			for (int index = 0; index < Microphone.devices.Length; index++)
			{
				Log(index.ToString() + ": " + Microphone.devices[index]);
			}
		}
		else
		{
			Log("No Microphones connected tol the system.");
		}
	}
	#endregion
	#endregion
}
