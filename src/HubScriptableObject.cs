/*
 * Defines an asset type that holds the hub's dialogue clips and one tuning value, so this content
 * can be edited in the Inspector without code changes.
 */
using UnityEngine;

/// <summary>
/// CreateAssetMenu adds a menu entry that creates a new asset of this type with the given default
/// file name.
/// </summary>
[CreateAssetMenu(fileName = "New Hub Sequence Content", menuName = "BrabeMex/Create Hub Sequence Content", order = 1)]
public class HubScriptableObject : ScriptableObject
{
	/// <summary>
	/// Header only labels the field in the Inspector and has no effect at runtime.
	/// </summary>
	[Header("Dialogue:")]
	public HubDialogue dialogue;
    /// <summary>
    /// The default of 10 applies to newly created assets; a value saved in an existing asset
    /// overrides it.
    /// </summary>
    [Header("Tweakables:")]
	// Add any floats you want to tweak here
    public float pourSequenceHurryUpDelay = 10f;
	
}

/// <summary>
/// Serializable lets Unity store this plain class inline inside the asset, so its clips appear
/// nested under the dialogue field, and any clip left unassigned is null at runtime.
/// </summary>
[System.Serializable]
public class HubDialogue
{
    // Add all dialogue clips here
    [Header("Intro Sequence")]
    public NPCDialogueClip iIntro;
    public NPCDialogueClip iFishLiven;
    public NPCDialogueClip iPlantTiedTogether;
    public NPCDialogueClip iReviewIntro;
    public NPCDialogueClip iReviewReaction;
    public NPCDialogueClip iApologizing;
    public NPCDialogueClip iHRIntro;
    public NPCDialogueClip iHRCage;
    public NPCDialogueClip iGetAcquainted;
    public NPCDialogueClip iPartingWords;
    public NPCDialogueClip iBoot;

    /// <summary>
    /// loginWelcomes is an array, so an asset can hold any number of clips, zero included, and code
    /// indexing it has to cope with an empty array.
    /// </summary>
    [Header("Opening the Game to Hub")]
    public NPCDialogueClip[] loginWelcomes;
    public NPCDialogueClip mondayWelcome;
    public NPCDialogueClip tuesdayWelcome;
    public NPCDialogueClip wednesdayWelcome;
    public NPCDialogueClip thursdayWelcome;
    public NPCDialogueClip weekendWelcome;

    /// <summary>
    /// Arrays such as HRHeadset, chazAbuse and saveButton can each hold several clips, while each
    /// single field holds exactly one.
    /// </summary>
    [Header("Commentary")]
    public NPCDialogueClip[] HRHeadset;
    public NPCDialogueClip[] chazAbuse;
    public NPCDialogueClip[] saveButton;
    public NPCDialogueClip whistle;
    public NPCDialogueClip balloons;
    public NPCDialogueClip fishbowl;
    public NPCDialogueClip plant;
    public NPCDialogueClip stapler;
    public NPCDialogueClip plushie;

    [Header("Small Talk")]
    public NPCDialogueClip backpat;
    public NPCDialogueClip brainJuice;
    public NPCDialogueClip clientQuery;
    public NPCDialogueClip color;
    public NPCDialogueClip eyes;
    public NPCDialogueClip goodhere;
    public NPCDialogueClip nap;
    public NPCDialogueClip overthink;
    public NPCDialogueClip pingPong;
    public NPCDialogueClip readyBee;
    public NPCDialogueClip realLabor;
    public NPCDialogueClip seas;
    public NPCDialogueClip standInCorner;
    public NPCDialogueClip twerpWork;
    public NPCDialogueClip wall;
    public NPCDialogueClip yourCall;

    /// <summary>
    /// Introduction and interruption fields pair up by job name, such as sunsetIntro with
    /// sunsetInter; endlessDesireIntro is the only array among the introductions.
    /// </summary>
    [Header("Job Introductions")]
    public NPCDialogueClip gardenOneIntro;
    public NPCDialogueClip sunsetIntro;
    public NPCDialogueClip tumbleOneIntro;
    public NPCDialogueClip butterTwoIntroEnd;
    public NPCDialogueClip gardenTwoIntro;
    public NPCDialogueClip tumbleTwoIntro;
    public NPCDialogueClip[] endlessDesireIntro;

    /// <summary>
    /// genericInter, suspiciousInter and talkingToSelf are arrays, so each can be given any number
    /// of clips in the asset.
    /// </summary>
    [Header("Job Interruptions")]
    public NPCDialogueClip gardenOneInter;
    public NPCDialogueClip sunsetInter;
    public NPCDialogueClip tumbleOneInter;
    public NPCDialogueClip butterTwoInter;
    public NPCDialogueClip gardenTwoInter;
    public NPCDialogueClip tumbleTwoInter;
    public NPCDialogueClip[] genericInter;
    public NPCDialogueClip[] suspiciousInter;
    public NPCDialogueClip[] talkingToSelf;

    [Header("Job Completion Reactions")]
    public NPCDialogueClip gardenOne;
    public NPCDialogueClip sunset;
    public NPCDialogueClip unionIntro;
    public NPCDialogueClip unionOutro;
    public NPCDialogueClip sigh;

    [Header("After Capture One")]
    public NPCDialogueClip afterBackstageCapture;

    [Header("After Capture Two")]
    public NPCDialogueClip iWarnedYou;
    public NPCDialogueClip seeThis;
    public NPCDialogueClip aestheticLuxury;
    public NPCDialogueClip youLikeThis;
    public NPCDialogueClip shame;
    public NPCDialogueClip cleanUpThatMess;

    [Header("After Capture Three")]
    public NPCDialogueClip signOfPeace;
    public NPCDialogueClip lifeWithoutBeauty;
    public NPCDialogueClip youreAGem;
    public NPCDialogueClip youreGoingToLoveIt;
    public NPCDialogueClip danceWithMe;
    public NPCDialogueClip fireworks;
    public NPCDialogueClip tooLoud;
    public NPCDialogueClip coffeeCup;
    public NPCDialogueClip lunchBox;
    public NPCDialogueClip croquetSet;
    public NPCDialogueClip surprise;
    public NPCDialogueClip beachballAndMore;
    public NPCDialogueClip sameSide;
    public NPCDialogueClip proudOfYou;

    [Header("After Hernandez Capture")]
    public NPCDialogueClip irrelevant;

    /// <summary>
    /// This header is only an Inspector label; the r-prefixed fields below are serialized like all
    /// the others and still appear in every asset.
    /// </summary>
    [Header("Old Reactions")]
    public NPCDialogueClip rWelcomeBackLogin;
    public NPCDialogueClip rGetBackInThere;
    public NPCDialogueClip rThatWasALongJob;
    public NPCDialogueClip rTakeThisHeadset;
    public NPCDialogueClip rJobFinishedCongrats;
    public NPCDialogueClip rBadBee;
}
