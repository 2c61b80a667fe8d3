/*
 * Runs the whale scene as a singleton state machine. On first activation it places plugs, starts
 * both music loops and sets the whale's blocky shader, then starts WhaleCoroutine. The coroutine
 * plays a monologue while the player plugs cables and vacuums barnacles, moves to thank-you lines
 * once enough barnacles are gone, and then loops hint dialogue around the headset. The plug count,
 * taken as plugs in distinct outlets, drives the music crossfade in Update and the _BlockScale
 * value shared by the whale and barnacle materials. Barnacle colliders stay disabled until the
 * whale is marked complete with all plugs in. A scene whose archive state is no longer Bernice
 * starts directly in the post-headset stage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class VVR_Whale : SceneBehaviorManager
{
    /// <summary>
    /// WhaleCoroutine walks these stages in declaration order; PostHeadset is also the entry stage
    /// on a later visit.
    /// </summary>
    public enum WhaleStates
    {
        CleaningBernice,
        CompleteBarnacles,
        PostHeadset
    }


    //Static instance for easy accesibiltiy
    public static VVR_Whale instance;

    /// <summary>
    /// Throws if instance is already set when another copy wakes, so only one can register.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
            throw new UnityException("Only one instance of VVR_Whale in a scene is allowed.");
        instance = this;
    }

    [SerializeField]
    private WhaleStates whaleState = WhaleStates.CleaningBernice;
    public WhaleSequenceScriptableObject tweakables;
    public GameObject whale;
    private Material whaleMaterial;
    private Material barnacleMaterial;
    public ObjectPlug[] plugs;
    public Transform[] outlets;
    public VVRConsumable[] barnacles;
    public Renderer[] partiallyConsumedBarnacles;
    public ObjectBase headset;
    public GameObject headsetEffect;
    [SerializeField]
    private VVRDialogueSource whaleDialogueSource = null;
    public AudioLoop cleanMusic, glitchMusic;

    private bool whaleCompleted = false;
    private bool cableInterrupt = false;
    private bool cableTaskCompleted = false;
    private bool barnaclePendingFeedback;
    private bool giveHint;
    private int currentPlugCount = 0;
    private int currentBarnacleCount = 0;
    /// <summary>
    /// Pause, in seconds, before a distortion transition starts after a plug is added. It is set to
    /// delayTransitionTime (0.8 s), and the cable-complete interrupt also waits until it reaches
    /// zero.
    /// </summary>
    private float delayTransitionCountdown = 0f;
    private float delayTransitionTime = 0.8f;
    /// <summary>
    /// Seconds left in the current distortion transition; UpdateWhaleDistortion counts it down once
    /// the delay is over.
    /// </summary>
    private float currentTransitionTime = 0f;
    int monologueIndex;
    /// <summary>
    /// Silence budget between dialogue lines, reused by every stage. In the barnacle and
    /// post-headset stages it only ticks while no clip is playing.
    /// </summary>
    float paddingTimer = 0f;
    int barnaclesSuctioned = 0;
    private bool secondVisit;
    private Vector3 headsetStartPosition;
    private Quaternion headsetStartRotation;

    /// <summary>
    /// Setup must run before the coroutine starts, because the coroutine branches on the whaleState
    /// chosen in SetUpSceneObjects.
    /// </summary>
    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();
        EagerScenes.instance.LoadQueue("VVR_BOID_DREAM");

       SetUpSceneObjects();
       GlobalCoroutineContainer.AddThread(WhaleCoroutine(), this);
    }


    /// <summary>
    /// This only flags a later visit; it does not restart the coroutine, which reads secondVisit
    /// when it reaches the post-headset stage.
    /// </summary>
    protected override void OnSceneActivated()
    {
        if (PersistentDataManager.GetArchiveState() != VVR_Archive.ArchiveStates.Bernice)
        {
            secondVisit = true;
            return;
        }
    }

    private void SetUpSceneObjects()
    {
        // Both loops start together so that Update can crossfade them purely by volume.
        cleanMusic.Play();
        glitchMusic.Play();

        headsetStartPosition = headset.transform.position;
        headsetStartRotation = headset.transform.rotation;

        // sharedMaterial is used so that _BlockScale changes reach every renderer using these
        // materials. The barnacle material is taken from the first barnacle, so barnacles must not
        // be empty.
        whaleMaterial = whale.GetComponent<Renderer>().sharedMaterial;
        barnacleMaterial = barnacles[0].GetComponent<Renderer>().sharedMaterial;

        if (PersistentDataManager.GetArchiveState() != VVR_Archive.ArchiveStates.Bernice)
        {
            secondVisit = true;
        }


        if (!secondVisit)
        {
            // Two plugs start in distinct outlets, so the count begins at 2.
            plugs[0].PlugInImmediate(outlets[0]);
            plugs[1].PlugInImmediate(outlets[1]);

            for (int b = 0; b < barnacles.Length; b++)
            {
                // Barnacle colliders stay off until UpdateWhaleDistortion marks the whale
                // complete.
                barnacles[b].gameObject.GetComponent<Collider>().enabled = false;
            }

            currentPlugCount = getPlugCount();
            currentBarnacleCount = getBarnacleVacuumCount();
            whaleState = WhaleStates.CleaningBernice;
        }
        else
        {
            // On a later visit the plugs go into a filled arrangement, all barnacles are hidden,
            // the headset is shown, and the state jumps to PostHeadset.
            plugs[0].PlugInImmediate(outlets[1]);
            plugs[1].PlugInImmediate(outlets[2]);
            plugs[2].PlugInImmediate(outlets[0]);
            currentPlugCount = outlets.Length;
            currentBarnacleCount = barnacles.Length;
            clearAllBarnacles();
            headset.gameObject.SetActive(true);
            headsetEffect.gameObject.SetActive(true);

            whaleState = WhaleStates.PostHeadset;
            secondVisit = true;
            paddingTimer = tweakables.berniceMonologuePrePadding;
        }

        // Applies _BlockScale at once for the starting plug count, without the eased transition
        // the coroutine plays.
        DistortWhale();
    }

    private void clearAllBarnacles()
    {
        for (int b = 0; b < barnacles.Length; b++)
        {
            barnacles[b].gameObject.GetComponent<Collider>().enabled = false;
            barnacles[b].gameObject.GetComponent<Renderer>().enabled = false;
        }
    }


    private void Update()
    {
        // Crossfade by plug count; for example, 2 plugs give glitch 0.6 and clean 0.3. Any other
        // count matches no case and leaves the previous volumes in place.
        switch (currentPlugCount)
        {
            case 0:
                glitchMusic.SetSourceVolume(1f);
                cleanMusic.SetSourceVolume(0f);
                break;
            case 1:
                glitchMusic.SetSourceVolume(0.9f);
                cleanMusic.SetSourceVolume(0.1f);
                break;
            case 2:
                glitchMusic.SetSourceVolume(0.6f);
                cleanMusic.SetSourceVolume(0.3f);
                break;
            case 3:
                glitchMusic.SetSourceVolume(0f);
                cleanMusic.SetSourceVolume(1f);
                break;
        }
    }

    private IEnumerator WhaleCoroutine()
    {
        if (whaleState == WhaleStates.CleaningBernice)
        {
            #region MONOLOGUE
            yield return new WaitForSeconds(tweakables.berniceMonologuePrePadding);

            barnaclePendingFeedback = false;
            for (int i = 0; i < tweakables.dialogue.aBerniceMonologue.Length; i++)
            {
                whaleDialogueSource.PlayClip(tweakables.dialogue.aBerniceMonologue[i]);

                // This runs once per frame while the current line plays. Once whaleState leaves
                // CleaningBernice the loop exits, and each remaining iteration calls PlayClip and
                // moves on without waiting.
                while (whaleDialogueSource.isPlaying && whaleState == WhaleStates.CleaningBernice)
                {
                    //cache current plug count
                    if (currentPlugCount != getPlugCount())
                    {
                        // A change in plug count starts a new distortion transition. Only an
                        // increase adds the delay, and a full set of plugs uses the longer
                        // completeTransitionTime. After whaleCompleted, changes are ignored and
                        // currentPlugCount stops updating, which also freezes the music crossfade.
                        if (!whaleCompleted)
                        {
                            if (currentPlugCount < getPlugCount())
                            {
                                delayTransitionCountdown = delayTransitionTime;
                            }
                            currentPlugCount = getPlugCount();
                            if (getPlugCount() < plugs.Length)
                            {
                                currentTransitionTime = tweakables.transitionTime;
                            }
                            else
                            {
                                currentTransitionTime = tweakables.completeTransitionTime;
                            }
                        }
                    }

                    UpdateWhaleDistortion();
                    if (!cableTaskCompleted)
                    {
                        // cableInterrupt is raised once, the first time every outlet is filled;
                        // cableTaskCompleted stops it from being raised again.
                        if (getPlugCount() >= outlets.Length)
                        {
                            cableInterrupt = true;
                            cableTaskCompleted = true;
                        }
                    }

                    // Feedback is queued whenever the vacuumed count rises, however many barnacles
                    // were taken in one frame.
                    if (getBarnacleVacuumCount() > currentBarnacleCount)
                    {
                        barnaclePendingFeedback = true;
                        currentBarnacleCount = getBarnacleVacuumCount();
                    }

                    //INTERRUPTERRRRRR
                    if (cableInterrupt && tweakables.dialogue.aBerniceMonologue[i].mInterruptability != Interruptability.None && delayTransitionCountdown <= 0f)
                    {
                        // The cable-complete line plays only during monologue lines that allow
                        // interruption, and only after the plug delay has run out. At entry 4 the
                        // monologue line is played again afterwards; at other entries a random
                        // interruption clip follows, except on the last line. Int Random.Range
                        // excludes its upper bound, so the index stays within the array, but an
                        // empty array throws.
                        if (i == 4)
                        {
                            whaleDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.aFinishPluggingCables);
                            whaleDialogueSource.InterruptWithClip(tweakables.dialogue.aBerniceMonologueInterruptions[Mathf.FloorToInt(Random.Range(0, tweakables.dialogue.aBerniceMonologueInterruptions.Length))], true, true, false);
                            whaleDialogueSource.PlayClip(tweakables.dialogue.aBerniceMonologue[i]);
                        }
                        else
                        {                            
                            whaleDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.aFinishPluggingCables);
                            if (i < tweakables.dialogue.aBerniceMonologue.Length - 1)
                            {
                                whaleDialogueSource.InterruptWithClip(tweakables.dialogue.aBerniceMonologueInterruptions[Mathf.FloorToInt(Random.Range(0, tweakables.dialogue.aBerniceMonologueInterruptions.Length))], true, true, false);
                            }
                        }
                        cableInterrupt = false;

                    }

                    //CREDIT FOR BARNACLE PROGRESS
                    if (barnaclePendingFeedback && tweakables.dialogue.aBerniceMonologue[i].mInterruptability != Interruptability.None)
                    {                       
                        // If an interruption is already playing, the barnacle credit is dropped
                        // but still cleared, so rapid vacuuming does not stack responses.
                        if (!whaleDialogueSource.isPlayingInterruption())
                        {
                            whaleDialogueSource.ForcePlayClipInterrupt(tweakables.dialogue.bBarnacleInterruptions[Mathf.FloorToInt(Random.Range(0, tweakables.dialogue.bBarnacleInterruptions.Length))]);
                            whaleDialogueSource.InterruptWithClip(tweakables.dialogue.aBerniceMonologueInterruptions[Mathf.FloorToInt(Random.Range(0, tweakables.dialogue.aBerniceMonologueInterruptions.Length))], true, true, false);
                        }
                        barnaclePendingFeedback = false;
                    }
                    
                    //SWITCH TO COMPLETE STATE EARLY
                    if (getBarnacleVacuumCount() >= Mathf.Floor(barnacles.Length * tweakables.barnacleCompletionPercentageDuringMonologue))
                    {
                        // Vacuuming the floored barnacleCompletionPercentageDuringMonologue share
                        // ends the monologue early; for example, 10 barnacles at 0.5 need 5.
                        whaleState = WhaleStates.CompleteBarnacles;
                    }

                    yield return null;
                }
            }

            #endregion

            #region BARNACLE REQUEST


            paddingTimer = tweakables.barnaclePleaPadding;
            // This loop runs even after an early end and stops once floor(barnacles.Length ×
            // barnacleCompletionPercentage) barnacles are vacuumed. If that target is already met,
            // it is skipped at once.
            while (getBarnacleVacuumCount() < Mathf.Floor(barnacles.Length * tweakables.barnacleCompletionPercentage))
            {
                //cache current plug count
                if (currentPlugCount != getPlugCount())
                {
                    if (!whaleCompleted)
                    {
                        if (currentPlugCount < getPlugCount())
                        {
                            delayTransitionCountdown = delayTransitionTime;
                        }
                        currentPlugCount = getPlugCount();
                        if (getPlugCount() < plugs.Length)
                        {
                            currentTransitionTime = tweakables.transitionTime;
                        }
                        else
                        {
                            currentTransitionTime = tweakables.completeTransitionTime;
                        }
                    }
                }

                UpdateWhaleDistortion();
                if (!cableTaskCompleted)
                {
                    if (getPlugCount() >= outlets.Length)
                    {
                        cableInterrupt = true;
                        cableTaskCompleted = true;
                    }
                }

                //INTERRUPTERRRRRR
                if (cableInterrupt && delayTransitionCountdown <= 0f)
                {
                    // Here the cable-complete line overwrites whatever is playing, with no
                    // interruptibility check, and restarts the plea padding.
                    whaleDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.aFinishPluggingCables);
                    cableInterrupt = false;
                    paddingTimer = tweakables.barnaclePleaPadding;
                }
                //BARNACLE FEEDBACK
                if (getBarnacleVacuumCount() > currentBarnacleCount)
                {
                    barnaclePendingFeedback = true;
                    currentBarnacleCount = getBarnacleVacuumCount();
                }

                if (barnaclePendingFeedback)
                {
                    // Each new vacuum overwrites the current speech with a barnacle line and
                    // resets the padding to the encouragement interval.
                    whaleDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.bBarnacleInterruptions[Mathf.FloorToInt(Random.Range(0, tweakables.dialogue.bBarnacleInterruptions.Length))]);
                    barnaclePendingFeedback = false;
                    paddingTimer = tweakables.barnacleEncouragementPadding;
                }

                //GIVE MORE BARNACLE ADVICE
                if (paddingTimer > 0f)
                {
                    // The padding only counts down in silence, so the next line comes a fixed time
                    // after the last one ends.
                    if (!whaleDialogueSource.isPlaying)
                    {
                        paddingTimer -= Time.deltaTime;
                    }                    
                }
                else
                {
                    // Nothing vacuumed yet gives a plea; otherwise the whale gives encouragement.
                    if (getBarnacleVacuumCount() <= 0)
                    {
                        whaleDialogueSource.PlayClip(tweakables.dialogue.bBarnaclePleas[Mathf.FloorToInt(Random.Range(0, tweakables.dialogue.bBarnaclePleas.Length))]);
                        paddingTimer = tweakables.barnaclePleaPadding;
                    }
                    else
                    {
                        whaleDialogueSource.PlayClip(tweakables.dialogue.bBarnacleEncouragement[Mathf.FloorToInt(Random.Range(0, tweakables.dialogue.bBarnacleEncouragement.Length))]);
                        paddingTimer = tweakables.barnacleEncouragementPadding;
                    }
                }

                yield return null;
            }

            whaleState = WhaleStates.CompleteBarnacles;
            #endregion
        }

        #region BARNACLE COMPLETE
        if (whaleState == WhaleStates.CompleteBarnacles)
        {
            // The first thank-you line plays without delay. Each line's postPadding is waited out
            // after it finishes playing, before the next line starts.
            paddingTimer = 0f;
            for (int i = 0; i < tweakables.dialogue.cBerniceThanks.Length; i++)
            {
                while (paddingTimer > 0f)
                {
                    paddingTimer -= Time.deltaTime;
                    yield return null;
                }
                whaleDialogueSource.ForcePlayClipOverwrite(tweakables.dialogue.cBerniceThanks[i]);
                paddingTimer = tweakables.dialogue.cBerniceThanks[i].postPadding;

                //SEND HEADSET OFF AFTER MONOLOOUGE
                if (i == tweakables.dialogue.cBerniceThanks.Length - 1)
                {
                    // The headset appears as the last thank-you line starts. The archive state
                    // moves to Hernandez, which sends later visits down the second-visit path.
                    headset.gameObject.SetActive(true);
                    headsetEffect.gameObject.SetActive(true);

                    PersistentDataManager.OverwriteArchiveState(VVR_Archive.ArchiveStates.Hernandez);
                }

                while (whaleDialogueSource.isPlaying)
                {
                    yield return null;
                }
            }
            paddingTimer = tweakables.postHeadSetDialoguePadding;
            // giveHint is set to true only here. A coroutine that starts directly in PostHeadset
            // keeps it false, so its alternation begins with a pass line.
            giveHint = true;
            whaleState = WhaleStates.PostHeadset;
        }
        #endregion

        #region POST HEADSET
        // Nothing inside changes whaleState, so this loop does not exit. Each pass with
        // paddingTimer above zero yields one frame, while the pass that plays a clip refills the
        // timer without yielding.
        while (whaleState == WhaleStates.PostHeadset)
        {
            if (paddingTimer > 0)
            {
                if (!whaleDialogueSource.isPlaying)
                {
                    paddingTimer -= Time.deltaTime;
                }
                //once the headset has been grabbed, turn off the particle effect
                if (headsetEffect.activeSelf)
                {
                    // The grab is detected by comparing EagerMaster's leashGrabbed with the
                    // headset, and it is only checked on padding passes.
                    if (EagerMaster.instance.leashGrabbed == headset)
                    {
                        headsetEffect.SetActive(false);
                    }
                }
                yield return null;
            }
            else
            {
                if (secondVisit)
                {
                    if (giveHint)
                    {
                        whaleDialogueSource.PlayClip(tweakables.dialogue.dBerniceHints[Mathf.FloorToInt(Random.Range(0, tweakables.dialogue.dBerniceHints.Length))]);
                    }
                    else
                    {
                        whaleDialogueSource.PlayClip(tweakables.dialogue.dBernicePassDialogue[Mathf.FloorToInt(Random.Range(0, tweakables.dialogue.dBernicePassDialogue.Length))]);
                    }
                    giveHint = !giveHint;
                }
                else
                {
                    whaleDialogueSource.PlayClip(tweakables.dialogue.dBerniceHints[Mathf.FloorToInt(Random.Range(0, tweakables.dialogue.dBerniceHints.Length))]);
                }
                paddingTimer = tweakables.postHeadSetDialoguePadding;
            }
        }
        #endregion
    }

    /// <summary>
    /// Sets _BlockScale directly to the level for the current plug count on both shared materials;
    /// counts other than 1 to 3 use blockyMinDistortion.
    /// </summary>
    private void DistortWhale()
    {
        float minDistortion = 0f;
        float maxDistortion = 0f;
        float blockyScale = 0f;
        switch (getPlugCount())
        {
            default:
                blockyScale = tweakables.blockyMinDistortion;

                break;
            case 1:
                blockyScale = tweakables.blockyOneCableDistortion;

                break;
            case 2:
                blockyScale = tweakables.blockyTwoCabeDistortion;

                break;
            case 3:
                blockyScale = tweakables.blockyComplete;

                break;
        }
        whaleMaterial.SetFloat("_BlockScale", blockyScale);
        barnacleMaterial.SetFloat("_BlockScale", blockyScale);
    }

    /// <summary>
    /// The coroutine calls this each frame. While a transition is active it first waits out
    /// delayTransitionCountdown, then eases _BlockScale toward the target for the current plug
    /// count using t = sin(progress × π/2). Because each lerp starts from the value written the
    /// frame before, the approach compounds and runs faster than the sine alone. When the time runs
    /// out with all plugs in, the whale is marked complete, set to blockyMassive, and barnacle
    /// colliders are enabled.
    /// </summary>
    private void UpdateWhaleDistortion()
    {
        if (!whaleCompleted)
        {
            if (currentTransitionTime > 0f)
            {
                if (delayTransitionCountdown > 0f)
                {
                    delayTransitionCountdown -= Time.deltaTime;
                }
                else
                {
                    currentTransitionTime -= Time.deltaTime;
                    float tChange = 0f;
                    if (getPlugCount() < plugs.Length)
                    {
                        // Example: transitionTime 2 s with 1 s left gives progress 0.5 and an
                        // eased t of about 0.707; near the end t approaches 1.
                        tChange = (tweakables.transitionTime - currentTransitionTime) / tweakables.transitionTime;
                    }
                    else
                    {
                        tChange = (tweakables.completeTransitionTime - currentTransitionTime) / tweakables.completeTransitionTime;
                    }

                    tChange = Mathf.Sin(tChange * Mathf.PI * 0.5f);

                    float whaleScale = whaleMaterial.GetFloat("_BlockScale");
                    switch (getPlugCount())
                    {
                        default:
                            whaleScale = Mathf.Lerp(whaleScale, tweakables.blockyMinDistortion, tChange);
                            break;
                        case 1:
                            whaleScale = Mathf.Lerp(whaleScale, tweakables.blockyOneCableDistortion, tChange);
                            break;
                        case 2:
                            whaleScale = Mathf.Lerp(whaleScale, tweakables.blockyTwoCabeDistortion, tChange);
                            break;
                        case 3:
                            whaleScale = Mathf.Lerp(whaleScale, tweakables.blockyComplete, tChange);
                            break;
                    }
                    whaleMaterial.SetFloat("_BlockScale", whaleScale);
                    barnacleMaterial.SetFloat("_BlockScale", whaleScale);
                }
            }
            else if (getPlugCount() >= plugs.Length)
            {
                // whaleCompleted latches, so later plug changes no longer affect distortion or
                // currentPlugCount.
                whaleCompleted = true;
                whaleMaterial.SetFloat("_BlockScale", tweakables.blockyMassive);
                barnacleMaterial.SetFloat("_BlockScale", tweakables.blockyMassive);

                for (int b = 0; b < barnacles.Length; b++)
                {
                    barnacles[b].gameObject.GetComponent<Collider>().enabled = true;
                }
            }
        }

    }
    /// <summary>
    /// A plugged-in plug counts only when no later plug shares its targetTransformReference, so
    /// plugs in the same outlet count once; for example, plugs in outlets A, A and B give 2.
    /// </summary>
    private int getPlugCount()
    {
        int count = 0;
        bool uniqueOutlet = true;

        for (int i = 0; i < plugs.Length; i++)
        {
            uniqueOutlet = true;
            if (plugs[i].pluggedIn)
            {
                for (int j = 0; j < plugs.Length; j++)
                {
                    if (plugs[j].pluggedIn && j > i && plugs[j].targetTransformReference == plugs[i].targetTransformReference)
                    {
                        uniqueOutlet = false;
                    }
                }
                if (uniqueOutlet)
                    count++;
            }
        }
        return count;
    }
    /// <summary>
    /// This uses the same distinct-outlet count divided by plugs.Length − 1. With 3 plugs in 2
    /// distinct outlets it gives 1.0, and with a single plug the float division is by zero.
    /// </summary>
    private float getPlugCompletion()
    {
        float percentage = 0f;
        float count = 0f;
        bool uniqueOutlet = true;

        for (int i = 0; i < plugs.Length; i++)
        {
            uniqueOutlet = true;
            if (plugs[i].pluggedIn)
            {
                for (int j = 0; j < plugs.Length; j++)
                {
                    if (plugs[j].pluggedIn && j > i && plugs[j].targetTransformReference == plugs[i].targetTransformReference)
                    {
                        uniqueOutlet = false;
                    }
                }
                if (uniqueOutlet)
                    count++;
            }
        }
        percentage = count / ((plugs.Length * 1f) - 1);
        return percentage;
    }

    /// <summary>
    /// A barnacle counts as vacuumed once its state is anything other than wholeStatic or
    /// wholeShaking.
    /// </summary>
    private int getBarnacleVacuumCount()
    {
        int count = 0;
        for (int i = 0; i < barnacles.Length; i++)
        {
            if (barnacles[i].currentObjectState != VVRConsumable.objectState.wholeStatic && barnacles[i].currentObjectState != VVRConsumable.objectState.wholeShaking)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Sets _SuckUp to 0.66 on each partially consumed barnacle; Renderer.material gives each
    /// renderer its own material instance.
    /// </summary>
    private void distortPartialBarnacles()
    {
        for (int i = 0; i < partiallyConsumedBarnacles.Length; i++)
        {
            partiallyConsumedBarnacles[i].material.SetFloat("_SuckUp", 0.66f);
        }

    }

    /// <summary>
    /// Returns the headset to the pose recorded in SetUpSceneObjects, turns off gravity, zeroes its
    /// motion and shows the effect again. WhaleBoundingBox calls it when the headset leaves its
    /// trigger.
    /// </summary>
    public void ResetHeadset()
    {
        headset.transform.position = headsetStartPosition;
        headset.transform.rotation = headsetStartRotation;
        headset.rb.useGravity = false;
        headset.rb.velocity = Vector3.zero;
        headset.rb.angularVelocity = Vector3.zero;
        headsetEffect.gameObject.SetActive(true);
    }
}
