/*
 * In the editor, draws the object's up, right and forward axes as one-unit gizmo lines in yellow,
 * red and blue, then restores the gizmo color that was set before.
 */
using UnityEngine;


public class DrawAxis : MonoBehaviour {

	void OnDrawGizmos() 
	{
		Color tmp = Gizmos.color;

		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(transform.position, transform.position + transform.up);

		Gizmos.color = Color.red;
		Gizmos.DrawLine(transform.position, transform.position + transform.right);

		Gizmos.color = Color.blue;
		Gizmos.DrawLine(transform.position, transform.position + transform.forward);

		Gizmos.color = tmp;
	}
}
