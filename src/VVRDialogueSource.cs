/*
 * Plays NPC dialogue one clip at a time from a queue of DialoguePlaybackInstance objects that
 * share this object's GvrAudioSource. Callers add clips at the end, right after the current clip,
 * or at the front. Update advances only the head clip with scaled frame time and drops it once it
 * is finished. An interruption can be preceded by a record scratch clip while a music source is
 * paused, and coroutines ramp pitch down to pause or up to resume. While time scale is zero the
 * head clip is paused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(GvrAudioSource))]
public class VVRDialogueSource : MonoBehaviour {

	[SerializeField]
	public bool recordScratchOnInterrupt;

	[SerializeField]
	public NPCDialogueClip recordScratchClip;

	[SerializeField]
	public GvrAudioSource musicToPause;

	/// <summary>
	/// Index 0 is the clip currently playing; every other entry waits its turn.
	/// </summary>
	private List<DialoguePlaybackInstance> clipQueue;
	private int framesSinceNotPlaying;
	private bool interruptingOnDelay;
	private bool playFaster = false;
	private float playbackSpeed = 1.0f;
	private enum ClipInsertBehavior {
		insertAtEnd,
		insertAfterCurrent,
		interruptCurrent
	}
	public GvrAudioSource mAudioSource { get; private set; }
	/// <summary>
	/// Stays true for one more Update after the queue empties, because the counter is 0 on the
	/// frame the last clip is removed.
	/// </summary>
	public bool isPlaying {
		get {
			return framesSinceNotPlaying < 2;
		}
	}

	void Awake() {
		mAudioSource = GetComponent<GvrAudioSource>();
		clipQueue = new List<DialoguePlaybackInstance>();
	}

	/* playing clips */
	public DialoguePlaybackInstance PlayClip(AudioClip rawAudioClip) {
		// The raw clip is wrapped in a new NPCDialogueClip with only its clip set.
		NPCDialogueClip cClip = new NPCDialogueClip();
		cClip.clip = rawAudioClip;
		return PlayClip(cClip);
	}


	public DialoguePlaybackInstance PlayClip(NPCDialogueClip dialogueClip) {
		// Resetting the counter makes isPlaying true right away, before the next Update starts the
		// clip.
		framesSinceNotPlaying = 0;
		return enqueueClip(dialogueClip, ClipInsertBehavior.insertAtEnd);
	}

	public DialoguePlaybackInstance ForcePlayClipInterrupt(NPCDialogueClip dialogueClip) {
		framesSinceNotPlaying = 0;
		return enqueueClip(dialogueClip, ClipInsertBehavior.interruptCurrent);
	}

	/* NOTE: if using forced play current, also implement a forced intro/outro
	 * script so clips can end gracefully
	 */
	public DialoguePlaybackInstance ForcePlayClipOverwrite(NPCDialogueClip dialogueClip) {
		framesSinceNotPlaying = 0;
		// Clearing drops queued instances, including the head, without pausing them.
		clipQueue.Clear();
		return enqueueClip(dialogueClip, ClipInsertBehavior.insertAtEnd);
	}

	public void PurgePlaybackClipFromQueue(DialoguePlaybackInstance clipToPurge) {
		if (clipQueue.Contains(clipToPurge)) {
			// Pausing before removal stops the audio if this instance is the one sounding.
			clipToPurge.Pause();
			clipQueue.Remove(clipToPurge);
		}
	}

	public void PurgeAllDialogue() {
		// Entries are removed without being paused.
		while (clipQueue.Count > 0) {
			clipQueue.RemoveAt(0);
		}
	}

	public bool isPlayingInterruption() {
		if (clipQueue.Count > 0) {
			for (int i = 0; i < clipQueue.Count; i ++) {
				if (clipQueue[i].isInterruption) {
					return true;
				}
			}
			return false;
		} else {
			return false;
		}
	}

	public DialoguePlaybackInstance InterruptWithClip(AudioClip rawAudioClip, bool enqueueIfCantInterrupt = false, bool stackInterruptions = false) {
		NPCDialogueClip cClip = new NPCDialogueClip();
		cClip.clip = rawAudioClip;
		return InterruptWithClip(cClip, enqueueIfCantInterrupt, stackInterruptions);
	}
	/* interrupts current clip if it's appropriate to, and stream with _interrupt */
	public DialoguePlaybackInstance InterruptWithClip(NPCDialogueClip dialogueClip, bool enqueueIfCantInterrupt = false, bool stackInterruptions = false, bool forceNoRecordScratch = false) {
		if (clipQueue.Count > 0) {
			if (clipQueue[0].TryInterruptClip(this, dialogueClip)) {
				if (recordScratchOnInterrupt && !forceNoRecordScratch) {
					musicToPause.Pause();
					// Both clips go to index 0 and the scratch is inserted last, so it plays first
					// and the dialogue follows. The music resumes after both lengths plus 1.5
					// seconds, so a 4 s clip and a 0.5 s scratch give 6 s. The scratch instance is
					// the one returned.
					enqueueClip(dialogueClip, ClipInsertBehavior.interruptCurrent, true);
					GlobalCoroutineContainer.AddThread(UnpauseMusic(dialogueClip.clip.length + recordScratchClip.clip.length + 1.5f), this);
					return enqueueClip(recordScratchClip, ClipInsertBehavior.interruptCurrent, true);
				}
				return enqueueClip(dialogueClip, ClipInsertBehavior.interruptCurrent, true);
			} else {
				if (enqueueIfCantInterrupt) {
					if (stackInterruptions || !isPlayingInterruption()) {
						return enqueueClip(dialogueClip, ClipInsertBehavior.insertAfterCurrent, true);
					}
					return null;
				}
				return null;
			}
		} else {
			return enqueueClip(dialogueClip, ClipInsertBehavior.insertAtEnd);
		}
	}

	public void InterruptOnDelay(float seconds, NPCDialogueClip dialogueClip) {
		// Only one delayed interrupt can be pending; calls made while one waits are ignored.
		if (!interruptingOnDelay) {
			GlobalCoroutineContainer.AddThread(InterruptCoroutine(seconds, dialogueClip), this);
			interruptingOnDelay = true;
		}
	}

	public IEnumerator InterruptCoroutine(float seconds, NPCDialogueClip dialogueClip) {
		interruptingOnDelay = true;
		// WaitForSeconds uses scaled time, so the delay stretches as Time.timeScale drops.
		yield return new WaitForSeconds(seconds);
		interruptingOnDelay = false;
		InterruptWithClip(dialogueClip);
	}

	public IEnumerator UnpauseMusic(float s) {
		yield return new WaitForSeconds(s);
		// Skips unpausing if recordScratchOnInterrupt was turned off during the wait.
		if (recordScratchOnInterrupt) {
			musicToPause.UnPause();
		}
	}

	public void PitchDownPause(float s) {
		GlobalCoroutineContainer.AddThread(PitchDownPauseCoroutine(s), this);
	}

	/// <summary>
	/// Lowers pitch by deltaTime/s each frame, so it falls from 1 to about 0 over s seconds; with s
	/// = 2 at 60 frames per second that is about 0.0083 per frame. Pitch then snaps to 0 and the
	/// source pauses. With s of zero the loop is skipped and the source pauses at once.
	/// </summary>
	private IEnumerator PitchDownPauseCoroutine(float s) {
		Debug.Log("pause pitch down over " + s + " seconds");
		float t = 0;
		mAudioSource.pitch = 1.0f;
		while (t < s) {
			t += Time.deltaTime;
			mAudioSource.pitch -= Time.deltaTime / s;
			yield return null;
		}
		mAudioSource.pitch = 0;
		mAudioSource.Pause();
	}

	public void PitchUpUnpause(float s) {
		GlobalCoroutineContainer.AddThread(PitchUpUnpauseCoroutine(s), this);
	}

	/// <summary>
	/// Raises pitch from 0 to 1 over s seconds the same way, and calls UnPause only after pitch
	/// reaches 1.
	/// </summary>
	private IEnumerator PitchUpUnpauseCoroutine(float s) {
		Debug.Log("unpause pitch up over " + s + " seconds");
		float t = 0;
		mAudioSource.pitch = 0;
		while (t < s) {
			t += Time.deltaTime;
			mAudioSource.pitch += Time.deltaTime / s;
			yield return null;
		}
		mAudioSource.pitch = 1.0f;
		mAudioSource.UnPause();
	}


	/* plays clip at audio source */
	private DialoguePlaybackInstance enqueueClip(NPCDialogueClip clip, ClipInsertBehavior insertBehavior, bool isInterruption = false) {
		// clipQueue is created in Awake, so a call before Awake logs an error and returns null.
		if (clipQueue == null) {
			Debug.LogError("You're trying to play audio before its set up, breaking");
			return null;
		}
		DialoguePlaybackInstance newInstance = new DialoguePlaybackInstance(clip, mAudioSource, isInterruption);
		switch(insertBehavior) {
			case ClipInsertBehavior.insertAtEnd:
				clipQueue.Add(newInstance);
				break;
			case ClipInsertBehavior.insertAfterCurrent:
				if (clipQueue.Count > 0) {
					// Index 1 keeps the head playing and places the new clip next.
					clipQueue.Insert(1, newInstance);
				} else {
					clipQueue.Add(newInstance);
				}
				break;
			case ClipInsertBehavior.interruptCurrent:
				if (clipQueue.Count > 0) {
					clipQueue.Insert(0, newInstance);
				} else {
					clipQueue.Add(newInstance);
				}
				break;
		}
		return newInstance;
	}

	/* gameobject can play if time scale is greater than 0 */
	private bool shouldPlay() {
		return Time.timeScale > 0;
	}

	void Update() {

		// Holding the 2 key or turning on the debug toggle sets playback to 8 times speed; once
		// neither holds, speed and pitch return to 1.
		if (Input.GetKey(KeyCode.Alpha2)) {
			playFaster = true;
			playbackSpeed = 8;
			mAudioSource.pitch =  playbackSpeed;
		}
		else if (VVRDebug.instance != null
			&& VVRDebug.instance.dialogueSpeedUpToggle != null
			&& VVRDebug.instance.dialogueSpeedUpToggle.toggleState) {

			playFaster = true;
			playbackSpeed = 8;
			mAudioSource.pitch = playbackSpeed;
		}
		else if (playFaster) {
			playbackSpeed = 1.0f;
			mAudioSource.pitch = playbackSpeed;
			playFaster = false;
		}

		if (shouldPlay()) {
			if (clipQueue.Count > 0) {
				framesSinceNotPlaying = 0;
				// The head receives frame time multiplied by playbackSpeed, so its progress keeps
				// pace with the raised pitch.
				clipQueue[0].PlayUpdate(Time.deltaTime * playbackSpeed);
				if (clipQueue[0].playbackProgress == DialoguePlaybackProgress.finished) {
					clipQueue.RemoveAt(0);
				}

			} else {
				framesSinceNotPlaying += 1;

			}
		} else {
			// While time scale is zero the head is paused if it is sounding. The counter also
			// rises, so isPlaying turns false after two frames.
			if (clipQueue.Count > 0) {
				framesSinceNotPlaying += 1;
				if (clipQueue[0].playbackProgress == DialoguePlaybackProgress.playingSample) {
					clipQueue[0].Pause();
				}
			}
		}

	}

	void OnDisable() {
		/* this handles cases where its disabled without being seen */
		if (clipQueue != null && clipQueue.Count > 0 && clipQueue[0].playbackProgress == DialoguePlaybackProgress.playingSample) {
			clipQueue[0].Pause();
		}
	}

	/// <summary>
	/// Returns null when the queue is empty or its head is null.
	/// </summary>
	public DialogueSegment GetCurrentDialogueSegment() {
		if (clipQueue.Count > 0) {
			if (clipQueue[0] != null) {
				return clipQueue[0].GetCurrentDialogueSegment();
			} else {
				return null;
			}
		} else {
			return null;
		}
	}

	public List<DialoguePlaybackInstance> GetClipQueue() {
		if (clipQueue != null) {
			return clipQueue;
		} else {
			return null;
		}
	}
}
