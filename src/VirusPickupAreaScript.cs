/*
 * Marks a virus pickup spot and, in the editor, draws a green wire box the size of its collider
 * bounds, then restores the previous gizmo colour.
 */
using UnityEngine;

public class VirusPickupAreaScript : MonoBehaviour {
	
	private void OnDrawGizmos()
	{
		Color oldCOlor = Gizmos.color;
		Gizmos.color = Color.green;
		
		Gizmos.DrawWireCube(transform.position, gameObject.collider.bounds.size);
		Gizmos.color = oldCOlor;
	}
}
