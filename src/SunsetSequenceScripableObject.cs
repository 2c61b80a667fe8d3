/*
 * Asset wrapper, creatable from the editor's asset menu, that holds the sunset scene's dialogue
 * set.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Sunset Sequence Content", menuName = "BrabeMex/Create Sunset Sequence Content", order = 1)]
public class SunsetSequenceScripableObject : ScriptableObject
{
	[Header("Audio")]
	public SunsetDialogue dialogueOptions;
}
