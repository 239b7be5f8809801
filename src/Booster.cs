/*
 * When an avatar enters this trigger, adds the boost velocity turned by the booster's rotation,
 * but only for the controlling player's avatar.
 */
using UnityEngine;

public class Booster : MonoBehaviour {

	public Vector3 boostVelocity = new Vector3 (0, 50, 0);

	void OnTriggerEnter(Collider other)
	{
		Avatar avatar = other.gameObject.GetComponent<Avatar>();
		if(avatar)
		{
			Player owner = MonoBehaviourSingleton<GameController>.Instance.LookUpAvatarOwner(avatar);

			if(owner && owner.isControllingPlayer)
				avatar.AddBoostVelocity( transform.rotation * boostVelocity );
		}
	}
}
