/*
 * Scrolls the main texture sideways: at speed 0.5, after 4 seconds the offset is 2.
 */
using UnityEngine;

public class uvpanx : MonoBehaviour
{
	public float scrollSpeed = 0.5f;
	
	void Update() 
	{
		float offset = Time.time * scrollSpeed;
		renderer.material.mainTextureOffset = new Vector2(offset, 0);
	}
}
