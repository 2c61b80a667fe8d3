/*
 * Adds this roost GameObject to its RoostController's unoccupied list when enabled, and draws a
 * gizmo for its position and facing.
 */
using UnityEngine;

public class Roost : MonoBehaviour {
    public RoostController roostController;
    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(transform.position, 0.05f);
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * 0.3f);
    }
    // Use this for initialization
    void OnEnable() {
        // Checking both lists means re-enabling adds no duplicate and never marks an occupied
        // roost as free.
        if (!roostController.unoccupiedRoostPositions.Contains(gameObject) && !roostController.occupiedRoostPositions.Contains(gameObject))
            roostController.unoccupiedRoostPositions.Add(gameObject);
	}
}
