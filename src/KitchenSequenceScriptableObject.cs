/*
 * Asset type, creatable from the editor's asset menu, that bundles the kitchen dialogue with its
 * timing values and thresholds.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Job Kitchen Sequence Content", menuName = "BrabeMex/Create Kitchen Sequence Content", order = 1)]
public class KitchenSequenceScriptableObject : ScriptableObject
{
	public KitchenDialogue dialogue;

	public float attentionGrabberPadding = 2.5f;
	public float additionalAttentionGrabberPadding = 15f;
	/// <summary>
	/// Both completion limits are fractions held to the 0 to 1 range in the inspector.
	/// </summary>
	[Range(0f, 1f)] public float maxResetLineDialogueCompletion = 0.3f;
	[Range(0f, 1f)] public float maxInterruptionDialogueCompletion = 0.8f;
	public int maxSoliloquyInterruptions = 1;
	public float chatiseDelayAfterButterDrop = 1.5f;
	public float chatiseDelayAfterUserIsGrabbingShit = 0.75f;

	/// <summary>
	/// Declared as a float even though it counts sentences.
	/// </summary>
	public float soliloquySentencesBeforeChatise = 999;
	public float toasterPopInTime = 2f;
	public float toasterPopInMinPitch = 1f;
	public float toasterPopInMaxPitch = 1.6f;
	public float minimumToastVacuumPercentage = 0.1f;
	public float vacuumCutoffTime = 50f;
	/// <summary>
	/// These two cutoffs are limited to 0 to 1 in the inspector, while the minimum vacuum
	/// percentage above has no range limit.
	/// </summary>
	[Range(0f, 1f)] public float cutoffKitchenToastVacuumPercentage = 0.1f;
	[Range(0f, 1f)] public float cutoffButterToastVacuumPercentage = 0.1f;
}
