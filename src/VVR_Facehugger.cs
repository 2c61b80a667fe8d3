/*
 * Rigidbody creature that circles a patrol centre until the main camera enters its trigger, then
 * pushes itself toward the camera. Both movements are applied as forces in FixedUpdate. Patrol
 * re-centres on the current position whenever patrolling resumes, such as after a chase or a grab.
 * A collision while moving faster than killVelocity drops it from the player's hand, turns on
 * gravity, stops its particles and disables the script.
 */
using UnityEngine;

public class VVR_Facehugger : MonoBehaviour {

	//AI vars
    public float chaseSpeed;
    public float turnSpeed;
	public float patrolRadius;
	public float patrolSpeedMax;
	public float patrolSpeedMin;
	public float patrolSpeed;	//let's add some extra randomness because WHY NOT


    //control/status vars
    private bool foundPlayer;
    private bool isHugging;
    private bool isPatrolling;

	//private vars
    private Rigidbody r;
    private Vector3 patrolCentre = new Vector3(0, 0, 0);
    private Vector3 playerVector;
    private Vector3 patrolVector;
    private Vector3 newDestination = new Vector3(0,0,0);

    public float killVelocity;

	// Use this for initialization
	void Start () {
        r = GetComponent<Rigidbody>();
		// A random sign on patrolSpeed chooses the direction of circling, since it scales the
		// Time.time phase used in Patrol.
		patrolSpeed = Random.Range (patrolSpeedMin, patrolSpeedMax);
		if (Random.Range (0f, 1f) > 0.5f) {
						patrolSpeed *= -1;
				}
	}
	
	// Update is called once per frame
	void FixedUpdate () {

        // Clearing isPatrolling makes the next Patrol call take the current position as the new
        // centre.
        if (GetComponent<ObjectBase>().isGrabbed) {
            isPatrolling = false;
        }

        //if I am hugging the player, add some forward force to keep them stuck on, otherwise
        //patrol if I have nothing to do, otherwise I am chasing the player
        if (isHugging) {
            HugPlayer();
        } else if (foundPlayer) {
            MoveTowardsPlayer();
            isPatrolling = false;
        } else {
            Patrol();
        }
	}

    private void MoveTowardsPlayer() {
        if (Vector3.Distance(transform.position, EagerMaster.instance.mainCamera.transform.position) < 1) {
            // Disabling stops FixedUpdate, so no further forces are added; the force below is
            // still added this step.
            this.enabled = false;
        }

        playerVector = (Camera.main.transform.position - transform.position).normalized;
        r.AddForce(playerVector * chaseSpeed);

        // LookRotation of position minus camera points the forward axis away from the camera,
        // blended 15% per step.
        transform.rotation = Quaternion.Lerp(transform.rotation,
            Quaternion.LookRotation((transform.position - Camera.main.transform.position).normalized),
            0.15f);
    }

    private void HugPlayer() {
        
    }

    private void Patrol() {

        if (!isPatrolling) {
            patrolCentre = transform.position;
        }
        isPatrolling = true;

        // With patrolSpeed 1 at Time.time π/2, x is centre.x plus patrolRadius and z is centre.z.
        // Meanwhile y bobs at half the rate with a quarter-radius amplitude.
        newDestination.x = Mathf.Sin(Time.time * patrolSpeed) * patrolRadius + patrolCentre.x;
        newDestination.z = Mathf.Cos(Time.time * patrolSpeed) * patrolRadius + patrolCentre.z;
		newDestination.y = (Mathf.Sin (Time.time * patrolSpeed * 0.5f) * patrolRadius * 0.25f) + patrolCentre.y;
		patrolVector = newDestination - transform.position;

        // The force grows with distance from the moving destination, acting like a spring toward
        // the circle.
        r.AddForce(patrolVector);

        transform.rotation = Quaternion.Lerp(transform.rotation,
            Quaternion.LookRotation((transform.position - newDestination).normalized),
            0.15f);
    }

    private void OnDrawGizmos() {
        Gizmos.DrawWireSphere(patrolCentre, 0.05f);
        Gizmos.DrawWireSphere(newDestination, 0.05f);
        Gizmos.DrawLine(patrolCentre, newDestination);
    }

    private void OnTriggerEnter(Collider col) {
        if (col.gameObject.tag == "MainCamera") {
            foundPlayer = true;
        }
    }
    private void OnTriggerExit(Collider col) {
        if (col.gameObject.tag == "MainCamera") {
            foundPlayer = false;
        }

    }

    private void OnCollisionEnter(Collision collision) {
        // Above killVelocity it goes limp: gravity on and zero drag let it fall, and disabling the
        // script stops the patrol and chase forces.
        if (r.velocity.magnitude > killVelocity) {

            r.useGravity = true;
            r.drag = 0;

            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) {
                p.Stop();
            }

            if (GetComponent<ObjectBase>().isGrabbed) {
                Manipulator.instance.Drop(true);
            }
            this.enabled = false;
        }
    }
}
