/*
 * Points up to three optional eye objects at the main camera, each aimed at a random point within
 * randomLookDistance of it, so the gaze jitters.
 */
using UnityEngine;

public class Skeleton : MonoBehaviour {
    public GameObject eyeLeft, eyeRight, eyeThird;              // Eye positions.

    private float lookCount;                        // Skeleton look-around timers.
    private float lookTime = 2f;
    public float randomLookDistance = 0.1f;

    // Update is called once per frame
    void Update() {
        // lookCount counts seconds; once it passes lookTime (2 s), it resets and the eyes are
        // re-aimed.
        lookCount += Time.deltaTime;
        if (lookCount > lookTime) {                 // Count to when the skeleton should look a new way.
            lookCount = 0;
            // Each eye is null-checked, so any of them may be left unassigned.
            if (eyeLeft)
                eyeLeft.transform.LookAt(Camera.main.transform.position + Random.insideUnitSphere * randomLookDistance);
            if (eyeRight)
                eyeRight.transform.LookAt(Camera.main.transform.position + Random.insideUnitSphere * randomLookDistance);
            if (eyeThird)
                eyeThird.transform.LookAt(Camera.main.transform.position + Random.insideUnitSphere * randomLookDistance);
        }
        // These LookAt calls also run every frame, picking a fresh random offset each time.
        if (eyeLeft)
            eyeLeft.transform.LookAt(Camera.main.transform.position + Random.insideUnitSphere * randomLookDistance);
        if (eyeRight)
            eyeRight.transform.LookAt(Camera.main.transform.position + Random.insideUnitSphere * randomLookDistance);
        if (eyeThird)
            eyeThird.transform.LookAt(Camera.main.transform.position + Random.insideUnitSphere * randomLookDistance);
    }
}
