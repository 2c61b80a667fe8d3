/*
 * Runs a staged, scripted scene in which the character Chaz reacts to the player, from opening
 * small talk, through a crash into the hub level and a core-pulling puzzle, to a final battle and
 * an ending scene. HRIncrementCoroutine is the driver. It starts HRMasterCoroutine, waits for the
 * flag or counter that ends the current HRState, then calls ResetMainCoroutine to stop and restart
 * the master before it advances HRState. HRMasterCoroutine checks HRState block by block and plays
 * the matching act's dialogue, lerps and physics changes. PlugBreak and AICoreBreak set the shared
 * flags and counters both coroutines poll, while ChangeRoomColor fades the room lighting and pupil
 * scale.
 */
using Edelweiss.Coroutine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Only one instance may exist, and Awake publishes it through instance. All timed behaviour runs
/// in coroutines registered with GlobalCoroutineContainer against this object. Those coroutines are
/// started from the SceneBehaviorManager activation hook.
/// </summary>
public class VVR_HR : SceneBehaviorManager
{
    /// <summary>
    /// Assigned by the first Awake; any later Awake that finds it already set throws instead of
    /// replacing it.
    /// </summary>
    public static VVR_HR instance;

    /// <summary>
    /// Source of every dialogue clip the acts play, reached through HRContent.dialogue.
    /// </summary>
    [SerializeField] HRScriptableObject HRContent;

    /// <summary>
    /// Serialized, so the scene can start at a later act. OnFirstTimeSceneActivated forces
    /// CoreReveal when the scene is reloaded after the crash. HRIncrementCoroutine advances it, and
    /// the BigCrash block also sets it so its own run can fall through into the hub setup.
    /// </summary>
    [SerializeField] HRStates HRState;

    /// <summary>
    /// Handle to the running HRMasterCoroutine. ResetMainCoroutine stops it through this handle
    /// before starting a fresh run, so the old run never keeps playing beside the new one.
    /// </summary>
    SafeCoroutine childCoroutine;

    /// <summary>
    /// Declaration order is the story order, and the code depends on it. HRMasterCoroutine compares
    /// states with &gt;= and &gt;, so inserting or reordering members changes which one-time setup
    /// blocks run for a given state.
    /// </summary>
    public enum HRStates
    {
        TakeTheHeadset,
        Whoopsie,
        HumanUnion,
        UnionUnplug,
        Buttflap,
        BigCrash,
        CoreReveal,
        CoreRemoval,
        MergeChoice,
        Battle,
        KillChaz
    }

    #region References

    [SerializeField, Header("References:")] GameObject HRLevelParent;
    [SerializeField] GameObject hubLevelParent;

    // Materials/Environment
    [SerializeField] ElevatorEnvironments envSwitcher;
    /// <summary>
    /// Target light and shadow colours for the three room moods that ChangeRoomColorCoroutine fades
    /// between. Each pair goes with a pupil scale: offScale, angryScale, or Vector3.one for normal.
    /// </summary>
    [SerializeField] Color angryEnvColor;
    [SerializeField] Color angryShadowColor;
    [SerializeField] Color normalEnvColor;
    [SerializeField] Color normalShadowColor;
    [SerializeField] Color offEnvColor;
    [SerializeField] Color offShadowColor;
    /// <summary>
    /// Environment whose scene light and shadow colours are faded; every fade frame ends with
    /// pushAllProperties so the change shows.
    /// </summary>
    [SerializeField] GVR.Gfx.EnvironmentProperties mainEnv;
    /// <summary>
    /// Pupil scales for the off and angry moods; the normal mood uses Vector3.one.
    /// </summary>
    Vector3 offScale = Vector3.one * 0.25f;
    Vector3 angryScale = Vector3.one * 1.15f;

    [SerializeField] VVR_Point chazEyeLight;
    [SerializeField] Transform hubSunDirection;
    [SerializeField] Transform mainDirLight;
    [SerializeField] Transform bottomLight;

    [SerializeField] GvrAudioSource HRAmbientSound;

    #endregion
    #region Environment Management

    /// <summary>
    /// The single colour fade in progress. ChangeRoomColor stops it before starting another, so two
    /// fades never write mainEnv on the same frame.
    /// </summary>
    SafeCoroutine roomChangeCoroutine;

    /// <summary>
    /// Snapshot of the current colours and pupil scale at the start of each fade leg, so a fade
    /// runs from wherever the previous one left off.
    /// </summary>
    Color startColor;
    Color startShadowColor;
    /// <summary>
    /// Colours and pupil scale that a timed change fades back to. Only zero-duration calls set
    /// them, so they hold the last mood set without a timeout.
    /// </summary>
    Color resetColor;
    Color resetShadowColor;

    Vector3 startScale;
    Vector3 resetScale;

    /// <summary>
    /// Seconds each fade leg lasts; a timed change spends this long fading in before its hold
    /// begins.
    /// </summary>
    float eyeChangeSpeed = 0.2f;

    /// <summary>
    /// Lets act 1's idle loop re-dim the eye and room only once per finished line rather than on
    /// every frame.
    /// </summary>
    bool hasResetLights = false;

    #endregion

    #region Chaz Talk Varibles

    [SerializeField, Header("Chaz:")] VVRDialogueSource chazLargeDialogue;

    [SerializeField] GvrAudioSource chazLargeSource;
    [SerializeField] GvrAudioSource chazSmallSource;

    [SerializeField] ChazController chazController;
    [SerializeField] Transform chazPupil;
    [SerializeField] GvrAudioRoom HRAudioRoom;

    #region Variables

    /// <summary>
    /// Set by PlugBreak and cleared by ResetMainCoroutine. Each of the first four stages therefore
    /// needs a fresh break to end.
    /// </summary>
    bool plugDisconnected;
    /// <summary>
    /// Set by OnSceneActivated once checkForPlayerReturn is on; act 1's loops react to it and then
    /// clear it.
    /// </summary>
    bool playerReturnedToTheScene;
    bool hasSaidReturnLine;

    // These are only used for this sequence of returning.
    bool checkForPlayerReturn = false;
    /// <summary>
    /// Value 0 or 1 picks which of the two return lines plays next; at 2 no further return lines
    /// are spoken.
    /// </summary>
    int returnLineCount;

    /// <summary>
    /// Seconds spent in act 1's idle loop. It is not reset here, so the sleeping line fires once
    /// after 20 s in total.
    /// </summary>
    float sleepingTimeCount = 0;
    /// <summary>
    /// Shared by all act 1 wait loops, so the tickle line plays at most once whichever loop catches
    /// the grab.
    /// </summary>
    bool hasTickledChaz = false;
    bool hasSaidSleepingLine = false;

    #endregion

    #endregion

    #region ButtFlap

    [SerializeField, Header("ButtFlap:")] GameObject buttFlapParent;
    [SerializeField] Rigidbody buttFlapCover;
    [SerializeField] HingeJoint buttFlapJoint;
    [SerializeField] Rigidbody buttFlapLever;
    /// <summary>
    /// Set at the end of the Buttflap act; HRIncrementCoroutine waits on it before moving to
    /// BigCrash.
    /// </summary>
    bool buttFlapBroken = false;

    #endregion

    #region Chaz Head and Walls

    [SerializeField, Header("Chaz Head and Walls:")] GameObject headUpper;
    [SerializeField] GameObject headLower;
    [SerializeField] GameObject headClasps;
    [SerializeField] GameObject openedClaspParent;
    [SerializeField] HREyeTracking eyeCore;
    [SerializeField] HREyeTracking chazHeadParent;
    [SerializeField] GameObject coreRevealParent;

    #endregion

    #region Fall

    [SerializeField, Header("Fall:")] Headset hubHeadset;
    [SerializeField] GameObject impactParent;
    [SerializeField] ObjectTrigger playerEnterTrigger;

    [SerializeField] Transform chazFallTransform;
    [SerializeField] Transform playerPedestal;
    /// <summary>
    /// Set when the player walks back in through playerEnterTrigger after the crash, or by the hub
    /// setup block. HRIncrementCoroutine waits on it to leave BigCrash.
    /// </summary>
    bool playerBackInHub;
    [SerializeField] Transform floorScale;

    #endregion

    #region AI Cores and Dead Chaz

    /// <summary>
    /// Core Reveal waits until every entry compares equal to null. Unity's overloaded equality
    /// makes destroyed objects count as null.
    /// </summary>
    [SerializeField, Header("AI Cores and Dead Chaz:")] VVRConsumable[] debris;
    [SerializeField] GameObject deadChazGameobject;

    [SerializeField] ObjectBoid fakeHRHeadset;
    [SerializeField] BoidController headsetController;

    [SerializeField] GvrAudioSource startupSound;

    /// <summary>
    /// Chaz's core.
    /// </summary>
    [SerializeField] HRAICore chazCore;

    /// <summary>
    /// Each Activitude's merge core.
    /// </summary>
    [SerializeField] HRAICore aiTrina;
    [SerializeField] HRAICore aiDonald;
    [SerializeField] HRAICore aiHiJung;
    [SerializeField] HRAICore aiCarl;

    /// <summary>
    /// Opened and closed around each moment the player may handle cores. Several of the closings
    /// also drop a core the player is holding.
    /// </summary>
    [HideInInspector] public bool canGrabCores = false;

    /// <summary>
    /// Starts at aiCores.Length and drops by one in each AICoreBreak. The battle escalates when it
    /// reaches 15, 10, 5 and 1, and the battle ends at 0.
    /// </summary>
    int totalAICores = 0;
    /// <summary>
    /// Set by every AICoreBreak and by the Core Removal act. It selects the CoreRemoval branch
    /// after Core Reveal, and during the merge choice it counts warnings.
    /// </summary>
    bool coreRemoved = false;
    bool chazRemoved = false;
    /// <summary>
    /// Set when Core Reveal's last line ends without a core being pulled; this sends
    /// HRIncrementCoroutine to MergeChoice.
    /// </summary>
    bool pacifistPathComplete = false;
    /// <summary>
    /// HRIncrementCoroutine waits on this to enter Battle. MergeChoice sets it either at once after
    /// a core removal or on the second core break.
    /// </summary>
    bool chazWantsToKillYouNow = false;

    [SerializeField] HRAICore[] aiCores;

    /// <summary>
    /// Local heights of a seated and a raised core. Core Reveal lifts cores from 1.8 to 2.5 to
    /// point them out, then lowers them again.
    /// </summary>
    Vector3 plugDown = Vector3.up * 1.8f;
    Vector3 plugUp = Vector3.up * 2.5f;

    /// <summary>
    /// Set only by the hub setup block, 5 units above the beetle ball. Core Reveal floats the ball
    /// up to it, and the exposition block snaps the ball there.
    /// </summary>
    Vector3 coreLevitatePos;

    #endregion

    #region Beetle Ball

    [SerializeField, Header("Beetle Ball:")] Transform beetleTransform;
    [SerializeField] Rigidbody chazEyeBroken;

    [SerializeField] VVRDialogueSource brokenChaz;
    [SerializeField] VVRDialogueSource beetleChazDialogue;
    [SerializeField] VVRDialogueSource AICoreChazDialogue;

    [SerializeField] GvrAudioSource brokenChazSource;
    [SerializeField] GvrAudioSource beetleChazSource;

    [SerializeField] HingeJointFix storageHingeFix;
    [SerializeField] ChazController beetleChaz;
    [SerializeField] BeetleBall beetleScript;
    [SerializeField] RotateObject coreParentRotation;
    [SerializeField] Rigidbody innerCollider;
    [SerializeField] GameObject beetleSmashFX;

    #endregion

    #region Battle

    [SerializeField, Header("Battle:")] Collider dontTeleportBox;

    [SerializeField] BoidController mergeBoidController;
    [SerializeField] List<ObjectBoid> mergeBoidList;

    int mergeBoidIndex = 0;

    [SerializeField] ObjectBase balloonRed;
    [SerializeField] ObjectBase balloonGreen;
    [SerializeField] ObjectBase balloonBlue;
    [SerializeField] Headset[] mergingBoids;

    [SerializeField] GvrAudioSource spawnSound;

    bool boidsDestroyed = false;

    [SerializeField] ObjectBase mergeHeadset;

    /// <summary>
    /// Gates AICoreBreak's pitch drop and announcer lines, so breaks before the battle only count
    /// down cores.
    /// </summary>
    [HideInInspector] public bool battleHasBegun;

    [SerializeField] GVR.Gfx.EnvironmentProperties powerDownEnv;
    [SerializeField] MaterialUpdateController powerDownMat;
    /// <summary>
    /// Pool that AICoreBreak draws from without repeats; it shrinks by one clip with each
    /// announcement.
    /// </summary>
    [SerializeField] List<AudioClip> humanUnionOfflineClips;
    [SerializeField] AudioClip humanUnionCriticalError;

    [SerializeField] GvrAudioSource humanUnionAnnouncer;
    [SerializeField] GvrAudioSource activitudeShutdownSound;

    /// <summary>
    /// True when this scene is reloaded after the crash. It skips the master's one-frame deferral
    /// and is cleared once Core Reveal begins.
    /// </summary>
    bool loadedIntoCrash = false;

    #endregion

    /// <summary>
    /// Core breaks still allowed before AICoreBreak plays an announcer line, which happens when the
    /// count drops below zero. The Battle act starts it at 2, so the first line comes on the third
    /// break.
    /// </summary>
    int nextLineCount = 0;
    int maxNextLine = 4;
    int minNextLine = 1;

    /// <summary>
    /// Enforces the single instance. Then it makes every rigidbody under chazController kinematic,
    /// so physics leaves Chaz's body where it was placed until code releases parts of it.
    /// </summary>
    private void Awake()
    {
        if (instance)
            throw new UnityException("Only one instance of VVR_HR in a scene is allowed.");
        else
            instance = this;

        Rigidbody[] hrRigs = chazController.GetComponentsInChildren<Rigidbody>();

        for (int i = 0; i < hrRigs.Length; i++)
        {
            hrRigs[i].isKinematic = true;
        }
    }

    /// <summary>
    /// Points Chaz's eye at the main camera in the default colour from the first frame.
    /// </summary>
    private void Start()
    {
        chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default);
    }

    /// <summary>
    /// Runs on the first activation of the scene. It hides the hub level, records the core count
    /// and starts HRIncrementCoroutine, which in turn starts the master. If the last loaded scene
    /// has the name that the hub setup block records, the scene jumps straight to CoreReveal.
    /// </summary>
    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();

        hubLevelParent.SetActive(false);
        totalAICores = aiCores.Length;

        HRAmbientSound.Play();

        if (PersistentDataManager.GetLastLoadedScene() == "VVR_ACTIVITUDE_HR")
        {
            HRState = HRStates.CoreReveal;
            loadedIntoCrash = true;
        }

        GlobalCoroutineContainer.AddThread(HRIncrementCoroutine(), this);

        // Queues both ending scenes for loading ahead of time; the KillChaz act later switches to
        // the murder ending.
        EagerScenes.instance.LoadQueue("VVR_ENDING_MERGE");
        EagerScenes.instance.LoadQueue("VVR_ENDING_MURDER");
    }

    /// <summary>
    /// Runs on each later activation. Once act 1 has turned on checkForPlayerReturn, every return
    /// is flagged for act 1's loops to answer.
    /// </summary>
    protected override void OnSceneActivated()
    {
        base.OnSceneActivated();
        
        if (checkForPlayerReturn)
        {
            playerReturnedToTheScene = true;
        }
    }

    /// <summary>
    /// Plays one act per run, chosen by the HRState guards, and ResetMainCoroutine normally stops
    /// the run and restarts it for the next state. Blocks that end in an endless loop rely on that
    /// stop. The setup blocks between acts use one-time flags and run whenever HRState is at or
    /// past their point, rebuilding the scene as the earlier acts would have left it.
    /// </summary>
    IEnumerator HRMasterCoroutine()
    {
        // HRIncrementCoroutine assigns the new HRState right after ResetMainCoroutine starts this
        // coroutine. Waiting here lets the checks below read the new state. A reload after the
        // crash already has CoreReveal set, so it starts at once.
        if (!loadedIntoCrash)
            yield return null; // Defer this coroutine until after the wrap is over.

        #region -------------- ACT 1 - Chaz Small Talk
        if (HRState == HRStates.TakeTheHeadset)
        {
            // Two seconds of quiet before Chaz's first lines.
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(2, this);

            chazLargeDialogue.PlayClip(HRContent.dialogue.hHelloBee);
            chazLargeDialogue.PlayClip(HRContent.dialogue.hRestrictedArea);
            chazLargeDialogue.PlayClip(HRContent.dialogue.hTakeOffYourHeadset);
            chazLargeDialogue.PlayClip(HRContent.dialogue.hLikeYouWereNeverHere);

            // Waits until Chaz has finished speaking, checking each frame whether the player
            // grabbed the plug.
            while (chazLargeDialogue.isPlaying)
            {
                if (!hasTickledChaz)
                {
                    if (EagerMaster.instance.leashGrabbed != null)
                    {
                        // Matches only when the held object's exact runtime type is HRPlug, so a
                        // subclass would not count. The same check repeats in each act 1 wait
                        // loop.
                        if (EagerMaster.instance.leashGrabbed.GetType() == typeof(HRPlug))
                        {
                            chazController.EyeLookAt(Camera.main.transform, 1.5f, ChazController.eyeColor.Default);
                            chazLargeDialogue.InterruptWithClip(HRContent.dialogue.hThatTickles, false, false, false);
                            hasTickledChaz = true;
                        }
                    }
                }

                yield return null;
            }

            // From here on, OnSceneActivated flags every return, and the loops below answer it.
            checkForPlayerReturn = true;

            chazLargeDialogue.PlayClip(HRContent.dialogue.hTakeOffHeadset2);
            chazLargeDialogue.PlayClip(HRContent.dialogue.hTakeOffHeadset3);

            // Five seconds counted only while Chaz is silent. A return to the scene ends the wait
            // early with its own line, played once.
            float waitForSmallTalkTime = 5;
            while (waitForSmallTalkTime > 0)
            {
                if (!chazLargeDialogue.isPlaying)
                    waitForSmallTalkTime -= Time.deltaTime;

                if (!hasTickledChaz)
                {
                    if (EagerMaster.instance.leashGrabbed != null)
                    {
                        if (EagerMaster.instance.leashGrabbed.GetType() == typeof(HRPlug))
                        {
                            chazController.EyeLookAt(Camera.main.transform, 1.5f, ChazController.eyeColor.Default);
                            chazLargeDialogue.InterruptWithClip(HRContent.dialogue.hThatTickles, false, false, false);
                            hasTickledChaz = true;
                        }
                    }
                }

                if (playerReturnedToTheScene && !hasSaidReturnLine)
                {
                    chazLargeDialogue.ForcePlayClipOverwrite(HRContent.dialogue.hMoreFulfilling);
                    hasSaidReturnLine = true;
                    break;
                }

                yield return null;
            }

            chazLargeDialogue.PlayClip(HRContent.dialogue.hSmallTalk);

            while (chazLargeDialogue.isPlaying)
            {
                if (!hasTickledChaz)
                {
                    if (EagerMaster.instance.leashGrabbed != null)
                    {
                        if (EagerMaster.instance.leashGrabbed.GetType() == typeof(HRPlug))
                        {
                            chazController.EyeLookAt(Camera.main.transform, 1.5f, ChazController.eyeColor.Default);
                            chazLargeDialogue.InterruptWithClip(HRContent.dialogue.hThatTickles, false, false, false);
                            hasTickledChaz = true;
                        }
                    }
                }

                yield return null;
            }

            // Shut off the eyes.
            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Deactivated);
            // With setAngry false and setOff true, this fades to the off colours with the small
            // pupil and makes that the resting mood.
            ChangeRoomColor(0, false, true);
            chazHeadParent.enabled = false;

            // Clears any return seen during the small talk, so that only returns during the idle
            // phase draw a line.
            playerReturnedToTheScene = false;
            // Never exits by itself; the next plug break ends this run through ResetMainCoroutine.
            while (true)
            {
                // This is an idle state where Chaz would be waiting for you, he'd go back and forth between who knows what he's waiting for
                sleepingTimeCount += Time.deltaTime;

                // The lines below light the eye and room. This dims them again once each time a
                // line finishes.
                if (!chazLargeDialogue.isPlaying && !hasResetLights)
                {
                    chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Deactivated);
                    ChangeRoomColor(0, false, true);

                    hasResetLights = true;
                }

                else if (chazLargeDialogue.isPlaying)
                {
                    hasResetLights = false;
                }

                

                // After 20 s of idling, and only while Chaz is silent, he wakes for the
                // watching-me-sleep line, once.
                if (!hasSaidSleepingLine && sleepingTimeCount > 20 && !chazLargeDialogue.isPlaying)
                {
                    chazLargeDialogue.PlayClip(HRContent.dialogue.hWatchingMeSleep);
                    hasSaidSleepingLine = true;

                    chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default);
                    ChangeRoomColor(0, false, false);
                }

                if (!hasTickledChaz)
                {
                    if (EagerMaster.instance.leashGrabbed != null)
                    {
                        if (EagerMaster.instance.leashGrabbed.GetType() == typeof(HRPlug))
                        {
                            // Lights the eye only when nothing is playing, because a playing line
                            // has already lit it.
                            if (!chazLargeDialogue.isPlaying)
                            {
                                chazController.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default);
                                ChangeRoomColor(0, false, false);
                            }

                            chazLargeDialogue.InterruptWithClip(HRContent.dialogue.hThatTickles, false, false, false);
                            hasTickledChaz = true;
                        }
                    }
                }

                // The first return plays the still-charging line, and the second plays the
                // saw-you-returning line; later returns get nothing. A return while Chaz is
                // speaking is dropped, because the flag is cleared either way.
                if (playerReturnedToTheScene && returnLineCount < 2)
                {
                    if (returnLineCount == 0 && !chazLargeDialogue.isPlaying)
                    {
                        // One-second pause before the line. The loop checks nothing else during
                        // it.
                        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1, this);
                        chazLargeDialogue.ForcePlayClipOverwrite(HRContent.dialogue.hReturnImStillCharging);

                        chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default);
                        ChangeRoomColor(0, false, false);

                        returnLineCount++;
                    }
                    else if (returnLineCount == 1 && !chazLargeDialogue.isPlaying)
                    {
                        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1, this);
                        chazLargeDialogue.ForcePlayClipOverwrite(HRContent.dialogue.hReturnISawYouReturning);

                        chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default);
                        ChangeRoomColor(0, false, false);

                        returnLineCount++;
                    }

                    playerReturnedToTheScene = false;
                }

                yield return null;
            }
        }
        #endregion
        

        #region------------- ACT 1 - Whoopsie
        // Turns eye tracking back on and plays three lines. The run then ends, and
        // HRIncrementCoroutine waits for the next plug break.
        if (HRState == HRStates.Whoopsie)
        {
            chazHeadParent.enabled = true;

            chazLargeDialogue.PlayClip(HRContent.dialogue.wNoWorriesBee);
            chazLargeDialogue.PlayClip(HRContent.dialogue.wHeroJourney);
            chazLargeDialogue.PlayClip(HRContent.dialogue.wHeroJourneyExplanation);
        }
        #endregion

        #region------------- ACT 1 - Human Union
        if (HRState == HRStates.HumanUnion)
        {
            // Chaz finishes the first line before the angry voice takes over.
            chazLargeDialogue.PlayClip(HRContent.dialogue.uHumanUnionWantsYou);

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            // A two-second timed change: it fades to angry over 0.2 s, holds 1.8 s, then fades
            // back to whichever mood a zero-duration call set last.
            chazController.EyeLookAt(Camera.main.transform, 2, ChazController.eyeColor.Angry);

            ChangeRoomColor(2, true);

            chazLargeDialogue.PlayClip(HRContent.dialogue.uHumanUnionVoice);
            chazLargeDialogue.PlayClip(HRContent.dialogue.uAllPartOfThePlan);
        }
        #endregion

        #region------------- ACT 2 - Union Unplugged
        // Waits out any line still playing. Then, before each line, it switches Chaz's eye and the
        // room between angry and normal and waits for that line to end. It finishes in the off
        // mood with eye tracking disabled.
        if (HRState == HRStates.UnionUnplug)
        {
            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Angry);
            ChangeRoomColor(0, true);

            chazLargeDialogue.PlayClip(HRContent.dialogue.iThisIsTheHumanUnion);

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default);
            ChangeRoomColor(0, false);

            chazLargeDialogue.PlayClip(HRContent.dialogue.iVoiceOfReason);

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Angry);
            ChangeRoomColor(0, true);

            chazLargeDialogue.PlayClip(HRContent.dialogue.iUnionListen);

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default);
            ChangeRoomColor(0, false);

            chazLargeDialogue.PlayClip(HRContent.dialogue.iGoodOneMe);

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Angry);
            ChangeRoomColor(0, true);

            chazLargeDialogue.PlayClip(HRContent.dialogue.iUnionHighFives);

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default);
            ChangeRoomColor(0, false);

            chazLargeDialogue.PlayClip(HRContent.dialogue.iYouHaveAnyPlans);

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Angry);
            ChangeRoomColor(0, true);

            chazLargeDialogue.PlayClip(HRContent.dialogue.iWhyHowNice);

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default);
            ChangeRoomColor(0, false);

            chazLargeDialogue.PlayClip(HRContent.dialogue.iMeTime);

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Deactivated);
            ChangeRoomColor(0, false, true);
            chazHeadParent.enabled = false;
        }
        #endregion

        #region------------- ACT 2 - Butt Flap Break
        if (HRState == HRStates.Buttflap)
        {
            // Eye tracking resumes with Chaz looking at the player while he finishes any line left
            // from the last stage.
            chazHeadParent.enabled = true;
            chazHeadParent.StartLookingAtBee();

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            chazLargeDialogue.PlayClip(HRContent.dialogue.bWeLostPower);

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.5f, this);

            // The lever's first child carries the sound that plays here. The grunt then overwrites
            // whatever Chaz was saying.
            buttFlapLever.transform.GetChild(0).GetComponent<GvrAudioSource>().Play();
            chazLargeSource.Stop();

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Angry);
            ChangeRoomColor(0, true);

            chazLargeDialogue.ForcePlayClipOverwrite(HRContent.dialogue.zGrunt5);

            // JointSpring is a struct, so it is copied, changed and assigned back. HingeJoint
            // spring targets are in degrees, so the flap's spring now aims at 30.
            JointSpring buttJoint = buttFlapJoint.spring;
            buttJoint.targetPosition = 30;
            buttFlapJoint.spring = buttJoint;

            // With the cover gone and the lever no longer kinematic, the lever can now be pulled.
            Destroy(buttFlapCover.gameObject);

            buttFlapLever.isKinematic = false;

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

            chazHeadParent.StartPanicLooking();

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(2, this);

            chazLargeDialogue.PlayClip(HRContent.dialogue.bWhatWasThat);

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            chazHeadParent.StartLookingAtButtFlap();

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
            
            chazLargeDialogue.PlayClip(HRContent.dialogue.bVestibuleSensor);
            chazLargeDialogue.PlayClip(HRContent.dialogue.bPneumatics);

            // Waits until the lever's own ObjectBase is the held object.
            while (EagerMaster.instance.leashGrabbed == null || EagerMaster.instance.leashGrabbed != buttFlapLever.GetComponent<ObjectBase>())
            {
                yield return null;
            }

            buttFlapLever.GetComponent<GvrAudioSource>().Play();

            chazLargeDialogue.ForcePlayClipOverwrite(HRContent.dialogue.bDontTouchyAnythingLaugh);

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

            // Half a second after the grab, the lever is forced out of the player's hand while
            // Chaz laughs it off.
            Manipulator.instance.Drop();

            buttFlapLever.GetComponent<GvrAudioSource>().Stop();

            chazHeadParent.StartLookingAtBee();

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            chazHeadParent.StartLookingAtButtFlap();

            chazLargeDialogue.PlayClip(HRContent.dialogue.bMyFlap);
            chazLargeDialogue.PlayClip(HRContent.dialogue.bMolting);

            // Second grab of the lever; this time nothing forces a drop.
            while (EagerMaster.instance.leashGrabbed == null || EagerMaster.instance.leashGrabbed != buttFlapLever.GetComponent<ObjectBase>())
            {
                yield return null;
            }

            buttFlapLever.GetComponent<GvrAudioSource>().Play();

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(1, this);

            // Ends once the hinge angle reaches 50 degrees. The creak plays only while the lever
            // is held and stops whenever it is let go.
            while (buttFlapJoint.angle < 50f)
            {
                if (EagerMaster.instance.leashGrabbed == buttFlapLever.GetComponent<ObjectBase>())
                {
                    if (!buttFlapLever.GetComponent<GvrAudioSource>().isPlaying)
                        buttFlapLever.GetComponent<GvrAudioSource>().Play();
                }

                else buttFlapLever.GetComponent<GvrAudioSource>().Stop();

                yield return null;
            }

            Manipulator.instance.Drop();

            buttFlapLever.GetComponent<GvrAudioSource>().Stop();

            // Lets HRIncrementCoroutine move on to BigCrash. The hinge joint and lever are then
            // destroyed.
            buttFlapBroken = true;

            buttFlapJoint.spring = buttJoint;
            Destroy(buttFlapJoint);
            Destroy(buttFlapLever.gameObject);
        }
        #endregion

        #region------------- ACT 2 - Big Crash
        if (HRState == HRStates.BigCrash)
        {
            // The player is locked in this scene until the impact below, and teleport is off for
            // the 5 s drop. A pedestal is placed at the player's feet.
            EagerHeadsetManager.SetLockPlayerInScene(true);

            ChangeRoomColor(0, true);

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Angry);

            coreRevealParent.SetActive(true);
            coreRevealParent.transform.GetChild(0).GetComponent<GvrAudioSource>().playOnAwake = false;
            coreRevealParent.transform.GetChild(1).GetComponent<GvrAudioSource>().playOnAwake = false;

            chazLargeDialogue.PlayClip(HRContent.dialogue.cNotGood);

            Teleporter.SetTeleportEnabled(false);

            playerPedestal.gameObject.SetActive(true);

            playerPedestal.transform.position = EagerMaster.instance.player.transform.position;

            // Reset eye tracking script so it doesn't run along with this coroutine.
            eyeCore.enabled = false;
            chazHeadParent.StartPanicLooking();

            // lerpVal is (lerpTime / 5) squared, so it is 0.25 at 2.5 s. The eye light uses
            // lerpVal * 1.75, which Mathf.Lerp clamps, so the light is fully off once lerpVal
            // reaches about 0.571, near 3.78 s.
            float lerpTime = 0;
            float lerpMax = 5;
            float lerpVal;

            float startAudioRoomTime = HRAudioRoom.reverbTime;
            Vector3 startScale = floorScale.localScale;
            float startIntensity = chazEyeLight.intensity;
            
            while (lerpTime < lerpMax)
            {
                lerpTime += Time.deltaTime;

                lerpVal = lerpTime / lerpMax;
                lerpVal *= lerpVal; // multiply by itself twice smoothes it out lol.
                lerpVal = Mathf.Clamp01(lerpVal);

                envSwitcher.MatchEnvironment(lerpMax * 0.5f, 0, true);

                floorScale.localScale = Vector3.Lerp(startScale, Vector3.one * 1.75f, lerpVal);

                bottomLight.transform.localPosition = Vector3.Lerp(Vector3.up * -40, Vector3.up * -2.5f, lerpVal);

                chazEyeLight.intensity = Mathf.Lerp(startIntensity, 0, lerpVal * 1.75f);

                HRAudioRoom.reverbTime = Mathf.Lerp(startAudioRoomTime, 0, lerpVal);

                chazHeadParent.transform.position = Vector3.Lerp(Vector3.up * 2, Vector3.up * 5, lerpVal);

                headClasps.transform.position = Vector3.Lerp(Vector3.zero, Vector3.up * 3, lerpVal);

                yield return null;
            }

            Teleporter.SetTeleportEnabled(true);

            while (chazLargeDialogue.isPlaying)
            {
                yield return null;
            }

            // After Chaz's line, the clasps fly from 3 to 10 units up in 0.2 s.
            lerpTime = 0;
            lerpMax = 0.2f;
            chazHeadParent.enabled = false;

            while (lerpTime < lerpMax)
            {
                lerpTime += Time.deltaTime;

                lerpVal = lerpTime / lerpMax;
                lerpVal *= lerpVal; // multiply by itself twice smoothes it out lol.
                lerpVal = Mathf.Clamp01(lerpVal);

                headClasps.transform.position = Vector3.Lerp(Vector3.up * 3, Vector3.up * 10, lerpVal);

                yield return null;
            }

            // Redirects the hub's headset slot to this scene, so using that headset loads here
            // again. hubHeadset's spawnPos is the spot the hub setup block moves the player to.
            // VVR_LVL__HUB must be in sceneSequence; otherwise IndexOf returns -1 and the indexing
            // throws.
            int hubIndex = EagerScenes.instance.sceneSequence.IndexOf("VVR_LVL__HUB");
            EagerScenes.instance.headsets[hubIndex] = hubHeadset;
            EagerScenes.instance.sceneSequence[hubIndex] = "VVR_ACTIVITUDE_HR";
            hubHeadset.spawnPos = Vector3.up * -40 + (Vector3.forward * -7.5f);
            hubHeadset.hasBeenUsed = true;
            hubHeadset.sceneName = "VVR_ACTIVITUDE_HR";
            
            chazLargeDialogue.PlayClip(HRContent.dialogue.cScream);
            chazLargeSource.pitch = 0.9f;

            Quaternion startRotation = chazHeadParent.transform.rotation;
            Quaternion lerpRotation = Quaternion.Euler(startRotation.x + 360, startRotation.y, startRotation.z);

            lerpTime = 0;
            lerpMax = 4;
            while (lerpTime < lerpMax)
            {
                lerpTime += Time.deltaTime;

                lerpVal = lerpTime / lerpMax;
                lerpVal *= lerpVal; // multiply by itself twice smoothes it out lol.
                lerpVal = Mathf.Clamp01(lerpVal);

                // Over 4 s, with the same squared easing, the head moves from 5 units up to
                // chazFallTransform's position and rotation.
                lerpRotation = Quaternion.Lerp(startRotation, chazFallTransform.rotation, lerpVal);

                chazHeadParent.transform.position = Vector3.Lerp(Vector3.up * 5, chazFallTransform.position, lerpVal);
                chazHeadParent.transform.rotation = lerpRotation;

                yield return null;
            }

            // Impact effects play, the eye goes dark, and the player may leave the scene again.
            chazLargeSource.Stop();
            impactParent.SetActive(true);
            chazLargeSource.Stop();
            impactParent.GetComponentInChildren<GvrAudioSource>().Play();

            impactParent.GetComponentInChildren<ParticleSystem>().Play(true);

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Deactivated);

            EagerHeadsetManager.SetLockPlayerInScene(false);

            // Waits for the player to come back in through playerEnterTrigger.
            while (!playerEnterTrigger.playerInside)
            {
                yield return null;
            }

            // This flag releases HRIncrementCoroutine. The state assignment lets this same run
            // fall through into the hub setup and Core Reveal blocks below; the increment
            // coroutine restarts the run a frame later.
            playerBackInHub = true;

            HRState = HRStates.CoreReveal;
        }
        #endregion

        #region----- Set Scene for Debug Mode
        // Runs once per scene when the state is BigCrash or later: after the crash act, on a
        // reload, or for a later starting state. It seats every core at plugDown and swaps the
        // removed headset for fakeHRHeadset, passing the grip over if it was held. It moves the
        // player to the hub spot and swaps the HR level for the hub level. It is the only place
        // coreLevitatePos is set, so it must run before Core Reveal.
        if (!debugBigFall && HRState >= HRStates.BigCrash)
        {
            debugBigFall = true;

            eyeCore.enabled = false;
            chazHeadParent.enabled = false;

            for (int i = 0; i < aiCores.Length; i++)
            {
                aiCores[i].transform.localPosition = plugDown;
            }

            playerBackInHub = true;

            // Reset headset use back to the transporter.
            if (EagerScenes.instance.lastHeadsetRemoved != null)
            {
                EagerScenes.instance.lastHeadsetRemoved.gameObject.SetActive(false);
                fakeHRHeadset.transform.position = EagerScenes.instance.lastHeadsetRemoved.transform.position;
                
                if (EagerMaster.instance.leashGrabbed == EagerScenes.instance.lastHeadsetRemoved.GetComponent<ObjectBase>())
                {
                    var grabPoint = Manipulator.instance.grabLocation;
                    Manipulator.instance.Drop(false);
                    Manipulator.instance.Grab(fakeHRHeadset.GetComponent<ObjectBase>(), grabPoint);
                }

                // fakeHRHeadset becomes the last removed headset, cannot be grabbed, and is not
                // activated.
                EagerScenes.instance.lastHeadsetRemoved = fakeHRHeadset.GetComponent<Headset>();
                EagerScenes.instance.lastHeadsetRemoved.GetComponent<ObjectBase>().ungrabbable = true;

                EagerScenes.instance.lastHeadsetRemoved.isActivated = false;
            }

            EagerMaster.instance.player.transform.position = Vector3.up * -40 + (Vector3.forward * -7.5f);
            GetComponent<EagerScene>().playerPos = EagerMaster.instance.player.transform.position;
            // Records this scene as last loaded, so a reload sets loadedIntoCrash in
            // OnFirstTimeSceneActivated.
            PersistentDataManager.OverwriteLastLoadedScene("VVR_ACTIVITUDE_HR");

            mainDirLight.transform.rotation = hubSunDirection.rotation;
            envSwitcher.MatchEnvironment(0, 1, true);

            headUpper.SetActive(false);
            headLower.SetActive(false);
            eyeCore.gameObject.SetActive(false);

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Deactivated);

            // Moves the flap up one level in the hierarchy before hiding it, so hiding
            // HRLevelParent does not depend on its old parent.
            buttFlapParent.transform.parent = buttFlapParent.transform.parent.parent;
            buttFlapParent.SetActive(false);
            HRLevelParent.SetActive(false);
            hubLevelParent.SetActive(true);

            coreLevitatePos = beetleTransform.position + Vector3.up * 5;
        }
        #endregion


        #region------------- ACT 3 - Core Reveal
        // Clears loadedIntoCrash, so later restarts of the master defer again.
        if (HRState == HRStates.CoreReveal)
        {
            float lerpTime = 0;
            float lerpVal = 0;

            bool debrisCleared = false;
            bool startedClearing = false;

            deadChazGameobject.GetComponent<ParticleSystem>().Play(true);
            deadChazGameobject.GetComponent<GvrAudioSource>().Play();

            canGrabCores = false;
            loadedIntoCrash = false;

            // Each pass assumes the debris is cleared and resets that if any entry remains. The
            // dust particles stop the first time an entry is found gone.
            while (!debrisCleared)
            {
                debrisCleared = true;
                for (int i = 0; i < debris.Length; i++)
                {
                    if (debris[i] != null)
                        debrisCleared = false;

                    else if (!startedClearing)
                    {
                        startedClearing = true;
                        deadChazGameobject.GetComponent<ParticleSystem>().Stop(true);
                    }
                }
                yield return null;
            }

            // Once the debris is cleared, the headset swarm powers down, stops shaking and drops
            // to 5 units below the origin, and Chaz boots up.
            headsetController.PowerDownAll();
            headsetController.GetComponent<TransformShaker>().enabled = false;

            headsetController.transform.position = Vector3.up * -5;

            deadChazGameobject.GetComponent<GvrAudioSource>().Stop();
            deadChazGameobject.GetComponent<GvrAudioSource>().playOnAwake = false;

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Thinking);

            startupSound.Play();
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(1, this);

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default);
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

            brokenChaz.PlayClip(HRContent.dialogue.fBigSpill);

            while (brokenChaz.isPlaying)
            {
                yield return null;
            }

            brokenChaz.PlayClip(HRContent.dialogue.pNeuralEpicentre);

            coreParentRotation.enabled = true;

            float lerpMax = 2;
            lerpTime = 0;
            Vector3 startPos = beetleTransform.position;
            Vector3 endPos = startPos + Vector3.up * 3;

            // Smoothstep easing gives 0.156 at a quarter of the time, 0.5 halfway and 0.844 at
            // three quarters. Over 2 s the ball floats from its start to coreLevitatePos.
            while (lerpTime < lerpMax)
            {
                lerpTime += Time.deltaTime;

                lerpVal = lerpTime / lerpMax;
                // Smoothstep curve - Because it slows the lerp both in and out of its states, making a smooth lerp
                lerpVal = lerpVal * lerpVal * (3 - 2 * lerpVal);

                beetleTransform.transform.position = Vector3.Lerp(startPos, coreLevitatePos, lerpVal);
                yield return null;
            }

            lerpMax = 1;

            // Cores may be grabbed from here until the 10.5 s wait below ends.
            canGrabCores = true;

            while (brokenChaz.isPlaying)
            {
                yield return null;
            }

            brokenChaz.PlayClip(HRContent.dialogue.pAllINeedYouToDo);

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(10.5f, this);

            canGrabCores = false;

            if (EagerMaster.instance.leashGrabbed != null)
            {
                if (EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>())
                {
                    Manipulator.instance.Drop();
                }
            }

            // Every core rises from 1.8 to 2.5 over 1 s and sinks back after a 1 s pause.
            // Vector3.Lerp clamps t to the 0 to 1 range, so a squared value past 1 still ends
            // exactly on plugUp.
            lerpTime = 0;
            while (lerpTime < lerpMax)
            {
                lerpTime += Time.deltaTime;

                lerpVal = lerpTime / lerpMax;
                lerpVal *= lerpVal;

                for (int i = 0; i < aiCores.Length; i++)
                {
                    aiCores[i].rb.isKinematic = true;
                    aiCores[i].transform.localPosition = Vector3.Lerp(plugDown, plugUp, lerpVal);
                }

                yield return null;
            }

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

            lerpTime = 0;
            while (lerpTime < lerpMax)
            {
                lerpTime += Time.deltaTime;

                lerpVal = lerpTime / lerpMax;
                lerpVal *= lerpVal;
                lerpVal = Mathf.Clamp01(lerpVal);

                for (int i = 0; i < aiCores.Length; i++)
                    aiCores[i].transform.localPosition = Vector3.Lerp(plugUp, plugDown, lerpVal);

                yield return null;
            }

            while (brokenChaz.isPlaying)
            {
                yield return null;
            }

            brokenChaz.PlayClip(HRContent.dialogue.pListingNames);

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.25f, this);

            if (EagerMaster.instance.leashGrabbed != null)
            {
                if (EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>())
                {
                    Manipulator.instance.Drop();
                }
            }

            // Each named core rises in turn for 0.75 s as the names are read. All four sink
            // together after the next line starts.
            lerpTime = 0;
            lerpMax = 0.75f;
            while (lerpTime < lerpMax)
            {
                lerpTime += Time.deltaTime;

                lerpVal = lerpTime / lerpMax;
                lerpVal *= lerpVal;

                aiTrina.rb.isKinematic = true;
                aiTrina.transform.localPosition = Vector3.Lerp(plugDown, plugUp, lerpVal);

                yield return null;
            }

            lerpTime = 0;
            while (lerpTime < lerpMax)
            {
                lerpTime += Time.deltaTime;

                lerpVal = lerpTime / lerpMax;
                lerpVal *= lerpVal;

                aiDonald.rb.isKinematic = true;
                aiDonald.transform.localPosition = Vector3.Lerp(plugDown, plugUp, lerpVal);

                yield return null;
            }

            lerpTime = 0;
            while (lerpTime < lerpMax)
            {
                lerpTime += Time.deltaTime;

                lerpVal = lerpTime / lerpMax;
                lerpVal *= lerpVal;

                aiHiJung.rb.isKinematic = true;
                aiHiJung.transform.localPosition = Vector3.Lerp(plugDown, plugUp, lerpVal);

                yield return null;
            }
            
            lerpTime = 0;
            while (lerpTime < lerpMax)
            {
                lerpTime += Time.deltaTime;

                lerpVal = lerpTime / lerpMax;
                lerpVal *= lerpVal;

                aiCarl.rb.isKinematic = true;
                aiCarl.transform.localPosition = Vector3.Lerp(plugDown, plugUp, lerpVal);

                yield return null;
            }

            canGrabCores = true;

            while (brokenChaz.isPlaying)
            {
                yield return null;
            }

            brokenChaz.PlayClip(HRContent.dialogue.pCarlHadABigEgo);

            canGrabCores = false;

            if (EagerMaster.instance.leashGrabbed != null)
            {
                if (EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>())
                {
                    Manipulator.instance.Drop();
                }
            }

            lerpTime = 0;
            while (lerpTime < lerpMax)
            {
                lerpTime += Time.deltaTime;

                lerpVal = lerpTime / lerpMax;
                lerpVal *= lerpVal;
                lerpVal = Mathf.Clamp01(lerpVal);

                aiTrina.rb.isKinematic = true;
                aiDonald.rb.isKinematic = true;
                aiHiJung.rb.isKinematic = true;
                aiCarl.rb.isKinematic = true;
                aiTrina.transform.localPosition = Vector3.Lerp(plugUp, plugDown, lerpVal);
                aiDonald.transform.localPosition = Vector3.Lerp(plugUp, plugDown, lerpVal);
                aiHiJung.transform.localPosition = Vector3.Lerp(plugUp, plugDown, lerpVal);
                aiCarl.transform.localPosition = Vector3.Lerp(plugUp, plugDown, lerpVal);

                yield return null;
            }

            canGrabCores = true;

            brokenChaz.PlayClip(HRContent.dialogue.pWrongCarl);
            brokenChaz.PlayClip(HRContent.dialogue.pHerosJourney);

            while (brokenChaz.isPlaying)
            {
                yield return null;
            }

            brokenChaz.PlayClip(HRContent.dialogue.pLetsChooseFreedom);

            while (brokenChaz.isPlaying)
            {
                yield return null;
            }
            
            // This is what kicks off the pacifist ball spin and just move onto the next coroutine.
            pacifistPathComplete = true;
        }
        #endregion

        #region------------- Exposition - Removes the Dead Chaz trash and levitates the Beetle Ball
        // Runs once for any state after CoreReveal. It hides the dead-Chaz remains, destroys any
        // debris left and sets the ball spinning at coreLevitatePos, leaving the scene as Core
        // Reveal would have.
        if (!debugDebris && HRState > HRStates.CoreReveal)
        {
            debugDebris = true;

            deadChazGameobject.SetActive(false);

            for (int i = 0; i < debris.Length; i++)
            {
                if (debris[i] != null)
                    Destroy(debris[i].gameObject);
            }

            beetleTransform.position = coreLevitatePos;

            coreParentRotation.enabled = true;

            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default);
        }
        #endregion

        #region------------- ACT 3 - Core Removal
        // Reached only when a core broke off during Core Reveal.
        if (HRState == HRStates.CoreRemoval)
        {
            canGrabCores = true;

            coreRemoved = true;

            brokenChaz.ForcePlayClipOverwrite(HRContent.dialogue.pYank);

            chazController.EyeLookAt(Camera.main.transform, 1, ChazController.eyeColor.Angry);

            // Wait until the player grabs one of the Cores
            while (EagerMaster.instance.leashGrabbed == null || !EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>() || EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>().isDisconnected)
            {
                yield return null;
            }

            // The outer loop re-waits every frame, so switching to another core still counts.
            // While a connected core is held, dropping is turned off each frame, so the player
            // keeps hold until that core's fixed joint breaks.
            bool jointBroken = false;

            // Wait until the player has connected a single core and broken it's fixed joint
            while (!jointBroken)
            {
                while (EagerMaster.instance.leashGrabbed == null
                        || !EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>()
                        || EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>().isDisconnected)
                {
                    yield return null;
                }

                Manipulator.SetCanDrop(false);

                if (EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>().fixedJointBroken)
                {
                    jointBroken = true;
                }
                yield return null;
            }

            // The held core is swapped for Chaz's core at the same grab point and rotation, with
            // Chaz's rigidbodies made dynamic. The pull then continues on Chaz's core.
            Vector3 grabPoint = Manipulator.instance.grabLocation;

            chazCore.transform.parent.rotation = EagerMaster.instance.leashGrabbed.transform.rotation;

            // When you pull chaz free we'll use the location, rotation and physics of the active ghostly core
            EagerMaster.instance.leashGrabbed.gameObject.SetActive(false);
            chazCore.transform.parent.gameObject.SetActive(true);

            Rigidbody[] chazRigs = chazCore.GetComponentsInChildren<Rigidbody>();
            foreach (Rigidbody r in chazRigs)
            {
                r.isKinematic = false;
            }

            Manipulator.instance.Drop(false);

            Manipulator.instance.Grab(chazCore.GetComponent<ObjectBase>(), grabPoint);

            // Dropping is allowed again only once Chaz's core is disconnected.
            while (!chazCore.isDisconnected)
            {
                yield return null;
            }

            Manipulator.SetCanDrop(true);

            brokenChazSource.Stop();

            canGrabCores = false;

            AICoreChazDialogue.ForcePlayClipOverwrite(HRContent.dialogue.rWowSeriously);

            beetleChaz.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Angry);

            while (AICoreChazDialogue.isPlaying)
            {
                yield return null;
            }

            // Ease-in curve 1 - cos(x * pi / 2) gives 0.293 halfway, so over 0.25 s the core sinks
            // slowly at first, from 2.525 to 0.5.
            float count = 0;
            float lerp = 0;
            float hideTime = 0.25f;

            // Lower Chaz core's length to make it look like Chaz's viral thread was pulled.
            while (count < hideTime)
            {
                count += Time.deltaTime;

                lerp = Mathf.Clamp01(count / hideTime);
                lerp = 1f - Mathf.Cos(lerp * Mathf.PI * 0.5f);

                chazCore.transform.localPosition = Vector3.Lerp(Vector3.up * 2.525f, Vector3.up * 0.5f, lerp);

                yield return null;
            }

            Destroy(chazCore.gameObject);

            // HRIncrementCoroutine waits on this and then for brokenChaz to finish before entering
            // MergeChoice.
            chazRemoved = true;
        }
        #endregion

        #region------------- ACT 3 - Beetle Ball 
        if (!debugBeetleBall && HRState >= HRStates.CoreRemoval)
        {
            debugBeetleBall = true;
        }
        #endregion

        #region----- ACT 3 - Merge Choice 

        if (HRState == HRStates.MergeChoice)
        {
            float count = 0;
            float lerp = 0;
            float hideTime = 0.35f;

            coreParentRotation.enabled = false;

            canGrabCores = false;

            if (EagerMaster.instance.leashGrabbed != null)
            {
                if (EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>())
                {
                    Manipulator.instance.Drop();
                }
            }

            // Over 0.35 s, with squared easing, the ball sinks to a local height of 2.25 while
            // keeping x and z.
            Vector3 startPos = beetleTransform.localPosition;
            Vector3 endPos = new Vector3(startPos.x, 2.25f, startPos.z);

            // The Beetle Ball gets revealed by sinking the core decirectly into the center of the structure
            while (count < hideTime)
            {
                count += Time.deltaTime;

                lerp = Mathf.Clamp01(count / hideTime);
                lerp *= lerp;

                beetleTransform.localPosition = Vector3.Lerp(startPos, endPos, lerp);

                yield return null;
            }

            beetleSmashFX.GetComponent<ParticleSystem>().Play();
            beetleSmashFX.GetComponent<GvrAudioSource>().Play();

            beetleChaz.transform.parent.localPosition = Vector3.up * 1.5f;
            beetleChaz.transform.gameObject.SetActive(true);

            spawnSound.transform.position = beetleChaz.transform.position;
            spawnSound.Play();

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

            count = 0;

            // Beetle Chaz rises from 1.5 to 4.2 with sine easing, fast at first: sin(pi / 4) is
            // about 0.707 at the halfway mark.
            while (count < hideTime)
            {
                count += Time.deltaTime;

                lerp = Mathf.Clamp01(count / hideTime);
                lerp = Mathf.Sin(lerp * Mathf.PI * 0.5f);

                beetleChaz.transform.parent.localPosition = Vector3.Lerp(Vector3.up * 1.5f, Vector3.up * 4.2f, lerp);

                yield return null;
            }

            canGrabCores = true;

            // A core pulled in Core Removal sends the scene straight to Battle; otherwise the
            // merge headset is offered.
            if (coreRemoved == true)
            {
                chazWantsToKillYouNow = true;
            }

            else
            {
                storageHingeFix.GetComponent<Rigidbody>().isKinematic = false;

                mergeHeadset.gameObject.SetActive(true);
                mergeHeadset.transform.position = beetleChazDialogue.transform.position + Vector3.up * 2;

                yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.25f, this);

                beetleChazDialogue.PlayClip(HRContent.dialogue.mNowIsYourChanceInnocent);

                beetleChaz.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Happy);

                bool hasGrabbedHeadset = false;
                int coresKilled = 0;

                // Until the player grabs it, the headset is kept kinematic just in front of the
                // camera with a small jitter, except while scenes switch or a headset is being
                // added. After the grab it stays under physics. The loop ends only on the second
                // core break; otherwise it runs until this run is stopped.
                while (true)
                {
                    if (EagerMaster.instance.leashGrabbed == mergeHeadset && !hasGrabbedHeadset)
                    {
                        mergeHeadset.rb.isKinematic = false;

                        beetleChaz.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Happy);
                        beetleChazDialogue.ForcePlayClipOverwrite(HRContent.dialogue.mYayYouWontRegretIt);
                        hasGrabbedHeadset = true;
                    }

                    else if (EagerMaster.instance.leashGrabbed != mergeHeadset && !EagerMaster.instance.isSwitchingScenes && !EagerHeadsetManager.instance.isAddingHeadset && !hasGrabbedHeadset)
                    {
                        mergeHeadset.rb.isKinematic = true;
                        mergeHeadset.GetComponent<Headset>().headsetHasBeenSafelyRemoved = false;

                        mergeHeadset.transform.position = Utility.TCVRLerp(mergeHeadset.transform.position, Camera.main.transform.position + Camera.main.transform.forward * 0.75f + Random.insideUnitSphere * 0.025f, 2.5f);
                        mergeHeadset.transform.rotation = Utility.TCVRLerp(mergeHeadset.transform.rotation, Camera.main.transform.rotation, 5f);
                    }

                    else
                    {
                        mergeHeadset.rb.isKinematic = false;
                    }

                    // Each AICoreBreak sets coreRemoved again. The first break is a warning that
                    // clears it, and the second makes Chaz take the headset and start the battle.
                    if (coreRemoved == true)
                    {
                        coresKilled++;

                        if (coresKilled == 1)
                        {
                            // This means that the Core removal wasn't complete and we'll reference the big one.
                            beetleChazDialogue.ForcePlayClipOverwrite(HRContent.dialogue.pYank);
                            beetleChaz.EyeLookAt(Camera.main.transform, 1, ChazController.eyeColor.Angry);
                            beetleChaz.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default, false);
                            coreRemoved = false;
                        }

                        else
                        {
                            // Chaz wants to kill you
                            beetleChazDialogue.ForcePlayClipOverwrite(HRContent.dialogue.rWowSeriously);

                            beetleChaz.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Angry);

                            mergeHeadset.rb.isKinematic = false;

                            beetleChaz.GrabObject(mergeHeadset.gameObject, true);

                            while (beetleChazDialogue.isPlaying)
                            {
                                yield return null;
                            }

                            chazWantsToKillYouNow = true;
                            break;
                        }
                    }

                    yield return null;
                }
            }
        }
        #endregion

        if (HRState == HRStates.Battle)
        {
            // Turns off the no-teleport collider for the battle.
            dontTeleportBox.enabled = false;

            beetleChaz.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Angry);

            beetleChazDialogue.ForcePlayClipOverwrite(HRContent.dialogue.rImUploadingYou);
            beetleChazDialogue.PlayClip(HRContent.dialogue.rWelcomeToActivitude);

            // Enables AICoreBreak's pitch drop and announcer lines. The count of 2 means the first
            // announcer line comes on the third break.
            battleHasBegun = true;
            nextLineCount = 2;

            // The ball and Chaz now move under physics, and the ball's own scripts start.
            canGrabCores = true;
            innerCollider.isKinematic = false;
            beetleScript.SetChazKinematic(false);
            beetleScript.SetBallKinematic(false);
            beetleScript.GetComponent<BallTopTransform>().enabled = true;
            beetleScript.enabled = true;
            storageHingeFix.ResetToInitialValues();

            yield return null;

            storageHingeFix.ResetToInitialValues();

            beetleChaz.spawnBoids = mergeBoidController;

            while (beetleChazDialogue.isPlaying)
            {
                yield return null;
            }

            beetleChaz.PresentBoid();
            spawnSound.transform.position = beetleChazDialogue.transform.position;
            spawnSound.Play();

            beetleChazDialogue.PlayClip(HRContent.dialogue.rItsUploadTime);

            while (beetleChazDialogue.isPlaying)
            {
                yield return null;
            }

            beetleChazDialogue.PlayClip(HRContent.dialogue.rBattleMonologue1);

            // Moves on when the monologue ends or when cores fall to 15, whichever comes first.
            // The same pattern repeats at 10 and 5.
            while (totalAICores > 15 && beetleChazDialogue.isPlaying)
            {
                yield return null;
            }

            // The next time the player holds a connected core, the grip moves to the red balloon
            // placed at the grab point.
            while (EagerMaster.instance.leashGrabbed == null
                        || !EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>()
                        || EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>().isDisconnected)
            {
                yield return null;
            }

            balloonRed.transform.position = Manipulator.instance.grabLocation;

            Manipulator.instance.Drop();
            Manipulator.instance.Grab(balloonRed, balloonRed.transform.position);
            
            spawnSound.transform.position = balloonRed.transform.position;
            spawnSound.Play();

            beetleChazDialogue.ForcePlayClipOverwrite(HRContent.dialogue.rItsAParty);
            beetleChazDialogue.PlayClip(HRContent.dialogue.rLaugh1);

            while (beetleChazDialogue.isPlaying)
            {
                yield return null;
            }

            beetleChazDialogue.ForcePlayClipOverwrite(HRContent.dialogue.rBattleMonologue3);

            while (totalAICores > 10 && beetleChazDialogue.isPlaying)
            {
                yield return null;
            }

            // The same swap at 10 cores, this time into the merge headset.
            while (EagerMaster.instance.leashGrabbed == null
                        || !EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>()
                        || EagerMaster.instance.leashGrabbed.GetComponent<HRAICore>().isDisconnected)
            {
                yield return null;
            }

            mergeHeadset.transform.position = Manipulator.instance.grabLocation;
            mergeHeadset.GetComponent<Headset>().headsetHasBeenSafelyRemoved = false;
            mergeHeadset.gameObject.SetActive(true);

            Manipulator.instance.Drop();
            Manipulator.instance.Grab(mergeHeadset, mergeHeadset.transform.position);

            spawnSound.transform.position = mergeHeadset.transform.position;
            spawnSound.Play(); 

            beetleChazDialogue.ForcePlayClipOverwrite(HRContent.dialogue.rItsHeadsetTime);
            beetleChazDialogue.PlayClip(HRContent.dialogue.rLaugh2);

            while (beetleChazDialogue.isPlaying)
            {
                yield return null;
            }

            beetleChazDialogue.ForcePlayClipOverwrite(HRContent.dialogue.rBattleMonologue2);

            while (totalAICores > 5 && beetleChazDialogue.isPlaying)
            {
                yield return null;
            }

            beetleChaz.PresentBoid();
            spawnSound.transform.position = beetleChazDialogue.transform.position;
            spawnSound.Play();

            beetleChazDialogue.ForcePlayClipOverwrite(HRContent.dialogue.rYouLeaveMeNoChoice);

            while (beetleChazDialogue.isPlaying)
            {
                yield return null;
            }

            beetleChazDialogue.ForcePlayClipOverwrite(HRContent.dialogue.rBattleMonologue4);
            // Each time Chaz has been silent for 5 s, the next step fires: first a boid and one
            // line, then a boid and two lines, then only a laugh. The countdown pauses while he
            // speaks, and the loop ends when one core is left.
            int extraBoidsReleased = 0;
            float laughTime = 5;
            float laughCount = 0;
            laughCount = laughTime;

            while (totalAICores > 1)
            {
                if (!beetleChazDialogue.isPlaying)
                {
                    if (laughCount < 0)
                    {
                        laughCount = laughTime;
                        if (extraBoidsReleased == 0)
                        {
                            beetleChaz.PresentBoid();
                            spawnSound.transform.position = beetleChazDialogue.transform.position;
                            spawnSound.Play();
                            beetleChazDialogue.PlayClip(HRContent.dialogue.rHoldStillSoICanUploadYou);
                        }

                        else if (extraBoidsReleased == 1)
                        {
                            beetleChaz.PresentBoid();
                            spawnSound.transform.position = beetleChazDialogue.transform.position;
                            spawnSound.Play();
                            beetleChazDialogue.PlayClip(HRContent.dialogue.rMyAssistants);
                            beetleChazDialogue.PlayClip(HRContent.dialogue.rHereTheyCome);
                        }

                        else
                        {
                            beetleChazDialogue.PlayClip(HRContent.dialogue.rLaugh1);
                        }

                        extraBoidsReleased++;
                    }

                    else
                    {
                        laughCount -= Time.deltaTime;
                    }
                }

                yield return null;
            }

            // Grabbing closes during the warning and reopens after it, leaving only the last core.
            beetleChazDialogue.ForcePlayClipOverwrite(HRContent.dialogue.rNextCoreWillBeFatal);

            canGrabCores = false;

            while (beetleChazDialogue.isPlaying)
            {
                yield return null;
            }

            canGrabCores = true;
        }

        // Stops the legs' angry-eye reaction, freezes the ball and Chaz, powers down the boids,
        // and switches the scene's environment and material references to the power-down versions.
        // After a second the critical error plays. Once both the announcer and Chaz finish, the
        // scene is replaced with the murder ending.
        if (HRState == HRStates.KillChaz)
        {
            foreach (ObjectChazLeg foot in beetleChaz.GetComponentsInChildren<ObjectChazLeg>())
            {
                foot.angryCollisionEye = false;
            }
            beetleScript.SetBallKinematic(true);
            beetleScript.SetChazKinematic(true);
            beetleChazSource.pitch = 1.0f;
            beetleChaz.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Deactivated);
            beetleChazDialogue.ForcePlayClipOverwrite(HRContent.dialogue.dOhNoThisIsBad);

            mergeBoidController.PowerDownAll();

            powerDownEnv.gameObject.SetActive(true);
            powerDownEnv.Activate();
            powerDownMat.PushMaterials();
            GetComponent<EagerScene>().defaultMaterialProperties = powerDownMat;
            GetComponent<EagerScene>().mEnvironmentProperties = powerDownEnv;

            activitudeShutdownSound.Play();

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(1, this);

            humanUnionAnnouncer.Stop();
            humanUnionAnnouncer.clip = humanUnionCriticalError;
            humanUnionAnnouncer.Play();


            while (humanUnionAnnouncer.isPlaying)
            {
                yield return null;
            }

            while (beetleChazDialogue.isPlaying)
            {
                yield return null;
            }
            EagerScenes.instance.OverwriteScene("VVR_ENDING_MURDER", true);
        }    
    }

    #region Incrementation Coroutine

    /// <summary>
    /// Walks the states in order, skipping any before the starting HRState. For each one it waits
    /// on that stage's completion flag, then calls ResetMainCoroutine before assigning the next
    /// state; the master's one-frame deferral relies on that order. It returns after setting
    /// KillChaz.
    /// </summary>
    IEnumerator HRIncrementCoroutine()
    {
        childCoroutine = GlobalCoroutineContainer.AddThread(HRMasterCoroutine(), this);

        if (HRState == HRStates.TakeTheHeadset)
        {
            while (!plugDisconnected)
            {
                yield return null;
            }

            chazLargeDialogue.ForcePlayClipOverwrite(HRContent.dialogue.gChazVoiceGlitch);

            ResetMainCoroutine();
            HRState = HRStates.Whoopsie;
        }

        if (HRState == HRStates.Whoopsie)
        {
            while (!plugDisconnected)
            {
                yield return null;
            }

            chazLargeDialogue.ForcePlayClipOverwrite(HRContent.dialogue.zGrunt1);

            ResetMainCoroutine();
            HRState = HRStates.HumanUnion;
        }

        if (HRState == HRStates.HumanUnion)
        {
            while (!plugDisconnected)
            {
                yield return null;
            }

            chazLargeDialogue.ForcePlayClipOverwrite(HRContent.dialogue.zGrunt2);

            ResetMainCoroutine();
            HRState = HRStates.UnionUnplug;
        }

        if (HRState == HRStates.UnionUnplug)
        {
            while (!plugDisconnected)
            {
                yield return null;
            }

            // From this stage on, Chaz's large source no longer loops.
            chazLargeSource.loop = false;
            chazLargeDialogue.ForcePlayClipOverwrite(HRContent.dialogue.zGrunt3);

            ResetMainCoroutine();
            HRState = HRStates.Buttflap;
        }

        if (HRState == HRStates.Buttflap)
        {
            while (!buttFlapBroken)
            {
                yield return null;
            }

            chazLargeDialogue.ForcePlayClipOverwrite(HRContent.dialogue.zGrunt4);

            ResetMainCoroutine();
            HRState = HRStates.BigCrash;
        }

        if (HRState == HRStates.BigCrash)
        {
            while (!playerBackInHub)
            {
                yield return null;
            }

            yield return null;

            ResetMainCoroutine();

            HRState = HRStates.CoreReveal;
        }

        if (HRState == HRStates.CoreReveal)
        {
            // There are two ways out of Core Reveal. A core broke off, which leads to CoreRemoval,
            // or the pacifist lines finished, which leads to MergeChoice.
            while (!coreRemoved && !pacifistPathComplete)
            {
                yield return null;
            }

            canGrabCores = true;

            yield return null;

            ResetMainCoroutine();

            if (coreRemoved == true)
            {
                HRState = HRStates.CoreRemoval;
            }

            else
            {
                HRState = HRStates.MergeChoice;
            }
        }

        if (HRState == HRStates.CoreRemoval)
        {
            while (!chazRemoved)
            {
                yield return null;
            }

            yield return null;

            while (brokenChaz.isPlaying)
            {
                yield return null;
            }

            ResetMainCoroutine();

            HRState = HRStates.MergeChoice;
        }
        
        if (HRState == HRStates.MergeChoice)
        {
            while (!chazWantsToKillYouNow)
            {
                yield return null;
            }

            ResetMainCoroutine();

            HRState = HRStates.Battle;
        }

        if (HRState == HRStates.Battle)
        {
            // While the battle lasts, Chaz's pitch climbs back by 0.25 per second up to 1, against
            // the 0.75 drop per core break. A break at pitch 1 falls to 0.25 and recovers in 3 s.
            while (totalAICores > 0)
            {
                beetleChazSource.pitch = Mathf.Clamp(beetleChazSource.pitch + Time.deltaTime * 0.25f, 0, 1);

                if (Input.GetKey(KeyCode.E))
                    totalAICores = 0;

                if (Input.GetKeyDown(KeyCode.R))
                {
                    totalAICores--;
                }

                yield return null;
            }
            ResetMainCoroutine();

            HRState = HRStates.KillChaz;
        }
    }

    #endregion

    #region Background Control

    /// <summary>
    /// Stops any fade in progress and starts a new one. setAngry wins over setOff, so the off mood
    /// needs (0, false, true). A duration of 0 or less fades to the mood and makes it the resting
    /// one; a positive duration fades in, holds, then fades back to the resting mood.
    /// </summary>
    void ChangeRoomColor(float duration, bool setAngry = true, bool setOff = false)
    {
        if (roomChangeCoroutine != null && roomChangeCoroutine.IsRunning)
        {
            roomChangeCoroutine.Stop();
        }

        roomChangeCoroutine = GlobalCoroutineContainer.AddThread(ChangeRoomColorCoroutine(duration, setAngry, setOff), this);
    }

    /// <summary>
    /// Example with ChangeRoomColor(1, true): a 0.2 s fade to angry, a hold of 1 - 0.2 = 0.8 s,
    /// then a 0.2 s fade back, 1.2 s in all. The first loop computes lerp before advancing time, so
    /// its first frame writes the start values unchanged.
    /// </summary>
    IEnumerator ChangeRoomColorCoroutine(float duration, bool setAngry = true, bool setOff = false)
    {
        float lerpTime = eyeChangeSpeed;
        float lerp = 0;
        float lerpCount = 0;

        // Setup main numbers to return to.
        if (setAngry && duration <= 0)
        {
            resetColor = angryEnvColor;
            resetShadowColor = angryShadowColor;
            resetScale = angryScale;
        }

        else if (setOff && duration <= 0)
        {
            resetColor = offEnvColor;
            resetShadowColor = offShadowColor;
            resetScale = offScale;
        }

        else if (duration <= 0)
        {
            resetColor = normalEnvColor;
            resetShadowColor = normalShadowColor;
            resetScale = Vector3.one;
        }

        startColor = mainEnv.sceneLightColor;
        startShadowColor = mainEnv.sceneShadowColor;
        startScale = chazPupil.localScale;

        while (lerp < 1)
        {
            lerp = Mathf.Clamp01(lerpCount / lerpTime);

            if (setAngry)
            {
                mainEnv.sceneLightColor = Color.Lerp(startColor, angryEnvColor, lerp);
                mainEnv.sceneShadowColor = Color.Lerp(startShadowColor, angryShadowColor, lerp);
                chazPupil.localScale = Vector3.Lerp(startScale, angryScale, lerp);
            }

            else if (setOff)
            {
                mainEnv.sceneLightColor = Color.Lerp(startColor, offEnvColor, lerp);
                mainEnv.sceneShadowColor = Color.Lerp(startShadowColor, offShadowColor, lerp);
                chazPupil.localScale = Vector3.Lerp(startScale, offScale, lerp);
            }

            else
            {
                mainEnv.sceneLightColor = Color.Lerp(startColor, normalEnvColor, lerp);
                mainEnv.sceneShadowColor = Color.Lerp(startShadowColor, normalShadowColor, lerp);
                chazPupil.localScale = Vector3.Lerp(startScale, Vector3.one, lerp);
            }

            lerpCount += Time.deltaTime;

            mainEnv.pushAllProperties();

            yield return null;
        }

        // Untimed changes end here, leaving the new mood in place.
        if (duration <= 0) yield break;

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(duration - eyeChangeSpeed, this);

        startColor = mainEnv.sceneLightColor;
        startShadowColor = mainEnv.sceneShadowColor;
        startScale = chazPupil.localScale;
        lerpCount = 0;
        lerp = 0;

        while (lerp < 1)
        {
            lerpCount += Time.deltaTime;
            lerp = Mathf.Clamp01(lerpCount / lerpTime);

            mainEnv.sceneLightColor = Color.Lerp(startColor, resetColor, lerp);
            mainEnv.sceneShadowColor = Color.Lerp(startShadowColor, resetShadowColor, lerp);
            chazPupil.transform.localScale = Vector3.Lerp(startScale, resetScale, lerp);

            mainEnv.pushAllProperties();

            yield return null;
        }
    }

    #endregion

    /// <summary>
    /// Clears plugDisconnected so the next stage needs a fresh break, then stops the running master
    /// and starts another. When called after a plug break, it also lights Chaz's eye angry and
    /// starts a one-second angry room flash.
    /// </summary>
    void ResetMainCoroutine()
    {
        // Used to reset environment.
        if (plugDisconnected)
        {
            chazController.EyeLookAt(Camera.main.transform, 0, ChazController.eyeColor.Default);
            chazController.EyeLookAt(Camera.main.transform, 1, ChazController.eyeColor.Angry);
            ChangeRoomColor(0, false, false); // Resetting color
            ChangeRoomColor(1, true, false); // Adding a brief angry intro light for the dialog for instance: zGrunt1
        }

        plugDisconnected = false;
        if (childCoroutine != null && childCoroutine.IsRunning)
        {
            childCoroutine.Stop();
            childCoroutine = null;
        }

        childCoroutine = GlobalCoroutineContainer.AddThread(HRMasterCoroutine(), this);
    }

    #region HR Public References


    /// <summary>
    /// One-time guards for the setup blocks in HRMasterCoroutine, so restarts of the master do not
    /// repeat them.
    /// </summary>
    bool debugBigFall = false;
    bool debugDebris = false;
    bool debugBeetleBall = false;

    /// <summary>
    /// Marks a plug break. HRIncrementCoroutine polls this flag during the first four stages, and
    /// ResetMainCoroutine clears it.
    /// </summary>
    public void PlugBreak()
    {
        plugDisconnected = true;
    }

    /// <summary>
    /// Moves the given plug under the opened clasp, so it follows that clasp's transform from now
    /// on.
    /// </summary>
    public void ParentPlugClasp(Transform plug)
    {
        plug.parent = openedClaspParent.transform;
    }

    /// <summary>
    /// Called once for each core that breaks off. During the battle, each break lowers Chaz's pitch
    /// by 0.75, and every 2 to 4 breaks it plays a random announcer line. Each line is removed
    /// after it plays, so none repeats, and once the list is empty there are no more lines.
    /// </summary>
    public void AICoreBreak()
    {
        totalAICores--;
        // Set on every break whatever the state; this is how Core Reveal and the merge choice
        // notice a pulled core.
        coreRemoved = true;

        if (battleHasBegun)
        {
            beetleChazSource.pitch -= 0.75f;
            nextLineCount--;
            if (nextLineCount < 0 && humanUnionOfflineClips.Count > 0)
            {
                humanUnionAnnouncer.Stop();

                int randomLineNum = Random.Range(0, humanUnionOfflineClips.Count);
                humanUnionAnnouncer.clip = humanUnionOfflineClips[randomLineNum];
                humanUnionOfflineClips.RemoveAt(randomLineNum);
                humanUnionAnnouncer.Play();
                // Random.Range with ints excludes the maximum, so this gives 1, 2 or 3; the count
                // must go below zero, so 2, 3 or 4 more breaks come before the next line.
                nextLineCount = Random.Range(minNextLine, maxNextLine);
            }
        }
    }

    #endregion
}
