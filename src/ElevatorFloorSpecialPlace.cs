/*
 * Lets floor travel switch a floor's prop door collider on or off.
 */
using UnityEngine;

public class ElevatorFloorSpecialPlace : MonoBehaviour {
    [SerializeField]
    Collider propDoor;
    public void EnablePropDoor(bool shouldEnable) {
        propDoor.enabled = shouldEnable;
    }
}
