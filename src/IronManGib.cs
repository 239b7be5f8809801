/*
 * Coordinates a group of Giblet children. Start hands each child its delay, duration and target,
 * and this object then runs the same delay-then-duration clock itself. When the clock ends, it
 * either destroys the object or deactivates it for reuse.
 */
using UnityEngine;

public class IronManGib : MonoBehaviour
{
    public GameObject target;

    public float elapsed = 0;

    public AudioClip deathEffect;

    public float delay = 0.5f;
    public float duration = 0.5f;

    public bool destroyAtEOL = true;
        
    private bool gibbing = true;

    void Start()
    {
        Giblet[] childGibs = GetComponentsInChildren<Giblet>();

        foreach (Giblet childGib in childGibs)
        {
            childGib.Setup(delay, duration, target);
        }
    }

    void Update()
    {
        if (gibbing)
        {
            delay -= Time.deltaTime;
            if (delay <= 0)
            {
                gibbing = false;
            }
        }
        else
        {
            elapsed += Time.deltaTime;

            // With the default 0.5 s delay and 0.5 s duration, the end comes just over one second
            // after start.
            if (elapsed > duration)
            {
                if (destroyAtEOL)
                {
                    Destroy(gameObject);
                }
                else
                {   // Disable this object, and it's children, but keep it here to spawn again...
                    // The clock is reset so it restarts when the object is activated again. Start
                    // does not run again on reactivation, so the children are not set up a second
                    // time.
                    gameObject.SetActive(false);
                    gibbing = true;
                    elapsed = 0;
                }
            }
        }
    }
}
