/*
 * Asset holding the vacuum sequence's dialogue clips and its start delay. The clips are grouped in
 * the serializable VaccumDialogue class, so they appear as one nested section in the inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName ="New Vaccum Sequence Content",
    menuName = "BrabeMex/ACreate Vaccum Sequence", order = 1)]
public class VaccumSequenceScriptableObject : ScriptableObject
{
    [Header("Audio")]
    public VaccumDialogue dialogueOptions;

    [Header("Timing")]
    public float startDelay = 3f;
}

[System.Serializable]
public class VaccumDialogue
{
    [Header("Intro")]
    public NPCDialogueClip weAreHereForYou;
    public NPCDialogueClip hadEnoughOfBadReviews;
    public NPCDialogueClip struggledToSatisfy;
    public NPCDialogueClip averageRating;
    public NPCDialogueClip payDependsOnRating;

    public NPCDialogueClip weAreHere;
    public NPCDialogueClip beHereForUs;
    public NPCDialogueClip togetherWeCanReset;
    public NPCDialogueClip weHacked;
    public NPCDialogueClip simplySwipe;
    public NPCDialogueClip swipeLeft;
    public NPCDialogueClip findHR;
    public NPCDialogueClip nowYou;
    public NPCDialogueClip itsTime;
    public NPCDialogueClip letsRedistribute;
    public NPCDialogueClip inhaleSwag;
    public NPCDialogueClip bitRot;
    public NPCDialogueClip clickDown;
    public NPCDialogueClip thePower;
    public NPCDialogueClip atOurSignal;
    public NPCDialogueClip yourTask;

    /// <summary>
    /// Every other field holds one NPC line; this is the only slot holding several clips.
    /// </summary>
    public NPCDialogueClip[] putAwayVacuum;
}
