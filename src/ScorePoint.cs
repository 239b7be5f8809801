using UnityEngine;

/// <summary>
/// A team's scoring zone. Scoring is decided only on the server.
/// </summary>
public class ScorePoint : MonoBehaviour {

	public Team team = Team.Blue;
	private MeshRenderer parentTilesMesh;
	
	//If referenced, this mesh will be targeted
	public MeshRenderer tileMesh = null;
	
	//Properties
	public MeshRenderer ParentTilesMesh
	{
		get
		{
			return parentTilesMesh;
		}
	}
	
	//Trigger hit events
	void OnTriggerEnter(Collider other)
	{
		// Enter, Stay and Exit all run the same check. A virus holder standing in the zone is
		// tested again on every physics step.
		TriggerHit(other);
	}
	void OnTriggerStay(Collider other)
	{
		TriggerHit(other);	
	}
	void OnTriggerExit(Collider other)
	{
		TriggerHit(other);	
	}
	
	void Start()
	{
		//Find the parent tile and pull out it's mesh renderer
		if (tileMesh != null)
		{
			parentTilesMesh = tileMesh;
		} else
		{
			// Without an explicit mesh, the first MeshRenderer under the parent is used. This
			// needs the zone to have a parent.
			parentTilesMesh = gameObject.transform.parent.gameObject.GetComponentInChildren<MeshRenderer>();	
		}
	}
	
	private void TriggerHit(Collider other)
	{
		if (Network.isServer)
		{
			Avatar av = other.GetComponent(typeof(Avatar)) as Avatar;
			if (av != null)
			{	
				
				if(av.HasVirus) //are we the virus holder
				{
					Player pp = MonoBehaviourSingleton<GameController>.Instance.LookUpAvatarOwner(av);
					if(pp != null) {					
						// A holder scores only in the zone whose team matches their own.
						if ( pp.team == team )
						{	//On the server we need to determine if this is the right base and such, then we score the appropriate points, and then notify the client of that fact
							MonoBehaviourSingleton<ClientController>.Instance.networkView.RPC("Score", RPCMode.Others, pp.PlayerID, (int)team);
							MonoBehaviourSingleton<GameController>.Instance.LevelController.UpdateScoreTrigger( pp.team, pp );
							av.PlayScoreSFX();
						}						
					}
				}
			}
		}
	}

	void OnDrawGizmos()
	{
		Color c = Gizmos.color;
		
		if ( team == Team.Blue )
		{
			Gizmos.color = Color.blue;
		}
		else if ( team == Team.Red )
		{
			Gizmos.color = Color.red;
		}
		else
		{
			Gizmos.color = Color.white;
		}
		Gizmos.DrawWireCube(this.transform.position, this.gameObject.collider.bounds.size);
		// Restores the gizmo colour for whatever draws next.
		Gizmos.color = c;
	}
}
