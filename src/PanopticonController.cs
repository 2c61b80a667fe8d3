/*
 * Runs a key puzzle. Each frame it checks whether the elevator key is held through the leash, then
 * eases buzz volume, both flocks' speeds and a rotation scalar toward one of three levels: key
 * placed, key held or key free. Holding the key for over 20 s, or placing it in the trigger while
 * holding it, activates both aggro timers once. Placing the key drops it from the hand, locks it
 * in place, saves its state and starts its animation to the elevator; from then on, the held check
 * is no longer run.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanopticonController : MonoBehaviour {

  public ElevatorKey keyGO;
  public List<GvrAudioSource> buzzAudio;
  public BoidController flockA;
  public BoidController flockB;
  public AggroTimer timerA;
  public AggroTimer timerB;

  public AudioSource grabMusic;

  public ElevatorEnvironments environmentController;
  public ElizaEnvironmentProperties keyEnv;
  public ElizaEnvironmentProperties noKeyEnv;
  public GameObject broomGlow;

  public ObjectTrigger trigger;

  private float t;
  private bool timerTriggered = false;
  private bool keyInside;

  private bool _keyGrabbed;

  public float rotationScalar = 1f;

  private float targetVolume = 0.2f;

  private bool firstGrab = true;

	// Use this for initialization
	void Start () {
		
	}

  public bool keyGrabbed {
    get {
      return _keyGrabbed;
    }
    set {
      // Only actual changes act. A grab plays the music on the very first grab, switches to the
      // key environment and lights the broom. A release switches back and, unless the key has been
      // placed, calms both flocks and resets the 20 s timer, so the aggro timers can trigger
      // again.
      if (_keyGrabbed != value) {
        if (value) {
          if (firstGrab) {
            grabMusic.Play();
            firstGrab = false;
          }
          environmentController.MatchEnvironment(1f, keyEnv, true);
          broomGlow.SetActive(true);
        } else {
          if (!keyInside) {
            flockA.SetSwarmBehavior(ObjectBoid.behaviorMode.ambient);
            flockB.SetSwarmBehavior(ObjectBoid.behaviorMode.ambient);            
            t = 0f;
            timerTriggered = false;
          }
          environmentController.MatchEnvironment(1f, noKeyEnv, true);
          broomGlow.SetActive(false);
        }
        _keyGrabbed = value;
      }
    }
  }
  private void Update() {
    if (keyInside) {
      // In the placed state the broom glow is forced off every frame and the levels rise toward
      // their highest targets.
      targetVolume = Mathf.Clamp(Mathf.Lerp(targetVolume, 0.7f, 5f * Time.deltaTime), 0.1f, 0.99f);
      flockA.velocity = Mathf.Lerp(flockA.velocity, 8f, 10f * Time.deltaTime);
      flockB.velocity = Mathf.Lerp(flockB.velocity, 9f, 10f * Time.deltaTime);
      rotationScalar = Mathf.Lerp(rotationScalar, 4f, 10f * Time.deltaTime);
      broomGlow.SetActive(false);
    } else {
      // Assigning through the property means its setter fires on each grab or release transition.
      keyGrabbed = EagerMaster.instance.leashGrabbed != null && EagerMaster.instance.leashGrabbed.GetComponent<ElevatorKey>() == keyGO;
      if (keyGrabbed) {
        targetVolume = Mathf.Clamp(Mathf.Lerp(targetVolume, 1f, 5f * Time.deltaTime), 0.21f, 0.99f);
        flockA.velocity = Mathf.Lerp(flockA.velocity, 6f, 10f * Time.deltaTime);
        flockB.velocity = Mathf.Lerp(flockB.velocity, 7f, 10f * Time.deltaTime);
        rotationScalar = Mathf.Lerp(rotationScalar, 3f, 10f * Time.deltaTime);
        t += Time.deltaTime;
        if (t > 20f && !timerTriggered) {
          timerA.gameObject.SetActive(true);
          timerB.gameObject.SetActive(true);
          timerTriggered = true;
        }
      } else {
        targetVolume = Mathf.Clamp(Mathf.Lerp(targetVolume, 0.2f, 2f * Time.deltaTime), 0.21f, 0.99f);
        flockA.velocity = Mathf.Lerp(flockA.velocity, 3.4f, 10f * Time.deltaTime);
        flockB.velocity = Mathf.Lerp(flockB.velocity, 2.4f, 10f * Time.deltaTime);
        rotationScalar = Mathf.Lerp(rotationScalar, 0.5f, 10f * Time.deltaTime);
      }
      // The key must be both inside the trigger and held; once keyInside is set, later frames take
      // only the first branch.
      if (trigger.objectInside && EagerMaster.instance.leashGrabbed != null && EagerMaster.instance.leashGrabbed.gameObject == keyGO.gameObject) {
        keyInside = true;
        Manipulator.instance.Drop(false);
        PersistentDataManager.SetElevatorKey(ElevatorSaveData.KeyStates.Elevator);
        if (keyGO.GetComponent<ObjectBase>() != null)
          keyGO.GetComponent<ObjectBase>().ungrabbable = true;
        if (keyGO.GetComponent<ObjectBoid>() != null)
          keyGO.GetComponent<ObjectBoid>().enabled = false;
        if (keyGO.GetComponent<Rigidbody>() != null) {
          keyGO.GetComponent<Rigidbody>().useGravity = false;
          keyGO.GetComponent<Rigidbody>().isKinematic = true;
        }
        if (!timerTriggered) {
          timerA.gameObject.SetActive(true);
          timerB.gameObject.SetActive(true);
          timerTriggered = true;
        }
        keyGO.animateToElevator();
      }
    }

    // The strict bounds mean the sources update only while targetVolume sits between its clamp
    // limits; once it settles at 0.21 or 0.99, they keep their last values. For example, 0.5 gives
    // a buzz volume of 0.4 and a music volume of 0.29.
    if (targetVolume > 0.21f && targetVolume < 0.99f) {
      for (int i = 0; i < buzzAudio.Count; ++i)
        buzzAudio[i].volume = targetVolume - 0.1f;

      grabMusic.volume = targetVolume - 0.21f;
    }
  }
}
