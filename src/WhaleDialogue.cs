/*
 * Serializable set of dialogue clips for the whale sequence, grouped under inspector headers by
 * stage. The letter prefixes a to d follow the header order: intro, barnacle sequence, its
 * completion and post-headset lines.
 */
using UnityEngine;

[System.Serializable]
public class WhaleDialogue
{
    [Header("Intro Dialogue:")]
    public NPCDialogueClip aBerniceHumming;
    public NPCDialogueClip[] aBerniceMonologue;
    public NPCDialogueClip[] aBerniceMonologueInterruptions;
    public NPCDialogueClip aFinishPluggingCables;

    [Header("Barnacle Sequence:")]
    public NPCDialogueClip[] bBarnaclePleas;
    public FeedbackDialogueGroup bFeedbackBarnacleOff;
    public NPCDialogueClip[] bBarnacleInterruptions;
    public NPCDialogueClip[] bBarnacleEncouragement;

    [Header("Complete Barnacle Sequence:")]
    public NPCDialogueClip[] cBerniceThanks;

    [Header("Post Headset Dialogue:")]
    public NPCDialogueClip[] dBernicePassDialogue;
    public NPCDialogueClip[] dBerniceHints;
}
