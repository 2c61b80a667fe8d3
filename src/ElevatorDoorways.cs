/*
 * Each frame the doors are not fully closed, a key state of Elevator is saved as Unlocked and the
 * key's unlock animation plays on the locked safe.
 */
using UnityEngine;

public class ElevatorDoorways : MonoBehaviour {
    public GameObject lockedSafe;
	public ElevatorKey keyGO;
	public ElevatorDoorController doors; 
	
	// Update is called once per frame
	void Update () {
        if (!doors.DoorsAreClosed())
        {
            // Saving Unlocked first makes this branch run only once per Elevator key state.
            if (PersistentDataManager.GetElevatorData().keyState == ElevatorSaveData.KeyStates.Elevator)
            {
                PersistentDataManager.SetElevatorKey(ElevatorSaveData.KeyStates.Unlocked);
                keyGO.animateUnlock(lockedSafe);
            }
        }
	}
}
