/*
 * Moves a floating body along a list of path nodes by setting its Rigidbody velocity in
 * FixedUpdate. The body steers toward the current node with a smoothed direction and advances the
 * index once the node is close enough. At the end of a path it wraps to the first node when
 * looping, or stops when not. Each physics step also turns the mesh pivot toward the travel
 * direction or a look target, keeps the pivot over the body, and raycasts down to place a bottom
 * marker. Other code swaps routes through OverridePath, which resets the node index, and can stop
 * movement through shouldMove.
 */
using UnityEngine;

public class HernandezHelperBody : MonoBehaviour
{
	public bool shouldMove = true;

	[SerializeField] float speedMag = 3f;
	[SerializeField] float floatAboveGroundHeight = 0.8f;
	[SerializeField] float directionSmoothing = 4f;
	[SerializeField] float nodeHitDist = 0.08f;
	/// <summary>
	/// Used instead of nodeHitDist after UseTolerantTargetMode(true), so a node 2 units away
	/// already counts as reached.
	/// </summary>
	[SerializeField] float tolerantNodeHitDist = 3;

	[SerializeField] Transform[] path;
	[SerializeField] Rigidbody meshPivot;
	[SerializeField] Transform bottomPoint;

	[SerializeField] SpringJoint bodySpring;

	[SerializeField] ObjectBase body;

	[SerializeField] bool looping;

	Rigidbody mRigidbody;
	Transform lookAtOverride = null;
	int targetPathIndex = 0;
	Vector3 dir;
	bool useTolerantNodeHitDist = false;
	[System.Serializable]
	public class C4Trigger
	{
		public bool fired { get; private set; }
		public Transform transform;
		public bool armed = true;
		public float radius = 0.5f;
		public bool CheckTrigger(Vector3 testPos)
		{
			if(armed && !fired)
			{
				if(Vector3.Distance(testPos, transform.position) < radius)
				{
					fired = true;
					return true;
				}
			}
			return false;
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(bottomPoint.position, 0.2f);
		Gizmos.DrawLine(transform.position, bottomPoint.position);

		DrawPath(path, looping, this);
	}
	public void DrawTrigger(C4Trigger trigger)
	{
		if(trigger.transform != null)
		{
			Gizmos.color = trigger.fired ? new Color(0.8f, 0.4f, 0.2f) : new Color(0.4f, 0.8f, 0.2f);
			Gizmos.DrawWireSphere(trigger.transform.position, trigger.radius);
		}
	}
	public static void DrawPath(Transform[] pointsIn, bool loopIn, HernandezHelperBody refBody = null)
	{
	}
	
	void Start ()
	{
		mRigidbody = GetComponent<Rigidbody>();
		bodySpring.connectedAnchor = new Vector3(0, floatAboveGroundHeight, 0);

		// The inspector path becomes the default that RevertToDefaultPath returns to.
		defaultPath = path;
	}
	
	void FixedUpdate ()
	{
		// Movement logic
		moveAlongPath();

		// Ensure that the bottom particle is correct.
		manageBottomPoint();

		// Manage the mesh pivot.
		manageMeshPivot();
	}

	void moveAlongPath()
	{		
		bool movementOn = getCanMove();

		// Potentially edit the next node.
		if(movementOn)
		{
			// Only edit the next node if the path isn't at the very end.
			if(targetPathIndex < path.Length)
			{
				// A node counts as reached when the Flatten() values of both positions are closer
				// than the active threshold.
				if(Vector3.Distance(transform.position.Flatten(), path[targetPathIndex].position.Flatten()) < (useTolerantNodeHitDist ? tolerantNodeHitDist : nodeHitDist))
				{
					targetPathIndex++;
					if(looping && targetPathIndex >= path.Length)
					{
						targetPathIndex = 0;
					}
				}

				// Make sure the target index is valid.
				if(targetPathIndex < path.Length)
				{
					Vector3 compDir = (path[targetPathIndex].position - transform.position).normalized;
					// dir starts as the zero vector and is slerped toward the node by
					// fixedDeltaTime * 4 each step, so speed builds up and turns stay smooth.
					dir = Vector3.Slerp(dir, compDir, Time.fixedDeltaTime * directionSmoothing);
				

					mRigidbody.velocity = speedMag * dir;
				}
				else
				{
					mRigidbody.velocity = Vector3.zero;
				}
			}
		}
		else
		{
			mRigidbody.velocity = Vector3.zero;
		}
	}

	bool getCanMove()
	{
		// Movement also stops while EagerMaster's leashGrabbed is this body's object.
		return shouldMove && !(EagerMaster.instance.leashGrabbed == body);
	}

	void manageMeshPivot()
	{
		// If there is NO override target, just look in the direction we are going.
		if(lookAtOverride == null)
		{
			// This check avoids calling LookRotation with a zero vector, for example before any
			// movement.
			if(dir.Flatten().normalized.magnitude > 0)
			{
				meshPivot.transform.rotation = Quaternion.LookRotation(dir.Flatten().normalized);
			}
		}
		// Otherwise, if we have a target, look at the target regardless of movement direction.
		else
		{
			meshPivot.transform.rotation = Quaternion.LookRotation((lookAtOverride.position - meshPivot.transform.position).normalized);
		}

		// Force the meshPivot to follow the body.
		meshPivot.transform.position = new Vector3(transform.position.x, meshPivot.position.y, transform.position.z);
	}

	void manageBottomPoint()
	{
		RaycastHit hit = new RaycastHit();
		if(Physics.Raycast(meshPivot.position, Vector3.down, out hit))
		{
			// If the ray hits nothing, the bottom point stays where it was.
			bottomPoint.transform.position = hit.point;
		}
	}

	Transform[] defaultPath;

	public void SetDefaultPath(Transform[] newDefault)
	{
		defaultPath = newDefault;
	}

	public void RevertToDefaultPath()
	{
		// Reverting always loops, whatever looping flag the default path had before.
		OverridePath(defaultPath, true);
	}

	public void OverridePath(Transform[] newPath, bool newLooping = true)
	{
		path = newPath;
		looping = newLooping;
		// Restarting at node 0 means a new route always begins at its first node.
		targetPathIndex = 0;
	}

	public void SetLookAtTarget(Transform newTarget)
	{
		lookAtOverride = newTarget;
	}

	public Vector3 GetMeshForward()
	{
		return meshPivot.transform.forward;
	}

	public void AddBobForce(Vector3 force)
	{
		meshPivot.AddForce(force);
	}

	public void UseTolerantTargetMode(bool tolerant)
	{
		useTolerantNodeHitDist = tolerant;
	}
}
