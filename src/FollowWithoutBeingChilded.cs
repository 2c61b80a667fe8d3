/*
 * Makes this object track another transform without being parented to it. Each frame, after the
 * normal updates have run, it copies the target's world position plus an offset, and optionally
 * its rotation.
 */
using UnityEngine;

public class FollowWithoutBeingChilded : MonoBehaviour {
  [SerializeField] private Transform followedObject;

  public Vector3 localOffset = Vector3.zero;

  [SerializeField] private bool followRotation;

  private void LateUpdate() {
    if (followedObject != null) {
      // The offset is added in world space, so it does not turn when the followed object rotates.
      transform.position = followedObject.position + localOffset;

      if (followRotation)
        transform.rotation = followedObject.transform.rotation;
    }
  }
}
