/*
 * Serializable bundle of the kitchen job's voice lines, split by inspector headers into intro,
 * toast tutorial, main toast sequence, vacuum sequence and object reactions. Single clips hold one
 * line each, arrays hold several clips, and feedback groups hold the lines for each toast outcome.
 * The letter prefix on each field matches the header group it sits under.
 */
using System;
using UnityEngine;

[Serializable]
public class KitchenDialogue
{
	[Header("Intro Dialogue:")]
	public NPCDialogueClip[] aHeyOverHereAttentionGrabbers;
	public NPCDialogueClip[] aAdditionalAttentionGrabbers;
	public NPCDialogueClip aYoureNewHere;
	public NPCDialogueClip aPickMeUp;
	public NPCDialogueClip aPutMeOnTable;
	public NPCDialogueClip aTableAreYouIncapable;
	public NPCDialogueClip aSlipSomethingMoreComfortable;
	public NPCDialogueClip aChangeRadio;

	[Header("Toast Tutorial Dialogue:")]
	public NPCDialogueClip[] bIndulgeMeTutorialSoliloquy;
	public NPCDialogueClip bPayAttentionInterruption;
	public NPCDialogueClip bClickTheToaster;
	public NPCDialogueClip bPickUpTheToast;
	public NPCDialogueClip[] bToastReady;
	/// <summary>
	/// The three feedback groups match the underdone, perfect and burnt toast outcomes.
	/// </summary>
	public FeedbackDialogueGroup bFeedbackUnderdone;
	public FeedbackDialogueGroup bFeedbackPerfect;
	public FeedbackDialogueGroup bFeedbackBurnt;
	public NPCDialogueClip bButWhyHaveOneToaster;

	[Header("Main Toast Sequence:")]
	public NPCDialogueClip cHowRich;
	public NPCDialogueClip[] cMainToastSoliloquy;
	public FeedbackDialogueGroup cFeedbackUnderdone;
	public FeedbackDialogueGroup cFeedbackPerfect;
	public FeedbackDialogueGroup cFeedbackBurnt;
	/// <summary>
	/// The main sequence adds a fourth group for being too slow, which the tutorial lacks.
	/// </summary>
	public FeedbackDialogueGroup cFeedbackTooSlow;

	[Header("Vacuum Sequence:")]
	public NPCDialogueClip dJustStop;
	public NPCDialogueClip dHighHopes;
	public NPCDialogueClip dVacuumUpThisMess;
	public NPCDialogueClip[] dIneptMonologue;
	public NPCDialogueClip dCleanMeUpAndYouCanGo;
	public NPCDialogueClip dActuallyThatDoesntFeelSoBad;
	public NPCDialogueClip dRightInTheGlobules;
	public NPCDialogueClip dHurryVacuumMeUp;
	public NPCDialogueClip dOneLodgedDeep;
	public NPCDialogueClip dScream;

	[Header("Object Stick Reactions:")]
	public NPCDialogueClip oCarrot;
	public NPCDialogueClip oFrog;
	public NPCDialogueClip oHouesplant;
	public NPCDialogueClip oMug;
	public NPCDialogueClip oToaster;
	public NPCDialogueClip[] oOther;
}
