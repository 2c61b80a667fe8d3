/*
 * Runs an end-of-game scene as a state machine inside one long coroutine: an optional reboot text
 * sequence, a countdown to a deadline, a pupil that opens when the deadline passes, then a
 * scripted tea scene with dialogue, a scone and a sugar cube, after which the headset is removed.
 * The deadline is a wall-clock DateTime set 52 minutes 47 seconds after start. It is saved through
 * PersistentDataManager, so leaving and re-entering the scene keeps it. Update runs alongside the
 * coroutine only to steer the character's eyes toward the buddy object while it is held. The
 * public Subtract and Skip methods move the deadline, and the countdown loop reads it each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class HRMurder : SceneBehaviorManager
{
    /// <summary>
    /// Singleton reference set in Awake; a second instance throws instead of replacing it.
    /// </summary>
    public static HRMurder instance;

    /// <summary>
    /// Maps pupil opening progress from 0 to 1 onto the blend between the pupil's original scale
    /// and 18x18.
    /// </summary>
    [SerializeField]
    AnimationCurve holeOpen;
    /// <summary>
    /// Maps fake hole shrinking progress onto the blend toward a scale of 0.1.
    /// </summary>
    [SerializeField]
    AnimationCurve holeClose;

    [Header("Chaz References")]
    [SerializeField]
    VVRDialogueSource chazDialogue;
    [SerializeField]
    ChazController chazController;

    [Header("Dark Room Refs")]
    [SerializeField]
    GameObject darkRoom;
    [SerializeField]
    GameObject pupil;
    [SerializeField]
    GameObject frontPanel;
    [SerializeField]
    GameObject fakeDarkRoom;
    [SerializeField]
    GameObject fakeHole;
    [SerializeField]
    GvrAudioSource startupSound;
    [SerializeField]
    GvrAudioSource pupilOpenSound;

    [Header("Startup Sequence")]
    [SerializeField]
    GvrAudioSource rebootSound;
    [SerializeField]
    TextMesh textSequence1;
    [SerializeField]
    TextMesh textSequence2;
    /// <summary>
    /// Authored contents of the two text meshes, captured before the meshes are cleared so the
    /// coroutine can type them out character by character.
    /// </summary>
    string sequence1String;
    string sequence2String;

    [Header("Countdown")]
    [SerializeField]
    GameObject countdownText;

    [Header("Tea Party")]
    [SerializeField]
    ObjectTrigger teaTrigger;
    [SerializeField]
    VVRDialogueSource chazSource;
    [SerializeField]
    ObjectBase sugar;
    [SerializeField]
    GameObject scone;
    [SerializeField]
    ObjectBase buddy;

    [Header("Misc")]
    [SerializeField]
    ElevatorEnvironments envSwitcher;
    [SerializeField]
    ElizaEnvironmentProperties toSwitch;
    [SerializeField]
    ObjectTrigger outsideTrigger;
    [SerializeField]
    GvrAudioSource outsideMusic;

    /// <summary>
    /// The coroutine plays these in order and uses indices 0 to 4, so at least five entries are
    /// needed.
    /// </summary>
    [SerializeField]
    [Header("Dialogue")]
    NPCDialogueClip [] endDialogue;

    /// <summary>
    /// Pupil progress advances each frame by deltaTime divided by this, so the opening takes this
    /// many seconds.
    /// </summary>
    [Header("Tweakables")]
    [SerializeField]
    float holeOpenTime = 4;
    [SerializeField]
    float holeCloseTime = 1;

    [Header("Tea Curves")]
    System.DateTime timeAtStart;
    /// <summary>
    /// Wall-clock deadline for the countdown; every timer method here reads or moves it.
    /// </summary>
    public System.DateTime timeToEnd;

    /// <summary>
    /// Seconds to wait for the sugar cube to be grabbed before the scene ends anyway.
    /// </summary>
    [SerializeField]
    float forceQuitDelay = 13;

    /// <summary>
    /// Selects which while loop of HRMurderCoroutine is active; each loop runs until it changes
    /// this, and the loops follow in the order intro, holeOpen, outside, chazDoneTalking.
    /// </summary>
    HRMurderState currentState;

    bool portholeOpened;
    /// <summary>
    /// True only when no deadline was stored yet; it gates the reboot text sequence.
    /// </summary>
    bool firstTimeInScene;

    /// <summary>
    /// While set, the countdown loop moves the deadline to one minute from now every frame, so the
    /// display holds near one minute.
    /// </summary>
    [HideInInspector]
    public bool skipTimer;

    /// <summary>
    /// Remaining time, written by tickClock each countdown frame and set to 0:00:00 once the
    /// deadline passes.
    /// </summary>
    [HideInInspector]
    public string timeString;

    [HideInInspector]
    public bool murderSceneComplete;

    /// <summary>
    /// Set by raiseScone while the scones are raised; the main coroutine waits on it before going
    /// on.
    /// </summary>
    bool holdingScones;
    bool pickedUpScone;

    /// <summary>
    /// Holds whether the buddy was grabbed last frame, so EyeLookAt is called only when the grab
    /// state changes and not every frame.
    /// </summary>
    bool pickingUpBuddy;

    private void Awake()
    {

        if (instance != null)
        {
            throw new UnityException("Only one instance of HRMurder in a scene is allowed.");
        }

        instance = this;

        // Provisional deadline: a start at 12:00:00 gives 12:52:47. Scene activation can replace
        // it.
        timeAtStart = System.DateTime.Now;
        timeToEnd = timeAtStart;

        timeToEnd = timeToEnd.AddMinutes(52);
        timeToEnd = timeToEnd.AddSeconds(47);
    }

    void Update()
    {
        if (buddy.isGrabbed) 
        {
            // On a fresh grab the eyes follow the buddy; on release they go back to the camera.
            if (!pickingUpBuddy)
            {
                pickingUpBuddy = true;
                chazController.EyeLookAt(buddy.transform);
            }
        }
        else
        {
            if (pickingUpBuddy)
            {
                pickingUpBuddy = false;
                chazController.EyeLookAt(Camera.main.transform);
            }
        }
    }

    /// <summary>
    /// Sets the deadline to one minute from now, which can shorten or lengthen the countdown
    /// depending on the time left.
    /// </summary>
    public void SkipToOneMoreMinute()
    {
        timeToEnd = System.DateTime.Now.AddMinutes(1);
    }

    public override void OnSceneDeactivated()
    {
        // Saves the current deadline so that OnSceneActivated can restore it on the next
        // activation.
        PersistentDataManager.OverwriteEndGameTimerStart(timeToEnd);
    }

    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();

        // Unloads every other scene before the ending starts.
        EagerScenes.instance.DestroyAllScenesExcept(SceneNames.VVR_ENDING_MURDER.ToString());

        currentState = HRMurderState.intro;

        timeAtStart = System.DateTime.Now;
        timeToEnd = timeAtStart;

        timeToEnd = timeToEnd.AddMinutes(52);
        timeToEnd = timeToEnd.AddSeconds(47);


        // An unset stored value, the default DateTime, means a first visit. Only then is the fresh
        // deadline saved and the reboot sequence enabled; otherwise the stored deadline survives.
        if (PersistentDataManager.GetGetEndGameTimerStart() == default(System.DateTime)) 
        {
            PersistentDataManager.OverwriteEndGameTimerStart(timeToEnd);
            firstTimeInScene = true;
        }
            

        // Kept hidden until the coroutine reveals them after its first wait.
        textSequence1.gameObject.SetActive(false);
        textSequence2.gameObject.SetActive(false);

        // Store text
        sequence1String = textSequence1.text;
        sequence2String = textSequence2.text;

        // Clear text sequences
        textSequence1.text  = string.Empty;
        textSequence2.text  = string.Empty;

        // Started last, so the strings it types out have already been captured and cleared.
        GlobalCoroutineContainer.AddThread(HRMurderCoroutine(), this);
    }

    protected override void OnSceneActivated()
    {
        base.OnSceneActivated();
        // Replaces the local deadline with the saved one, so time spent outside the scene still
        // counts against the countdown.
        timeToEnd = PersistentDataManager.GetGetEndGameTimerStart();
    }

    /// <summary>
    /// Lifts the scone group 0.3 units over about one second. It then waits up to wait seconds for
    /// any child scone to be grabbed and lowers the group back.
    /// </summary>
    IEnumerator raiseScone(float wait)
    {
        holdingScones = true;
        chazController.EyeLookAt(scone.transform);

        ObjectBase[] scones = scone.GetComponentsInChildren<ObjectBase>();

        for (int i = 0; i < scones.Length; i++)
        {
            // The scones can be grabbed from this point on.
            scones[i].ungrabbable = false;
        }

        Vector3 targetSconePos = scone.transform.position;
        targetSconePos.y += 0.3f;
        float sequenceT = 0;

        while (sequenceT < 1) 
        {
            sequenceT += Time.deltaTime / 1;
            // Each frame slerps from the current position with a growing t, so the motion eases in
            // and lands on the target once t reaches 1.
            scone.transform.position = Vector3.Slerp(scone.transform.position, targetSconePos, sequenceT);

            yield return null;
        }

        float timer = 0;
        while (!pickedUpScone && timer < wait) 
        {
            timer += Time.deltaTime;

            for (int i = 0; i < scones.Length; i++)
            {
                if (scones[i].isGrabbed) 
                {
                    chazController.EyeLookAt(scones[i].transform);
                    pickedUpScone = true;
                }
            }

            yield return null;
        }

        // Cleared before lowering starts, so the main coroutine resumes while the scones are still
        // moving down.
        holdingScones = false;

        sequenceT = 0;

        

        // Undoing the 0.3 lift returns the group to its starting height.
        targetSconePos.y -= 0.3f;

        while (sequenceT < 1)
        {
            sequenceT += Time.deltaTime / 1;
            scone.transform.position = Vector3.Slerp(scone.transform.position, targetSconePos, sequenceT);

            yield return null;
        }

        chazController.EyeLookAt(Camera.main.transform);

    }

    /// <summary>
    /// Lifts the sugar cube 0.3 units over about one second and leaves it hovering so it can be
    /// grabbed.
    /// </summary>
    IEnumerator raiseSugar()
    {
        sugar.ungrabbable = false;

        chazController.EyeLookAt(sugar.transform);

        Rigidbody sugarRb = sugar.GetComponent<Rigidbody>();
        // Kinematic so that physics does not fight the scripted lift.
        sugarRb.isKinematic = true;

        Vector3 targetSugarPos = sugar.transform.position;
        targetSugarPos.y += 0.3f;
        float sequenceT = 0;

        while (sequenceT < 1)
        {
            sequenceT += Time.deltaTime / 1;
            sugar.transform.position = Vector3.Slerp(sugar.transform.position, targetSugarPos, sequenceT);

            yield return null;
        }

        // With gravity off, the cube does not fall when the main coroutine later makes it
        // non-kinematic on a grab.
        sugarRb.useGravity = false;
    }

    /// <summary>
    /// Runs the scene as a series of while loops keyed on currentState. Each loop yields every
    /// frame, and the next one starts only after the previous loop sets a new state.
    /// </summary>
    IEnumerator HRMurderCoroutine()
    {
        if (firstTimeInScene)
        {
            // Reboot sequence: a 3 s pause, both texts shown with the reboot sound, 3 s more, then
            // the typed reveals.
            countdownText.gameObject.SetActive(false);
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(3, this);

            textSequence1.gameObject.SetActive(true);
            textSequence2.gameObject.SetActive(true);

            rebootSound.Play();

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(3, this);

            int sequenceIndex = 0;
            float sequenceTime = 1.5f;
            float sequenceCount = 0;

            while (sequenceCount < sequenceTime)
            {
                sequenceCount += Time.deltaTime;
                // The number of characters shown grows with elapsed time. For a 21-character
                // string at 0.75 of 1.5 s, floor(20 * 0.5) = 10 characters appear.
                sequenceIndex = Mathf.FloorToInt((sequence1String.Length - 1) * Mathf.Clamp01(sequenceCount / sequenceTime));
                textSequence1.text = sequence1String.Substring(0, sequenceIndex);

                yield return null;
            }

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(2, this);
            textSequence1.gameObject.SetActive(false);

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

            sequenceIndex = 0;
            // The second text types out over 6 seconds instead of 1.5.
            sequenceTime = 6f;
            sequenceCount = 0;

            while (sequenceCount < sequenceTime)
            {
                sequenceCount += Time.deltaTime;
                sequenceIndex = Mathf.FloorToInt((sequence2String.Length - 1) * Mathf.Clamp01(sequenceCount / sequenceTime));
                textSequence2.text = sequence2String.Substring(0, sequenceIndex);

                yield return null;
            }

            // The deadline is reset and saved only after the reboot text finishes, so the full
            // 52:47 starts from here.
            timeAtStart = System.DateTime.Now;
            timeToEnd = timeAtStart;

            timeToEnd = timeToEnd.AddMinutes(52);
            timeToEnd = timeToEnd.AddSeconds(47);

            PersistentDataManager.OverwriteEndGameTimerStart(timeToEnd);
        }

        // Reached on every activation while the state is still intro, so the countdown and the
        // full second text appear even when the reboot sequence was skipped.
        if (currentState == HRMurderState.intro)
        {
            textSequence2.GetComponent<VVRConsumable>().unconsumable = false;
            countdownText.gameObject.SetActive(true);
            textSequence2.text = sequence2String;
            

            if (textSequence2 != null)
            {
                textSequence2.gameObject.SetActive(true);
            }
        }

        // Start ticking clock
        while (currentState ==  HRMurderState.intro)
        {
            if (skipTimer) 
            {
                timeToEnd = System.DateTime.Now.AddMinutes(1);
            }

            // Once the deadline passes, the clock displays are hidden. After 2 s the pupil opens,
            // then control passes to the holeOpen state.
            if (checkTime())
            {
                timeString = "0:00:00";

                startupSound.Play();
                countdownText.gameObject.SetActive(false);

                if (textSequence2 != null)
                {
                    textSequence2.gameObject.SetActive(false);
                }

                textSequence1.gameObject.SetActive(false);

                yield return GlobalCoroutineContainer.SafeWaitForSeconds(2, this);
                pupilOpenSound.Play();
                frontPanel.SetActive(false);

                float sequenceT = 0;

                Vector3 origScale = pupil.transform.localScale;
                // The pupil grows from its original scale to 18 by 18 in x and y. Its blend at
                // each frame is the holeOpen curve's value at sequenceT.
                Vector3 targetScale = new Vector3(18, 18, 1);

                outsideMusic.Play();

                while (!portholeOpened)
                {
                    sequenceT += Time.deltaTime / holeOpenTime;
                    pupil.transform.localScale = Vector3.Lerp(origScale, targetScale, holeOpen.Evaluate(sequenceT));

                    if (sequenceT >= 1)
                    {
                        portholeOpened = true;
                    }

                    yield return null;
                }

                currentState = HRMurderState.holeOpen;
            }
            else 
            {
                // Otherwise only the display string is refreshed, and the deadline is checked
                // again next frame.
                tickClock();

            }
            
            yield return null;
        }

        // Makes the first clip start only once, though the holeOpen loop body can run many times.
        bool hasSpoken = false;
        // 1st phase
        while (currentState == HRMurderState.holeOpen)
        {
            bool portholeClosed = false;
            Vector3 origScale = fakeHole.transform.localScale;
            Vector3 targetScale = new Vector3(0.1f, 0.1f, origScale.z);

            Vector3 screenPoint = Camera.main.WorldToViewportPoint(fakeHole.transform.position);
            // The hole counts as visible only if it is in front of the camera (z > 0) and inside
            // the 0 to 1 viewport square on both axes.
            bool holeOnScreen = screenPoint.z > 0 && screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1;


            float sequenceT = 0;

            if (!hasSpoken)
            {
                chazController.EyeLookAt(Camera.main.transform);
                chazDialogue.PlayClip(endDialogue[0]);
                hasSpoken = true;
            }

            // While the first clip plays, entering outsideTrigger switches to outside at once and
            // swaps the dark room for its fake copy. If the fake hole is in view, it shrinks to
            // 0.1 over holeCloseTime.
            while (chazDialogue.isPlaying)
            {
                if (outsideTrigger.playerInside) 
                {
                    currentState = HRMurderState.outside;

                    darkRoom.SetActive(false);
                    fakeDarkRoom.SetActive(true);

                    origScale = fakeHole.transform.localScale;
                    targetScale = new Vector3(0.1f, 0.1f, origScale.z);

                    sequenceT = 0;
                    screenPoint = Camera.main.WorldToViewportPoint(fakeHole.transform.position);
                    holeOnScreen = screenPoint.z > 0 && screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1;

                    // holeOnScreen is sampled once before this loop, so a hole out of view is left
                    // at full size rather than shrunk.
                    while (!portholeClosed && holeOnScreen)
                    {
                        sequenceT += Time.deltaTime / holeCloseTime;
                        fakeHole.transform.localScale = Vector3.Lerp(origScale, targetScale, holeClose.Evaluate(sequenceT));

                        if (sequenceT >= 1)
                        {
                            fakeHole.SetActive(false);
                            portholeClosed = true;
                        }

                        yield return null;
                    }
                }
                yield return null;
            }

            // The same switch happens if the player leaves only after the clip has ended.
            if (outsideTrigger.playerInside)
            {
                currentState = HRMurderState.outside;
                darkRoom.SetActive(false);
                fakeDarkRoom.SetActive(true);
            }

            yield return null;
        }
        
        // Outside
        while (currentState == HRMurderState.outside) 
        {
            bool portholeClosed = false;
            Vector3 origScale = fakeHole.transform.localScale;
            Vector3 targetScale = new Vector3(0.1f, 0.1f, origScale.z);

            Vector3 screenPoint = Camera.main.WorldToViewportPoint(fakeHole.transform.position);
            bool holeOnScreen = screenPoint.z > 0 && screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1;

            float sequenceT = 0;

            // The tea sequence runs when the player is inside teaTrigger. It ends by setting
            // chazDoneTalking, so the outside loop does not repeat it.
            if (teaTrigger.playerInside)
            {
                yield return GlobalCoroutineContainer.SafeWaitForSeconds(1, this);
                chazDialogue.PlayClip(endDialogue[1]);
                // Each dialogue wait in this sequence also keeps shrinking the fake hole whenever
                // it comes into view, until it is closed.
                while (chazDialogue.isPlaying)
                {
                    origScale = fakeHole.transform.localScale;
                    targetScale = new Vector3(0.1f, 0.1f, origScale.z);

                    sequenceT = 0;
                    screenPoint = Camera.main.WorldToViewportPoint(fakeHole.transform.position);
                    holeOnScreen = screenPoint.z > 0 && screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1;

                    while (!portholeClosed && holeOnScreen)
                    {
                        sequenceT += Time.deltaTime / holeCloseTime;
                        fakeHole.transform.localScale = Vector3.Lerp(origScale, targetScale, holeClose.Evaluate(sequenceT));

                        if (sequenceT >= 1)
                        {
                            fakeHole.SetActive(false);
                            portholeClosed = true;
                        }

                        yield return null;
                    }
                    yield return null;
                }

                // The scone lift runs as a separate thread; this one waits on holdingScones until
                // the grab window ends.
                GlobalCoroutineContainer.AddThread(raiseScone(2), this);

                while (holdingScones) 
                {
                    yield return null;
                }

                // Clip 2 is started only if a scone was grabbed; otherwise no clip starts here.
                if (pickedUpScone) 
                {
                    chazDialogue.PlayClip(endDialogue[2]);
                }

                while (chazDialogue.isPlaying)
                {
                    origScale = fakeHole.transform.localScale;
                    targetScale = new Vector3(0.1f, 0.1f, origScale.z);

                    sequenceT = 0;
                    screenPoint = Camera.main.WorldToViewportPoint(fakeHole.transform.position);
                    holeOnScreen = screenPoint.z > 0 && screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1;

                    while (!portholeClosed && holeOnScreen)
                    {
                        sequenceT += Time.deltaTime / holeCloseTime;
                        fakeHole.transform.localScale = Vector3.Lerp(origScale, targetScale, holeClose.Evaluate(sequenceT));

                        if (sequenceT >= 1)
                        {
                            fakeHole.SetActive(false);
                            portholeClosed = true;
                        }

                        yield return null;
                    }
                    yield return null;
                }

                yield return GlobalCoroutineContainer.SafeWaitForSeconds(1, this);

                chazDialogue.PlayClip(endDialogue[3]);

                while (chazDialogue.isPlaying)
                {
                    origScale = fakeHole.transform.localScale;
                    targetScale = new Vector3(0.1f, 0.1f, origScale.z);

                    sequenceT = 0;
                    screenPoint = Camera.main.WorldToViewportPoint(fakeHole.transform.position);
                    holeOnScreen = screenPoint.z > 0 && screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1;

                    while (!portholeClosed && holeOnScreen)
                    {
                        sequenceT += Time.deltaTime / holeCloseTime;
                        fakeHole.transform.localScale = Vector3.Lerp(origScale, targetScale, holeClose.Evaluate(sequenceT));

                        if (sequenceT >= 1)
                        {
                            fakeHole.SetActive(false);
                            portholeClosed = true;
                        }

                        yield return null;
                    }
                    yield return null;
                }

                yield return GlobalCoroutineContainer.SafeWaitForSeconds(1, this);

                chazDialogue.PlayClip(endDialogue[4]);

                while (chazDialogue.isPlaying)
                {
                    origScale = fakeHole.transform.localScale;
                    targetScale = new Vector3(0.1f, 0.1f, origScale.z);

                    sequenceT = 0;
                    screenPoint = Camera.main.WorldToViewportPoint(fakeHole.transform.position);
                    holeOnScreen = screenPoint.z > 0 && screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1;

                    while (!portholeClosed && holeOnScreen)
                    {
                        sequenceT += Time.deltaTime / holeCloseTime;
                        fakeHole.transform.localScale = Vector3.Lerp(origScale, targetScale, holeClose.Evaluate(sequenceT));

                        if (sequenceT >= 1)
                        {
                            fakeHole.SetActive(false);
                            portholeClosed = true;
                        }

                        yield return null;
                    }
                    yield return null;
                }

                float timer = 0;
                // The sugar lifts in parallel while this loop waits up to forceQuitDelay seconds.
                // A grab through EagerMaster's leash ends the wait early by pushing timer past the
                // limit.
                GlobalCoroutineContainer.AddThread(raiseSugar(), this);
                while (timer < forceQuitDelay) 
                {
                    timer += Time.deltaTime;
                    // If sugar cube is grabbed, stop waiting
                    if (EagerMaster.instance.leashGrabbed == sugar) 
                    {
                        Rigidbody rb = sugar.GetComponent<Rigidbody>();
                        // Hands the cube back to physics once the player holds it.
                        rb.isKinematic = false;

                        Debug.Log("GG folks");
                        chazController.EyeLookAt(Camera.main.transform);

                        timer = forceQuitDelay + 1;
                    }

                    yield return null;
                }

                // Ends the scene: marks it complete, drops anything the Manipulator holds and
                // removes the headset.
                currentState = HRMurderState.chazDoneTalking;
                murderSceneComplete = true;
                if (Manipulator.instance.isGrabbing())
                {
                    Manipulator.instance.Drop(true);
                }
                EagerHeadsetManager.instance.RemoveHeadset();
            }

            // Outside the tea area, the fake hole still shrinks whenever it is in view.
            origScale = fakeHole.transform.localScale;
            targetScale = new Vector3(0.1f, 0.1f, origScale.z);

            sequenceT = 0;
            screenPoint = Camera.main.WorldToViewportPoint(fakeHole.transform.position);
            holeOnScreen = screenPoint.z > 0 && screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1;

            while (!portholeClosed && holeOnScreen)
            {
                sequenceT += Time.deltaTime / holeCloseTime;
                fakeHole.transform.localScale = Vector3.Lerp(origScale, targetScale, holeClose.Evaluate(sequenceT));

                if (sequenceT >= 1)
                {
                    fakeHole.SetActive(false);
                    portholeClosed = true;
                }

                yield return null;
            }

            yield return null;
        }

        // Parks the coroutine, one frame at a time, while the state stays chazDoneTalking.
        while (currentState == HRMurderState.chazDoneTalking) 
        {
            // See it through to the end!
            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// Formats the time left as 0:MM:SS, adding a leading zero to minutes or seconds under 10. For
    /// example, 7 min 5 s gives 0:07:05 and 52 min 47 s gives 0:52:47. The hours part of the
    /// difference is not printed.
    /// </summary>
    void tickClock() 
    {
        System.TimeSpan difference = timeToEnd - System.DateTime.Now;

        if (difference.Minutes >= 10 && difference.Seconds >= 10)
        {
            timeString = "0:" + difference.Minutes + ":" + difference.Seconds;
        }
        else if (difference.Minutes < 10 && difference.Seconds >= 10)
        {
            timeString = "0:0" + difference.Minutes + ":" + difference.Seconds;
        }
        else if (difference.Minutes >= 10 && difference.Seconds < 10)
        {
            timeString = "0:" + difference.Minutes + ":0" + difference.Seconds;
        }
        else if (difference.Minutes < 10 && difference.Seconds < 10)
        {
            timeString = "0:0" + difference.Minutes + ":0" + difference.Seconds;
        }
    }

    /// <summary>
    /// True only once the current time is strictly later than the deadline.
    /// </summary>
    bool checkTime()
    {
        if (System.DateTime.Compare(System.DateTime.Now, timeToEnd) > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each Subtract method moves the deadline earlier by its amount. With 30:00 left,
    /// SubtractMinutesByTen leaves 20:00.
    /// </summary>
    public void SubtractMinutesByTen()
    {
        timeToEnd = timeToEnd.AddMinutes(-10);
    }
    public void SubtractMinutesByOne()
    {
        timeToEnd = timeToEnd.AddMinutes(-1);
    }
    public void SubtractSecondsByTen()
    {
        timeToEnd = timeToEnd.AddSeconds(-10);
    }
    public void SubtractSecondsByOne()
    {
        timeToEnd = timeToEnd.AddSeconds(-1);
    }

}
