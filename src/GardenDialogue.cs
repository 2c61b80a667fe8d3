/*
 * Holds references to dialogue clips for a garden scene, grouped in the Unity inspector into seek,
 * secret spot, whispering, watering, potting and placing sequences, plus a set of sound effects.
 * It has no methods and keeps no state beyond these public fields, which are assigned in the
 * inspector.
 */
using UnityEngine;

/// <summary>
/// Serializable lets Unity save and show this class's public fields when an instance is a
/// serialized field of a component or asset, so every clip here is set in the editor rather than in
/// code.
/// </summary>
[System.Serializable]
public class GardenDialogue
{
	/// <summary>
	/// Header only draws a label above the next field in the inspector; the grouping has no effect
	/// at runtime.
	/// </summary>
	[Header("Seek Sequence")]
	public NPCDialogueClip sGigglingStart;
	public NPCDialogueClip sImHidingRightNow;
	public NPCDialogueClip sImInTheGreenhouse;
	public NPCDialogueClip sLetPlayHideNSeek;
	public NPCDialogueClip sCmonTryAndFindMe;
	public NPCDialogueClip sBetYouCantFindMe;
	public NPCDialogueClip sGuess;
	public NPCDialogueClip sGuessPickMeRightUp;
	public NPCDialogueClip sGuessGuessGuess;
	public NPCDialogueClip sGiggle1;
	public NPCDialogueClip sGiggle2;
	public NPCDialogueClip sGiggle3;
	public NPCDialogueClip sGiggle4;
	public NPCDialogueClip sGiggleALot;
	public NPCDialogueClip sThatsNotMe;
	public NPCDialogueClip sDefinitelyNotMe;
	public NPCDialogueClip sWrongAgainTrySomeoneElse;
	public NPCDialogueClip sHelloItsNotMe;
	public NPCDialogueClip sImNotThatGuy;
	public NPCDialogueClip sIsThatWhoYouThinkIAm;
	public NPCDialogueClip sWateringCan;
	public NPCDialogueClip sPlant;
	public NPCDialogueClip sTrowel;
	public NPCDialogueClip sDeadPlant;
	public NPCDialogueClip sHangingPlant;
	public NPCDialogueClip sThisIsFunKeepLooking;
	public NPCDialogueClip sYoureSoCloseBodyWind;
	public NPCDialogueClip sHoverCantCatchMe;
	public NPCDialogueClip sImInTheBucket;
	public NPCDialogueClip sHidingAmbientGiggle;
	/// <summary>
	/// Array fields can hold any number of clips, including none, so code that picks a line from
	/// them must handle a length of zero.
	/// </summary>
	public NPCDialogueClip[] sSpecialObjectLines;
	public NPCDialogueClip[] sGrabAttemptLines;

	[Header("Secret Spot")]
	public NPCDialogueClip sSecretSpotPreGreenhouse;
	public NPCDialogueClip sSecretSpotPostGreenhouse;

	[Header("Whispering Sequence")]
	public NPCDialogueClip wImOutsideNow;
	public NPCDialogueClip wComeOutsideReminder;
	public NPCDialogueClip wPlayWithMe;
	public NPCDialogueClip wPleaseWhisperVeryHard;
	public NPCDialogueClip[] wBreeze;
	public NPCDialogueClip wNowThenLetsPlayGarden;
	public NPCDialogueClip wPutMeInthePlanterReminder;
	public NPCDialogueClip wHurrySoMuchDependsOnIt;

	[Header("Watering Sequence")]
	public NPCDialogueClip wDownToBusinessGardening;
	public NPCDialogueClip wPickUpTheWateringCanReminder;
	public NPCDialogueClip wGardenIsMyTreasure;
	public NPCDialogueClip wDripDrop;
	public NPCDialogueClip wWateringTooSlow;
	public NPCDialogueClip wEqualAmountsOfWater;
	public NPCDialogueClip wYouMissedAPatch;
	public NPCDialogueClip wDripDropSlow;
	public NPCDialogueClip wDontBeTooHasty;
	public NPCDialogueClip wWooooo;
	public NPCDialogueClip wYesYes;
	public NPCDialogueClip wWowLookAtThatFlower;
	public NPCDialogueClip wDoTheCarrots;
	public NPCDialogueClip wIfGrabbed;
	public NPCDialogueClip[] wIfWatered;

	[Header("Potting Sequence")]
	public NPCDialogueClip pPotOfHonour;
	public NPCDialogueClip pPotThatFlowerQuickly;
	public NPCDialogueClip pGently;
	public NPCDialogueClip pUseThisPot;

	[Header("Placing Sequence")]
	public NPCDialogueClip cShinesDownOnUs;
	public NPCDialogueClip cPutItHighUpNoWorms;
	public NPCDialogueClip cNOOOOO;
	public NPCDialogueClip cWhy;
	public NPCDialogueClip cWhyWhy;
	public NPCDialogueClip cMySoul;
	public NPCDialogueClip cTheBeauty;

	[Header("Sound Effects")]
	public AudioClip[] clangSounds;
}
