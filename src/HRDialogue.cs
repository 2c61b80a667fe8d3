/*
 * Holds the voice clips for one speaking character as public fields, which Unity serializes so
 * each clip can be assigned in the inspector of whatever object embeds this class. The headers
 * only group the fields visually, and each field's one-letter prefix tags the group it sits under.
 * Nothing here plays, orders or checks the clips, so callers reach each clip directly by field
 * name.
 */
using UnityEngine;

/// <summary>
/// Without this attribute Unity would neither serialize nor show an embedded instance of this plain
/// class in the inspector.
/// </summary>
[System.Serializable]
public class HRDialogue
{
    /// <summary>
    /// Header text is display only, so renaming or reordering headers keeps existing assignments,
    /// but renaming a field drops its saved clip reference in existing scenes and assets.
    /// </summary>
    [Header("Chaz Glitch")]
    public NPCDialogueClip gChazVoiceGlitch;

    [Header("Please take this headset")]
    public NPCDialogueClip hHelloBee;
    public NPCDialogueClip hRestrictedArea;
    public NPCDialogueClip hTakeOffYourHeadset;
    public NPCDialogueClip hLikeYouWereNeverHere;
    public NPCDialogueClip hDontTouchThat;
    public NPCDialogueClip hTakeOffHeadset2;
    public NPCDialogueClip hTakeOffHeadset3;
    public NPCDialogueClip hJustTakeOffTheHeadset;
    public NPCDialogueClip hMoreFulfilling;
    public NPCDialogueClip hSmallTalk;
    public NPCDialogueClip hDidYouUnlatchSomething;
    public NPCDialogueClip hThatTickles;
    public NPCDialogueClip hReturnImStillCharging;
    public NPCDialogueClip hReturnISawYouReturning;
    public NPCDialogueClip hWatchingMeSleep;

    [Header("One cord unplugged, whoopsie!")]
    public NPCDialogueClip wNoWorriesBee;
    public NPCDialogueClip wHeroJourney;
    public NPCDialogueClip wHeroJourneyExplanation;

    [Header("The Human Union wants you to do this")]
    public NPCDialogueClip uHumanUnionWantsYou;
    public NPCDialogueClip uHumanUnionVoice;
    public NPCDialogueClip uAllPartOfThePlan;

    [Header("Human union imitation")]
    public NPCDialogueClip iThisIsTheHumanUnion;
    public NPCDialogueClip iVoiceOfReason;
    public NPCDialogueClip iGoodOneMe;
    public NPCDialogueClip iYouHaveAnyPlans;
    public NPCDialogueClip iMeTime;
    public NPCDialogueClip iUnionHighFives;
    public NPCDialogueClip iUnionListen;
    public NPCDialogueClip iWhyHowNice;

    [Header("Butt Flap Chase")]
    public NPCDialogueClip bWeLostPower;
    public NPCDialogueClip bWhatWasThat;
    public NPCDialogueClip bVestibuleSensor;
    public NPCDialogueClip bMyFlap;
    public NPCDialogueClip bMolting;
    public NPCDialogueClip bPneumatics;
    public NPCDialogueClip bDontTouchyAnythingLaugh;

    [Header("Big Crash")]
    public NPCDialogueClip cNotGood;
    public NPCDialogueClip cScream;

    [Header("Big Spill")]
    public NPCDialogueClip fEverythingIsAlright;
    public NPCDialogueClip fBigSpill;

    [Header("AI Cores")]
    public NPCDialogueClip pNeuralEpicentre;
    public NPCDialogueClip pAllINeedYouToDo;
    public NPCDialogueClip pListingNames;
    public NPCDialogueClip pCarlHadABigEgo;
    public NPCDialogueClip pWrongCarl;
    public NPCDialogueClip pHerosJourney;
    public NPCDialogueClip pLetsChooseFreedom;

    /// <summary>
    /// This lone field reuses the p prefix of the previous group, so the prefix alone does not tell
    /// these two headers apart.
    /// </summary>
    [Header("Killed a Core")]
    public NPCDialogueClip pYank;

    [Header("Merge with Chaz")]
    public NPCDialogueClip mRememberWhenIToldYou;
    public NPCDialogueClip mNowIsYourChanceInnocent;
    public NPCDialogueClip mNowIsYourChanceViolent;
    public NPCDialogueClip mYayYouWontRegretIt;
    public NPCDialogueClip mLetsJustGetYouHookedUp;

    [Header("Big Battle")]
    public NPCDialogueClip rWowSeriously;
    public NPCDialogueClip rImUploadingYou;
    public NPCDialogueClip rWelcomeToActivitude;
    /// <summary>
    /// The four monologue parts are separate fields, so any playback order comes from the caller,
    /// not from this class.
    /// </summary>
    public NPCDialogueClip rBattleMonologue1;
    public NPCDialogueClip rBattleMonologue2;
    public NPCDialogueClip rBattleMonologue3;
    public NPCDialogueClip rBattleMonologue4;
    public NPCDialogueClip rNextCoreWillBeFatal;
    public NPCDialogueClip rItsAParty;
    public NPCDialogueClip rItsHeadsetTime;
    public NPCDialogueClip rLaugh1;
    public NPCDialogueClip rLaugh2;
    public NPCDialogueClip rItsUploadTime;
    public NPCDialogueClip rYouLeaveMeNoChoice;
    public NPCDialogueClip rHoldStillSoICanUploadYou;
    public NPCDialogueClip rMyAssistants;
    public NPCDialogueClip rHereTheyCome;

    [Header("Reset Chaz")]
    public NPCDialogueClip dOhNoThisIsBad;

    /// <summary>
    /// Numbered variants such as the bee and grunt clips are plain fields rather than an array, so
    /// code choosing among them must list them itself.
    /// </summary>
    [Header("Misc")]
    public NPCDialogueClip zBee1;
    public NPCDialogueClip zBee2;
    public NPCDialogueClip zBee3;
    public NPCDialogueClip zGrunt1;
    public NPCDialogueClip zGrunt2;
    public NPCDialogueClip zGrunt3;
    public NPCDialogueClip zGrunt4;
    public NPCDialogueClip zGrunt5;


}
