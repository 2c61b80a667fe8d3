/*
 * Editor-creatable asset holding HR sequence dialogue and a pour-sequence hurry-up delay, default
 * 10.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New HR Sequence Content", menuName = "BrabeMex/Create HR Sequence Content", order = 1)]
public class HRScriptableObject : ScriptableObject
{
    [Header("Dialogue:")]
    public HRDialogue dialogue;

    [Header("Tweakables:")]
    public float pourSequenceHurryUpDelay = 10f;
}
