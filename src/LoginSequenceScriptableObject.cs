/*
 * Holds the tunable data for the login tutorial as a project asset. A designer creates it from the
 * editor's Create menu and fills it in the Inspector. Each asset carries one set of dialogue clips
 * and five timing values. Other code reads that set at run time.
 */
using System;
using UnityEngine;

/// <summary>
/// CreateAssetMenu adds an entry to the Assets &gt; Create menu. Picking it makes a new asset file
/// that is named by default with the given file name.
/// </summary>
[CreateAssetMenu(fileName = "New Tutorial Login Sequence Content", menuName = "BrabeMex/Create Tutorial Login Sequence Content", order = 1)]
public class LoginSequenceScriptableObject : ScriptableObject
{
    [Header("Dialogue:")]
    public TutorialDialogue dialogue;

    /// <summary>
    /// These defaults apply only when a new asset is created. After that, each asset keeps the
    /// values saved for it in the Inspector.
    /// </summary>
    [Header("Tweakables:")]
    public float pourSequenceHurryUpDelay = 10f;
    public float pourSequenceTargetCompletionTime = 15f;
    public float lavaContractTime = 15f;
    /// <summary>
    /// Measured in seconds, as the inline note shows.
    /// </summary>
    public float headsetSpawnRate = 60f; // 60s = 1m
    public float headsetHurryUpDelay = 10f;
}

/// <summary>
/// Serializable lets this nested class's fields be saved inside the owning asset and edited inline
/// there, with no asset of its own. Each Header groups one tutorial stage's clips under a label in
/// the Inspector. The letter prefix on each field name matches its group.
/// </summary>
[System.Serializable]
public class TutorialDialogue
{
    [Header("Intro Sequence")]
    public NPCDialogueClip iSequenceIntro;
    public NPCDialogueClip iHereAtActivitude;
    public NPCDialogueClip iEmployeeNumber;
    public NPCDialogueClip iLetsCallYouBee;
    public NPCDialogueClip iLetsStartTraining;

    [Header("Grab Tutorial Sequence")]
    public NPCDialogueClip gSequenceIntro;
    public NPCDialogueClip gChazFlattered;
    public NPCDialogueClip gChazLetGo;
    public NPCDialogueClip gShoeOrFish;
    public NPCDialogueClip gPlant;
    public NPCDialogueClip gPutOnCoffeeTable;
    public NPCDialogueClip gPickUpWateringCan;
    public NPCDialogueClip gPickUpFishFood;
    public NPCDialogueClip gRespectTrainingMaterials;
    public NPCDialogueClip gCareful1;
    public NPCDialogueClip gCareful2;
    public NPCDialogueClip gFishShoeChastise;
    public NPCDialogueClip gPlantChastise;
    public NPCDialogueClip gFishShoeNourish;
    public NPCDialogueClip gPlantNourish;
    public NPCDialogueClip gTakingTooLongToWater;
    public NPCDialogueClip gTakingTooLongToFeed;
    public NPCDialogueClip gLeashLength;
    public NPCDialogueClip gFishFoodUpsideDown;
    public NPCDialogueClip gNowYouveGotIt;
    public NPCDialogueClip gThereYouGo;
    public NPCDialogueClip gFastCompletion;
    public NPCDialogueClip gSlowCompletion;

    [Header("Movement Tutorial Sequence")]
    public NPCDialogueClip mPracticeTeleporting;
    public NPCDialogueClip mFavoritePartMonologue;
    public NPCDialogueClip mTheKeyMonologue;
    public NPCDialogueClip mDoYouFeelIt;
    public NPCDialogueClip mThereItIs;
    public NPCDialogueClip mKeepHolding;
    public NPCDialogueClip mButtonPressed;
    public NPCDialogueClip mFiguredItOut;
    public NPCDialogueClip mSoProud;
    public NPCDialogueClip mFinalInstructions;
    public NPCDialogueClip mFearOfLava;
    public NPCDialogueClip mStandingInLava;
    public NPCDialogueClip mRoughInTheMiddle;

    [Header("ALT Movement Tutorial Sequence")]
    public NPCDialogueClip mSequenceIntro;
    public NPCDialogueClip mOpeningLavaPit;
    public NPCDialogueClip mLavaCountdown;
    public NPCDialogueClip mLavaTimerExpired;
    public NPCDialogueClip mTeleportedIntoLava;
    public NPCDialogueClip mTeleportedSucessCheer;

    [Header("Headset Tutorial Sequence")]
    public NPCDialogueClip hSequenceIntro;
    public NPCDialogueClip hFurtherInstruction;
    public NPCDialogueClip hPleaseSelectAnAccessPoint;
    public NPCDialogueClip hFailToSelectAccessPoint;
    public NPCDialogueClip hItsInMyMouth;
    public NPCDialogueClip hWelcomeBack1;
    public NPCDialogueClip hWelcomeBack2;
    /// <summary>
    /// An array, unlike its neighbours, so any number of clips can go in this slot. Its length is
    /// set in the Inspector.
    /// </summary>
    public NPCDialogueClip[] hAnother;
    public NPCDialogueClip hReactToBackstageSlipUp;
    public NPCDialogueClip hSkipAheadToGraduation;

    [Header("Graduation")]
    public NPCDialogueClip gCongratulationsFirstClient;
    public NPCDialogueClip gFirstTask1;
    public NPCDialogueClip gFirstTask2;
    public NPCDialogueClip gFirstTask3;
    public NPCDialogueClip gHurryUp;

    [Header("User Exits Butter")]
    public NPCDialogueClip eUserExitedButter1;
    public NPCDialogueClip eUserExitedButter2;
}
