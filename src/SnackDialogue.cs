/*
 * Serializable set of the snack job's voice lines, laid out in the order VVR_JobSnack plays them:
 * intro, critiques, toast feedback, stop and vacuum monologue, vacuum reaction, then yells.
 */
using System;
using UnityEngine;

[Serializable]
public class SnackDialogue
{
	[Header("Intro Dialogue:")]
	public NPCDialogueClip OhItsYou;
	public NPCDialogueClip LetsGetStarted;
	public NPCDialogueClip PutThemOnMe;
	public NPCDialogueClip HopeForImprovement;

	[Header("Critiques:")]
	public NPCDialogueClip[] Critiques;

	[Header("Feedback:")]
	public FeedbackDialogueGroup Underdone;
	public FeedbackDialogueGroup Perfect;
	public FeedbackDialogueGroup Burnt;
	public FeedbackDialogueGroup BurntAngry;

	[Header("Stop/Vacuum Dialogue:")]
	public NPCDialogueClip Stop;
	/// <summary>
	/// VVR_JobSnack replays index 4 as a reminder, so this array needs at least five clips.
	/// </summary>
	public NPCDialogueClip[] VacuumMonologue;

	[Header("Vacuum Reaction:")]
	public NPCDialogueClip WhatsThis;
	public NPCDialogueClip YesItIs;
	public NPCDialogueClip NoWordOfThis;
	public NPCDialogueClip ImReady;

	[Header("Yells:")]
	public NPCDialogueClip[] Yells;
}
