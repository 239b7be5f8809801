using UnityEngine;

public class PushTrap : MonoBehaviour {

	public GameObject Turret;
	public GameObject ForceEffect;

	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	}

	void OnTriggerEnter(Collider other)
	{
		Debug.Log(other.gameObject + " has hit a push trap");

		// Faces the turret at the intruder, then keeps only the yaw so the turret turns
		// horizontally without tilting.
		Turret.transform.LookAt(other.gameObject.transform);
		Vector3 currentEuler = Turret.transform.rotation.eulerAngles;
		currentEuler.x = 0;
		currentEuler.z = 0;
		// Resetting to the identity and rotating by the yaw rebuilds the rotation from the kept
		// angle alone.
		Turret.transform.rotation = Quaternion.identity;
		Turret.transform.Rotate(currentEuler);

		Turret.animation.Play();

		Instantiate( this.ForceEffect, other.gameObject.transform.position, other.gameObject.transform.rotation);
	}
}
