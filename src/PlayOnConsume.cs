/*
 * Plays an audio event once, on the first frame the consumable reports being partially consumed.
 * It uses the assigned event or, failing that, the AudioEvent on this object, and the played flag
 * stops it from repeating.
 */
using UnityEngine;

[RequireComponent(typeof(VVRConsumable))]
public class PlayOnConsume : MonoBehaviour {
  public AudioEvent toPlay;
  private VVRConsumable consumable;
  private bool played;

  // Use this for initialization
  void Start () {
    consumable = GetComponent<VVRConsumable>();
    if (toPlay == null)
      toPlay = GetComponent<AudioEvent>();
  }

  // Update is called once per frame
  void Update () {
    if(!played && consumable.currentObjectState == VVRConsumable.objectState.partiallyConsumed) {
      played = true;
      toPlay.Play();
    }
  }
}
