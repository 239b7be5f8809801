// Stand-in for NGUI's UIGrid and UIScrollView (the NGUI plug-in is not available here): they arrange and move transforms, nothing is drawn.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public float cellHeight = 200f;

	/// <summary>Places the active children one under the other, cellHeight apart, in child order.</summary>
	public void Reposition()
	{
		int i = 0;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf) continue;
			child.localPosition = new Vector3(0f, -cellHeight * i++, child.localPosition.z);
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public UIProgressBar verticalScrollBar;
	[SerializeField] bool homeKept;
	[SerializeField] Vector3 home;

	void KeepHome()
	{
		if (homeKept) return;
		homeKept = true;
		home = transform.localPosition;
	}

	/// <summary>Moves the content back to where it was first seen.</summary>
	public void ResetPosition()
	{
		KeepHome();
		transform.localPosition = home;
	}

	/// <summary>Moves the content by a world-space offset.</summary>
	public void MoveAbsolute(Vector3 absolute)
	{
		KeepHome();
		transform.localPosition += transform.InverseTransformPoint(absolute) - transform.InverseTransformPoint(Vector3.zero);
	}
}
