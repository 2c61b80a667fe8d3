/*
 * Defines the designer-made asset the jail scene reads its lines from: a JailDialogue bundle of
 * dialogue clips plus one tunable delay value. VVR_Jail holds one of these as its tweakables
 * reference and, in each sequence, plays the clips from the matching group.
 */
using UnityEngine;

/// <summary>
/// The CreateAssetMenu attribute adds a Create menu entry, so each set of jail content is its own
/// project asset that a scene points at.
/// </summary>
[CreateAssetMenu(fileName = "New Jail Sequence Content", menuName = "BrabeMex/Create Jail Sequence Content", order = 1)]
public class JailScriptableObject : ScriptableObject {
    [Header("Dialogue:")]
    public JailDialogue dialogue;

    [Header("Tweakables:")]
    public float pourSequenceHurryUpDelay = 10f;
}

[System.Serializable]
public class JailDialogue {
    [Header("After First Butter Sequence")]
    public NPCDialogueClip helloAgain;
    [Header("Capture One")]
    public NPCDialogueClip umBee;
    public NPCDialogueClip thisHasToStop;
    public NPCDialogueClip breakingJobCycle;
    public NPCDialogueClip isThisPersonal;
    public NPCDialogueClip honestlyIDK;
    public NPCDialogueClip uberSupportive;
    public NPCDialogueClip tooDifficult;
    public NPCDialogueClip entryLevel;
    public NPCDialogueClip reinventTheWheel;
    public NPCDialogueClip interestsYou;
    public NPCDialogueClip dontAnswerThat;
    public NPCDialogueClip tightSpot;
    public NPCDialogueClip VeryBusy;
    public NPCDialogueClip lollygagging;
    public NPCDialogueClip boundaries;

    [Header("Capture Two")]
    public NPCDialogueClip noNoNo;
    public NPCDialogueClip iWarnedYou;

    [Header("Capture Three")]
    public NPCDialogueClip iveBeenThining;
    public NPCDialogueClip imSerious;
    public NPCDialogueClip aFish;
    public NPCDialogueClip aPlant;

    [Header("Captures Four - Thirteen")]
    public NPCDialogueClip capture4;
    public NPCDialogueClip capture5;
    public NPCDialogueClip capture6;
    public NPCDialogueClip capture7;
    public NPCDialogueClip capture8;
    public NPCDialogueClip capture9;
    public NPCDialogueClip capture10;
    public NPCDialogueClip capture11;
    public NPCDialogueClip capture12;

    [Header("Post-Hernandez Capture")]
    public NPCDialogueClip iMeanBig;
    public NPCDialogueClip forHisOwnGood;
    public NPCDialogueClip nevermind;
}
