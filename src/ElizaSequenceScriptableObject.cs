/*
 * Data-only classes gathered into one asset type that is created from the editor's Create menu:
 * dialogue clip sets, eye animation timings and tuning numbers. The nested classes are
 * serializable, so they are stored inside the asset itself and edited there rather than as
 * separate assets. None of these types holds any logic.
 */
using UnityEngine;

/// <summary>
/// Eliza dialogue struct and Scriptable Object dedicated to saving and 
/// sharing strings and audio clips
/// </summary>
[System.Serializable]
public class ElizaDialogue
{
    /// <summary>
    /// Header attributes only label groups in the inspector. They have no effect on the stored
    /// data.
    /// </summary>
    [Header("Intro Dialogue:")]
    public NPCDialogueClip[] aElizaGreetingsSection01;
    public NPCDialogueClip[] aElizaGreetingsSection02;
    public NPCDialogueClip[] aElizaGreetingsSection03;
    public NPCDialogueClip[] aElizaGreetingsSection04;
    public NPCDialogueClip[] aElizaGreetingsSection05;
    /// <summary>
    /// Unlike the arrays around it, each FeedbackDialogueGroup field holds a single group object.
    /// </summary>
    public FeedbackDialogueGroup aElizaGlitchAds;

    [Header("Environment-Specific Dialogue")]

    public NPCDialogueClip[] aOrderedGreetingsDialogue;
    public NPCDialogueClip[] aSunsetDialogue;
    public NPCDialogueClip[] aSunsetMermanDialogue;
    public NPCDialogueClip[] aCanyonDialogue;
    public NPCDialogueClip[] aCanyonAnnouncerDialogue;
    public NPCDialogueClip[] aVolcanoDialogue;
    public NPCDialogueClip[] aVolcanoAnnouncerDialogue;
    public NPCDialogueClip[] aCaveDialogue;
    public NPCDialogueClip[] aSpaceDialogue;
    public NPCDialogueClip[] aSpaceSaturnDialogue;

    [Header("On Sequence Dialogue:")]
    public NPCDialogueClip[] bOnMonologue;
    public NPCDialogueClip cPresentFirstShellLine;
    public ElizaFinalMonologueData cShellMonologueSection01;
    public ElizaFinalMonologueData cShellMonologueSection02;
    public ElizaFinalMonologueData cShellMonologueSection03;
    public NPCDialogueClip cPresentFinalShellLine;

    public FeedbackDialogueGroup cPreShellEncouragements;
    public FeedbackDialogueGroup cShellEncouragements;
    public ElizaShellData[] cShellTedTalks;

    [Header("End of Sequence Dialogue:")]
    public NPCDialogueClip[] dEndMonologue;
    public NPCDialogueClip dKickoutLine;

    [Header("Shell Sequence Dialogue:")]
    public int cShellSections = 3;
}

/// <summary>
/// Eliza eye force structs and Scriptable Object dedicated to saving and 
/// sharing high-level dialogue eye animation timings
/// </summary>
[System.Serializable]
public class ElizaEyeTimings
{
    /// <summary>
    /// None of the eye timing fields has an initializer, so a newly created asset holds 0 in each
    /// until it is set in the inspector.
    /// </summary>
    [Header("Burrows of Mystery Timings")]
    public float aEyesNarrowStartTime;
    public float aEyesNarrowEndTime;

    [Header("Cosmic Journey Timings")]
    public float bOutOfThisWorldWinkTime;

    [Header("Plot Chunk One Timings")]
    public float cRelaxTimeStartTime;
    public float cExcitementStartTime;

    [Header("Plot Chunk Two Timings")]
    public float dMishapLookStartTime;
    public float dMishapLookEndTime;

    [Header("Plot Chunk Three Timings")]
    public float hDollaStartTime;

    [Header("Plot Chunk Four Timings")]
    public float eProcessingStartTime;
    public float eProcessingEndTime;

    [Header("On Monologue Timings")]
    public float fDrabOfficesTime;
    public float fProcessingStartTime;
    public float fThoughtfulStartTime;

    [Header("End Monologue Timings")]
    public float gThinkStartTime;
    public float gThinkEndTime;
}

/// <summary>
/// Struct containing final shell coment clips, and associated data
/// </summary>
[System.Serializable]
public class ElizaFinalMonologueData
{
    public NPCDialogueClip[] elizaMonologueClips;

    /// <summary>
    /// Defaults to -1, which is not a valid index into elizaMonologueClips.
    /// </summary>
    public int allowSkipAtClip = -1; 
}

/// <summary>
/// Adds an entry under the given menu path. Each asset it creates starts with the default name
/// shown and with the field defaults below.
/// </summary>
[CreateAssetMenu(fileName = "New Archive Eliza Sequence Content", menuName = "BrabeMex/Create Archive Eliza Sequence Content", order = 1)]
public class ElizaSequenceScriptableObject : ScriptableObject
{
    /// <summary>
    /// Both are serializable classes, so Unity stores their fields inline in this asset and creates
    /// the objects when the asset loads.
    /// </summary>
    public ElizaDialogue dialogue;
    public ElizaEyeTimings eyeTimings;

    [Header("Eliza Dialogue Timing:")]
    public float elizaGreetingWaitTime = 2.0f;
    public float walkToSunTime = 3.0f;
    public float elizaHoverCycleTime = 1.4f;
    public float elizaHoverDistance = 0.4f;

    [Header("Environment On Timings:")]
    public AnimationCurve pitchUpCurve;
    public AnimationCurve pitchDownCurve;

    [Header("Eliza On Levels:")]
    public float bootSunsetPercentage = 0.9f;
    public float bootCavePercentage = 0.9f;
    public float bootCanyonPercentage = 0.9f;
    public float bootSpacePercentage = 0.9f;
    public float bootVolcanoPercentage = 0.9f;

    public float turnOnTime = 2.0f;
    public float turnOffTime = 2.0f;
    public float turnPadding = 2.0f;

    /// <summary>
    /// Neither eruption force has a default, so both start at 0 until they are set.
    /// </summary>
    public float eruptionForceMin;
    public float eruptionForceMax;

    [Header("Commercial Music Controls:")]
    public float brokenMusicPitch = 0.2f;
    public float brokenMusicVolume = 0.2f;

    public float pitchChangeRate = 0.1f;
    public float volumeChangeRate = 0.1f;

    public float environmentFillInRate = 1;

    public float canyonSmallBalloonOnTime = 0.4f;
    public float canyonBigBalloonOnTime = 1.0f;
    public float vesuviusSmokeOnTime = 1.0f;
    public float vesuviusLetterTime = 1.4f;
    public float torchOnTime = 0.2f;
    public float eruptionRainTiming = 0.3f;

    [Header("Shell Sequence Timings:")]
    public float timeBetweenShellsOn = 0.4f;
    public float encourageShellTime = 4.0f;
    /// <summary>
    /// The only array here that holds numbers rather than clips. It has no initializer.
    /// </summary>
    public int[] numShellsToAdvanceMonologue;
}
