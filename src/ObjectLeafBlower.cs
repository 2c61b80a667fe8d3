/*
 * Turns a held blower into a tool that pushes nearby edibles away from its mouth and shows a dust
 * cloud where it aims. Grabbing keeps it oriented in the Manipulator, holds it by the front of its
 * mesh and restarts a 0.4 s warm-up. In Update, the click button starts and stops blowing, and
 * while blowing a raycast places and fades the dust cloud. FixedUpdate pushes each nearby edible
 * by distance curve, view-cone falloff and a ramp-up factor. Sound eases toward a noise-driven
 * volume.
 */
using UnityEngine;

[RequireComponent(typeof(VVRConsumer))]
public class ObjectLeafBlower : ObjectBase
{

    /// <summary>
    /// This is a variable curve which determines how much the range around the suction origin should pull in items, valued at their normalized distance from the origin. In a normal case, you probably want to start at 0,1 and end at 1,0 to make attraction near the suctionOrigin highest
    /// </summary>
    [CurveRange]
    [SerializeField]
    [Tooltip("Should probably start at 0,1 and end at 1,0\n to make attraction near the suctionOrigin highest")]
    AnimationCurve _suctionForceDistanceCurve;

    /// <summary>
    /// Multiplier on the maximum strength of the blow, which occurs at the center of the suctionOrigin. A value of 100 is generally safe, but this should be lowered by smaller scales or reduced gravity situations.
    /// </summary>
    public float _maxBlowForce = 100;

    /// <summary>
    /// Suction will only occur if the direction towards the center of an edible is >= this\nWatch the white gizmo lines for reference
    /// </summary>
    [Tooltip("Suction will only occur if the direction towards the center of an edible is >= this\nWatch the white gizmo lines for reference")]
    [Range(-1, 1)]
    public float _suctionForceMaxFieldOfRange = 0.5f;

    /// <summary>
    /// Distance at which the distance-curve input reaches 1; farther edibles get the curve's value
    /// at 1.
    /// </summary>
    public float maxBlowDistance = 3;

    /// <summary>
    /// Supplies the mouth transform, the nearby-edibles list and the rest power and range settings.
    /// </summary>
    private VVRConsumer vacConsumer;

    GvrAudioSource vacuumSound;

    /// <summary>
    /// isActive is true from a qualifying press until a button release or grab release, and gates
    /// all blowing work.
    /// </summary>
    [Tooltip("Should probably start at 0,0 and end at 1,1 to make attraction most in the direction of the suctionOrigin highest\nNote that this curve operates as the normalized cosine of the angle rather than the normalized angle itself!")]
    private bool isActive;

    float forceWaver;
    /// <summary>
    /// Per-edible working values, reused across FixedUpdate iterations.
    /// </summary>
    Vector3 toSuctionOrigin;
    Vector3 toSuctionOriginNormalized;
    float force;
    float directionFraction;
    float closenessToRange;
    float distanceLerp;
    float finalForce;
    float distance;
    /// <summary>
    /// Ramps from 0 to 1 over about 0.5 s of fixed steps after each start, so force builds in
    /// gradually.
    /// </summary>
    public float initialActiveFloat;
    /// <summary>
    /// Tilt in degrees for non-physics edibles, about ±3 scaled by ramp and force.
    /// </summary>
    public float shake;

    float targetVolume;

    /// <summary>
    /// After the first start, only a fresh press starts blowing again.
    /// </summary>
    bool started;

    /// <summary>
    /// Seconds since the last grab; blowing needs more than 0.4.
    /// </summary>
    float startup;
    /// <summary>
    /// True until the first grab, so startup does not count before then.
    /// </summary>
    bool safety = true;
    /// <summary>
    /// Speed of the noise sampling and the floor of the dust alpha multiplier.
    /// </summary>
    public float DustNoiseSpeed = 1f;
    public float DustNoiseMin = 0.2f;

    /// <summary>
    /// A module handle: writing its radius changes the live dustCloud.
    /// </summary>
    ParticleSystem.ShapeModule shape;
    public ParticleSystem particleOut;
    public ParticleSystem dustCloud;

    /// <summary>
    /// Distance from mouth to cloud at which both particle curve inputs reach 1.
    /// </summary>
    public float ParticleFadeOutDist;
    public AnimationCurve ParticleDistanceCurve;
    public AnimationCurve ParticleAlphaDistanceCurve;
    public float ParticleEndSphereRad;
    public float ParticleEndMaxScale;

    /// <summary>
    /// The authored starting values, used as the near end of the particle lerps.
    /// </summary>
    float particleStartMaxScale;
    float particleStartSphereRad;
    float particleStartAlpha;

    Collider[] consumableColliders;
    VVRConsumable eatObject;

    /// <summary>
    /// Captures the dust cloud's authored alpha, radius and size before Update starts changing
    /// them.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        vacuumSound = GetComponent<GvrAudioSource>();
        vacConsumer = gameObject.GetComponent<VVRConsumer>();

        shape = dustCloud.shape;
        particleStartAlpha = dustCloud.startColor.a;
        particleStartSphereRad = shape.radius;
        particleStartMaxScale = dustCloud.startSize;
    }

    public override void GrabInitialize()
    {
        base.GrabInitialize();
        targetVolume = 0;
        vacConsumer._nearFoodTrigger.enabled = true;
        Manipulator.SetCanDrop(false);
        Manipulator.instance.orientDuringGrab = true;
        Manipulator.instance.heldHighVector = Vector3.zero;
        gameObject.layer = LayerMask.NameToLayer("Vacuum");

        // Front of the mesh: the bounds centre plus the z extent, divided by the y scale; centre
        // 0, extent 0.5, scale 2 gives (0,0,0.25).
        float z = gameObject.GetComponent<MeshFilter>().mesh.bounds.extents.z;
        Manipulator.instance.heldHighVector = gameObject.GetComponent<MeshFilter>().mesh.bounds.center + new Vector3(0, 0, z) / transform.localScale.y;

        // The held blower is turned 180 degrees about up.
        Manipulator.instance.grabbedTargetRotation = Quaternion.AngleAxis(180, Vector3.up);

        // The first grab lets startup count, and every grab resets it, so the 0.4 s warm-up
        // restarts.
        if (safety)
            safety = false;
        startup = 0;
        if (vacuumSound && !vacuumSound.isPlaying)
            vacuumSound.Play();
    }

    public override void GrabRelease()
    {
        base.GrabRelease();
        Manipulator.SetCanDrop(true);
        // With isActive false, the next Update stops the dust cloud.
        isActive = false;
        if (vacuumSound)
            vacuumSound.Stop();
        targetVolume = 0;
        particleOut.Stop();
    }

    // Update is called once per frame
    void Update()
    {
        // startup keeps growing after release; only a grab resets it.
        if (!safety)
            startup += Time.deltaTime;

        // && binds tighter than ||. Blowing starts on a fresh press, or on a held button before
        // the first start. Both cases need this blower to be leashGrabbed and startup over 0.4 s.
        if (GvrController.ClickButtonDown && this == EagerMaster.instance.leashGrabbed && startup > 0.4f
            || GvrController.ClickButton && this == EagerMaster.instance.leashGrabbed && startup > 0.4f && !started)
        {
            started = true;
            if (!particleOut.isPlaying)
                particleOut.Play();
            isActive = true;
            // Rest power is zero both while blowing and after release; only the rest range
            // changes.
            vacConsumer.restPower = 0;
            vacConsumer.restRange = 1.2f;

            // Restarts the force ramp that FixedUpdate builds.
            initialActiveFloat = 0;
        }
        else
        {


            // A release stops blowing only when this blower is the leashed object.
            if (GvrController.ClickButtonUp && this == EagerMaster.instance.leashGrabbed)
            {
                targetVolume = 0;
                particleOut.Stop();
                isActive = false;
                vacConsumer.restPower = 0f;
                vacConsumer.restRange = 0.5f;
            }
        }

        if (isActive)
        {
            // Perlin noise gives a wavering volume of about 0 to 1.
            targetVolume = Mathf.PerlinNoise(Time.time * 2, 0);
            RaycastHit hit;
            // Unlimited distance on every layer; a miss stops the cloud below.
            if (Physics.Raycast(new Ray(vacConsumer.mouthTransform.position, vacConsumer.mouthTransform.forward), out hit))
            {
                // The cloud floats 0.25 above the hit point.
                dustCloud.transform.position = hit.point + Vector3.up * 0.25f;

                // With ParticleFadeOutDist 4, a distance of 2 feeds 0.5 into both curves.
                float t = Vector3.Distance(dustCloud.transform.position, vacConsumer.mouthTransform.position);
                float alpha = ParticleDistanceCurve.Evaluate(Mathf.Clamp01(t / ParticleFadeOutDist));
                float alpha2 = 1f - ParticleAlphaDistanceCurve.Evaluate(Mathf.Clamp01(t / ParticleFadeOutDist));

                // Perlin p of 0.5 gives (0.75)^3 ≈ 0.42, so 0.2 + 0.8×0.42 ≈ 0.54. Once 1.5p
                // exceeds 1, the multiplier can exceed 1.
                float noise = DustNoiseMin + (1f - DustNoiseMin) * Mathf.Pow(1.5f * Mathf.PerlinNoise(Time.time * DustNoiseSpeed, 0), 3f);

                // Alpha is the authored alpha × (1 − fade curve) × noise, so far hits fade out.
                dustCloud.startColor = new Color(dustCloud.startColor.r, dustCloud.startColor.g, dustCloud.startColor.b, particleStartAlpha * alpha2 * noise);

                // Radius and size move from the authored values toward the end values as
                // ParticleDistanceCurve rises.
                shape.radius = Mathf.Lerp(particleStartSphereRad, ParticleEndSphereRad, alpha);
                dustCloud.startSize = Mathf.Lerp(particleStartMaxScale, ParticleEndMaxScale, alpha);

                if (isActive)
                {
                    if (!dustCloud.isPlaying)
                        dustCloud.Play();
                }

            }
            else
            {
                // The ray hit nothing, so there is nowhere to show the cloud.
                if (dustCloud.isPlaying)
                    dustCloud.Stop();
            }
        }
        else
        {
            if (dustCloud.isPlaying)
                dustCloud.Stop();
        }

        // Volume eases toward targetVolume at a rate of 5×deltaTime rather than jumping.
        vacuumSound.volume = Mathf.Lerp(vacuumSound.volume, targetVolume, 5 * Time.deltaTime);
    }

    /// <summary>
    /// Lets other code read whether the blower is currently blowing.
    /// </summary>
    public bool IsBlowing
    {
        get { return isActive; }
    }

    private void FixedUpdate()
    {
        if (isActive)
        {
            // Time.deltaTime inside FixedUpdate is the fixed step; at 2 per second the ramp is
            // full after 0.5 s.
            initialActiveFloat = Mathf.Clamp01(initialActiveFloat + Time.deltaTime * 2);
            foreach (VVRConsumable edible in vacConsumer._nearbyEdibles)
            {
                if (edible != null)
                {
                    toSuctionOrigin = edible.transform.position - vacConsumer.mouthTransform.position;
                    distance = toSuctionOrigin.magnitude;
                    // maxBlowDistance 3 and distance 1.5 give 0.5.
                    distanceLerp = Mathf.Clamp01(distance / maxBlowDistance);
                    toSuctionOriginNormalized = Vector3.Normalize(toSuctionOrigin);
                    force = _suctionForceDistanceCurve.Evaluate(distanceLerp);


                    directionFraction = Vector3.Dot(toSuctionOriginNormalized, vacConsumer.mouthTransform.forward);
                    // Soft view cone: 0 at or below the threshold, 1 straight ahead. With
                    // threshold 0.5, a dot of 0.75 gives InverseLerp 0.5 and SmoothStep 0.5.
                    closenessToRange = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(_suctionForceMaxFieldOfRange, 1f, directionFraction));
                    force *= closenessToRange;
                    // Force is 0 at each start and grows with the ramp.
                    finalForce = force * _maxBlowForce * initialActiveFloat;
                    if (edible.rb != null)
                    {
                        // The direction runs from mouth to edible, so this pushes away from the
                        // blower.
                        edible.rb.AddForce(toSuctionOriginNormalized * finalForce);
                        // Extra lift at 0.7×force that fades to zero once the ramp reaches 1/3,
                        // about 1/6 s in; at ramp 0.1 the factor is 0.7.
                        edible.rb.AddForce(Vector3.up * finalForce * 0.7f * Mathf.Clamp01(1f - initialActiveFloat * 3f));
                    }
                    else if (edible.usePhysicsVacuum)
                    {
                        // Perlin × 6 − 3 gives about −3 to 3 degrees, set on x while keeping y and
                        // z.
                        shake = (Mathf.PerlinNoise(Time.time * 15f, 0f) * 6f - 3f) * initialActiveFloat * force;
                        edible.transform.localEulerAngles = new Vector3(shake, edible.transform.localEulerAngles.y, edible.transform.localEulerAngles.z);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws the gizmos. Does some funky math stuff to construct a nice frustrum-like indicator of the suction force field
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        if (vacConsumer && vacConsumer.mouthTransform)
        {
            Gizmos.DrawWireSphere(vacConsumer.mouthTransform.position, vacConsumer._mouthRadius);

            // The cone half-angle where the dot equals the threshold: 0.5 gives 60 degrees.
            float thetaDeg = Mathf.Acos(_suctionForceMaxFieldOfRange) * Mathf.Rad2Deg;

            // Rays turned both ways about up and right trace four edges of that cone, each 2 units
            // long.
            Quaternion upRot = Quaternion.AngleAxis(thetaDeg * -1, vacConsumer.mouthTransform.up);
            Quaternion upRotInv = Quaternion.Inverse(upRot);
            Quaternion rightRot = Quaternion.AngleAxis(thetaDeg * -1, vacConsumer.mouthTransform.right);
            Quaternion rightRotInv = Quaternion.Inverse(rightRot);
            Gizmos.DrawRay(vacConsumer.mouthTransform.position, upRot * vacConsumer.mouthTransform.forward * 2);
            Gizmos.DrawRay(vacConsumer.mouthTransform.position, upRotInv * vacConsumer.mouthTransform.forward * 2);
            Gizmos.DrawRay(vacConsumer.mouthTransform.position, rightRot * vacConsumer.mouthTransform.forward * 2);
            Gizmos.DrawRay(vacConsumer.mouthTransform.position, rightRotInv * vacConsumer.mouthTransform.forward * 2);
        }

    }
}
