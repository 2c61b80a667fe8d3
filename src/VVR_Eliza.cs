/*
 * Runs a scripted companion sequence as one long coroutine that steps through ElizaStates in
 * order, while Update handles per-frame hovering, blinking, shell spinning, grab-glitch pitch and
 * music volume. The coroutine first boots the character briefly when the player reaches the
 * center, then polls the fill level of five areas; each area that passes its threshold is filled
 * in, switches the scene area and plays a dialogue beat. Once the sunset area and three counted
 * areas are done, it runs a monologue, walks the character to a sunset target, waits for a
 * trigger, runs shell-listening sections driven by public callbacks, plays a final shell and an
 * ending monologue, saves completion and takes off headsets. Fields such as onTime, offTime,
 * basePosition, riseStartPosition and the glitch flags link the coroutine to the helper methods.
 * Each elizaRise or elizaFall loop must be preceded by elizaOn or elizaOff, because those calls
 * reset the timers and capture the start positions.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Setup and the start of the coroutine both come from the OnFirstTimeSceneActivated override.
/// Awake only registers the static instance, so any other object calling into this class before
/// activation sees uncached components.
/// </summary>
public class VVR_Eliza : SceneBehaviorManager
{
    /// <summary>
    /// Current stage of the sequence. SetUpSceneObjects always resets it to ElizaOff, and the
    /// coroutine then advances it one stage at a time. elizaHover, elizaRise, elizaFall, elizaOn
    /// and elizaOff read it to decide whether to move the positioner in world or local space.
    /// </summary>
    [SerializeField]
    ElizaStates elizaState;
    /// <summary>
    /// Stages in the order the coroutine visits them. The group ElizaOn, ElizaLookAtSun,
    /// ElizaShellSection, ElizaEnding and PostAdmin is tested together in several helpers; those
    /// stages use world-space positions. The earlier stages, ElizaWalkToSun aside, use the
    /// positioner's local space.
    /// </summary>
    public enum ElizaStates
    {
        ElizaOff,
        ElizaBootingUp,
        ElizaOn,
        ElizaWalkToSun,
        ElizaLookAtSun,
        ElizaShellSection,
        ElizaEnding,
        PostAdmin,
    };
    public ElizaStates currentElizaState { get { return elizaState; } }

    /// <summary>
    /// Holds every tuned value the sequence reads: dialogue clips, eye timings, turn on and off
    /// durations, fill thresholds, pitch curves and rates. Setup reads it immediately, so it must
    /// be assigned before the scene activates.
    /// </summary>
    public ElizaSequenceScriptableObject tweakables;

    /// <summary>
    /// Set in Awake. A second VVR_Eliza throws there instead of replacing the first one.
    /// </summary>
    public static VVR_Eliza instance;

    //-----------------------FILL-INS-FOR-ENVIRONMENTS----------------------- 

    [Header("Fill-Ins for Environments")]

    public VVRConsumable[] itemsToFillSunset;
    /// <summary>
    /// Each area has three linked fields: the consumables whose fill is measured, a consumer that
    /// receives them when the area is filled in, and the stage position the teleport target moves
    /// to. The consumers start inactive and are switched on only for the length of the matching
    /// FillIn call.
    /// </summary>
    public VVRConsumer sunsetVacuum;
    public Transform sunsetStagePosition;

    public VVRConsumable[] itemsToFillSpace;
    public VVRConsumer spaceVacuum;
    public Transform spaceStagePosition;

    public VVRConsumable[] itemsToFillCanyon;
    public VVRConsumer canyonVacuum;
    public Transform canyonStagePosition;

    public VVRConsumable[] itemsToFillCave;
    public VVRConsumer caveVacuum;
    public Transform caveStagePosition;

    public VVRConsumable[] itemsToFillVolcano;
    public VVRConsumer volcanoVacuum;
    public Transform volcanoStagePosition;

    /// <summary>
    /// World position of the teleport target, captured during setup. When a fall ends while
    /// environment changes are allowed, elizaFall moves the target back here.
    /// </summary>
    Vector3 elizaStageCenterPosition;

    //-----------------------MAIN-ELIZA-REFERENCES----------------------- 

    [Header("Eliza References")]

    public GameObject eliza;
    /// <summary>
    /// Disabled for the walk to the sun target and enabled again once the walk is done.
    /// </summary>
    public Collider[] elizaColliders;
    public GameObject elizaTeleportTarget;
    /// <summary>
    /// Anchor body that rise, fall and hover move. When the code places the eliza object directly,
    /// it puts it at this body's position plus jointDifferencePosition. Setup turns off collision
    /// detection on this body for the whole scene.
    /// </summary>
    public Rigidbody elizaPositioner;
    /// <summary>
    /// True only from the end of a rise loop until the next elizaOff or elizaOffImmediate. Update
    /// uses it to choose between hover, blink and shell spin on one side and grab-glitch pitch
    /// handling on the other.
    /// </summary>
    bool _elizaIsOn;
    public bool elizaIsOn { get { return _elizaIsOn; } }
    public ElizaEyeStates elizaEyes;
    public ElizaMouth elizaMouth;
    public Transform elizaSunSetTarget;

    public AudioLoop backgroundAdvertisement;

    public AudioLoop windLoop;
    public AudioLoop rumbleLoop;

    public AudioEvent success;
    public AudioEvent errorAudioEvent;
    public AudioEvent onAudioEvent;
    public AudioEvent offAudioEvent;

    public AudioEvent teleportAudioEvent;

    /// <summary>
    /// Shown one after another in the shell section. shellsArePlaying scans all of them every frame
    /// while the coroutine waits.
    /// </summary>
    public SeaShell[] seaShells;
    public GvrAudioSource finalSeaShell;
    /// <summary>
    /// Found among the final shell's children during setup, inactive ones included. It stays
    /// disabled until the final shell starts playing.
    /// </summary>
    Animator finalSeaShellAnimator;
    /// <summary>
    /// Swapped in at the final shell animator's pose once the final audio ends, so the visible
    /// shell keeps the pose the animation left it in.
    /// </summary>
    public GameObject fakeFinalSeaShell;
    public Transform shellHolder;
    bool rotateShells;
    /// <summary>
    /// Euler degrees per second that ShellsFloat applies to shellHolder. The default turns it 10
    /// degrees per second about Y, so a full turn takes 36 seconds.
    /// </summary>
    public Vector3 shellRotateRate = new Vector3(0, 10, 0);
    /// <summary>
    /// Gate set from outside through SetAllowElizaToContinue. The shell section waits while it is
    /// false, and that wait is also when a skip to the next monologue beat can be armed.
    /// </summary>
    bool allowElizaToContinue = true;


    //-----------------------ENVIRONMENT-COMPLETE-REFERENCES----------------------- 

    [Header("Environment Complete References")]

    public GameObject elizaRideBalloon;
    public Animator[] elizaCanyonBalloons;
    public Animator[] canyonBigBalloonIdleAnim;
    public Animator sunsetFlower;
    public Animator caveFlashlight;
    public Animator volcanoUmbrella;

    public AudioEvent volcanoBoom;

    public GameObject[] volcanoMoveLetters;
    public Transform[] volcanoMoveTargets;
    /// <summary>
    /// Both start-pose arrays are overwritten during setup with each letter's pose in the scene, so
    /// Inspector values are replaced. The setup loop uses this array's length as its count, so
    /// volcanoMoveLetters, volcanoMoveTargets and volcanoLetterStartEuler must be at least that
    /// long.
    /// </summary>
    public Vector3[] volcanoLetterStartPositions;
    public Vector3[] volcanoLetterStartEuler;
    public Transform volcanoLava;
    /// <summary>
    /// volcanoResetTime accumulates in ResetVesuvius and is clamped at vesuviusLetterTime. Nothing
    /// sets it back to zero, so the letter and lava animation runs once per scene. volcanoT is its
    /// eased fraction.
    /// </summary>
    float volcanoT;
    float volcanoResetTime;

    public GameObject mermanLetters;
    public Transform mermanLetterTarget;
    /// <summary>
    /// Captured during setup and read by ResetMerman, which eases the merman letters to their
    /// target over tweakables.vesuviusLetterTime, the same duration the volcano letters use.
    /// </summary>
    Vector3 mermanLetterStartPosition;
    Vector3 mermanLetterStartEuler;
    float mermanT;
    float mermanResetTime;

    /// <summary>
    /// Switched on together when the cave area is filled in.
    /// </summary>
    public GameObject[] caveFires;
    public GameObject caveColliders;
    public ParticleSystem eruptionShockwave;
    public FireFlicker[] eruptionLightFlicker;

    /// <summary>
    /// Raised either when endingTrigger reports the player in range or by StartSunsetMonologue. The
    /// ElizaLookAtSun stage waits for it.
    /// </summary>
    bool startSunsetSequence;

    /// <summary>
    /// Running count of shells heard, increased by AddShellListened and zeroed only in setup.
    /// Because it is not reset between shell sections, numShellsToAdvanceMonologue holds running
    /// totals. For example, with [1, 3, 5] the player hears one shell in section one, two more in
    /// section two and two more in section three.
    /// </summary>
    int shellsListenedTo;
    /// <summary>
    /// Set by PlayShellResponse when a response interrupts Eliza; while it is set, further
    /// responses are ignored. The coroutine clears it after each monologue clip and on every frame
    /// of the shell wait loops, so at most one response can start between clears.
    /// </summary>
    bool shellResponseQueued;

    //Timing
    float paddingTimer;
    /// <summary>
    /// Walk-to-sun timing. moveLerp is the number of seconds since the walk began, rotateTime is
    /// the part of the walk spent turning, and rotateT and moveT are the eased fractions computed
    /// in moveToSun.
    /// </summary>
    float moveLerp, rotateTime, rotateT, moveT;
    /// <summary>
    /// onTime and offTime count seconds since the last elizaOn and elizaOff. The coroutine loops on
    /// them against turnOnTime and turnOffTime. onT is the eased fraction, shared by rise and fall.
    /// </summary>
    float onTime, offTime, onT;
    /// <summary>
    /// Length in seconds of each timed phase of the grab glitch in handleGrabPitch: the pitch ramp
    /// up, the hold while talking and the ramp down.
    /// </summary>
    float glitchTime = 1f;
    /// <summary>
    /// Seconds until the next blink. It is drawn uniformly between blinkTriggerTimeMin and
    /// blinkTriggerTimeMax, 1.2 and 4 seconds, after each blink and at every elizaOn.
    /// </summary>
    float blinkCountdown;
    float blinkTriggerTimeMin = 1.2f;
    float blinkTriggerTimeMax = 4f;

    /// <summary>
    /// Low point of a rise and end point of a fall. elizaOff sets it 0.5 units below where the
    /// positioner was at that moment.
    /// </summary>
    Vector3 riseStartPosition;
    /// <summary>
    /// Resting anchor for hover and the target of a rise. It is kept in the positioner's local
    /// space in early stages and in world space in the late ones, which matches how elizaHover and
    /// elizaRise use it.
    /// </summary>
    Vector3 basePosition;

    /// <summary>
    /// Start of a fall, and separately the start of the walk to the sun target.
    /// </summary>
    Vector3 startPosition;
    /// <summary>
    /// Offset from the positioner to the eliza object. It is taken at setup and again before the
    /// monologue's second boot; adding it to the positioner's position places the eliza object
    /// whenever the code moves both together.
    /// </summary>
    Vector3 jointDifferencePosition;
    Quaternion startRotation;

    //Eliza references
    ElizaRotationFollow elizaFollow;
    ElizaEnvironments dynamicEnvironmentManager;
    public ElizaEnvironmentTrigger endingTrigger;
    ElizaMusicHandler _musicHandler;
    public ElizaMusicHandler musicHandler { get { return _musicHandler; } }
    /// <summary>
    /// Armed while the shell section waits on allowElizaToContinue at or past a section's
    /// allowSkipAtClip. After the wait, it pushes the clip index past the end so the rest of that
    /// section's clips are dropped.
    /// </summary>
    bool skipToNextMonologueBeat;

    [SerializeField]
    VVRDialogueSource elizaDialogueSource;

    [SerializeField]
    public VVRDialogueSource saturnDialogueSource;

    [SerializeField]
    public VVRDialogueSource vesuviusDialogueSource;

    [SerializeField]
    public VVRDialogueSource mermanDialogueSource;

    [SerializeField]
    public VVRDialogueSource canyonDialogueSource;


    bool playingGrabResponse;
    /// <summary>
    /// Grab glitch state. glitching covers the whole reaction, glitchingIn and glitchingOut mark
    /// the two pitch ramps, and glitchCount holds the seconds spent in the current phase.
    /// </summary>
    bool glitchingIn;
    bool glitchingOut;
    bool glitching;
    float glitchCount;

    [HideInInspector]
    public bool elizaUnlocked;

    [HideInInspector]
    public bool allowEnvironmentChange = true;

    ElizaTeleportEffect elizaTeleport;

    /// <summary>
    /// Fade state for HandleBGMVolume. FadeInMusic and FadeOutMusic each clear the other flag. The
    /// volume stays between 0 and bgmMaxVolume, and setup starts both values at 1.
    /// </summary>
    bool bgmFadingIn;
    bool bgmFadingOut;
    float bgmCurrentVolume;
    float bgmMaxVolume;
    /// <summary>
    /// When set, Update calls PitchBGM, which clears it again.
    /// </summary>
    bool bgmPitchingUp;
    GvrAudioSource elizaGVR;

    /// <summary>
    /// Picks the greeting beat and, together with sunsetFilled, decides whether Eliza stays on
    /// after a beat and when the boot stage ends.
    /// </summary>
    int environmentsFilled;
    /// <summary>
    /// Each area uses three fields. Filled latches once its fill crosses the boot threshold, so the
    /// area triggers only once. FillMax is the total from setFillChecks. The queue flag marks a
    /// beat waiting to run in the current pass of the boot loop.
    /// </summary>
    bool sunsetFilled;
    float sunsetFillMax;
    bool queueSunset;
    bool canyonFilled;
    float canyonFillMax;
    bool queueCanyon;
    bool volcanoFilled;
    float volcanoFillMax;
    bool queueVolcano;
    bool caveFilled;
    float caveFillMax;
    bool queueCave;
    bool spaceFilled;
    float spaceFillMax;
    bool queueSpace;

    /// <summary>
    /// Set once sunset and at least three counted areas are done; it ends the boot loop.
    /// </summary>
    bool canAdvanceToEnd;

    /// <summary>
    /// Sample position handed to shell playback through SetShellAudioSamples and
    /// GetShellDialoguePosition. AddShellListened resets it to 0.
    /// </summary>
    int currentShellSample;

    /// <summary>
    /// Registers the singleton. Throwing on a second instance leaves the first one as the object
    /// other code reaches through instance.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            throw new UnityException("Only one instance of VVR_Eliza in a scene is allowed.");
        }

        instance = this;
    }

    /// <summary>
    /// Runs setup and starts the sequence. The black hole's current vacuum fill is written to
    /// persistent data first. The coroutine is then handed to GlobalCoroutineContainer with this
    /// object as owner.
    /// </summary>
    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();

        PersistentDataManager.OverwriteVacuumValue(Manipulator.instance.blackHole.vacConsumer.fill);

        SetUpSceneObjects();

        // Starts only after SetUpSceneObjects, because the coroutine's first frame already uses
        // the cached components and the fill totals.
        GlobalCoroutineContainer.AddThread(ElizaCoroutine(), this);
    }

    /// <summary>
    /// Caches components, puts the scene into its pre-boot look and records the start poses that
    /// later animations lerp from. The order matters: the dialogue source is fetched before its
    /// GvrAudioSource, and elizaFollow before SetFollowReference and elizaOffImmediate use it.
    /// elizaState is ElizaOff before elizaOffImmediate runs, so the later rise and fall calls work
    /// in local space, as that call does.
    /// </summary>
    void SetUpSceneObjects()
    {
        elizaDialogueSource = eliza.GetComponent<VVRDialogueSource>();
        elizaGVR = elizaDialogueSource.GetComponent<GvrAudioSource>();
        elizaFollow = eliza.GetComponentInChildren<ElizaRotationFollow>();
        elizaTeleport = eliza.GetComponent<ElizaTeleportEffect>();
        _musicHandler = GetComponent<ElizaMusicHandler>();
        elizaStageCenterPosition = elizaTeleportTarget.transform.position;

        elizaEyes.SetFollowReference(elizaFollow);
        elizaEyes.TurnEyesOffInstant();
        // Local position of the positioner; the early-stage hover and rise use it as the resting
        // anchor.
        basePosition = elizaPositioner.transform.localPosition;
        // The positioner body stays out of collisions for the whole scene; only elizaColliders are
        // toggled later.
        elizaPositioner.detectCollisions = false;

        // All shells start hidden, and the heard count starts from zero. The shell section turns
        // the shells on one by one.
        shellsListenedTo = 0;
        for(int i = 0; i < seaShells.Length; ++i)
        {
            seaShells[i].gameObject.SetActive(false);
        }
        finalSeaShell.gameObject.SetActive(false);
        // The true argument lets the lookup find the animator even while the final shell is
        // inactive, which it is from the line above.
        finalSeaShellAnimator = finalSeaShell.GetComponentInChildren<Animator>(true);
        finalSeaShellAnimator.enabled = false;
        // Both values are taken while the positioner is still at its authored pose, before
        // elizaOffImmediate lowers it by 0.5.
        startPosition = elizaPositioner.transform.localPosition;
        jointDifferencePosition = eliza.transform.position - elizaPositioner.transform.position;
        // Both start at full volume, so the first FadeInMusic has nothing to raise until a fade
        // out has run.
        bgmCurrentVolume = bgmMaxVolume = 1;

        // The flat source, when present, and the spatial source through SetSourcePitch both start
        // at the broken pitch. Later, rise and fall copy Eliza's own pitch onto this source.
        if (backgroundAdvertisement.flatSource)
        {
            backgroundAdvertisement.flatSource.pitch = tweakables.brokenMusicPitch;
        }
        backgroundAdvertisement.SetSourcePitch(tweakables.brokenMusicPitch);

        // The state is forced to ElizaOff whatever was serialized, so the coroutine always starts
        // from the first stage.
        elizaState = ElizaStates.ElizaOff;
        elizaOffImmediate();

        // Starts in the PreEliza area with the camera use off; elizaOff turns camera use back on.
        dynamicEnvironmentManager = GetComponent<ElizaEnvironments>();
        dynamicEnvironmentManager.SetNewArea((int)ElizaEnvironments.EnvironmentIndices.PreEliza, false);
        dynamicEnvironmentManager.SetUseCamera(false);

        allowEnvironmentChange = false;

        windLoop.Play();
        rumbleLoop.Play();

        // Big balloon animators are frozen and small balloons hidden until the canyon beat turns
        // them on one at a time.
        for (int i = 0; i < canyonBigBalloonIdleAnim.Length; ++i)
        {
            canyonBigBalloonIdleAnim[i].enabled = false;
        }
        for (int i = 0; i < elizaCanyonBalloons.Length; ++i)
        {
            elizaCanyonBalloons[i].gameObject.SetActive(false);
        }

        // Stores each letter's pose so ResetVesuvius can ease it from here toward its target. The
        // targets are hidden, but their transforms are still read.
        for (int i = 0; i < volcanoLetterStartPositions.Length; ++i)
        {
            volcanoLetterStartPositions[i] = volcanoMoveLetters[i].transform.position;
            volcanoLetterStartEuler[i] = volcanoMoveLetters[i].transform.rotation.eulerAngles;
            volcanoMoveTargets[i].gameObject.SetActive(false);
        }

        mermanLetterStartPosition = mermanLetters.transform.position;
        mermanLetterStartEuler = mermanLetters.transform.rotation.eulerAngles;

        // Reward props and area consumers start hidden; each one appears only during its area's
        // beat or FillIn call.
        volcanoUmbrella.gameObject.SetActive(false);
        sunsetFlower.gameObject.SetActive(false);
        caveFlashlight.gameObject.SetActive(false);

        sunsetVacuum.gameObject.SetActive(false);
        spaceVacuum.gameObject.SetActive(false);
        volcanoVacuum.gameObject.SetActive(false);
        canyonVacuum.gameObject.SetActive(false);
        caveVacuum.gameObject.SetActive(false);

        // Totals are summed once, here. The percentFilled methods divide by them, so consumables
        // whose totalVacuumValue changes later are measured against this snapshot.
        setFillChecks();
    }

    /// <summary>
    /// Per-frame work is split by whether Eliza is on. Hover, blink and shell spin run only while
    /// she is on, and grab-glitch pitch only while she is off. Music pitch and volume are handled
    /// every frame either way.
    /// </summary>
    private void Update()
    {
        if (_elizaIsOn)
        {
            elizaHover();
            elizaBlink();
            if (rotateShells)
            {
                ShellsFloat();
            }
        }
        else
        {
            handleGrabPitch();
        }

        if (bgmPitchingUp)
        {
            PitchBGM();
        }

        HandleBGMVolume();
    }

    /// <summary>
    /// Runs the whole sequence. Each stage's block ends by setting the next state, and the blocks
    /// are plain ifs in order, so one run falls through every stage from ElizaOff to PostAdmin.
    /// Starting at a later state would skip the earlier blocks. Every rise or fall inside is an
    /// elizaOn or elizaOff call followed by a per-frame loop on onTime or offTime.
    /// </summary>
    IEnumerator ElizaCoroutine()
    {
        elizaUnlocked = true;

        // First short boot: wait for the player at the center, boot Eliza under the first greeting
        // clip, then shut her down and return to the PreEliza area.
        if (elizaState == ElizaStates.ElizaOff)
        {
            elizaRideBalloon.gameObject.SetActive(false);

            // Polls the center trigger once per frame until the player is inside.
            while (!GetComponent<ElizaEnvironments>().centerTrigger.playerInRange)
            {
                yield return null;
            }
            // The flag is raised only for this area switch and lowered right after. When elizaFall
            // later finishes, it checks the flag, so the order here decides whether the teleport
            // target moves.
            allowEnvironmentChange = true;
            dynamicEnvironmentManager.SetNewArea((int)ElizaEnvironments.EnvironmentIndices.Center, false);
            FadeInMusic();
            allowEnvironmentChange = false;

            // The greeting clip is started first, and the boot rise then runs under the clip's
            // opening.
            elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection01[0]);

            elizaOn();
            // Each call adds a frame's deltaTime to onTime, so the loop lasts about turnOnTime
            // seconds.
            while (onTime < tweakables.turnOnTime)//eliza booted up
            {
                elizaRise();
                yield return null;
            }
            // Eliza counts as on only once the rise is complete, which is when Update starts hover
            // and blink. ReevaluateTarget(false) then lets the follow component pick its look
            // target again.
            _elizaIsOn = true;
            elizaFollow.elizaObjReference.ungrabbable = false;
            elizaFollow.ReevaluateTarget(false);

            // pitchDownTime returns the clip length minus turnOffTime minus half of turnOnTime.
            // For example, a 12 s clip with 2 s for both turn times gives a 9 s wait, counted from
            // the end of the rise.
            yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection01[0].clip));
            // A held Eliza is dropped before she shuts down; elizaOff then also marks her
            // ungrabbable.
            if (elizaFollow.elizaObjReference.isGrabbed)
            {
                Manipulator.instance.Drop();
            }
            // elizaOff(false) lowers allowEnvironmentChange, but the code just after raises it
            // again before the fall. On the fall's last frame, elizaFall therefore moves the
            // teleport target back to the stage center, and because the state is still ElizaOff,
            // no teleport effect plays.
            elizaOff(false);   //eliza shuts down


            allowEnvironmentChange = true;
            dynamicEnvironmentManager.SetNewArea((int)ElizaEnvironments.EnvironmentIndices.PreEliza, false);

            while (offTime < tweakables.turnOffTime)
            {
                elizaFall();
                yield return null;
            }

            // She becomes grabbable again once the fall is done, although she is off.
            elizaFollow.elizaObjReference.ungrabbable = false;

            FadeOutMusic();

            // Moving to ElizaBootingUp makes the next block run in this same coroutine pass.
            elizaState = ElizaStates.ElizaBootingUp;
        }

        // Main gameplay loop. Each frame it checks all five areas, then runs any queued beats in a
        // fixed order: sunset, cave, canyon, volcano, space. Several areas can queue in one pass,
        // and their beats then play back to back before the next check.
        if (elizaState == ElizaStates.ElizaBootingUp)
        {
            while (!canAdvanceToEnd)
            {
                // Each check latches: once an area's Filled flag is set, the area is never checked
                // again, so its beat runs once even if its fill later drops. For example, with
                // bootSunsetPercentage 0.8 and the items measuring 0.82, sunset queues on this
                // frame.
                if (!sunsetFilled && percentFilledSunset() >= tweakables.bootSunsetPercentage)
                {
                    queueSunset = true;
                    sunsetFilled = true;
                }

                if (!caveFilled && percentFilledCave() >= tweakables.bootCavePercentage)
                {
                    queueCave = true;
                    caveFilled = true;
                }

                if (!canyonFilled && percentFilledCanyon() >= tweakables.bootCanyonPercentage)
                {
                    queueCanyon = true;
                    canyonFilled = true;
                }

                if (!spaceFilled && percentFilledSpace() >= tweakables.bootSpacePercentage)
                {
                    queueSpace = true;
                    spaceFilled = true;
                }

                if (!volcanoFilled && percentFilledVolcano() >= tweakables.bootVolcanoPercentage)
                {
                    queueVolcano = true;
                    volcanoFilled = true;
                }

                // Eliza is deactivated while the area switches, then reactivated and teleported in
                // at the sunset stage position.
                if (queueSunset)
                {
                    success.Play();
                    FillInSunset();
                    eliza.SetActive(false);
                    elizaTeleportTarget.transform.position = sunsetStagePosition.position;

                    dynamicEnvironmentManager.SetNewArea((int)ElizaEnvironments.EnvironmentIndices.Beach, false);
                    allowEnvironmentChange = false;

                    // The beach is marked complete and the music faded in before the teleport
                    // effect starts.
                    dynamicEnvironmentManager.CompleteBeach();
                    FadeInMusic();
                    eliza.SetActive(true);
                    teleportAudioEvent.Play();
                    elizaTeleport.TeleportIn();

                    sunsetFlower.gameObject.SetActive(true);

                    // The first clip boots Eliza with excited eyes, and later clips only rest the
                    // eyes. Each clip is waited out before the next one plays.
                    for(int i = 0; i < tweakables.dialogue.aSunsetDialogue.Length; ++i)
                    {
                        elizaDialogueSource.PlayClip(tweakables.dialogue.aSunsetDialogue[i]);
                        if(i == 0)
                        {
                            elizaEyes.SetEyesExcited();
                            elizaOn();
                            while (onTime < tweakables.turnOnTime)//eliza booted up
                            {
                                elizaRise();
                                yield return null;
                            }
                            _elizaIsOn = true;
                            elizaFollow.elizaObjReference.ungrabbable = false;
                        }
                        else
                        {
                            elizaEyes.SetEyesResting();
                        }
                        while(elizaDialogueSource.isPlaying)
                        {
                            yield return null;
                        }
                    }
                    elizaEyes.SetEyesResting();

                    // The flower animator is sent its Off trigger after the dialogue; the flower
                    // object is hidden only after the shutdown further down.
                    sunsetFlower.SetTrigger("Off");

                    // The greeting beat is chosen by how many areas were counted before this one,
                    // and the counter goes up only after the beat. The first counted area plays
                    // section 02, the second plays 03, and so on; the fourth plays 05. The cave is
                    // not counted, so at most four areas are counted and each one greets.
                    if(environmentsFilled < 4)
                    {
                        if (environmentsFilled == 0)
                        {
                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection02.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection02[i]);
                                if (i == 0)
                                {
                                    yield return new WaitForSeconds(tweakables.eyeTimings.cRelaxTimeStartTime);
                                    elizaEyes.SetEyesRelaxed();

                                    yield return new WaitForSeconds(tweakables.eyeTimings.cExcitementStartTime);
                                    elizaEyes.SetEyesExcited();

                                    // Over the three waits, the total from the clip's start is
                                    // pitchDownTime plus 2 seconds. For example, with a 12 s clip
                                    // and 2 s turn times, pitchDownTime is 9, so this beat ends
                                    // about 11 s after the clip starts.
                                    yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection02[i].clip) - tweakables.eyeTimings.cRelaxTimeStartTime - tweakables.eyeTimings.cExcitementStartTime + 2f);
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }

                        if (environmentsFilled == 1)
                        {
                            // The second greeting beat adds turnPadding before its clip starts.
                            yield return new WaitForSeconds(tweakables.turnPadding);

                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection03.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection03[i]);
                                if (i == 0)
                                {
                                    yield return new WaitForSeconds(tweakables.eyeTimings.dMishapLookStartTime);
                                    elizaEyes.SetEyesLookLeft();

                                    yield return new WaitForSeconds(tweakables.eyeTimings.dMishapLookEndTime);
                                    elizaEyes.SetEyesResting();

                                    // Here the three waits add up to exactly pitchDownTime from
                                    // the clip's start, with no extra 2 seconds.
                                    yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection03[i].clip) - tweakables.eyeTimings.dMishapLookStartTime - tweakables.eyeTimings.dMishapLookEndTime);
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }

                        if (environmentsFilled == 2)
                        {
                            // Unlike the other beats, every clip in section 04 waits
                            // hDollaStartTime and switches to money eyes, not only the first clip.
                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection04.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection04[i]);

                                yield return new WaitForSeconds(tweakables.eyeTimings.hDollaStartTime);
                                elizaEyes.SetEyesMoney();

                                // Before sunset is filled, the beat waits a computed time; once
                                // sunset is filled, it waits until the clip stops playing.
                                if (!sunsetFilled)
                                {
                                    yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection04[i].clip) - tweakables.eyeTimings.hDollaStartTime + 2f);
                                }
                                else
                                {
                                    while (elizaDialogueSource.isPlaying)
                                    {
                                        yield return null;
                                    }
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }

                        if (environmentsFilled == 3)
                        {
                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection05.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection05[i]);

                                if (i == 0)
                                {
                                    yield return new WaitForSeconds(tweakables.eyeTimings.eProcessingStartTime);
                                    elizaEyes.SetEyesProcessing();

                                    yield return new WaitForSeconds(tweakables.eyeTimings.eProcessingEndTime);
                                    elizaEyes.SetEyesResting();

                                    if (!sunsetFilled)
                                    {
                                        // The timed wait runs only for the first clip and only
                                        // before sunset is filled. Otherwise the loop below waits
                                        // until each clip ends.
                                        yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection05[i].clip) - tweakables.eyeTimings.eProcessingStartTime - tweakables.eyeTimings.eProcessingEndTime + 2f);
                                    }
                                }

                                if (sunsetFilled)
                                {
                                    while (elizaDialogueSource.isPlaying)
                                    {
                                        yield return null;
                                    }
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }
                    }

                    // Eliza stays on when sunset is filled and at least two areas were counted
                    // before this one. environmentsFilled is checked before this branch's own
                    // increment. For example, if sunset is the third counted area, the value is 2
                    // here, so she stays on; if sunset comes first, the value is 0 and she shuts
                    // down.
                    if(sunsetFilled && environmentsFilled >= 2)
                    {

                    }
                    else
                    {
                        // A held Eliza is dropped and made ungrabbable before the teleport-out
                        // starts.
                        if (elizaFollow.elizaObjReference.isGrabbed)
                        {
                            Manipulator.instance.Drop();
                            elizaFollow.elizaObjReference.ungrabbable = true;
                        }

                        // TeleportOut is given a time 0.1 s shorter than the fall. elizaOff(true)
                        // raises allowEnvironmentChange, so on the fall's last frame elizaFall
                        // plays TeleportIn and moves the target back to the stage center.
                        elizaTeleport.TeleportOut(tweakables.turnOffTime - 0.1f);

                        elizaOff(true);

                        while (offTime < tweakables.turnOffTime)//eliza shuts down
                        {
                            elizaFall();
                            yield return null;
                        }

                        elizaFollow.elizaObjReference.ungrabbable = false;
                    }
                    
                    // The flower stays visible through the shutdown and is hidden only once the
                    // fall is done.
                    sunsetFlower.gameObject.SetActive(false);

                    queueSunset = false;
                    environmentsFilled += 1;
                }
                

                // The cave beat teleports Eliza in before filling the area, lights every fire, and
                // narrows her eyes during its first clip. It has no greeting beat.
                if (queueCave)
                {
                    success.Play();
                    teleportAudioEvent.Play();
                    elizaTeleport.TeleportIn();

                    FillInCave();
                    elizaTeleportTarget.transform.position = caveStagePosition.position;

                    dynamicEnvironmentManager.SetNewArea((int)ElizaEnvironments.EnvironmentIndices.Cave, false);
                    allowEnvironmentChange = false;

                    dynamicEnvironmentManager.CompleteCave();
                    FadeInMusic();

                    for (int i = 0; i < caveFires.Length; ++i)
                    {
                        caveFires[i].SetActive(true);
                    }

                    for(int i = 0; i < tweakables.dialogue.aCaveDialogue.Length; ++i)
                    {
                        elizaDialogueSource.PlayClip(tweakables.dialogue.aCaveDialogue[i]);

                        if (i == 0)
                        {
                            elizaOn();
                            while (onTime < tweakables.turnOnTime)//eliza booted up
                            {
                                elizaRise();
                                yield return null;
                            }
                            _elizaIsOn = true;
                            elizaFollow.elizaObjReference.ungrabbable = false;
                            // The flashlight appears only after the boot rise finishes.
                            caveFlashlight.gameObject.SetActive(true);

                            yield return new WaitForSeconds(tweakables.eyeTimings.aEyesNarrowStartTime);
                            elizaEyes.SetEyesNarrow();

                            yield return new WaitForSeconds(tweakables.eyeTimings.aEyesNarrowEndTime);
                            elizaEyes.SetEyesResting();
                        }
                        while(elizaDialogueSource.isPlaying)
                        {
                            yield return null;
                        }
                    }

                    caveFlashlight.SetTrigger("Off");

                    // Same stay-on test as the other branches. Because this branch leaves
                    // environmentsFilled unchanged, Eliza can stay on here while the boot loop
                    // keeps running until another area finishes.
                    if (sunsetFilled && environmentsFilled >= 2)
                    {

                    }
                    else
                    {
                        if (elizaFollow.elizaObjReference.isGrabbed)
                        {
                            Manipulator.instance.Drop();
                            elizaFollow.elizaObjReference.ungrabbable = true;
                        }

                        elizaTeleport.TeleportOut(tweakables.turnOffTime - 0.1f);

                        elizaOff(true);

                        while (offTime < tweakables.turnOffTime)//eliza shuts down
                        {
                            elizaFall();
                            yield return null;
                        }

                        elizaFollow.elizaObjReference.ungrabbable = false;
                    }

                    queueCave = false;
                }
                // Canyon beat: fill the area, move the teleport target to the canyon stage, boot
                // Eliza, then bring in the balloons during the first two clips.
                if (queueCanyon)
                {
                    success.Play();
                    teleportAudioEvent.Play();
                    elizaTeleport.TeleportIn();

                    FillInCanyon();
                    elizaTeleportTarget.transform.position = canyonStagePosition.position;
                    // Parenting the teleport target to the canyon stage makes it move with the
                    // stage. It is parented back to this object at the end of the branch, and
                    // assigning parent this way keeps its world position.
                    elizaTeleportTarget.transform.parent = canyonStagePosition.transform;

                    dynamicEnvironmentManager.SetNewArea((int)ElizaEnvironments.EnvironmentIndices.Canyon, false);
                    allowEnvironmentChange = false;

                    dynamicEnvironmentManager.CompleteCanyon();
                    FadeInMusic();

                    for (int i = 0; i < tweakables.dialogue.aCanyonDialogue.Length; ++i)
                    {
                        elizaDialogueSource.PlayClip(tweakables.dialogue.aCanyonDialogue[i]);
                        if (i == 0)
                        {
                            elizaEyes.SetEyesHappy();
                            elizaOn();
                            while (onTime < tweakables.turnOnTime)//eliza booted up
                            {
                                elizaRise();
                                yield return null;
                            }
                            _elizaIsOn = true;
                            elizaFollow.elizaObjReference.ungrabbable = false;

                            // Big balloon animators start one at a time, canyonBigBalloonOnTime
                            // apart, while the first clip plays. The second clip reveals the small
                            // balloons the same way, canyonSmallBalloonOnTime apart.
                            for(int b = 0; b < canyonBigBalloonIdleAnim.Length; ++b)
                            {
                                canyonBigBalloonIdleAnim[b].enabled = true;

                                yield return new WaitForSeconds(tweakables.canyonBigBalloonOnTime);
                            }
                        }
                        if(i == 1)
                        {
                            for (int s = 0; s < elizaCanyonBalloons.Length; ++s)
                            {
                                elizaCanyonBalloons[s].gameObject.SetActive(true);

                                yield return new WaitForSeconds(tweakables.canyonSmallBalloonOnTime);
                            }
                        }

                        while (elizaDialogueSource.isPlaying)
                        {
                            yield return null;
                        }
                    }
                    
                    elizaEyes.SetEyesResting();

                    // Same greeting beats as in the sunset branch, chosen by environmentsFilled
                    // before this area's increment.
                    if (environmentsFilled < 4)
                    {
                        if (environmentsFilled == 0)
                        {
                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection02.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection02[i]);
                                if (i == 0)
                                {
                                    yield return new WaitForSeconds(tweakables.eyeTimings.cRelaxTimeStartTime);
                                    elizaEyes.SetEyesRelaxed();

                                    yield return new WaitForSeconds(tweakables.eyeTimings.cExcitementStartTime);
                                    elizaEyes.SetEyesExcited();

                                    yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection02[i].clip) - tweakables.eyeTimings.cRelaxTimeStartTime - tweakables.eyeTimings.cExcitementStartTime + 2f);
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }

                        if (environmentsFilled == 1)
                        {
                            yield return new WaitForSeconds(tweakables.turnPadding);

                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection03.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection03[i]);
                                if (i == 0)
                                {
                                    yield return new WaitForSeconds(tweakables.eyeTimings.dMishapLookStartTime);
                                    elizaEyes.SetEyesLookLeft();

                                    yield return new WaitForSeconds(tweakables.eyeTimings.dMishapLookEndTime);
                                    elizaEyes.SetEyesResting();

                                    yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection03[i].clip) - tweakables.eyeTimings.dMishapLookStartTime - tweakables.eyeTimings.dMishapLookEndTime);
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }

                        if (environmentsFilled == 2)
                        {
                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection04.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection04[i]);
                                
                                yield return new WaitForSeconds(tweakables.eyeTimings.hDollaStartTime);
                                elizaEyes.SetEyesMoney();

                                if (!sunsetFilled)
                                {
                                    yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection04[i].clip) - tweakables.eyeTimings.hDollaStartTime + 2f);
                                }
                                else
                                {
                                    while (elizaDialogueSource.isPlaying)
                                    {
                                        yield return null;
                                    }
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }

                        if (environmentsFilled == 3)
                        {
                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection05.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection05[i]);

                                if (i == 0)
                                {
                                    yield return new WaitForSeconds(tweakables.eyeTimings.eProcessingStartTime);
                                    elizaEyes.SetEyesProcessing();

                                    yield return new WaitForSeconds(tweakables.eyeTimings.eProcessingEndTime);
                                    elizaEyes.SetEyesResting();

                                    if (!sunsetFilled)
                                    {
                                        yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection05[i].clip) - tweakables.eyeTimings.eProcessingStartTime - tweakables.eyeTimings.eProcessingEndTime + 2f);
                                    }
                                }

                                if (sunsetFilled)
                                {
                                    while (elizaDialogueSource.isPlaying)
                                    {
                                        yield return null;
                                    }
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }
                    }

                    if (sunsetFilled && environmentsFilled >= 2)
                    {

                    }
                    else
                    {
                        if (elizaFollow.elizaObjReference.isGrabbed)
                        {
                            Manipulator.instance.Drop();
                            elizaFollow.elizaObjReference.ungrabbable = true;
                        }

                        elizaTeleport.TeleportOut(tweakables.turnOffTime - 0.1f);

                        elizaOff(true);

                        while (offTime < tweakables.turnOffTime)//eliza shuts down
                        {
                            elizaFall();
                            yield return null;
                        }

                        elizaFollow.elizaObjReference.ungrabbable = false;
                    }

                    queueCanyon = false;
                    environmentsFilled++;
                    // Restores the teleport target's parent after the canyon beat, so later beats
                    // set its position in world terms without the canyon stage moving it.
                    elizaTeleportTarget.transform.parent = this.transform;
                }
                // Volcano beat: fill the area, switch the scene, erupt, then teleport Eliza in.
                // The letters and lava are animated to their targets over vesuviusLetterTime
                // before any dialogue starts.
                if (queueVolcano)
                {
                    success.Play();
                    FillInVolcano();
                    eliza.SetActive(false);
                    elizaTeleportTarget.transform.position = volcanoStagePosition.position;

                    dynamicEnvironmentManager.SetNewArea((int)ElizaEnvironments.EnvironmentIndices.Volcano, false);
                    allowEnvironmentChange = false;

                    dynamicEnvironmentManager.CompleteVolcano();
                    FadeInMusic();

                    VolcanoErupt();

                    teleportAudioEvent.Play();
                    eliza.SetActive(true);
                    elizaTeleport.TeleportIn();

                    // ResetVesuvius clamps volcanoResetTime at vesuviusLetterTime, so the loop
                    // ends on the frame the animation reaches its targets.
                    while (volcanoResetTime < tweakables.vesuviusLetterTime)
                    {
                        ResetVesuvius();
                        yield return null;
                    }

                    for (int i = 0; i < tweakables.dialogue.aVolcanoDialogue.Length; ++i)
                    {
                        elizaDialogueSource.PlayClip(tweakables.dialogue.aVolcanoDialogue[i]);
                        if (i == 0)
                        {
                            elizaOn();
                            while (onTime < tweakables.turnOnTime)//eliza booted up
                            {
                                elizaRise();
                                yield return null;
                            }
                            _elizaIsOn = true;
                            elizaFollow.elizaObjReference.ungrabbable = false;

                            // A fixed one-second pause after the boot, then the rest of the first
                            // clip is waited out.
                            yield return new WaitForSeconds(1);
                        }
                        while (elizaDialogueSource.isPlaying)
                        {
                            yield return null;
                        }
                    }

                    volcanoUmbrella.SetTrigger("Off");

                    // Same greeting beats again, keyed on the count before this branch's
                    // increment.
                    if (environmentsFilled < 4)
                    {
                        if (environmentsFilled == 0)
                        {
                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection02.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection02[i]);
                                if (i == 0)
                                {
                                    yield return new WaitForSeconds(tweakables.eyeTimings.cRelaxTimeStartTime);
                                    elizaEyes.SetEyesRelaxed();

                                    yield return new WaitForSeconds(tweakables.eyeTimings.cExcitementStartTime);
                                    elizaEyes.SetEyesExcited();

                                    yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection02[i].clip) - tweakables.eyeTimings.cRelaxTimeStartTime - tweakables.eyeTimings.cExcitementStartTime + 2f);
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }

                        if (environmentsFilled == 1)
                        {
                            yield return new WaitForSeconds(tweakables.turnPadding);

                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection03.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection03[i]);
                                if (i == 0)
                                {
                                    yield return new WaitForSeconds(tweakables.eyeTimings.dMishapLookStartTime);
                                    elizaEyes.SetEyesLookLeft();

                                    yield return new WaitForSeconds(tweakables.eyeTimings.dMishapLookEndTime);
                                    elizaEyes.SetEyesResting();

                                    yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection03[i].clip) - tweakables.eyeTimings.dMishapLookStartTime - tweakables.eyeTimings.dMishapLookEndTime);
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }

                        if (environmentsFilled == 2)
                        {
                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection04.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection04[i]);

                                yield return new WaitForSeconds(tweakables.eyeTimings.hDollaStartTime);
                                elizaEyes.SetEyesMoney();

                                if (!sunsetFilled)
                                {
                                    yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection04[i].clip) - tweakables.eyeTimings.hDollaStartTime + 2f);
                                }
                                else
                                {
                                    while (elizaDialogueSource.isPlaying)
                                    {
                                        yield return null;
                                    }
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }

                        if (environmentsFilled == 3)
                        {
                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection05.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection05[i]);

                                if (i == 0)
                                {
                                    yield return new WaitForSeconds(tweakables.eyeTimings.eProcessingStartTime);
                                    elizaEyes.SetEyesProcessing();

                                    yield return new WaitForSeconds(tweakables.eyeTimings.eProcessingEndTime);
                                    elizaEyes.SetEyesResting();

                                    if (!sunsetFilled)
                                    {
                                        yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection05[i].clip) - tweakables.eyeTimings.eProcessingStartTime - tweakables.eyeTimings.eProcessingEndTime + 2f);
                                    }
                                }

                                if (sunsetFilled)
                                {
                                    while (elizaDialogueSource.isPlaying)
                                    {
                                        yield return null;
                                    }
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }
                    }

                    if (sunsetFilled && environmentsFilled >= 2)
                    {

                    }
                    else
                    {
                        if (elizaFollow.elizaObjReference.isGrabbed)
                        {
                            Manipulator.instance.Drop();
                            elizaFollow.elizaObjReference.ungrabbable = true;
                        }

                        elizaTeleport.TeleportOut(tweakables.turnOffTime - 0.1f);

                        elizaOff(true);

                        while (offTime < tweakables.turnOffTime)//eliza shuts down
                        {
                            elizaFall();
                            yield return null;
                        }

                        elizaFollow.elizaObjReference.ungrabbable = false;
                    }

                    // The umbrella is hidden only after any shutdown has finished.
                    volcanoUmbrella.gameObject.SetActive(false);

                    queueVolcano = false;
                    environmentsFilled += 1;
                }
                // Space beat: fill, switch the area, teleport Eliza in, boot her on the first clip
                // and wink bOutOfThisWorldWinkTime after the rise.
                if (queueSpace)
                {
                    success.Play();
                    FillInSpace();
                    eliza.SetActive(false);
                    elizaTeleportTarget.transform.position = spaceStagePosition.position;

                    dynamicEnvironmentManager.SetNewArea((int)ElizaEnvironments.EnvironmentIndices.Space, false);
                    allowEnvironmentChange = false;

                    dynamicEnvironmentManager.CompleteSpace();
                    FadeInMusic();

                    teleportAudioEvent.Play();
                    eliza.SetActive(true);
                    elizaTeleport.TeleportIn();

                    for (int i = 0; i < tweakables.dialogue.aSpaceDialogue.Length; ++i)
                    {
                        elizaDialogueSource.PlayClip(tweakables.dialogue.aSpaceDialogue[i]);
                        if (i == 0)
                        {
                            elizaOn();
                            while (onTime < tweakables.turnOnTime)//eliza booted up
                            {
                                elizaRise();
                                yield return null;
                            }
                            _elizaIsOn = true;
                            elizaFollow.elizaObjReference.ungrabbable = false;

                            yield return new WaitForSeconds(tweakables.eyeTimings.bOutOfThisWorldWinkTime);
                            elizaEyes.SetEyesWink();
                        }
                        while (elizaDialogueSource.isPlaying)
                        {
                            yield return null;
                        }
                    }

                    elizaEyes.SetEyesResting();

                    // Same greeting beats, keyed on the count before this branch's increment.
                    if (environmentsFilled < 4)
                    {
                        if (environmentsFilled == 0)
                        {
                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection02.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection02[i]);
                                if (i == 0)
                                {
                                    yield return new WaitForSeconds(tweakables.eyeTimings.cRelaxTimeStartTime);
                                    elizaEyes.SetEyesRelaxed();

                                    yield return new WaitForSeconds(tweakables.eyeTimings.cExcitementStartTime);
                                    elizaEyes.SetEyesExcited();

                                    yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection02[i].clip) - tweakables.eyeTimings.cRelaxTimeStartTime - tweakables.eyeTimings.cExcitementStartTime + 2f);
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }

                        if (environmentsFilled == 1)
                        {
                            yield return new WaitForSeconds(tweakables.turnPadding);

                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection03.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection03[i]);
                                if (i == 0)
                                {
                                    yield return new WaitForSeconds(tweakables.eyeTimings.dMishapLookStartTime);
                                    elizaEyes.SetEyesLookLeft();

                                    yield return new WaitForSeconds(tweakables.eyeTimings.dMishapLookEndTime);
                                    elizaEyes.SetEyesResting();

                                    yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection03[i].clip) - tweakables.eyeTimings.dMishapLookStartTime - tweakables.eyeTimings.dMishapLookEndTime);
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }

                        if (environmentsFilled == 2)
                        {
                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection04.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection04[i]);
                               
                                yield return new WaitForSeconds(tweakables.eyeTimings.hDollaStartTime);
                                elizaEyes.SetEyesMoney();

                                if (!sunsetFilled)
                                {
                                    yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection04[i].clip) - tweakables.eyeTimings.hDollaStartTime + 2f);
                                }
                                else
                                {
                                    while (elizaDialogueSource.isPlaying)
                                    {
                                        yield return null;
                                    }
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }

                        if (environmentsFilled == 3)
                        {
                            for (int i = 0; i < tweakables.dialogue.aElizaGreetingsSection05.Length; ++i)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGreetingsSection05[i]);

                                if (i == 0)
                                {
                                    yield return new WaitForSeconds(tweakables.eyeTimings.eProcessingStartTime);
                                    elizaEyes.SetEyesProcessing();

                                    yield return new WaitForSeconds(tweakables.eyeTimings.eProcessingEndTime);
                                    elizaEyes.SetEyesResting();

                                    if (!sunsetFilled)
                                    {
                                        yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.aElizaGreetingsSection05[i].clip) - tweakables.eyeTimings.eProcessingStartTime - tweakables.eyeTimings.eProcessingEndTime + 2f);
                                    }
                                }

                                if (sunsetFilled)
                                {
                                    while (elizaDialogueSource.isPlaying)
                                    {
                                        yield return null;
                                    }
                                }
                            }
                            elizaEyes.SetEyesResting();
                        }
                    }

                    if (sunsetFilled && environmentsFilled >= 2)
                    {

                    }
                    else
                    {
                        if (elizaFollow.elizaObjReference.isGrabbed)
                        {
                            Manipulator.instance.Drop();
                            elizaFollow.elizaObjReference.ungrabbable = true;
                        }

                        elizaTeleport.TeleportOut(tweakables.turnOffTime - 0.1f);

                        elizaOff(true);

                        while (offTime < tweakables.turnOffTime)//eliza shuts down
                        {
                            elizaFall();
                            yield return null;
                        }

                        elizaFollow.elizaObjReference.ungrabbable = false;
                    }

                    queueSpace = false;
                    environmentsFilled += 1;
                }


                // Checked after every pass, so the loop ends on the pass where the later of sunset
                // and the third counted area finishes. For example, with canyon, then volcano,
                // then sunset, environmentsFilled is 3 and sunsetFilled is true after the sunset
                // branch.
                if(environmentsFilled >= 3 && sunsetFilled)
                {
                    canAdvanceToEnd = true;
                }

                // One check per frame while no beat is queued.
                yield return null;
            }

            // From here Eliza cannot be grabbed and the area switches stay locked. She is marked
            // on so that hover and blink run through the monologue.
            elizaFollow.elizaObjReference.ungrabbable = true;
            allowEnvironmentChange = false;

            _elizaIsOn = true;
            elizaState = ElizaStates.ElizaOn;
        }

        // Monologue stage. Eliza is detached from physics and positioned directly, then plays
        // bOnMonologue. The third clip includes an error shutdown and a reboot.
        if (elizaState == ElizaStates.ElizaOn)
        {
            // The world-space hover anchor comes from where Eliza actually is. If she is held, it
            // is computed from the positioner plus the joint offset, because the drop happens on
            // the same frame.
            if(elizaFollow.elizaObjReference.isGrabbed)
            {
                Manipulator.instance.Drop();
                basePosition = elizaPositioner.position + jointDifferencePosition;
            }
            else
            {
                basePosition = eliza.transform.position;
            }

            // A breakForce of 0 lets the spring joint break under any force, and a kinematic body
            // ignores physics. From here on, elizaHover writes the eliza transform directly.
            eliza.GetComponent<SpringJoint>().breakForce = 0;
            eliza.GetComponent<Rigidbody>().isKinematic = true;
            elizaFollow.elizaObjReference.ungrabbable = true;

            for (int i = 0; i < tweakables.dialogue.bOnMonologue.Length; ++i)
            {
                elizaDialogueSource.PlayClip(tweakables.dialogue.bOnMonologue[i]);

                // First clip: happy eyes after fDrabOfficesTime. Second clip: resting eyes and
                // look away.
                if(i == 0)
                {
                    yield return new WaitForSeconds(tweakables.eyeTimings.fDrabOfficesTime);
                    elizaEyes.SetEyesHappy();
                }
                if(i == 1)
                {
                    elizaEyes.SetEyesResting();
                    elizaFollow.SetLookAway(true);
                }
                // Third clip: confused eyes at fThoughtfulStartTime, then the error sequence once
                // pitchDownTime has passed since the clip started.
                if(i == 2)
                {
                    yield return new WaitForSeconds(tweakables.eyeTimings.fThoughtfulStartTime);
                    elizaEyes.SetEyesConfused();
                    elizaFollow.SetLookAway(false);

                    yield return new WaitForSeconds(pitchDownTime(tweakables.dialogue.bOnMonologue[i].clip) - tweakables.eyeTimings.fThoughtfulStartTime);
                    elizaEyes.SetEyesResting();

                    backgroundAdvertisement.Stop();

                    dynamicEnvironmentManager.SetNewArea((int)ElizaEnvironments.EnvironmentIndices.Error, false);
                    errorAudioEvent.Play();
                    _musicHandler.StopAllAds();
                    // Called while the state is ElizaOn, so elizaOff records world positions, and
                    // the fall moves the eliza object along with the positioner. Passing false
                    // keeps the fall's last frame from moving the teleport target.
                    elizaOff(false);

                    while (offTime < tweakables.turnOffTime)//eliza shuts down
                    {
                        elizaFall();
                        yield return null;
                    }

                    yield return new WaitForSeconds(tweakables.turnPadding);

                    // The remaining dialogue audio is cut after the padding, before the reboot.
                    elizaGVR.Stop();

                    // The offset is measured again because the eliza object was moved directly
                    // before the fall; elizaRise uses it in ElizaOn.
                    jointDifferencePosition = eliza.transform.position - elizaPositioner.transform.position;

                    elizaOn();
                    while (onTime < tweakables.turnOnTime)//eliza booted up
                    {
                        elizaRise();
                        yield return null;
                    }
                    _elizaIsOn = true;
                    
                    // The reboot ends at the eliza object's position, which becomes the new hover
                    // anchor.
                    basePosition = eliza.transform.position;

                    yield return new WaitForSeconds(.5f);
                }

                while(elizaDialogueSource.isPlaying)
                {
                    yield return null;
                }


                // After the second clip, processing eyes show for fProcessingStartTime before the
                // third clip starts.
                if (i == 1)
                {
                    elizaEyes.SetEyesProcessing();
                    yield return new WaitForSeconds(tweakables.eyeTimings.fProcessingStartTime);
                }
            }
            elizaState = ElizaStates.ElizaWalkToSun;
        }

        // Walk stage. Collisions and looking are switched off, the final music starts, and Eliza
        // is moved to elizaSunSetTarget over walkToSunTime.
        if(elizaState == ElizaStates.ElizaWalkToSun)
        {
            elizaFollow.lookEnabled = false;

            turnOffElizaCollision();
            _musicHandler.StartPlayingFinal();

            // Turning takes the first 30 percent of the walk. For example, a 10 s walk turns over
            // its first 3 s.
            rotateTime = tweakables.walkToSunTime * 0.3f;
            moveLerp = 0;
            startPosition = elizaPositioner.transform.position;
            startRotation = eliza.transform.rotation;
            while(moveLerp < tweakables.walkToSunTime)
            {
                moveToSun();
                yield return null;
            }

            // Collisions come back after the walk. After a one-second pause, the hover anchor
            // becomes Eliza's current world position.
            turnOnElizaCollision();
            yield return new WaitForSeconds(1);
            basePosition = eliza.transform.position;

            elizaState = ElizaStates.ElizaLookAtSun;
        }

        // Waits until either the ending trigger sees the player or StartSunsetMonologue is called.
        if(elizaState == ElizaStates.ElizaLookAtSun)
        {
            while(!startSunsetSequence)
            {
                if (endingTrigger.playerInRange)
                {
                    startSunsetSequence = true;
                }

                yield return null;
            }

            elizaState = ElizaStates.ElizaShellSection;
        }

        // Shell stage. The shells appear, start spinning, and Eliza runs up to three monologue
        // sections, each ending when enough shells have been heard. The final shell follows.
        if(elizaState == ElizaStates.ElizaShellSection)
        {
            elizaDialogueSource.PlayClip(tweakables.dialogue.cPresentFirstShellLine);

            // Shells turn on timeBetweenShellsOn apart, with no wait after the last one.
            for(int i = 0; i < seaShells.Length; ++i)
            {
                seaShells[i].gameObject.SetActive(true);
                if(i < seaShells.Length - 1)
                {
                    yield return new WaitForSeconds(tweakables.timeBetweenShellsOn);
                }
            }
            // If the intro line is still playing, the spin starts 2 s into this loop; otherwise
            // the check below starts it at once.
            while (elizaDialogueSource.isPlaying)
            {
                if(!rotateShells)
                {
                    yield return new WaitForSeconds(2);
                    rotateShells = true;
                }
                yield return null;
            }
            if(!rotateShells)
            {
                rotateShells = true;
            }

            // Holds here while external code keeps allowElizaToContinue false.
            while(!allowElizaToContinue)
            {
                yield return null;
            }

            // Runs cShellSections rounds, but only indices 0, 1 and 2 have content. Each of those
            // rounds plays its section's monologue, then waits until the running shell total
            // reaches numShellsToAdvanceMonologue[i]. Every round ends once no shell is playing.
            for(int i = 0; i < tweakables.dialogue.cShellSections; ++i)
            {
                if(i == 0)
                {
                    for(int c = 0; c < tweakables.dialogue.cShellMonologueSection01.elizaMonologueClips.Length; ++c)
                    {
                        elizaDialogueSource.PlayClip(tweakables.dialogue.cShellMonologueSection01.elizaMonologueClips[c]);
                        while (elizaDialogueSource.isPlaying)
                        {
                            yield return null;
                        }
                        // A skip can be armed only while waiting here. allowSkipAtClip -1 disables
                        // it. For example, with allowSkipAtClip 1, a wait after clip 0 never arms
                        // a skip, but a wait after clip 1 or any later clip does.
                        while(!allowElizaToContinue)
                        {
                            if (tweakables.dialogue.cShellMonologueSection01.allowSkipAtClip > -1 && tweakables.dialogue.cShellMonologueSection01.allowSkipAtClip <= c)
                            {
                                skipToNextMonologueBeat = true;
                            }
                            yield return null;
                        }
                        // Setting c to the length makes the loop's increment end it, so the
                        // remaining clips of this section are dropped.
                        if(skipToNextMonologueBeat)
                        {
                            c = tweakables.dialogue.cShellMonologueSection01.elizaMonologueClips.Length;
                            skipToNextMonologueBeat = false;
                        }

                        if (shellResponseQueued)
                        {
                            shellResponseQueued = false;
                        }
                        // Every monologue clip restarts the encouragement countdown.
                        paddingTimer = tweakables.encourageShellTime;
                    }

                    // Waits for the running shell total. Clearing the response flag each frame
                    // lets a new shell response interrupt again.
                    while (shellsListenedTo < tweakables.numShellsToAdvanceMonologue[i])
                    {
                        if (shellResponseQueued)
                        {
                            shellResponseQueued = false;
                        }
                        // The countdown runs only while neither Eliza nor any shell is playing.
                        // For example, with encourageShellTime 8, Eliza speaks after 8 s of
                        // silence in total, not 8 s of wall time.
                        if (paddingTimer > 0)
                        {
                            if(!elizaDialogueSource.isPlaying && !shellsArePlaying())
                            {
                                paddingTimer -= Time.deltaTime;
                            }
                        }
                        else
                        {
                            // Before any shell has been heard, the first section uses the
                            // pre-shell encouragements.
                            if(shellsListenedTo > 0)
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.cShellEncouragements.FireFeedbackClip());
                            }
                            else
                            {
                                elizaDialogueSource.PlayClip(tweakables.dialogue.cPreShellEncouragements.FireFeedbackClip());
                            }
                                
                            paddingTimer = tweakables.encourageShellTime;
                        }
                        yield return null;
                    }
                }
                if (i == 1)
                {
                    for (int c = 0; c < tweakables.dialogue.cShellMonologueSection02.elizaMonologueClips.Length; ++c)
                    {
                        elizaDialogueSource.PlayClip(tweakables.dialogue.cShellMonologueSection02.elizaMonologueClips[c]);
                        while (elizaDialogueSource.isPlaying)
                        {
                            yield return null;
                        }
                        while (!allowElizaToContinue)
                        {
                            if (tweakables.dialogue.cShellMonologueSection02.allowSkipAtClip > -1 && tweakables.dialogue.cShellMonologueSection02.allowSkipAtClip <= c)
                            {
                                skipToNextMonologueBeat = true;
                            }
                            yield return null;
                        }
                        if (skipToNextMonologueBeat)
                        {
                            c = tweakables.dialogue.cShellMonologueSection02.elizaMonologueClips.Length;
                            skipToNextMonologueBeat = false;
                        }

                        if (shellResponseQueued)
                        {
                            shellResponseQueued = false;
                        }
                        paddingTimer = tweakables.encourageShellTime;
                    }
                    while (shellsListenedTo < tweakables.numShellsToAdvanceMonologue[i])
                    {
                        if (shellResponseQueued)
                        {
                            shellResponseQueued = false;
                        }
                        if (paddingTimer > 0)
                        {
                            if (!elizaDialogueSource.isPlaying && !shellsArePlaying())
                            {
                                paddingTimer -= Time.deltaTime;
                            }
                        }
                        else
                        {
                            elizaDialogueSource.PlayClip(tweakables.dialogue.cShellEncouragements.FireFeedbackClip());
                            paddingTimer = tweakables.encourageShellTime;
                        }
                        yield return null;
                    }
                }

                if (i == 2)
                {
                    for (int c = 0; c < tweakables.dialogue.cShellMonologueSection03.elizaMonologueClips.Length; ++c)
                    {
                        elizaDialogueSource.PlayClip(tweakables.dialogue.cShellMonologueSection03.elizaMonologueClips[c]);
                        while (elizaDialogueSource.isPlaying)
                        {
                            yield return null;
                        }
                        while (!allowElizaToContinue)
                        {
                            if (tweakables.dialogue.cShellMonologueSection03.allowSkipAtClip > -1 && tweakables.dialogue.cShellMonologueSection03.allowSkipAtClip <= c)
                            {
                                skipToNextMonologueBeat = true;
                            }
                            yield return null;
                        }
                        if (skipToNextMonologueBeat)
                        {
                            c = tweakables.dialogue.cShellMonologueSection03.elizaMonologueClips.Length;
                            skipToNextMonologueBeat = false;
                        }

                        if (shellResponseQueued)
                        {
                            shellResponseQueued = false;
                        }
                        paddingTimer = tweakables.encourageShellTime;
                    }
                    while (shellsListenedTo < tweakables.numShellsToAdvanceMonologue[i])
                    {
                        if (shellResponseQueued)
                        {
                            shellResponseQueued = false;
                        }
                        if (paddingTimer > 0)
                        {
                            if (!elizaDialogueSource.isPlaying && !shellsArePlaying())
                            {
                                paddingTimer -= Time.deltaTime;
                            }
                        }
                        else
                        {
                            elizaDialogueSource.PlayClip(tweakables.dialogue.cShellEncouragements.FireFeedbackClip());
                            paddingTimer = tweakables.encourageShellTime;
                        }
                        yield return null;
                    }
                }

                // The next section waits until every shell has stopped playing.
                while(shellsArePlaying())
                {
                    yield return null;
                }
            }



            finalSeaShell.gameObject.SetActive(true);

            finalSeaShell.Stop();

            // The final shell line overwrites whatever Eliza is playing, while the final shell
            // itself is kept stopped.
            elizaDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.cPresentFinalShellLine);

            // Slow look is on only while the line plays, so Eliza turns toward her newly evaluated
            // target gently.
            elizaFollow.SlowLook(true);
            elizaFollow.lookEnabled = true;
            elizaFollow.ReevaluateTarget();

            while (elizaDialogueSource.isPlaying)
            {
                yield return null;
            }

            elizaFollow.SlowLook(false);

            // The final shell plays the last entry of cShellTedTalks and starts its animation.
            finalSeaShell.clip = tweakables.dialogue.cShellTedTalks[tweakables.dialogue.cShellTedTalks.Length - 1].shellAudio;
            finalSeaShell.Play();
            finalSeaShellAnimator.enabled = true;

            _musicHandler.StopPlayingFinal();

            // The flag is raised only around the Finale switch.
            allowEnvironmentChange = true;
            dynamicEnvironmentManager.SetNewArea((int)ElizaEnvironments.EnvironmentIndices.Finale, false);
            allowEnvironmentChange = false;

            while (finalSeaShell.isPlaying)
            {
                yield return null;
            }

            // After the audio ends, the animated shell is swapped for the fake one at the same
            // pose. Raising the flag before the Error switch leaves it raised for the ending.
            finalSeaShell.Stop();
            fakeFinalSeaShell.transform.position = finalSeaShellAnimator.transform.position;
            fakeFinalSeaShell.transform.rotation = finalSeaShellAnimator.transform.rotation;
            finalSeaShell.gameObject.SetActive(false);
            fakeFinalSeaShell.gameObject.SetActive(true);
            allowEnvironmentChange = true;
            dynamicEnvironmentManager.SetNewArea((int)ElizaEnvironments.EnvironmentIndices.Error, false);

            elizaState = ElizaStates.ElizaEnding;
        }

        // Ending stage: plays dEndMonologue with processing eyes between gThinkStartTime and
        // gThinkEndTime on the first clip.
        if(elizaState == ElizaStates.ElizaEnding)
        {
            for(int  i = 0; i < tweakables.dialogue.dEndMonologue.Length; ++i)
            {
                elizaDialogueSource.PlayClip(tweakables.dialogue.dEndMonologue[i]);
                if(i == 0)
                {
                    yield return new WaitForSeconds(tweakables.eyeTimings.gThinkStartTime);
                    elizaEyes.SetEyesProcessing();
                    yield return new WaitForSeconds(tweakables.eyeTimings.gThinkEndTime);
                    elizaEyes.SetEyesResting();
                }
                while(elizaDialogueSource.isPlaying)
                {
                    yield return null;
                }
            }

            // PostAdmin is set before the save, so the saved Eliza data records completion,
            // together with the admin flag and the finished archive state.
            elizaState = ElizaStates.PostAdmin;
            PersistentDataManager.OverwriteHasAdmin(true);
            PersistentDataManager.OverwriteElizaData(elizaState);
            PersistentDataManager.OverwriteArchiveState(VVR_Archive.ArchiveStates.ArchivesFinished);
        }

        // In PostAdmin, the coroutine only waits one frame before going on to the headset removal.
        if (elizaState == ElizaStates.PostAdmin)
        {
            yield return null;
        }

        // Every run that reaches this point removes all headsets one second later.
        yield return new WaitForSeconds(1);
        EagerScenes.instance.TakeOffAllHeadsets();
    }

    /// <summary>
    /// Sums totalVacuumValue for each area, skipping null entries. For example, two sunset items
    /// worth 10 and 30 give sunsetFillMax 40.
    /// </summary>
    void setFillChecks()
    {
        sunsetFillMax = 0f;
        for (int i = 0; i < itemsToFillSunset.Length; ++i)
        {
            if (itemsToFillSunset[i] != null)
            {
                sunsetFillMax += itemsToFillSunset[i].totalVacuumValue;
            }
        }

        canyonFillMax = 0f;
        for (int i = 0; i < itemsToFillCanyon.Length; ++i)
        {
            if (itemsToFillCanyon[i] != null)
            {
                canyonFillMax += itemsToFillCanyon[i].totalVacuumValue;
            }
        }

        spaceFillMax = 0f;
        for (int i = 0; i < itemsToFillSpace.Length; ++i)
        {
            if (itemsToFillSpace[i] != null)
            {
                spaceFillMax += itemsToFillSpace[i].totalVacuumValue;
            }
        }

        volcanoFillMax = 0f;
        for (int i = 0; i < itemsToFillVolcano.Length; ++i)
        {
            if (itemsToFillVolcano[i] != null)
            {
                volcanoFillMax += itemsToFillVolcano[i].totalVacuumValue;
            }
        }

        caveFillMax = 0f;
        for (int i = 0; i < itemsToFillCave.Length; ++i)
        {
            if (itemsToFillCave[i] != null)
            {
                caveFillMax += itemsToFillCave[i].totalVacuumValue;
            }
        }
    }

    /// <summary>
    /// Sums each non-null item's currentVacuumValueCapped and divides by sunsetFillMax. For
    /// example, items at 5 and 15 out of a 40 total give 0.5. An empty array returns 0 without
    /// dividing.
    /// </summary>
    float percentFilledSunset()
    {
        float totalFill = 0f;
        if (itemsToFillSunset.Length > 0)
        {
            for (int i = 0; i < itemsToFillSunset.Length; ++i)
            {
                if (itemsToFillSunset[i] != null)
                {
                    totalFill += itemsToFillSunset[i].currentVacuumValueCapped;
                }
            }
            totalFill /= sunsetFillMax;
        }

        return totalFill;
    }

    /// <summary>
    /// Turns on the sunset consumer with suction off, transfers each non-null item into it at
    /// environmentFillInRate, then hides the consumer again in the same call.
    /// </summary>
    void FillInSunset()
    {
        sunsetVacuum.gameObject.SetActive(true);
        sunsetVacuum.isSucking = false;

        for (int i = 0; i < itemsToFillSunset.Length; ++i)
        {
            if (itemsToFillSunset[i] != null)
            {
                itemsToFillSunset[i].OneShotTransfer(sunsetVacuum, tweakables.environmentFillInRate);
            }
        }

        sunsetVacuum.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same calculation as percentFilledSunset, applied to the canyon items and canyonFillMax.
    /// </summary>
    float percentFilledCanyon()
    {
        float totalFill = 0f;
        if (itemsToFillCanyon.Length > 0)
        {
            for (int i = 0; i < itemsToFillCanyon.Length; ++i)
            {
                if (itemsToFillCanyon[i] != null)
                {
                    totalFill += itemsToFillCanyon[i].currentVacuumValueCapped;
                }
            }
            totalFill /= canyonFillMax;
        }

        return totalFill;
    }

    /// <summary>
    /// Also shows the ride balloon, which is hidden at the start of the coroutine. Otherwise it is
    /// the same transfer as FillInSunset, into the canyon consumer.
    /// </summary>
    void FillInCanyon()
    {
        elizaRideBalloon.gameObject.SetActive(true);
        canyonVacuum.gameObject.SetActive(true);
        canyonVacuum.isSucking = false;

        for (int i = 0; i < itemsToFillCanyon.Length; ++i)
        {
            if (itemsToFillCanyon[i] != null)
            {
                itemsToFillCanyon[i].OneShotTransfer(canyonVacuum, tweakables.environmentFillInRate);
            }
        }

        canyonVacuum.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same calculation as percentFilledSunset, applied to the cave items and caveFillMax.
    /// </summary>
    float percentFilledCave()
    {
        float totalFill = 0f;
        if (itemsToFillCave.Length > 0)
        {
            for (int i = 0; i < itemsToFillCave.Length; ++i)
            {
                if (itemsToFillCave[i] != null)
                {
                    totalFill += itemsToFillCave[i].currentVacuumValueCapped;
                }
            }
            totalFill /= caveFillMax;
        }

        return totalFill;
    }

    /// <summary>
    /// Same transfer as FillInSunset, into the cave consumer.
    /// </summary>
    void FillInCave()
    {
        caveVacuum.gameObject.SetActive(true);
        caveVacuum.isSucking = false;

        for (int i = 0; i < itemsToFillCave.Length; ++i)
        {
            if (itemsToFillCave[i] != null)
            {
                itemsToFillCave[i].OneShotTransfer(caveVacuum, tweakables.environmentFillInRate);
            }
        }

        caveVacuum.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same calculation as percentFilledSunset, applied to the space items and spaceFillMax.
    /// </summary>
    float percentFilledSpace()
    {
        float totalFill = 0f;
        if (itemsToFillSpace.Length > 0)
        {
            for (int i = 0; i < itemsToFillSpace.Length; ++i)
            {
                if (itemsToFillSpace[i] != null)
                {
                    totalFill += itemsToFillSpace[i].currentVacuumValueCapped;
                }
            }
            totalFill /= spaceFillMax;
        }

        return totalFill;
    }

    /// <summary>
    /// Same transfer as FillInSunset, into the space consumer.
    /// </summary>
    void FillInSpace()
    {
        spaceVacuum.gameObject.SetActive(true);
        spaceVacuum.isSucking = false;

        for (int i = 0; i < itemsToFillSpace.Length; ++i)
        {
            if (itemsToFillSpace[i] != null)
            {
                itemsToFillSpace[i].OneShotTransfer(spaceVacuum, tweakables.environmentFillInRate);
            }
        }

        spaceVacuum.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same calculation as percentFilledSunset, applied to the volcano items and volcanoFillMax.
    /// </summary>
    float percentFilledVolcano()
    {
        float totalFill = 0f;
        if (itemsToFillVolcano.Length > 0)
        {
            for (int i = 0; i < itemsToFillVolcano.Length; ++i)
            {
                if (itemsToFillVolcano[i] != null)
                {
                    totalFill += itemsToFillVolcano[i].currentVacuumValueCapped;
                }
            }
            totalFill /= volcanoFillMax;
        }

        return totalFill;
    }

    /// <summary>
    /// Plays the shockwave, including child particle systems, turns on every light flicker and
    /// plays the boom.
    /// </summary>
    void VolcanoErupt()
    {
        eruptionShockwave.Play(true);

        for (int i = 0; i < eruptionLightFlicker.Length; ++i)
        {
            eruptionLightFlicker[i].enabled = true;
        }

        volcanoBoom.Play();
    }

    /// <summary>
    /// Same transfer as FillInSunset, into the volcano consumer.
    /// </summary>
    void FillInVolcano()
    {
        volcanoVacuum.gameObject.SetActive(true);
        volcanoVacuum.isSucking = false;

        for (int i = 0; i < itemsToFillVolcano.Length; ++i)
        {
            if (itemsToFillVolcano[i] != null)
            {
                itemsToFillVolcano[i].OneShotTransfer(volcanoVacuum, tweakables.environmentFillInRate);
            }
        }

        volcanoVacuum.gameObject.SetActive(false);
    }

    /// <summary>
    /// Enables every collider in elizaColliders; used at the end of the walk to the sun target.
    /// </summary>
    void turnOnElizaCollision()
    {
        for(int i = 0; i < elizaColliders.Length; ++i)
        {
            elizaColliders[i].enabled = true;
        }
    }

    /// <summary>
    /// Disables every collider in elizaColliders, so the walk is not blocked by contact.
    /// </summary>
    void turnOffElizaCollision()
    {
        for (int i = 0; i < elizaColliders.Length; ++i)
        {
            elizaColliders[i].enabled = false;
        }
    }

    //Variables for hovering
    float elizaHoverTime;
    /// <summary>
    /// Direction of the current hover half-cycle; elizaOff and elizaOffImmediate reset it to up.
    /// </summary>
    bool hoverUp = true;
    float hoverT;
    Vector3 elizaHoverPosition;

    /// <summary>
    /// Eases up and down between 0 and elizaHoverDistance, flipping direction every
    /// elizaHoverCycleTime. For example, with a 2 s cycle and 0.1 distance, at 1 s into an up cycle
    /// t is 0.5 and SmoothStep gives 0.05. The offset is also read by moveToSun.
    /// </summary>
    void elizaHover()
    {
        elizaHoverTime += Time.deltaTime;
        if(elizaHoverTime > tweakables.elizaHoverCycleTime)
        {
            elizaHoverTime = 0;
            hoverUp = !hoverUp;
        }

        elizaHoverPosition = Vector3.zero;
        hoverT = elizaHoverTime / tweakables.elizaHoverCycleTime;
        if(hoverUp)
        {
            elizaHoverPosition.y = Mathf.SmoothStep(0, tweakables.elizaHoverDistance, hoverT);
        }
        else
        {
            elizaHoverPosition.y = Mathf.SmoothStep(tweakables.elizaHoverDistance, 0, hoverT);
        }

        // During the walk, only the offset is computed here; moveToSun adds it. Late stages move
        // the eliza object in world space, and early stages move the positioner locally around
        // basePosition.
        if(elizaState != ElizaStates.ElizaWalkToSun)
        {
            if (elizaState == ElizaStates.ElizaOn ||
                elizaState == ElizaStates.ElizaLookAtSun ||
                elizaState == ElizaStates.ElizaShellSection ||
                elizaState == ElizaStates.ElizaEnding ||
                elizaState == ElizaStates.PostAdmin)
            {
                eliza.transform.position = basePosition + elizaHoverPosition;
            }
            else
            {
                elizaPositioner.transform.localPosition = basePosition + elizaHoverPosition;
            }
        }
    }

    /// <summary>
    /// Blinks only while the eyes are in the EyesOn state; the countdown pauses in every other
    /// state.
    /// </summary>
    void elizaBlink()
    {
        if(elizaEyes.currentState == ElizaEyeStates.ElizaEyeState.EyesOn)
        {
            blinkCountdown -= Time.deltaTime;
            if(blinkCountdown <= 0)
            {
                blinkCountdown = Random.Range(blinkTriggerTimeMin, blinkTriggerTimeMax);
                elizaEyes.ElizaBlink();
            }
        }
    }

    /// <summary>
    /// Eases with sin, so movement is fastest at the start and slows toward the target. For
    /// example, halfway through the walk time, moveT is sin(0.25π), about 0.71. The eliza object
    /// follows at the joint offset, and basePosition tracks the positioner so the hover takes over
    /// smoothly afterwards.
    /// </summary>
    void moveToSun()
    {
        moveLerp += Time.deltaTime;
        moveT = moveLerp / tweakables.walkToSunTime;
        moveT = Mathf.Sin(moveT * Mathf.PI * 0.5f);
        elizaPositioner.transform.position = Vector3.Lerp(startPosition, elizaSunSetTarget.position, moveT) + elizaHoverPosition;
        eliza.transform.position = elizaPositioner.transform.position + jointDifferencePosition;

        if(moveLerp < rotateTime)
        {
            rotateT = moveLerp / rotateTime;
            rotateT = Mathf.Sin(rotateT * Mathf.PI * 0.5f);
            eliza.transform.rotation = Quaternion.Lerp(startRotation, elizaSunSetTarget.rotation, rotateT);
        }

        basePosition = elizaPositioner.transform.position;
    }

    /// <summary>
    /// Eases from riseStartPosition to basePosition with the same sin curve as the walk. Late
    /// stages use world positions, and in ElizaOn the eliza object is moved too. The pitch follows
    /// pitchUpCurve over the same fraction, and the background audio copies that pitch.
    /// </summary>
    void elizaRise()
    {
        onTime += Time.deltaTime;
        onT = onTime / tweakables.turnOnTime;
        onT = Mathf.Sin(onT * Mathf.PI * 0.5f);


        if (elizaState == ElizaStates.ElizaOn ||
            elizaState == ElizaStates.ElizaLookAtSun ||
            elizaState == ElizaStates.ElizaShellSection ||
            elizaState == ElizaStates.ElizaEnding ||
            elizaState == ElizaStates.PostAdmin)
        {
            elizaPositioner.transform.position = Vector3.Lerp(riseStartPosition, basePosition, onT);
            if(elizaState == ElizaStates.ElizaOn)
            {
                eliza.transform.position = elizaPositioner.transform.position + jointDifferencePosition;
            }
        }
        else
        {
            elizaPositioner.transform.localPosition = Vector3.Lerp(riseStartPosition, basePosition, onT);
        }
        elizaGVR.pitch = tweakables.pitchUpCurve.Evaluate(onTime / tweakables.turnOnTime);

        backgroundAdvertisement.SetSourcePitch(elizaGVR.pitch);
    }

    /// <summary>
    /// Eases from startPosition down to riseStartPosition, mirroring elizaRise. The pitch follows
    /// pitchDownCurve, and the background audio copies it.
    /// </summary>
    void elizaFall()
    {
        offTime += Time.deltaTime;
        onT = offTime / tweakables.turnOffTime;
        onT = Mathf.Sin(onT * Mathf.PI * 0.5f);
        
        if (elizaState == ElizaStates.ElizaOn ||
            elizaState == ElizaStates.ElizaLookAtSun ||
            elizaState == ElizaStates.ElizaShellSection ||
            elizaState == ElizaStates.ElizaEnding ||
            elizaState == ElizaStates.PostAdmin)
        {
            elizaPositioner.transform.position = Vector3.Lerp(startPosition, riseStartPosition, onT);
            if (elizaState == ElizaStates.ElizaOn)
            {
                eliza.transform.position = elizaPositioner.transform.position + jointDifferencePosition;
            }
        }
        else
        {
            elizaPositioner.transform.localPosition = Vector3.Lerp(startPosition, riseStartPosition, onT);
        }

        // The coroutine stops calling this once offTime reaches turnOffTime, so this block runs on
        // the fall's last frame only. It plays a teleport-in outside ElizaOff and returns the
        // target to the stage center, but only when allowEnvironmentChange is set.
        if (offTime >= tweakables.turnOffTime)
        {
            if(allowEnvironmentChange)
            {
                if (elizaState != ElizaStates.ElizaOff)
                {
                    teleportAudioEvent.Play();
                    elizaTeleport.TeleportIn();
                }
                elizaTeleportTarget.transform.position = elizaStageCenterPosition;
            }
        }

        elizaGVR.pitch = tweakables.pitchDownCurve.Evaluate(offTime / tweakables.turnOffTime);

        backgroundAdvertisement.SetSourcePitch(elizaGVR.pitch);
    }

    /// <summary>
    /// Also restarts the eyes, mouth, blink timer and the follow component's rise turn. It clears
    /// glitching so that handleGrabPitch does nothing until a new grab glitch starts.
    /// </summary>
    void elizaOn()//gets the values that later will be used in turning eliza on/off. These are called first in the coroutine
    {
        if (elizaState == ElizaStates.ElizaOn ||
           elizaState == ElizaStates.ElizaLookAtSun ||
           elizaState == ElizaStates.ElizaShellSection ||
           elizaState == ElizaStates.ElizaEnding ||
           elizaState == ElizaStates.PostAdmin)
        {
            riseStartPosition = elizaPositioner.transform.position;
        }
        else
        {
            riseStartPosition = elizaPositioner.transform.localPosition;
        }
        elizaFollow.RiseTurn( tweakables.turnOnTime);
        onTime = 0;

        elizaEyes.StartEyesOn();
        elizaMouth.TurnMouthOn(false);

        blinkCountdown = Random.Range(blinkTriggerTimeMin, blinkTriggerTimeMax);

        onAudioEvent.Play();

        if(elizaDialogueSource.isPlaying)
        {
            elizaGVR.Stop();
        }

        glitching = false;
    }

    /// <summary>
    /// Public entry that ends the ElizaLookAtSun wait, the same as the ending trigger seeing the
    /// player.
    /// </summary>
    public void StartSunsetMonologue()
    {
        startSunsetSequence = true;
    }

    /// <summary>
    /// Raises the running shell total that the shell section compares against
    /// numShellsToAdvanceMonologue, and resets the stored sample position for the next shell.
    /// </summary>
    public void AddShellListened()
    {
        shellsListenedTo += 1;
        SetShellAudioSamples(0);
    }

    //Below is for the dialogue being played in the Shell Section

    public void PlayShellIntro(NPCDialogueClip clip)
    {
        // Interrupts whatever Eliza is saying, without the queued-response check.
        elizaDialogueSource.ForcePlayClipInterrupt(clip);
    }

    /// <summary>
    /// Only one response can interrupt until the coroutine clears shellResponseQueued.
    /// </summary>
    public void PlayShellResponse(NPCDialogueClip clip)
    {
        if(!shellResponseQueued)
        {
            elizaDialogueSource.InterruptWithClip(clip);
            shellResponseQueued = true;
        }
    }

    /// <summary>
    /// Returns the talk indexed by the number of shells heard, clamped to the last entry. For
    /// example, with four talks and five shells heard, it returns index 3.
    /// </summary>
    public AudioClip GetNextShellDialogue()
    {
        int current = shellsListenedTo;
        if(current >= tweakables.dialogue.cShellTedTalks.Length)
        {
            current = tweakables.dialogue.cShellTedTalks.Length - 1;
        }

        return tweakables.dialogue.cShellTedTalks[current].shellAudio;
    }

    /// <summary>
    /// Stores the sample position that GetShellDialoguePosition returns.
    /// </summary>
    public void SetShellAudioSamples(int newSample)
    {
        currentShellSample = newSample;
    }

    public int GetShellDialoguePosition()
    {
        return currentShellSample;
    }

    /// <summary>
    /// Uses the same clamped index as GetNextShellDialogue.
    /// </summary>
    public bool GetCurrentShellSkipState()
    {
        int current = shellsListenedTo;
        if (current >= tweakables.dialogue.cShellTedTalks.Length)
        {
            current = tweakables.dialogue.cShellTedTalks.Length - 1;
        }
        return tweakables.dialogue.cShellTedTalks[current].canBeSkipped;
    }

    /// <summary>
    /// Uses the same clamped index as GetNextShellDialogue.
    /// </summary>
    public float GetCurrentShellSkipPercent()
    {
        int current = shellsListenedTo;
        if (current >= tweakables.dialogue.cShellTedTalks.Length)
        {
            current = tweakables.dialogue.cShellTedTalks.Length - 1;
        }
        return tweakables.dialogue.cShellTedTalks[current].allowSkipPercent;
    }

    /// <summary>
    /// Setting this to false pauses the shell section at its next wait on the flag.
    /// </summary>
    public void SetAllowElizaToContinue(bool newContinue)
    {
        allowElizaToContinue = newContinue;
    }

    /// <summary>
    /// HandleBGMVolume applies the fade over later frames at volumeChangeRate.
    /// </summary>
    public void FadeInMusic()
    {
        bgmFadingIn = true;
        bgmFadingOut = false;
    }

    public void FadeOutMusic()
    {
        bgmFadingOut = true;
        bgmFadingIn = false;
    }

    /// <summary>
    /// Turns shellHolder by shellRotateRate scaled by the frame time, so the spin speed does not
    /// depend on frame rate.
    /// </summary>
    void ShellsFloat()
    {
        shellHolder.Rotate(shellRotateRate * Time.deltaTime);
    }

    /// <summary>
    /// Scans all shells without stopping early and returns true if any one of them is playing.
    /// </summary>
    bool shellsArePlaying()
    {
        bool playing = false;
        for (int i = 0; i < seaShells.Length; ++i)
        {
            if (seaShells[i].ShellIsPlaying())
            {
                playing = true;
            }
        }
        return playing;
    }

    /// <summary>
    /// Captures the current positioner position as the rise target, the fall start and, after the
    /// drop below, the fall end. Late stages use world space and earlier ones local space. It also
    /// stops hover, looking, eyes and mouth, and stores allowEnviroChange for elizaFall's last
    /// frame.
    /// </summary>
    void elizaOff(bool allowEnviroChange = true)
    {
        _elizaIsOn = false;
        elizaFollow.elizaObjReference.ungrabbable = true;

        elizaHoverTime = 0;
        hoverUp = true;

        if (elizaState == ElizaStates.ElizaOn ||
            elizaState == ElizaStates.ElizaLookAtSun ||
            elizaState == ElizaStates.ElizaShellSection ||
            elizaState == ElizaStates.ElizaEnding ||
            elizaState == ElizaStates.PostAdmin)
        {
            basePosition = startPosition = riseStartPosition = elizaPositioner.transform.position;
        }
        else
        {
            basePosition = startPosition = riseStartPosition = elizaPositioner.transform.localPosition;
        }

        // The fall ends 0.5 units below its start. For example, a positioner at local y 1.2 falls
        // to 0.7, and the next rise goes back up to 1.2.
        riseStartPosition.y -= 0.5f;
        
        offTime = 0;

        elizaFollow.lookEnabled = false;

        elizaEyes.StartEyesOff();
        elizaMouth.TurnMouthOff(false);

        // This value is what elizaFall reads on its last frame; the default true makes the fall
        // return the teleport target to the center.
        allowEnvironmentChange = allowEnviroChange;
        dynamicEnvironmentManager.SetUseCamera(true);

        offAudioEvent.Play();
    }

    /// <summary>
    /// Setup version of elizaOff. It always uses local space and places the positioner 0.5 units
    /// down at once, with no fall, sound or eye transition.
    /// </summary>
    void elizaOffImmediate()
    {
        _elizaIsOn = false;
        eliza.GetComponent<ObjectBase>().ungrabbable = true;

        elizaHoverTime = 0;
        hoverUp = true;

        startPosition = basePosition = riseStartPosition = elizaPositioner.transform.localPosition;
        riseStartPosition.y -= 0.5f;
        elizaPositioner.transform.localPosition = riseStartPosition;

        elizaFollow.lookEnabled = false;
        elizaMouth.TurnMouthOff(true);
    }

    /// <summary>
    /// Starts a grab reaction only while Eliza is off, not in a rise turn and not already
    /// glitching. Eyes come on, the pitch ramps up in handleGrabPitch, and a clip from
    /// aElizaGlitchAds plays.
    /// </summary>
    public void PlayElizaGrabFeedback()
    {
        if (!_elizaIsOn && !elizaFollow.doingRise && !glitching)
        {
            elizaEyes.StartEyesOn();
            glitchingIn = glitching = true;
            glitchingOut = false;
            glitchCount = 0;
            elizaGVR.Stop();
            elizaDialogueSource.PlayClip(tweakables.dialogue.aElizaGlitchAds.FireFeedbackClip());
            playingGrabResponse = true;
        }
        
    }

    /// <summary>
    /// Switches a running glitch to its ramp down, whatever phase it was in.
    /// </summary>
    public void EndElizaGrabFeedback()
    {
        if(glitching)
        {
            elizaEyes.StartEyesOff();
            glitchingOut = true;
            glitchingIn = false;
            glitchCount = 0;
        }
    }

    /// <summary>
    /// Only clears the flag that made Update call it.
    /// </summary>
    void PitchBGM()
    {
        bgmPitchingUp = false;
    }

    /// <summary>
    /// Runs while Eliza is off. A ramp phase moves the pitch along pitchUpCurve or pitchDownCurve
    /// over glitchTime, one second. After a ramp up, the hold phase counts one more second of
    /// playing dialogue and then starts the ramp down. The end of the ramp down stops the audio and
    /// clears glitching.
    /// </summary>
    void handleGrabPitch()
    {
        if (glitching)
        {
            if (glitchingIn || glitchingOut)
            {
                glitchCount += Time.deltaTime;
                if (glitchCount >= glitchTime)
                {
                    glitchCount = glitchTime;
                }
                if (glitchingIn)
                {
                    elizaGVR.pitch = tweakables.pitchUpCurve.Evaluate(glitchCount / glitchTime);
                }
                else if (glitchingOut)
                {
                    elizaGVR.pitch = tweakables.pitchDownCurve.Evaluate(glitchCount / glitchTime);
                }

                if (glitchCount >= glitchTime)
                {
                    if (glitchingOut)
                    {
                        elizaGVR.Stop();
                        playingGrabResponse = false;
                        glitching = false;
                    }
                    glitchCount = 0;
                    glitchingIn = glitchingOut = false;
                }
            }
            else if (elizaDialogueSource.isPlaying)
            {
                glitchCount += Time.deltaTime;
                if (glitchCount >= glitchTime)
                {
                    glitchingOut = true;
                    glitchCount = 0;
                    elizaEyes.StartEyesOff();
                }
            }
        }
    }

    /// <summary>
    /// Moves the volume linearly at volumeChangeRate per second and stops at the bound. For
    /// example, with a rate of 0.5, a fade from 0 to full volume 1 takes 2 seconds.
    /// </summary>
    void HandleBGMVolume()
    {
        if (bgmFadingIn)
        {
            bgmCurrentVolume += tweakables.volumeChangeRate * Time.deltaTime;
            if(bgmCurrentVolume >= bgmMaxVolume)
            {
                bgmCurrentVolume = bgmMaxVolume;
                bgmFadingIn = false;
            }

            backgroundAdvertisement.SetSourceVolume(bgmCurrentVolume);
        }
        
        if(bgmFadingOut)
        {
            bgmCurrentVolume -= tweakables.volumeChangeRate * Time.deltaTime;
            if(bgmCurrentVolume <= 0)
            {
                bgmCurrentVolume = 0;
                bgmFadingOut = false;
            }

            backgroundAdvertisement.SetSourceVolume(bgmCurrentVolume);
        }
    }


    /// <summary>
    /// Eases lava scale and letter poses toward their targets with a sin curve over
    /// vesuviusLetterTime. The lava goes from (0.5, 0.95, 0.5) to (0.9, 0.95, 0.9), so only its
    /// width and depth grow.
    /// </summary>
    void ResetVesuvius()
    {
        volcanoResetTime += Time.deltaTime;
        if (volcanoResetTime > tweakables.vesuviusLetterTime)
        {
            volcanoResetTime = tweakables.vesuviusLetterTime;
        }
        volcanoT = volcanoResetTime / tweakables.vesuviusLetterTime;
        volcanoT = Mathf.Sin(volcanoT * Mathf.PI * 0.5f);

        volcanoLava.localScale = Vector3.Lerp(Vector3.one * 0.5f + Vector3.up * 0.45f, Vector3.one * 0.9f + Vector3.up * 0.05f, volcanoT);
        for(int i = 0; i < volcanoMoveLetters.Length; ++i)
        {
            volcanoMoveLetters[i].transform.position = Vector3.Lerp(volcanoLetterStartPositions[i], volcanoMoveTargets[i].position, volcanoT);
            // Euler angles are lerped component by component and turned back into a rotation, not
            // interpolated as quaternions.
            volcanoMoveLetters[i].transform.rotation = Quaternion.Euler(Vector3.Lerp(volcanoLetterStartEuler[i], volcanoMoveTargets[i].rotation.eulerAngles, volcanoT));
        }
    }

    /// <summary>
    /// Same easing as ResetVesuvius, applied to the single merman letter group, and it reuses
    /// vesuviusLetterTime as its duration.
    /// </summary>
    void ResetMerman()
    {
        mermanResetTime += Time.deltaTime;
        if (mermanResetTime > tweakables.vesuviusLetterTime)
        {
            mermanResetTime = tweakables.vesuviusLetterTime;
        }
        mermanT = mermanResetTime / tweakables.vesuviusLetterTime;
        mermanT = Mathf.Sin(mermanT * Mathf.PI * 0.5f);

        mermanLetters.transform.rotation = Quaternion.Euler(Vector3.Lerp(mermanLetterStartEuler, mermanLetterTarget.rotation.eulerAngles, mermanT));
        mermanLetters.transform.position = Vector3.Lerp(mermanLetterStartPosition, mermanLetterTarget.transform.position, mermanT);
    }

    /// <summary>
    /// Returns the clip length minus turnOffTime minus half of turnOnTime. For example, a 12 s clip
    /// with 2 s turn times gives 12 − (2 + 1) = 9 s.
    /// </summary>
    float pitchDownTime(AudioClip targetClip)
    {
        return targetClip.length - (tweakables.turnOffTime + tweakables.turnOnTime/2f);
    }
}
