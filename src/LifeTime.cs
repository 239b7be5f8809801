/*
 * After lifeTime seconds, destroys or deactivates the object. The timer is reset, so a reactivated
 * object counts its lifetime from zero again.
 */
using UnityEngine;

public class LifeTime : MonoBehaviour {

	float timer;
	public float lifeTime = 5f;
	public bool destroyAtEOL = true;

	void Update() {
		timer += Time.deltaTime;
		if (timer >= lifeTime) {
			if (destroyAtEOL) { Destroy(gameObject); }
			else { gameObject.SetActive(false); }
			timer = 0;
		}
	}

}
