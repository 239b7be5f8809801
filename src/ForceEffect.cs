/*
 * Grows and spins a transient effect object, then destroys it once its lifetime has passed.
 */
using UnityEngine;

public class ForceEffect : MonoBehaviour
{
    private float TimeTaken;
    public float LifeTime = 0.75f;
    private Vector3 Scale = new Vector3(1, 1, 1);

    void Update()
    {
        TimeTaken += Time.smoothDeltaTime;
        transform.localScale = Scale;
        // Scale grows 10 units per second on each axis, so it reaches about 8.5 by the default
        // 0.75-second end.
        Scale += new Vector3(10, 10, 10) * Time.smoothDeltaTime;

        // Spins 5 degrees per frame with no time scaling, so the spin rate follows the frame rate.
        transform.Rotate(0f, 5f, 0f);

        if (TimeTaken >= LifeTime)
        {
            Destroy(this.gameObject);
        }
    }
}
