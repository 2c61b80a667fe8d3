/*
 * Throws a resting object back toward a target, which defaults to the main camera. When the object
 * lies still below jumpHeightCutoff and is not grabbed, it either hops straight up at half
 * strength, if within about 2.83 units (squared distance 8), or is launched up and toward the
 * target. With overrideCutoffWithTimer set, an object stuck at or above extremeHeightCutoff is
 * also thrown, at most once per random 2–3.5 s interval, and low launches wait for that countdown
 * to run out. Each throw plays the object's AudioEvent.
 */
using UnityEngine;

[RequireComponent(typeof(ObjectBase),typeof(Rigidbody))]
public class LaunchBack : MonoBehaviour {
  public Transform target;
  public float launchPower = 1f;

  public float jumpHeightCutoff = 0.3f; //how high the object will have to be at when it attempts to jump

  [Header("Garden Non-Progression Fix")]
  public float extremeHeightCutoff = 10f;

  public bool overrideCutoffWithTimer = false;
  public float overrideCutoffMinTime = 2f;
  public float overrideCutoffMaxTime = 3.5f;
  private float overrideCutoffCountdown;

  private float lateralSpeed = 45.0f;
  private float verticalSpeedMin = 65.0f;
  private float verticalSpeedMax = 95.0f;
  private float distanceMod = 1f;
  private Rigidbody rb;
  private Vector3 dirToTarget = Vector3.zero;
  private ObjectBase ob;

  private float distance;

  // Use this for initialization
  void Start () {
    rb = GetComponent<Rigidbody>();
    ob = GetComponent<ObjectBase>();

    if (target == null)
      target = Camera.main.transform;
	}

  void FixedUpdate() {    
    if (!overrideCutoffWithTimer) {
      if (!ob.isGrabbed) {
        if (transform.position.y < jumpHeightCutoff) {
          // Requiring near-zero speed means the object is only thrown once it has settled; a
          // moving object is left alone, so it is not pushed again on the following physics steps.
          if (rb.velocity.magnitude < 0.1f) {
            GetComponent<AudioEvent>().Play();
            if (Vector3.SqrMagnitude(transform.position - target.transform.position) < 8f) {
              Hop();
            } else {
              Launch();
            }
          }
        }
      }
    } else {
      if (transform.position.y >= extremeHeightCutoff) {
        if (!ob.isGrabbed) {
          overrideCutoffCountdown -= Time.deltaTime;
          if (overrideCutoffCountdown <= 0f) {
            if (rb.velocity.magnitude < 0.1f) {
              // The countdown is reset only when a throw happens, so an object that is still stuck
              // high up is thrown again after another 2–3.5 s.
              overrideCutoffCountdown = UnityEngine.Random.Range(overrideCutoffMinTime, overrideCutoffMaxTime);
              GetComponent<AudioEvent>().Play();
              if (Vector3.SqrMagnitude(transform.position - target.transform.position) < 8f) {
                Hop();
              } else {
                Launch();
              }
            }
          }
        }
      } else {
        // Below the extreme height the countdown keeps draining, so a recent high throw delays the
        // normal low-height check until it reaches zero.
        if (overrideCutoffCountdown <= 0f) {
          if (!ob.isGrabbed) {
            if (transform.position.y < jumpHeightCutoff) {
              if (rb.velocity.magnitude < 0.1f) {
                GetComponent<AudioEvent>().Play();
                if (Vector3.SqrMagnitude(transform.position - target.transform.position) < 8f) {
                  Hop();
                } else {
                  Launch();
                }
              }
            }
          }
        } else {
          overrideCutoffCountdown -= Time.deltaTime;
        }
      }
    }
  }

  private void Hop() {
    // Uses the default force mode, so the push acts over a single physics step and its effect
    // depends on mass and the fixed timestep.
    this.GetComponent<Rigidbody>().AddForce(Vector3.up * Random.Range(verticalSpeedMin, verticalSpeedMax) * launchPower * 0.5f);
  }

  private void Launch() {
    distance = Vector3.Distance(target.position, transform.position);

    // Beyond 30 units, the sideways push grows with distance: 31 units gives a factor of 3.1 and
    // 50 gives 5, while anything up to 30 keeps 1.
    if (distance > 30f) {
      distanceMod = distance / 10f;
    } else {
      distanceMod = 1f;
    }

    // Aims at a point one unit along world −Z from the target rather than at the target itself.
    dirToTarget = (target.position - Vector3.forward - transform.position).normalized;

    this.GetComponent<Rigidbody>().AddForce(Vector3.up * Random.Range(verticalSpeedMin, verticalSpeedMax) * launchPower + 
      dirToTarget * lateralSpeed * launchPower * distanceMod);
  }
}
