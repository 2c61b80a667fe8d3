using UnityEngine;

[System.Serializable]
public class DialoguePlaybackInstance
{
    /// <summary>
    /// Progress fractions of the clip length: a line may restart from the beginning only before 30
    /// %, and may be interrupted at all only before 80 %.
    /// </summary>
    private const float maxResetLineDialogueCompletion = 0.30f;
    private const float maxInterruptionDialogueCompletion = 0.8f;

    public NPCDialogueClip mClipData;
    public GvrAudioSource mSource;
    private DialogueSegment currentDialogueSegment;
    // Playback data
    public float progressTime;
    public DialoguePlaybackProgress playbackProgress;
    public int interruptionCount;
    public bool isInterruption;
    public bool interruptingOnDelay;
    public float timeToInterrupt;

    public DialoguePlaybackInstance(NPCDialogueClip clipIn, GvrAudioSource sourceIn, bool isInterruptionIn)
    {
        mClipData = clipIn;
        progressTime = 0f;
        playbackProgress = DialoguePlaybackProgress.prePadding;
        mSource = sourceIn;
        isInterruption = isInterruptionIn;
    }

    /// <summary>
    /// Request that this dialogue be interrupted by the clip passed in. 
    /// </summary>
    /// <param name="owner">VVRDialogueSource that referenced the dialogueClip and called the InterruptWithClip method</param>
    /// <param name="clip">The clip that wants to interrupt this one <see cref="VVRDialogueSource"/></param>
    /// <returns>Whether or not this line can be interrupted by the passed in clip.</returns>
    public bool TryInterruptClip(VVRDialogueSource owner, NPCDialogueClip clip)
    {
        Interruptability interruptType;
        // choose which interruptability property will determine the interruption handling behavior    
        interruptType = playbackProgress == DialoguePlaybackProgress.playingSample ? mClipData.mInterruptability : mClipData.paddingInterruptability;

        switch (interruptType)
        {
            case Interruptability.uninterruptable: // We can not be interrupted.
                return false;
            case Interruptability.limitedInterruptions: // We can be interrupted, but only as long as we haven't been interrupted yet
                // interruptionCount is incremented inside interrupt, so a limited line accepts one
                // interruption at most.
                if (interruptionCount < 1 && GetNormalizedPlaybackT() < maxInterruptionDialogueCompletion)
                {
                    return interrupt(owner, clip);
                }
                return false;
            case Interruptability.unlimitedInterruptions: // We can always be interrupted.
                // Lines with custom segments ignore the 80 % limit and leave the decision to the
                // segment rules.
                if(GetNormalizedPlaybackT() < maxInterruptionDialogueCompletion || mClipData.hasCustomInterrupts)
                {
                    return interrupt(owner, clip);
                }
                return false;
            default:
                return false;
        }
    }

    private bool interrupt(VVRDialogueSource owner, NPCDialogueClip clip)
    {
        // The count is incremented before the restart check below, so the first interruption
        // finds it at 1 there.
        interruptionCount++;
        // If there are no custom interrupts defined
        if (!mClipData.hasCustomInterrupts || mClipData.customInterruptTimes.Length < 1)
        {
            // Check if we can start over
            if (playbackProgress == DialoguePlaybackProgress.playingSample && GetNormalizedPlaybackT() < maxResetLineDialogueCompletion && interruptionCount == 1)
            {
                playbackProgress = DialoguePlaybackProgress.prePadding;
                progressTime = 0f;
            }
            // If we can't just stop progressing. A line cut in its padding keeps its place in
            // the padding, since paused resumes into the sample.
            else if (playbackProgress == DialoguePlaybackProgress.playingSample)
            {
                playbackProgress = DialoguePlaybackProgress.paused;
            }
            return true;
        }

        if (mClipData.customInterruptTimes.Length > 0)
        {
            DialogueSegment rightDialogue = findNearestCustomInterrupt();

            // An endTime of 0 means "until the end of the clip"; the segment object is shared clip
            // data, so this change persists.
            if(rightDialogue.endTime == 0)
            {
                rightDialogue.endTime = mClipData.clip.length;
            }

            if (rightDialogue.mInterruptability != Interruptability.uninterruptable)
            {
                // If the time to interrupt is before the rewind time - rewind the playback head and pause the playback
                if (progressTime < rightDialogue.getResetBound())
                {
                    progressTime = rightDialogue.startTime;
                    playbackProgress = DialoguePlaybackProgress.paused;
                    return true;
                }
                // If the time to interrupt is after the rewind value but before the continue playback value, we pasue immediately.
                if (progressTime > rightDialogue.getResetBound() && progressTime < rightDialogue.getContinueBound())
                {
                    playbackProgress = DialoguePlaybackProgress.paused;
                    return true;
                }
                // If the time to interrupt is after the forced playback value - we move forward and wait for the current segment to end before interrupting.
                if (progressTime > rightDialogue.getContinueBound() && progressTime < rightDialogue.endTime)
                {
                    interruptingOnDelay = true;
                    timeToInterrupt = rightDialogue.endTime - progressTime;
                    owner.InterruptOnDelay((rightDialogue.endTime - progressTime), clip);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        // Progress exactly on a bound, or at or past endTime, matches no branch and refuses the
        // interruption.
        return false;
    }

    /// <summary>
    /// Immediately pauses this dialogue.
    /// </summary>
    public void Pause()
    {
        playbackProgress = DialoguePlaybackProgress.paused;
        mSource.Pause();
    }

    /// <summary>
    /// Advances a state machine that runs prePadding, then playingSample, then postPadding, then
    /// finished; paused resumes into playingSample on the next tick.
    /// </summary>
    public void PlayUpdate(float deltaTime)
    {
        progressTime += deltaTime;

        if(mClipData.hasCustomInterrupts)
        {
            findCurrentDialogueClip(progressTime);
        }

        // We're in prePadding
        if (playbackProgress == DialoguePlaybackProgress.prePadding)
        {
            silenceSource();
            // If pre-padding has ended, we start playing the sample.
            if (progressTime > mClipData.prePadding)
            {
                loadSourceClip(mClipData.clip);
                playbackProgress = DialoguePlaybackProgress.playingSample;
                // progressTime is reused per phase: padding phases count elapsed seconds, while
                // playingSample mirrors mSource.time.
                progressTime = 0f;
            }
        }
        // We're resuming playback after a pause
        else if (playbackProgress == DialoguePlaybackProgress.paused)
        {
            // Resumes at progressTime, which is either the time where the sample was paused or a
            // segment start set by interrupt.
            loadSourceClip(mClipData.clip, progressTime);
            playbackProgress = DialoguePlaybackProgress.playingSample;
        }
        // We're playing our sample
        else if (playbackProgress == DialoguePlaybackProgress.playingSample)
        {
            progressTime = mSource.time;
            // A source that stops for any reason, including being paused externally, is treated as
            // the end of the sample.
            if (!mSource.isPlaying)
            {
                playbackProgress = DialoguePlaybackProgress.postPadding;
                progressTime = 0f;
            }
        }
        // We're in the post Padding time
        else if (playbackProgress == DialoguePlaybackProgress.postPadding)
        {
            silenceSource();
            if (progressTime > mClipData.postPadding)
            {
                playbackProgress = DialoguePlaybackProgress.finished;
            }
        }
    }

    private void silenceSource()
    {
        if (mSource.isPlaying)
        {
            mSource.Stop();
            mSource.clip = null;
        }
    }

    private void loadSourceClip(AudioClip clipIn)
    {
        progressTime = 0f;
        mSource.clip = clipIn;
        mSource.time = 0;
        mSource.Play();
    }

    private void loadSourceClip(AudioClip clipIn, float timeIn)
    {
        mSource.clip = clipIn;
        mSource.time = timeIn;
        mSource.Play();
    }

    /// <summary>
    /// Returns 0 outside the sample, so padding phases always count as under both completion
    /// thresholds.
    /// </summary>
    private float GetNormalizedPlaybackT()
    {
        if (playbackProgress == DialoguePlaybackProgress.playingSample)
        {
            return progressTime / mClipData.clip.length;
        }
        return 0f;
    }

    /// <summary>
    /// Leaves playbackProgress alone: interrupt pauses the line only when it takes the
    /// interruption, so a refused or delayed one lets the line play on.
    /// </summary>
    private DialogueSegment findNearestCustomInterrupt()
    {
        DialogueSegment rightSegment = mClipData.customInterruptTimes[0];

        if (rightSegment.startTime > progressTime)
        {
            return mClipData.customInterruptTimes[0];
        }

        for (int i = 0; i < mClipData.customInterruptTimes.Length; i++)
        {
            DialogueSegment dia = mClipData.customInterruptTimes[i];
            if (progressTime <= dia.startTime && progressTime >= rightSegment.startTime)
            {
                return rightSegment;
            }
            else if (currentDialogueSegment.startTime >= dia.startTime && progressTime <= currentDialogueSegment.endTime)
            {
                return currentDialogueSegment;
            }
            rightSegment = mClipData.customInterruptTimes[i];
        }

        Debug.LogWarning("Couldn't find a breakpoint");
        return mClipData.customInterruptTimes[0];
    }

    private void findCurrentDialogueClip(float time)
    {
        if (mClipData.customInterruptTimes.Length > 0)
        {
            for (int i = 0; i < mClipData.customInterruptTimes.Length; i++)
            {
                if (progressTime >= mClipData.customInterruptTimes[i].startTime && progressTime < mClipData.customInterruptTimes[i].endTime)
                {
                    currentDialogueSegment =  mClipData.customInterruptTimes[i];
                }
            }
            // A segment found on an earlier tick is kept when no segment contains progressTime;
            // the first segment is used only when none has been found yet.
            if(currentDialogueSegment == null)
            {
                currentDialogueSegment = mClipData.customInterruptTimes[0];
            }
        }
        else
        {
            currentDialogueSegment = null;
        }
    }

    public DialogueSegment GetCurrentDialogueSegment()
    {
        return currentDialogueSegment;
    }
}

[System.Serializable]
public class DialogueSegment
{
    public float startTime;
    [HideInInspector]
    private float resetBound;
    [HideInInspector]
    private float continueBound;
    public float endTime;
    public float maxTimeToRestart = 1;
    public float minTimeForceCompletion = 2;

    public Interruptability mInterruptability = Interruptability.unlimitedInterruptions;
    /// <summary>
    /// The reset bound is startTime + maxTimeToRestart, for example 2 + 1 = 3.
    /// </summary>
    public float getResetBound()
    {
        resetBound = startTime + maxTimeToRestart;
        return resetBound;
    }

    /// <summary>
    /// The continue bound is endTime − minTimeForceCompletion, for example 6 − 2 = 4; within those
    /// final seconds, interruptions are delayed.
    /// </summary>
    public float getContinueBound()
    {
        continueBound = endTime - minTimeForceCompletion;
        return continueBound;
    }
}
