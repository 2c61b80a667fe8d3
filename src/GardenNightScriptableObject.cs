/*
 * Declares two assets that can be created from the editor, one for the night garden sequence and
 * one for the garden sequence. Each pairs a dialogue container with a pour hurry-up delay that
 * defaults to 10. GardenNightDialogue groups its clips by scene stage, and each clip's prefix
 * matches its header: w for the start, s for sweeping, d for done sweeping and v for vacuuming.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Garden Night Sequence Content", menuName = "BrabeMex/Create Garden Night Sequence Content", order = 1)]
public class GardenNightScriptableObject : ScriptableObject
{
    [Header("Dialogue:")]
    public GardenNightDialogue dialogue;

    [Header("Tweakables:")]

    public float pourSequenceHurryUpDelay = 10.0f;
}


[System.Serializable]
public class GardenNightDialogue
{
    [Header("Sequence Start")]
    public NPCDialogueClip wCryLoop;
    public NPCDialogueClip wWhatAreYouDoingHere;
    public NPCDialogueClip wItDoesntEvenMatter;
    public NPCDialogueClip wTakeTheBroom;
    public NPCDialogueClip wDeadToMe;

    [Header("Sweeping Sequence")]
    public NPCDialogueClip sStartSweeping;
    public NPCDialogueClip sSideToSide;
    public NPCDialogueClip sInsideAndOut;
    public NPCDialogueClip sSweepFaster;
    public NPCDialogueClip sSweepUpYourShame;

    [Header("Done Sweeping")]
    public NPCDialogueClip dYouThinkYoureDone;
    public NPCDialogueClip dCrying;
    public NPCDialogueClip dDirtDirtDirt;
    public NPCDialogueClip dLookAway;

    [Header("Vacuuming Scene")]
    public NPCDialogueClip vNoooo;
    public NPCDialogueClip vWhy;
}


[CreateAssetMenu(fileName = "New Garden Sequence Content", menuName = "BrabeMex/Create Garden Sequence Content", order = 1)]
public class GardenScriptableObject : ScriptableObject
{
    [Header("Dialogue:")]
    public GardenDialogue dialogue;

    [Header("Tweakables:")]

    public float pourSequenceHurryUpDelay = 10.0f;
}
