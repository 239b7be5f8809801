/*
 * After a delay, moves a piece linearly from where it then sits to a target over a set duration,
 * and holds it there afterward. Setup must be called before frames run, because target has no
 * default; IronManGib calls it from Start.
 */
using UnityEngine;

public class Giblet : MonoBehaviour
{
    private Vector3 startPos;

    private GameObject target;

    private float elapsed = 0;
    private float delay = 1.0f;
    private float duration = 1.0f;

    private bool gibbing = true;

    public void Setup(float a_delay, float a_duration, GameObject a_target)
    {
        delay = a_delay;
        duration = a_duration;
        target = a_target;
        startPos = transform.position;
    }

    void Update()
    {
        if (gibbing)
        {
            delay -= Time.deltaTime;
            if (delay <= 0)
            {
                gibbing = false;
                // The start point is read again when the wait ends, so any movement during the
                // delay is kept.
                startPos = transform.position;
            }
        }
        else
        {
            elapsed += Time.deltaTime;
            // Min clamps progress at 1: with a duration of 0.5, an elapsed time of 0.25 puts the
            // piece halfway. The target's position is read every frame, so a moving target is
            // followed.
            transform.position = Vector3.Lerp(startPos, target.transform.position, Mathf.Min(elapsed / duration, 1.0f));
        }
    }
}
