/*
 * Runs the sunset scene as one long coroutine that moves mShipState through an intro, a first
 * monologue, an optional angry sequence and completion, then pushes one of four reviews and calls
 * CompleteJob. Player actions reach the coroutine through handlers: grabbing any object other than
 * the sun calls incrementThingsGrabbed, teleporting calls playerTeleported, and the boat fire's
 * OnStartFire calls skipToFireEnding, which stops the main coroutine and runs FireEnd instead. The
 * handlers write flags such as thingsGrabbed and hasGrabbedSomething, and the coroutine reads them
 * between frames. At each phase the coroutine sets the sun's orbit angle, speed and grabbability
 * through ObjectSun and its SunsetBehavior.
 */
using UnityEngine;
using System.Collections;

public class JobSunset : SceneBehaviorJob {
	[Header ("Scene References")]
	public ObjectSun sunObj;
	public VVRDialogueSource boat;
	public GvrAudioSource music;
	public GvrAudioSource recordScratch;
	public WaterBoiling waterBoiler;

	public GvrAudioSource angryWind;

	[Header ("Tweakables")]
	public SunsetSequenceScripableObject tweakables;

	/// <summary>
	/// Counts grabs of non-sun objects, but only during monologue1 and outside the sun rant.
	/// Reaching 5 ends the first monologue early, and a count of 0 at the calm ending earns the
	/// perfect review.
	/// </summary>
	private int thingsGrabbed = 0;
	private ObjectBase[] allObjects = null;
	[SerializeField]
	private SunsetCombustable boatFire = null;

	// Post-Game Reviews
	[Header ("Reviews")]
	public JobReviewScriptableObject badEnding;
	public JobReviewScriptableObject fireEnding;
	public JobReviewScriptableObject goodEnding;
	public JobReviewScriptableObject perfectEnding;

	#region local fields
	[Header ("Timing Variables")]
	[SerializeField]
	private float introTime = 3;
	[SerializeField]
	private float boatReactionTime = 1;

	[SerializeField]
	private float sunStartPos = -Mathf.PI / 4f;
	[SerializeField]
	private float minSunPos = -0.055f;
	[SerializeField]
	private float sunSpeed = 0.005f;

	ShipState mShipState;
	bool controllerIsMoving;
	bool forceContinue;
	bool hasGrabbedSomething;
	bool hasTeleportedOnce;
	bool grabSun;
	bool waterBoiling;
	bool exitedThroughGrabbingThings;
	bool rantingAboutSun;

	/// <summary>
	/// Kept so that skipToFireEnding can stop the main sequence wherever it is.
	/// </summary>
	Edelweiss.Coroutine.SafeCoroutine mainThread;

	/// <summary>
	/// Index of the last grab reaction played, so the same reaction is never chosen twice in a row.
	/// </summary>
	int lastRand = 4;
	#endregion

	/// <summary>
	/// Starts the main coroutine, parks the sun at its start angle with zero speed and makes it
	/// ungrabbable until monologue1. It then subscribes to the grab event of every other ObjectBase
	/// found, to teleports, and to the boat's fire.
	/// </summary>
	protected override void OnFirstTimeSceneActivated() {
		base.OnFirstTimeSceneActivated ();

		mainThread = GlobalCoroutineContainer.AddThread(SunsetCoroutine(), this);

		Manipulator.instance.GetComponent<LineRenderer>().SetWidth(0.0125f, 0.2f);

		mShipState = ShipState.starting;
		if (mShipState == ShipState.starting) {
			sunObj.GetSunsetBehavior().SetSunT(sunStartPos);
			sunObj.GetSunsetBehavior().SetSunsetSpeed(0.0f);
			sunObj.ungrabbable = true;
		}

		allObjects = FindObjectsOfType<ObjectBase>();
		for (int i = 0; i < allObjects.Length; ++i) {
			if (allObjects[i] != sunObj) {
				allObjects[i].onBecomeGrabbed.AddListener(incrementThingsGrabbed);
			}
		}

		Teleporter.OnFinishTeleportEvent += playerTeleported;

		// Falls back to the first SunsetCombustable under the boat. If there is none, nothing
		// subscribes to a fire and the fire ending cannot start.
		if (boatFire == null) {
			boatFire = boat.GetComponentInChildren<SunsetCombustable> ();
		}
		if (boatFire != null) {
			boatFire.OnStartFire += skipToFireEnding;
		}
	}

	/// <summary>
	/// Removes the static teleport subscription so that a disabled job no longer reacts to
	/// teleports.
	/// </summary>
	protected void OnDisable() {
		Teleporter.OnFinishTeleportEvent -= playerTeleported;
	}
		
	/// <summary>
	/// The state blocks are checked in order, and each block sets the next state, so control falls
	/// through from one phase to the next within a single coroutine.
	/// </summary>
	IEnumerator SunsetCoroutine() {
		if (mShipState == ShipState.uninitialized) {
			yield return null;
		}
		if (mShipState == ShipState.starting) {
			yield return GlobalCoroutineContainer.SafeWaitForSeconds(introTime, this);
		}
		mShipState = ShipState.preMonologue1;

		if (mShipState == ShipState.preMonologue1) {
			// The sun starts moving when the first line of dialogue begins.
			sunObj.GetSunsetBehavior().SetSunsetSpeed(sunSpeed);
			boat.PlayClip(tweakables.dialogueOptions.itsANiceDay);
			while (boat.isPlaying) {
				yield return null;
			}
			yield return GlobalCoroutineContainer.SafeWaitForSeconds(boatReactionTime, this);
			// Check to see if controller is moving
			if (GvrController.Gyro.magnitude < 0.2f) {
				controllerIsMoving = false;
			} else {
				controllerIsMoving = true;
			}
			if (controllerIsMoving) {
				boat.PlayClip(tweakables.dialogueOptions.putYourControllerDown);
				while (boat.isPlaying) {
					yield return null;
					// The gyro is sampled again every frame while the clip plays, so only the
					// reading from the last frame decides whether "perfect" follows.
					if (GvrController.Gyro.magnitude < 0.2f) {
						controllerIsMoving = false;
					} else {
						controllerIsMoving = true;
					}
				}
				if (!controllerIsMoving) {
					boat.PlayClip(tweakables.dialogueOptions.perfect);
					while (boat.isPlaying) {
						yield return null;
					}
				}
				yield return GlobalCoroutineContainer.SafeWaitForSeconds(boatReactionTime, this);
				mShipState = ShipState.monologue1;
			} else {
				boat.PlayClip(tweakables.dialogueOptions.perfect);
				while (boat.isPlaying) {
					yield return null;
				}
				yield return GlobalCoroutineContainer.SafeWaitForSeconds(boatReactionTime, this);
				mShipState = ShipState.monologue1;
			}
		}

		if (mShipState == ShipState.monologue1) {
			// The sun first becomes grabbable when monologue1 starts.
			sunObj.ungrabbable = false;
			boat.PlayClip(tweakables.dialogueOptions.beforeTheSunSets.dialogueClip);
			// Runs once per frame while the monologue clip plays. Each pass either takes the
			// five-grab exit, handles a first grab of the sun with a rant, or sends a repeated sun
			// grab to monologue2. Both exits break out before the calm ending below.
			while (boat.isPlaying) {
				// active players can change the outcome of this dialogue
				if (thingsGrabbed >= 5) {
					recordScratch.Play();
					music.Stop ();
					boat.ForcePlayClipOverwrite(tweakables.dialogueOptions.miscDialogue [2]);
					grabSun = true;
					boat.recordScratchOnInterrupt = false;
					while (boat.isPlaying) {
						yield return null;
					}
					// The sun must leave orbit first, because MoveSun refuses to act while it is
					// in orbit. Both moves are skipped if the player is holding the sun.
					sunObj.GetSunsetBehavior ().SetIsInOrbit (false);
					if (!sunObj.isGrabbed) {
						sunObj.GetSunsetBehavior().MoveSun (new Vector3 (0, 20, 45), 8f);
					}
					boat.ForcePlayClipOverwrite(tweakables.dialogueOptions.miscDialogue [8]);
					while (boat.isPlaying) {
						yield return null;
					}
					if (!sunObj.isGrabbed) {
						sunObj.GetSunsetBehavior().MoveSun (new Vector3 (0, 20, 30), 8f);
					}
					yield return GlobalCoroutineContainer.SafeWaitForSeconds (2.0f, this);
					// Tells monologue2 to skip the "really" clip, since a scripted reaction has
					// already played.
					exitedThroughGrabbingThings = true;
					thingsGrabbed = 0;
					mShipState = ShipState.monologue2;
					break;
				} else {
					if (sunObj.isGrabbed) {
						// A first grab of the sun (count ≤ 1) triggers the rant. A second or later
						// grab jumps straight to the angry monologue.
						if (sunObj.GetTimesGrabbed () <= 1) {
							rantingAboutSun = true;
							bool interrupted = false;
							boat.InterruptWithClip (tweakables.dialogueOptions.miscDialogue [(int)MiscSunsetDialogue.aboutTheSun], false, false, false);
							// Waits while the rant clip is still queued behind other clips and has
							// not started.
							while (!boat.isPlayingInterruption () && boat.GetClipQueue().Count > 0) {
								yield return null;
							}
							while (boat.isPlayingInterruption ()) {
								interrupted = true;
								// The water comment plays at most once, because the waterBoiling
								// flag blocks a second time.
								if (waterBoiler.boiling && !waterBoiling) {
									boat.InterruptWithClip (tweakables.dialogueOptions.miscDialogue [(int)MiscSunsetDialogue.aboutTheWater], false, false, false);
									waterBoiling = true;
									while (boat.isPlayingInterruption ()) {
										yield return null;
									}
								}
								yield return null;
							}

							// After the rant, the sun is pulled out of the player's hand and put
							// back in orbit, then the restoreOrbitThoughts line plays.
							if (sunObj.isGrabbed && interrupted) {
								Manipulator.instance.Drop (true);
							}

							if (interrupted) {
								sunObj.GetSunsetBehavior ().SetIsInOrbit (true);
							}

							if (mShipState != ShipState.completed && interrupted) {
								boat.InterruptWithClip (tweakables.dialogueOptions.miscDialogue [(int)MiscSunsetDialogue.restoreOrbitThoughts], false, false, true);
							}
							while (boat.isPlayingInterruption()) {
								yield return null;
							}
						} else {
							mShipState = ShipState.monologue2;
							break;
						}
					}
				}
				rantingAboutSun = false;
				// incrementThingsGrabbed ignores grabs made during an interruption, so the flag is
				// cleared here. If nothing was grabbed since and the sun is not held, whatever the
				// player holds is dropped.
				while (boat.isPlayingInterruption()) {
					hasGrabbedSomething = false;
					yield return null;
				}
				if (!hasGrabbedSomething && !sunObj.isGrabbed) {
					if (Manipulator.instance.isGrabbing ()) {
						Manipulator.instance.Drop (true);
					}
				}
				// Stalls the sun once the decreasing angle passes minSunPos, so it waits there
				// until the clip ends.
				if (sunObj.GetSunsetBehavior ().GetSunT () < minSunPos) {
					sunObj.GetSunsetBehavior ().SetSunsetSpeed (0.0f);
				}
				yield return null;
			}

			// Actual Actions Exiting Monologue 1 ================================
			if (mShipState == ShipState.monologue1) {
				if (sunObj.isGrabbed) {
					Manipulator.instance.Drop (true);
				}
				sunObj.GetSunsetBehavior ().SetIsInOrbit (true);
				sunObj.GetSunsetBehavior ().SetSunT (minSunPos);
				sunObj.GetSunsetBehavior ().SetSunsetSpeed (sunSpeed * 3f);
				boat.PlayClip (tweakables.dialogueOptions.endOfFirstMonologuea);
				while (boat.isPlaying) {
					yield return null;
				}
				// Jumps the angle to π/4 and speeds the orbit up. With sunSpeed 0.005, 30× gives
				// 0.15π, about 0.47 rad per second.
				sunObj.GetSunsetBehavior ().SetSunT (Mathf.PI / 4f);
				sunObj.GetSunsetBehavior ().SetSunsetSpeed (sunSpeed * 30f);

				yield return GlobalCoroutineContainer.SafeWaitForSeconds (0.4f, this);
				boat.PlayClip (tweakables.dialogueOptions.endOfFirstMonologuec);
				while (boat.isPlaying) {
					yield return null;
				}
				yield return GlobalCoroutineContainer.SafeWaitForSeconds (2.5f, this);

				boat.PlayClip (tweakables.dialogueOptions.endOfFirstMonologueb);
				while (boat.isPlaying) {
					yield return null;
				}
				yield return GlobalCoroutineContainer.SafeWaitForSeconds (boatReactionTime, this);
				// The state is set to completed here; the coroutine ends after CompleteJob, so the
				// completed block further down (the bad review) is for the angry path only.
				mShipState = ShipState.completed;
                // Send to review
                if (thingsGrabbed <= 0) {
                    JobReviewUtility.PushJobReview(VVR_HUB.JobStates.Sunset, this.perfectEnding.mReview);
                } else {
                    JobReviewUtility.PushJobReview(VVR_HUB.JobStates.Sunset, this.goodEnding.mReview);
                }

                CompleteJob ();
                yield break;
			}
		}

		// Entered either after five grabs or after grabbing the sun a second time.
		if (mShipState == ShipState.monologue2) {
			boat.recordScratchOnInterrupt = false;
			music.Stop ();
			if (angryWind != null) {
				angryWind.Play ();
			}

			if (!exitedThroughGrabbingThings) {
				boat.ForcePlayClipOverwrite (tweakables.dialogueOptions.really);
				while (boat.isPlaying) {
					yield return null;
				}
			}

			boat.PlayClip(tweakables.dialogueOptions.monologueBody.dialogueClip);
			while(boat.isPlaying) {
				if (waterBoiler.boiling && !waterBoiling) {
					boat.InterruptWithClip (tweakables.dialogueOptions.miscDialogue [(int)MiscSunsetDialogue.aboutTheWater], false, false, false);
					waterBoiling = true;
					while (boat.isPlayingInterruption ()) {
						yield return null;
					}
				}
				yield return null;
			}
			// If the player still holds the sun, "giveMeThat" plays before it is forced out of the
			// hand and put back in orbit.
			if (sunObj.isGrabbed) {
				boat.PlayClip (tweakables.dialogueOptions.giveMeThat);
				while (boat.isPlaying) {
					yield return null;
				}
				Manipulator.instance.Drop (true);
			}
			sunObj.GetSunsetBehavior ().SetIsInOrbit (true);

			while (boat.isPlaying) {
				yield return null;
			}
			mShipState = ShipState.crazyMad;
			yield return null;
		}
		if (mShipState == ShipState.crazyMad) {
			// The sun becomes ungrabbable, and isAngry makes SunsetBehavior read the angle from
			// its curve.
			sunObj.ungrabbable = true;
			sunObj.GetSunsetBehavior().isAngry = true;
			boat.PlayClip(tweakables.dialogueOptions.oneTwoThree);

			while(boat.isPlaying) {
				// Ramps the wind toward full volume with a frame-rate-scaled lerp for as long as
				// the clip plays.
				if (angryWind != null) {
					// Each frame moves the volume a fraction deltaTime of the way to 1. At 60 fps
					// that is about 1.7% of the remaining gap per frame.
					angryWind.volume = Mathf.Lerp (angryWind.volume, 1.0f, Time.deltaTime);
				}
				yield return null;
			}
			boat.PlayClip(tweakables.dialogueOptions.youLikeThat);

			while(boat.isPlaying) {
				yield return null;
			}

			sunObj.GetSunsetBehavior().SetSunsetSpeed(2.5f);
			boat.PlayClip(tweakables.dialogueOptions.fourFiveSix);

			while(boat.isPlaying) {
				yield return null;
			}
			boat.PlayClip(tweakables.dialogueOptions.wellDontYou);

			while(boat.isPlaying) {
				yield return null;
			}
			boat.PlayClip(tweakables.dialogueOptions.sevenEight);

			while(boat.isPlaying) {
				yield return null;
			}
			boat.PlayClip(tweakables.dialogueOptions.boringYou);

			while(boat.isPlaying) {
				yield return null;
			}

			yield return GlobalCoroutineContainer.SafeWaitForSeconds(3.0f, this);
			boat.PlayClip(tweakables.dialogueOptions.doneHere);

			while(boat.isPlaying) {
				yield return null;
			}
			mShipState = ShipState.completed;
		}

		// Reached only from the angry path, because the calm ending exits with yield break.
		if (mShipState == ShipState.completed) {
			yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.0f, this);
            // Send to review
            JobReviewUtility.PushJobReview(VVR_HUB.JobStates.Sunset, this.badEnding.mReview);

            CompleteJob ();
		}
	}

	/// <summary>
	/// Can fire in any phase. It clears the boat's dialogue, stops the main coroutine and runs the
	/// fire ending in its own coroutine.
	/// </summary>
	private void skipToFireEnding() {
		boat.PurgeAllDialogue ();
		mainThread.Stop ();
		GlobalCoroutineContainer.AddThread (FireEnd (), this);
	}

	private IEnumerator FireEnd() {
		boat.PlayClip(tweakables.dialogueOptions.miscDialogue[(int)MiscSunsetDialogue.startFire]);
		while(boat.isPlaying) {
			yield return null;
		}
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(boatReactionTime, this);
        
        // Send to review
        JobReviewUtility.PushJobReview(VVR_HUB.JobStates.Sunset, this.fireEnding.mReview);

		CompleteJob ();
    }

    #region delegate functions. One being used by Dialogue Interrupts, see Dialogue Script
    /// <summary>
    /// Ignored while the boat plays an interruption. Grabs count only in monologue1 and outside the
    /// rant. The fifth grab (count 4 before the increment) plays no reaction, leaving the
    /// coroutine's five-grab branch to respond.
    /// </summary>
    public void incrementThingsGrabbed() {
		if (boat.isPlayingInterruption ()) {
			return;
		}
		hasGrabbedSomething = true;
		if (mShipState == ShipState.monologue1 && !rantingAboutSun) {
			if (thingsGrabbed != 4) {
				// Play reaction to grabbing an item
				int newRand = Random.Range (1, tweakables.dialogueOptions.grabReactions.Length - 1);
				while (newRand == lastRand) {
					newRand = Random.Range (1, tweakables.dialogueOptions.grabReactions.Length - 1);
				}
				// dropOnDelay forces a drop once the reaction has finished: after the clip length,
				// plus any interrupt delay, or plus 2 seconds when InterruptWithClip returned
				// null.
				DialoguePlaybackInstance obj = boat.InterruptWithClip (tweakables.dialogueOptions.grabReactions [newRand], false, false, false);
				lastRand = newRand;
				if (obj != null) {
					if (!obj.interruptingOnDelay) {
						// Original case where there is no delay before interrupting, need to wait the entire duration
						GlobalCoroutineContainer.AddThread(dropOnDelay (tweakables.dialogueOptions.grabReactions [newRand].clip.length), this);
					} else {
						// Interrupts after a certain period of time, need to wait seconds until interrupts, then wait for clip length
						GlobalCoroutineContainer.AddThread(dropOnDelay (tweakables.dialogueOptions.grabReactions [newRand].clip.length + obj.timeToInterrupt), this);
					}
				} else {
					GlobalCoroutineContainer.AddThread(dropOnDelay (tweakables.dialogueOptions.grabReactions [newRand].clip.length + 2), this);
				}
			}
			++thingsGrabbed;
			forceContinue = true;
		}
	}
	/// <summary>
	/// The teleport comment plays once, and only in monologue1. The flag is set only when the clip
	/// was accepted (non-null), so a rejected attempt retries on the next teleport.
	/// </summary>
	private void playerTeleported(Vector3 startpos, Vector3 endpos) {
		if (mShipState == ShipState.monologue1 && !hasTeleportedOnce) {
			if (boat.InterruptWithClip (tweakables.dialogueOptions.miscDialogue [(int)MiscSunsetDialogue.teleportedOnce], false, false, false) != null) {
				hasTeleportedOnce = true;
			}
		}
	}
	#endregion

	/// <summary>
	/// Forces the manipulator to drop whatever it holds after s seconds.
	/// </summary>
	IEnumerator dropOnDelay(float s) {
		yield return GlobalCoroutineContainer.SafeWaitForSeconds (s, this);
		Manipulator.instance.Drop (true);
	}
}
