/*
 * Defines an asset type, creatable from the editor's Create menu, that holds one set of dialogue
 * clips for a merge sequence and a login sequence, tagged by the prefix letters m and l.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Merge Sequence Content", menuName = "BrabeMex/Create Merge Sequence Content", order = 1)]
public class MergeScriptableObject : ScriptableObject
{
    [Header("Dialogue:")]
    public MergeDialogue dialogue;
}

/// <summary>
/// Serializable so the asset stores these fields inline and the inspector shows them nested under
/// the asset's dialogue field.
/// </summary>
[System.Serializable]
public class MergeDialogue
{
    [Header("Merge")]
    public NPCDialogueClip mCaughtWelcome;
    public NPCDialogueClip mPeacefulWelcome;
    public NPCDialogueClip mMergeSpeech;
    public NPCDialogueClip mPostMergeChatter;

    [Header("Login")]
    public NPCDialogueClip lPositionsEveryone;
    public NPCDialogueClip lElon;
    public NPCDialogueClip lHanPo;
    public NPCDialogueClip lLogo;
    public NPCDialogueClip lCarl;
    public NPCDialogueClip lBeeHelp;
    public NPCDialogueClip lItsBeautiful;
    public NPCDialogueClip lGladToHaveYou;
    public NPCDialogueClip lGameFaces;
    public NPCDialogueClip lWelcome;
}
