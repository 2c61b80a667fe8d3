/*
 * Defines the content asset for the first tumbleweed scene. It holds a serializable group of named
 * dialogue clips and reaction clip lists, plus wait and section lengths that are set per asset in
 * the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TumbleweedOneDialogue
{
	[Header("Intro Sequence")]
	public NPCDialogueClip Yeehaw;
	public NPCDialogueClip Intro;
	public NPCDialogueClip StartOffGentle;
	public NPCDialogueClip WrapYerMitts;
	public NPCDialogueClip TooFast;

	[Header("Main Sequence")]
	public NPCDialogueClip NowWereCookin;
	public NPCDialogueClip GrizzlyTerritory;
	public NPCDialogueClip GrizzlyAttack;
	public NPCDialogueClip ThatsTheTicket;

	[Header("Final Sequence")]
	public NPCDialogueClip BadReview;
	public NPCDialogueClip GoodReview;

	[Header("Tumbling Reactions")]
	public List<NPCDialogueClip> whistles;
	public List<NPCDialogueClip> warningsFront;
	public List<NPCDialogueClip> warningsSide;
	public List<NPCDialogueClip> complaints;
	public List<NPCDialogueClip> screamClips;
	public List<NPCDialogueClip> respawnLines;
}

//Time to make the scriptableObject itself, dialogue should remain consistent across plays.
[CreateAssetMenu(fileName = "New Tumbleweed One Sequence Content", menuName = "BrabeMex/Create Tumbleweed One Sequence Content", order = 1)]
public class TumbleweedOneScriptableObject : ScriptableObject
{
	[Header("Dialogue:")]
	public TumbleweedOneDialogue dialogue;

	[Header("Tweakables:")]
	public float firstWait = 5f;
	public float tumbleSectionOne = 15f;
	public float grizzlyWait = 3f;
	public float tumbleSectionTwo = 15f;
	public float tumbleSectionThree = 7f;
	public float tumbleSectionFour = 10f;
}
