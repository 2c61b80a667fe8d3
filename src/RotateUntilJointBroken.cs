/*
 * Spins the object about its local up axis at angVel degrees per second until a joint on it
 * breaks, then removes only this component, so the object stays in the scene but stops turning.
 */
using UnityEngine;

public class RotateUntilJointBroken : MonoBehaviour {

    public float angVel = 90f;

    void Update() {
        transform.Rotate(Vector3.up, angVel * Time.deltaTime);
    }

    void OnJointBreak(float breakForce) {
        Destroy(this);
    }
}
