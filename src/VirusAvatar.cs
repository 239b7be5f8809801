/*
 * Server-driven pickup object that moves between three states: resting at a tagged pickup spot,
 * parented to an avatar's hand, or loose after Drop or Fired. Only the server detects pickups,
 * simulates the loose rigidbody and announces each change over RPC (ResetVirus, VirusPickup,
 * VirusDrop, VirusStateUpdate). Init strips the trigger checks and physics from clients, which
 * follow the server through NetworkUpdate. SetColliders only switches the components that Init has
 * found. A loose virus goes back to a random spot once it leaves the play box or stays dropped
 * longer than maxTimeDropped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VirusAvatar : MonoBehaviour {
	
	public enum VirusState
	{
		WithAvatar = 1,
		AtPickupLocation,
		Dropped,
	}
	
	/// <summary>
	/// Seconds a dropped virus may stay loose on the server before FixedUpdate respawns it at a
	/// random spot.
	/// </summary>
	public float maxTimeDropped = 3.0f;
	private float timeSinceDroped = 0.0f;
	
	/// <summary>
	/// Exclusive play box checked by Drop on the server. A coordinate at or beyond a face, such as
	/// x = 80, counts as outside and triggers a respawn instead of a drop.
	/// </summary>
	public Vector3 playAreaConstraintsMax = new Vector3(80f, 30f, 90f);
	public Vector3 playAreaConstraintsMin = new Vector3(-80f, -30f, -90f);
	
	/// <summary>
	/// Starts at the pickup spot. The PickupLocation and Holder getters return null unless this
	/// state matches, even when the backing fields are set.
	/// </summary>
	private VirusState state = VirusState.AtPickupLocation;
	public VirusState State
	{
		get{return state;}
		set{state = value;}
	}
	
	private VirusPickupAreaScript pickupLocation = null;
	public VirusPickupAreaScript PickupLocation
	{
		get{if(state == VirusState.AtPickupLocation) return pickupLocation; return null;}
	}
	
	private Avatar holder = null;
	public Avatar Holder
	{
		get{if(state == VirusState.WithAvatar) return holder; return null;}
	}
	
	private MeshRenderer avatarMesh = null;
	public MeshRenderer AvatarMesh
	{
		get{return avatarMesh;}
	}
	
	public GameObject pickupEffect = null;
	public Spin virusSpinScript = null;
	
	/// <summary>
	/// Filled by Start and again by Init, which can fall back to a component search. Respawn, Drop,
	/// FixedUpdate and the debug command all pick a random index from it.
	/// </summary>
	private GameObject[] VirusPickupAreas = null;
	
	/// <summary>
	/// Euler angles that UpdateVirusRotation reapplies to the spin object every fixed step while
	/// the virus is held or dropped. This overrides the angles Pickup sets once.
	/// </summary>
	private Vector3 VirusHandOrientation = new Vector3(-0.5f, -47.1f, 23.9f);
	
	/// <summary>
	/// Send time of the newest applied update; NetworkUpdate ignores packets that are older or
	/// equally old.
	/// </summary>
	private double timeOfLastStateUpdate = 0.0;
	
	private Rigidbody attachedRigidBody = null;
	private BoxCollider attachedBoxCollider = null;
	private SphereCollider attachedSphereCollider = null;
	private VirusAvatarCollisionDetection collisionDetection = null;
	
	public AudioClip pickupSFX = null;
	
	private AudioController audioController = null;
	
	
	/// <summary>
	/// If no object carries the pickup tag, this collects every VirusPickupAreaScript instead. When
	/// both searches come up empty, it only logs, and the area list ends up empty, so later spawns
	/// fail.
	/// </summary>
	public void Init()
	{
		VirusPickupAreas = GameObject.FindGameObjectsWithTag("VirusPickupPoint");
		if(VirusPickupAreas == null || VirusPickupAreas.Length <= 0)
		{
			Debug.LogWarning ("Problem detecting virus pickup points, try alternante method.");
			VirusPickupAreaScript[] virusPickupAreaScripts = FindObjectsOfType(typeof(VirusPickupAreaScript)) as VirusPickupAreaScript[];
			
			if(virusPickupAreaScripts == null || virusPickupAreaScripts.Length <= 0)
			{
				Debug.LogError("Alternante method for finding virus pickup points has failed, virus will not spawn correctly, FIX THIS NOW!!!");
			}
			
			List<GameObject> gameObjects = new List<GameObject>();
			foreach(VirusPickupAreaScript virusPickupAreaScript in virusPickupAreaScripts)
			{
				gameObjects.Add (virusPickupAreaScript.gameObject);
			}
			
			VirusPickupAreas = gameObjects.ToArray();
		}
		
		collisionDetection = gameObject.GetComponentInChildren<VirusAvatarCollisionDetection>();
		attachedBoxCollider = gameObject.GetComponentInChildren<BoxCollider>();
		attachedSphereCollider = gameObject.GetComponentInChildren<SphereCollider>();
		attachedRigidBody = gameObject.GetComponentInChildren<Rigidbody>();
		
		// On the server, the child trigger script is pointed at this object, so its OnTriggerEnter
		// reaches PickupTriggered.
		if(Network.isServer)
		{
			if(collisionDetection != null)
			{
				collisionDetection.VirusAvatar = this;
			}
		}
		else
		{
			// Clients lose trigger detection, the box collider and the rigidbody. Their position
			// then comes only from NetworkUpdate and RPCs.
			if(collisionDetection != null)
			{
				collisionDetection.enabled = false;
			}
			
			if(attachedBoxCollider != null)
			{
				attachedBoxCollider.enabled = false;
			}
			
			if(attachedRigidBody != null)
			{
				Destroy(attachedRigidBody);
			}
		}
	}
	
	public void Respawn()
	{
		if(VirusPickupAreas == null || VirusPickupAreas.Length <= 0)
		{
			Debug.LogError("Clould not spawn virus as there are no pickup areas.");
			return;
		}
		
		// With int arguments, Random.Range excludes the upper bound: three areas give index 0, 1
		// or 2.
		int randomIndex = Random.Range(0, VirusPickupAreas.Length);
		
		if(randomIndex >= VirusPickupAreas.Length)
		{
			Debug.LogError("Wrong index for virus pickup points.");
			return;
		}
		
		pickupLocation = VirusPickupAreas[randomIndex].GetComponent<VirusPickupAreaScript>();
		
		RespawnAt(pickupLocation.networkView.viewID);
	}
	
	/// <summary>
	/// Reparents to the spot whose network view ID matches and resets the local transform. If no
	/// spot matches, the transform stays put, but the rest still runs with the previous
	/// pickupLocation. After that, it clears HasVirus on every avatar and resets the colliders.
	/// Only the server broadcasts ResetVirus, so clients running this do not echo it.
	/// </summary>
	public void RespawnAt(NetworkViewID locationID)
	{
		foreach(GameObject obj in VirusPickupAreas)
		{
			VirusPickupAreaScript pickupSpot = obj.GetComponent<VirusPickupAreaScript>();
			
			if(obj.networkView.viewID == locationID)
			{
				transform.parent = pickupSpot.gameObject.transform;
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.identity;
				transform.localScale = new Vector3(1,1,1);
				pickupLocation = pickupSpot;
				state = VirusState.AtPickupLocation;
				virusSpinScript.enabled = true;
				holder = null;
				break;
			}
		}
		
		System.Collections.ArrayList avatars = GameController.Instance.GetAvatars();
		foreach(object o in avatars)
		{
			Avatar avatar = o as Avatar;
			if(avatar != null)
				avatar.HasVirus = false;
		}
		
		if(Network.isServer)
		{
			ClientController.Instance.networkView.RPC("ResetVirus", RPCMode.Others, new object[] {pickupLocation.networkView.viewID});
		}
		
		SetColliders();
	}
	
	/// <summary>
	/// Shared by server and clients: it moves ownership to the avatar, plays the cheer and pickup
	/// sound, parents the virus to the avatar's hand and switches colliders to the held layout.
	/// LookUpAvatarOwner supplies the team used for the cheer and the announcement.
	/// </summary>
	public void Pickup(Avatar avatar)
	{
		if(avatar == null)
			return;
		
		Player player = GameController.Instance.LookUpAvatarOwner(avatar);
		
		AudioController.Instance.PlayCheering(player.team);
		
		if(audio)
		{							
			audio.PlayOneShot(pickupSFX);
		}
		
		avatar.HasVirus = true;
		holder = avatar;
		pickupLocation = null;
		state = VirusState.WithAvatar;
		virusSpinScript.enabled = false;
		virusSpinScript.transform.localEulerAngles = new Vector3(-0.5f, 47.1f, 23.9f);
		if(pickupEffect != null)
		{
			Instantiate(pickupEffect);
		}
		
		UpdateHeldPosition(avatar.virusHoldingHand);
		
		SetColliders();
		
		
		PlayAnnouncment(player);
	}
	
	/// <summary>
	/// Announces only when the holder's team is one point short. For example, with ScoreLimit 5 and
	/// RedScore 4, a red pickup plays GoingForTheWin. Every non-red team is checked against
	/// BlueScore. Nothing plays if Start found no AudioController.
	/// </summary>
	private void PlayAnnouncment(Player player)
	{
		if(audioController != null)
		{
			LevelController levelController = GameController.Instance.LevelController;
			
			if(player.team == Team.Red)
			{
				if(levelController.RedScore == levelController.ScoreLimit - 1)
				{
					audioController.PlayAnnouncement(AnnouncementTypes.GoingForTheWin, Team.Red);
				}
			}
			else
			{
				if(levelController.BlueScore == levelController.ScoreLimit - 1)
				{
					audioController.PlayAnnouncement(AnnouncementTypes.GoingForTheWin, Team.Blue);
				}
			}
		}
	}
	
	/// <summary>
	/// Zeroes the local position under the hand and copies the hand's local scale.
	/// </summary>
	public void UpdateHeldPosition(GameObject holdingHand)
	{
		transform.parent = holdingHand.gameObject.transform;
		transform.localPosition = new Vector3(0,0,0);
		transform.localScale = holdingHand.transform.localScale;
	}
	
	/// <summary>
	/// Rides the missile as Dropped with a fresh timer, so on the server FixedUpdate starts
	/// broadcasting its position and respawns it after maxTimeDropped. Colliders are not switched
	/// and no RPC is sent here.
	/// </summary>
	public void Fired(GameObject missile)
	{
		transform.parent = missile.transform;
		transform.localPosition = Vector3.zero;
		holder = null;
		state = VirusState.Dropped;
		pickupLocation = null;
		timeSinceDroped = 0;
	}
	
	public void Drop()
	{		
		if(Network.isServer)
		{
			if(transform.position.x >= playAreaConstraintsMax.x ||
			   transform.position.x <= playAreaConstraintsMin.x ||
			   transform.position.y >= playAreaConstraintsMax.y ||
			   transform.position.y <= playAreaConstraintsMin.y ||
			   transform.position.z >= playAreaConstraintsMax.z ||
			   transform.position.z <= playAreaConstraintsMin.z)
			{
				// Respawn
				int randomIndex = Random.Range(0, VirusPickupAreas.Length);
			
				pickupLocation = VirusPickupAreas[randomIndex].GetComponent<VirusPickupAreaScript>();
				
				// Clears the parent and holder before RespawnAt, which reparents the virus to the
				// chosen spot.
				transform.parent = null;
				holder = null;
				RespawnAt(pickupLocation.networkView.viewID);
				return;
			}
		}
		
		// A normal drop frees the transform. SetColliders then makes the server's rigidbody
		// non-kinematic so physics moves it, and the server tells clients through VirusDrop.
		transform.parent = null;
		holder = null;
		state = VirusState.Dropped;
		pickupLocation = null;
		timeSinceDroped = 0;
		SetColliders();
		
		if(Network.isServer)
		{
			ClientController.Instance.networkView.RPC("VirusDrop", RPCMode.Others);
		}
	}
	
	/// <summary>
	/// While held, this returns the owner's ID from GameController rather than the avatar's own
	/// view ID. At a spot it returns the spot's view ID. When dropped, it returns unassigned.
	/// </summary>
	public NetworkViewID GetHolderID()
	{
		if(State == VirusState.WithAvatar && holder != null)
			return GameController.Instance.LookUpAvatarOwnerID(holder);
		
		if(State == VirusState.AtPickupLocation && pickupLocation != null)
			return pickupLocation.networkView.viewID;
		
		return NetworkViewID.unassigned;
	}
	
	void Start () 
	{
		VirusPickupAreas = GameObject.FindGameObjectsWithTag("VirusPickupPoint");
		avatarMesh = gameObject.GetComponentInChildren<MeshRenderer>();
		
		if(virusSpinScript == null)
			virusSpinScript = gameObject.GetComponentInChildren<Spin>();
		
		// Used only by PlayAnnouncment; Pickup's cheer goes through AudioController.Instance
		// instead.
		audioController = FindObjectOfType( typeof(AudioController) ) as AudioController;
	}
	
	private void UpdateVirusRotation()
	{
		if(state == VirusState.Dropped || state == VirusState.WithAvatar)
		{
			virusSpinScript.enabled = false;
			// While the virus is held or loose, its rotation copies the main camera's rotation
			// each fixed step, which is looked up by tag every time.
			transform.rotation = GameObject.FindGameObjectWithTag("MainCamera").transform.rotation;
			virusSpinScript.transform.localEulerAngles = VirusHandOrientation;
		}
		else if(state == VirusState.AtPickupLocation)
		{
			virusSpinScript.enabled = true;
		}
	}
	
	void FixedUpdate()
	{
		if(state == VirusState.Dropped && Network.isServer)
		{
			// Sends the loose position every fixed step. Inside FixedUpdate, Time.deltaTime is the
			// fixed step, so with 3 seconds and a 0.02 step the respawn comes after about 150
			// steps.
			NetworkController.Instance.networkView.RPC("VirusStateUpdate", RPCMode.Others, new object[] {transform.position, transform.rotation});
			timeSinceDroped += Time.deltaTime;
			if(timeSinceDroped > maxTimeDropped)
			{
				int randomIndex = Random.Range(0, VirusPickupAreas.Length);
				pickupLocation = VirusPickupAreas[randomIndex].GetComponent<VirusPickupAreaScript>();
			
				RespawnAt(pickupLocation.networkView.viewID);
			}
		}
		
		UpdateVirusRotation();
	}
	
	private bool isQuitting = false;
	/// <summary>
	/// Unity calls this before objects are destroyed at shutdown, so the warning in OnDestroy fires
	/// only when the virus is destroyed during play.
	/// </summary>
	void OnApplicationQuit()
	{
		isQuitting = true; 
	}
	
	void OnDestroy()
	{ 
		if(!isQuitting)
		{
			Debug.LogWarning("The Virus Avatar has been deleted!!!");
		}
	}
	
	/// <summary>
	/// Client side of the loose-virus broadcast. data[0] must be a Vector3 and data[1] a
	/// Quaternion, the order FixedUpdate sends. Updates are applied only while the state is
	/// Dropped.
	/// </summary>
	public void NetworkUpdate(object[] data, double sentTime)
	{
		if(state == VirusState.Dropped)
		{
			if(sentTime > timeOfLastStateUpdate)
			{
				timeOfLastStateUpdate = sentTime;
				
				Vector3 pos = (Vector3)data[0];
				Quaternion rot = (Quaternion)data[1];
				
				gameObject.transform.position = pos;
				gameObject.transform.rotation = rot;
			}
		}
	}
	
	/// <summary>
	/// Server only, and only when nobody holds the virus, which covers both a spot and a loose
	/// virus. The collider must belong to an Avatar with a registered owner. Clients get
	/// VirusPickup before the server applies Pickup locally.
	/// </summary>
	public void PickupTriggered(Collider other)
	{
		if(Network.isServer)
		{
			if(holder == null)
			{
				Avatar avatar = other.gameObject.GetComponent<Avatar>();
					
				if(avatar == null)
					return;
				
				Player player = GameController.Instance.LookUpAvatarOwner(avatar);
				if(player == null)
					return;
				
				ClientController.Instance.networkView.RPC("VirusPickup", RPCMode.Others, new object[] {avatar.networkView.viewID});
				
				Pickup(avatar);
			}
		}
	}
	
	/// <summary>
	/// Like PickupTriggered, but without the owner lookup; a receiver whose owner lookup fails
	/// reaches Pickup anyway.
	/// </summary>
	public void PassVirus(Avatar receiver)
	{
		if(Network.isServer)
		{
			if(holder == null)
			{					
				if(receiver == null)
					return;
				
				ClientController.Instance.networkView.RPC("VirusPickup", RPCMode.Others, new object[] {receiver.networkView.viewID});
				
				Pickup(receiver);
			}
		}
	}
	
	private void DisableColliders()
	{
		if(attachedBoxCollider != null)
		{
			attachedBoxCollider.enabled = false;
		}
		
		if(attachedSphereCollider != null)
		{
			attachedSphereCollider.enabled = false;
		}
	}
	
	private void EnableColliders()
	{
		// The box collider is enabled only on the server; the sphere is enabled on every peer.
		if(attachedBoxCollider != null && Network.isServer)
		{
			attachedBoxCollider.enabled = true;
		}
		
		if(attachedSphereCollider != null)
		{
			attachedSphereCollider.enabled = true;
		}
	}
	
	/// <summary>
	/// Collider layout per state. The box collider and rigidbody are changed only on the server. At
	/// a spot the box is off, the body is kinematic and the sphere is on. While held, all three are
	/// off or kinematic. When dropped, the box and sphere are on and the body is dynamic.
	/// </summary>
	private void SetColliders()
	{
		switch(State)
		{
			case VirusState.AtPickupLocation:
				if(attachedBoxCollider != null && Network.isServer)
				{
					attachedBoxCollider.enabled = false;
				}
				
				if(attachedRigidBody != null && Network.isServer)
				{
					attachedRigidBody.isKinematic = true;
				}
				
				if(attachedSphereCollider != null)
				{
					attachedSphereCollider.enabled = true;
				}
				break;
			case VirusState.WithAvatar:
				if(attachedBoxCollider != null && Network.isServer)
				{
					attachedBoxCollider.enabled = false;
				}
				
				if(attachedRigidBody != null && Network.isServer)
				{
					attachedRigidBody.isKinematic = true;
				}
				
				if(attachedSphereCollider != null)
				{
					attachedSphereCollider.enabled = false;
				}
				break;
			case VirusState.Dropped:
				if(attachedBoxCollider != null && Network.isServer)
				{
					attachedBoxCollider.enabled = true;
				}
				
				if(attachedRigidBody != null && Network.isServer)
				{
					attachedRigidBody.isKinematic = false;
				}
				
				if(attachedSphereCollider != null)
				{
					attachedSphereCollider.enabled = true;
				}
				break;
		}
	}
	
	
	/// <summary>
	/// Console command. It does nothing on clients or when the level has no virus. On the server it
	/// picks a random spot, and RespawnAt broadcasts ResetVirus to clients.
	/// </summary>
	[CysatorCommand("RespawnVirus", HelpText="ifrun on the server the virus will be re-spawned, else it does nothing.")]
	public static void DebugRespawnVirus(string[] Params)
	{
		VirusAvatar virusAvatar = GameController.Instance.LevelController.VirusAvatar;
		
		if(Network.isServer && virusAvatar != null)
		{
			int randomIndex = Random.Range(0, virusAvatar.VirusPickupAreas.Length);
			virusAvatar.pickupLocation = virusAvatar.VirusPickupAreas[randomIndex].GetComponent<VirusPickupAreaScript>();
			
			GA.API.Error.NewEvent(GA_Error.SeverityType.debug, "Virus Re-spawned via debug console.", virusAvatar.transform.position);
			
			virusAvatar.RespawnAt(virusAvatar.pickupLocation.networkView.viewID);
		}
	}
}
