/*
 * When the controlling player's avatar enters, adds the jump velocity in world space, so the pad's
 * rotation doesn't affect it.
 */
using UnityEngine;

public class JumpPad : MonoBehaviour {

	public Vector3 jumpVelocity = new Vector3 (0,50,0);

	void OnTriggerEnter(Collider other)
	{
		Avatar avatar = other.gameObject.GetComponent<Avatar>();
		if(avatar)
		{
			Player owner = MonoBehaviourSingleton<GameController>.Instance.LookUpAvatarOwner(avatar);
			
			if(owner && owner.isControllingPlayer)
				avatar.AddJumpVelocity( jumpVelocity );

		}
	}
}
