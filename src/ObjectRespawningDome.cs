/*
 * Sends physics objects back to a fixed point when they touch this trigger volume. Each of the
 * three trigger callbacks, when its flag is on, hands the collider's ObjectBase to one shared
 * test. That test zeroes velocity and resets position and rotation for listed objects, or for any
 * object when reactToAllObjects is set, and raises objectHasRespawned.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectRespawningDome : MonoBehaviour {
    public bool reactToEntry = true;
    public bool reactToStay = true;
    public bool reactToExit = true;
    public bool reactToAllObjects;
    public List<ObjectBase> objectsToRespawn;
    public Vector3 objectRespawnPoint;

    public bool objectHasRespawned;

    private void OnTriggerStay(Collider c) {
        if (reactToStay) {
            TestObjectCollision(c.gameObject.GetComponent<ObjectBase>());
        }
    }

    private void OnTriggerEnter(Collider c) {
        if (reactToEntry) {
            TestObjectCollision(c.gameObject.GetComponent<ObjectBase>());
        }
    }

    private void OnTriggerExit(Collider c) {
        if (reactToExit) {
            TestObjectCollision(c.gameObject.GetComponent<ObjectBase>());
        }
    }

    void TestObjectCollision(ObjectBase obj) {
        // Colliders without an ObjectBase, and the object EagerMaster reports as leashGrabbed, are
        // ignored.
        if (obj != null && EagerMaster.instance.leashGrabbed != obj) {
            if (objectsToRespawn.Contains(obj) || reactToAllObjects) {
                obj.rb.velocity = Vector3.zero;
                obj.transform.position = objectRespawnPoint;
                obj.transform.rotation = Quaternion.identity;
                objectHasRespawned = true;
            }
        }
    }
}
