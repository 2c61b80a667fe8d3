/*
 * Counts barbell lifts from the object's vertical movement. Each rise or fall of at least 1.3
 * units, measured from the lowest or highest point reached, adds half a lift. Update does the
 * tracking every frame. NewLiftThisFrame compares the count against the value saved at the start
 * of that Update, and IsNotBeingLifted reports when no half-lift has happened for over one second.
 * SetLiftBehaviour chooses which turning points produce effects.
 */
using UnityEngine;

public class HernandezBarbellController : ObjectBase
{
    [SerializeField]
    private AudioClip liftSoundUp;
    [SerializeField]
    private AudioClip liftSoundDown;

    private const float minBarbellStrokeDistance = 1.3f;
    private const float barbellInactiveTime = 1.0f;

    public float numLifts { get; private set; }

    private GvrAudioSource mAudioSource;
    private ParticleSystem mParticleSystem;

    private float upstrokeComparisonY = 0f;
    private float downstrokeComparisonY = 0f;
    private bool liftingUp = true;
    private float timeSinceLastStrokeChange = 0f;

    private float oldNumLifts = 0f;

    private bool useTopStrokeParticle = false;
    private bool useBotStrokeParticle = false;
    private bool useStrokeSound = false;

    public void SetLiftBehaviour(bool topParticle, bool bottomParticle, bool strokeSound)
    {
        useTopStrokeParticle = topParticle;
        useBotStrokeParticle = bottomParticle;
        useStrokeSound = strokeSound;
    }

    protected override void Start()
    {
        base.Start();

        mAudioSource = GetComponent<GvrAudioSource>();
        mParticleSystem = GetComponentInChildren<ParticleSystem>();
    }

    public bool NewLiftThisFrame()
    {
        // True from the Update in which a whole number is crossed until the next Update, which
        // takes oldNumLifts at its start.
        return Mathf.Floor(numLifts) > Mathf.Floor(oldNumLifts);
    }

    public void ResetBarbellData()
    {
        upstrokeComparisonY = 0;
        downstrokeComparisonY = 0;
        timeSinceLastStrokeChange = 0f;
        liftingUp = true;
        // oldNumLifts is left as it is. After a reset from 3 to 0, Floor(0) is not greater than
        // Floor(3), so no false new lift is reported.
        numLifts = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // Saved before any change this frame so that NewLiftThisFrame can see a crossing made in
        // this Update.
        oldNumLifts = numLifts;
        timeSinceLastStrokeChange += Time.deltaTime;

        // Running extremes. The low mark starts at 0 after a reset, so an object sitting at y 0.5
        // keeps it at 0 and first registers a half-lift once it reaches 1.3.
        downstrokeComparisonY = Mathf.Max(downstrokeComparisonY, transform.position.y);
        upstrokeComparisonY = Mathf.Min(upstrokeComparisonY, transform.position.y);

        //if up
        if (liftingUp)
        {
            //and has crossed y - STROKE WIDTH, lifting dowm
            if (transform.position.y >= upstrokeComparisonY + minBarbellStrokeDistance)
            {
                // At the top, the high mark restarts at the current height so the next fall is
                // measured from the new peak.
                liftingUp = false;

                // Two half-strokes make one whole lift, which is why numLifts is a float.
                numLifts += 0.5f;
                timeSinceLastStrokeChange = 0f;

                //Cache currnet y
                downstrokeComparisonY = transform.position.y;

                if (useTopStrokeParticle)
                {
                    fireLiftEffect(true);
                }
            }
        }
        else
        {
            //and has crossed y - STROKE WIDTH, lifting up
            if (transform.position.y <= downstrokeComparisonY - minBarbellStrokeDistance)
            {
                // At the bottom, after falling 1.3 below the highest point since the top, the low
                // mark restarts here for the next rise.
                liftingUp = true;

                numLifts += 0.5f;
                timeSinceLastStrokeChange = 0f;

                //Cache currnet y
                upstrokeComparisonY = transform.position.y;

                if (useBotStrokeParticle)
                {
                    fireLiftEffect(false);
                }
            }
        }
    }

    private void fireLiftEffect(bool up)
    {
        if (useStrokeSound)
        {
            mAudioSource.PlayOneShot(up ? liftSoundUp : liftSoundDown);
        }

        // Ten particles are emitted whether or not sound is on. Because this only runs when a
        // particle flag is set, useStrokeSound alone plays nothing.
        mParticleSystem.Emit(10);
    }

    public bool IsNotBeingLifted()
    {
        // Returns false straight after ResetBarbellData, since that clears the timer, and turns
        // true once more than one second passes without a half-stroke.
        return timeSinceLastStrokeChange > barbellInactiveTime;
    }
}
