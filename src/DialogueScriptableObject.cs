using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FeedbackDialogueGroup
{
    public enum FeedbackExhaustedBehavior
    {
        restartList,
        stayOnLastLine,
    }
    public List<AudioClip> feedbackDialogue; // The owner must have a list of dialogue
    public FeedbackExhaustedBehavior mFeedbackExhaustedBehavior;
    [NonSerialized]
    private int dialogueIndex = 0; // Index into the list of dialogue from the npc

    /// <summary>
    /// A request to play the next feedback dialogue from my list.
    /// </summary>
    /// <returns>The AudioClip to be played.</returns>
    /// <remarks>If the feedback list is exhausted, behaviour will be dictated by mFeedbackExhaustedBehavior.</remarks>
    public AudioClip FireFeedbackClip()
    {
        if (dialogueIndex >= feedbackDialogue.Count)
        {
            if (mFeedbackExhaustedBehavior == FeedbackExhaustedBehavior.restartList)
            {
                dialogueIndex = 0; // Loop through the feedback if we're out of dialogue.
            }
            else if (mFeedbackExhaustedBehavior == FeedbackExhaustedBehavior.stayOnLastLine)
            {
                // Pinned to the last line, so every later call repeats that clip.
                dialogueIndex = feedbackDialogue.Count - 1;
            }

        }

        var clip = feedbackDialogue[dialogueIndex];
        dialogueIndex++;
        return clip; // We're being fired! return the clip this npc wants to say.
    }

    /// <summary>
    /// Does not move the sequential index; the index must be within range.
    /// </summary>
    public AudioClip FireFeedbackClip(int index)
    {
        return feedbackDialogue[index];
    }
}

[Serializable]
public class HurryUpDialogueUnit
{
    [Serializable]
    public class HurryUpDialogue
    {
        public float time;
        [SerializeField]
        private NPCDialogueClip clip; // Clip to play if time is reached;
        public bool fired;

        public NPCDialogueClip Fire()
        {
            fired = true;
            return clip;
        }
    }

    [SerializeField]
    private List<HurryUpDialogue> hurryUps;
    private float timer;
    private DialoguePlaybackInstance dialogueInstance;

    public bool hasFiredOnce { get; private set; }

    public void Reset()
    {
        hasFiredOnce = false;
        timer = 0f;
        dialogueInstance = null;
        for (int i = 0; i < hurryUps.Count; i++)
        {
            hurryUps[i].fired = false;
        }
    }

    /// <summary>
    /// Counts toward the next reminder only when nothing has fired yet, or when the last reminder
    /// has finished or was not started.
    /// </summary>
    public void Tick(float deltaTime, VVRDialogueSource dSource)
    {
        if (!hasFiredOnce || dialogueInstance == null || dialogueInstance.playbackProgress == DialoguePlaybackProgress.finished)
        {
            timer += deltaTime;
            for (int i = 0; i < hurryUps.Count; i++)
            {
                if (!hurryUps[i].fired && timer >= hurryUps[i].time)
                    {
                    dialogueInstance = dSource.InterruptWithClip(hurryUps[i].Fire(), false, false, false);
                    hasFiredOnce = true;
                    // At most one reminder per tick; any others that are due fire on later ticks.
                    break; // Don't continue running through the hurry ups.
                }
            }
        }
    }
}

[Serializable]
public class NPCDialogueClip
{
    // Sound Playback properties
    public AudioClip clip;
    /// <summary>
    /// Total time includes padding: a 3 s clip with 0.5 s pre and 1 s post padding gives 4.5 s.
    /// </summary>
    public float duration { get {
            return clip.length + prePadding + postPadding; } } // Clip + Predelay + Postdelay
    public float prePadding;
    public float postPadding;

    // Interruption properties
    public Interruptability mInterruptability = Interruptability.limitedInterruptions;
    public Interruptability paddingInterruptability = Interruptability.unlimitedInterruptions;
    public bool hasCustomInterrupts;
    public uint numberOfSegments;
    public DialogueSegment[] customInterruptTimes;
}

[Serializable]
public class DialogueScriptableObject : ScriptableObject
{
    public NPCDialogueClip dialogueClip;

    /// <summary>
    /// Each segment runs from the previous end time to this one; the last segment runs from the
    /// previous end time to endTime.
    /// </summary>
    public static DialogueScriptableObject CreateDialogueScriptableObject(List<float> endTimes, float endTime, AudioClip newClip)
    {
        // ScriptableObjects are normally created with ScriptableObject.CreateInstance; Unity warns
        // when new is used.
        var so = new DialogueScriptableObject();
        so.dialogueClip = new NPCDialogueClip();

        List<DialogueSegment> interrupts = new List<DialogueSegment>();
        for (int i = 0; i < endTimes.Count; i++)
        {
            DialogueSegment seg = new DialogueSegment();
            if (i == 0)
            {
                seg.startTime = 0f;
                seg.endTime = endTimes[i];
            }
            else if (i < endTimes.Count - 1)
            {
                seg.startTime = endTimes[i - 1];
                seg.endTime = endTimes[i];
            }
            else if (i == endTimes.Count - 1)
            {
                seg.startTime = endTimes[i - 1];
                seg.endTime = endTime;
            }
            interrupts.Add(seg);
        }

        so.dialogueClip.customInterruptTimes = interrupts.ToArray();
        so.dialogueClip.clip = newClip;
        so.dialogueClip.hasCustomInterrupts = true;
        // The clip as a whole is uninterruptable; each segment keeps its default of unlimited
        // interruptions.
        so.dialogueClip.mInterruptability = Interruptability.uninterruptable;
        return so;
    }
}
