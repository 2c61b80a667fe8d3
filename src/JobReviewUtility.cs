using UnityEngine;


using System.Collections.Generic;
using static VVR_HUB;

/// <summary>
/// Maps job states to review slots and gathers
/// the cached or default reviews for display.
/// </summary>
public class JobReviewUtility {

	//The number of "constant" reviews (before the variable number based on if the player can play butter related things
	//Stored here so that it is different from the jobState enum index value
	private const int numConstantReviews = 2;

	/// <summary>
	/// Takes the jobState and translates it to the corresponding index value for a bath of cached reviews
	/// </summary>
	public static int JobStateToReviewIndex( VVR_HUB.JobStates stateIn ) {
		// Offsets the enum value by numConstantReviews, so the first job state maps to index 2.
		return(int)stateIn + numConstantReviews;
	}

	public static void PushJobReview( JobStates jobState, JobReview reviewIn ) {
		PushJobReview( (int)jobState + numConstantReviews, reviewIn );
	}

	/// <summary>
	/// Modifies the index of this job review, overwriting it if it's used
	/// </summary>
	public static void PushJobReview( int reviewIndex, JobReview reviewIn ) {
		// Reads, changes and writes the whole stored dictionary back, so one call persists the
		// change.
		SerializableDictionary<int, JobReview> cachedJobReviews = PersistentDataManager.GetJobReviews();
		if( cachedJobReviews.ContainsKey( reviewIndex ) ) {
			cachedJobReviews[reviewIndex] = reviewIn;
		}
		else {
			cachedJobReviews.Add( reviewIndex, reviewIn );
		}
		PersistentDataManager.OverwriteJobReviews( cachedJobReviews );
	}

	/// <summary>
	/// Gets all the job reviews needed to display a certain number of reviews in the job review breakroom interface
	/// </summary>
	/// <returns>The array of reviews relative to this playthrough.</returns>
	/// <param name="defaultReviews">Default reviews that should be in the first part of the array based on progression.</param>
	/// <param name="numRequested">How many total reviews should be returned for the user's progression level.</param>
	/// <param name="butterReviews">Pool of extension reviews that can be used to fill out the review list.</param>
	public static JobReview[] GetJobReviews(JobReviewScriptableObject[] defaultReviews, int numRequested, JobReviewScriptableObject[] butterReviews ) {
		SerializableDictionary<int, JobReview> cachedJobReviews = PersistentDataManager.GetJobReviews();
		// Returned length is always numRequested; a negative count would throw here.
		JobReview[] reviews = new JobReview[numRequested];
		
		// Working copy lets each extension review be drawn without repeat until the pool runs out.
		List< JobReviewScriptableObject> currentButterReviews = new List<JobReviewScriptableObject>( butterReviews );
		for( int i = 0; i < numRequested; i++ ) {
			if( i < defaultReviews.Length ) { 
				//use a cached review or the default review
				if( cachedJobReviews.ContainsKey( i ) ) {
					reviews[ i ] = cachedJobReviews[ i ];
				}
				else {
					reviews[ i ] = defaultReviews[ i ].mReview;
				}
			}
			else {
				//Once requested review amounts go past the default job state reviews, we randomly take
				//different butter extension reviews as fillers.

				//If we've gone through all the butter reviews, just duplicate them all without issue
				if( currentButterReviews.Count <= 0 ) {
					// Refills the pool once used up; an empty butterReviews array would make the
					// next draw fail.
					currentButterReviews = new List<JobReviewScriptableObject>( butterReviews );
				}

				// Random draw, so filler order can differ between calls.
				int j = Random.Range( 0, currentButterReviews.Count );
				reviews[ i ] = currentButterReviews[ j ].mReview;
				currentButterReviews.RemoveAt( j );
			}
		}


		return reviews;
	}
}
