/*
 * Runs the vacuum tutorial job as a single coroutine that moves step by step through dialogue
 * clips and player actions. Each step plays a clip, waits for it to finish or for a condition, and
 * repeats reminder clips on timers. Along the way it shows and hides boss figures, star ratings,
 * lights and props. The player must pick the vacuum, suck in something, go outside or clear the
 * mugs, fill a flamingo and put the vacuum away. The persisted vacuum flag is cleared on
 * activation and set again before CompleteJob.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VVR_VacuumLevel : SceneBehaviorJob
{
    #region Variables
    [Header("Scene References")]
    public GameObject outsideParent;
    public VVRDialogueSource vocalPoint;
    public GameObject cleanupTool;
    public GameObject cleanupDownArrow;
    public GameObject hacktivitudeParent;
    public GameObject leftLight, rightLight, swipeText, toolText, letterH, activitudeLogo;
    public GameObject foamShaker;
    public VVRConsumable[] consumableCheck;
    public GameObject humanUnionLogo;
    public GvrAudioSource dingSound, lightSound, windSound;
    public GameObject[] bossParents;
    public Rigidbody[] stars;
    public GameObject[] emptyStars;
    public VVRConsumable[] mugs, flamingos;
    public ObjectTrigger outsideTrigger;

    [Header("Sequence Object")]
    public VaccumSequenceScriptableObject tweakables;
    #endregion

    /// <summary>
    /// The persisted vacuum state is reset, so the job always starts without a vacuum; headset
    /// removal stays locked until the end of the sequence.
    /// </summary>
    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();
        StartVacuum();
        Manipulator.SetCanDrop(true);
        EagerHeadsetManager.SetCanRemoveHeadset(false);
        PersistentDataManager.OverwriteHasVaccum(false);
        PersistentDataManager.OverwriteVacuumValue(0f);
    }

    private void StartVacuum()
    {
        GlobalCoroutineContainer.AddThread(VacuumCoroutine(), this);
    }

    IEnumerator VacuumCoroutine()
    {
        // Tracks whether the wind loop has started, so the two places that can start it play it at
        // most once.
        bool windIsPlaying = false;
        lightSound.Play();
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(tweakables.startDelay, this);
        vocalPoint.PlayClip(tweakables.dialogueOptions.weAreHereForYou);

        while (vocalPoint.isPlaying)
            yield return null;



        vocalPoint.PlayClip(tweakables.dialogueOptions.hadEnoughOfBadReviews);

        Vector3 logoScale = humanUnionLogo.transform.localScale;
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.45f, this);

        // The logo shrinks over 0.3 seconds on a squared curve: at 0.15 seconds lerp is 0.25 and
        // the scale is 75 percent.
        float t = 0;
        while (t < 0.3f)
        {
            t += Time.deltaTime;
            float lerp = t / 0.3f;
            lerp *= lerp;
            humanUnionLogo.transform.localScale = logoScale * (1f - lerp);
            yield return null;
        }


        humanUnionLogo.SetActive(false);

        // When the queue is empty, the playback time falls back to the full clip length, so boss 0
        // still appears if the clip is longer than 2 seconds.
        while (vocalPoint.isPlaying)
        {
            if (vocalPoint.GetClipQueue() != null)
            {
                float totalClipLength = tweakables.dialogueOptions.hadEnoughOfBadReviews.clip.length;

                float currentPlaybackTime = totalClipLength;
                if (vocalPoint.GetClipQueue().Count > 0)
                    currentPlaybackTime = vocalPoint.GetClipQueue()[0].progressTime;

                // Boss 0 is shown once more than 2 seconds of the current clip have played.
                if (currentPlaybackTime > 2f)
                {
                    setBossActive(0);
                }
            }

            yield return null;
        }

        vocalPoint.PlayClip(tweakables.dialogueOptions.struggledToSatisfy);

        while (vocalPoint.isPlaying)
        {
            if (vocalPoint.GetClipQueue() != null)
            {
                float totalClipLength = tweakables.dialogueOptions.struggledToSatisfy.clip.length;

                float currentPlaybackTime = totalClipLength;
                if (vocalPoint.GetClipQueue().Count > 0)
                    currentPlaybackTime = vocalPoint.GetClipQueue()[0].progressTime;

                // The playback fraction picks one of four bosses: at 3 seconds into an 8-second
                // clip, progressT is 0.375 and boss 2 is shown. At exactly 0.25, 0.5 or 0.75 no
                // branch fires, so the previous boss stays.
                float progressT = currentPlaybackTime / totalClipLength;

                if (progressT < 0.25f)
                    setBossActive(1);

                if (progressT > 0.25f && progressT < 0.5f)
                    setBossActive(2);

                if (progressT > 0.5f && progressT < 0.75f)
                    setBossActive(3);

                if (progressT > 0.75f)
                    setBossActive(4);
            }

            yield return null;
        }

        // -1 hides every boss.
        setBossActive(-1);

        vocalPoint.PlayClip(tweakables.dialogueOptions.averageRating);

        // emptyStars is indexed alongside stars, so it needs at least as many entries.
        for (int i = 0; i < stars.Length; ++i)
        {
            stars[i].gameObject.SetActive(true);
            emptyStars[i].SetActive(true);
        }

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.5f, this);

        // Runs in parallel, so the stars fall while the rating clip keeps playing.
        GlobalCoroutineContainer.AddThread(DropStarsOnDelay(0.5f), this);

        while (vocalPoint.isPlaying)
            yield return null;

        vocalPoint.PlayClip(tweakables.dialogueOptions.payDependsOnRating);

        while (vocalPoint.isPlaying)
            yield return null;

        vocalPoint.PlayClip(tweakables.dialogueOptions.togetherWeCanReset);

        while (vocalPoint.isPlaying)
            yield return null;

        for (int i = 0; i < stars.Length; ++i)
        {
            stars[i].gameObject.SetActive(false);
            emptyStars[i].SetActive(false);
        }

        dingSound.Play();
        swipeText.SetActive(false);
        toolText.SetActive(true);
        letterH.SetActive(true);
        activitudeLogo.SetActive(true);
        cleanupTool.SetActive(true);

        // Waiting the ding's length keeps the next dialogue from overlapping the chime.
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(dingSound.clip.length, this);
        vocalPoint.PlayClip(tweakables.dialogueOptions.weHacked);

        while (vocalPoint.isPlaying)
            yield return null;

        swipeText.SetActive(true);
        outsideParent.SetActive(true);
        // The vacuum is made available before the swipe instruction, so the player can switch to
        // it during the clip.
        Manipulator.instance.hasVacuum = true;

        if (PersistentDataManager.GetHasAdmin())
        {
            PersistentDataManager.OverwriteHasVaccum(true);

            VVR_HUB.instance.hasCompletedJob = true;
            VVR_HUB.instance.wasInUnion = true;
        }

        // The handle is kept so this clip can be cut short once the player switches to the vacuum.
        DialoguePlaybackInstance purgeClip = vocalPoint.PlayClip(tweakables.dialogueOptions.simplySwipe);

        bool hasPlayedDing = false;

        while (vocalPoint.isPlaying)
        {
            // The ding and purge happen once; the foam shaker is moved far out of the scene at the
            // same moment.
            if (Manipulator.instance.currentManipulatorMode == Manipulator.manipulatorMode.vacuum && !hasPlayedDing)
            {
                dingSound.Play();
                hasPlayedDing = true;
                foamShaker.transform.position = new Vector3(1000f, 1000f, 1000f);
                vocalPoint.PurgePlaybackClipFromQueue(purgeClip);
            }

            yield return null;
        }

        float count = 0f;
        bool reminderPlayed = false;
        // Repeats swipeLeft every 10 seconds until the vacuum is selected, because count is reset
        // after each reminder.
        while (Manipulator.instance.currentManipulatorMode != Manipulator.manipulatorMode.vacuum)
        {
            count += Time.deltaTime;
            if (!reminderPlayed && count > 10f)
            {
                count = 0f;
                vocalPoint.PlayClip(tweakables.dialogueOptions.swipeLeft);
            }

            yield return null;
        }




        if (!hasPlayedDing)
            dingSound.Play();

        // The extra half second after the ding leaves a gap before the nowYou prompt.
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(dingSound.clip.length + 0.5f, this);


        hasPlayedDing = false;

        if (cleanupDownArrow != null)
            cleanupDownArrow.SetActive(true);

        vocalPoint.PlayClip(tweakables.dialogueOptions.nowYou);

        // The first time vacuumFill goes above zero, the ding and wind sound play; the
        // hacktivitude props are hidden for as long as it stays above zero.
        while (vocalPoint.isPlaying)
        {
            if (EagerMaster.instance.vacuumFill > 0f)
            {
                if (!hasPlayedDing)
                {
                    dingSound.Play();
                    hasPlayedDing = true;
                }

                hacktivitudeParent.SetActive(false);

                if (!windIsPlaying)
                {
                    windSound.Play();
                    windIsPlaying = true;
                }
            }

            yield return null;
        }

        float time = 0f;
        // If nothing was sucked in during the clip, nowYou repeats every 8 seconds until
        // vacuumFill rises above zero.
        while (EagerMaster.instance.vacuumFill <= 0f)
        {
            time += Time.deltaTime;
            if (time > 8f)
            {
                time = 0f;
                vocalPoint.PlayClip(tweakables.dialogueOptions.nowYou);
            }
            yield return null;
        }

        vocalPoint.PlayClip(tweakables.dialogueOptions.itsTime);

        if (!hasPlayedDing)
        {
            dingSound.Play();
            hasPlayedDing = true;
        }

        hacktivitudeParent.SetActive(false);
        if (!windIsPlaying)
        {
            windSound.Play();
            windIsPlaying = true;
        }

        bool continueSequence = false;

        // Each pass waits unless the player is inside the outside trigger. Otherwise the loop ends
        // when every consumableCheck entry reads as null, which Unity also reports for destroyed
        // objects, or when any mug has left wholeStatic.
        while (!outsideTrigger.playerInside && !continueSequence)
        {
            continueSequence = true;
            for (int i = 0; i < consumableCheck.Length; ++i)
            {

                if (consumableCheck[i] != null)
                {
                    continueSequence = false;
                }

            }
            for (int i = 0; i < mugs.Length; ++i)
            {
                if (mugs[i].currentObjectState != VVRConsumable.objectState.wholeStatic)
                {
                    continueSequence = true;
                }
            }
            yield return null;
        }

        bool vaccumedMugs = false;

        // The voice source moves to a fixed spot before the next lines.
        vocalPoint.transform.position = new Vector3(0f, 0f, 13f);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);



        // True only when mugs is not empty and every mug is fullyConsumedGlimmer; an empty array
        // gives false.
        vaccumedMugs = mugs.Length > 0;
        for (int i = 0; i < mugs.Length; ++i)
        {
            if (mugs[i].currentObjectState != VVRConsumable.objectState.fullyConsumedGlimmer)
            {
                vaccumedMugs = false;
            }
        }

        leftLight.SetActive(true);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

        vaccumedMugs = mugs.Length > 0;
        for (int i = 0; i < mugs.Length; ++i)
        {
            if (mugs[i].currentObjectState != VVRConsumable.objectState.fullyConsumedGlimmer)
            {
                vaccumedMugs = false;
            }
        }



        vocalPoint.PlayClip(tweakables.dialogueOptions.letsRedistribute);

        // Finishing the mugs while the clip plays cuts all dialogue and skips ahead; the check
        // runs before the recount, so the result from the previous frame is used.
        while (vocalPoint.isPlaying)
        {
            if (vaccumedMugs)
            {
                vocalPoint.PurgeAllDialogue();
                break;
            }
            vaccumedMugs = mugs.Length > 0;
            for (int i = 0; i < mugs.Length; ++i)
            {
                if (mugs[i].currentObjectState != VVRConsumable.objectState.fullyConsumedGlimmer)
                {
                    vaccumedMugs = false;
                }
            }
            yield return null;

        }

        count = 0f;
        // Until every mug is consumed, inhaleSwag repeats every 10 seconds.
        while (!vaccumedMugs)
        {

            count += Time.deltaTime;

            if (count > 10f)
            {
                vocalPoint.PlayClip(tweakables.dialogueOptions.inhaleSwag);
                count = 0f;
            }

            vaccumedMugs = mugs.Length > 0;
            for (int i = 0; i < mugs.Length; ++i)
            {
                if (mugs[i].currentObjectState != VVRConsumable.objectState.fullyConsumedGlimmer)
                {
                    vaccumedMugs = false;
                }
            }
            yield return null;

        }

        dingSound.Play();

        rightLight.SetActive(true);

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);

        vocalPoint.PlayClip(tweakables.dialogueOptions.bitRot);

        while (vocalPoint.isPlaying)
            yield return null;

        bool filledFlamingos = false;
        count = 0f;
        // Any single flamingo in wholeShaking or wholeStatic ends the wait; clickDown repeats
        // every 10 seconds until then.
        while (!filledFlamingos)
        {
            count += Time.deltaTime;

            if (count > 10f)
            {
                vocalPoint.PlayClip(tweakables.dialogueOptions.clickDown);
                count = 0f;
            }

            filledFlamingos = false;

            for (int i = 0; i < flamingos.Length; ++i)
            {
                if (flamingos[i].currentObjectState == VVRConsumable.objectState.wholeShaking || flamingos[i].currentObjectState == VVRConsumable.objectState.wholeStatic)
                {
                    filledFlamingos = true;
                }
            }

            yield return null;
        }

        dingSound.Play();

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.5f, this);

        vocalPoint.PlayClip(tweakables.dialogueOptions.thePower);

        while (vocalPoint.isPlaying)
            yield return null;

        // This needs putAwayVacuum to hold at least two clips: index 0 here and index 1 below.
        if (Manipulator.instance.currentManipulatorMode == Manipulator.manipulatorMode.vacuum)
            purgeClip = vocalPoint.PlayClip(tweakables.dialogueOptions.putAwayVacuum[0]);

        bool awayBool = false;

        while (vocalPoint.isPlaying)
        {
            // Switching away from the vacuum during the clip cuts it and plays the ding, and
            // awayBool prevents a second ding later.
            if (Manipulator.instance.currentManipulatorMode != Manipulator.manipulatorMode.vacuum)
            {
                vocalPoint.PurgePlaybackClipFromQueue(purgeClip);
                awayBool = true;
                dingSound.Play();
            }

            yield return null;
        }

        float countTime = 0;
        // countTime is set to minus the clip length, so the next reminder waits the clip plus 5
        // seconds: with a 3-second clip that is 8 seconds.
        while (Manipulator.instance.currentManipulatorMode == Manipulator.manipulatorMode.vacuum)
        {
            countTime += Time.deltaTime;
            if (countTime > 5f)
            {
                vocalPoint.PlayClip(tweakables.dialogueOptions.putAwayVacuum[1]);
                countTime = -tweakables.dialogueOptions.putAwayVacuum[1].clip.length;
            }
            yield return null;

        }


        if (!awayBool)
            dingSound.Play();

        vocalPoint.PlayClip(tweakables.dialogueOptions.atOurSignal);

        while (vocalPoint.isPlaying)
            yield return null;

        vocalPoint.PlayClip(tweakables.dialogueOptions.yourTask);

        while (vocalPoint.isPlaying)
            yield return null;

        EagerHeadsetManager.SetCanRemoveHeadset(true);

        if (VVR_HUB.instance != null)
            VVR_HUB.instance.wasInUnion = true;

        // If the vacuum is still out, the current mode is passed to SwitchTools and the sequence
        // waits 0.5 seconds before saving the flag and completing the job.
        if (Manipulator.instance.currentManipulatorMode == Manipulator.manipulatorMode.vacuum)
        {
            Manipulator.instance.SwitchTools(Manipulator.instance.currentManipulatorMode);
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
        }

        PersistentDataManager.OverwriteHasVaccum(true);

        CompleteJob();

    }

    /// <summary>
    /// Releases stars 0 to 4 one at a time, d seconds apart, pushing the first four forward or
    /// back; stars must hold at least five bodies.
    /// </summary>
    IEnumerator DropStarsOnDelay(float d)
    {
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(d, this);
        stars[0].isKinematic = false;
        stars[0].AddForce(Vector3.forward * 2f, ForceMode.Impulse);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(d, this);
        stars[1].isKinematic = false;
        stars[1].AddForce(Vector3.forward * -2.5f, ForceMode.Impulse);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(d, this);
        stars[2].isKinematic = false;
        stars[2].AddForce(Vector3.forward * 2f, ForceMode.Impulse);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(d, this);
        stars[3].isKinematic = false;
        stars[3].AddForce(Vector3.forward * -5f, ForceMode.Impulse);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(d, this);
        stars[4].isKinematic = false;
    }

    /// <summary>
    /// Shows only bossParents[n] and hides the rest; -1, or any index outside the array, hides them
    /// all.
    /// </summary>
    void setBossActive(int n)
    {
        if (n == -1)
        {
            for (int i = 0; i < bossParents.Length; ++i)
            {
                bossParents[i].SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < bossParents.Length; ++i)
            {
                if (i == n)
                {
                    bossParents[i].SetActive(true);
                }
                else
                {
                    bossParents[i].SetActive(false);
                }
            }
        }
    }
}
