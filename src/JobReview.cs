/// <summary>
/// A client's review of a finished job, shown in the review browser; reviewScore is its star
/// count, 0 to 5. Saved in VVR_SAVEDATA.jobReviews.
/// </summary>
[System.Serializable]
public class JobReview
{
	public string clientName;
	[UnityEngine.TextArea]
	public string reviewText;
	[UnityEngine.Range(0, 5)]
	public int reviewScore;
}
