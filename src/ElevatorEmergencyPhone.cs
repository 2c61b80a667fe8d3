/*
 * Runs a one-time emergency phone call when the phone is grabbed, then turns the phone into a
 * headset. The call is recorded in the elevator save data, and Start removes the phone in any
 * later session where it was used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Edelweiss.Coroutine;

public class ElevatorEmergencyPhone: MonoBehaviour {
    [SerializeField]
    VVRDialogueSource phoneDialogueSource;
    [SerializeField]
    ElevatorTweakablesScriptableObject tweakables;    
    [SerializeField]
    ObjectMorphToHeadset phoneToHeadsetMorpher;

    void Start() {
        // Once the save data records the phone as used, the object is destroyed before it can be
        // grabbed again.
        if (PersistentDataManager.GetElevatorData().hasUsedPhone) {
            Destroy(gameObject);
        }
        phoneToHeadsetMorpher.mObjectBase.onBecomeGrabbed.AddListener(GrabPhone);
    }

    void GrabPhone() {
        GlobalCoroutineContainer.AddThread(phoneGrabSequence(), this);
    }

    IEnumerator phoneGrabSequence() {
        // Dropping is blocked for the whole call and the 10 seconds after it. It is re-enabled
        // just before the headset is sent off.
        Manipulator.SetCanDrop(false);
        GetComponent<GvrAudioSource>().Play();
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.75f, this);
        phoneDialogueSource.PlayClip(tweakables.dialogue.chazEmergencyPhone);
        // Polls once per frame until the dialogue clip stops playing.
        while (phoneDialogueSource.isPlaying) {
            yield return null;
        }
        phoneToHeadsetMorpher.MorphIntoHeadset(true);
        // The save data is read, changed and written back whole, so only hasUsedPhone changes.
        ElevatorSaveData elevatorData = PersistentDataManager.GetElevatorData();
        elevatorData.hasUsedPhone = true;
        PersistentDataManager.OverwriteElevatorData(elevatorData);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(10f, this);
        Manipulator.SetCanDrop(true);
        phoneToHeadsetMorpher.mHeadsetBehavior.SendToEagerHeadset();
    }

}
