using UnityEngine;

/// <summary>
/// Asset holding one job review; jobs push its review into the save data when they end.
/// </summary>
[CreateAssetMenu(fileName = "New Job Review", menuName = "BrabeMex/Create Job Review", order = 1)]
public class JobReviewScriptableObject : ScriptableObject
{
	public JobReview mReview;
}
