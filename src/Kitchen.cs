/*
 * Runs the kitchen scene as one long coroutine that moves through KitchenStates in order: waiting
 * for the fridge door, placing and shrinking the butter, a toaster tutorial, a mass toaster spawn,
 * stopping the toasters, a vacuum cleanup, the butter's destruction, and a merge into the
 * backstage scene. Each stage block runs only if kitchenState matches when the coroutine reaches
 * it, and it sets the next value when it finishes. The unconditional steps between blocks still
 * run, so a serialized start state can begin the sequence partway. Toast events arrive from
 * outside through NewToastAttachedToButter, which leaves a pending judgement for the coroutine to
 * pick up on a later frame. Most waits poll butterDialogueSource.isPlaying each frame, so the
 * dialogue sets the pace.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

using Random = UnityEngine.Random;

using GVR.Gfx;


public class Kitchen : SceneBehaviorManager {
    /// <summary>
    /// Unity serializes this as its underlying integer, and the inspector value picks the stage the
    /// coroutine starts at; stages whose value is skipped over never run.
    /// </summary>
    [SerializeField]
    private KitchenStates kitchenState;

    /// <summary>
    /// Values are listed in the order KitchenCoroutine visits them; because serialized enums are
    /// stored by integer, inserting or reordering values changes which stage existing scenes start
    /// at.
    /// </summary>
    public enum KitchenStates {
        StartSequence,
        GrabAndPlaceButter,
        ToasterTutorial,

        ToasterSpawn,
        ToasterStop,

        SpawnVacuum,
        VacuumDestruction,

        ChangeScenes,
    }

    /// <summary>
    /// Assigned in Awake, which throws if it is already set, so it refers to the first Kitchen to
    /// wake.
    /// </summary>
    public static Kitchen instance;

    public KitchenSequenceScriptableObject tweakables;
    /// <summary>
    /// Made unconsumable for the vacuum stage and consumable again after the butter is destroyed;
    /// null entries are skipped both times.
    /// </summary>
    public VVRConsumable[] invincibles;

    public ObjectToaster tutorialToaster;
    public ObjectToaster fireToaster;
    public ObjectButter objectButter;
    public ObjectDustBuster vacuum;

    /// <summary>
    /// Serves as the spot the butter must be carried to and, once activated, as an object grown
    /// from zero scale around the shrinking butter.
    /// </summary>
    public Transform butterPlaceTarget;
    public GameObject sceneDeleteSounds;

    [SerializeField]
    private KitchenFridgeDoorTrigger kitchenDoor;
    [SerializeField]
    private VVRDialogueSource butterDialogueSource;

    /// <summary>
    /// Hidden at setup and revealed one per interval in the spawn stage; the random picks in the
    /// soliloquy use the integer Random.Range(0, Length - 1), which never returns the last index.
    /// </summary>
    [SerializeField]
    private ObjectToaster[] kitchenToasters;
    [SerializeField]
    private AudioClip toasterPopInClip;

    [SerializeField]
    private GvrAudioSource radioMusicSource;
    [SerializeField]
    private AudioClip radioStatic;
    [SerializeField]
    private AudioClip radioSmoothMusic;
    [SerializeField]
    private AudioClip staticHit;

    [SerializeField]
    private GameObject roomWalls;

    [SerializeField]
    private GameObject[] loadOnChange;

    [SerializeField]
    private GameObject UI;

    [SerializeField]
    private GameObject matUpdate;

    [SerializeField]
    private VVRConsumable lamp;

    [SerializeField]
    private EnvironmentProperties kitchenEnviroProperties;

    [SerializeField]
    private MaterialUpdateController kitchenMaterialProperties;

    [SerializeField]
    public MaterialUpdateController kitchenMaterialPropertiesDark;

    /// <summary>
    /// Hidden at setup and shown in the vacuum stage; the destruction stage waits until this
    /// reference compares equal to null, which Unity reports once the object has been destroyed.
    /// </summary>
    public GameObject butterEatTrigger;

    /// <summary>
    /// Number of frames the kitchen and backstage looks alternate during the scene change; with 19,
    /// iterations 1, 3 and so on up to 19 show the kitchen (10 frames) and the rest show backstage
    /// (9), so the last flicker frame is a kitchen one.
    /// </summary>
    private int lightFlickerCount = 19;

    /// <summary>
    /// Set by NewToastAttachedToButter and cleared once the coroutine has reacted; a second toast
    /// arriving before that overwrites lastToastEvaluation, so only the latest one is judged.
    /// </summary>
    bool toastPendingJudgment;
    ObjectToaster.Toast lastToastEvaluation;
    [HideInInspector]
    public int[] toastCount = new int[3];

    public SpawnScalePulse busterSpawn;
    public AudioEvent SpawnFX;
    public FixedJoint busterJoint;

    /// <summary>
    /// Handed to the backstage swarm controller under the label KitchenCleanup when the scenes
    /// merge.
    /// </summary>
    public List<VVRConsumable> boidCleanup;

    public List<GameObject> deleteOnBackstage;

    void Awake() {
        if (instance != null) {
            throw new UnityException("Only one instance of Kitchen in a scene is allowed.");
        }
        instance = this;
    }

    /// <summary>
    /// Queues the backstage load first so it has the whole kitchen sequence to finish, marks the
    /// tutorial finished, and hides the stage objects before starting the coroutine that reveals
    /// them stage by stage.
    /// </summary>
    protected override void OnFirstTimeSceneActivated() {
        base.OnFirstTimeSceneActivated();

        EagerScenes.instance.LoadQueue("VVR_LVL__BACKSTAGE");
        PersistentDataManager.OverwriteTutorialState(TutorialLevelSequence.TutorialStates.Finished);

        SetUpSceneObjects();
        GlobalCoroutineContainer.AddThread(KitchenCoroutine(), this);
    }

    private void SetUpSceneObjects() {
        foreach (ObjectToaster toaster in kitchenToasters) {
            toaster.gameObject.SetActive(false);
        }
        tutorialToaster.gameObject.SetActive(false);
        vacuum.gameObject.SetActive(false);

        for(int i = 0; i < loadOnChange.Length; ++ i) {
            loadOnChange[i].SetActive(false);
        }

        UI.SetActive(false);
        butterEatTrigger.SetActive(false);
    }

    private IEnumerator KitchenCoroutine() {
        // Start sequence  - wait for butter to open/be opened
        if (kitchenState == KitchenStates.StartSequence) {
            radioMusicSource.clip = radioStatic;
            radioMusicSource.Play();
            objectButter.sticky = false;

            yield return GlobalCoroutineContainer.SafeWaitForSeconds(2f, this);

            // Plays the scripted attention grabbers once each in order, then random extras until
            // the door opens; paddingTimer counts down only while no clip is playing, so each gap
            // starts when a clip ends. With a 3 s padding and a 2 s clip, the next grabber starts
            // about 5 s after the previous one.
            int attentionGrabberIndex = 0;
            float paddingTimer = 0f;
            while (!kitchenDoor.playerOpened) {
                if (!butterDialogueSource.isPlaying) {
                    if (paddingTimer > 0f) {
                        paddingTimer -= Time.deltaTime;
                    } else if (tweakables.dialogue.aHeyOverHereAttentionGrabbers.Length > attentionGrabberIndex) {
                        butterDialogueSource.PlayClip(tweakables.dialogue.aHeyOverHereAttentionGrabbers[attentionGrabberIndex]);
                        ++attentionGrabberIndex;

                        paddingTimer = tweakables.attentionGrabberPadding;
                    } else {
                        // The integer overload of Random.Range excludes its upper bound, so the
                        // index stays inside aAdditionalAttentionGrabbers and FloorToInt leaves it
                        // unchanged.
                        butterDialogueSource.PlayClip(tweakables.dialogue.aAdditionalAttentionGrabbers[Mathf.FloorToInt(Random.Range(0, tweakables.dialogue.aAdditionalAttentionGrabbers.Length))]);
                        paddingTimer = tweakables.additionalAttentionGrabberPadding;
                    }
                }
                yield return null;
            }

            while (butterDialogueSource.isPlaying) {
                yield return null;
            }

            kitchenState = KitchenStates.GrabAndPlaceButter;
        }

        // Grab and place
        if (kitchenState == KitchenStates.GrabAndPlaceButter) {
            butterDialogueSource.PlayClip(tweakables.dialogue.aYoureNewHere);
            while (butterDialogueSource.isPlaying) {
                yield return null;
            }
            // Asks to be picked up only if the player isn't already holding the butter when the
            // greeting ends.
            if (EagerMaster.instance.leashGrabbed != objectButter) {
                butterDialogueSource.PlayClip(tweakables.dialogue.aPickMeUp);
            }

            while (EagerMaster.instance.leashGrabbed != objectButter) {
                yield return null;
            }

            while (butterDialogueSource.isPlaying) {
                yield return null;
            }
            // You're on my table? Bah! Place me back.
            butterDialogueSource.PlayClip(tweakables.dialogue.aPutMeOnTable);

            float butterIsDroppedTimer = 0f;
            bool hasGrabbedButterOnce = false;

            // Starts at 10 only so the loop is entered; the loop exits once the butter is within
            // 0.025 units of the target.
            float butterTableDistance = 10f;
            while (butterTableDistance > 0.025f) {
                // IF YOU'RE GRABBING BUTTER, WE CAN'T CHECK FOR CORRECT SCALE
                if (EagerMaster.instance.leashGrabbed == objectButter) {
                    hasGrabbedButterOnce = true;
                    butterIsDroppedTimer = 0f;
                }

                // YOU SMASH BUTTER, YOU MUST FIX BUTTER
                if (hasGrabbedButterOnce && EagerMaster.instance.leashGrabbed != objectButter) {
                    butterIsDroppedTimer += Time.deltaTime;

                    if (butterIsDroppedTimer > tweakables.chatiseDelayAfterButterDrop) {
                        butterDialogueSource.PlayClip(tweakables.dialogue.aTableAreYouIncapable);

                        while (butterDialogueSource.isPlaying) {
                            yield return null;
                        }

                        // Slam Him Back Down
                        objectButter.transform.position = butterPlaceTarget.position;
                        objectButter.transform.rotation = butterPlaceTarget.rotation;
                    }
                }

                butterTableDistance = Vector3.Distance(objectButter.transform.position, butterPlaceTarget.position);
                // Inside 1 unit the butter is pulled in: rotation and X/Z movement are frozen so
                // only Y stays free, rotation blends toward the target with t = 1 - distance (0.5
                // units away gives halfway), and position closes 2.5 × deltaTime of the gap per
                // frame. The start rotation is read from the butter only while constraints are
                // still None, on the first frame in range; later frames blend from
                // Quaternion.identity.
                if (butterTableDistance < 1f) {
                    Quaternion butterOriginalRot = Quaternion.identity;
                    if (objectButter.rb.constraints == RigidbodyConstraints.None) {
                        butterOriginalRot = objectButter.transform.rotation;
                    }
                    objectButter.rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionX;
                    objectButter.transform.rotation = Quaternion.Lerp(butterOriginalRot, butterPlaceTarget.transform.rotation, 1f - butterTableDistance);
                    objectButter.transform.position = Vector3.Lerp(objectButter.transform.position, butterPlaceTarget.transform.position, 2.5f * Time.deltaTime);
                }

                yield return null;
            }
            Manipulator.instance.Drop(true);

            // Ooh yes, this is comfortable.
            butterDialogueSource.PlayClip(tweakables.dialogue.aSlipSomethingMoreComfortable);
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.5f, this);

            // replace Butter with smaller Butter
            butterPlaceTarget.gameObject.SetActive(true);
            objectButter.GetComponent<ButterTalk>().scaling = false;
            butterPlaceTarget.transform.localScale = Vector3.zero;

            // The target's lerp aims at 9.6 but the loop stops at 9.4, because an exponential lerp
            // aimed at 9.4 would only approach it and never pass it. Meanwhile the butter eases
            // toward scale 7.5.
            while (butterPlaceTarget.transform.localScale.x < 9.4f) {
                objectButter.transform.localScale = Vector3.Lerp(objectButter.transform.localScale, Vector3.one * 7.5f, 1.5f * Time.deltaTime);
                butterPlaceTarget.transform.localScale = Vector3.Lerp(butterPlaceTarget.transform.localScale, Vector3.one * 9.6f, 1f * Time.deltaTime);

                yield return null;
            }

            kitchenState = KitchenStates.ToasterTutorial;
        }

        Debug.Log("on to the next");

        // Setup butter for next stage
        objectButter.ungrabbable = true;
        butterPlaceTarget.gameObject.SetActive(true);
        objectButter.rb.isKinematic = true;

        // Hop into butter for the next stage
        objectButter.GetComponent<ButterTalk>().particles = true;
        objectButter.GetComponent<ButterTalk>().particleScalar = 0.4f;
        objectButter.transform.localScale = Vector3.one * 7.5f;
        butterPlaceTarget.transform.localScale = Vector3.one * 9.4f;
        objectButter.GetComponent<ButterTalk>().scaling = true;
        objectButter.transform.position = butterPlaceTarget.position;
        objectButter.transform.rotation = butterPlaceTarget.rotation;
        objectButter.sticky = true;

        while (butterDialogueSource.isPlaying) {
            yield return null;
        }

        // Toaster Tutorial
        if (kitchenState == KitchenStates.ToasterTutorial) {
            butterDialogueSource.PlayClip(tweakables.dialogue.aChangeRadio);
            radioMusicSource.clip = radioSmoothMusic;
            radioMusicSource.Play();
            while (butterDialogueSource.isPlaying) {
                yield return null;
            }

            UI.SetActive(true);

            // The holding timer adds up across all soliloquy lines and is never reset, so separate
            // holds count together: with a 3 s limit, holding for 2 s during one line and 2 s
            // during another triggers it. It fires once and blocks grabbing until the tutorial
            // toaster appears.
            float userHoldingShitTimer = 0f;
            bool interrupted = false;
            for (int i = 0; i < tweakables.dialogue.bIndulgeMeTutorialSoliloquy.Length; ++i) {
                butterDialogueSource.PlayClip(tweakables.dialogue.bIndulgeMeTutorialSoliloquy[i]);

                while (butterDialogueSource.isPlaying) {
                    // Monitor if the player is holding an item during the soliloquy
                    if (!interrupted && EagerMaster.instance.leashGrabbed != null) {
                        userHoldingShitTimer += Time.deltaTime;
                    }

                    if (!interrupted && userHoldingShitTimer > tweakables.chatiseDelayAfterUserIsGrabbingShit) {
                        interrupted = true;
                        
                        Manipulator.SetCanGrab(false);

                        // PAY ATTENTION UGHHHHH
                        butterDialogueSource.InterruptWithClip(tweakables.dialogue.bPayAttentionInterruption, false, false, false);
                    }
                    
                    yield return null;
                }
                yield return null;
            }

            tutorialToaster.gameObject.SetActive(true);
            Manipulator.SetCanGrab(true);
            objectButter.ungrabbable = true;
            objectButter.objReactions = true;
            butterDialogueSource.PlayClip(tweakables.dialogue.bClickTheToaster);

            // TOASTER TUTORIAL START SETUP
            tutorialToaster.StartCookingToast();
            
            while (!tutorialToaster.tutorialDone) {
                yield return null;
            }

            // Discards any toast flagged before this point, so only toast delivered during the
            // loop is judged.
            toastPendingJudgment = false;
            bool tutorialFinished = false;
            bool toastReadyHelper = false;

            bool toastReadyIndicated = false;
            int toastReadyIndicatorIndex = 0;

            float anotherToastTimer = 0f;

            lastToastEvaluation = ObjectToaster.Toast.TBD;

            butterDialogueSource.PlayClip(tweakables.dialogue.bPickUpTheToast);

            while (butterDialogueSource.isPlaying) {
                yield return null;
            }

            // Loops until a Toasted judgement arrives. Each judgement plays feedback, waits for
            // it, reloads the toaster and re-arms the ready hint. The hint plays once per reload
            // when the toaster reports Toasted after it has started, cycling through bToastReady
            // and wrapping back to index 0; SOS toast gets the burnt feedback.
            while (!tutorialFinished) {
                if (toastReadyHelper && !toastReadyIndicated && tutorialToaster.toast == ObjectToaster.Toast.Toasted && tutorialToaster.startedToasting) {
                    butterDialogueSource.PlayClip(tweakables.dialogue.bToastReady[toastReadyIndicatorIndex]);

                    toastReadyIndicatorIndex++;
                    if (toastReadyIndicatorIndex >= tweakables.dialogue.bToastReady.Length)
                        toastReadyIndicatorIndex = 0;

                    toastReadyIndicated = true;
                }

                if (toastPendingJudgment) {
                    switch (lastToastEvaluation) {
                        case ObjectToaster.Toast.Uncooked:
                            butterDialogueSource.PlayClip(tweakables.dialogue.bFeedbackUnderdone.FireFeedbackClip());
                            break;

                        case ObjectToaster.Toast.Toasted:
                            butterDialogueSource.PlayClip(tweakables.dialogue.bFeedbackPerfect.FireFeedbackClip());
                            tutorialFinished = true;
                            break;

                        case ObjectToaster.Toast.Burning:
                            butterDialogueSource.PlayClip(tweakables.dialogue.bFeedbackBurnt.FireFeedbackClip());
                            break;

                        case ObjectToaster.Toast.SOS:
                            butterDialogueSource.PlayClip(tweakables.dialogue.bFeedbackBurnt.FireFeedbackClip());
                            break;
                    }

                    toastPendingJudgment = false;
                    anotherToastTimer = 0f;

                    while (butterDialogueSource.isPlaying) {
                        yield return null;
                    }

                    tutorialToaster.Reload(true);
                    toastReadyHelper = true;
                    toastReadyIndicated = false;
                } else {
                    // Reset by every judgement, so the 30 s forced reload counts from the last
                    // judgement or the last forced reload.
                    anotherToastTimer += Time.deltaTime;

                    if (anotherToastTimer > 30f) {
                        tutorialToaster.Reload(true);
                        anotherToastTimer = 0f;
                        toastReadyIndicated = false;
                        toastReadyHelper = true;
                    }
                }

                yield return null;
            }

            butterDialogueSource.PlayClip(tweakables.dialogue.bButWhyHaveOneToaster);

            while(butterDialogueSource.isPlaying) {
                yield return null;
            }

            kitchenState = KitchenStates.ToasterSpawn;
        }

        // I'm rich!
        butterDialogueSource.PlayClip(tweakables.dialogue.cHowRich);

        // Toaster spawn
        if (kitchenState == KitchenStates.ToasterSpawn) {
            tutorialToaster.tutorialToaster = false;
            // Spreads the pop-ins over toasterPopInTime using Length - 1 intervals (at least 1).
            // With 11 toasters and 5 s, each wait is 0.5 s, and since a wait follows every toaster
            // including the last, the loop takes 5.5 s. spawnT runs from 0 to 1, so the pop pitch
            // climbs from min to max, and index 5 of 11 gets the midpoint.
            float toasterSpawnInterval = tweakables.toasterPopInTime / Mathf.Max(1, kitchenToasters.Length - 1); // -1 at the end because we include the fire toaster

            for(int i = 0; i < kitchenToasters.Length; ++i) {
                kitchenToasters[i].gameObject.SetActive(true);

                float spawnT = (float)i / (float)Mathf.Max(1, kitchenToasters.Length - 1); // -1 at the end because we include the fire toaster
                SelfDestructingAudioSource popSfxObj = new GameObject().AddComponent<SelfDestructingAudioSource>();
                popSfxObj.PlayPitchBendedClip(toasterPopInClip, kitchenToasters[i].transform.position, 0.2f, Mathf.Lerp(tweakables.toasterPopInMinPitch, tweakables.toasterPopInMaxPitch, spawnT));

                yield return GlobalCoroutineContainer.SafeWaitForSeconds(toasterSpawnInterval, this);
            }
            
            toastPendingJudgment = false;

            // The soliloquy triggers effects by line index. At index 6 the butter stops absorbing
            // toast, and at 11 the particle scale rises. Each line past 13 multiplies radio pitch
            // and volume by 1.1, which compounds to about 1.46 after four lines. Each line past 14
            // ejects i - 14 toasts, so index 15 ejects 1 and 16 ejects 2.
            for (int i = 0; i < tweakables.dialogue.cMainToastSoliloquy.Length; ++i) {
                butterDialogueSource.PlayClip(tweakables.dialogue.cMainToastSoliloquy[i]);

                // Make butter go tasty
                if (i == 6) {
                    objectButter.absorbingToast = false;
                }
                
                if (i == 11) {
                    objectButter.GetComponent<ButterTalk>().particleScalar = 0.7f;
                }

                if (i > 13) {
                    radioMusicSource.pitch *= 1.1f;
                    radioMusicSource.volume *= 1.1f;
                }

                if (i > 14) {
                    int popperCount = i - 14;

                    for (int j = 0; j < popperCount; ++j) {
                        int count = 0;
                        ObjectToaster pop;
                        do {
                            count++;
                            // Redraws only while the pick is a final or fire toaster that has
                            // started toasting, and gives up after Length draws, ejecting whatever
                            // was drawn last.
                            pop = kitchenToasters[Random.Range(0, kitchenToasters.Length - 1)];
                            if (count >= kitchenToasters.Length) {
                                break;
                            }
                        } while ((pop.finalToast || pop.fireToaster) && pop.startedToasting);

                        pop.EjectToast(true);

                        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.2f, this);
                    }
                }

                // On the second-to-last line, after 2.5 s, every regular toaster that has started
                // toasting ejects with random 0.03–0.125 s gaps. Then the radio is cut with a
                // static hit and the last 30 entries of the kitchen toast list are slowed; with 50
                // entries, indices 20 to 49 are affected.
                if (i + 2 == tweakables.dialogue.cMainToastSoliloquy.Length) {
                    yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.5f, this);
                    for(int j = 0; j < kitchenToasters.Length; ++j) {
                        if (!kitchenToasters[j].finalToast && !kitchenToasters[j].fireToaster && kitchenToasters[j].startedToasting) {
                            kitchenToasters[j].EjectToast(true);
                            yield return GlobalCoroutineContainer.SafeWaitForSeconds(Random.Range(0.03f, 0.125f), this);
                        }
                    }
                    yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.2f, this);

                    // Static
                    radioMusicSource.Stop();
                    radioMusicSource.PlayOneShot(staticHit);

                    // Slow down toast, yall are skipping
                    int freezeToastStart = Mathf.Max(0, KitchenToastManager.GetKitchenToast().Count - 30);
                    for (int j = freezeToastStart; j < KitchenToastManager.GetKitchenToast().Count; ++j) {
                        Rigidbody toastFloatRB = KitchenToastManager.GetKitchenToast()[j].GetComponent<Rigidbody>();
                        if (toastFloatRB) {
                            toastFloatRB.useGravity = false;
                            // With gravity off and speeds cut to 3% linear and 6% angular, the
                            // toast drifts instead of falling.
                            toastFloatRB.velocity *= 0.03f;
                            toastFloatRB.angularVelocity *= 0.06f;
                        }
                    }
                }

                // Feedback interrupts the current line only when its interruptability is not None;
                // otherwise the flag stays set and the toast is voiced during a later
                // interruptible line, or not at all if none follows.
                while(butterDialogueSource.isPlaying) {
                    if (toastPendingJudgment && tweakables.dialogue.cMainToastSoliloquy[i].mInterruptability != Interruptability.None) {
                        butterDialogueSource.InterruptWithClip(getToastFeedbackLine(lastToastEvaluation), true, false);
                        toastPendingJudgment = false;
                    }

                    yield return null;
                }
            }

            kitchenState = KitchenStates.ToasterStop;
        }

        // Toaster stop
        if (kitchenState == KitchenStates.ToasterStop) {
            objectButter.GetComponentInChildren<ButterTalk>().particleScalar = 0.4f;
            objectButter.objReactions = false;
            butterDialogueSource.PlayClip(tweakables.dialogue.dJustStop);

            // Everything but the fire toaster stops while dJustStop plays; the fire toaster is
            // activated only after that line finishes.
            tutorialToaster.Deactivate();
            for (int i = 0; i < kitchenToasters.Length; ++i) {
                if (!kitchenToasters[i].fireToaster)
                    kitchenToasters[i].Deactivate();
            }

            while (butterDialogueSource.isPlaying) {
                yield return null;
            }

            fireToaster.ActivateFireToaster();
            butterDialogueSource.PlayClip(tweakables.dialogue.dHighHopes);

            while (butterDialogueSource.isPlaying) {
                yield return null;
            }

            kitchenState = KitchenStates.SpawnVacuum;
        }

        // Baseline for the cleaning score, taken after the toaster stages whatever the starting
        // state.
        int startingButterToastCount = KitchenToastManager.GetButterToast().Count;

        // Spawn Vacuum
        if (kitchenState == KitchenStates.SpawnVacuum) {
            for (int i = 0; i < invincibles.Length; ++i) {
                if (invincibles[i] != null) {
                    invincibles[i].unconsumable = true;
                }
            }

            butterEatTrigger.SetActive(true);

            vacuum.gameObject.SetActive(true);
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.3f, this);

            busterSpawn.gameObject.SetActive(true);
            SpawnFX.Play();
            butterDialogueSource.PlayClip(tweakables.dialogue.dVacuumUpThisMess);

            // While the vacuum intro plays, grabbing the vacuum disables the spawn pulse, and the
            // joint's break force is lowered each frame for as long as the joint exists.
            while (butterDialogueSource.isPlaying) {
                if (vacuum.isGrabbed) {
                    busterSpawn.Disable();
                }
                if (busterJoint)
                    busterJoint.breakForce = 15f;
                yield return null;
            }

            // Waits for a grab, but after 10 s plays the hurry line once and moves on whether or
            // not the vacuum was grabbed.
            float vacuumTimer = 0f;
            while (!vacuum.isGrabbed) {
                vacuumTimer += Time.deltaTime;

                if (vacuumTimer > 10f) {
                    butterDialogueSource.PlayClip(tweakables.dialogue.dHurryVacuumMeUp);

                    while (butterDialogueSource.isPlaying) {
                        if (vacuum.isGrabbed) {
                            busterSpawn.Disable();
                        }

                        if (busterJoint)
                            busterJoint.breakForce = 15f;

                        yield return null;
                    }

                    break;
                }
                yield return null;
            }
            busterSpawn.Disable();
            if (busterJoint)
                busterJoint.breakForce = 15f;

            for (int i = 0; i < tweakables.dialogue.dIneptMonologue.Length; ++i) {
                butterDialogueSource.PlayClip(tweakables.dialogue.dIneptMonologue[i]);

                while(butterDialogueSource.isPlaying) {
                    yield return null;
                }
                yield return null;
            }

            // Share of the butter's toast that was cleaned: starting with 20 and having 5 left
            // gives 1 - 0.25 = 0.75, which is compared against the cutoff. With a baseline of 0
            // the remaining share is 0, so the score is 1.
            float butterCleanPercentage = 1f - getRemainingButterToastPercentage(startingButterToastCount);  
            EagerHeadsetManager.SetCanRemoveHeadset(false);
            EagerScenes.instance.DestroyScene("VVR_LVL_LOGIN");
            if (butterCleanPercentage > tweakables.cutoffButterToastVacuumPercentage) {
                // This is okay. feels kind of nice, actually.
                butterDialogueSource.PlayClip(tweakables.dialogue.dActuallyThatDoesntFeelSoBad);

                while(butterDialogueSource.isPlaying) {
                    yield return null;
                }
            } else {
                // Clean me up
                butterDialogueSource.PlayClip(tweakables.dialogue.dCleanMeUpAndYouCanGo);

                while(butterDialogueSource.isPlaying) {
                    yield return null;
                }

                vacuumTimer = 0f;
                // Waits until the vacuum acts on the butter, or for at most 15 s.
                while (!objectButter.GetComponent<VVRConsumable>().isBeingAffectedByVacuum && vacuumTimer < 15f) {
                    vacuumTimer += Time.deltaTime;
                    yield return null;
                }
            }

            butterDialogueSource.PlayClip(tweakables.dialogue.dRightInTheGlobules);
            while(butterDialogueSource.isPlaying) {
                yield return null;
            }
            
            // Wait for accessory line
            butterDialogueSource.PlayClip(tweakables.dialogue.dOneLodgedDeep);
            while(butterDialogueSource.isPlaying) {
                yield return null;
            }

            kitchenState = KitchenStates.VacuumDestruction;
        }

        // Vaccum destruction
        vacuum.gameObject.SetActive(true);
        vacuum.SetHighPower(true);
        if (kitchenState == KitchenStates.VacuumDestruction) {
            while (butterEatTrigger != null) {
                yield return null;
            }

            butterDialogueSource.PlayClip(tweakables.dialogue.dScream);
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.4f, this);
            // The butter and its mouth lose their protection 0.4 s after the scream starts, just
            // before the transfer into the vacuum's consumer.
            objectButter.GetComponent<VVRConsumable>().unconsumable = false;
            objectButter.mouth.unconsumable = false;
            objectButter.GetComponent<VVRConsumable>().OneShotTransfer(vacuum.vacConsumer, -15, true);

            // Butter is gone, ripped and dead
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.4f, this);

            kitchenState = KitchenStates.ChangeScenes;
        }

        for (int i = 0; i < invincibles.Length; ++i) {
            if (invincibles[i] != null) {
                invincibles[i].unconsumable = false;
            }
        }

        // Change scenes
        if (kitchenState == KitchenStates.ChangeScenes) {
            // Blocks until an active scene exists and the backstage scene queued at first
            // activation has loaded.
            while (EagerScenes.instance.activeScene == null || !EagerScenes.SceneIsLoaded("VVR_LVL__BACKSTAGE")) { yield return null; }

            for (int i = 0; i < loadOnChange.Length; ++i) {
                loadOnChange[i].SetActive(true);
            }

            UI.SetActive(false);
            lamp.unconsumable = false;
            // Replaces the serialized reference with the first EnvironmentProperties found on this
            // object or its children.
            kitchenEnviroProperties = GetComponentInChildren<EnvironmentProperties>();
            EagerScene backstage = EagerScenes.StringToScene("VVR_LVL__BACKSTAGE");
            bool kitchenBackstageSwapper = false;
            // Alternates the kitchen and backstage looks each frame and counts lightFlickerCount
            // down to zero.
            while (lightFlickerCount > 0) {
                lightFlickerCount--;

                kitchenBackstageSwapper = !kitchenBackstageSwapper;

                if (kitchenBackstageSwapper) {
                    kitchenEnviroProperties.Activate();
                    kitchenMaterialProperties.PushMaterials();
                } else {
                    backstage.mEnvironmentProperties.Activate();
                    kitchenMaterialPropertiesDark.PushMaterials();
                }

                yield return null;
            }

            matUpdate.SetActive(true);
            if (deleteOnBackstage != null && deleteOnBackstage.Count > 0) {
                for (int i = 0; i < deleteOnBackstage.Count; i++) {
                    if (deleteOnBackstage[i] != null) {
                        deleteOnBackstage[i].SetActive(false);
                    }
                }
            }
            backstage.GetComponent<Backstage>().mainSwarmController.AddToConsumableList(false, boidCleanup, "KitchenCleanup");
            Debug.Log("MERGE SCENE");
            // The flicker's last frame left the kitchen look active, so the backstage properties
            // are activated again before the merge.
            backstage.mEnvironmentProperties.Activate();
            EagerScenes.instance.MergeScene("VVR_LVL__BACKSTAGE");

            sceneDeleteSounds.SetActive(true);
            roomWalls.SetActive(false);

            this.enabled = false;
        }
    }

    /// <summary>
    /// Called from outside when toast lands on the butter. It records the state for the coroutine
    /// and counts it, so toasts that arrive quickly are each counted even when only the latest gets
    /// spoken feedback.
    /// </summary>
    public void NewToastAttachedToButter(ObjectToast toastIn) {
        lastToastEvaluation = toastIn.toastState;
        toastPendingJudgment = true;

        if (lastToastEvaluation == ObjectToaster.Toast.Uncooked) {
            toastCount[0]++;
        } else if (lastToastEvaluation == ObjectToaster.Toast.Toasted) {
            toastCount[1]++;
        } else if (lastToastEvaluation == ObjectToaster.Toast.Burning) {
            toastCount[2]++;
        }
    }

    /// <summary>
    /// Feedback for the main soliloquy stage; SOS shares the burnt clips, and any other value, such
    /// as TBD, yields null.
    /// </summary>
    private AudioClip getToastFeedbackLine(ObjectToaster.Toast toastIn) {
        switch (toastIn) {
            case ObjectToaster.Toast.Uncooked:
                return tweakables.dialogue.cFeedbackUnderdone.FireFeedbackClip();

            case ObjectToaster.Toast.Toasted:
                return tweakables.dialogue.cFeedbackPerfect.FireFeedbackClip();

            case ObjectToaster.Toast.Burning:
                return tweakables.dialogue.cFeedbackBurnt.FireFeedbackClip();

            case ObjectToaster.Toast.SOS:
                return tweakables.dialogue.cFeedbackBurnt.FireFeedbackClip();

            default:
                return null;
        }
    }

    /// <summary>
    /// Fraction of the baseline butter toast still present; a baseline of 0 or less returns 0
    /// instead of dividing by zero. With 20 at the start and 8 now, it returns 0.4.
    /// </summary>
    private float getRemainingButterToastPercentage(int originalButterToastCount) {
        if (originalButterToastCount <= 0) {
            return 0f;
        }
        return (float)KitchenToastManager.GetButterToast().Count / (float)originalButterToastCount;
    }

    private float getRemainingKitchenToastPercentage(int originalKitchenToastCount) {
        if (originalKitchenToastCount <= 0) {
            return 0f;
        }
        return (float)KitchenToastManager.GetKitchenToast().Count / (float)originalKitchenToastCount;
    }
}
