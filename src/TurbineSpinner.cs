/*
 * Spins the object about its local Y axis at rotationSpeed degrees per second.
 */
using UnityEngine;

public class TurbineSpinner : MonoBehaviour {

    public float rotationSpeed = 10;
	
    void FixedUpdate () 
    {
        // Inside FixedUpdate, Time.deltaTime gives the fixed timestep, so the speed is per second
        // of game time.
        transform.Rotate(0f, rotationSpeed * Time.deltaTime, 0f);
    }
}
