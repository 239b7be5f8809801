// Stand-in for NGUI's NGUITools helpers (the NGUI plug-in is not available here).
using UnityEngine;

public static class NGUITools
{
	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static void SetActiveChildren(GameObject go, bool state)
	{
		foreach (Transform child in go.transform) child.gameObject.SetActive(state);
	}

	/// <summary>Detaches a GameObject from its parent and destroys it at the end of the frame.</summary>
	public static void Destroy(Object obj)
	{
		if (obj == null) return;
		if (obj is Transform t) obj = t.gameObject;
		if (obj is GameObject go) go.transform.parent = null;
		Object.Destroy(obj);
	}

	public static void DestroyImmediate(Object obj)
	{
		if (obj != null) Object.DestroyImmediate(obj);
	}

	/// <summary>Instantiates the prefab under the parent, keeping the prefab's local position, rotation and scale.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		if (go != null && parent != null)
		{
			go.transform.SetParentLocal(parent.transform);
			go.layer = parent.layer;
		}
		return go;
	}
}
