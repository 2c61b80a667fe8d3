using UnityEngine;
using System;

[RequireComponent(typeof(VVRConsumer))]
public class ObjectDustBuster : ObjectBase
{

    /// <summary>
    /// Maximum number of consumables that can be within range to eat at a time. Should probably match or just be above the typical maximum you can expect, but it won't allocate permanent memory so there is no performance benefit to be had from setting inappropriately low or high number.
    /// </summary>
    const int MAX_BUFFER = 16;

    /// <summary>
    /// This is a variable curve which determines how much the range around the suction origin should pull in items, valued at their normalized distance from the origin. In a normal case, you probably want to start at 0,1 and end at 1,0 to make attraction near the suctionOrigin highest
    /// </summary>
    [CurveRange]
    [SerializeField]
    [Tooltip("Should probably start at 0,1 and end at 1,0\n to make attraction near the suctionOrigin highest")]
    AnimationCurve _suctionForceDistanceCurve;

    /// <summary>
    /// This is a variable curve which controls the pull along the range for objects deeper and deeper in the field of view, from a normalized 0 (center of FOV) to 1 (at the edge of suctionLateralRange). In a normal case, you probably want to start at 0,0 and end at 1,1 to make attraction most in the direction of the suctionOrigin highest
    /// Note that this curve operates as the normalized cosine of the angle rather than the normalized angle itself!
    /// </summary>
    [Tooltip("Should probably start at 0,0 and end at 1,1 to make attraction most in the direction of the suctionOrigin highest\nNote that this curve operates as the normalized cosine of the angle rather than the normalized angle itself!")]
    [CurveRange]
    [SerializeField]
    AnimationCurve _shakeRangeCurve;

    /// <summary>
    /// Multiplier on the maximum strength of the suction, which occurs at the center of the suctionOrigin. A value of 100 is generally safe, but this should be lowered by smaller scales or reduced gravity situations.
    /// </summary>
    public float _maxSuctionForce = 100;

    /// <summary>
    /// Suction will only occur if the direction towards the center of an edible is >= this\nWatch the white gizmo lines for reference
    /// </summary>
    [Tooltip("Suction will only occur if the direction towards the center of an edible is >= this\nWatch the white gizmo lines for reference")]
    [Range(-1, 1)]
    public float _suctionForceMaxFieldOfRange = 0.5f;

    [HideInInspector]
    public VVRConsumer vacConsumer;

    GvrAudioSource vacuumSound;

    private bool isActive;

    bool firstGrab = true;

    float forceWaver;
    Vector3 toSuctionOrigin;
    Vector3 toSuctionOriginNormalized;
    float force;
    float directionFraction;
    float closenessToRange;
    float distanceLerp;
    float finalForce;
    float distance;

    float shakeforce;
    float velocityLerp;

    float minTimeBetweenEating = 0.1f;
    float minTimeBetweenEatingNoise = 0.05f;

    float blowForce;

    float massCutoff = 0.5f;

    float targetVolume;

    public bool highPower;

    public AudioEvent EatSFX;

    public ParticleSystem particleIn;

    Collider[] consumableColliders;

    protected override void Awake()
    {
        base.Awake();
        vacuumSound = GetComponent<GvrAudioSource>();
        vacConsumer = gameObject.GetComponent<VVRConsumer>();
        SetHighPower(false);
    }

    public void OneShotEatSounds(bool isSucking, VVRConsumable consumable)
    {
        EatSFX.Play();
    }

    void OnEnable()
    {
        vacConsumer.OneShotEvent += OneShotEatSounds;
    }

    void OnDisable()
    {
        vacConsumer.OneShotEvent -= OneShotEatSounds;
    }

    public override void GrabInitialize()
    {
        base.GrabInitialize();
        targetVolume = 0;
        vacConsumer._nearFoodTrigger.enabled = true;
        // Negative blowForce makes finalForce in FixedUpdate point toward the mouth, so items are
        // pulled in, and it also selects the intake particles in VacuumParticles.
        blowForce = -1f;
        Manipulator.SetCanDrop(false);
        gameObject.layer = LayerMask.NameToLayer("Vacuum");
        // The box collider is off while held, presumably so it does not collide with the items
        // being sucked.
        gameObject.GetComponent<BoxCollider>().enabled = false;

        Manipulator.instance.orientDuringGrab = true;
        // The hold point sits at the back face of the mesh bounds along z, divided by the y scale.
        float z = -gameObject.GetComponent<MeshFilter>().mesh.bounds.extents.z;
        Manipulator.instance.heldHighVector = gameObject.GetComponent<MeshFilter>().mesh.bounds.center + new Vector3(0, 0, z) / transform.localScale.y;
        if (vacuumSound && !vacuumSound.isPlaying)
            vacuumSound.Play();
    }

    public override void GrabRelease()
    {
        base.GrabRelease();
        Manipulator.SetCanDrop(true);
        gameObject.layer = LayerMask.NameToLayer("Grabbable");
        gameObject.GetComponent<BoxCollider>().enabled = true;
        isActive = false;
        vacConsumer.StopTransfer();
        if (vacuumSound)
            vacuumSound.Stop();
        targetVolume = 0;
        particleIn.Stop();
    }

    public void SetHighPower(bool high)
    {
        if (high)
        {
            // With the button already held, switching power takes effect at once instead of
            // waiting for the next press.
            if (GvrController.ClickButton)
                vacConsumer.StartTransfer(true, true);
            highPower = true;

            vacConsumer.activePower = 2;
            vacConsumer.activeRange = 3;
            vacConsumer.restPower = 0.5f;
            vacConsumer.restRange = 1f;

            vacConsumer._mouthRadius = 0.8f;

            // A cutoff of 100 lets nearly any rigidbody be pulled, while 0.5 limits low power to
            // light items.
            massCutoff = 100;
        }
        else
        {
            if (GvrController.ClickButton)
                vacConsumer.StopTransfer();

            highPower = false;

            vacConsumer.restPower = 0.15f;
            vacConsumer.restRange = 0.5f;

            vacConsumer._mouthRadius = 0.25f;

            massCutoff = 0.5f;
        }
    }

    float minEatingWorking;
    float minEatingNoiseWorking;

    int cnt;

    VVRConsumable eatObject;

    void physicsEat()
    {
        // Eating is throttled to one sphere query every 0.1 s, and the eat sound to at most one
        // play every 0.05 s.
        if (minEatingWorking > minTimeBetweenEating)
        {
            if (consumableColliders == null)
                consumableColliders = new Collider[MAX_BUFFER];

            cnt = Physics.OverlapSphereNonAlloc(vacConsumer.mouthTransform.position, vacConsumer._mouthRadius, consumableColliders, EagerMaster.instance.edibleMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < cnt; i++)
            {
                eatObject = consumableColliders[i].GetComponentInParent<VVRConsumable>();
                // Only objects with ObjectToast are consumed here; other edibles in the mouth are
                // left alone.
                if (eatObject && eatObject.GetComponent<ObjectToast>())
                {
                    // The item is removed from the consumer list before Destroy so later loops do
                    // not see a destroyed entry.
                    vacConsumer.removeFromEdibleList(eatObject);
                    Destroy(eatObject.gameObject);
                    if (minEatingNoiseWorking > minTimeBetweenEatingNoise)
                    {
                        EatSFX.Play();

                        minEatingNoiseWorking = 0;
                    }
                }
            }
        }
        minEatingWorking += Time.deltaTime;
        minEatingNoiseWorking += Time.deltaTime;
    }

    // Update is called once per frame
    void Update()
    {
        // firstGrab skips the press that picked the vacuum up; it is cleared on the first release.
        if (GvrController.ClickButtonDown && this == EagerMaster.instance.leashGrabbed && !firstGrab)
        {
            VacuumParticles();
            if (highPower)
                vacConsumer.StartTransfer(true, true);
            isActive = true;
            if (!highPower)
            {
                vacConsumer.restPower = 0.8f;
                vacConsumer.restRange = 1.2f;
            }
        }
        else if (GvrController.ClickButtonUp && this == EagerMaster.instance.leashGrabbed)
        {
            firstGrab = false;
            vacConsumer.StopTransfer();
            targetVolume = 0;
            particleIn.Stop();
            isActive = false;
            if (!highPower)
            {
                vacConsumer.restPower = 0.15f;
                vacConsumer.restRange = 0.5f;
            }
        }

        if (isActive)
        {
            // Target hum volume wanders with Perlin noise, up to 0.7 at high power and 0.4 at low
            // power; the vacuum sound volume eases toward it.
            targetVolume = highPower ? 0.7f * Mathf.PerlinNoise(Time.time * 2, 0) : 0.4f * Mathf.PerlinNoise(Time.time * 2, 0);
            if (!highPower)
            {
                physicsEat();
            }
        }

        vacuumSound.volume = Mathf.Lerp(vacuumSound.volume, targetVolume, 5 * Time.deltaTime);
    }

    float minVacWorking;
    float minVacTime = 0.05f;

    VVRConsumable edible;

    private void FixedUpdate()
    {
        if (isActive)
        {
            minVacWorking += Time.fixedDeltaTime;

            // Suction is applied every 0.05 s rather than every physics step.
            if (minVacWorking > minVacTime)
            {
                minVacWorking = 0;
                for (int i = 0; i < vacConsumer._nearbyEdibles.Count; i++)
                {
                    edible = vacConsumer._nearbyEdibles[i];

                    if (edible != null && edible.rb != null && edible.rb.mass < massCutoff)
                    {
                        toSuctionOrigin = edible.transform.position - vacConsumer.mouthTransform.position;
                        distance = toSuctionOrigin.magnitude;

                        // Curves are sampled over 0 to 2.5 units, e.g. 1.25 units gives 0.5, and
                        // beyond that the value stays at the curve end.
                        distanceLerp = Mathf.Clamp01(distance / 2.5f);

                        // Within 1 unit, velocity is blended toward the suction direction, fully
                        // so at the mouth and not at all at 1 unit.
                        velocityLerp = 1 - Mathf.Clamp01(distance / 1f);
                        toSuctionOriginNormalized = Vector3.Normalize(toSuctionOrigin);
                        force = _suctionForceDistanceCurve.Evaluate(distanceLerp);
                        shakeforce = _shakeRangeCurve.Evaluate(distanceLerp);
                        directionFraction = Vector3.Dot(toSuctionOriginNormalized, vacConsumer.mouthTransform.forward);
                        // A hard field-of-view gate: full force at or above the threshold, none below.
                        closenessToRange = directionFraction >= _suctionForceMaxFieldOfRange ? 1f : 0f;
                        force *= closenessToRange;
                        forceWaver = Mathf.PerlinNoise(Time.time * 2, 0);
                        finalForce = force * forceWaver * _maxSuctionForce * blowForce;
                        edible.rb.AddForce(toSuctionOriginNormalized * finalForce);
                        // The angular speed cap is lifted so the large random shake spin is not
                        // clamped.
                        edible.rb.maxAngularVelocity = float.MaxValue;
                        edible.rb.angularVelocity = UnityEngine.Random.onUnitSphere * shakeforce * 12;
                        edible.rb.velocity = Vector3.Lerp(edible.rb.velocity, toSuctionOriginNormalized * finalForce, velocityLerp);
                    }

                }
            }
        }
    }

    void VacuumParticles()
    {
        // This only picks intake or outflow particles from the sign of blowForce.
        if (blowForce < 0)
        {
            if (!particleIn.isPlaying)
                particleIn.Play();
        }
        else
            particleIn.Stop();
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

            // The threshold is a cosine, so acos gives the cone half-angle, e.g. 0.5 gives 60
            // degrees.
            float thetaDeg = Mathf.Acos(_suctionForceMaxFieldOfRange) * Mathf.Rad2Deg;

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
