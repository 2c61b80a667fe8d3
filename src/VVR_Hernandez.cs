/*
 * Runs a saved, resumable scripted encounter as one coroutine that moves through the
 * HernandezLevelState stages in enum order. Each stage block runs only when levelState equals that
 * stage, and finishes by saving the next stage, so one pass falls through every remaining stage
 * and a reload resumes at the saved one. The coroutine waits on dialogue playback, player grabs,
 * build percentages and leaf counts. Static leaf events and movement callbacks set boolean trigger
 * fields that the coroutine polls and clears. OnSceneActivated only adds a return reaction or the
 * end state, based on how far levelState has advanced.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VVR_Hernandez : SceneBehaviorManager {

	/// <summary>
	/// Progress times into the full memo clip: Hernandez stops pacing once the memo passes 24 and
	/// resumes once it passes 25.5.
	/// </summary>
	private const float hernandezMemoPausePoint = 24;
	private const float hernandezMemoPauseEndPoint = 25.5f;
	
	[SerializeField] private HernandezTweakablesScriptableObject tweakables;
	/// <summary>
	/// Loaded from persistent data on first activation; the &gt;= and &lt; checks throughout depend
	/// on the enum's declaration order.
	/// </summary>
	private HernandezLevelState levelState;
	/// <summary>
	/// Next restoration monologue section to play; persisted so restoration can resume partway
	/// through.
	/// </summary>
	private int restorationMonologueIndex;
	
	//references
	[SerializeField] private VVRDialogueSource hDialogue;
	[SerializeField] private HernandezMovementController hernandezBody;
	[SerializeField] private Transform hernandezCenter;
	[SerializeField] private ConsumableGroup gymConsumableGroup;
	[SerializeField] private ConsumableGroup secondRestorationConsumableGroup;
	[SerializeField] private Transform officeCenter;
	[SerializeField] private FreeDrawStylus mStylus;
	[SerializeField] private ConsumableGroup barbellConsumableGroup;
	[SerializeField] private HernandezLeafController leafManager;
	[SerializeField] private HernandezC4Helper helperC4Controller;
	[SerializeField] private OfficeCurtainController curtainController;
	[SerializeField] private HernandezHelperBody[] helpers;
	[SerializeField] private HernandezHelperChant[] chantingHelperDialogues;
	[SerializeField] private HernandezLeaf firstDropLeaf;
	[SerializeField] private HernandezLiftingHand[] liftingHands;
	[SerializeField] private HernandezBarbellController[] barbells;
	[SerializeField] private ChazController giantAngryChaz;
	[SerializeField] private GameObject chazParent;
	[SerializeField] private ObjectHeadsetLOD elizaHeadsetObj;
	[SerializeField] private Headset elizaHeadset;
	[SerializeField] private HeadsetWrangler elizaHeadsetWrangler;
	[SerializeField] private VVRDialogueSource giantChazDialogue;
	[SerializeField] private Animator chazLeanAnimator;
	[SerializeField] private Animator glowArrowAnimator;
	[SerializeField] private HernandezMusicController musicController;
	
	//interaction flags
	private bool leafReattachedTrigger;
	/// <summary>
	/// Set by the static leaf events and polled by the coroutine, which clears each one before the
	/// wait that uses it.
	/// </summary>
	private bool leafPluckedTrigger;
	private bool hArrivedAtGymTrigger;
	private bool c4ArrivedTrigger;
	/// <summary>
	/// Kept so a new return reaction is only started after the previous one has finished.
	/// </summary>
	private DialoguePlaybackInstance returnReaction;
	
	//parameters
	[SerializeField] private float callC4Lead = 4.5f;
	[SerializeField] private float stylusDisuseHurryUpTime = 5f;
	[SerializeField] private float hernandezOfficeNoticeRadius = 8f;
	[SerializeField] private float gymBuiltPercentage = 0.6f;
	[SerializeField] private float buildNaggingInterval = 10f;
	[SerializeField] private float getScaredLeafPercentage = 0.5f;
	[SerializeField] private float unlockInnerLeafPercentage = 0.5f;
	[SerializeField] private float helperSurroundRadius = 2.5f;
	/// <summary>
	/// Number of first-leaf reattachments after which the reattach reaction plays instead of
	/// another delayed drop.
	/// </summary>
	[SerializeField] private int firstLeafReattachRepetitions = 3;
	/// <summary>
	/// Drop delays for successive reattachments; reattach count n uses index n-1, clamped to the
	/// last entry.
	/// </summary>
	[SerializeField] private float[] leafFallDelays = new float[]{4.0f,5.0f,7.0f};
	
	/// <summary>
	/// Draws the office notice radius that the pre-entry wait uses to detect when the player has
	/// entered.
	/// </summary>
	private void OnDrawGizmos() {
		if(officeCenter != null) {
			Gizmos.color = Color.Lerp(Color.red, Color.yellow, 0.5f);
			Gizmos.DrawWireSphere(officeCenter.position, hernandezOfficeNoticeRadius);
		}
	}
	
	/// <summary>
	/// Subscribes to static events, so every leaf and anchor in the scene reports here.
	/// </summary>
	void Awake() {
		HernandezLeafAnchor.OnLeafReattached += this.reactToHernandezLeafAttached;
		HernandezLeaf.OnLeafPlucked += this.reactToHernandezLeafPlucked;
	}
	
	protected override void OnFirstTimeSceneActivated() {
		base.OnFirstTimeSceneActivated();
		// Stores the black hole's current vacuum fill in persistent data before the saved
		// Hernandez state is read.
		PersistentDataManager.OverwriteVacuumValue(Manipulator.instance.blackHole.vacConsumer.fill);
		levelState = PersistentDataManager.GetHernandezState();
		
		setUpSceneObjects();
		
		GlobalCoroutineContainer.AddThread(HernandezCoroutine(),this);
		
		// Replaces the serialized asset with a runtime copy, so the hurry-up timers and fired
		// flags that the coroutine ticks change only this copy.
		tweakables = Instantiate(tweakables);
	}
	
	protected override void OnSceneActivated() {
		base.OnSceneActivated();
		
		// A returning player gets a feedback line from the memo stage up to the end, and only when
		// no earlier return reaction is still playing.
		if(levelState >= HernandezLevelState.takingMemo && levelState < HernandezLevelState.done) {
			if(returnReaction == null || returnReaction.playbackProgress == DialoguePlaybackProgress.finished) {
				returnReaction = hDialogue.InterruptWithClip(tweakables.hernandezDialogue.playerReturnedFeedback.FireFeedbackClip());
			}
		}
		// Once the encounter is done, the C4 helper is set to its dead state and the Hernandez
		// body is removed each time the scene activates.
		if(levelState >= HernandezLevelState.done) {
			helperC4Controller.SetHernandezDeadState();
			
			if(hernandezBody != null) {
				Destroy(hernandezBody.gameObject);
			}
		}
	}
	
	void setUpSceneObjects() {
		mStylus.gameObject.SetActive(false);
		chazParent.SetActive(false);
	}
	
	/// <summary>
	/// Stage blocks are ordered like the enum. Each waits on its dialogue or player actions, then
	/// calls setAndSaveState so the next block's equality test passes in the same run.
	/// </summary>
	IEnumerator HernandezCoroutine() {
		if(levelState >= HernandezLevelState.hernandezIntro && levelState < HernandezLevelState.done) {
			helperC4Controller.ForcePostHernandezPath();
		}
		gymConsumableGroup.gameObject.SetActive(false);
		
		if(levelState == HernandezLevelState.preEntry) {
			yield return null;
			
			hDialogue.PlayClip(tweakables.hernandezDialogue.preEntryRambling);
			// Waits until callC4Lead seconds before the rambling ends, clamped at zero: a 10 s
			// clip waits 5.5 s, and a 3 s clip dispatches C4 at once.
			yield return new WaitForSeconds(Mathf.Clamp(tweakables.hernandezDialogue.preEntryRambling.clip.length-callC4Lead,0,999));
			
			helperC4Controller.HeadToHernandez(reactToC4Arriving);
			while(hDialogue.isPlaying) {
				yield return null;
			}
			hernandezBody.SetLookAtTarget(helperC4Controller.transform);
			
			while(!c4ArrivedTrigger) {
				yield return null;
			}
			hDialogue.ForcePlayClipOverwrite(tweakables.hernandezDialogue.chewOutC4);
			
			while(hDialogue.isPlaying) {yield return null;}
			
			helperC4Controller.DismissFromHernandez();
			
			// Compares flattened positions, so the player's height is ignored and only horizontal
			// distance to the office counts.
			while(Vector3.Distance(Camera.main.transform.position.Flatten(),officeCenter.position.Flatten()) > hernandezOfficeNoticeRadius) {
				yield return null;
			}
			
			setAndSaveState(HernandezLevelState.hernandezIntro);
		}

		if(levelState < HernandezLevelState.done) {
			helperC4Controller.DismissFromHernandez();
		}
		
		curtainController.Open();
		hernandezBody.SetLookAtTarget(Camera.main.transform);
		
		if(levelState == HernandezLevelState.hernandezIntro) {
			hDialogue.ForcePlayClipOverwrite(tweakables.hernandezDialogue.greetPlayer);
			while(hDialogue.isPlaying) {
				yield return null;
			}
			setAndSaveState(HernandezLevelState.takingMemo);
		}
			
		if(levelState == HernandezLevelState.takingMemo) {
			hDialogue.PlayClip(tweakables.hernandezDialogue.memoGrabThisStylus);
			mStylus.gameObject.SetActive(true);
			glowArrowAnimator.SetTrigger("PopIn");
			
			while(hDialogue.isPlaying) {
				yield return null;
			}
			// The hurry-up Tick gets the frame time and plays through hDialogue, so nagging builds
			// up only while the stylus stays ungrabbed.
			while(EagerMaster.instance.leashGrabbed != mStylus) {
				tweakables.hernandezDialogue.memoStylusHurryUp.Tick(Time.deltaTime, hDialogue);
				yield return null;
			}
			glowArrowAnimator.SetTrigger("PopOut");
			
			hDialogue.PlayClip(tweakables.hernandezDialogue.memoBeginning);
			while(hDialogue.isPlaying) {
				yield return null;
			}
			while(!mStylus.HasBeenUsedOnce()) {
				tweakables.hernandezDialogue.memoStartWritingHurryUp.Tick(Time.deltaTime, hDialogue);
				yield return null;
			}
			
			// While the memo plays, Hernandez paces and can be interrupted by hurry-ups.
			DialoguePlaybackInstance memoPlayback = hDialogue.PlayClip(tweakables.hernandezDialogue.memoFull);
			hernandezBody.PaceInOffice();
			hernandezBody.SetLookAtTarget(Camera.main.transform);
			DialogueSegment lastMemoSeg = hDialogue.GetCurrentDialogueSegment();
			bool hernandezPause = false;
			while(hDialogue.isPlaying) {
				// Hurry-ups fire only at a segment boundary (the segment start time changed since
				// last frame) and only when the stylus has been idle for at least
				// stylusDisuseHurryUpTime. He stops walking for the interruption and starts pacing
				// again afterwards.
				if(lastMemoSeg != null && hDialogue.GetCurrentDialogueSegment() != null && 
					lastMemoSeg.startTime != hDialogue.GetCurrentDialogueSegment().startTime &&
					mStylus.GetTimeInactive() >= stylusDisuseHurryUpTime) {
					
					
					DialoguePlaybackInstance interruption = hDialogue.InterruptWithClip(tweakables.hernandezDialogue.memoHurryUps.FireFeedbackClip());
					hernandezBody.StopWalking();
					while(interruption != null && interruption.playbackProgress != DialoguePlaybackProgress.finished) {
						yield return null;
					}
					hernandezBody.PaceInOffice();
					
				}
				if(!hernandezPause && memoPlayback.progressTime > hernandezMemoPausePoint) {
					hernandezPause = true;
					hernandezBody.StopWalking();
				}
				if(hernandezPause && memoPlayback.progressTime > hernandezMemoPauseEndPoint) {
					hernandezPause = false;
					hernandezBody.PaceInOffice();
				}
				lastMemoSeg = hDialogue.GetCurrentDialogueSegment();
				yield return null;
			}
			setAndSaveState(HernandezLevelState.loseFirstLeaf);
		}
		
		
		if(levelState == HernandezLevelState.loseFirstLeaf) {
			hernandezBody.StopWalking();
			
			hDialogue.PlayClip(tweakables.hernandezDialogue.leafFallMemoEnd);
			while(hDialogue.isPlaying) {
				yield return null;
			}
			// The memo is erased after the chastising setup line, just before the leaf falls.
			mStylus.EraseMemo();
			
			Manipulator.SetCanDrop(true);
			
			hDialogue.PlayClip(tweakables.hernandezDialogue.leafFallMemoChastize);
			while(hDialogue.isPlaying) {
				yield return null;
			}
			
			DialoguePlaybackInstance askToPutOnLeaf = hDialogue.PlayClip(tweakables.hernandezDialogue.leafFallReactToLeafFalling);
			firstDropLeaf.DropFromBody();
			
			musicController.StopMusic();
			
			// A fixed target at the leaf's pre-drop position. After a one-second delay Hernandez
			// looks where the leaf started, and the target is destroyed once the player grabs the
			// leaf.
			Transform dummyTarget = (new GameObject("Dummy Target")).transform;
			dummyTarget.parent = this.transform;
			dummyTarget.position = firstDropLeaf.transform.position;
			
			yield return new WaitForSeconds(1.0f);
			hernandezBody.SetLookAtTarget(dummyTarget);
			
			leafManager.SetAcceptReattaching(true);
			// Clears any earlier reattach event so that only reattachments during the explanation
			// count.
			leafReattachedTrigger = false;
			while(EagerMaster.instance.leashGrabbed != firstDropLeaf) {
				if(!hDialogue.isPlaying) {
					tweakables.hernandezDialogue.leafFallReattachHurryUps.Tick(Time.deltaTime, hDialogue);
				}
				yield return null;
			}
			Destroy(dummyTarget.gameObject);
			
			hernandezBody.SetLookAtTarget(Camera.main.transform);
			
			musicController.RestartMusic();
			DialoguePlaybackInstance leafFallExplanation = hDialogue.ForcePlayClipOverwrite(tweakables.hernandezDialogue.leafFallExplanation);
			int reattachCount = 0;
			bool firedReattachDialogue = false;
			bool hitLookAroundClip = false;
			// Each reattachment the event reports is counted once per frame. The first starts
			// pacing, the count that reaches firstLeafReattachRepetitions plays the reaction once,
			// and every other count drops the leaf again after leafFallDelays: with the defaults,
			// count 1 waits 4 s, count 2 waits 5 s, and count 4 or more waits 7 s.
			while(hDialogue.isPlaying) {
				if(leafReattachedTrigger) {
					reattachCount++;
					if(reattachCount == 1) {
						hernandezBody.PaceInOffice();
					}
					if(!firedReattachDialogue && reattachCount >= firstLeafReattachRepetitions) {
						firedReattachDialogue = true;
						hDialogue.InterruptWithClip(tweakables.hernandezDialogue.leafFallReattachReaction);
					} else {
						float delay = leafFallDelays[Mathf.Clamp(reattachCount-1,0,leafFallDelays.Length-1)];
						firstDropLeaf.DropOnDelay(delay, reactToDelayDropLeaf);
					}
					leafReattachedTrigger = false;
				}
				
				
				// At 30.8 of the explanation's progress, he stops and looks at a point 5 units
				// beyond himself along the flattened direction away from the camera. This happens
				// once.
				if(!hitLookAroundClip && leafFallExplanation.playbackProgress == DialoguePlaybackProgress.playingSample && leafFallExplanation.progressTime >= 30.8f) {
					hernandezBody.StopWalking();
					Transform lookAroundTarget = (new GameObject("Dummy Hernandez LookAt Target ('look at what I've made')")).transform;
					lookAroundTarget.parent = this.transform;
					lookAroundTarget.transform.position = hernandezBody.transform.position
						+ (hernandezBody.transform.position.Flatten()-Camera.main.transform.position.Flatten()).normalized * 5.0f;
					hernandezBody.SetLookAtTarget(lookAroundTarget);
					hitLookAroundClip = true;
				}
				yield return null;
			}
			yield return new WaitForSeconds(1.5f);
			musicController.RestartMusic();
			
			
			// Reattaching is only accepted during this stage.
			leafManager.SetAcceptReattaching(false);
			
			setAndSaveState(HernandezLevelState.gym);
		}
		
		// Runs whatever the stage, so on a resume past this point Hernandez still walks to the gym
		// and the gym consumables are shown.
		hernandezBody.WalkToGym(reactToHernandezArrivedAtGym);
		hernandezBody.SetLookAtTarget(Camera.main.transform);
		gymConsumableGroup.gameObject.SetActive(true);
		
		if(levelState == HernandezLevelState.gym) {
			hDialogue.PlayClip(tweakables.hernandezDialogue.gymTransition);
			while(hDialogue.isPlaying) {
				yield return null;
			}
			while(!hArrivedAtGymTrigger) {
				yield return null;
			}
			hernandezBody.DoJumpingJacks(fireJumpingJackDip);
			hernandezBody.SetLookAtTarget(Camera.main.transform);
			hDialogue.PlayClip(tweakables.hernandezDialogue.gymJumpingJacks);
			// Building counts as started once the gym group passes 1% completion.
			while(gymConsumableGroup.GetConsumableCompletionPercentage(true) <= 0.01f) {
				if(!hDialogue.isPlaying) {
					tweakables.hernandezDialogue.gymStartBuildingHurryUp.Tick(Time.deltaTime, hDialogue);
				}
				yield return null;
			}
			
			hDialogue.PlayClip(tweakables.hernandezDialogue.gymBuildingMonologue);
			while(hDialogue.isPlaying) {
				yield return null;
			}
			
			bool whinedAboutWeights = false;
			// The weights complaint is queued once, and the wait continues until the barbell group
			// reaches half completion.
			while(barbellConsumableGroup.GetConsumableCompletionPercentage(false) < 0.5f) {
				if(!whinedAboutWeights) {
					hDialogue.PlayClip(tweakables.hernandezDialogue.gymUserHasntBuiltWeights);
					whinedAboutWeights = true;
				}
				yield return null;
			}
			
			hernandezBody.WalkToLiftPoint();
			
			// Leaves ignore the barbell colliders while the hands lift the barbells; collisions
			// are switched back on after the lift.
			List<Collider> barbellColliders = new List<Collider>();
			for(int i = 0; i < barbells.Length; i++) {
				barbellColliders.AddRange(barbells[i].colliders);
			}
			
			
			hDialogue.PlayClip(tweakables.hernandezDialogue.gymHernandezLifting);
			leafManager.IgnoreCollisionWithObjects(barbellColliders.ToArray(),true);
			
			// At most two qualifying barbells are lifted, one per lifting hand, so liftingHands
			// needs at least two entries.
			int handIndex = 0;
			for(int i = 0; i < barbells.Length; i++) {
				
				VVRConsumable consumable = barbells[i].GetComponent<VVRConsumable>();
				if(consumable==null) {
					Debug.LogError("Barbell weight should have a vvrconsumable! You are entering a world of pain my friend");
				}
				
				if(barbells[i].isActiveAndEnabled && consumable.currentObjectState == VVRConsumable.objectState.wholeStatic
					|| consumable.currentObjectState == VVRConsumable.objectState.wholeShaking) {
				
					
					if(handIndex < 2) {
						barbells[i].SetLiftBehaviour(true,false,false);
						
						liftingHands[handIndex].GrabWeight(barbells[i].rb);
						liftingHands[handIndex].BeginLifting();
						
						handIndex++;
					}
				}
			}
			
			musicController.StopMusic();
			musicController.PlayLiftMusic();
			
			while(hDialogue.isPlaying) {
				yield return null;
			}
			
			for(int i = 0; i < liftingHands.Length; i++) {
				liftingHands[i].QuitLifting();
			}
			
			// After the scripted lift, every barbell gets the same lift behaviour with all three
			// flags true.
			for(int i = 0; i < barbells.Length; i++) {
				barbells[i].SetLiftBehaviour(true,true,true);
			}
			leafManager.IgnoreCollisionWithObjects(barbellColliders.ToArray(),false);
			
			musicController.StopLiftMusic();
			
			// Compares the exact runtime type, so only a HernandezBarbellController itself, not a
			// subclass, ends the wait.
			while(EagerMaster.instance.leashGrabbed == null || EagerMaster.instance.leashGrabbed.GetType() != typeof(HernandezBarbellController)) {
				tweakables.hernandezDialogue.gymGrabWeightHurryup.Tick(Time.deltaTime, hDialogue);
				yield return null;
			}
			HernandezBarbellController interactiveBarbell = (HernandezBarbellController)EagerMaster.instance.leashGrabbed;
			musicController.PlayLiftMusic();
			
			// Dropping is disabled so the player keeps holding the barbell for the whole
			// narration; it is enabled again and a drop is forced afterwards.
			Manipulator.SetCanDrop(false);
			
			DialoguePlaybackInstance narratePlayerLifting = hDialogue.PlayClip(tweakables.hernandezDialogue.gymNarratePlayerLifting);
			float oldNarratePlayerLiftingTime = 0.0f;
			DialoguePlaybackInstance oldPlaybackInstance = narratePlayerLifting;
			// After 7 seconds of narration he turns for an aside when the narration crosses 7 or
			// returns to the queue head after an interruption. He turns back to the camera when
			// another clip takes over the queue head. oldPlaybackInstance holds the previous
			// frame's queue head for these comparisons.
			while(hDialogue.isPlaying) {
				if(interactiveBarbell.IsNotBeingLifted()) {
					tweakables.hernandezDialogue.gymKeepLiftingHurryup.Tick(Time.deltaTime, hDialogue);
				} if(narratePlayerLifting.progressTime > 7.0f) {
					if((oldNarratePlayerLiftingTime < 7.0f || (oldPlaybackInstance != narratePlayerLifting && hDialogue.GetClipQueue()[0] == narratePlayerLifting))) {
						hernandezBody.TurnForAside(-70.0f);
					} else if(oldPlaybackInstance == narratePlayerLifting && hDialogue.GetClipQueue()[0] != narratePlayerLifting) {
						hernandezBody.SetLookAtTarget(Camera.main.transform);
					}
				}
				oldNarratePlayerLiftingTime = narratePlayerLifting.progressTime;

				if(hDialogue.GetClipQueue().Count > 0) {
					oldPlaybackInstance = hDialogue.GetClipQueue()[0];
				}
				yield return null;
			}
			musicController.RestartMusic();
			musicController.StopLiftMusic();
			
			hernandezBody.SetLookAtTarget(Camera.main.transform);
			
			hDialogue.PlayClip(tweakables.hernandezDialogue.gymForcePlayerDrop);
			Manipulator.SetCanDrop(true);
			Manipulator.instance.Drop(true);
			
			while(hDialogue.isPlaying) {
				yield return null;
			}
			
			setAndSaveState(HernandezLevelState.restoration);
		}
		
		if(levelState == HernandezLevelState.restoration) {
			hernandezBody.FollowPlayer();
			
			hDialogue.PlayClip(tweakables.hernandezDialogue.restorationIntro);
			while(hDialogue.isPlaying) {
				yield return null;
			}
			
			// The last monologue entry's threshold, read as the fully restored level.
			float fullyRestoredPercentage = tweakables.hernandezDialogue.restorationMonologue[tweakables.hernandezDialogue.restorationMonologue.Length-1].buildPercentage;
			
			float notBuildingTimer = 0.0f;
			float oldBuildPercentage = secondRestorationConsumableGroup.GetConsumableCompletionPercentage(false);
			
			restorationMonologueIndex = PersistentDataManager.GetHernandezRestorationMonologueIndex();
			// Only a fresh restoration (index 0) waits for the build percentage to rise from its
			// value at the previous frame; its hurry-up can fire at most once.
			while(restorationMonologueIndex == 0 && secondRestorationConsumableGroup.GetConsumableCompletionPercentage(false) <= oldBuildPercentage) {
				if(!tweakables.hernandezDialogue.restorationStartBuildingHurryUp.hasFiredOnce) {
					tweakables.hernandezDialogue.restorationStartBuildingHurryUp.Tick(Time.deltaTime, hDialogue);
				}
				oldBuildPercentage = secondRestorationConsumableGroup.GetConsumableCompletionPercentage(false);
				yield return null;
			}
			
			// Walks the monologue sections in order. Once the build passes a section's
			// buildPercentage, its reaction plays, a leaf drops if a leaf-fall reaction is set,
			// and the next index is saved.
			while(restorationMonologueIndex < tweakables.hernandezDialogue.restorationMonologue.Length) {
				float currentPercentage = secondRestorationConsumableGroup.GetConsumableCompletionPercentage(false);
				HernandezTweakablesScriptableObject.BuildPercentageDialogue currentRestoSection = tweakables.hernandezDialogue.restorationMonologue[restorationMonologueIndex];
				
				if(currentPercentage > currentRestoSection.buildPercentage) {
					hDialogue.PlayClip(currentRestoSection.buildReaction);
					notBuildingTimer = 0.0f;
					while(hDialogue.isPlaying) {
						yield return null;
					}
					if(currentRestoSection.leafFallReaction != null) {
						leafManager.DropRandomLeaf();
						hDialogue.PlayClip(currentRestoSection.leafFallReaction);
					}
					setAndSaveBuildMonologueIndex(restorationMonologueIndex+1);
				}
				
				// Silence longer than buildNaggingInterval (default 10 s) plays a keep-building
				// line and restarts the timer; any played section also resets the timer.
				if(!hDialogue.isPlaying) {
					notBuildingTimer += Time.deltaTime;
					if(notBuildingTimer > buildNaggingInterval) {
						notBuildingTimer = 0;
						hDialogue.PlayClip(tweakables.hernandezDialogue.restorationKeepBuildingFeedback.FireFeedbackClip());
					}
				}
				
				oldBuildPercentage = currentPercentage;
				yield return null;
			}
			
			setAndSaveState(HernandezLevelState.hernandezDeath);
		}
		
		
		yield return null;
		// Helpers gather around Hernandez before the death sequence; a done save skips this.
		if(levelState < HernandezLevelState.done) {
			//summon helpers to hernandez
			summonHelpersToHernandez();
		}
		
		if(levelState == HernandezLevelState.hernandezDeath) {
			hernandezBody.StopWalking();
			leafManager.MakeOuterLeavesPluckable();
			
			hDialogue.PlayClip(tweakables.hernandezDialogue.deathWhosTheBoss);
			while(hDialogue.isPlaying) {
				yield return null;
			}
			
			leafManager.DropRandomLeaf();
			hDialogue.PlayClip(tweakables.hernandezDialogue.deathPluckMeIntro);
			leafPluckedTrigger = false;
			// The plea clips go through PlayClip in array order after the intro, rather than
			// overwriting each other.
			for(int i = 0; i < tweakables.hernandezDialogue.deathPleasePluckMe.Length; i++) {
				hDialogue.PlayClip(tweakables.hernandezDialogue.deathPleasePluckMe[i]);
			}
			
			while(!leafPluckedTrigger) {
				if(!hDialogue.isPlaying) {
					tweakables.hernandezDialogue.deathPluckMeHurryUp.Tick(Time.deltaTime, hDialogue);
					// Resetting after each firing makes the pluck-me hurry-up repeat for as long
					// as the player waits.
					if(tweakables.hernandezDialogue.deathPluckMeHurryUp.hasFiredOnce) {
						tweakables.hernandezDialogue.deathPluckMeHurryUp.Reset();
					}
				}
				yield return null;
			}
			DialoguePlaybackInstance enthusiasticDeathMonologue = hDialogue.ForcePlayClipOverwrite(tweakables.hernandezDialogue.deathPostPluckEnthusiastic);
			
			leafPluckedTrigger = false;
			bool reactedToLeafPlucked = false;
			// Ends when the remaining leaves drop to getScaredLeafPercentage or the enthusiastic
			// monologue finishes. Only the first pluck during it gets an exclamation.
			while(leafManager.GetRemainingLeafPercentage() > getScaredLeafPercentage && enthusiasticDeathMonologue.playbackProgress != DialoguePlaybackProgress.finished) {
				
				if(leafPluckedTrigger && !reactedToLeafPlucked) {
					hDialogue.InterruptWithClip(tweakables.hernandezDialogue.deathPluckExclamation);
					reactedToLeafPlucked = true;
				}
				
				yield return null;
			}
			yield return GlobalCoroutineContainer.SafeWaitForSeconds(2,this);
			
			musicController.StopMusic();
			
			leafPluckedTrigger = false;
			bool activatedLeaves = false;
			hDialogue.ForcePlayClipOverwrite(tweakables.hernandezDialogue.deathPluckMonologueScared[0]);
			int deathMonologueIndex = 0;
			// Each pluck, or the end of the current clip, moves to the next scared clip. Inner
			// leaves unlock once, when remaining leaves fall below unlockInnerLeafPercentage. The
			// loop exits at the end of the array or when leafManager reports death.
			while(deathMonologueIndex < tweakables.hernandezDialogue.deathPluckMonologueScared.Length && !leafManager.isDead) {
				if(leafPluckedTrigger || !hDialogue.isPlaying) {
					deathMonologueIndex++;
					if(deathMonologueIndex < tweakables.hernandezDialogue.deathPluckMonologueScared.Length) {
						hDialogue.ForcePlayClipOverwrite(tweakables.hernandezDialogue.deathPluckMonologueScared[deathMonologueIndex]);
					}
				}
				if(leafPluckedTrigger) {
					leafPluckedTrigger = false;
				}
				if(!activatedLeaves && leafManager.GetRemainingLeafPercentage() < unlockInnerLeafPercentage) {
					leafManager.MakeInnerLeavesPluckable();
					activatedLeaves = true;
				}
				
				yield return null;
			}
			
			// If he is still alive, the final begging plays, inner leaves are unlocked, and the
			// next pluck after it drops every leaf.
			if(!leafManager.isDead) {
				leafManager.MakeInnerLeavesPluckable();
				hDialogue.ForcePlayClipOverwrite(tweakables.hernandezDialogue.deathFinalBegging);
				while(hDialogue.isPlaying && !leafManager.isDead) {
					yield return null;
				}
				leafPluckedTrigger = false;
				while(!leafPluckedTrigger && !leafManager.isDead) {
					yield return null;
				}
				if(!leafManager.isDead) {
					leafManager.DropAllLeavesAndDie();
				}
			}
			
			// Tears down the dialogue source, enables the headset wrangler and returns the helpers
			// to their default paths with no look target.
			hDialogue.PurgeAllDialogue();
			Destroy(hDialogue.gameObject);
			elizaHeadsetWrangler.enabled = true;
			elizaHeadsetWrangler.CalibrateDesiredPoint();
			musicController.JumpToPostHernandezDeathMusic(3.0f);
			for(int i = 0; i < helpers.Length; i++) {
				helpers[i].RevertToDefaultPath();
				helpers[i].SetLookAtTarget(null);
			}
			
			VVR_Archive.ArmChazCaptureSequence();
			
			// Waits until the headset is within 1 unit of the camera and inside its rotation
			// trigger.
			while(Vector3.Distance(elizaHeadset.transform.position, Camera.main.transform.position) > 1.0f || !elizaHeadset.insideRotationTrigger) {
				yield return null;
			}
			chazParent.SetActive(true);
			chazLeanAnimator.SetTrigger("ChazLeanOver");
			
			giantAngryChaz.EyeLookAt(Camera.main.transform);
			
			// The headset is removed 3.65 seconds after the lean animation is triggered.
			yield return GlobalCoroutineContainer.SafeWaitForSeconds(3.65f,this);
			EagerHeadsetManager.instance.RemoveHeadset(false);
			
		}
	}
	
	void reactToHernandezLeafAttached() {
		leafReattachedTrigger = true;
	}
	/// <summary>
	/// Any pluck sets the trigger. Plucking the mouth leaf also muffles the voice.
	/// </summary>
	void reactToHernandezLeafPlucked(HernandezLeaf leaf) {
		leafPluckedTrigger = true;
		
		if(leaf == leafManager.mouthLeaf) {
			muffleHernandezTalker();
		}
	}
	void reactToDelayDropLeaf() {
	}
	void muffleHernandezTalker() {
		// Scales multiplicatively, so each muffle lowers pitch by 5% and volume to 45% of its
		// current value.
		hDialogue.mAudioSource.pitch *= 0.95f;
		hDialogue.mAudioSource.volume *= 0.45f;
	}
	
	void reactToHernandezArrivedAtGym() {
		hArrivedAtGymTrigger = true;
	}
	/// <summary>
	/// Jumping-jack dip callback; it adds a line only while Hernandez is silent.
	/// </summary>
	void fireJumpingJackDip() {
		if(!hDialogue.isPlaying) {
			hDialogue.PlayClip(tweakables.hernandezDialogue.jumpingJackDips.FireFeedbackClip());
		}
	}
	
	/// <summary>
	/// Public entry that aims giantAngryChaz's LazerObject at the headset object.
	/// </summary>
	public void ChazLazerHeadset() {
		giantAngryChaz.LazerObject(elizaHeadsetObj.gameObject,true);
	}
	
	public delegate void C4ArrivesCallback();
	void reactToC4Arriving() {
		c4ArrivedTrigger = true;
	}
	
	/// <summary>
	/// Updates the in-memory and persisted state together, so a reload resumes at the same stage
	/// block.
	/// </summary>
	void setAndSaveState(HernandezLevelState newState) {
		levelState = newState;
		PersistentDataManager.OverwriteHernandezState(newState);
	}
	/// <summary>
	/// Persisting the index lets restoration resume at the next unplayed section and skip the
	/// initial wait-to-build.
	/// </summary>
	void setAndSaveBuildMonologueIndex(int newIndex) {
		restorationMonologueIndex = newIndex;
		PersistentDataManager.SetHernandezRestorationMonologueIndex(newIndex);
	}
	
	/// <summary>
	/// Places each helper helperSurroundRadius from Hernandez on the side the helper is already on,
	/// 1.25 up. While any collider overlaps a 1-unit sphere there, the radius shrinks by 25% steps
	/// and the height becomes 2.0: 2.5, then 1.875, 1.25, 0.625, then 0, where it stops even if
	/// still blocked.
	/// </summary>
	void summonHelpersToHernandez() {
		for(int i = 0; i < helpers.Length; i++) {
			Vector3 lookDir = (helpers[i].transform.position-hernandezBody.transform.position).normalized;
			float surroundMultiplier = 1.0f;
			Vector3 destination = hernandezBody.transform.position + lookDir * helperSurroundRadius + Vector3.up * 1.25f;
			while(Physics.OverlapSphere(destination,1.0f).Length > 0 && surroundMultiplier > 0.0f) {
				surroundMultiplier -= 0.25f;
				destination = hernandezBody.transform.position + lookDir * helperSurroundRadius*surroundMultiplier + Vector3.up * 2.0f;
			}
			Transform destinationSocket = (new GameObject()).transform;
			destinationSocket.parent = this.transform;
			destinationSocket.name = "Helper Summon point "+i;
			destinationSocket.position = destination;
			helpers[i].OverridePath(new Transform[]{destinationSocket});
			helpers[i].SetLookAtTarget(hernandezCenter);
		
			helpers[i].UseTolerantTargetMode(true);
		}
	}
	
	
	public enum HernandezLevelState {
		preEntry, hernandezIntro, takingMemo, loseFirstLeaf, gym, restoration, hernandezDeath, done
	}
}
