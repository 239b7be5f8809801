/*
 * While an avatar stays inside, each physics step adds pullDirection times pullAccel times
 * fixedDeltaTime to its turbine velocity.
 */
using UnityEngine;

public class TurbineTrap : MonoBehaviour {

	public float pullAccel = 15.0f;
	public Vector3 pullDirection = new Vector3(0f, -1f, 0f);

	void OnTriggerStay(Collider other)
	{
		Avatar avatar = other.GetComponent<Avatar>();

		if(avatar)
			avatar.TurbineVel += pullDirection * pullAccel * Time.fixedDeltaTime;
	}
}
