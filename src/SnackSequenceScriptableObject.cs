/*
 * Asset holding the snack dialogue and two timings: the pause between lines and the delay before
 * the first one.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Job Snack Sequence Content", menuName = "BrabeMex/Create Snack Sequence Content", order = 1)]
public class SnackSequenceScriptableObject : ScriptableObject
{
	public SnackDialogue dialogue;
	public float beat = 1.5f;
	public float waitBeforeFirstLine = 3f;
}
