/*
 * Runs a board of review tiles. UpdateReviewData works out how many tiles are unlocked from the
 * persisted job state plus the kitchen loop counter, fetches that many reviews and animates the
 * average label toward their mean. Picking an unlocked tile in AISelect fills in the name, text
 * and stars, then ShowReview moves that tile to AIReviewTransform, shrinks the others and grows
 * the review panel. Picking the same tile again runs HideReviewCoroutine, which plays both steps
 * backwards. Until UpdateReviewData has run, numReviewsUnlocked is 0 and every pick is ignored, so
 * cachedUserReviews is never read while still null.
 */
using static VVR_HUB;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Script for the reveiws interface in the break room.
/// </summary>
public class JobReviewBrowsingInterface : MonoBehaviour {

	/// <summary>
	/// When false, SelectReviewTile returns before doing anything, so no tile can open or close a
	/// review.
	/// </summary>
	public bool reviewInterfaceActive = true;

	/// <summary>
	/// The modes this interface can be in
	/// </summary>
	public enum ReviewState {
		Hidden,		//inactive state
		AISelect,	//select a big bucket of text to read through
		Review,		//Reading AI's review pops out in 3d space
		Animating	//whether the state is transitioning
	};

	/// <summary>
	/// Each tile's array index is also its review index and its selection id, and the array length
	/// is the upper bound for numReviewsUnlocked.
	/// </summary>
	[SerializeField]
	private ReviewTile[] reviewTiles;

	/// <summary>
	/// Target position and local scale for the chosen tile while its review is open; the tile lerps
	/// from unit scale at its own spot to this transform.
	/// </summary>
	[SerializeField]
	private Transform AIReviewTransform;

	/// <summary>
	/// Panel holding the review content; Start switches it off, and it widens along x from zero to
	/// full scale when a review opens.
	/// </summary>
	[SerializeField]
	private Transform reviewParent;
	[SerializeField]
	private TextMesh AIName;
	[SerializeField]
	private TextMesh AIReview;
	[SerializeField]
	private TextMesh averageReviewText;

	/// <summary>
	/// Five slots of each are used, and slot j shows full when j + 1 is at or below the review
	/// score. The parent of element 0 is toggled to show or hide the whole row.
	/// </summary>
	[SerializeField]
	private GameObject[] starsFull;
	[SerializeField]
	private GameObject[] starsEmpty;

	/// <summary>
	/// Passed to JobReviewUtility.GetJobReviews: these fill the first slots, and
	/// butterExtensionReviews are drawn at random for slots beyond them.
	/// </summary>
	[SerializeField]
	private JobReviewScriptableObject[] defaultJobReviews;
	[SerializeField]
	private JobReviewScriptableObject[] butterExtensionReviews;

	//the interface's current state
	ReviewState reviewState = ReviewState.AISelect;

	/// <summary>
	/// Reviews for the unlocked tiles, rebuilt on each UpdateReviewData; its length equals
	/// numReviewsUnlocked at that time.
	/// </summary>
	JobReview[] cachedUserReviews;

	int jobReviewIndex = 0;

	/// <summary>
	/// Tile whose review is open. It is set only when a pick starts ShowReview, and
	/// HideReviewCoroutine reads it to know which tile to move back.
	/// </summary>
	int currentAI = 0;


	//If the AI has been given the shrink scale during the move animation
	bool AIScaled = false;

	//If the review has been given the grow scale during the move animation
	bool reviewScaled = false;

	//the amount the animations have interlopated from start to end
	float scaleLerp = 0.0f;

	//starting position for an animation
	Vector3 startPos;

	/// <summary>
	/// Count of selectable tiles, clamped to 0..reviewTiles.Length; picks with an index at or above
	/// it are ignored.
	/// </summary>
	int numReviewsUnlocked;

	/// <summary>
	/// Model of the chosen tile, taken from its aiMesh once the open animation ends; UpdateReview
	/// spins it at 100 degrees per second about its local up axis.
	/// </summary>
	GameObject AIAvatar;


	private string butterReview = "This was only a modicum of indulgence. The attendant clearly displayed human deficiency situated at lower spectrum “coordination incompetence.” However, the pièce de résistance was being vacuumed right up during a deep decrusting of my butter nodes! But . . . the vacuuming did feel . . . curious, a bit indulgent. I haven’t felt so lively in years.";
	private string butterReview2 = "Perfectly, normal toasting session. Normal as in dissapointing. Only a modicum of indulgence due to usual human ineptitude. Definitely, the same as before. I suppose I’ll have to keep hiring this nitwit until they get it right.";

	private string chazReview = "Not entirely incompetent! A promising start to your Happy Customer Service Rating Quota. Note, we always begin orientation with a lower review. It gives Temporary Human Labor Agents something to aspire to. Don’t you think? In this spirit, I encourage you to refine your aesthetic sensibility. With an objective aesthetic ratio of 88.65%, the fish was the clear choice.";
	private string chazReview2 = "Human Agent #23558222 noted as marked. Code 7-D. Send a memo from HR to headquarters to boid control, element topic: Request for Systematic Monitoring of Human Agent. Class 2 HR upload contender. Further decision pending.";

	private string gardenReview = "AHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHH HHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHH HHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHH HHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHH HHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHH HHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHH";
	private string gardenReview2 = "I specifically asked for ANYONE else. This Agent doesn’t have a green thumb. They are ALL THUMBS. Their oafish appendages mangled my paradise. I can’t look their hands in the eye again. If you dare assign them to my garden I will divest from Activitude. DO NOT mess with me. Have a good day!";

	private string sunsetReview = "This Temporary Labor Human Agent was terrible!  I had set up a nice place for them to relax and enjoy aesthetic beauty, but all they did was run about and mess with things!  I swear, not only am I disappointed in Activitude’s Temporary Labor Human Agents, I’m disappointed in humanity’s ability to live in ways they have defined as being important to them.";

	private string tumbleWeedReview = "Gosh durn fumble fingered fool got about as much finesse as a drunk armadillo on a iced-up pond. Got knocked to and fro and all skiwompus like a gopher in a twister. Sure don't make 'em like they used to and ain't that the truth. Good listener though.";
	private string tumbleWeedReview2 = "Well I got bumps in my branches the size of ostrich eggs and Lil’ Pete’s seein’ double. This durn racin’ fool ain’t got no regard for life and limb and no common sense neither. Safety first is what I always say, leastways when Lil’ Pete’s around.";

	// Use this for initialization
	void Start() {
		// The board starts in AISelect with the review panel hidden until a tile is opened.
		reviewState = ReviewState.AISelect;
		reviewParent.gameObject.SetActive( false );

		for( int i = 0; i < reviewTiles.Length; i++ ) {
			// Hands each tile its index and SelectReviewTile as a callback.
			reviewTiles[ i ].HookUpToReviewSystem( i, SelectReviewTile );
		}
	}


	public void UpdateReviewData() {
		// The unlocked count is the review index of the current job state plus the kitchen loop
		// counter, clamped to the tile count. For example, a state worth 1 gives index 3, and with
		// a loop counter of 2 that makes 5, capped at reviewTiles.Length.
		numReviewsUnlocked = Mathf.Clamp( JobReviewUtility.JobStateToReviewIndex( PersistentDataManager.GetJobState() ) + PersistentDataManager.GetKitchenLoopCounter(), 0, reviewTiles.Length );
		cachedUserReviews = JobReviewUtility.GetJobReviews( defaultJobReviews, numReviewsUnlocked, butterExtensionReviews );
		float reviewScore = 0;
		for( int i = 0; i < numReviewsUnlocked; i++ ) {
			reviewScore += cachedUserReviews[ i ].reviewScore;
		}
		// Mean score rounded to one decimal: scores 4, 3 and 3 sum to 10 and divide to 3.333,
		// which times ten rounds to 33, giving 3.3.
		reviewScore /= numReviewsUnlocked;
		reviewScore = Mathf.Round( reviewScore * 10 );
		reviewScore /= 10;

		// The start value is parsed from the label's current text, so that text must hold a number
		// float.Parse can read or this throws. The count-up then runs on GlobalCoroutineContainer.
		GlobalCoroutineContainer.AddThread( ReviewScoreChange( float.Parse( averageReviewText.text ), reviewScore ), this );

		for(int i = 0; i < reviewTiles.Length; i++ ) {
			// The flag passed is true for each tile at or beyond numReviewsUnlocked: with 3
			// unlocked, tiles 0 to 2 get false and the rest get true.
			reviewTiles[ i ].SetUnlocked( i > numReviewsUnlocked - 1 );
		}
	}

	/// <summary>
	/// Steps the label by 0.1 every 0.35 seconds toward newScore, so going from 3.0 to 3.4 shows
	/// 3.1, 3.2, 3.3 and 3.4 over about 1.4 seconds.
	/// </summary>
	IEnumerator ReviewScoreChange(float oldScore, float newScore ) {
		// The 0.05 tolerance ends the loop once both values agree to one decimal, since repeated
		// float steps rarely land exactly.
		while( Mathf.Abs( oldScore - newScore ) > .05f ) {
			if( newScore < oldScore ) {
				oldScore -= 0.1f;
			}
			else {
				oldScore += 0.1f;
			}
			// Rounding to one decimal after each step keeps float error from building up over many
			// steps.
			oldScore = Mathf.Round( oldScore * 10 );
			oldScore /= 10;
			averageReviewText.text = oldScore.ToString();
			yield return GlobalCoroutineContainer.SafeWaitForSeconds( .35f, this );
		}
	}

	void Update() {
		if(reviewState == ReviewState.Review ) {
		}
	}

	void UpdateReview() {
		AIAvatar.transform.Rotate( Vector3.up, 100 * Time.deltaTime );
	}

	IEnumerator ShowReview() {

		// Animating blocks SelectReviewTile for the whole open sequence.
		reviewState = ReviewState.Animating;

		//AI flips down to be used as the review background
		AIScaled = false;
		scaleLerp = 0;
		// startPos is kept in a field because HideReviewCoroutine lerps back to it, so closing
		// depends on the last open having set it.
		startPos = reviewTiles[ currentAI ].transform.position;
		while( !AIScaled ) {
			// Adding ten times the frame time makes each phase take about a tenth of a second,
			// ending exactly at 1 on the frame that passes it.
			scaleLerp += Time.deltaTime * 10;
			if( scaleLerp > 1 ) {
				scaleLerp = 1;
				AIScaled = true;
			}

			for( int i = 0; i < reviewTiles.Length; i++ ) {
				if( i == currentAI ) {
					reviewTiles[ i ].transform.localScale = Vector3.Lerp( Vector3.one, AIReviewTransform.localScale, scaleLerp );
					reviewTiles[ i ].transform.position = Vector3.Lerp( startPos, AIReviewTransform.position, scaleLerp );
				}
				else {
					// Every other tile shrinks from unit scale to zero.
					reviewTiles[ i ].transform.localScale = Vector3.Lerp( Vector3.one, Vector3.zero, scaleLerp );
				}
			}

			yield return null;
		}

		reviewScaled = false;
		scaleLerp = 0;
		// The panel is switched on before its first frame of growth.
		reviewParent.gameObject.SetActive( true );
		while( !reviewScaled ) {
			scaleLerp += Time.deltaTime * 10;
			if( scaleLerp > 1 ) {
				scaleLerp = 1;
				reviewScaled = true;
			}
			// Vector3.up + Vector3.forward is (0, 1, 1), so the panel opens from zero width along
			// x to full scale.
			reviewParent.transform.localScale = Vector3.Lerp( Vector3.up + Vector3.forward, Vector3.one, scaleLerp );

			yield return null;
		}

		AIAvatar = reviewTiles[ currentAI ].aiMesh.gameObject;

		// Only from here can a second pick on the same tile close the review.
		reviewState = ReviewState.Review;
	}

	public void HideReview() {
		// Starts the same close sequence that a second pick on the open tile starts.
		GlobalCoroutineContainer.AddThread( HideReviewCoroutine(), this );
	}

	IEnumerator HideReviewCoroutine() {
		// Refreshing first lets the average label start counting toward any new score while the
		// board closes.
		UpdateReviewData();

		reviewState = ReviewState.Animating;

		reviewScaled = false;
		// Both close phases count scaleLerp down from 1 to 0, replaying the open phases backwards
		// and in reverse order: the panel first, then the tiles.
		scaleLerp = 1;
		reviewParent.gameObject.SetActive( true );
		while( !reviewScaled ) {
			scaleLerp -= Time.deltaTime * 10;
			if( scaleLerp < 0 ) {
				scaleLerp = 0;
				reviewScaled = true;
			}
			reviewParent.transform.localScale = Vector3.Lerp( Vector3.up + Vector3.forward, Vector3.one, scaleLerp );

			yield return null;
		}
		// The panel is switched off once it has collapsed to zero width.
		reviewParent.gameObject.SetActive( false );

		AIScaled = false;
		scaleLerp = 1;
		while( !AIScaled ) {
			scaleLerp -= Time.deltaTime * 10;
			if( scaleLerp < 0 ) {
				scaleLerp = 0;
				AIScaled = true;
			}

			for( int i = 0; i < reviewTiles.Length; i++ ) {
				if( i == currentAI ) {
					reviewTiles[ i ].transform.localScale = Vector3.Lerp( Vector3.one, AIReviewTransform.localScale, scaleLerp );
					reviewTiles[ i ].transform.position = Vector3.Lerp( startPos, AIReviewTransform.position, scaleLerp );
				}
				else {
					reviewTiles[ i ].transform.localScale = Vector3.Lerp( Vector3.one, Vector3.zero, scaleLerp );
				}
			}

			yield return null;
		}

		// Hides the star row, which the next pick in AISelect shows again.
		starsFull[0].transform.parent.gameObject.SetActive( false );
		starsEmpty[ 0 ].transform.parent.gameObject.SetActive( false );

		reviewState = ReviewState.AISelect;
	}

	public void SelectReviewTile() {
		// Passes -1, which the int overload treats as no selection and returns at once.
		SelectReviewTile( -1 );
	}

	public void SelectReviewTile( JobStates jobState ) {
		// JobStateToReviewIndex adds two to the state's integer value and one is taken off here,
		// so a state worth 0 opens tile 1.
		SelectReviewTile( JobReviewUtility.JobStateToReviewIndex( jobState) - 1);
	}

	/// <summary>
	/// Selects a review tile, updating the client name/review and playing animations
	/// </summary>
	public void SelectReviewTile( int i ) {
		if( i == -1 ) {
			return;
		}

		if( !reviewInterfaceActive ) {
			return;
		}

		// Picks during an animation or on locked tiles are dropped.
		if( reviewState == ReviewState.Animating || i >= numReviewsUnlocked ) {
			return;
		}

		
		if( reviewState == ReviewState.AISelect ) {
			currentAI = i;
			// Name and text come from cachedUserReviews at the same index as the tile.
			AIName.text = cachedUserReviews[i].clientName;
			AIReview.text = cachedUserReviews[i].reviewText;
			starsFull[0].transform.parent.gameObject.SetActive( true );
			starsEmpty[0].transform.parent.gameObject.SetActive( true );

			// For example, a score of 3.5 fills the first three stars, because for the fourth j +
			// 1 is 4, which is above 3.5, so the fourth and fifth show empty.
			for( int j = 0; j < 5; j++ ) {
				if( j + 1 > cachedUserReviews[i].reviewScore ) {
					starsFull[j].SetActive( false );
					starsEmpty[j].SetActive( true );
				}
				else {
					starsFull[j].SetActive( true );
					starsEmpty[j].SetActive( false );
				}
			}
			StartCoroutine( ShowReview() );
		}
		else if( reviewState == ReviewState.Review ) {
			// In Review only the open tile responds, by closing; picks on other tiles are ignored.
			if( i == currentAI ) {
				GlobalCoroutineContainer.AddThread( HideReviewCoroutine(), this );
			}
		}
	}
}
