/*
 * Defines an asset type, made from the editor's Create menu, that holds the dialogue content for
 * one scripted sequence, so the content can be swapped without editing scene objects. Serializable
 * nested classes group the clips for three speakers. Inspector headers split the first speaker's
 * clips by phase: intro, memo, leaf fall, gym, restoration, death and player return. Single clips,
 * hurry-up units, feedback groups and arrays sit side by side, and a small class pairs a build
 * percentage with two reactions.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// New assets made from this menu entry start with the given fileName, and order places the entry
/// within the menu.
/// </summary>
[CreateAssetMenu(fileName = "New Hernandez Sequence Content", menuName = "BrabeMex/Create Hernandez Sequence Content", order = 1)]
public class HernandezTweakablesScriptableObject : ScriptableObject
{
    public HernandezDialogue hernandezDialogue;
    public HernandezHelperDialogue helperDialogue;
    public GiantChazDialogue chazDialogue;
    /// <summary>
    /// System.Serializable lets Unity store these nested classes inside the asset and show their
    /// fields in the inspector.
    /// </summary>
    [System.Serializable]
    public class HernandezDialogue
    {
        [Header("Intro:")]
        public NPCDialogueClip preEntryRambling;
        public NPCDialogueClip chewOutC4;
        public NPCDialogueClip greetPlayer;

        [Header("Memo:")]
        public NPCDialogueClip memoGrabThisStylus;
        public HurryUpDialogueUnit memoStylusHurryUp;
        public NPCDialogueClip memoBeginning;
        public HurryUpDialogueUnit memoStartWritingHurryUp;
        public NPCDialogueClip memoFull;
        public FeedbackDialogueGroup memoHurryUps;

        [Header("Lose leaf")]
        public NPCDialogueClip leafFallMemoEnd;
        public NPCDialogueClip leafFallMemoChastize;
        public NPCDialogueClip leafFallReactToLeafFalling;
        public HurryUpDialogueUnit leafFallReattachHurryUps;
        public NPCDialogueClip leafFallExplanation;
        public NPCDialogueClip leafFallReattachReaction;

        [Header("Gym:")]
        public NPCDialogueClip gymTransition;
        public NPCDialogueClip gymJumpingJacks;
        public FeedbackDialogueGroup jumpingJackDips;
        public HurryUpDialogueUnit gymStartBuildingHurryUp;
        public NPCDialogueClip gymBuildingMonologue;
        public NPCDialogueClip gymUserHasntBuiltWeights;
        public NPCDialogueClip gymHernandezLifting;
        public HurryUpDialogueUnit gymGrabWeightHurryup;
        public NPCDialogueClip gymNarratePlayerLifting;
        public HurryUpDialogueUnit gymKeepLiftingHurryup;
        public NPCDialogueClip gymForcePlayerDrop;

        [Header("Restoration")]
        public NPCDialogueClip restorationIntro;
        public HurryUpDialogueUnit restorationStartBuildingHurryUp;
        /// <summary>
        /// Each entry pairs a percentage value with a build reaction and a leaf-fall reaction.
        /// </summary>
        public BuildPercentageDialogue[] restorationMonologue;
        public FeedbackDialogueGroup restorationKeepBuildingFeedback;

        [Header("Death")]
        public NPCDialogueClip deathWhosTheBoss;
        public NPCDialogueClip deathPluckMeIntro;
        public NPCDialogueClip[] deathPleasePluckMe;
        public HurryUpDialogueUnit deathPluckMeHurryUp;
        public NPCDialogueClip deathPostPluckEnthusiastic;
        public NPCDialogueClip deathPluckExclamation;
        public NPCDialogueClip[] deathPluckMonologueScared;
        public NPCDialogueClip deathFinalBegging;
        public NPCDialogueClip deathScream;

        [Header("Player Returns")]
        public FeedbackDialogueGroup playerReturnedFeedback;
    }
    [System.Serializable]
    public class HernandezHelperDialogue
    {
        public NPCDialogueClip mobileHelperWarning;
        public NPCDialogueClip hernandezIsDeadGreeting;
        public List<NPCDialogueClip> pluckHimChantClips;
        public NPCDialogueClip hernandezDeathCelebration;
    }
    [System.Serializable]
    public class BuildPercentageDialogue
    {
        /// <summary>
        /// A plain float with no range attribute, so the inspector accepts any value here.
        /// </summary>
        public float buildPercentage;
        public NPCDialogueClip buildReaction;
        public NPCDialogueClip leafFallReaction;
    }
    [System.Serializable]
    public class GiantChazDialogue
    {
        /// <summary>
        /// A raw AudioClip, while the other sound fields in these classes use the dialogue types.
        /// </summary>
        public AudioClip giantChazFootsteps;
        public NPCDialogueClip chazChastize;
    }
}
