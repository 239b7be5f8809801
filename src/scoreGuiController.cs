/*
 * Destroys its object once lifetime seconds have passed, counting down every frame. A victory
 * instance also sets the level controller's Victory flag when it starts.
 */
using UnityEngine;

public class scoreGuiController : MonoBehaviour {
    public float lifetime = 5.0f;
    public float lifetimeRemianing;
    public bool isVictory;

	// Use this for initialization
	void Start () {
        if(isVictory)
        {
            GameController.Instance.LevelController.Victory = true;
        }

        lifetimeRemianing = lifetime;
	}
	
	// Update is called once per frame
	void Update () {

        lifetimeRemianing -= Time.deltaTime;

        // Strictly below zero. With a lifetime of 5, the object goes on the first frame after more
        // than 5 seconds.
        if (lifetimeRemianing < 0.0f)
        { 
            Destroy(gameObject);
        }
    }
}
