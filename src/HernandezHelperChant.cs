/*
 * Plays a helper's chant lines in a shuffled loop at a pitch chosen per helper. StartChanting
 * stops any running loop, sets the pitch, reshuffles the clips from the tweakables and starts a
 * coroutine. That coroutine waits a random 0–2 s, then plays the clips in turn, waiting for each
 * to finish plus two seconds. Celebrate stops the loop and forces the death-celebration clip over
 * whatever is playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HernandezHelperChant : MonoBehaviour {
  private const float chantInterval = 2f;
  private const float minPitch = 0.9f;
  private const float maxPitch = 1.1f;
  [SerializeField]
  private HernandezTweakablesScriptableObject tweakables;

  private VVRDialogueSource mDialogueSource;
  private GvrAudioSource mAudioSource;
  private List<NPCDialogueClip> chantingList;
  private int chantIndex;
  private Edelweiss.Coroutine.SafeCoroutine chantThread;

  // Use this for initialization
  void Start () {
    mDialogueSource = GetComponent<VVRDialogueSource>();
    mAudioSource = GetComponent<GvrAudioSource>();
	}

  void lerpPitch(float t) {
    // An indexT of 0 gives pitch 0.9, 0.5 gives 1.0 and 1 gives 1.1; Mathf.Lerp clamps t to 0–1.
    mAudioSource.pitch = Mathf.Lerp(minPitch, maxPitch, t);
  }

  void retrieveAndRandomizeChantList() {
    chantingList = new List<NPCDialogueClip>();
    chantingList.AddRange(tweakables.helperDialogue.pluckHimChantClips);
    List<NPCDialogueClip> sortedChantingList = new List<NPCDialogueClip>();
    // Repeatedly takes a random entry out of the copy until it is empty, which yields a random
    // ordering of all clips.
    while (chantingList.Count > 0) {
      int index = UnityEngine.Random.Range(0, chantingList.Count);
      sortedChantingList.Add(chantingList[index]);
      chantingList.RemoveAt(index);
    }

    chantingList = sortedChantingList;
  }

  IEnumerator chantSequence() {
    // The random initial delay staggers several helpers that start chanting on the same frame.
    yield return new WaitForSeconds(UnityEngine.Random.Range(0f, chantInterval));
    while (true) {
      mDialogueSource.PlayClip(chantingList[chantIndex]);
      // Wraps back to 0 after the last clip. chantIndex is not reset by StartChanting, so a fresh
      // shuffle continues from the old position, taken modulo the clip count.
      chantIndex = (chantIndex + 1) % chantingList.Count;
      while (mDialogueSource.isPlaying) {
        yield return null;
      }
      yield return new WaitForSeconds(chantInterval);
    }
  }

  public void StartChanting(float indexT) {
    StopChanting();
    lerpPitch(indexT);
    retrieveAndRandomizeChantList();

    chantThread = GlobalCoroutineContainer.AddThread(chantSequence(), this);
  }

  public void StopChanting() {
    if (chantThread != null && !chantThread.IsStopped)
      chantThread.Stop();
  }

  public void Celebrate() {
    StopChanting();
    mDialogueSource.ForcePlayClipOverwrite(tweakables.helperDialogue.hernandezDeathCelebration);
  }
}
