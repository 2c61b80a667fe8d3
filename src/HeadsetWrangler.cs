/*
 * Keeps a headset object near a calibrated rest pose. If the headset stays farther than
 * regrabDistance from that pose for longer than regrabTime, and is not held through the leash, a
 * coroutine eases it back. If the headset has been inactive for reSpawnTime seconds, it is
 * reactivated. Start caches the rigidbody and the squared threshold, then records the pose through
 * CalibrateDesiredPoint, which can be called again to move the rest pose.
 */
using System.Collections;
using UnityEngine;
using Edelweiss.Coroutine;

public class HeadsetWrangler : MonoBehaviour {
  protected float sqrRegrab;

  protected Transform hTransform;
  public GameObject headsetGO;

  protected Rigidbody headsetRB;
  protected Vector3 initialHPos;
  protected Quaternion initialHRot;
  protected bool cachedIsKinematic;
  public float regrabDistance = 0.5f;
  public float regrabTime = 3.0f;
  public float regrabSpeed = 3.0f;
  private float sqrDist;
  private float timer;
  public float reSpawnTime = 6.0f;
  private float reSpawnTimer;
  private SafeCoroutine animateBackRoutine;

  // Use this for initialization
  protected virtual void Start() {
    headsetRB = headsetGO.GetComponent<Rigidbody>();
    // Comparing squared distances avoids a square root: a regrabDistance of 0.5 gives a threshold
    // of 0.25.
    sqrRegrab = regrabDistance * regrabDistance;
    CalibrateDesiredPoint();
  }

  public virtual void CalibrateDesiredPoint() {
    hTransform = headsetGO.transform;
    initialHPos = hTransform.position;
    initialHRot = hTransform.rotation;
  }

  // Update is called once per frame
  protected virtual void Update() {
    // sqrDist is only refreshed here, once per frame, and the animateBack loop reads this same
    // value to decide when it has arrived.
    sqrDist = Vector3.SqrMagnitude(initialHPos - hTransform.position);
    if (sqrDist > sqrRegrab &&
      (EagerMaster.instance.leashGrabbed == null ||
        headsetGO != EagerMaster.instance.leashGrabbed.gameObject)) {
      timer += Time.deltaTime;
      if (timer > regrabTime) {
        timer = 0;
        // Any earlier return is stopped before a new one starts, so two coroutines never lerp the
        // transform at once.
        if (animateBackRoutine != null && animateBackRoutine.IsRunning)
          animateBackRoutine.Stop();
        animateBackRoutine = GlobalCoroutineContainer.AddThread(animateBack(), this);
      }
    } else {
      timer = 0;
    }

    if (!headsetGO.activeSelf) {
      reSpawnTimer += Time.deltaTime;
      if (reSpawnTimer > reSpawnTime) {
        reSpawnTimer = 0;
        headsetGO.SetActive(true);
      }
    }
  }

  IEnumerator animateBack() {
    // Lerp back to initial position quickly
    cachedIsKinematic = headsetRB.isKinematic;
    // Making the body kinematic and collision-free keeps physics from fighting the lerp; the
    // previous isKinematic value is restored when the loop ends.
    headsetRB.isKinematic = true;
    headsetRB.detectCollisions = false;
    while (sqrDist > 0.001f &&
      (EagerMaster.instance.leashGrabbed == null ||
        headsetGO != EagerMaster.instance.leashGrabbed.gameObject)) {
      // Each frame covers a fixed fraction of the remaining gap (3 × 0.016 ≈ 5%), so the motion
      // slows as it nears the pose. The loop ends when the squared distance drops below 0.001 or
      // the headset is grabbed.
      hTransform.position = Vector3.Lerp(hTransform.position, initialHPos, Time.deltaTime * regrabSpeed);
      hTransform.rotation = Quaternion.Lerp(hTransform.rotation, initialHRot, Time.deltaTime * regrabSpeed);
      yield return null;
    }
    animateBackRoutine = null;
    headsetRB.isKinematic = cachedIsKinematic;
    headsetRB.detectCollisions = true;
    yield break;
  }
}
