/*
 * Turns this object's yaw toward or around the main camera in one of four modes, chosen each frame
 * by priority: panic looking, then butt-flap looking, then looking at the bee, else a slow 4° per
 * second idle spin. StartLookingAtButtFlap and StartPanicLooking capture a reference yaw in
 * originalRot from the flattened camera offset, and the random modes jitter around that yaw on
 * timers. The bee mode recomputes its target every frame instead. All turning goes through
 * Quaternion.Lerp on localRotation, whose factor is clamped to 1, so large speed multipliers make
 * it snap.
 */
using UnityEngine;

public class HREyeTracking : MonoBehaviour
{
    public bool lookAtBee; //Set lookAtBee to true if you want to look at the Bee, have it false if you don't
    public float lookMoveSpeed = 5f;
    public float driftMoveSpeed = 0.1f;
    public float maxAngleDiff = 120f;
    private Vector3 lookV3;
    private Quaternion lookRotation;

    private bool isTurning;

    [HideInInspector]
    public bool fastTurning;
    ////CUSTOM LOOK///
    [HideInInspector]
    private bool isPanicLooking;
    [HideInInspector]
    private bool customLook;
    private float randomLook;
    private Quaternion originalRot;
    private Quaternion randomRot;
    private float maxTimer = 1.5f, minTimer = 0.5f;
    private float timer;

    ///Panic Look////
    private float maxPanicTimer = 0.75f, minPanicTimer = 0.4f;
    private float maxPanicTimerStart = 0.75f, minPanicTimerStart = 0.4f;
    private float panicTimer;

    void Update()
    {
        if (isPanicLooking)
        {
            PanicLooking();
        }
        else if (customLook)
        {
            LookAtButtFlap();
        }
        else if (lookAtBee)
        {
            LookAtBee();
        }
        else
        {
            transform.Rotate(Vector3.up, 4f * Time.deltaTime);
        }
    }

    public void LookAtButtFlap()
    {
        //Choose a random Direction based on the butt flaps position

        //Timer for calculating a new direction
        if (timer < 0f)
        {
            timer = Random.Range(minTimer, maxTimer);
            randomLook = Random.Range(-25f, 25f);
        }
        timer -= Time.deltaTime;
        randomRot = Quaternion.Euler(0f, originalRot.eulerAngles.y + randomLook, 0f);
        // With the default lookMoveSpeed of 5 at 60 fps the factor is 5 × 20 × 0.0167 ≈ 1.67,
        // clamped to 1, so the head snaps to each new offset.
        transform.localRotation = Quaternion.Lerp(transform.localRotation, randomRot, lookMoveSpeed * 20f * Time.deltaTime);
    }

    public void StartLookingAtButtFlap()
    {
        lookV3 = new Vector3(Camera.main.transform.position.x, transform.position.y, Camera.main.transform.position.z) - transform.position;
        randomLook = 0f;
        customLook = true;
        isPanicLooking = false;
        fastTurning = false;
        // LookRotation takes the flattened offset from this object to the camera as a direction.
        originalRot = Quaternion.LookRotation(lookV3);
        originalRot = Quaternion.Euler(0f, originalRot.eulerAngles.y, 0f);
    }

    void LookAtBee()
    {
        lookV3 = new Vector3(Camera.main.transform.position.x, transform.position.y, Camera.main.transform.position.z) - transform.position;
        lookRotation = Quaternion.LookRotation(lookV3);
        // The extra 180° makes the target yaw the direction to the camera reversed.
        lookRotation = Quaternion.Euler(0f, lookRotation.eulerAngles.y + 180f, 0f);

        //fastTurning is true, quickly look at the player during reveal
        if (fastTurning)
        {
            isTurning = true;
            transform.localRotation = Quaternion.Lerp(transform.localRotation, lookRotation, lookMoveSpeed * 15f * Time.deltaTime);
        }

        //Still find player but very small adjustments
        if (isTurning || Quaternion.Angle(lookRotation, transform.localRotation) > maxAngleDiff)
        {
            isTurning = true;
            //We are at our requried point, ish
            if (Quaternion.Angle(lookRotation, transform.localRotation) < 5f)
            {
                isTurning = false;
                fastTurning = false;
            }
            //Keep going till it's time to start
            if (!fastTurning)
                transform.localRotation = Quaternion.Lerp(transform.localRotation, lookRotation, lookMoveSpeed * Time.deltaTime);
        }
        else //Slowly adjust position directions if they are looking away
        {
            transform.localRotation = Quaternion.Lerp(transform.localRotation, lookRotation, driftMoveSpeed * Time.deltaTime);
        }
    }
    public void StartLookingAtBee()
    {
        lookAtBee = true;
        isTurning = true;
        fastTurning = true;
        customLook = false;
        isPanicLooking = false;
    }

    public void StartPanicLooking()
    {
        lookV3 = new Vector3(Camera.main.transform.position.x, transform.position.y, Camera.main.transform.position.z) - transform.position;
        randomLook = 0f;
        isPanicLooking = true;
        customLook = false;
        lookAtBee = false;
        fastTurning = false;
        // Restoring the start values undoes the narrowing left by an earlier panic.
        minPanicTimer = minPanicTimerStart;
        maxPanicTimer = maxPanicTimerStart;
        originalRot = Quaternion.LookRotation(lookV3);
        originalRot = Quaternion.Euler(0f, originalRot.eulerAngles.y + 180f, 0f);
    }
    private void PanicLooking()
    {


        if (panicTimer < 0f)
        {
            panicTimer = Random.Range(minPanicTimer, maxPanicTimer);
            randomLook = Random.Range(-15f, 15f);

            // Each pick shortens both bounds by 0.025 s. Min stops at 0.2 and max stops at the min
            // from before this pick, so from 0.4 to 0.75 the window reaches 0.2 to 0.2 after 22
            // picks and the jitter gets steadily faster.
            maxPanicTimer = Mathf.Clamp(maxPanicTimer -
                                             .025f, minPanicTimer, float.PositiveInfinity);
            minPanicTimer = Mathf.Clamp(minPanicTimer -
                                             .025f, .2f, float.PositiveInfinity);
        }
        panicTimer -= Time.deltaTime;
        randomRot = Quaternion.Euler(0f, originalRot.eulerAngles.y + randomLook, 0f);
        transform.localRotation = Quaternion.Lerp(transform.localRotation, randomRot, lookMoveSpeed * 30f * Time.deltaTime);
    }

}
