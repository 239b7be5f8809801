using UnityEngine;

//This class represents a valid player spawn point
public class SpawnPoint : MonoBehaviour
{
	private bool containsPlayer = false;
	
	//What team this spawn point is for
	public Team spawnTeam;
	
	//Gets the Network ID of this spawn point
    public NetworkViewID SpawnID
    {
        get
        {
            return networkView.viewID;
        }
        set
        {
            networkView.viewID = value;
        }
    }
	
	public bool ContainsPlayer
	{
		get
		{
			return containsPlayer;
		}
		set
		{
			containsPlayer = value;
		}
	}
	
	public bool IsAvailable() {
		return !containsPlayer;
	}
	

	//Trigger hit events
	void OnTriggerEnter(Collider other)
	{
		// Any collider marks the point as occupied, not only players.
		ContainsPlayer = true;
	}
	void OnTriggerStay(Collider other)
	{
		ContainsPlayer = true;
	}
	void OnTriggerExit(Collider other)
	{
		// Leaving clears the flag even if another collider is still inside. That collider's next
		// Stay call sets it again.
		ContainsPlayer = false;
	}
	
	void OnDrawGizmosSelected()
	{
		//Show the spawn point
		if(spawnTeam == Team.Blue)
		{
			Gizmos.color = Color.blue;
		} else if (spawnTeam == Team.Red)
		{
			Gizmos.color = Color.red;
		} else if (spawnTeam == Team.NoTeam)
		{
			// For any other team the gizmo keeps whatever colour was last set.
			Gizmos.color = Color.green;
		}

		Gizmos.DrawLine(transform.position, transform.position+transform.forward);
		
	}

}
