/*
 * Lets the player grab a limb of a ChazController and reacts to hits on it. Grabbing sets the chaz
 * mode to grabBehavior and turns its angry eye toward the cursor reticle. Releasing returns it to
 * standing, makes it limp and powers it off if powered. In leg-grab modes, collisions play step
 * sounds or return early. Hits from rigidbodies turn speed times mass into deadTime, which decides
 * whether it goes limp, glares, raises onImpactEvent or powers down.
 */
using UnityEngine;
using UnityEngine.Events;

public class ObjectChazLeg : ObjectBase{

    public ChazController chaz;
    public ChazController.chazMode grabBehavior;
    private SpringJoint chazSpring;
    public bool weakSpringCollisions = true;
    public bool angryCollisionEye = true;
    public bool powerDownCollisions;
    public bool makeSteppingNoise;

    [SerializeField]
    public UnityEvent onImpactEvent;

    Rigidbody tempRB;
    float deadTime;

    float stepVolume;

    public override void GrabInitialize()
    {
        base.GrabInitialize();
        chaz.SetChazMode(grabBehavior);
        chaz.EyeLookAt(CursorReticle.instance.transform, 1.5f, ChazController.eyeColor.Angry, false);
    }

    public override void GrabRelease()
    {
        base.GrabRelease();
        chaz.SetChazMode(ChazController.chazMode.standing);
        chaz.GoLimpDrag();
        if (chaz.poweredUp)
            chaz.PowerUp(false, 1);
    }

    protected override void OnCollisionEnter(Collision collision)
    {
        // For leg modes the impact logic below runs only when makeSteppingNoise is set; otherwise
        // the method returns here.
        if (grabBehavior == ChazController.chazMode.leftLegGrab || grabBehavior == ChazController.chazMode.rightLegGrab)
        {
            if (makeSteppingNoise)
            {
                // Volume rises linearly with impact speed and is full at 5: a speed of 2.5 gives
                // 0.5.
                stepVolume = Mathf.Clamp01(collision.relativeVelocity.magnitude / 5f);

                if (grabBehavior == ChazController.chazMode.leftLegGrab)
                {
                    chaz.leftStepSFX.randVolume = stepVolume;
                    chaz.leftStepSFX.Play();
                }
                else
                {
                    chaz.rightStepSFX.randVolume = stepVolume;
                    chaz.rightStepSFX.Play();
                }

                chaz.bodyStepSFX.randVolume = stepVolume;
                chaz.bodyStepSFX.Play();
            }
            else
                return;
        }

        if (collision.rigidbody)
        {
            // Example: speed 5 and mass 1 give 0.2, enough to go limp (over 0.1) but not to glare
            // or raise the event (over 0.25).
            deadTime = collision.relativeVelocity.magnitude * collision.rigidbody.mass / 25;
            if (weakSpringCollisions)
            {
                if (deadTime > 0.1f)
                {
                    chaz.GoLimpDrag();
                    chaz.GoLimpSpring(0);
                    // The power-off duration is deadTime clamped to 0.1–2 seconds.
                    if (chaz.poweredUp)
                        chaz.PowerUp(false, Mathf.Clamp(deadTime, 0.1f, 2f));
                }
                if (deadTime > 0.25f)
                {
                    if (angryCollisionEye)
                        chaz.EyeLookAt(Camera.main.transform, 0.5f, ChazController.eyeColor.Angry, false);
                    if (onImpactEvent != null)
                    {
                        // Invoke all listeners for the onImpact event, if any have been registered.
                        onImpactEvent.Invoke();
                    }
                }

            }
            // Runs whatever weakSpringCollisions is, with the same 0.25 threshold.
            if (powerDownCollisions && deadTime > 0.25f)
            {
                chaz.PowerDown(false, UnityEngine.Random.Range(3.4f, 6f));
            }

        }
    }

    /// <summary>
    /// Unity calls this when a joint on this object breaks.
    /// </summary>
    void OnJointBreak(float breakForce)
    {
        chaz.CloseStorage(0.3f);
    }

}
