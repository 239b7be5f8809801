/*
 * On the server, anything entering, staying in or leaving the trigger respawns a dropped virus and
 * marks a living avatar's owner dead, while clients ignore every contact. In the editor it can
 * draw its box collider as a red wireframe.
 */
using UnityEngine;

public class KillBox : MonoBehaviour
{
	public bool ShowKillboxGizmo = true;
	private void Die( Collider other)
	{
		if(Network.isServer)
		{
			VirusAvatar vAvatar = other.gameObject.GetComponent<VirusAvatar>();
			if(vAvatar != null && vAvatar.State == VirusAvatar.VirusState.Dropped)
			{
				vAvatar.Respawn();
			}

			Avatar avatar = other.gameObject.GetComponent<Avatar>();
			if( avatar == null )
				return;
			
			// Sever side it only needs to update and set the player.
			Player player = MonoBehaviourSingleton<GameController>.Instance.LookUpAvatarOwner(avatar);
			
			// The Dead check means the stay callbacks, which repeat every physics step, set the
			// flag only once.
			if(player != null && player.Dead == false)
			{
				player.Dead = true;
			}
		}
	}

	void OnTriggerEnter(Collider other)
	{
		this.Die(other);
	}
	
	void OnTriggerStay(Collider other)
	{
		this.Die(other);
	}

	void OnTriggerExit(Collider other)
	{
		this.Die(other);
	}

	void OnDrawGizmos()
	{
		if(!ShowKillboxGizmo)
			return;
		//Drawing debug gizmo
		BoxCollider boxCollider = this.GetComponent<BoxCollider>();
		
		if(boxCollider != null)
		{
			// The previous gizmo colour is put back so later gizmo drawing isn't tinted red.
			Color origColour = Gizmos.color;
			Gizmos.color = Color.red;
			Gizmos.DrawWireCube(boxCollider.transform.position, boxCollider.size);
			Gizmos.color = origColour;
		}
	}
}
