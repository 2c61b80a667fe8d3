/*
 * Defines an asset, created from the editor's asset menu, that bundles the elevator sequence's
 * dialogue clips and floor collection for editing in the inspector. ElevatorDialogue is a plain
 * serialized container of clip slots grouped under headers.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Elevator Sequence Content", menuName = "BrabeMex/Create Elevator Sequence Content", order = 1)]
public class ElevatorTweakablesScriptableObject : ScriptableObject
{
    /// <summary>
    /// Both references start null until they are assigned on the asset.
    /// </summary>
    public ElevatorDialogue dialogue = null;
    public ElevatorFloorCollection floors = null;
}

[System.Serializable]
public class ElevatorDialogue
{

    [Header("Elevator Dialogue:")]

    public NPCDialogueClip greeting_FirstTimeEntry;
    public NPCDialogueClip greeting_YoullFindArchivesEncouragement;
    public NPCDialogueClip greeting_HasBeenToArchives;
    public NPCDialogueClip greeting_ReactToEmergencyPhoneJail;

    public NPCDialogueClip hrButtonNoAccess;
    public NPCDialogueClip prButtonSequence;
    public NPCDialogueClip cafeteriaButtonSequence;
    public NPCDialogueClip cloudButtonSequence;
    public NPCDialogueClip boidButtonSequence;
    public NPCDialogueClip chazGameRoomSequence;

    public NPCDialogueClip favoriteRoomLeadup;
    public NPCDialogueClip favoriteRoomReaction;

    /// <summary>
    /// This is the only array slot, so it holds any number of clips where every other slot holds
    /// one.
    /// </summary>
    public NPCDialogueClip[] archiveIntro_AlreadyTriedHRButton;
    public NPCDialogueClip archiveIntro_HasntTriedHRButton;
    public NPCDialogueClip archiveIntro_AfterHRButtonPress;

    public NPCDialogueClip reactToEmergencyPhone;


    [Header("Chaz Dialogue:")]

    public NPCDialogueClip chazEmergencyPhone;
}
