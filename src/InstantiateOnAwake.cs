/*
 * Spawns the assigned prefab at this object's position and rotation, if one is set, then destroys
 * itself.
 */
using UnityEngine;

public class InstantiateOnAwake : MonoBehaviour {

	public GameObject ObjectToInstantiate;
	void Awake()
	{
		if(ObjectToInstantiate != null)
		{
			Instantiate(ObjectToInstantiate, transform.position, transform.rotation);
		}
		Destroy(gameObject);
	}
}
