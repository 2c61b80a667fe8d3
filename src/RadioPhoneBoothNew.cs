/*
 * Scripts a phone booth the first time its scene activates. The phone cannot be grabbed for 10 s,
 * then rings until it is held through the leash. Pickup disables dropping, plays the pickup clip
 * and then a looping dial tone, and starts the phone's morph into the headset with a delayed
 * glitch sound. When the morph ends, the message plays, and five seconds after it finishes
 * ForceHeadsetOntoFace is called. Each wait polls once per frame inside a single coroutine.
 */
using System.Collections;
using UnityEngine;

public class RadioPhoneBoothNew : SceneBehaviorManager {
  [SerializeField]
  private ObjectMorphToHeadset phoneHeadsetMorpher;

  public GvrAudioSource phoneRingSound;

  public GvrAudioSource phoneSounds;
  public GvrAudioSource phoneGlitch;

  public AudioClip phonePickUp;
  public AudioClip phoneDialTone;
  public AudioClip phonePutDown;
  public AudioClip phoneMessage;

  protected override void OnFirstTimeSceneActivated() {
    GlobalCoroutineContainer.AddThread(PhoneBoothSequence(), this);
  }

  IEnumerator PhoneBoothSequence() {
    phoneHeadsetMorpher.mObjectBase.ungrabbable = true;
    yield return new WaitForSeconds(10f);
    phoneHeadsetMorpher.mObjectBase.ungrabbable = false;
    phoneRingSound.Play();

    while (EagerMaster.instance.leashGrabbed != phoneHeadsetMorpher.mObjectBase) {
      yield return null;
    }

    // Once grabbed, the phone is made non-kinematic if it has a Rigidbody.
    if (phoneHeadsetMorpher.GetComponent<Rigidbody>() != null) {
      phoneHeadsetMorpher.GetComponent<Rigidbody>().isKinematic = false;
    }

    Manipulator.SetCanDrop(false);
    phoneRingSound.Stop();
    phoneSounds.clip = phonePickUp;
    phoneSounds.Play();

    while (phoneSounds.isPlaying) {
      yield return null;
    }
    phoneSounds.Stop();

    //sound of pickup -> dialing sound
    phoneSounds.clip = phoneDialTone;
    phoneSounds.loop = true;
    phoneSounds.Play();

    // The dial tone plays for 1.5 s before the morph begins.
    yield return new WaitForSeconds(1.5f);

    Edelweiss.Coroutine.SafeCoroutine morphThread = phoneHeadsetMorpher.MorphIntoHeadset(false);
    phoneGlitch.PlayDelayed(0.25f);

    while (morphThread.IsRunning) {
      yield return null;
    }

    // The glitch was only scheduled with a delay, so it is stopped before the same source is
    // reused for the message clip at −5 dB.
    phoneGlitch.Stop();
    phoneGlitch.clip = phoneMessage;
    phoneGlitch.Play();
    phoneGlitch.gainDb = -5f;

    while (phoneGlitch.isPlaying) {
      yield return null;
    }

    yield return new WaitForSeconds(5f);

    phoneHeadsetMorpher.ForceHeadsetOntoFace();
  }
}
