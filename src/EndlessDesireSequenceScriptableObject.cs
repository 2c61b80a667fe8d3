/*
 * Asset holding the Endless Desire dialogue clip lists plus timing values for the scene job.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Job Endless Desire Sequence Content", menuName = "BrabeMex/Create Endless Desire Sequence Content", order = 1)]
public class EndlessDesireSequenceScriptableObject : ScriptableObject
{
    public EndlessDesireDialogue dialogue;
    public float beat = 1.5f;
    /// <summary>
    /// Counted from the start of the job's intro coroutine, including any wait for the backstage
    /// scene to load.
    /// </summary>
    public float waitBeforeFirstLine = 3.0f;
}

[System.Serializable]
public class EndlessDesireDialogue
{
    public NPCDialogueClip[] FirstIntros;
    public NPCDialogueClip[] StaminaUpdate;
    public NPCDialogueClip[] StaminaIntros;
    public NPCDialogueClip[] VacuumReaction;
    public NPCDialogueClip[] Yells;
}
