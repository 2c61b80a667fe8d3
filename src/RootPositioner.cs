/*
 * Each frame, moves this object to the midpoint between two assigned transforms.
 */
using UnityEngine;

public class RootPositioner : MonoBehaviour {
    public Transform pos1, pos2;
    private float yPos;
    private Vector3 targetPosition;
    private Transform myRBTransform;
    private Rigidbody myRB;

    void Start() {
        myRB = GetComponent<Rigidbody>();
        myRBTransform = myRB.transform;
    }
    void Update() {
        // Example: pos1 at y 0 and pos2 at y 2 put the object at y 1.
        targetPosition = (pos1.position + pos2.position)*0.5f;
        transform.position = targetPosition;
    }
}
