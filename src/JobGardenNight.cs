/*
 * Runs a scripted garden scene. On first activation, it records the vacuum fill level, queues the
 * elevator scene, and starts two coroutines that share mainCoroutine and vacuumingLevel. The main
 * coroutine plays dialogue and waits for the player, then the broom, then sweeping, and afterwards
 * regrows the dirt piles. The watcher coroutine stops that sequence if vacuumFill changes and
 * switches to vacuum dialogue. It also leaves for backstage once sprinkles is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using Edelweiss.Coroutine;
using UnityEngine;

public class JobGardenNight : SceneBehaviorJob
{
    [Header("References:")]
    [SerializeField] private GardenNightScriptableObject gardenScriptable;
    [SerializeField] private VVRDialogueSource sprinklesDialogue;
    [SerializeField] private GvrAudioSource sprinklesAudioSource;

    [SerializeField] private ObjectPinwheel sprinkles;
    [SerializeField] private ObjectTrigger playerTrigger;

    [Header("Sweeping Sequence:")]
    [SerializeField] private ObjectBroom broom;
    [SerializeField] private List<GameObject> dirtPiles;
    private Vector3 dirtPileSize;
    private SafeCoroutine mainCoroutine;
    private float vacuumFill;
    private bool vacuumingLevel;
    private int dirtRemaining;
    /// <summary>
    /// Sweeping counts as done once no more than this many large piles remain.
    /// </summary>
    private int targetDirtForReset = 3;

    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();
        // This baseline is how SprinklesAliveCheck detects vacuum use: any later difference in
        // EagerMaster.instance.vacuumFill counts.
        vacuumFill = EagerMaster.instance.vacuumFill;
        mainCoroutine = GlobalCoroutineContainer.AddThread(GardenNightCoroutine(), this);
        GlobalCoroutineContainer.AddThread(SprinklesAliveCheck(), this);
        EagerScenes.instance.LoadQueue("VVR_BACKSTAGE_ELEVATOR");
    }

    void OnEnable()
    {
    }

    void Start()
    {
        // All piles regrow to the first pile's scale, so dirtPiles needs at least one entry when
        // Start runs.
        dirtPileSize = dirtPiles[0].transform.localScale;
    }

    IEnumerator GardenNightCoroutine()
    {
        yield return null;

        sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wCryLoop);
        sprinklesAudioSource.loop = true;
        // The cry clip loops until the player enters playerTrigger, and looping is turned off
        // before the forced overwrite.
        while (!playerTrigger.playerInside) { yield return null; }
        sprinklesAudioSource.loop = false;
        sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.wWhatAreYouDoingHere);
        sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wItDoesntEvenMatter);
        sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wTakeTheBroom);
        sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wDeadToMe);
        // Waits until the leash holds the broom's own ObjectBase component.
        while (EagerMaster.instance.leashGrabbed != broom.GetComponent<ObjectBase>()) { yield return null; }
        sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sStartSweeping);
        sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sSideToSide);
        sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sInsideAndOut);
        sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sSweepFaster);
        sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sSweepUpYourShame);

        bool dirtSweptUp = false;
        // Each pass recounts active piles whose renderer bounds diagonal exceeds 0.5 and breaks
        // once the count exceeds the threshold. For example, five large piles reach a count of 4,
        // so the loop yields and retries; three large piles leave dirtSweptUp true.
        while (!dirtSweptUp)
        {
            dirtSweptUp = true;
            dirtRemaining = 0;
            for (int i = 0; i < dirtPiles.Count; i++)
            {
                if (dirtPiles[i] != null && dirtPiles[i].activeInHierarchy)
                {
                    if (dirtPiles[i].GetComponent<Renderer>().bounds.size.magnitude > 0.5f)
                    {
                        dirtRemaining++;
                        if (dirtRemaining > targetDirtForReset)
                        {
                            dirtSweptUp = false;
                            break;
                        }
                    }
                }
            }
            yield return null;
        }

        sprinklesAudioSource.loop = false;
        broom.broomCanSweep = false;
        sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.dYouThinkYoureDone);
        while (sprinklesDialogue.isPlaying) { yield return null; }

        float lerpTime = 0;
        // Over roughly one second of deltaTime, this reactivates every pile and grows it from zero
        // to dirtPileSize. If lerpTime overshoots 1 on the last frame, Lerp clamps it.
        while (lerpTime < 1)
        {
            lerpTime += Time.deltaTime;
            for (int i = 0; i < dirtPiles.Count; i++)
            {
                if (dirtPiles[i] != null)
                {
                    dirtPiles[i].gameObject.SetActive(true);
                    dirtPiles[i].transform.localScale = Vector3.Lerp(Vector3.zero, dirtPileSize, lerpTime);
                }
            }
            yield return null;
        }

        sprinklesAudioSource.loop = true;
        sprinklesDialogue.PlayClip(gardenScriptable.dialogue.dDirtDirtDirt);

        yield return null;
    }

    IEnumerator SprinklesAliveCheck()
    {
        yield return null;

        // Unity's overloaded null check makes this loop end when sprinkles is destroyed.
        while (sprinkles != null)
        {
            // vacuumingLevel latches on the first change, so the stop and vNoooo happen only once.
            // After that, vWhy is queued whenever the dialogue source is idle.
            if (!vacuumingLevel && EagerMaster.instance.vacuumFill != vacuumFill)
            {
                if (mainCoroutine != null && mainCoroutine.IsRunning)
                {
                    mainCoroutine.Stop();
                    mainCoroutine = null;
                }
                vacuumingLevel = true;
                sprinklesAudioSource.loop = false;
                sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.vNoooo);
            }
            else if (vacuumingLevel && !sprinklesDialogue.isPlaying)
            {
                sprinklesDialogue.PlayClip(gardenScriptable.dialogue.vWhy);
            }
            yield return null;
        }

        // Stops the main sequence if it is still running, so it cannot continue past the backstage
        // transition.
        if (mainCoroutine != null && mainCoroutine.IsRunning)
        {
            mainCoroutine.Stop();
            mainCoroutine = null;
        }
        GoToBackstage();
    }
}
