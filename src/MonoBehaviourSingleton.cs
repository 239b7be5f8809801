using UnityEngine;

/// <summary>
/// Base of the one-per-scene controllers. Instance finds the live object of type T and keeps it;
/// once that object is destroyed (a scene load) the kept reference tests false and it looks again.
/// </summary>
public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (!instance)
				instance = (T)Object.FindObjectOfType(typeof(T));
			return instance;
		}
	}
}
