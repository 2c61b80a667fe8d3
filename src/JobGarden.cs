/*
 * Runs a scripted garden job as one coroutine that steps through four stages in order: seek,
 * watering, potting and placing. It starts from the serialized gardenState, so a later starting
 * value skips the earlier stages. Each stage polls triggers, grab state from EagerMaster and
 * Manipulator, and dialogue playback every frame. The shared delayTimer/delayTrigger pair is reset
 * at each stage and drives that stage's reminders or hints. The character is moved by a separate
 * lerp coroutine started through StartSprinkleMove, and callers wait on sprinklesIsMoving. The
 * placing stage ends with a petal burst, the hub flag and CompleteJob.
 */
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using Edelweiss.Coroutine;
using System.Collections;
using UnityEngine;

/// <summary>
/// Scene singleton: Awake stores the instance and throws if a second one already exists.
/// </summary>
public class JobGarden : SceneBehaviorJob {
	[Header("References:")]
	[SerializeField] GardenScriptableObject gardenScriptable;

	/// <summary>
	/// Stage the coroutine starts from; it is advanced as each stage finishes, and each stage block
	/// runs only if this matches on entry.
	/// </summary>
	[SerializeField] GardenStates gardenState;
	[SerializeField] VVRDialogueSource sprinklesDialogue;
	[SerializeField] ObjectPinwheel sprinkles;
	[SerializeField] GameObject sprinklesGO;
	[SerializeField] ObjectTrigger greenhouseTrigger;
	[SerializeField] ObjectTrigger wateringTrigger;
	[SerializeField] ObjectTrigger sprinkleRestingTrigger;
	[SerializeField] ObjectTrigger placingTrigger;
	[SerializeField] ObjectTrigger failTrigger;

	[SerializeField] ObjectTrigger placingTriggerShed;
	[SerializeField] ObjectTrigger placingTriggerTableBack;
	[SerializeField] ObjectTrigger placingTriggerTableLeft;

	[Header("Seeking References:")]
	[SerializeField] GvrAudioSource sprinklesClang;

	/// <summary>
	/// Hiding spots visited in turn during the hunt. Its length sets how many new grabs end the
	/// hunt. seekIndex also indexes sGrabAttemptLines and clangSounds, so those arrays must be at
	/// least this long.
	/// </summary>
	[SerializeField] ObjectBase[] seekingWrongObjects;
    private int seekIndex = 0;
    /// <summary>
    /// Nothing in this class sets this to true; the seek stage waits for it after the character
    /// rises from the bucket.
    /// </summary>
    [HideInInspector] public bool hasHoveredOver = false;
    [SerializeField] public GameObject bucket;
    [SerializeField] Transform outsidePosition;
    /// <summary>
    /// Position in this list selects the matching entry of sSpecialObjectLines, so the two must
    /// line up.
    /// </summary>
    [SerializeField] List<ObjectBase> specialObjects;
    [SerializeField] List<ObjectBase> specialObjectsPlants;
    [SerializeField] List<ObjectBase> specialObjectsHanging; 

    /// <summary>
    /// Objects already counted in the hunt, so grabbing the same one again does not advance
    /// seekIndex.
    /// </summary>
    [SerializeField] List<ObjectBase> grabbedObjects;

    [SerializeField] GameObject sprinklesRustlingEffects;

    [SerializeField] ObjectBase shedDoor;
    bool playedShedLine = false;

	[Header("Watering References:")]
	[SerializeField] ObjectBase wateringCan;

	[SerializeField] Transform sprinklesRestingPosition;
	[SerializeField] GameObject specialFlowerChild;
	/// <summary>
	/// Assigned at runtime from whichever flower is watered last, not taken from the inspector
	/// value.
	/// </summary>
	[HideInInspector][SerializeField] ObjectPottable specialFlower;
    [SerializeField] List<GameObject> flowers;
    [SerializeField] List<ObjectPlant> carrots;

    [SerializeField] List<Rigidbody> tires;
	[SerializeField] GameObject sprinkleWaterTrigger;
	/// <summary>
	/// Activated one at a time after each watering reaction; entry currentIfWateredIndex - 1 is the
	/// one watched next.
	/// </summary>
	[SerializeField] List<GameObject> additionalSprinkleWaterTriggers;
	[SerializeField] Mesh specialFlowerMesh;
	[SerializeField] List<Rigidbody> specialFlowerPetals;
	[SerializeField] List<GameObject> normalFlowerPetals;
	/// <summary>
	/// Counts watering reactions played so far; it selects the wIfWatered clip and the next
	/// additional trigger.
	/// </summary>
	int currentIfWateredIndex = 0;
	float petalDestroyForce = 200f;
	bool waterReactionQueued = false;
	/// <summary>
	/// A queued reaction clears after this many seconds or as soon as dialogue stops, whichever
	/// comes first.
	/// </summary>
	float eraseQueueTime = 6f;
	float eraseQueueCount = 0;

	[Header("Potting References:")]
	[SerializeField] List<Pot> breakablePots;
	[SerializeField] PickyPot unbreakablePot;
	/// <summary>
	/// Seconds of dialogue silence between alternating potting reminders.
	/// </summary>
	float remindPottingTime = 8f;
	float remindPottingCountdown = 0;

	[Space(5)]
	public static JobGarden instance;

    /// <summary>
    /// Set in the placing stage when the pot breaks before reaching a placing spot; it skips the
    /// final hold loop.
    /// </summary>
    bool potHasBroken = false;

	/// <summary>
	/// Shared reminder timer and one-shot flag, reused and reset by every stage.
	/// </summary>
	float delayTimer;
	bool delayTrigger;
	float moveLerp;
	/// <summary>
	/// Non-null while a move is running; StartSprinkleMove ignores new requests until the move
	/// clears it.
	/// </summary>
	SafeCoroutine moveSprinkleCoroutine;
	Vector3 sprinkleStart;
	Vector3 sprinkleEnd;
	bool sprinklesIsMoving;

    public enum GardenStates {Seek = 0, Watering = 1, Potting = 2, Placing = 3};

    private void Awake() {
        if (instance != null) {
			throw new UnityException("Only one instance of JobGarden in a scene is allowed.");
        }
        instance = this;
    }

    /// <summary>
    /// Hides the watering can, spare pot and fail trigger until their stages need them, then hands
    /// the main coroutine to the global container.
    /// </summary>
    protected override void OnFirstTimeSceneActivated() {
		base.OnFirstTimeSceneActivated();
		wateringCan.gameObject.SetActive(false);
		unbreakablePot.gameObject.SetActive(false);
		failTrigger.gameObject.SetActive(false);
		GlobalCoroutineContainer.AddThread(GardenFirstJobCoroutine(), this);
	}

	void OnEnable() {
	}

	IEnumerator GardenFirstJobCoroutine() {
		// Waits one frame before touching the scene objects.
		yield return null;

		sprinklesRustlingEffects.SetActive(false);

		if (gardenState == GardenStates.Seek) {

			Debug.Log("<Color=green>Seeking</color>");

			// Zero scale hides the character while it is "hiding", and kinematic keeps physics
			// from moving it during the scripted lerps.
			sprinklesGO.transform.localScale = Vector3.zero;
			sprinkles.rb.isKinematic = true;

			yield return GlobalCoroutineContainer.SafeWaitForSeconds(2, this);

			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sGigglingStart);
			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sLetPlayHideNSeek);
			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sCmonTryAndFindMe);

			int currentHint = 0;

			// The hint timer advances only while dialogue is silent. After 15 s a hint plays and
			// the timer drops to 8, so the next hint needs 7 more silent seconds. The third hint,
			// or the shed-door line, sets delayTrigger and stops further hints.
			while (!greenhouseTrigger.playerInside) {
				if(shedDoor.isGrabbed && !playedShedLine) {
					sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.sSecretSpotPreGreenhouse);
					delayTrigger = true;
					playedShedLine = true;
				}
				
				if (!sprinklesDialogue.isPlaying) {
					delayTimer += Time.deltaTime;
				}
				if (!delayTrigger) {
					if (delayTimer > 15f) {
						if (currentHint == 0) {
							sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.sImInTheGreenhouse);
							delayTimer = 8f;
							currentHint++;
						}
						else if (currentHint == 1) {
							sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sImHidingRightNow);
							delayTimer = 8f;
							currentHint++;
						}
						else if (currentHint == 2) {
							sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sCmonTryAndFindMe);
							delayTrigger = true;
						}
					}
				}
				yield return null;
			}
			Debug.Log("<Color=green>Player inside greenhouse</color>");
			delayTimer = 0;

			while (sprinklesDialogue.isPlaying) {
				yield return null;
			}

			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sBetYouCantFindMe);

			// Speed is the lerp fraction per second, so 0.75 makes this move take about 1.33 s.
			StartSprinkleMove(seekingWrongObjects[seekIndex].transform.position, 0.75f);

			while (sprinklesIsMoving) {
				yield return null;
			}

			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sGuess);
			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sGuessPickMeRightUp);
			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sGuessGuessGuess);

			bool grabbedPlant = false;
			bool grabbedHangingPlant = false;

			while (seekIndex < seekingWrongObjects.Length) {

				sprinklesGO.transform.LookAt(EagerMaster.instance.mainCamera.transform);

				// Reacts only to a newly grabbed object; an object already in grabbedObjects is
				// ignored.
				if(EagerMaster.instance.leashGrabbed != null && !grabbedObjects.Contains(EagerMaster.instance.leashGrabbed)) {
					
					// Grabbing the shed door plays its line once and waits, but is not recorded,
					// so it never advances the hunt.
					if (shedDoor.isGrabbed) {
						if(!playedShedLine) {
							sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.sSecretSpotPostGreenhouse);
							playedShedLine = true;
						}
						while (sprinklesDialogue.isPlaying) {
							yield return null;
						}
					} else {
						grabbedObjects.Add(EagerMaster.instance.leashGrabbed);

						// A special object gets its own line first. Otherwise the first plant and
						// first hanging plant each get one line, and anything else gets the
						// generic line for the current seekIndex.
						int index = specialObjects.IndexOf(EagerMaster.instance.leashGrabbed);
						if(index == -1) 
							{
								if(specialObjectsPlants.Contains(EagerMaster.instance.leashGrabbed) && !grabbedPlant) 
								{
									sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.sPlant);
									grabbedPlant = true;
								}
								else if(specialObjectsHanging.Contains(EagerMaster.instance.leashGrabbed) && !grabbedHangingPlant)
								{
									sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.sHangingPlant);
									grabbedHangingPlant = true;
								}
								else 
								{
									sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.sGrabAttemptLines[seekIndex]);
								}
								
							}
						else {
							sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.sSpecialObjectLines[index]);
							
						}


						while (sprinklesDialogue.isPlaying) {
							yield return null;
						}
						// After the last spot the hunt ends. Otherwise the character moves on, and
						// 0.25 s later a clang plays at a random point exactly one unit from the
						// camera.
						seekIndex++;
						if (seekIndex == seekingWrongObjects.Length) {
							break;
						} else {
							StartSprinkleMove(seekingWrongObjects[seekIndex].transform.position, 0.75f);
							yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.25f, this);
							sprinklesClang.transform.position = EagerMaster.instance.mainCamera.transform.position + Random.onUnitSphere;
							sprinklesClang.clip = gardenScriptable.dialogue.clangSounds[seekIndex];
							sprinklesClang.Play();
							while (sprinklesIsMoving) {
								yield return null;
							}
						}
					}
				}
				if (!sprinklesDialogue.isPlaying) {
					sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sHidingAmbientGiggle);
				}
				yield return null;
			}
			while (sprinklesDialogue.isPlaying) {
				yield return null;
			}

			// Speed 0.25 makes this invisible move below the bucket take 4 s. It then reappears
			// and rises 0.2 above the bucket in 0.25 s.
			StartSprinkleMove(bucket.transform.position - (Vector3.up*0.5f), 0.25f);
			while (sprinklesIsMoving) {
				yield return null;
			}

			sprinklesGO.transform.localScale = Vector3.one;

			sprinklesGO.transform.LookAt(sprinklesGO.transform.position + Vector3.right);

			StartSprinkleMove(bucket.transform.position + (Vector3.up * 0.2f), 4f);
			while (sprinklesIsMoving) {
				yield return null;
			}

			delayTimer = 0;
			delayTrigger = false;
			// Waits for the hover. After 5 s the bucket hint plays once, and giggles fill any
			// silence.
			while (!hasHoveredOver) {
				delayTimer += Time.deltaTime;
				if (!delayTrigger && delayTimer > 5) {
					sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.sImInTheBucket);
					delayTrigger = true;
				}
				if (!sprinklesDialogue.isPlaying) {
					sprinklesDialogue.PlayClip(gardenScriptable.dialogue.sHidingAmbientGiggle);
				}
				yield return null;
			}

			sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.sHoverCantCatchMe);

			

			// Sinks 0.6 below the bucket, hides, travels for 4 s to one unit under the outside
			// spot, then reappears and rises into place.
			StartSprinkleMove(bucket.transform.position - (Vector3.up * 0.6f), 4f);
			while (sprinklesIsMoving) {
				yield return null;
			}

			sprinklesGO.transform.localScale = Vector3.zero;
			StartSprinkleMove(outsidePosition.position - Vector3.up, 0.25f);
			while (sprinklesIsMoving) {
				yield return null;
			}

			sprinklesGO.transform.localScale = Vector3.one;

			StartSprinkleMove(outsidePosition.position, 4f);
			while (sprinklesIsMoving) {
				yield return null;
			}

			while (sprinklesDialogue.isPlaying) {
				yield return null;
			}
			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wImOutsideNow);
			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wComeOutsideReminder);

			gardenState = GardenStates.Watering;
		}

		// start watering garden step
		sprinklesGO.transform.position = outsidePosition.position;
		sprinkles.rb.isKinematic = true;
		if (gardenState == GardenStates.Watering) {

			Debug.Log("<Color=green>Watering</color>");

			Debug.Log("<Color=green>Player next to planters</color>");

			delayTimer = 0;
			delayTrigger = false;
			int currentReminder = 0;
			// Waits until the player grabs the character, with the shed line once and one play
			// reminder after 10 silent seconds.
			while (EagerMaster.instance.leashGrabbed != sprinkles) {
				if(shedDoor.isGrabbed && !playedShedLine) {
					sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.sSecretSpotPostGreenhouse);
					playedShedLine = true;
				}

				if (!sprinklesDialogue.isPlaying) {
					delayTimer += Time.deltaTime;
				}
				if (!delayTrigger) {
					if (delayTimer > 10f) {
						delayTrigger = true;
						sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wPlayWithMe);
					}
				}
				yield return null;
			}
			// The character becomes a physics object, and SetCanDrop(false) keeps the player
			// holding it; the tires are freed too.
			sprinkles.rb.isKinematic = false;
			Manipulator.SetCanDrop(false);

			for (int i = 0; i < tires.Count; i++) {
				tires[i].isKinematic = false;
			}

			sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.wPleaseWhisperVeryHard);

			// Each breeze clip waits until the held character moves with rbVelMag of at least 5,
			// then plays to the end.
			for (int i = 0; i < gardenScriptable.dialogue.wBreeze.Length; i++) {
				while (sprinkles.rbVelMag < 5) {
					yield return null;
				}
				sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wBreeze[i]);
				while (sprinklesDialogue.isPlaying) {
					yield return null;
				}
			}

			sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.wNowThenLetsPlayGarden);

			delayTimer = 0;
			delayTrigger = false;
			float failsafeTimer = 40;
			// After 6 silent seconds the first pass plays the planter reminder, resets the timer
			// and sets currentReminder to 1. The next pass plays the hurry line and stops, so
			// there are two reminders at most.
			while (!sprinkleRestingTrigger.objectInside) {
				if (!sprinklesDialogue.isPlaying) {
					delayTimer += Time.deltaTime;
				}
				if (!delayTrigger) {
					if (delayTimer > 6f) {
						if (currentReminder == 1) {
							delayTrigger = true;
							sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wHurrySoMuchDependsOnIt);
						} else {
							delayTimer = 0;
							sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wPutMeInthePlanterReminder);
							currentReminder += 1;
						}
					}
				}
				// failsafe if player takes too long at end of dialogue
				failsafeTimer -= Time.deltaTime;
				// After 40 s the character is snapped out of physics and returned to its resting
				// spot. If the resting spot is more than about 1.73 m away (squared distance 3)
				// from a point at bucket height under the character, it burrows and resurfaces;
				// otherwise it slides there in 1 s.
				if (failsafeTimer <= 0) {
					sprinkles.rb.isKinematic = true;
					Vector3 startCorrectionPosition = bucket.transform.position;
					startCorrectionPosition.x = sprinkles.transform.position.x;
					startCorrectionPosition.z = sprinkles.transform.position.z;
					float sqrDist = Vector3.SqrMagnitude(sprinklesRestingPosition.position - startCorrectionPosition);
					if (sqrDist > 3f) {
						StartSprinkleMove(startCorrectionPosition - Vector3.up*0.6f, 4f);
						while (sprinklesIsMoving) {
							yield return null;
						}
						sprinklesGO.transform.localScale = Vector3.zero;
						StartSprinkleMove(sprinklesRestingPosition.position - Vector3.up, 0.25f);
						while (sprinklesIsMoving) {
							yield return null;
						}

						sprinklesGO.transform.localScale = Vector3.one;

						StartSprinkleMove(sprinklesRestingPosition.position, 4f);
						while (sprinklesIsMoving) {
							yield return null;
						}
					} else {
						StartSprinkleMove(sprinklesRestingPosition.position, 1f);
						while (sprinklesIsMoving) {
							yield return null;
						}
					}

				}
				yield return null;
			}
			// Dropping is allowed again and forced, then the character slides into its rest spot
			// over 0.5 s and is locked kinematic.
			Manipulator.SetCanDrop(true);
			Manipulator.instance.Drop(true);
			StartSprinkleMove(sprinklesRestingPosition.position, 2f);
			sprinkles.rb.isKinematic = true;

			sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.wDownToBusinessGardening);

			yield return GlobalCoroutineContainer.SafeWaitForSeconds(2, this);
			// The watering can appears 2 s after the gardening line starts.
			wateringCan.gameObject.SetActive(true);

			delayTimer = 0;
			delayTrigger = false;
			while (EagerMaster.instance.leashGrabbed != wateringCan) {
				// Grabbing the character forces a drop; if the interrupt clip is accepted
				// (non-null), the character also becomes ungrabbable.
				if (Manipulator.instance.isGrabbing() && sprinkles.isGrabbed) {
					if (sprinklesDialogue.InterruptWithClip(gardenScriptable.dialogue.wIfGrabbed) != null) {
						sprinkles.ungrabbable = true;
					}
					Manipulator.instance.Drop(true);
				}
				if (!delayTrigger) {
					if (!sprinklesDialogue.isPlaying) {
						delayTimer += Time.deltaTime;
						if (delayTimer > 8f) {
							delayTrigger = true;
							sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wPickUpTheWateringCanReminder);
						}
					}
				}
				yield return null;
			}

			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wGardenIsMyTreasure);

			delayTimer = 0;
			delayTrigger = false;

			bool sprinkleLine = false;
			bool carrotLine = false;
			int currentWaterReminder = 0;
			int waterReminders = 6;

			float remindTime = 0;
			// Watering runs until one or no flowers still carry ObjectPlant, or until 45 s pass.
			// Flowers whose ObjectPlant has gone are taken out of the list each frame.
			while (flowers.Count > 1 && !delayTrigger) {
				delayTimer += Time.deltaTime;
				for (int i = 0; i < flowers.Count; i++) {
					if (flowers[i].GetComponent<ObjectPlant>() == null) {
						flowers.RemoveAt(i);
					}
				}
				// The first carrot found non-kinematic triggers the carrot line once.
				if (!carrotLine) {
					for(int i = 0; i < carrots.Count; i++) {
						if(!carrots[i].rb.isKinematic) {
							Debug.Log("play carrot line");
							sprinklesDialogue.InterruptWithClip(gardenScriptable.dialogue.wDoTheCarrots);
							carrotLine = true;
						}
					}
					
				}
				
				if (Manipulator.instance.isGrabbing() && sprinkles.isGrabbed) {
					if (sprinklesDialogue.InterruptWithClip(gardenScriptable.dialogue.wIfGrabbed) != null) {
						sprinkles.ungrabbable = true;
					}
					Manipulator.instance.Drop(true);
				}
				// The first reaction fires when sprinkleWaterTrigger loses its ObjectPlant. Each
				// later one fires when the previously activated additional trigger loses it.
				// Example: reaction 0 sets the index to 1, and once its clip ends or 6 s pass,
				// additional trigger 0 activates. Reaction 1 then waits on that trigger, and
				// reaction 2 sets the index to 3 and closes this block.
				if (!sprinkleLine) {
					if (currentIfWateredIndex == 0 && sprinkleWaterTrigger.GetComponent<ObjectPlant>() == null) {
						sprinklesDialogue.InterruptWithClip(gardenScriptable.dialogue.wIfWatered[currentIfWateredIndex]);
						waterReactionQueued = true;
						eraseQueueCount = eraseQueueTime;
						currentIfWateredIndex += 1;
					} else if (!waterReactionQueued && currentIfWateredIndex >= 1 && additionalSprinkleWaterTriggers[currentIfWateredIndex - 1].GetComponent<ObjectPlant>() == null) {
						sprinklesDialogue.InterruptWithClip(gardenScriptable.dialogue.wIfWatered[currentIfWateredIndex]);
						waterReactionQueued = true;
						eraseQueueCount = eraseQueueTime;
						currentIfWateredIndex += 1;
						if (currentIfWateredIndex >= 3) {
							// stop this line from playing
							sprinkleLine = true;
						}
					}
					if (waterReactionQueued) {
						eraseQueueCount -= Time.deltaTime;
						if (eraseQueueCount <= 0f || !sprinklesDialogue.isPlaying) {
							waterReactionQueued = false;
							additionalSprinkleWaterTriggers[currentIfWateredIndex - 1].SetActive(true);
						}
					}
				}

				if (delayTimer > 45f) {
					delayTrigger = true;
				}

				// Six reminder lines play in fixed order, each after 10 s of silence, and each
				// plays at most once.
				if (!sprinklesDialogue.isPlaying) {
					if (currentWaterReminder < waterReminders) {
						remindTime += Time.deltaTime;
						if (remindTime > 10) {
							if (currentWaterReminder == 0) {
								sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wDripDrop);
							}
							if (currentWaterReminder == 1) {
								sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wWateringTooSlow);
							}
							if (currentWaterReminder == 2) {
								sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wEqualAmountsOfWater);
							}
							if (currentWaterReminder == 3) {
								sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wYouMissedAPatch);
							}
							if (currentWaterReminder == 4) {
								sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wDripDropSlow);
							}
							if (currentWaterReminder == 5) {
								sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wDontBeTooHasty);
							}
							remindTime = 0;
							currentWaterReminder += 1;
						}
					}
				}
				yield return null;
			}
			if (flowers.Count == 0) {
				Debug.Log("ooh ur fcked");
			}
			// With one flower left, it becomes the special flower and the code waits for it to
			// lose ObjectPlant. With several left, the first to lose ObjectPlant is chosen, while
			// the rest get TriggerDontStop each frame until the count drops.
			if (flowers.Count == 1) {
				flowers[0].GetComponent<MeshFilter>().mesh = null;
				specialFlower = flowers[0].GetComponent<ObjectPottable>();
				while (flowers[0].GetComponent<ObjectPlant>() != null) {
					yield return null;
				}
			} else {
				int flowerCount = flowers.Count;
				while (flowers.Count == flowerCount) {
					for (int i = 0; i < flowers.Count; i++) {
						if (flowers[i].GetComponent<ObjectPlant>() == null) {
							flowers[i].GetComponent<MeshFilter>().mesh = null;
							specialFlower = flowers[i].GetComponent<ObjectPottable>();
							flowers.RemoveAt(i);
						} else {
							flowers[i].GetComponent<ObjectPlant>().TriggerDontStop();
						}
					}
					yield return null;
				}
			}

			// The chosen flower becomes smashable, gets the special child attached at its origin,
			// and is watched by the fail trigger; the watering can stops launching back.
			specialFlower.canBeSmashed = true;
			specialFlower.transform.localScale = Vector3.one;

			specialFlowerChild.transform.parent = specialFlower.transform;
			specialFlowerChild.transform.localPosition = Vector3.zero;

			specialFlowerChild.SetActive(true);

			wateringCan.GetComponent<LaunchBack>().enabled = false;

			sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.wWowLookAtThatFlower);
			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.wYesYes);

			failTrigger.objectCheck = specialFlower.gameObject;
			failTrigger.gameObject.SetActive(true);

			Debug.Log("<Color=green>Special plant watered</color>");

			gardenState = GardenStates.Potting;
		}
		if(gardenState == GardenStates.Potting) 
		{

			Debug.Log("<Color=green>Potting</color>");

			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.pPotThatFlowerQuickly);
			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.pPotOfHonour);
			remindPottingCountdown = remindPottingTime;

			bool playFirstReminder = true;
			Vector3 origPotPos = new Vector3();

			float failsafeTimer = 60;

			bool flowerLost = false;
			// Potting loop: it runs until the special flower is potted, handling breakage, pot
			// supply, reminders and a failsafe.
			while (!specialFlower.isPotted)
			{
				// A broken pot forces a drop, bursts the petals, flags the hub and ends the job
				// after the crying lines.
				if(specialFlower.potHasBroken) 
				{
					if (specialFlower.isGrabbed) { Manipulator.instance.Drop(true); }
					PetalDestroyEffect();
					VVR_HUB.instance.hasCompletedJob = true;
					sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.cNOOOOO);
					sprinklesDialogue.PlayClip(gardenScriptable.dialogue.cMySoul);
					sprinklesDialogue.PlayClip(gardenScriptable.dialogue.cWhyWhy);
					while(sprinklesDialogue.isPlaying)
					{
						yield return null;
					}
					CompleteJob();
					flowerLost = true;

				}
				// Breakable pots are dropped from the list once destroyed or filled. When none
				// remain, the unbreakable pot appears bound to the special flower and its start
				// position is saved.
				for(int i = 0; i < breakablePots.Count; i++) 
				{
					if(breakablePots[i] == null || breakablePots[i].hasPlant()) 
					{
						breakablePots.RemoveAt(i);
					}
				}
				// The spare pot snaps back to its saved position whenever it is outside the
				// watering trigger and not held, and that also refills the failsafe to 45 s.
				if(unbreakablePot.gameObject.activeInHierarchy) 
				{
					if(!wateringTrigger.objectInside && !unbreakablePot.GetComponent<ObjectBase>().isGrabbed) 
					{
						unbreakablePot.transform.position = origPotPos;
						failsafeTimer = 45f;
					}
				}
				else if(breakablePots.Count <= 0) 
				{
					unbreakablePot.gameObject.SetActive(true);
					unbreakablePot.pickedPottable = specialFlower;
					origPotPos = unbreakablePot.transform.position;
					sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.pUseThisPot);
					remindPottingCountdown = remindPottingTime;
					failsafeTimer = 45f;
				}
				// Reminders alternate between two lines, one every 8 silent seconds.
				if (!sprinklesDialogue.isPlaying) {
					remindPottingCountdown -= Time.deltaTime;
					if(remindPottingCountdown <= 0) 
					{
						remindPottingCountdown = remindPottingTime;
						if(playFirstReminder)
							sprinklesDialogue.PlayClip(gardenScriptable.dialogue.pPotThatFlowerQuickly);
						else
							sprinklesDialogue.PlayClip(gardenScriptable.dialogue.pPotOfHonour);
						playFirstReminder = !playFirstReminder;
					}
				}

				// The failsafe counts down only while the flower is not held. It fails at zero, or
				// once at least 5 s have elapsed (timer at 55 or less from 60) with the flower
				// outside the fail trigger. flowerLost keeps the failure sequence from playing
				// twice.
				if(!specialFlower.isGrabbed) 
				{
					failsafeTimer -= Time.deltaTime;
					if(failsafeTimer <= 0 || (failsafeTimer <= 55 && !failTrigger.objectInside)) 
					{
						if(!flowerLost) {
							remindPottingCountdown = remindPottingTime;
							VVR_HUB.instance.hasCompletedJob = true;
							sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.cNOOOOO);
							sprinklesDialogue.PlayClip(gardenScriptable.dialogue.cMySoul);
							sprinklesDialogue.PlayClip(gardenScriptable.dialogue.cWhyWhy);
							while(sprinklesDialogue.isPlaying)
							{
								yield return null;
							}
							CompleteJob();
							flowerLost = true;
						}
					}
				}	

				yield return null;
			}

			sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.pGently);
			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.cPutItHighUpNoWorms);

			Debug.Log("<Color=green>Special plant potted</color>");
			
			
			gardenState = GardenStates.Placing;
		}
		if(gardenState == GardenStates.Placing) 
		{
			Debug.Log("<Color=green>Placing</color>");

			// All four placing triggers watch the potted special flower.
			placingTrigger.objectCheck = placingTriggerShed.objectCheck = placingTriggerTableLeft.objectCheck = placingTriggerTableBack.objectCheck = specialFlower.gameObject;

			delayTimer = 2;
			delayTrigger = false;
			// Until the player walks into the greenhouse or the pot breaks, a flower in any
			// placing spot is dropped and locked: ungrabbable, no longer pottable, and its pot set
			// to smash at any speed.
			while (!greenhouseTrigger.playerInside && !specialFlower.potHasBroken) {
				if (placingTrigger.objectInside || placingTriggerShed.objectInside || placingTriggerTableLeft.objectInside || placingTriggerTableBack.objectInside) {
					if (specialFlower.myPot.isGrabbed || specialFlower.isGrabbed) {
						Manipulator.instance.Drop(true);
					}
					specialFlower.myPot.smashVelocityMin = 0;
					specialFlower.myPot.ungrabbable = true;
					specialFlower.ungrabbable = true;
					specialFlower.isPottable = false;
				}
				yield return null;
			}

			if (!specialFlower.potHasBroken) {
				sprinklesDialogue.PlayClip(gardenScriptable.dialogue.cShinesDownOnUs);
			}
			// Waits until the flower sits in a placing spot; a broken pot ends the wait early.
			while (!(
				placingTrigger.objectInside || 
				placingTriggerShed.objectInside ||
				placingTriggerTableLeft.objectInside ||
				placingTriggerTableBack.objectInside)) {
				if (specialFlower.potHasBroken) {
					potHasBroken = true;
					break;
				}
				yield return null;
			}


			// Keeps the flower locked for the 2 s held in delayTimer. The last pass sets
			// delayTrigger without yielding, so the ending starts the same frame.
			while (!potHasBroken && !delayTrigger) {
				if (specialFlower.myPot != null) {
					specialFlower.myPot.smashVelocityMin = 0;
					specialFlower.myPot.ungrabbable = true;
					if (specialFlower.myPot.isGrabbed || specialFlower.isGrabbed) {
						Manipulator.instance.Drop(true);
					}
				} else if (specialFlower.isGrabbed) {
					Manipulator.instance.Drop(true);
				}

				specialFlower.ungrabbable = true;
				specialFlower.isPottable = false;

				delayTimer -= Time.deltaTime;
				if (delayTimer <= 0) {
					delayTrigger = true;
				} else {
					yield return null;
				}
			}

			// Reached whether or not the pot broke: the petals burst and the job completes after
			// the crying lines.
			PetalDestroyEffect();
			VVR_HUB.instance.hasCompletedJob = true;
			sprinklesDialogue.ForcePlayClipOverwrite(gardenScriptable.dialogue.cNOOOOO);
			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.cMySoul);
			sprinklesDialogue.PlayClip(gardenScriptable.dialogue.cWhyWhy);
			while(sprinklesDialogue.isPlaying)
			{
				yield return null;
			}
			CompleteJob();


		}
		yield return null;
	}



#region Sprinkle Tooth Movement

    /// <summary>
    /// Ignores a request while another move runs, so only one lerp ever drives the character.
    /// </summary>
    void StartSprinkleMove (Vector3 dest, float moveSpeed) {
		if (moveSprinkleCoroutine == null) {
			moveSprinkleCoroutine = GlobalCoroutineContainer.AddThread(MoveSprinkleTooth(dest, moveSpeed), this);
		}
	}

	/// <summary>
	/// For each special petal, the normal petal with the same index is hidden, so
	/// normalFlowerPetals must be at least as long. The petal is freed into physics under this
	/// object and pushed upward. The impulse is a random unit direction times deltaTime times 200,
	/// so about 3.3 at 60 fps, with y flipped to positive.
	/// </summary>
	void PetalDestroyEffect() {
		Vector3 forceAdded = new Vector3(0, 0, 0);
		for (int i = 0; i < specialFlowerPetals.Count; i++) {
			normalFlowerPetals[i].SetActive(false);
			specialFlowerPetals[i].gameObject.SetActive(true);
			specialFlowerPetals[i].isKinematic = false;
			specialFlowerPetals[i].useGravity = true;
			specialFlowerPetals[i].transform.parent = transform;
			forceAdded = Random.insideUnitSphere.normalized * Time.deltaTime * petalDestroyForce;
			if(forceAdded.y < 0f) {
				forceAdded.y *= -1;
			}
			specialFlowerPetals[i].AddForce(forceAdded, ForceMode.Impulse);
		}
	}

	/// <summary>
	/// Lerps from the current position, with moveSpeed as the fraction per second, so the move
	/// lasts 1/moveSpeed seconds. The rustling volume fades as 1 - moveLerp, and the end snaps
	/// exactly to dest and clears the move handle.
	/// </summary>
	IEnumerator MoveSprinkleTooth(Vector3 dest, float moveSpeed) {
		sprinklesRustlingEffects.SetActive(true);
		sprinklesRustlingEffects.GetComponentInChildren<GvrAudioSource>().UnPause();
		sprinklesRustlingEffects.GetComponentInChildren<ParticleSystem>().Play();

		sprinklesIsMoving = true;
		sprinkleStart = sprinklesGO.transform.position;
		moveLerp = 0;
		while (moveLerp < 1) {
			moveLerp += Time.deltaTime * moveSpeed;
			sprinklesGO.transform.position = Vector3.Lerp(sprinkleStart, dest, moveLerp);

			sprinklesRustlingEffects.transform.position = sprinklesGO.transform.position;
			sprinklesRustlingEffects.GetComponentInChildren<GvrAudioSource>().volume = 1 - moveLerp;

			yield return null;
		}

		sprinklesRustlingEffects.GetComponentInChildren<GvrAudioSource>().Pause();
		sprinklesRustlingEffects.GetComponentInChildren<ParticleSystem>().Stop();

		sprinklesIsMoving = false;
		sprinklesGO.transform.position = dest;
		moveSprinkleCoroutine = null;
	}

	/// <summary>
	/// In play mode, marks the character's position with a small wire sphere.
	/// </summary>
	void OnDrawGizmos() {
		if (Application.isPlaying) {
			Gizmos.color = Color.white;
			Gizmos.DrawWireSphere(sprinklesGO.transform.position, 0.1f);
		}
	}

#endregion

}
