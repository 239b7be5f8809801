using UnityEngine;

public class GibTester : MonoBehaviour {

	public GameObject Gibs;
	float timer;	// stores the time since last spawn

	public float timeBetweenSpawns = 6f;	// time between spawns.

	void Update() {
		timer += Time.deltaTime; // add the time.
		if (timer > timeBetweenSpawns) { // if the time has hit is spawn time.
			// Resetting to zero drops any overshoot. The timer also resets when no prefab is set.
			timer = 0;			// reset the timer.
			if (Gibs != null)	// if the prefab of the gibs has been set.
				Instantiate(Gibs, transform.position, transform.rotation);		// instantiate the gibss.
		}
	}
}
