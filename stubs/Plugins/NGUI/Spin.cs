// Stand-in for NGUI's Spin script (the NGUI plug-in is not available here): turns its transform each frame.
using UnityEngine;

public class Spin : MonoBehaviour
{
	public Vector3 rotationsPerSecond = new Vector3(0f, 0.1f, 0f);

	void Update()
	{
		transform.Rotate(rotationsPerSecond * (360f * Time.deltaTime));
	}
}
