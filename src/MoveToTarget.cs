using UnityEngine;

public class MoveToTarget : MonoBehaviour {

  public Vector3 targetPosition;
  public float lerpSpeed;

  private Transform t;

  private Vector3 toTarget;

  private bool animating = true;

	// Use this for initialization
	void Start () {
    t = transform;
	}

  private void Update() {
    if (animating) {
      toTarget = targetPosition - t.position;
      // If object is within a certain distance to target, stop updating.
      if (toTarget.sqrMagnitude < 0.4f) {
        animating = false;
        return;
      } else {
        t.position = Vector3.Lerp(t.position, targetPosition, lerpSpeed * Time.deltaTime);
      }
    }
  }
}
