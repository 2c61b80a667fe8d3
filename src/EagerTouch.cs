/*
 * Reads the GvrController touchpad and accelerometer once per frame and publishes the results in
 * static fields: the clamped touch position, movement since the last frame, a smoothed swipe
 * velocity, a top/bottom touch or click status, and flags for shakes and left/right swipes. Update
 * runs in a fixed order: it clears last frame's flags, updates touch tracking, then calls
 * CheckShake and UpdateTouchStatus, and on touch release sorts the velocity into a swipe. The
 * horizontal test is stricter when Manipulator.instance is in vacuum mode. Flags stay true only
 * until this component's next Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class EagerTouch : MonoBehaviour
{
    // Main class for 'touch' input library
    // - handles touch logic for GVR controller
    public static Vector2 delta = new Vector2(0.0f, 0.0f);
    public static Vector2 velocity = new Vector2(0.0f, 0.0f);
    public static Vector2 touchPos = new Vector2(0.0f, 0.0f);
    /// <summary>
    /// Holds the previous frame's clamped position, so delta is movement since the last frame
    /// rather than since the touch began.
    /// </summary>
    Vector2 startPosition = new Vector2(0.0f, 0.0f);

    public static bool shakeDetected = false;

    public static EagerTouch instance;

    public float velocityFalloff = 2.0f;
    /// <summary>
    /// Each entry is (x, y, Time.time); subtracting the oldest from the newest gives displacement
    /// and elapsed time in one vector.
    /// </summary>
    List<Vector3> touchVelocityList = new List<Vector3>();
    Vector3 swipeVelocityRaw = Vector3.zero;

    public static bool swipeRightDetected = false;
    public static bool swipeLeftDetected = false;

    // These u-specific parameters are from unity.
    float accelerometerUpdateInterval = 1.0f / 60.0f;
    // If you use a digital filter implementation that needs to determine a time delta itself, use the following low pass filter-kernel width:
    // (in seconds at rest, i.e. accelerometerUpdateInterval = 1.0 sec)
    public float lowPassKernelWidthInSeconds = 2.75f;
    public float shakeDetectionThreshold = 30.0f;

    float lowPassFilterFactor;
    Vector3 lowPassValue = Vector3.zero;
    Vector3 acceleration;
    Vector3 deltaAcceleration;
    bool newShakePossible = true;
    float deltaSqrMag;
    /// <summary>
    /// Cooldown in seconds after a shake; CheckShake counts it down by Time.deltaTime.
    /// </summary>
    float shakeDeadZone;

    public enum touchStatus
    {
        touchTop,
        noTouch,
        touchBottom,
        clickTop,
        clickBottom
    }

    public static touchStatus currentTouchStatus = touchStatus.noTouch;

    void Awake()
    {
        // Seeding the filter with the current reading keeps deltaAcceleration from equalling the
        // whole reading on the first frames.
        lowPassValue = GvrController.Accel;
        instance = this;
    }

    void Update()
    {
        // Clearing first means each flag set below is visible for a single Update cycle.
        if (shakeDetected)
        {
            shakeDetected = false;
        }
        if (swipeRightDetected)
        {
            swipeRightDetected = false;
        }
        if (swipeLeftDetected)
        {
            swipeLeftDetected = false;
        }

        if (GvrController.TouchDown)
        {
            delta = Vector2.zero;
            velocity = Vector2.zero;
            // startPosition equals touchPos on the first touching frame, so that frame's delta is
            // zero.
            startPosition = new Vector2(Mathf.Clamp01(GvrController.TouchPos.x), Mathf.Clamp01(GvrController.TouchPos.y));
            touchVelocityList.Clear();
        }
        if (GvrController.IsTouching)
        {
            touchPos = new Vector2(Mathf.Clamp01(GvrController.TouchPos.x), Mathf.Clamp01(GvrController.TouchPos.y));
            delta = (touchPos - startPosition);
            startPosition = touchPos;

            touchVelocityList.Add(new Vector3(touchPos.x, touchPos.y, Time.time));
            // Caps history at six samples, so the estimate spans at most five frame intervals.
            if (touchVelocityList.Count > 6)
            {
                touchVelocityList.RemoveAt(0);
            }
            // At least three samples are needed before a velocity is estimated.
            if (touchVelocityList.Count > 2)
            {
                swipeVelocityRaw = touchVelocityList[touchVelocityList.Count - 1] - touchVelocityList[0];
            }
            else
            {
                swipeVelocityRaw = Vector3.zero;
            }

            // The z > 0 check guards the division. Example: x going from 0.2 to 0.5 over 0.1 s
            // gives 3/s, and velocity moves 40% of the way toward it each frame.
            if (swipeVelocityRaw.z > 0)
            {
                velocity = Vector2.Lerp(velocity, new Vector2(swipeVelocityRaw.x / swipeVelocityRaw.z, swipeVelocityRaw.y / swipeVelocityRaw.z), 0.4f);
            }
        }
        else
        {
            delta = new Vector2(0.0f, 0.0f); // if not touching, reset.
            // With velocityFalloff 2 at 60 fps, velocity loses about 3.3% per frame after release.
            velocity = Vector2.Lerp(velocity, Vector2.zero, velocityFalloff * Time.deltaTime);
        }

        CheckShake();
        UpdateTouchStatus();

        if (GvrController.TouchUp)
        {
            // check for swipe using velocity
            if (Manipulator.instance.currentManipulatorMode == Manipulator.manipulatorMode.vacuum)
            {
                // Vacuum mode needs |x| above twice |y|, the other modes 0.75 times |y|, and both
                // need |x| above 2.1. Example: velocity (3, 2) swipes right in other modes (3 >
                // 1.5) but not in vacuum (3 < 4).
                if (Mathf.Abs(velocity.x) > 2.0f * Mathf.Abs(velocity.y))
                {
                    if (velocity.x > 2.1f)
                    {
                        swipeRightDetected = true;
                    }
                    else if (velocity.x < -2.1f)
                    {
                        swipeLeftDetected = true;
                    }
                }
            }
            else
            {
                if (Mathf.Abs(velocity.x) > 0.75f * Mathf.Abs(velocity.y))
                {
                    if (velocity.x > 2.1f)
                    {
                        swipeRightDetected = true;
                    }
                    else if (velocity.x < -2.1f)
                    {
                        swipeLeftDetected = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drops the sample history so the next estimate starts fresh; delta and the flags are left as
    /// they are.
    /// </summary>
    public void clearVelocity()
    {
        touchVelocityList.Clear();
        swipeVelocityRaw = Vector3.zero;
        velocity = Vector2.zero;
    }

    /// <summary>
    /// Rows with y below 0.5 count as top. A held click takes precedence over a plain touch, and
    /// touchPos is only refreshed while touching.
    /// </summary>
    void UpdateTouchStatus()
    {
        if (GvrController.IsTouching)
        {
            if (GvrController.ClickButton)
            {
                currentTouchStatus = touchPos.y < 0.5f ? touchStatus.clickTop : touchStatus.clickBottom;
            }
            else
            {
                currentTouchStatus = touchPos.y < 0.5f ? touchStatus.touchTop : touchStatus.touchBottom;
            }
        }
        else
        {
            currentTouchStatus = touchStatus.noTouch;
        }
    }

    void CheckShake()
    {
        if (shakeDeadZone > 0)
        {
            shakeDeadZone -= Time.deltaTime;
        }

        acceleration = GvrController.Accel;

        // With the defaults the factor is (1/60)/2.75 ≈ 0.006, so lowPassValue moves about 0.6%
        // toward the current reading per call.
        lowPassFilterFactor = accelerometerUpdateInterval / lowPassKernelWidthInSeconds;

        // Filter to remove gravity.
        lowPassValue = Vector3.Lerp(lowPassValue, acceleration, lowPassFilterFactor);

        // What remains after subtracting the slow-moving average is the sudden change in
        // acceleration.
        deltaAcceleration = acceleration - lowPassValue;

        deltaSqrMag = deltaAcceleration.sqrMagnitude;
        // This is hysteresis. A shake fires at a squared magnitude of 200 or more (magnitude ≈
        // 14.1), then rearms only after it drops below 9 (magnitude 3) and the 0.4 s dead zone has
        // run out.
        if (deltaSqrMag >= 200f && newShakePossible && shakeDeadZone <= 0)
        {
            shakeDetected = true;
            newShakePossible = false;
            shakeDeadZone = 0.4f;
        }
        else if (deltaSqrMag < 9f)
        {
            newShakePossible = true;
        }
    }
}
