using UnityEngine;
using System.Collections;

[RequireComponent(typeof(GvrAudioSource))]
public class BoidSoundEmitter : MonoBehaviour {

	public GvrAudioSource mAudioSource;
	private ObjectBoid attachedObject;
	public BoidSoundPool owner;
	public bool isPlaying;
	private int soundsPlayed;

	private void Awake() {
		init();
	}

	private void OnEnable() {
		init();
	}

	private void OnDisable() {
		attachedObject = null;
		isPlaying = false;
	}

	private void Update() {
		if(attachedObject != null) {
			// Frame-rate-independent smoothing: the gap to the boid halves each second, so after
			// 1s it is 50% and after 2s 25%.
			transform.position = Vector3.Lerp(transform.position, attachedObject.transform.position, 1 - Mathf.Pow (0.5f, Time.deltaTime));
		}
	}

	// Actually plays the audio event.
	public void PlaySound(AudioEvent aEvent) {
		if (isPlaying) {
			Debug.LogWarning ("Already playing pool object: " + gameObject.name);
			return;
		}

		soundsPlayed++;
		mAudioSource.volume = 1f;
		aEvent.spatializedSource = mAudioSource;
		if (attachedObject != null) {
			transform.position = attachedObject.transform.position;
		}

		aEvent.Play ();
		// isPlaying is set after Play; a second call while it is true only logs a warning.
		GlobalCoroutineContainer.AddThread (Deactivate(aEvent.alwaysPlay[0].clip.length), this);
		isPlaying = true;
	}

	/// <summary>
	/// Loops get no timed deactivation; StopSound must be called to return this object to the pool.
	/// </summary>
	public void PlaySound(AudioLoop aEvent) {
		if (isPlaying) {
			Debug.LogWarning ("Already playing pool object: " + gameObject.name);
			return;
		}

		soundsPlayed++;
		aEvent.spatializedSource = mAudioSource;
		if (attachedObject != null) {
			transform.position = attachedObject.transform.position;
		}
		aEvent.Play ();
		isPlaying = true;
	}

	// Stops the audio source and causes the object pool to disable this object
	public void StopSound (float time) {

		// Cleared first, and the boid is detached at once, while the fade and deactivation run
		// over the given time.
		isPlaying = false;
		GlobalCoroutineContainer.AddThread (FadeOut (time), this);
		attachedObject = null;
		GlobalCoroutineContainer.AddThread (Deactivate (time), this);
	}

	// Sets the object this emitter is attached to
	public void SetAttachedObject(ObjectBoid set) {
		if (set != null) {
			attachedObject = set;
		} else {
			attachedObject = null;
		} 
	}

	// Gets the object this emitter is attached to
	public ObjectBoid GetAttachedObject() {
		return attachedObject;
	}

	// Call OnEnable, Awake, etc. setup stuff here
	private void init() {
		if (mAudioSource == null) {
			mAudioSource = GetComponent<GvrAudioSource> ();
		}

		mAudioSource.playOnAwake = false;
	}

	// DO NOT CALL THIS FUNCTION ON YOUR OWN, use only in coroutine
	// Sets this object to it's default values, removes it from global coroutine container
	// whatever else you need to make it work with the object pool
	private IEnumerator Deactivate(float time) {
		// After the wait, the object is reset and disabled so the pool can hand it out again,
		// unless it was given a new sound meanwhile.
		int sound = soundsPlayed;
		yield return GlobalCoroutineContainer.SafeWaitForSeconds (time, this);
		if (sound != soundsPlayed) yield break;
		attachedObject = null;
		isPlaying = false;
		gameObject.SetActive (false);
	}

	// Smoothly fade out volume to zero
	private IEnumerator FadeOut(float time) {
		// The lerp factor t grows as it lerps from the current volume, so the fade speeds up,
		// reaches zero within about the given time, and then stops the source. A fade outlived by
		// a new sound, or held while the emitter was back in the pool, leaves that sound alone.
		int sound = soundsPlayed;
		float t = 0f;
		while (t <= 1f && sound == soundsPlayed) {
			t += Time.deltaTime / time;
			mAudioSource.volume = Mathf.Lerp (mAudioSource.volume, 0f, t);
			yield return null;
		}
		if (sound == soundsPlayed) mAudioSource.Stop ();
	}
}
