using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class MissileScript : MonoBehaviour {
	private bool destroy = false;
	/// <summary>
	/// Static lists that are never added to, so every missile prespawns its own death effect and
	/// gibs in Start.
	/// </summary>
	private static List<GameObject> MissileTrail = new List<GameObject>();
	private static List<GameObject> Gibs = new List<GameObject>();
	
	public GameObject gibs;
	public GameObject deathEffect;
	public AudioClip  launchedSFX;
	public AudioClip  flyingSFX;
	public AudioClip  deathSFX;

	public Texture		redTeamHandTexture;
	public Texture		redTeamHandSpecular;
	public Texture		redTeamHandEmissive;
	public Material		redTeamTrailMat;
	public Texture		blueTeamHandTexture;
	public Texture		blueTeamHandSpecular;
	public Texture		blueTeamHandEmissive;
	public Material		blueTeamTrailMat;
	public	MeshRenderer		handMesh;	// this is the faux missile mesh and is a child of the model prefab.
	public	TrailRenderer		trail;		// this is the trail renderer of the missile prefab.
	public  ParticleSystem[]	trailParticleEffects;
	private GameObject			deathEffectInstance;
	private GameObject			gibsInstance;

	private Player				owner;
	private GameObject			ownerAvatar;

	[HideInInspector] public float	velocity = 1200.0f;					// set in the prefab but can also be set at runtime.

	[HideInInspector] public float	maxLifetime;
	[HideInInspector] public float	remainingLifetime;
	/// <summary>
	/// Tracking range is kept squared so targets can be compared with sqrMagnitude without a square
	/// root.
	/// </summary>
	private float					trackingDistanceSqr = 30.0f * 30.0f;
	/// <summary>
	/// Homing is suppressed for this many seconds after launch so the missile first leaves the
	/// shooter.
	/// </summary>
	private float					trackingStartDelay = 0.085f;
	private float					destroyTimer = 2.0f;
	private float					missileTrackingAngle = 30.0f;
	private bool					hasVirus = false;
	/// <summary>
	/// Set on the first successful swap so one missile cannot swap with several players.
	/// </summary>
	private bool					exhausted = false;

	private float					virusCarrySpeedPenalty;
	private float					lifeTime;
	private AnimationCurve			missileTurningCurve;
	private bool					drawGizmo = true;

	public Player Owner {
		get {
			return owner;
		}
		set {
			owner = value;
		}
	}

	public GameObject OwnerAvatar {
		get {
			return ownerAvatar;
		}
		set {
			ownerAvatar = value;
		}
	}

	public bool HasVirus {
		get {
			return hasVirus;
		}
		set {
			hasVirus = value;
		}
	}


	void Start () {
		// Every tuning value comes from GameController at Start, overriding the field defaults and
		// any value set earlier.
		maxLifetime = MonoBehaviourSingleton<GameController>.Instance.projectileLifetime;
		remainingLifetime = MonoBehaviourSingleton<GameController>.Instance.projectileLifetime;
		velocity = MonoBehaviourSingleton<GameController>.Instance.projectileSpeed;
		virusCarrySpeedPenalty = MonoBehaviourSingleton<GameController>.Instance.virusCarrySpeedPenalty;
		trackingDistanceSqr = MonoBehaviourSingleton<GameController>.Instance.missileTrackingDistanceSqr;
		trackingStartDelay = MonoBehaviourSingleton<GameController>.Instance.missileTrackingStartDelay;
		missileTrackingAngle = MonoBehaviourSingleton<GameController>.Instance.missileTrackingAngle;
		missileTurningCurve = MonoBehaviourSingleton<GameController>.Instance.missileTurningCurve;
		drawGizmo = MonoBehaviourSingleton<GameController>.Instance.missileDebugGizmo;

		if(audio != null) {
			audio.clip = flyingSFX;
			audio.loop = true;
			audio.Play();
			// The launch sound plays once over the looping flight sound on the same source.
			audio.PlayOneShot(launchedSFX);
			audio.volume = MonoBehaviourSingleton<GameController>.Instance.SFXVolume;
			
			AudioController Controller = FindObjectOfType(typeof(AudioController)) as AudioController;
			if(Controller != null) {
				Controller.AddSFXSource(audio);
			}
		}

		if(MissileTrail.Count <= 0)
			PreSpawnDeathEffect();
		
		if(Gibs.Count <= 0)
			PreSpawnGibs();
	}
	
	void OnDestroy() {
		if(audio != null) {
			AudioController Controller = FindObjectOfType(typeof(AudioController)) as AudioController;
			if(Controller != null) {
				Controller.RemoveSFXSource(audio);
			}
		}
	}

	void FixedUpdate() {
		if(!destroy) {
			lifeTime += Time.fixedDeltaTime;
			
			// Targets are chosen every physics step once the start delay has passed; the rotation
			// may change before this step's movement.
			if(lifeTime > trackingStartDelay)
				HeatSeeking();
				
			Vector3	forward;
			
			if(hasVirus)
				forward = transform.forward * velocity * Time.fixedDeltaTime * virusCarrySpeedPenalty;
			else
				forward = transform.forward * velocity * Time.fixedDeltaTime;

			// The raycast starts 0.4 units ahead of the body so it does not hit the shooter's own
			// avatar at spawn.
			Vector3 realPos = rigidbody.position + transform.forward * .4f;	// move it forward to make sure it doesn't overlap the players avatar when it spawns.

			// Only the server raycasts ahead and resolves hits. Clients just move the missile and
			// rely on OnCollisionEnter.
			if(Network.isServer) {
				RaycastHit	hit;
				// The ray covers this step's travel plus 10% so fast missiles do not pass through
				// thin colliders between steps. At 1200 units/s and a 0.02 s step that is 24 + 2.4
				// = 26.4 units.
				float	dist = velocity * Time.fixedDeltaTime + velocity * Time.fixedDeltaTime * 0.1f;

				// server checks the distance the model is going to move and does a raycast.
				if(Physics.Raycast(realPos, transform.forward, out hit, dist)) {
					rigidbody.MovePosition(hit.point);	// move the missle to the exact point of contact.
					Swap(hit.collider.gameObject);
					MarkForDestory();
				}
				else {
					rigidbody.MovePosition(rigidbody.position + forward);
				}
			}
			else {
				rigidbody.MovePosition(rigidbody.position + forward);
			}


			remainingLifetime -= Time.fixedDeltaTime;
			if(remainingLifetime < 0.0f) {
				MarkForDestory();
			}
		}
		else {
			// After being marked, the hidden missile lingers for 2 seconds, letting its death
			// sound and effects play before the object is destroyed.
			destroyTimer -= Time.fixedDeltaTime;
			if(destroyTimer <= 0.0f)
			{
				destroyTimer = 2.0f;
				Destroy(gameObject);
			}
		}
	}

	void OnCollisionEnter(Collision collision) {
		if(destroy)
			return;
		
		Swap(collision.collider.gameObject);
		MarkForDestory();
	}
	
	/// <summary>
	/// Steers toward the nearest valid avatar within tracking range and inside the tracking cone,
	/// measured from the missile's forward direction.
	/// </summary>
	void HeatSeeking() {
		if(owner == null)
			return;

		// set the opposite team, these are the team will be zapped.
		Team otherTeam;
		
		if(hasVirus) {
			// A virus missile homes on the owner's own team so the virus is passed to a teammate.
			otherTeam = Owner.team;		// if the missile contains the virus we want it to always follow its team.
		}
		else {
			if(Owner.team == Team.Blue)
				otherTeam = Team.Red;
			else 
				otherTeam = Team.Blue;
		}

		ArrayList players = MonoBehaviourSingleton<GameController>.Instance.GetPlayersTeam(otherTeam);
		SortedList	sortedDistances = new SortedList();

		foreach(Player player in players) {
			// those with out avatars or that aren't the shooter or the owner of the virus are tested.
			if(player.Avatar == null || Owner == player)
				continue;

			if(OwnerAvatar == player.Avatar)
				continue;

			Vector3 direction = player.Avatar.transform.position - transform.position;
			float distance = direction.sqrMagnitude;
			
			// if the distance is less than the acceptable distance.
			if(trackingDistanceSqr > distance) {
				// and the angle is less than the missile tracking angle.
				float theta = Vector3.Angle(transform.forward, direction);
				if(theta <=  missileTrackingAngle) {
					// add one avatar to the sorted list for later, sorted by distance.
					sortedDistances.Add(distance, player.Avatar.transform.position);
				}
			}
		}

		// look at the sorted list, closest target first.
		if(sortedDistances.Count > 0) {
			Vector3 aimAt = new Vector3(0.0f, 1.0f, 0.0f);		// rotate towards middle of avatar. not the birds feet.

			// follow the closest ship.
			RotateTowards((Vector3)sortedDistances.GetByIndex(0) + aimAt);
		}
	}

	void RotateTowards(Vector3 target, float amount) {
		Vector3 targetDir = (transform.position - target).normalized;
		Quaternion newRotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(-targetDir), amount);
		rigidbody.MoveRotation(newRotation);
	}

	
	void RotateTowards(Vector3 target) {
		Vector3 targetDir = transform.position - target;
		float	sqrD = targetDir.sqrMagnitude;
		targetDir.Normalize();

		// Turn strength rises as the target gets closer. With trackingDistanceSqr 900, a target at
		// squared distance 449 gives 1 - 449/898 = 0.5 before the curve; at zero distance it gives
		// 1.
		float	newTurn =  1.0f - sqrD / (trackingDistanceSqr - 2.0f);
		// clamp value even after curve.
		newTurn = Mathf.Clamp01(missileTurningCurve.Evaluate(newTurn));

		Quaternion newRotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(-targetDir), newTurn);
		rigidbody.MoveRotation(newRotation);
	}
	
	public void OrphanMissile() {
		// make sure we orpan the right avatar.
		if(Owner.Avatar != null) {
			if(Owner.Avatar.Missile == gameObject) {
				Owner.Avatar.Missile = null;
				Owner.Avatar.HasVirus = false;
			}
		}
		else {
			Debug.LogError("Player has no valid avatar, could not orphan missile with virus!!!");
		}

		owner = null;
		ownerAvatar = null;
	}

	public void MarkForDestory() {
		if(destroy)
			return;
		
		if(hasVirus) {
			VirusAvatar virus = GetComponentInChildren<VirusAvatar>();
			if(virus != null) {
				// The virus is unparented before the missile is hidden, so it stays in the world
				// when the missile object goes.
				virus.transform.parent = null;
				
				if(Network.isServer) {
					// the virus becomes active and runs a mesage stating that it's no longer in the missile.
					virus.Drop();
					if(virus.rigidbody) {
						// The dropped virus is pushed along the missile's heading, scaled by the
						// missile's speed.
						virus.rigidbody.AddForce(transform.forward * velocity);
					}
				}
			}
		}

		// Setting destroy first makes repeat calls return early, so effects and sounds fire only
		// once.
		destroy = true;
		gameObject.renderer.enabled = false;
		gameObject.collider.enabled = false;

		foreach(ParticleSystem ps in trailParticleEffects) {
			ps.Stop();
		}

		if(collider)
			collider.enabled = false;
		
		// The rigidbody is removed so the hidden missile no longer moves or collides while it
		// waits out its timer.
		if(rigidbody)
			Destroy(rigidbody);
		
		ActivateGibsEffect();
		ActivateDeathEffect();

		if(audio != null) {
			audio.Stop();
			audio.clip = null;
			audio.PlayOneShot(deathSFX);
		}

		if(Owner != null && Owner.Avatar != null && Owner.Avatar.Missile == gameObject)
			Owner.Avatar.Missile = null;
	}

	private void DestoryThis() {
		if(!destroy)
			MarkForDestory();
		
		Destroy(gameObject);
	}

	private void PreSpawnDeathEffect() {
		deathEffectInstance = Instantiate(deathEffect) as GameObject; 
		if(deathEffectInstance) {
			MissileDeathEffect missileEffect = deathEffectInstance.GetComponent<MissileDeathEffect>();
			if(missileEffect && owner)
				missileEffect.SetTeamColour(owner.team);

			deathEffectInstance.SetActive(false);
		}
		else {
			Debug.LogError("Could not spawn swap missile death effect.");
		}
	}
	
	private void ActivateDeathEffect() {
		// Each missile activates its own prespawned instance only once. The instance is set to
		// destroy itself at the end of its lifetime.
		if(!deathEffectInstance.activeSelf) {
			deathEffectInstance.SetActive(true);
			deathEffectInstance.GetComponent<LifeTime>().destroyAtEOL = true;
			deathEffectInstance.transform.rotation = deathEffect.transform.rotation;
			deathEffectInstance.transform.position = transform.position;
		}
	}

	private void PreSpawnGibs() {
		if(gibs) {
			gibsInstance = Instantiate(gibs) as GameObject;
			gibsInstance.SetActive(false);
		}
	}

	private void ActivateGibsEffect() {
		if(gibsInstance && !gibsInstance.activeSelf) {
			gibsInstance.SetActive(true);
			gibsInstance.transform.rotation = transform.rotation;
			gibsInstance.transform.position = transform.position;
		}
	}
	
	/// <summary>
	/// Resolves a hit. Only the server applies a swap or passes the virus, and a swap is then sent
	/// to the other peers by RPC.
	/// </summary>
	void Swap(GameObject collider) {
		if(owner == null)
			return;

		Avatar avatarHit = collider.GetComponent<Avatar>();

		// Missle hit nothing
		if(avatarHit == null)
			return;

		Player playerHit = MonoBehaviourSingleton<GameController>.Instance.LookUpAvatarOwner(avatarHit);
		// missile hit a bird that is not in the list.
		if(playerHit == null)
			return;
		// missile hit its self.
		if(playerHit == owner)
			return;

		if(Network.isServer  && !exhausted) {
			// mark this missile as exhausted. we need to make sure that we only swap one at at time. this prevents it from hitting multiple players at once.
			if(owner.team != playerHit.team && hasVirus == false && avatarHit.SpawnInvulnerability == false) {
				// not on the same team, lets get swampt!
				exhausted = true;
				MonoBehaviourSingleton<GameController>.Instance.SwapAvatars(owner.PlayerID, playerHit.PlayerID, Network.time);
				MonoBehaviourSingleton<ClientController>.Instance.networkView.RPC("Swap", RPCMode.Others, owner.PlayerID, playerHit.PlayerID);
			}
			else if(hasVirus) {
				// a virus is attached, lets pass this on to someone else
				VirusAvatar virus = FindObjectOfType(typeof(VirusAvatar)) as VirusAvatar;
				if(virus) {
					virus.PassVirus(avatarHit);
					hasVirus = false;
				}
			}
		}
	}
	
	void OnDrawGizmos() {
		if(drawGizmo) {
			if(owner != null && owner.team == Team.Blue) {
				Gizmos.color = Color.blue;
			}
			else if(owner != null && owner.team == Team.Red) {
				Gizmos.color = Color.red;
			}
			else
				Gizmos.color = Color.white;
			

			Matrix4x4 tempMatrix = Gizmos.matrix;
			Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
			// Draws the tracking cone: its half-angle and a length equal to the square root of the
			// squared range.
			Gizmos.DrawFrustum(Vector3.zero, missileTrackingAngle, Mathf.Sqrt(trackingDistanceSqr), 0.0f, 1.0f);
			Gizmos.matrix = tempMatrix;
		}
	}

	public void SetTeamTextures(Team team) {
		if(team == Team.Blue) {
			handMesh.material.SetTexture("_Diffuse", blueTeamHandTexture);
			handMesh.material.SetTexture("_Specular", blueTeamHandSpecular);
			handMesh.material.SetTexture("_Emissive", blueTeamHandEmissive);
			trail.material = blueTeamTrailMat;
			if(trailParticleEffects != null && trailParticleEffects.Length > 0) {
				trailParticleEffects[0].startColor = MonoBehaviourSingleton<GameController>.Instance.blueTeamColour;
			}
		}
		else {
			handMesh.material.SetTexture("_Diffuse", redTeamHandTexture);
			handMesh.material.SetTexture("_Specular", redTeamHandSpecular);
			handMesh.material.SetTexture("_Emissive", redTeamHandEmissive);
			trail.material = redTeamTrailMat;
			if(trailParticleEffects != null && trailParticleEffects.Length > 0) {
				trailParticleEffects[0].startColor = MonoBehaviourSingleton<GameController>.Instance.redTeamColour;
			}
		}
	}
}
