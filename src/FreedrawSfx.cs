/*
 * Drives stroke audio for the drawing stylus: a looping sound whose volume follows the
 * controller's smoothed turning speed, plus short accents that fire when the pointing motion
 * reverses. StartEndStroke resets the direction baselines at the start and end of a stroke. Tick
 * runs each frame while drawing and updates the raw turning speed and reversal state. Update
 * smooths that speed into volume on every frame on its own, so after Tick stops the last raw value
 * keeps steering the volume.
 */
using UnityEngine;

public class FreedrawSfx : MonoBehaviour
{
    [SerializeField]
    private GvrAudioSource loopingSource;
    [SerializeField]
    private GvrAudioSource accentSource;

    [SerializeField]
    private AudioClip loopingStrokeAudio;
    [SerializeField]
    private AudioClip[] strokeAccents;

    [SerializeField]
    private float maxLoopVolume = 0.5f;

    [SerializeField]
    private float minAccentPitch = 0.8f;
    [SerializeField]
    private float maxAccentPitch = 1.2f;

    [SerializeField]
    private float minAccentDelta = 0.4f;

    [SerializeField]
    private float angVelSmoothingSpeed = 5f;

    [SerializeField]
    private float maxVolumeAngVel = 180f;

    [SerializeField]
    private float accentDeltaAngle = 10f;

    private Vector3 lastControllerDir;
    private Vector3 smoothedControllerDir;
    private Vector3 lastAccentDir;
    private Vector3 lastAccentDirectionDirection;
    private Vector3 lastAccentPoint;

    private float rawControllerAngVel;
    private float smoothedControllerAngVel;
    private float lastAccentFireTime;

    private bool firstAccentIgnored;

    // Start is called before the first frame update
    void Start()
    {
        // The loop starts once, at zero volume. From then on it is heard or not through volume and
        // mute only, never through Play or Stop.
        loopingSource.volume = 0;
        loopingSource.clip = loopingStrokeAudio;
        loopingSource.loop = true;
        loopingSource.Play();
    }

    public void StartEndStroke()
    {
        // Setting the raw speed to zero lets Update fade the loop out through smoothing instead of
        // cutting it off.
        rawControllerAngVel = 0;
        loopingSource.pitch = 1f;

        // Every direction baseline is set to the current pointing direction, so the first Tick
        // measures from here and cannot count the motion between strokes.
        lastControllerDir = GvrController.Orientation * Vector3.forward;
        smoothedControllerDir = lastControllerDir;
        lastAccentDir = lastControllerDir;
        lastAccentDirectionDirection = lastControllerDir;

        firstAccentIgnored = false;
    }

    public void ActivateUndrawSound()
    {
        // Putting the raw speed at its maximum drives the volume toward maxLoopVolume. It stays
        // there until StartEndStroke or Tick overwrites it.
        loopingSource.pitch = -1f;
        rawControllerAngVel = maxVolumeAngVel;
    }
    
    public void SetSoundsEnabled(bool enabled)
    {
        loopingSource.mute = !enabled;
        accentSource.mute = !enabled;
    }

    // Update is called once per frame
    void Update()
    {
        // Example: with angVelSmoothingSpeed 5 and a frame time of 0.02, t is 0.1, so each frame
        // moves 10% of the way toward the raw speed.
        smoothedControllerAngVel = Mathf.Lerp(smoothedControllerAngVel, rawControllerAngVel, Time.deltaTime * angVelSmoothingSpeed);

        // InverseLerp clamps the result to 0 to 1. A smoothed speed of 90 with a maximum of 180
        // gives 0.5, so the volume is 0.25 when maxLoopVolume is 0.5.
        loopingSource.volume = maxLoopVolume * Mathf.InverseLerp(0f, maxVolumeAngVel, smoothedControllerAngVel);
    }

    public void Tick()
    {
        //Calculate angular vel
        //Detect a direction change

        Vector3 controllerDir = GvrController.Orientation * Vector3.forward;
        float angularDelta = Vector3.Angle(controllerDir, lastControllerDir);
        // Turning speed in degrees per second. For example, 3 degrees in a 0.02 s frame gives 150.
        rawControllerAngVel = angularDelta / Time.deltaTime;

        lastControllerDir = controllerDir;

        // The direction the controller has travelled since the last accent point.
        Vector3 deltaDir = (lastControllerDir - lastAccentDir).normalized;

        // Counts as a turn when the controller is more than accentDeltaAngle from the last accent
        // point and is moving against the previous segment's direction (negative dot product).
        if (Vector3.Angle(lastAccentDir, lastControllerDir) > accentDeltaAngle && Vector3.Dot(deltaDir, lastAccentDirectionDirection) < 0)
        {
            // Uses the smoothed speed. With the default maximum of 180, the cutoff is 22.5 degrees
            // per second.
            if (smoothedControllerAngVel > maxVolumeAngVel / 8f)
            {
                //Ignore the first accent for every stroke
                if (firstAccentIgnored)
                {
                    fireAccent();
                }
                else
                {
                    firstAccentIgnored = true;
                }
            }

            // The anchor and segment direction update on every qualifying turn, even when the
            // speed was too low or the accent was the ignored first one.
            lastAccentDirectionDirection = (lastControllerDir - lastAccentDir).normalized;
            lastAccentDir = lastControllerDir;
        }
    }

    private void fireAccent()
    {
        // Blocks overlapping accents and keeps at least minAccentDelta seconds between them. The
        // integer Random.Range excludes its upper bound, so any clip index can be picked.
        if (!accentSource.isPlaying && Time.time - lastAccentFireTime > minAccentDelta)
        {
            accentSource.clip = strokeAccents[Random.Range(0, strokeAccents.Length)];
            accentSource.pitch = Random.Range(minAccentPitch, maxAccentPitch);
            accentSource.Play();

            lastAccentFireTime = Time.time;
        }
    }
}
