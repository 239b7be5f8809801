/*
 * Runs one networked player avatar. On the peer whose Player has isControllingPlayer set,
 * TakeInput accumulates movement, jetpack, mouse look, swap and melee each frame, and
 * FixedUpdate's VVIPhysics then moves the CharacterController by that input and clears it.
 * SendStateUpdate broadcasts position, yaw and battery through RPCs. On other peers,
 * UpdateStateFromNetwork stores those values as targets, and Update interpolates the transform
 * toward them. A single battery value gates sprint, jetpack and melee, and it recharges in Update.
 * Start must run RestartGame first, because that call copies all movement and battery tuning from
 * GameController.
 */
using UnityEngine;
using System.Collections;

public class Avatar : MonoBehaviour {

	/// <summary>
	/// Seconds of smoothed frame time between animation RPCs from the controlling peer, so at most
	/// about ten per second.
	/// </summary>
	private const float timeBetweenAnimationSyncs = 0.1f;

	public GameObject missilePrefab;
	/// <summary>
	/// The swap projectile this avatar has in flight. The local LaunchSwap fires only while it is
	/// null, and the SwapCoolDown setter retires and clears it.
	/// </summary>
	GameObject missile;

	/// <summary>
	/// Counts down by smoothDeltaTime in Update. While it is positive, LaunchSwap refuses to fire
	/// and the controlling player's hand mesh is hidden.
	/// </summary>
	private float swapCoolDown;
	/// <summary>
	/// Network time compared with incoming state updates. UpdateStateFromNetwork ignores any update
	/// sent at or before it.
	/// </summary>
	private double timeOfLastSwap = 0.0;
	/// <summary>
	/// sentTime of the newest applied network update. Equal or older timestamps are dropped, so a
	/// late packet cannot pull the avatar back.
	/// </summary>
	private double timeOfLastStateUpdate = 0.0;

	public GameObject forceVFX;
	public GameObject GIBPrefab;
	public GameObject spawnEffect;

	[HideInInspector]
	public GameObject virusHoldingHand;
	public GameObject remoteVirusHoldingHand;
	[HideInInspector]
	public GameObject localVirusHoldingHand;

	public Texture redTeamTexture;
	public Texture redTeamSpecular;
	public Texture redTeamEmissive;
	
	public Texture blueTeamTexture;
	public Texture blueTeamSpecular;
	public Texture blueTeamEmissive;

	public Texture redTeamHandTexture;
	public Texture redTeamHandSpecular;
	public Texture redTeamHandEmissive;
	
	public Texture blueTeamHandTexture;
	public Texture blueTeamHandSpecular;
	public Texture blueTeamHandEmissive;

	public SkinnedMeshRenderer fullMesh;
	/// <summary>
	/// Both meshes come from the main camera's CameraController, not from this avatar. They stay
	/// null until GetFirstPersonMesh finds that component.
	/// </summary>
	private SkinnedMeshRenderer armsMesh; 
	private SkinnedMeshRenderer handMesh;

	public AudioClip deathSFX;
	public AudioClip scoreSFX;
	public AudioClip walkSFX;
	public AudioClip sprintSFX;
	public AudioClip jetpackingSFX;
	public AudioClip swapedSFX;
	public AudioClip meleeActivatedSFX;

	public ParticleSystem[] jetPackEffects;

	public ParticleSystem sprintEffect;

	/// <summary>
	/// Written by TakeInput and ClearEffects on the controlling peer, and by ReciveAnimationValues
	/// elsewhere. ApplyAnimationValues pushes it into the Animator on every fixed step.
	/// </summary>
	public AvatarAnimationValues animationValues = new AvatarAnimationValues();

	public AudioSource oneShotPlayer;

	/// <summary>
	/// Length of the centre downward ground ray. CalcIfGrounded and OnDrawGizmos also use it to
	/// place the side ray targets, along with groundedRaycastSideDist.
	/// </summary>
	public float groundedRaycastDownDist = 0.15f;
	public float groundedRaycastSideDist = 0.15f;

	/// <summary>
	/// Speeds are per second, because TakeInput multiplies them by the frame delta. RestartGame
	/// overwrites them from GameController.
	/// </summary>
	MovementStats movementSpeed = new MovementStats();
	float batteryDrainOnJetPack = 60.0f;
	float batteryRechargeRate = 30.0f;
	/// <summary>
	/// After safety mode starts, the battery must climb back to this level before sprint, jetpack
	/// or melee are accepted again.
	/// </summary>
	float batterySaftyLevel = 10.0f;

	Vector3 gravityDirection = new Vector3( 0.0f, -1.0f, 0.0f );
	float gravityAccel = 9.81f;

	float jumpHeight;
	Vector3 jumpDirection = new Vector3( 0.0f, 1.0f, 0.0f );
	float jetpackStrength;
	float jumpAccel = 20.0f;
	float jumpInitialKick = 25.0f;
	/// <summary>
	/// Set by CheckBatterySafty when the battery falls to 1 or below, and cleared in Update once
	/// the battery reaches batterySaftyLevel.
	/// </summary>
	bool batteryInSaftyMode;

	/// <summary>
	/// Each flag is paired with its value from the previous physics step, so that VVIPhysics can
	/// act only on the step where contact begins.
	/// </summary>
	bool wasgrounded = false;
	bool grounded;

	bool wasroofed = false;
	bool roofed;

	/// <summary>
	/// Only the y components of jumpVel and turbineVel move the avatar in VVIPhysics. boostVeloicty
	/// moves it horizontally in world space and decays in DampenBoostVelocity.
	/// </summary>
	Vector3 jumpVel = Vector3.zero;
	Vector3 turbineVel = Vector3.zero;
	Vector3 boostVeloicty = Vector3.zero;

	float meleeRange = 1.5f;
	Vector3 meleeVel = Vector3.zero;
	float meleeMaxForce = 50.0f;
	float meleeMaxDuration = 0.25f;
	float meleeMaxCooldown = 0.5f;
	/// <summary>
	/// Time since ApplyMelee began the current push, clamped to meleeMaxDuration. At the maximum
	/// the push is over and meleeVel is zero.
	/// </summary>
	float meleeAppliedDuration;
	/// <summary>
	/// Time since this avatar last launched a melee. LaunchMelee requires it to exceed
	/// meleeMaxCooldown.
	/// </summary>
	float meleeAppliedCooldown = 0.5f;
	Vector3 meleeDirection;
	float meleeBatteryDrain = 15.0f;
	float distanceFromMeleeAttacker;

	float sprintBatteryDrain = 90.0f;

	float boostDampining = 25.0f;

	/// <summary>
	/// A value of 360 or more on an axis turns off clamping for that axis in TakeMouseMovement.
	/// </summary>
	Vector2 clampInDegrees = new Vector2( 360, 180) ;
	Vector2 sensitivity = new Vector2( 2.0f, 2.0f );
	float zoomedSensivityReduction = 0.333f;
	Vector2 smoothing = new Vector2( 3, 3 );

	/// <summary>
	/// Accumulated look angles in degrees: x is yaw applied to the avatar, y is pitch applied to
	/// the camera.
	/// </summary>
	Vector2 _mouseAbsolute = new Vector2();
	Vector2 _smoothMouse = new Vector2();
	Vector2 targetCameraDirection = new Vector2();
	/// <summary>
	/// Local space displacement already scaled by frame time. It keeps adding up across TakeInput
	/// calls until the next VVIPhysics step moves by it and zeroes it.
	/// </summary>
	Vector3 movementFromInput = new Vector3();
	
	float maxBattery = 100.0f;
	float currentBattery;

	/// <summary>
	/// Counts down while the owner is dead. Respawn fires at 0.5, so about 5 seconds pass, and the
	/// value is then set back to 5.5.
	/// </summary>
	float fRespawnRemaining = 5.5f;

	float timeSinceSpawned = 0.0f;
	float afterSpawnInvulnerabilityTimeout = 0.75f;

	bool hasVirus = false;

	Vector3 gibsSpawnOffset = new Vector3( 0.0f, 0.2f, 0.0f );

	float minTimeBetweenStatSync = 0.2f;
	/// <summary>
	/// Starts just below the 0.2 default interval, so the first full state sync is sent almost at
	/// once. Start recomputes it from the configured interval.
	/// </summary>
	float timeSinceLastStateSync = 0.15f;
	float timeSinceLastAnimationSync = 0.0f;

	/// <summary>
	/// The values the controlling peer last sent. SendStateUpdate measures change against these to
	/// decide what to send.
	/// </summary>
	Vector3 netPrevPos = Vector3.zero;
	float netPrevYRot = 0.0f;
	float netPrevBattery = 100.0f;

	/// <summary>
	/// netReal* are the current interpolation targets and netPrevReal* are the start points. The
	/// *SentTime fields hold interpolation durations in seconds, set by SetRealPos and SetRealRotY.
	/// </summary>
	Vector3 netRealPos = Vector3.zero;
	float netRealYRot = 0.0f;
	Vector3 netPrevRealPos = Vector3.zero;
	float netPrevRealYRot = 0.0f;
	double netRealPosSentTime = 0.0;
	double netRealRotSentTime = 0.0;

	/// <summary>
	/// Extra seconds added to each interpolation duration, on top of the measured message latency.
	/// </summary>
	float minClientLerpTime = 0.12f;
	float lerpedPosTime = 0.0f;
	float lerpedRotTime = 0.0f;
	
	/// <summary>
	/// Min deltas decide when SendStateUpdate sends a partial update early. Max deltas make Update
	/// snap rather than interpolate.
	/// </summary>
	float netMinPosDelta = 2.0f;
	float netMinYRotDelta = 15.0f;
	float netMinBatteryDelta = 20.0f;
	float netMaxPosDelta = 9.0f;
	float netMaxYRotDelta = 90.0f;

	FirstPersonMesh firstPersonMesh = null;

	NetworkController netController;
	GameController gameController;
	CharacterController controller;
	/// <summary>
	/// Set on application quit so that OnDestroy skips unregistering audio and dropping the virus
	/// during shutdown.
	/// </summary>
	bool isQuiting;

	Animator animator;

	public GameObject Missile
	{
		set { missile = value; }
		get { return missile; }
	}

	public float SwapCoolDown
	{
		// A positive value while a missile exists retires it: a missile carrying the virus is
		// orphaned, any other is marked for destruction, and the field is cleared only when a
		// MissileScript was found. A zero or negative value is only stored.
		set { swapCoolDown = value; if( swapCoolDown > 0.0 && ( missile != null ) ) { MissileScript scriptRef = missile.GetComponent<MissileScript>(); if( scriptRef ) { if( scriptRef.HasVirus ) { scriptRef.OrphanMissile(); } else { scriptRef.MarkForDestory(); } missile = null; } } }
		get { return swapCoolDown; }
	}

	public double TimeOfLastSwap
	{
		set { timeOfLastSwap = value; }
		get { return timeOfLastSwap; }
	}
	
	public bool BatteryInSaftyMode
	{
		get { return batteryInSaftyMode; }
	}

	public Vector3 TurbineVel
	{
		// Writes are ignored while grounded, so turbine velocity can only be set in the air.
		set { if( !grounded ) {turbineVel = value;} }
		get { return turbineVel; }
	}

	public float DistanceFromMeleeAttacker
	{
		set { distanceFromMeleeAttacker = value; }
		get { return distanceFromMeleeAttacker; }
	}

	public float CurrentBattery
	{
		// Clamped to 0..maxBattery. Example: with a maximum of 100, setting 130 stores 100 and
		// setting -5 stores 0.
		set { currentBattery = value; currentBattery = Mathf.Clamp( currentBattery, 0.0f, maxBattery ); }
		get { return currentBattery; }
	}

	public float TimeRamainingToRespawn
	{
		set { fRespawnRemaining = value; }
		get { return fRespawnRemaining; }
	}

	public bool SpawnInvulnerability
	{
		// True for afterSpawnInvulnerabilityTimeout seconds after timeSinceSpawned is reset by
		// RestartGame or Respawn. The default is 0.75, and Start replaces it from GameController.
		get { if( timeSinceSpawned < afterSpawnInvulnerabilityTimeout ) { return true; } else { return false; } }
	}

	public bool HasVirus
	{
		set { hasVirus = value; }
		get { return hasVirus; }
	}

	public Vector3 GibsSpawnOffset
	{
		get { return gibsSpawnOffset; }
	}

	void Awake()
	{
		netController = MonoBehaviourSingleton<NetworkController>.Instance;
		gameController = MonoBehaviourSingleton<GameController>.Instance;
		
		GetFirstPersonMesh();
		

		animator = gameObject.GetComponent<Animator>();
	}

	void GetFirstPersonMesh()
	{
		// Reads the first-person arms, hand and local virus hand from the main camera. Nothing
		// changes if the camera has no CameraController.
		CameraController cameraController = MonoBehaviourSingleton<GameController>.Instance.MainCamera.GetComponent<CameraController>();

		if( cameraController != null )
		{
			armsMesh = cameraController.armsMesh;
			handMesh = cameraController.handMesh;

			localVirusHoldingHand = cameraController.virusHoldingHand;
		}
	}

	/// <summary>
	/// With a null player the hand choice is left as it was, but a held virus is still moved to the
	/// current hand.
	/// </summary>
	public void SetCorrectVirusHoldingHand( Player player )
	{
		//Change virusHoldingHand
		if( player != null )
		{
			if( player.isControllingPlayer )
			{
				virusHoldingHand = localVirusHoldingHand;
			}
			else
			{
				virusHoldingHand = remoteVirusHoldingHand;
			}
		}
		else
		{
			Debug.LogError("Could not lookup this avatars player, can not determin which hand should hold the virus (localc or remote?)");
		}

		//Re-position virus
		if( hasVirus )
		{
			// Searches the scene for the virus each time instead of using a stored reference.
			VirusAvatar virusAvatar = FindObjectOfType<VirusAvatar>();
			if( virusAvatar != null )
			{
				virusAvatar.UpdateHeldPosition( virusHoldingHand );
			}
		}
	}

	public void SetCorrectVirusHoldingHand()
	{
		Player localPlayer = gameController.LookUpAvatarOwner( this );
		
		SetCorrectVirusHoldingHand( localPlayer );
	}

	/// <summary>
	/// Reapplies mouse sensitivity and zoom reduction from GameController. Smoothing and clamp
	/// angles are set only in Start.
	/// </summary>
	public void UpdateSettings()
	{
		sensitivity = new Vector2( gameController.MouseSensitivity, gameController.MouseSensitivity );
		zoomedSensivityReduction = gameController.zoomedMouseSensivityReduction;
	}

	// Use this for initialization
	void Start () {
		netController = MonoBehaviourSingleton<NetworkController>.Instance;
		gameController = MonoBehaviourSingleton<GameController>.Instance;

		afterSpawnInvulnerabilityTimeout = gameController.afterSpawnInvulnerabilityTimeout;

		// RestartGame reads thisPlayer.team, so the owning Player must already be registered with
		// GameController when Start runs.
		RestartGame();

		if( sprintEffect )
		{
			sprintEffect.gameObject.SetActive( true );
			sprintEffect.Play();
			// The sprint system is left playing with emission off, so ApplyEffects can switch it
			// on and off by emission alone.
			sprintEffect.enableEmission = false;
		}
		
		ParticleSystem[] childParticles = gameObject.GetComponentsInChildren<ParticleSystem>();
		foreach( ParticleSystem particleSys in childParticles )
		{
			// Turns off emission on every child particle system, jetpack effects included, until
			// ApplyEffects decides otherwise.
			particleSys.enableEmission = false;
		}

		controller = gameObject.GetComponent<CharacterController>();

		GetFirstPersonMesh();

		SetCorrectVirusHoldingHand();

		//Audio
		if( audio != null  && oneShotPlayer != null )
		{
			audio.volume = gameController.SFXVolume;
			oneShotPlayer.volume = gameController.SFXVolume;

			AudioController audioController = FindObjectOfType( typeof( AudioController )) as AudioController;
			if( audioController != null )
			{
				audioController.AddSFXSource( audio );
				audioController.AddSFXSource( oneShotPlayer );
			}
		}

		firstPersonMesh = gameObject.GetComponentInChildren<FirstPersonMesh>();

		netMinPosDelta = gameController.minAvatarPosDelta;
		netMinYRotDelta = gameController.minAvatarRotDelta;
		netMinBatteryDelta = gameController.minAvatarBatDelta;
		netMaxPosDelta = gameController.maxAvatarPosDelta;
		netMaxYRotDelta = gameController.maxAvatarRotDelta;

		minClientLerpTime = gameController.lerpTimerBuffer;

		minTimeBetweenStatSync = gameController.forceAvatarStateSyncAfter;
		// 0.02 seconds short of the interval, so the first full sync goes out after roughly one
		// frame of control.
		timeSinceLastStateSync = minTimeBetweenStatSync - 0.02f;

		sensitivity = new Vector2( gameController.MouseSensitivity, gameController.MouseSensitivity );
		zoomedSensivityReduction = gameController.zoomedMouseSensivityReduction;
		smoothing = new Vector2( gameController.MouseSmoothing, gameController.MouseSmoothing );
		clampInDegrees = gameController.clampMouseInDegrees;

		targetCameraDirection = new Vector2( 0.0f, 0.0f );
	}
	
	// Update is called once per frame
	void Update ()
	{
		swapCoolDown -= Time.smoothDeltaTime;

		timeSinceSpawned += Time.smoothDeltaTime;

		// Melee timers use the raw deltaTime, while the swap, spawn and battery timers use
		// smoothDeltaTime.
		meleeAppliedCooldown += Time.deltaTime;
		meleeAppliedDuration = Mathf.Clamp( meleeAppliedDuration + Time.deltaTime, 0.0f, meleeMaxDuration );

		// Safety mode ends once the battery reaches batterySaftyLevel. Recharge below then lifts
		// it there.
		if( batteryInSaftyMode )
		{
			if( currentBattery >= batterySaftyLevel )
			{
				batteryInSaftyMode = false;
			}
		}

		//Recharge battery
		if( grounded )
		{
			// A grounded avatar recharges at the full rate and an airborne one at half. Example:
			// at 30 per second, 0.1 seconds in the air adds 1.5. Recharge also runs while the
			// jetpack drains, so the net airborne jetpack drain at the defaults is 60 - 15 = 45
			// per second.
			currentBattery += batteryRechargeRate * Time.smoothDeltaTime;
		}
		else
		{
			currentBattery += (batteryRechargeRate * 0.5f) * Time.smoothDeltaTime;
		}
		
		currentBattery = Mathf.Clamp( currentBattery, 0.0f, maxBattery );

		// Without an owner the respawn, sync and interpolation steps below are all skipped for
		// this frame.
		Player thisPlayer = gameController.LookUpAvatarOwner( this );
		if( thisPlayer == null )
		{
			Debug.LogError( "Cannot find avatars player");
			GA.API.Error.NewEvent( GA_Error.SeverityType.debug, "Cannot find players avatar." );
			return;
		}

		//If the player is dead, wait before respawning. fire event to remote players when their player should display back to the world.
		if( thisPlayer.Dead )
		{
			fRespawnRemaining -= Time.smoothDeltaTime;

			if( ( fRespawnRemaining <= 1.0f ) && ( Network.isClient ) )
			{
				GA_Queue.ForceSubmit();
			}

			// The countdown is reset before Respawn. If the spawn point is null, the player stays
			// dead and the next attempt comes about 5 seconds later.
			if( fRespawnRemaining <= 0.5f )
			{
				fRespawnRemaining = 5.5f;

				Respawn( gameController.LevelController.GetRandomSpawn( thisPlayer.team ) );
			}
		}

		if( thisPlayer.isControllingPlayer )
		{
			// While a swap is pending the hand is hidden and only the arms show.
			if( swapCoolDown > 0.0f )
			{
				handMesh.enabled = false;
				armsMesh.enabled = true;
			}
			else
			{
				handMesh.enabled = true;
				armsMesh.enabled = true;
			}

			if(( MonoBehaviourSingleton<MenuController>.Instance.MenuState == MenuState.InGameMenu)
			||( MonoBehaviourSingleton<GameController>.Instance.LevelController.Victory == true ) )
			{
				ClearEffects( thisPlayer );
			}

			// These timers advance only on the controlling peer. SendStateUpdate reads
			// timeSinceLastStateSync.
			timeSinceLastStateSync += Time.smoothDeltaTime;
			timeSinceLastAnimationSync += Time.smoothDeltaTime;

			if( timeSinceLastAnimationSync >= timeBetweenAnimationSyncs )
			{
				timeSinceLastAnimationSync = 0.0f;
				//Synchronize animations more reliably than state-update
				MonoBehaviourSingleton<ClientController>.Instance.networkView.RPC( "AnimationValues", RPCMode.Others, thisPlayer.PlayerID, animationValues.Strafe, animationValues.MovementState );
			}

		}
		else
		{
			// Interpolates a remotely controlled avatar from netPrevReal* to netReal* over the
			// duration set by SetRealPos and SetRealRotY.
			lerpedPosTime += Time.smoothDeltaTime;
			lerpedRotTime += Time.smoothDeltaTime;

			float lerpPercRot = (lerpedRotTime / (float)netRealRotSentTime);
			// The raw Euler difference is used, so a yaw gap of netMaxYRotDelta or more, including
			// a 359° to 1° wrap, snaps instead of turning. Setting the timer to 1000 sends later
			// frames to the finished branch.
			if( Mathf.Abs( transform.rotation.eulerAngles.y - netRealYRot ) >= netMaxYRotDelta )
			{
				transform.rotation = Quaternion.Euler( 0.0f, netRealYRot, 0.0f );
				lerpedRotTime = 1000.0f;
			}
			else if( lerpedRotTime >= netRealRotSentTime )
			{
				transform.rotation = Quaternion.Euler( 0.0f, netRealYRot, 0.0f );
			}
			else
			{
				// Example: from 10° to 40° over 0.2 seconds, 0.05 seconds in gives a fraction of
				// 0.25 and a yaw of 17.5°.
				float lerpedAngle = Mathf.Lerp( netPrevRealYRot, netRealYRot, lerpPercRot );
				transform.rotation = Quaternion.Euler( 0.0f, lerpedAngle, 0.0f );
			}
			
			float lerpPercPos = (lerpedPosTime / (float)netRealPosSentTime);
			// Squared distances are compared. With netMaxPosDelta at 9, a gap of 9 units or more
			// (81 squared) teleports the avatar to the target.
			if( (transform.position - netRealPos).sqrMagnitude >= ( netMaxPosDelta * netMaxPosDelta ) )
			{
				transform.position = netRealPos;
				lerpedPosTime = 1000.0f;
			} 
			else if( lerpedPosTime >= netRealPosSentTime )
			{
				transform.position = netRealPos;
			}
			else
			{
				Vector3 lerpedPos = Vector3.Lerp( netPrevRealPos, netRealPos, lerpPercPos );
				transform.position = lerpedPos;
			}
			
		}
	}

	/// <summary>
	/// Physics runs only for the live controlling avatar. Every other avatar just refreshes its
	/// grounded flags, which ClearEffects reads. Animation values are applied on every avatar.
	/// </summary>
	void FixedUpdate()
	{
		Player thisPlayer = gameController.LookUpAvatarOwner( this );
		if( thisPlayer == null )
		{
			Debug.LogError( "Cannot find avatars player");
			GA.API.Error.NewEvent( GA_Error.SeverityType.debug, "Cannot find players avatar." );
			return;
		}

		if( ( thisPlayer != null ) && thisPlayer.isControllingPlayer && ( thisPlayer.Dead == false ) )
		{
			VVIPhysics( Time.fixedDeltaTime );
		}
		else
		{
			//Re-update onground flags
			wasgrounded = grounded;
			grounded = CalcIfGrounded();
		}

		ApplyAnimationValues();
	}

	void OnApplicationQuit()
	{
		isQuiting = true;
	}

	/// <summary>
	/// Unregisters this avatar's two audio sources and drops a carried virus when the avatar is
	/// destroyed outside application shutdown.
	/// </summary>
	void OnDestroy()
	{
		//This only happens is the avatar was destoryed, i.e. the player was dropped or disconnected.
		if( !isQuiting )
		{
			if( audio != null  && oneShotPlayer != null )
			{
				AudioController audioController = FindObjectOfType( typeof( AudioController )) as AudioController;
				if( audioController != null )
				{
					audioController.RemoveSFXSource( audio );
					audioController.RemoveSFXSource( oneShotPlayer );
				}
			}
			
			if( hasVirus )
			{
				MonoBehaviourSingleton<GameController>.Instance.LevelController.VirusAvatar.Drop();
			}
		}
		
	}

	/// <summary>
	/// Reloads all tuning from GameController, refills the battery, clears the virus flag and moves
	/// the avatar to a random spawn for its team. If no spawn is found it logs, tries once more,
	/// and falls back to the origin. Only those fallback paths also reset the interpolation targets
	/// with PopToRealTransform.
	/// </summary>
	public void RestartGame()
	{
		movementSpeed.forward = gameController.walkSpeed;
		movementSpeed.backwards = gameController.backwardsSpeed;
		movementSpeed.sideways = gameController.strafeSpeed;
		movementSpeed.sprint = gameController.runSpeed;

		gravityAccel = gameController.gravity;


		jumpInitialKick = gameController.jetPackInitialKick;
		jumpAccel = gameController.jetPackAccel;

		boostDampining = gameController.boostDampining;


		maxBattery = gameController.battery;
		batteryDrainOnJetPack = gameController.batteryDrainOnJetpack;
		sprintBatteryDrain = gameController.batteryDrainOnSprint;
		batteryRechargeRate = gameController.batteryRechargeRate;

		meleeMaxDuration = gameController.meleeDuration;
		meleeAppliedDuration = 0.0f;

		meleeBatteryDrain = gameController.batteryDrainOnMelee;

		meleeMaxCooldown = gameController.meleeCooldown;
		meleeAppliedCooldown = 0.0f;

		meleeRange = gameController.meleeRange;

		currentBattery = maxBattery;
		batterySaftyLevel = gameController.batterySaftyLevel;

		HasVirus = false;

		Player thisPlayer = gameController.LookUpAvatarOwner( this );

		GameObject spawnPoint = gameController.LevelController.GetRandomSpawn( thisPlayer.team );
		if( spawnPoint )
		{
			transform.position = spawnPoint.transform.position;
			SetAvatarRotation( spawnPoint.transform.rotation );

			timeSinceSpawned = 0.0f;

			if( thisPlayer != null && thisPlayer.isControllingPlayer )
			{
				// Clears camera pitch for the controlling player. The yaw accumulator was already
				// reset by SetAvatarRotation.
				MonoBehaviourSingleton<GameController>.Instance.MainCamera.gameObject.transform.localRotation = Quaternion.identity;
			}
		}
		else
		{
			Debug.LogError( "Could not find spawn point on game restart." );
			GA.API.Error.NewEvent( GA_Error.SeverityType.critical, "Could not find spawn point on game restart." );

			spawnPoint = gameController.LevelController.GetRandomSpawn( thisPlayer.team );
			if( spawnPoint )
			{
				transform.position = spawnPoint.transform.position;
				SetAvatarRotation( spawnPoint.transform.rotation );
				
				timeSinceSpawned = 0.0f;

				SetRealPos( spawnPoint.transform.position, Network.time );
				SetRealRotY( spawnPoint.transform.rotation.eulerAngles.y, Network.time );
				PopToRealTransform();
			}
			else
			{
				transform.position = Vector3.zero;
				SetAvatarRotation( Quaternion.identity );
				SetRealPos( Vector3.zero, Network.time );
				SetRealRotY( 0.0f, Network.time );
				PopToRealTransform();
			}
		}
	}
	
	/// <summary>
	/// Revives the owner at spawnPoint. It sets the real position and pops to it so there is no
	/// interpolation from where the avatar died, and it forces a full state sync. Rotation, camera,
	/// battery and velocity resets happen only when this peer is a network client.
	/// </summary>
	public void Respawn( GameObject spawnPoint )
	{
		Player thisPlayer = MonoBehaviourSingleton<GameController>.Instance.LookUpAvatarOwner( this );

		if( spawnPoint != null )
		{
			thisPlayer.Dead = false;
			transform.position = spawnPoint.transform.position;
			SetRealPos( spawnPoint.transform.position, Network.time );
			PopToRealTransform();

			ForceStateSync();

			timeSinceSpawned = 0.0f;
			
			if( Network.isClient )
			{
				// Also resets the mouse yaw accumulator, so the next look update starts from the
				// spawn facing.
				SetAvatarRotation( spawnPoint.transform.rotation );

				Player localPlayer = MonoBehaviourSingleton<GameController>.Instance.LookUpAvatarOwner( this );

				if( localPlayer != null && localPlayer.isControllingPlayer )
				{
					MonoBehaviourSingleton<GameController>.Instance.MainCamera.gameObject.transform.localRotation = Quaternion.identity;
				}

				//Refill battery (client)
				currentBattery = maxBattery;

				//Reset remaining movements (client)
				meleeVel = Vector3.zero;
				jumpVel = Vector3.zero;
				turbineVel = Vector3.zero;
				boostVeloicty = Vector3.zero;
			}

			//Spawn effect
			GameObject spawnEffectInstance = Instantiate( spawnEffect, transform.position, Quaternion.identity ) as GameObject;
			if( spawnEffectInstance )
			{
				SpawnEffect spawnEffectRef = spawnEffectInstance.GetComponent<SpawnEffect>();
				if( spawnEffectRef )
				{
					spawnEffectRef.SetTeamColour( thisPlayer.team );
				}
			}
		}
		else
		{
			Debug.LogError( "Respawn failed, invlaid/null spawn point provided." );
			GA.API.Error.NewEvent( GA_Error.SeverityType.error, "Respawn failed, invlaid/null spawn point provided." );
		}
	}

	/// <summary>
	/// Returns at once unless this peer controls a live owner. ClearEffects first resets the
	/// animation to idle (or flying when airborne), and each later held button overwrites
	/// MovementState. The last match wins: forward plus jump ends in jumpState.
	/// </summary>
	public void TakeInput()
	{
		//Find network 'controller' id
		Player localPlayer = gameController.LookUpAvatarOwner( this );
		if( ( localPlayer == null ) || ( localPlayer.isControllingPlayer == false ) || ( localPlayer.Dead == true ) )
		{
			return;
		}
		NetworkViewID playerID = localPlayer.PlayerID;

		ClearEffects( localPlayer );

		//Movement
		if( Input.GetButton( "LeftStrafe" ) )
		{
			// Holding both strafe buttons cancels sideways movement, but rightStrafe is left as
			// the animation value.
			movementFromInput.x -= movementSpeed.sideways * Time.smoothDeltaTime;
			animationValues.Strafe = AvatarAnimationValues.leftStrafe;
			animationValues.MovementState = animationValues.strafeOnlyState;
		}

		if( Input.GetButton( "RightStrafe" ) )
		{
			movementFromInput.x += movementSpeed.sideways * Time.smoothDeltaTime;
			animationValues.Strafe = AvatarAnimationValues.rightStrafe;
			animationValues.MovementState = animationValues.strafeOnlyState;
		}

		if( Input.GetButton( "ForwardMove" ) )
		{
			// Sprint needs more battery than this frame's drain. Example: 90 per second over 0.016
			// seconds needs more than 1.44. Otherwise the press falls back to walking.
			if( Input.GetButton( "Sprint" ) && ( currentBattery > sprintBatteryDrain * Time.smoothDeltaTime ) && !batteryInSaftyMode )
			{
				movementFromInput.z += movementSpeed.sprint * Time.smoothDeltaTime;
				currentBattery -= sprintBatteryDrain * Time.smoothDeltaTime;
				CheckBatterySafty();
				animationValues.MovementState = animationValues.runState;
			}
			else
			{
				movementFromInput.z += movementSpeed.forward * Time.smoothDeltaTime;
				animationValues.MovementState = animationValues.walkState;
			}
		}

		if( Input.GetButton( "BackwardMove" ) )
		{
			movementFromInput.z -= movementSpeed.backwards * Time.smoothDeltaTime;
			animationValues.MovementState = animationValues.backwardsState;
		}

		// Jetpack needs any charge above zero and no safety mode. Each call adds the initial kick
		// (only when grounded) and the acceleration, both scaled by frame time, to jumpVel, and
		// drains batteryDrainOnJetPack per second.
		if( Input.GetButton( "Jump" ) && ( currentBattery > 0.0f ) && !batteryInSaftyMode )
		{
			if( grounded )
			{
				jumpVel.y += jumpInitialKick * Time.smoothDeltaTime;
			}

			jumpVel += jumpDirection * jumpAccel * Time.smoothDeltaTime;
			
			currentBattery -= batteryDrainOnJetPack * Time.smoothDeltaTime;
			CheckBatterySafty();

			animationValues.MovementState = animationValues.jumpState;
		}

		//Not using jetpack or trying to sprint, must be flying (or not doing anything)
		if( ( grounded == false ) && ( localPlayer.Dead == false ) )
		{
			animationValues.MovementState = animationValues.jumpState;
		}

		TakeMouseMovement( localPlayer );

		//Fire swap
		if( Input.GetButtonDown( "Fire1" ) )
		{
			LaunchSwap(playerID, localPlayer);
		}

		if( Input.GetButtonDown( "Fire2" ) )
		{
			LaunchMelee( localPlayer );
		}
	}

	/// <summary>
	/// Scales raw mouse deltas by sensitivity × smoothing, then moves _smoothMouse 1/smoothing of
	/// the way toward them. Example: sensitivity 2, smoothing 3, raw 1 gives 6, and the first frame
	/// moves from 0 to 2. The result accumulates into _mouseAbsolute.
	/// </summary>
	void TakeMouseMovement( Player player )
	{
		//Move mouse look
		Quaternion targetCameraQuat = Quaternion.Euler( targetCameraDirection );

		// Get raw mouse input for a cleaner reading on more sensitive mice.
		var mouseDelta = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y") );
		
		// Scale input against the sensitivity
		if( ( player != null ) && ( player.Zoomed ) )
		{
			// When the owner is zoomed, the scaled delta is further reduced by
			// zoomedSensivityReduction, about one third at the default.
			mouseDelta = Vector2.Scale( mouseDelta, new Vector2( sensitivity.x * smoothing.x, sensitivity.y * smoothing.y ) * zoomedSensivityReduction );
		}
		else
		{
			mouseDelta = Vector2.Scale( mouseDelta, new Vector2( sensitivity.x * smoothing.x, sensitivity.y * smoothing.y ) );
		}
		
		// Interpolate mouse movement over time to apply smoothing delta.
		_smoothMouse.x = Mathf.Lerp( _smoothMouse.x, mouseDelta.x, 1f / smoothing.x );
		_smoothMouse.y = Mathf.Lerp( _smoothMouse.y, mouseDelta.y, 1f / smoothing.y );

		// Find the absolute mouse movement value from point zero.
		_mouseAbsolute += _smoothMouse;
		
		// Clamp and apply the local x value first, so as not to be affected by world transforms.
		if (clampInDegrees.x < 360)
			_mouseAbsolute.x = Mathf.Clamp(_mouseAbsolute.x, -clampInDegrees.x * 0.5f, clampInDegrees.x * 0.5f);
		
		// Pitch is applied using _mouseAbsolute.y before the y clamp below, so that clamp takes
		// effect on the next call. targetCameraDirection stays zero, so the axis is the local
		// right axis. InvertY multiplies the angle.
		Quaternion xRotation = Quaternion.AngleAxis(_mouseAbsolute.y * MonoBehaviourSingleton<GameController>.Instance.InvertY, targetCameraQuat * Vector3.right );
		MonoBehaviourSingleton<GameController>.Instance.MainCamera.gameObject.transform.localRotation = xRotation;
		
		// Then clamp and apply the global y value.
		if (clampInDegrees.y < 360)
			_mouseAbsolute.y = Mathf.Clamp(_mouseAbsolute.y, -clampInDegrees.y * 0.5f, clampInDegrees.y * 0.5f);
		
		// Yaw is applied to the avatar itself. Its rotation holds only yaw, so transform.up is
		// world up.
		Quaternion yRotation = Quaternion.AngleAxis(_mouseAbsolute.x * MonoBehaviourSingleton<GameController>.Instance.InvertX, transform.up );
		transform.localRotation = yRotation;
	}
	
	void ResetMouseInput()
	{
		_mouseAbsolute = Vector2.zero;
	}

	/// <summary>
	/// Seeds the accumulators from the angle part of each rotation and ignores the axis, so it
	/// gives the intended angles only for rotations about the expected axes.
	/// </summary>
	void ResetMouseInput( Quaternion avatarRot, Quaternion cameraRot )
	{
		float angle;
		Vector3 axis;
		avatarRot.ToAngleAxis( out angle, out axis );
		Debug.Log( "angle: " + angle.ToString() + ",   axis: " + axis.ToString() );
		_mouseAbsolute.x = angle;
		
		cameraRot.ToAngleAxis( out angle, out axis );
		Debug.Log( "angle: " + angle.ToString() + ",   axis: " + axis.ToString() );
		_mouseAbsolute.y = angle;
	}

	/// <summary>
	/// Keeps _mouseAbsolute.x equal to the new yaw and zeroes pitch, so the next TakeMouseMovement
	/// does not snap back to the old look angle.
	/// </summary>
	public void SetAvatarRotation( Quaternion rot )
	{
		transform.localRotation = rot;
		
		_mouseAbsolute.x = rot.eulerAngles.y;
		_mouseAbsolute.y = 0.0f;
	}

	/// <summary>
	/// Needs more charge than the drain, an elapsed cooldown and no safety mode. Other avatars
	/// whose full mesh is visible and that are within meleeRange are sent to the server in one RPC.
	/// With no targets the effect plays locally. Battery and cooldown are charged either way.
	/// </summary>
	public void LaunchMelee( Player player )
	{
		if( ( meleeBatteryDrain < currentBattery ) && ( meleeAppliedCooldown > meleeMaxCooldown ) && ( !batteryInSaftyMode ) )
		{
			//Check for targets
			System.Collections.Generic.List<NetworkViewID> hitAvatars = new System.Collections.Generic.List<NetworkViewID>();

			System.Collections.ArrayList avatars = MonoBehaviourSingleton<GameController>.Instance.GetAvatars();
			// The list includes this avatar, so a count of 1 or less means there is no one else to
			// hit.
			if( ( avatars != null ) && ( avatars.Count > 1 ) )
			{
				foreach( Avatar currentAvatar in avatars )
				{
					if( currentAvatar == player.Avatar )
					{
						continue;
					}

					//Check avatar is atleast visible
					if( currentAvatar.fullMesh.isVisible == false )
					{
						continue;
					}

					// Squared range compare. Example: range 1.5 accepts targets up to 2.25 squared
					// units away.
					Vector3 displacement = currentAvatar.transform.position - transform.position;
					if( displacement.sqrMagnitude > ( meleeRange * meleeRange ) )
					{
						continue;
					}
					else
					{
						hitAvatars.Add( currentAvatar.networkView.viewID );
					}
				}
			}

			if( hitAvatars.Count > 0 )
			{
				MonoBehaviourSingleton<ServerController>.Instance.networkView.RPC( "ProcessMeleeMessage", RPCMode.Server, networkView.viewID, hitAvatars.ToArray() );
			}
			else
			{
				PlayMeleeEffect();
			}

			currentBattery -= meleeBatteryDrain;
			CheckBatterySafty();
			meleeAppliedCooldown = 0.0f;
		}
	}

	/// <summary>
	/// Restarts the push. VVIPhysics lerps the speed from the force's magnitude down to 0 over
	/// meleeMaxDuration. Example: magnitude 50 and duration 0.25 give 25 units per second at 0.125
	/// seconds.
	/// </summary>
	public void ApplyMelee( Vector3 force )
	{
		meleeAppliedDuration = 0.0f;
		meleeMaxForce = force.magnitude;
		meleeDirection = force.normalized;
	}

	/// <summary>
	/// Aims the effect with a child camera's forward when one exists, otherwise with the avatar's
	/// forward. It spawns 1.5 units above the pivot.
	/// </summary>
	public void PlayMeleeEffect()
	{
		Camera meleeCamera = GetComponentInChildren<Camera>();
		if( meleeCamera != null )
		{
			Quaternion spawnRot = Quaternion.LookRotation( meleeCamera.transform.forward );
			Instantiate( forceVFX, transform.position + new Vector3(0,1.5f,0), spawnRot );
		}
		else
		{
			Quaternion spawnRot = Quaternion.LookRotation( transform.forward );
			Instantiate( forceVFX, transform.position + new Vector3(0,1.5f,0), spawnRot );
		}

		oneShotPlayer.PlayOneShot( meleeActivatedSFX );
	}

	/// <summary>
	/// Fires from the local controlling player. It spawns the missile one unit in front of the main
	/// camera, sets the cooldown to the projectile lifetime, broadcasts from clients, and hands
	/// over a carried virus.
	/// </summary>
	public void LaunchSwap(NetworkViewID playerID, Player theplayer)
	{
		if( swapCoolDown > 0.0f )
		{
			return;
		}

		if( ( theplayer != null ) && ( missile == null ) && ( theplayer.Dead == false ) && ( gameController.LevelController.Victory == false ) )
		{
			firstPersonMesh.SwapShot();

			Vector3 camFowardPos = gameController.MainCamera.transform.position + gameController.MainCamera.transform.forward;
			// Combines the camera rotation with the prefab's own rotation, so the prefab's
			// orientation offset is kept.
			Quaternion camDir = gameController.MainCamera.transform.rotation * missilePrefab.transform.rotation;
			
			missile = (GameObject)Instantiate(missilePrefab, camFowardPos, camDir);
			MissileScript missileScriptRef = missile.GetComponent<MissileScript>();
			missileScriptRef.Owner = theplayer;
			missileScriptRef.OwnerAvatar = this.gameObject;
			missileScriptRef.SetTeamTextures( theplayer.team );

			// Assigned to the field, not the property, so the setter does not retire the missile
			// just created.
			swapCoolDown = gameController.projectileLifetime;
			
			if( missile.GetComponent<MissileScript>().Owner == null )
			{
				Debug.LogError("Invalid player as owner of missile, player ID is: " + playerID);
				GA.API.Error.NewEvent( GA_Error.SeverityType.error, "Invalid player as owner of missile (local)" );

				Destroy( missile );
				// A negative cooldown lets the next press fire at once after a rejected launch.
				swapCoolDown = -10.0f;
				return;
			}

			if( Network.isClient )
			{
				// The position and rotation become data[0] and data[1] for the remote LaunchSwap
				// overload.
				netController.networkView.RPC( "AvatarLaunchSwap", RPCMode.Others, playerID, camFowardPos, camDir );
			}

			// If we have the Virus, fire it off with the missile.
			if(hasVirus)
			{
				missileScriptRef.HasVirus = true;
				hasVirus = false;

				gameController.LevelController.VirusAvatar.Fired(missile);
			}

			
		}

	}
	
	/// <summary>
	/// Replays a remote launch from data[0] (Vector3) and data[1] (Quaternion). It is ignored while
	/// a missile already exists. player.team is read before the owner check, so the ID must
	/// resolve. A rejected launch here leaves the cooldown set.
	/// </summary>
	public void LaunchSwap(NetworkViewID playerID, object[] data)
	{
		if( missile == null )
		{
			Vector3 pos = (Vector3)data[0];
			Quaternion rot = (Quaternion)data[1];

			Player player = gameController.LookUpPlayer( playerID );

			missile = (GameObject)Instantiate(missilePrefab, pos, rot);
			MissileScript missileScriptRef = missile.GetComponent<MissileScript>();
			missileScriptRef.Owner = player;
			missileScriptRef.OwnerAvatar = this.gameObject;
			missileScriptRef.SetTeamTextures( player.team );

			swapCoolDown = gameController.projectileLifetime;

			if( missile.GetComponent<MissileScript>().Owner == null || missileScriptRef.Owner.Dead )
			{
				Debug.LogError("Invalid player as owner of missile, player ID is: " + playerID);
				GA.API.Error.NewEvent( GA_Error.SeverityType.error, "Invalid player as owner of missile (remote)" );

				Destroy( missile );
				return;
			}

			// If we have the Virus, fire it off with the missile.
			if(hasVirus)
			{
				missileScriptRef.HasVirus = true;
				hasVirus = false;

				gameController.LevelController.VirusAvatar.Fired(missile);
			}
		}
	}

	/// <summary>
	/// Order matters: refresh the contact flags, apply gravity, decay the boost, compute the melee
	/// push, cancel vertical velocity on the step contact begins, move, then clear the input and
	/// record the new transform as this peer's real position.
	/// </summary>
	void VVIPhysics( float deltaTime )
	{
		wasgrounded = grounded;
		grounded = CalcIfGrounded();

		wasroofed = roofed;
		roofed = CalcIfRoofed();

		if( !grounded )
		{
			// Example: gravity 9.81 at a 0.02 second step adds -0.196 to jumpVel.y on each
			// airborne step.
			jumpVel += gravityDirection * gravityAccel * deltaTime;
		}

		DampenBoostVelocity( deltaTime );

		//Melee
		if( meleeAppliedDuration < meleeMaxDuration )
		{
			//Perc 0.0 - 1.0
			float meleeTimePerc = (meleeAppliedDuration/meleeMaxDuration);
			meleeVel = meleeDirection * Mathf.Lerp( meleeMaxForce, 0.0f, meleeTimePerc );
		}
		else
		{
			meleeVel = Vector3.zero;
		}

		//On ground, check for falling through floor
		if( grounded && !wasgrounded )
		{
			//If we went through the floor while jumping, reset velocity
			if( jumpVel.y <= 0.0f )
			{
				jumpVel = Vector3.zero;
			}

			//If we went through the floor while flying, reset velocity
			if( turbineVel.y <= 0.0f )
			{
				turbineVel = Vector3.zero;
			}

			//If we went through the floor while flying, reset velocity
			if( boostVeloicty.y <= 0.0f )
			{
				boostVeloicty.y = 0.0f;
			}
		}

		//In roof, check for falling through floor
		if( roofed && !wasroofed )
		{
			//If we went through the floor while jumping, reset velocity
			if( jumpVel.y >= 0.0f )
			{
				jumpVel = Vector3.zero;
			}
			
			//If we went through the floor while flying, reset velocity
			if( turbineVel.y >= 0.0f )
			{
				turbineVel = Vector3.zero;
			}
			
			//If we went through the floor while flying, reset velocity
			if( boostVeloicty.y >= 0.0f )
			{
				boostVeloicty.y = 0.0f;
			}
		}
		
		// Horizontal input is already scaled by frame time in TakeInput. Only the vertical
		// velocity is multiplied by deltaTime here.
		Vector3 vel = new Vector3( movementFromInput.x, (jumpVel.y + turbineVel.y) * deltaTime, movementFromInput.z );

		// Input movement is rotated from avatar space to world space, while the melee and boost
		// velocities are already in world space.
		controller.Move( ( transform.rotation * vel ) );
		controller.Move( meleeVel * deltaTime + boostVeloicty * deltaTime );

		movementFromInput.Set( 0.0f, 0.0f, 0.0f );
		
		// Keeps the real targets at the actual transform on the controlling peer, so a later
		// PopToRealTransform does not move it.
		SetRealPos( transform.position, Network.time );
		SetRealRotY( transform.rotation.eulerAngles.y, Network.time );
	}

	public void AddJumpVelocity( Vector3 jumpVel )
	{
		this.jumpVel += jumpVel;
	}

	/// <summary>
	/// The vertical part goes into jumpVel, so gravity and the landing and ceiling checks apply to
	/// it. The horizontal parts go into the decaying boost.
	/// </summary>
	public void AddBoostVelocity( Vector3 boostVel )
	{
		boostVeloicty.x += boostVel.x;
		jumpVel.y += boostVel.y;
		boostVeloicty.z += boostVel.z;
	}

	/// <summary>
	/// Each step subtracts from x and z their share of boostDampining × deltaTime along the boost
	/// direction, and zeroes a component once it is within that step. Example: boost (3,0,4),
	/// damping 25, step 0.02 gives (0.3,0,0.4), leaving (2.7,0,3.6).
	/// </summary>
	void DampenBoostVelocity( float deltaTime )
	{
		Vector3 vecToZero = boostVeloicty.normalized * boostDampining * deltaTime;
		float absToZero = vecToZero.x;
		if( ( boostVeloicty.x <= absToZero ) && ( boostVeloicty.x >= -absToZero ) )
		{
			boostVeloicty.x = 0.0f;
		}
		else
		{
			boostVeloicty.x -= absToZero;
		}
		
		absToZero = vecToZero.z;
		if( ( boostVeloicty.z <= absToZero ) && ( boostVeloicty.z >= -absToZero ) )
		{
			boostVeloicty.z = 0.0f;
		}
		else
		{
			boostVeloicty.z -= absToZero;
		}
	}

	/// <summary>
	/// Returns true on the first hit of up to nine rays: a centre ray straight down, four rays
	/// toward points twice the down distance below and one side distance out, then four horizontal
	/// rays. Every ray except the centre one is 0.33 long, so a wall within 0.33 units also counts
	/// as ground.
	/// </summary>
	bool CalcIfGrounded()
	{
		RaycastHit hitInfo = new RaycastHit();

		Vector3 centrePos = transform.position;

		//Cast centre ray downwards
		Ray theRay = new Ray( centrePos, Vector3.down );
		if( Physics.Raycast( theRay, out hitInfo, groundedRaycastDownDist ) )
		{
			return true;
		}

		//Cast rays down and out on each side of the box.
		Vector3 rayTarget = centrePos + (Vector3.down * (groundedRaycastDownDist*2.0f));

		// Example: with both distances 0.15, each diagonal points 0.3 down and 0.15 out, about
		// 0.335 long, so 0.33 nearly reaches its target.
		Vector3 frontTarget = rayTarget + ( transform.forward * groundedRaycastSideDist );
		Vector3 backTarget = rayTarget + ( -transform.forward * groundedRaycastSideDist );
		Vector3 leftTarget = rayTarget + ( -transform.right * groundedRaycastSideDist );
		Vector3 rightTarget = rayTarget + ( transform.right * groundedRaycastSideDist );

		Vector3 rayForward = frontTarget - centrePos;
		theRay = new Ray( centrePos, rayForward );
		if( Physics.Raycast( theRay, out hitInfo, 0.33f ) )
		{
			return true;
		}

		Vector3 rayBack = backTarget - centrePos;
		theRay = new Ray( centrePos, rayBack );
		if( Physics.Raycast( theRay, out hitInfo, 0.33f ) )
		{
			return true;
		}

		Vector3 rayLeft = leftTarget - centrePos;
		theRay = new Ray( centrePos, rayLeft );
		if( Physics.Raycast( theRay, out hitInfo, 0.33f ) )
		{
			return true;
		}

		Vector3 rayRight = rightTarget - centrePos;
		theRay = new Ray( centrePos, rayRight );
		if( Physics.Raycast( theRay, out hitInfo, 0.33f ) )
		{
			return true;
		}
		

		//Cast even shorter rays park user indicates intent to collider with floor

		Vector3 shortForward = transform.forward * groundedRaycastSideDist;
		theRay = new Ray( centrePos, shortForward );
		if( Physics.Raycast( theRay, out hitInfo, 0.33f ) )
		{
			return true;
		}

		Vector3 shortBackward = -transform.forward * groundedRaycastSideDist;
		theRay = new Ray( centrePos, shortBackward );
		if( Physics.Raycast( theRay, out hitInfo, 0.33f ) )
		{
			return true;
		}

		Vector3 shortLeft = -transform.right * groundedRaycastSideDist;
		theRay = new Ray( centrePos, shortLeft );
		if( Physics.Raycast( theRay, out hitInfo, 0.33f ) )
		{
			return true;
		}

		Vector3 shortRight = transform.right * groundedRaycastSideDist;
		theRay = new Ray( centrePos, shortRight );
		if( Physics.Raycast( theRay, out hitInfo, 0.33f ) )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Casts 0.15 units straight up from 2 units above the pivot.
	/// </summary>
	bool CalcIfRoofed()
	{
		RaycastHit hitInfo = new RaycastHit();

		Vector3 centrePos = transform.position + new Vector3( 0.0f, 2.0f, 0.0f );

		//Cast centre ray upwards
		Ray theRay = new Ray( centrePos, Vector3.up );
		if( Physics.Raycast( theRay, out hitInfo, 0.15f ) )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Expects a float strafe and an int movement state. Values of other types throw when cast.
	/// </summary>
	public void ReciveAnimationValues( object[] values )
	{
		animationValues.Strafe = (float)values[0];
		animationValues.MovementState = (int)values[1];
	}

	void ApplyAnimationValues()
	{
		if( animator == null )
		{
			Debug.LogError( "No animator attached to avatar!");
			return;
		}
		
		animator.SetFloat( animationValues.strafeParamName, animationValues.Strafe );
		animator.SetInteger( animationValues.MovementStateParamName, animationValues.MovementState );
	
		ApplyEffects();
	}

	/// <summary>
	/// Jetpack particles show only on avatars this peer does not control, but audio plays for all.
	/// The jetpack and sprint loops share one AudioSource, and each branch stops it only when its
	/// own clip is loaded, so one state does not silence the other's clip.
	/// </summary>
	void ApplyEffects()
	{
		Player avatarOwner = MonoBehaviourSingleton<GameController>.Instance.LookUpAvatarOwner( this );
		if( avatarOwner == null )
		{
			return;
		}

		//Jump effects
		if( animationValues.MovementState == animationValues.jumpState )
		{
			//Only emit jetpack emissions when the player isn't controlling the avatar (only other views)
			if( avatarOwner.isControllingPlayer == false )
			{
				foreach( ParticleSystem currentJetPack in jetPackEffects )
				{
					currentJetPack.gameObject.SetActive( true );
				}
			}
			else
			{
				foreach( ParticleSystem currentJetPack in jetPackEffects )
				{
					currentJetPack.gameObject.SetActive( false );
				}
			}

			audio.clip = jetpackingSFX;
			if( !audio.isPlaying )
			{
				audio.Play();
			}
		}
		else
		{
			foreach( ParticleSystem currentJetPack in jetPackEffects )
			{
				currentJetPack.gameObject.SetActive( false );
			}

			if( ( audio.clip == jetpackingSFX ) && ( audio.isPlaying ) )
			{
				audio.Stop();
			}
		}

		//Sprint emmisons only apply to other avatars (not controlled by this player)
		if( animationValues.MovementState == animationValues.runState )
		{
			if( avatarOwner.isControllingPlayer == false )
			{
				sprintEffect.enableEmission = true;
			}

			audio.clip = sprintSFX;
			if( !audio.isPlaying )
			{
				audio.Play();
			}
		}
		else
		{
			// Emission is switched off for every owner, while the sprint branch turns it on only
			// for avatars this peer does not control.
			sprintEffect.enableEmission = false;

			if( ( audio.clip == sprintSFX ) && ( audio.isPlaying ) )
			{
				audio.Stop();
			}
		}
	}

	public void PlayScoreSFX()
	{
		if( oneShotPlayer != null )
		{
			oneShotPlayer.PlayOneShot( scoreSFX );
		}
	}

	public void PlayDeathSFX()
	{
		if( oneShotPlayer != null )
		{
			oneShotPlayer.PlayOneShot( deathSFX );
		}	
	}

	public void PlaySwapedSFX()
	{
		if( oneShotPlayer != null )
		{
			oneShotPlayer.PlayOneShot( swapedSFX );
		}	
	}

	/// <summary>
	/// Sets the idle default that TakeInput's button checks then overwrite. An airborne live owner
	/// gets the flying state instead.
	/// </summary>
	public void ClearEffects( Player player )
	{
		animationValues.Idle();

		//If not on the ground (park by running out if ledge) playy flying animation (but not if dead)
		if( ( grounded == false ) && ( player.Dead == false ) )
		{
			animationValues.MovementState = animationValues.jumpState;
		}
	}

 	/// <summary>
 	/// Applies a remote avatar's state. It is skipped for the controlling peer and for dead owners,
 	/// and the data layout depends on messageID and matches the argument order SendStateUpdate uses
 	/// after the view ID. The battery is assigned directly, without the property's clamp.
 	/// </summary>
 	public void UpdateStateFromNetwork(object[] data, double sentTime, NetMessageID messageID)
	{
		Player thisPlayer = MonoBehaviourSingleton<GameController>.Instance.LookUpAvatarOwner( this );
		// Updates for an avatar with no owner, or for the one this peer controls, are ignored.
		if( ( thisPlayer == null ) || ( thisPlayer.isControllingPlayer == true ) )
		{
			return;
		}

		if( thisPlayer.Dead )
		{
			return;
		}

		//Never apply a non-relevant update.
		if( ( sentTime > timeOfLastSwap ) && ( sentTime > timeOfLastStateUpdate ) )
		{
			//Never apply an update if it's less relevant than the last one we applied.
			timeOfLastStateUpdate = sentTime;

			switch( messageID )
			{
				case NetMessageID.AvatarStateUpdate:
					SetRealPos( (Vector3)data[0], sentTime );
					SetRealRotY( (float)data[1], sentTime );
					currentBattery = (float)data[2];
					break;
				
				case NetMessageID.AvatarStateUpdatePosBatOnly:
					SetRealPos( (Vector3)data[0], sentTime );
					currentBattery = (float)data[1];
					break;

				
				case NetMessageID.AvatarStateUpdatePosOnly:
					SetRealPos( (Vector3)data[0], sentTime );
					break;

				
				case NetMessageID.AvatarStateUpdatePosRotOnly:
					SetRealPos( (Vector3)data[0], sentTime );
					SetRealRotY( (float)data[1], sentTime );
					break;

				
				case NetMessageID.AvatarStateUpdateRotOnly:
					SetRealRotY( (float)data[0], sentTime );
					break;
			}
		}
	}

	/// <summary>
	/// Once the interval has passed, everything is sent and the timer resets. Before that, only
	/// large changes are sent: position past netMinPosDelta (2 gives 4 squared), yaw past
	/// netMinYRotDelta, or a battery drop past netMinBatteryDelta. Rises in battery wait for a full
	/// sync. Only the full branch resets the timer.
	/// </summary>
	public void SendStateUpdate( NetworkViewID playerID )
	{
		bool needsPos = false;
		bool needsRot = false;
		bool needsBat = false;

		//Don't send an update every frame, allow error values to build-up to send different types of data
        if( timeSinceLastStateSync > minTimeBetweenStatSync )
		{
			needsPos = true;
			needsRot = true;
			needsBat = true;
		}
		else
		{
			//Send less updates, but always send data that signifies a big chance
			if( (transform.position - netPrevPos).sqrMagnitude > (netMinPosDelta * netMinPosDelta) )
			{
				needsPos = true;
			}
			
			// The raw Euler difference is used, so crossing 0°/360° counts as a large change and
			// is sent.
			if( Mathf.Abs( transform.localRotation.eulerAngles.y - netPrevYRot ) > netMinYRotDelta )
			{
				needsRot = true;
			}
			
			if( ( currentBattery < netPrevBattery ) && ( Mathf.Abs( currentBattery - netPrevBattery ) > netMinBatteryDelta ) )
			{
				needsBat = true;
			}
		}



		if( needsPos && needsRot && needsBat )
		{
			//Send full update
			MonoBehaviourSingleton<NetworkController>.Instance.networkView.RPC( "AvatarStateUpdate", RPCMode.Others, networkView.viewID, transform.position, transform.rotation.eulerAngles.y, currentBattery );
			netPrevBattery = currentBattery;
			netPrevPos = transform.position;
			netPrevYRot = transform.rotation.eulerAngles.y;
			timeSinceLastStateSync = 0.0f;
		}
		else if( needsPos && needsRot )
		{
			//Send full update minus battery
			MonoBehaviourSingleton<NetworkController>.Instance.networkView.RPC( "AvatarStateUpdatePosRotOnly", RPCMode.Others, networkView.viewID, transform.position, transform.rotation.eulerAngles.y );
			netPrevPos = transform.position;
			netPrevYRot = transform.rotation.eulerAngles.y;
		}
		else if( needsPos && needsBat )
		{
			//Send full update minus rotation
			MonoBehaviourSingleton<NetworkController>.Instance.networkView.RPC( "AvatarStateUpdatePosBatOnly", RPCMode.Others, networkView.viewID, transform.position, currentBattery );
			netPrevBattery = currentBattery;
			netPrevPos = transform.position;
		}
		else if( needsPos )
		{
			//Send pos only
			MonoBehaviourSingleton<NetworkController>.Instance.networkView.RPC( "AvatarStateUpdatePosOnly", RPCMode.Others, networkView.viewID, transform.position );
			netPrevPos = transform.position;
		}
		else if( needsRot )
		{
			//Send rot only
			MonoBehaviourSingleton<NetworkController>.Instance.networkView.RPC( "AvatarStateUpdateRotOnly", RPCMode.Others, networkView.viewID, transform.rotation.eulerAngles.y );
			netPrevYRot = transform.rotation.eulerAngles.y;
		}
	}

	/// <summary>
	/// Adds twice the interval, so the next SendStateUpdate exceeds it from any non-negative timer
	/// value.
	/// </summary>
	public void ForceStateSync()
	{
		//Enforce sending next state updage
		timeSinceLastStateSync += (minTimeBetweenStatSync*2);
	}

	//Save a previous position and time for use in interpolating from old to new network state (bypassing problems with traveling trough unknown area's i.e. map).
	public void SetRealPos( Vector3 pos, double sentTime )
	{
		netPrevRealPos = transform.position;
		netRealPos = pos;

		lerpedPosTime = 0.0f;
		netRealPosSentTime = (Network.time-sentTime) + minClientLerpTime;
	}

	public void SetRealRotY( float rotY, double sentTime )
	{
		netPrevRealYRot = transform.rotation.eulerAngles.y;
		netRealYRot = rotY;

		lerpedRotTime = 0.0f;
		netRealRotSentTime = (Network.time-sentTime) + minClientLerpTime;
	}

	/// <summary>
	/// Snaps to the targets and makes the start points equal to them, so any interpolation fraction
	/// yields the target until new state arrives.
	/// </summary>
	public void PopToRealTransform()
	{
		transform.position = netRealPos;
		transform.rotation = Quaternion.Euler( 0.0f, netRealYRot, 0.0f );

		netPrevRealPos = netRealPos;
		netPrevRealYRot = netRealYRot;

		netRealPosSentTime = Network.time;
		netRealRotSentTime = Network.time;
	}

	/// <summary>
	/// Colours the team with either blue or red.
	/// </summary>
	/// <param name="team">New team.</param>
	public void SetTeamColour( Team team, bool isControllingPlayer )
	{
		if( armsMesh == null || handMesh == null )
		{
			GetFirstPersonMesh();
		}

		if( team == Team.Blue )
		{
			fullMesh.material.SetTexture( "_Diffuse", blueTeamTexture );
			fullMesh.material.SetTexture( "_Specular", blueTeamSpecular );
			fullMesh.material.SetTexture( "_Emissive", blueTeamEmissive );

			//If controlling first person mesh, set the first pearson mesh as well
			if( isControllingPlayer && armsMesh != null && handMesh != null )
			{
				//Arms
				armsMesh.material.SetTexture( "_Diffuse", blueTeamTexture );
				armsMesh.material.SetTexture( "_Specular", blueTeamSpecular );
				armsMesh.material.SetTexture( "_Emissive", blueTeamEmissive );

				//Hand
				handMesh.material.SetTexture( "_Diffuse", blueTeamHandTexture );
				handMesh.material.SetTexture( "_Specular", blueTeamHandSpecular );
				handMesh.material.SetTexture( "_Emissive", blueTeamHandEmissive );
			}

			//Overide particles
			foreach( ParticleSystem currentJetPack in jetPackEffects )
			{
				currentJetPack.startColor = MonoBehaviourSingleton<GameController>.Instance.blueTeamColour;
			}
			sprintEffect.startColor = MonoBehaviourSingleton<GameController>.Instance.blueTeamColour;
		}
		else
		{
			fullMesh.material.SetTexture( "_Diffuse", redTeamTexture );
			fullMesh.material.SetTexture( "_Specular", redTeamSpecular );
			fullMesh.material.SetTexture( "_Emissive", redTeamEmissive );

			//If controlling first person mesh, set the first pearson mesh as well
			if( isControllingPlayer && armsMesh != null && handMesh != null )
			{
				//Arms
				armsMesh.material.SetTexture( "_Diffuse", redTeamTexture );
				armsMesh.material.SetTexture( "_Specular", redTeamSpecular );
				armsMesh.material.SetTexture( "_Emissive", redTeamEmissive );
				
				//Hand
				handMesh.material.SetTexture( "_Diffuse", redTeamHandTexture );
				handMesh.material.SetTexture( "_Specular", redTeamHandSpecular );
				handMesh.material.SetTexture( "_Emissive", redTeamHandEmissive );
			}

			//Overide particles
			foreach( ParticleSystem currentJetPack in jetPackEffects )
			{
				currentJetPack.startColor = MonoBehaviourSingleton<GameController>.Instance.redTeamColour;
			}
			sprintEffect.startColor = MonoBehaviourSingleton<GameController>.Instance.redTeamColour;
		}
	}

	/// <summary>
	/// The first pass switches every child renderer, first-person ones included. The second pass
	/// sets the first-person object's renderers to the opposite state. EnableVirusMeshes runs after
	/// each MeshRenderer is switched, so a carried virus stays visible.
	/// </summary>
	public void EnableFirstPersonMeshMode( bool firstPerson )
	{
		//Disable/Enaable default mesh
		MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach( MeshRenderer childRenderer in meshRenderers )
		{
			childRenderer.enabled = !firstPerson;

			EnableVirusMeshes();
		}
		
		SkinnedMeshRenderer[] skinMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach( SkinnedMeshRenderer skinnedMeshRenderer in skinMeshRenderers )
		{
			skinnedMeshRenderer.enabled = !firstPerson;
		}

		//Disable/enable first person mesh
		if( firstPersonMesh == null )
		{
			firstPersonMesh = gameObject.GetComponentInChildren<FirstPersonMesh>();
		}

		if( firstPersonMesh != null )
		{
			GameObject firstPersonObj = firstPersonMesh.gameObject;

			//Disable/Enaable default mesh
			MeshRenderer[] firstPersonMeshRenderers = firstPersonObj.GetComponentsInChildren<MeshRenderer>();
			foreach( MeshRenderer childRenderer in firstPersonMeshRenderers )
			{
				childRenderer.enabled = firstPerson;

				EnableVirusMeshes();
			}
			
			SkinnedMeshRenderer[] fSkinMeshRenderers = firstPersonObj.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach( SkinnedMeshRenderer skinnedMeshRenderer in fSkinMeshRenderers )
			{
				skinnedMeshRenderer.enabled = firstPerson;
			}
		}
	}

	/// <summary>
	/// Hides all child renderers, then keeps a carried virus visible with EnableVirusMeshes.
	/// </summary>
	public void DisableMeshes()
	{
		MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach( MeshRenderer childRenderer in meshRenderers )
		{
			childRenderer.enabled = false;

			EnableVirusMeshes();
		}
		
		SkinnedMeshRenderer[] skinMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach( SkinnedMeshRenderer skinnedMeshRenderer in skinMeshRenderers )
		{
			skinnedMeshRenderer.enabled = false;
		}
	}

	public void EnableMeshes()
	{
		MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach( MeshRenderer childRenderer in meshRenderers )
		{
			childRenderer.enabled = true;
		}
		
		SkinnedMeshRenderer[] skinMeshRenderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach( SkinnedMeshRenderer skinnedMeshRenderer in skinMeshRenderers )
		{
			skinnedMeshRenderer.enabled = true;
		}
	}

	/// <summary>
	/// Turns on every MeshRenderer under the level's VirusAvatar, but only while this avatar holds
	/// the virus.
	/// </summary>
	void EnableVirusMeshes()
	{
		// check if we've the virus, and re-enable it
		if(hasVirus)
		{
			var virusMeshes = gameController.LevelController.VirusAvatar.GetComponentsInChildren<MeshRenderer>();
			foreach(var vMesh in virusMeshes)
				vMesh.enabled = true;
		}
	}

	/// <summary>
	/// At 1 or below the battery is zeroed and safety mode starts. Example: with a safety level of
	/// 10, a grounded recharge of 30 per second ends it after about 0.33 seconds.
	/// </summary>
	void CheckBatterySafty()
	{
		if( currentBattery <= 1.0f )
		{
			currentBattery = 0.0f;
			batteryInSaftyMode = true;
		}
	}

	/// <summary>
	/// Draws the same ray directions as CalcIfGrounded and CalcIfRoofed. The side rays are drawn to
	/// their target points, and the roof ray is drawn one unit long.
	/// </summary>
	void OnDrawGizmos()
	{
		Color previousColour = Gizmos.color;
		Gizmos.color = Color.black;
		
		Vector3 centrePos = transform.position;
		Gizmos.DrawRay( centrePos, Vector3.down * groundedRaycastDownDist );
		
		//Cast rays down and out on each side of the box.
		Vector3 rayTarget = centrePos + (Vector3.down * (groundedRaycastDownDist*2.0f));
		
		Vector3 frontTarget = rayTarget + ( transform.forward * groundedRaycastSideDist );
		Vector3 backTarget = rayTarget + ( -transform.forward * groundedRaycastSideDist );
		Vector3 leftTarget = rayTarget + ( -transform.right * groundedRaycastSideDist );
		Vector3 rightTarget = rayTarget + ( transform.right * groundedRaycastSideDist );
		
		Vector3 rayForward = frontTarget - centrePos;
		Gizmos.DrawRay( centrePos, rayForward );
		
		Vector3 rayBack = backTarget - centrePos;
		Gizmos.DrawRay( centrePos, rayBack );
		
		Vector3 rayLeft = leftTarget - centrePos;
		Gizmos.DrawRay( centrePos, rayLeft );
		
		Vector3 rayRight = rightTarget - centrePos;
		Gizmos.DrawRay( centrePos, rayRight );
		
		//Cast even shorter rays park user indicates intent to collider with floor
		
		Vector3 shortForward = transform.forward * groundedRaycastSideDist;
		Gizmos.DrawRay( centrePos, shortForward );
		
		Vector3 shortBackward = -transform.forward * groundedRaycastSideDist;
		Gizmos.DrawRay( centrePos, shortBackward );
		
		Vector3 shortLeft = -transform.right * groundedRaycastSideDist;
		Gizmos.DrawRay( centrePos, shortLeft );
		
		Vector3 shortRight = transform.right * groundedRaycastSideDist;
		Gizmos.DrawRay( centrePos, shortRight );

		//Roof ray
		Gizmos.color = Color.white;
		Gizmos.DrawRay( transform.position + new Vector3( 0.0f, 2.0f, 0.0f ), Vector3.up );

		//Restore colour
		Gizmos.color = previousColour;
	}

	/// <summary>
	/// Per second speeds for each movement direction, filled by RestartGame and scaled by frame
	/// time in TakeInput.
	/// </summary>
	public class MovementStats
	{
		public float sprint;
		public float forward;
		public float sideways;
		public float backwards;
	}
}
