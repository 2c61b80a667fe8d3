/*
 * Drives a grabbable shell that plays dialogue audio over an ocean bed. On Start it is placed
 * below its rest position and eased up into it; when not held it glides from its release pose onto
 * floatTarget and then follows it. Grabbing loads the clip and resume position from
 * elizaManagerReference, and the child SeaShellTrigger calls SetShellFadeState as the camera
 * enters or leaves it, starting fades that Update advances. Releasing either reports the clip as
 * listened or saves its sample position and freezes the shell, with flags such as shellPaused,
 * skipOnDrop and doSink carrying state between grabs.
 */
using UnityEngine;

public class SeaShell : ObjectBase
{
    private Vector3 startPosition;
    private Vector3 sinkPosition;
    private Vector3 dropSinkPosition;
    private bool isRising;
    private bool isSinking;
    private bool hasSunk;

    private float moveTime;

    private bool beingHeld;

    private float moveT;

    public Transform floatTarget;
    private Vector3 floatEuler;
    private Vector3 floatPosition;
    private Vector3 slowFloatStartPosition;
    private Vector3 slowFloatStartEuler;
    private float letGoFloatTime;

    public VVR_Eliza elizaManagerReference;

    private bool _beenGrabbed;

    public bool beenGrabbed
    {
        get { return _beenGrabbed; }
    }

    /// <summary>
    /// These distances are subtracted from the start y only, so the shell moves straight down; the
    /// initial one sets where the opening rise begins.
    /// </summary>
    private float initialShellSinkDistance = 0.4f;
    private float onDropSinkDistance = 0.25f;
    private float waitToSinkTime = 2.0f;
    private float moveTimeMax = 2.0f;
    private float floatRate = 0.1f;
    private float letGoFloatTimeMax = 1.5f;
    public float oceanFadeRate = 1.0f;
    private float oceanMinVolume = 0.2f;
    private float oceanMaxVolume = 1.0f;
    private float fadeTime = 0.8f;
    /// <summary>
    /// Default only; GrabInitialize replaces it with the manager's value for the current clip.
    /// </summary>
    private float allowSkipPercent = 0.5f;

    public GvrAudioSource shellSource;
    public GvrAudioSource oceanSource;
    private float oceanStartVolume;
    private float startVolume;
    public NPCDialogueClip elizaIntro;
    public NPCDialogueClip elizaResponse;

    private SeaShellTrigger playTrigger;

    private bool fadingIn;
    private bool fadingOut;
    private float fadeCount;
    private float fadeT;
    private bool currentClipCanBeSkipped;
    private bool doSink;
    private bool skipOnDrop;
    private bool hasStartedPlaying;
    private bool allowShellToPlay;
    private bool shellPaused;

    
    public Collider playerHeadCollider;

    /// <summary>
    /// Only ever set to true here, so AddShellListened and the sample reset run at most once per
    /// shell instance.
    /// </summary>
    private bool sentFinishedMessage;

    protected override void Start()
    {
        base.Start();
        shellSource = GetComponent<GvrAudioSource>();
        playTrigger = GetComponentInChildren<SeaShellTrigger>();
        playTrigger.SetShell(this);
        rb.isKinematic = true;
        startPosition = transform.position;

        dropSinkPosition = startPosition;
        dropSinkPosition.y -= onDropSinkDistance;

        sinkPosition = startPosition;
        sinkPosition.y -= initialShellSinkDistance;
        transform.position = sinkPosition;
        isRising = true;

        startVolume = shellSource.volume;
        oceanSource.volume = oceanMinVolume;
    }

    private void Update()
    {
        // Fades run for fadeTime seconds with a sine ease; 0.4 s into a 0.8 s fade, fadeT =
        // sin(0.5 * π/2) ≈ 0.71, so the shell is at 71% of startVolume.
        if (fadingIn)
        {
            fadeCount += Time.deltaTime;
            if (fadeCount > fadeTime)
            {
                fadingIn = false;
                // A finished fade-in tells the manager Eliza may not continue;
                // SetShellFadeState(false) and GrabRelease set it back to true.
                elizaManagerReference.SetAllowElizaToContinue(false);
            }
            fadeT = fadeCount / fadeTime;
            fadeT = Mathf.Sin(fadeT * Mathf.PI * 0.5f);

            shellSource.volume = Mathf.Lerp(0f, startVolume, fadeT);
            // The ocean rises to full volume only when no dialogue is playing, and is held at
            // oceanMinVolume beneath dialogue.
            if (!shellSource.isPlaying)
            {
                oceanSource.volume = Mathf.Lerp(0f, oceanMaxVolume, fadeT);
            }
            else
            {
                oceanSource.volume = Mathf.Lerp(0f, oceanMinVolume, fadeT);
            }
        }

        if (fadingOut)
        {
            fadeCount += Time.deltaTime;
            if (fadeCount > fadeTime)
            {
                fadingOut = false;
                // At the end of a fade-out a still-playing clip is paused to be resumed later; a
                // clip that already ended sets skipOnDrop, so the next release counts it as
                // listened and SetShellFadeState will not restart it.
                if (shellSource.isPlaying)
                {
                    shellSource.Pause();
                    oceanSource.Pause();
                    shellPaused = true;
                }
                else
                {
                    shellPaused = false;
                    skipOnDrop = true;
                }
            }
            fadeT = fadeCount / fadeTime;
            fadeT = Mathf.Sin(fadeT * Mathf.PI * 0.5f);

            shellSource.volume = Mathf.Lerp(startVolume, 0f, fadeT);

            oceanSource.volume = Mathf.Lerp(oceanStartVolume, 0f, fadeT);
        }

        if (!beingHeld)
        {
            // The rise eases from sinkPosition to startPosition over moveTimeMax seconds; at 1 s
            // of 2, moveT = sin(π/4) ≈ 0.71 of the way.
            if (isRising)
            {
                moveTime += Time.deltaTime;

                moveT = moveTime / moveTimeMax;
                moveT = Mathf.Sin(moveT * Mathf.PI * 0.5f);
                rb.MovePosition(Vector3.Lerp(sinkPosition, startPosition, moveT));

                if (moveTime > moveTimeMax)
                {
                    isRising = false;
                    moveTime = 0;
                }
            }
            else if (isSinking)
            {
                moveTime += Time.deltaTime;

                moveT = moveTime / moveTimeMax;
                moveT = Mathf.Sin(moveT * Mathf.PI * 0.5f);
                rb.MovePosition(Vector3.Lerp(startPosition, dropSinkPosition, moveT));

                if (moveTime > moveTimeMax)
                {
                    isSinking = false;
                    moveTime = 0;
                }
            }
            else if (!hasSunk)
            {
                // Floating stops once doSink is set, which happens when a release counts the clip
                // as listened.
                if (!doSink)
                {
                    floatPosition = floatTarget.position;
                    floatEuler = floatTarget.rotation.eulerAngles;
                    // letGoT starts at 1 and eases to 0, blending from the release pose toward
                    // floatTarget; with 0.75 s left of 1.5 s, letGoT = sin(π/4) ≈ 0.71, so the
                    // pose is still 71% release pose. Collisions stay off during this glide and
                    // come back once it ends.
                    letGoFloatTime -= Time.deltaTime;
                    if (letGoFloatTime > 0)
                    {
                        float letGoT = letGoFloatTime / letGoFloatTimeMax;
                        letGoT = Mathf.Sin(letGoT * Mathf.PI * 0.5f);
                        floatPosition = Vector3.Lerp(floatPosition, slowFloatStartPosition, letGoT);
                        rb.MoveRotation(Quaternion.Euler(Vector3.Lerp(floatEuler, slowFloatStartEuler, letGoT)));
                        rb.detectCollisions = false;
                    }
                    else
                    {
                        floatPosition.x = (1f - floatRate) * floatPosition.x + floatRate * floatPosition.x;
                        floatPosition.y = (1f - floatRate) * floatPosition.y + floatRate * floatPosition.y;
                        floatPosition.z = (1f - floatRate) * floatPosition.z + floatRate * floatPosition.z;
                        rb.MoveRotation(floatTarget.rotation);
                        rb.detectCollisions = true;
                    }
                    rb.MovePosition(floatPosition);
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }
        }
        else
        {
            // While held, the head collider follows the camera each frame, and the ocean ramps up
            // by oceanFadeRate per second whenever no dialogue plays; at the default 1.0 it climbs
            // from 0.2 to 1.0 in 0.8 s.
            playerHeadCollider.transform.position = Camera.main.transform.position;
            if (!shellSource.isPlaying && oceanSource.isPlaying && oceanSource.volume < oceanMaxVolume)
                oceanSource.volume += oceanFadeRate * Time.deltaTime;
        }
    }

    /// <summary>
    /// Grabbing stops the scripted motion and hands the body to physics, then loads the manager's
    /// current clip, sample position and skip rules.
    /// </summary>
    public override void GrabInitialize()
    {
        base.GrabInitialize();
        rb.isKinematic = false;
        beingHeld = true;
        isRising = false;
        isSinking = false;
        hasSunk = false;
        moveTime = 0;

        playerHeadCollider.enabled = true;
        playerHeadCollider.transform.position = Camera.main.transform.position;

        shellSource.clip = elizaManagerReference.GetNextShellDialogue();
        shellSource.timeSamples = elizaManagerReference.GetShellDialoguePosition();

        currentClipCanBeSkipped = elizaManagerReference.GetCurrentShellSkipState();
        allowSkipPercent = elizaManagerReference.GetCurrentShellSkipPercent();

        hasStartedPlaying = false;
        allowShellToPlay = true;
        // A saved position means a partly heard clip, so it is marked paused; SetShellFadeState
        // then calls Play rather than UnPause because hasStartedPlaying was just cleared, starting
        // from the restored timeSamples.
        if (elizaManagerReference.GetShellDialoguePosition() > 0)
        {
            shellPaused = true;
            
        }
        else
        {
            shellPaused = false;
        }
        
        // The trigger reacts only on entering, so a shell grabbed while the camera is already
        // inside must start its fade here.
        if (playTrigger.playerInRange)
        {
            SetShellFadeState(true);
        }

        
    }

    public override void GrabRelease()
    {
        base.GrabRelease();
        beingHeld = false;
        isSinking = false;
        
        playerHeadCollider.enabled = false;

        elizaManagerReference.SetAllowElizaToContinue(true);

        letGoFloatTime = letGoFloatTimeMax;
        slowFloatStartPosition = transform.position;
        slowFloatStartEuler = transform.rotation.eulerAngles;

        if (oceanSource.isPlaying)
            oceanSource.Pause();

        if(hasStartedPlaying)
        { 
            if(shellSource.isPlaying)
            {
                // A clip counts as listened if skipOnDrop is set, it is skippable, or playback
                // passed allowSkipPercent of its samples; 100000 samples at 0.5 gives a threshold
                // of 50000, so releasing at 60000 counts and at 40000 does not.
                if (skipOnDrop || currentClipCanBeSkipped || (!currentClipCanBeSkipped && shellSource.timeSamples > Mathf.FloorToInt(shellSource.clip.samples * allowSkipPercent)))
                {
                    if(!sentFinishedMessage)
                    {
                        elizaManagerReference.AddShellListened();
                        elizaManagerReference.SetShellAudioSamples(0);
                        sentFinishedMessage = true;
                    }

                    shellPaused = false;
                    doSink = true;
                }
                else
                {
                    // An unfinished clip keeps its position in the manager for the next grab, and
                    // the shell is frozen kinematic where it was dropped.
                    shellPaused = true;

                    elizaManagerReference.SetShellAudioSamples(shellSource.timeSamples);
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                    rb.isKinematic = true;
                    
                }
                shellSource.Pause();
            }
            else if (!shellPaused)
            {
                if(!doSink && !sentFinishedMessage)
                {
                    elizaManagerReference.AddShellListened();
                    elizaManagerReference.SetShellAudioSamples(0);
                    sentFinishedMessage = true;
                }
                    
                doSink = true;
            }
            else if (skipOnDrop || currentClipCanBeSkipped || (!currentClipCanBeSkipped && shellSource.timeSamples > Mathf.FloorToInt(shellSource.clip.samples * allowSkipPercent)))
            {
                if (!doSink && !sentFinishedMessage)
                {
                    elizaManagerReference.AddShellListened();
                    elizaManagerReference.SetShellAudioSamples(0);
                    sentFinishedMessage = true;
                }

                shellPaused = false;
                doSink = true;
            }
            else
            {
                elizaManagerReference.SetShellAudioSamples(shellSource.timeSamples);
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.isKinematic = true;
                
            }
        }
        allowShellToPlay = false;
        hasStartedPlaying = false;

        // The response clip is requested only on the first release of this shell.
        if (!_beenGrabbed)
        {
            _beenGrabbed = true;
            if (elizaResponse != null)
                elizaManagerReference.PlayShellResponse(elizaResponse);
        }
    }

    public bool ShellIsPlaying()
    {
        return shellSource.isPlaying;
    }

    /// <summary>
    /// Each call cancels any running fade and restarts the timer, so the latest call decides the
    /// direction.
    /// </summary>
    public void SetShellFadeState(bool isOn)
    {
        fadeCount = 0f;
        fadeT = 0f;
        fadingIn = fadingOut = false;
        if(isOn)
        {
            if(!doSink)
            {
                allowShellToPlay = true;
                fadingIn = true;
                if (!oceanSource.isPlaying)
                    oceanSource.Play();
                // A paused clip resumes with UnPause if it started during this grab, otherwise
                // Play starts it from the timeSamples set on grab; a clip that already ended
                // (skipOnDrop) is not replayed.
                if(shellPaused)
                {
                    shellPaused = false;
                    if (hasStartedPlaying)
                        shellSource.UnPause();
                    else
                        shellSource.Play();
                }
                else if(!skipOnDrop && !shellSource.isPlaying)
                {
                    shellSource.Play();
                }
                hasStartedPlaying = true;
            }
        }
        else
        {
            allowShellToPlay = false;
            fadingOut = true;
            // The fade-out starts from the ocean's current level, which may lie anywhere between
            // its minimum and maximum.
            oceanStartVolume = oceanSource.volume;

            elizaManagerReference.SetAllowElizaToContinue(true);
        }
    }
}
