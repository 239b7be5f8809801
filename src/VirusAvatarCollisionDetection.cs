/*
 * Forwards trigger entries to the VirusAvatar that Init assigns, which happens only on the server;
 * while unassigned, entries are ignored.
 */
using UnityEngine;

public class VirusAvatarCollisionDetection : MonoBehaviour {

	
	private VirusAvatar virusAvatar;
	public VirusAvatar VirusAvatar
	{
		get{return virusAvatar;}
		set{virusAvatar = value;}
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(virusAvatar != null)
		{
			virusAvatar.PickupTriggered(other);
		}
	}
}
