/*
 * Drives a ball from the position of the chazBeetle head. Each frame, the direction from the
 * ball's center to the head sets the controller's ground point and up vector, and pushes the ball
 * along that direction's horizontal part. When startOff is set, Awake makes the ball and
 * controller bodies kinematic, hides the controller and disables this component, so Update does
 * nothing until it is enabled again. The public setters toggle kinematics later.
 */
using UnityEngine;

public class BeetleBall : MonoBehaviour
{
	public ChazController chazBeetle; 
	public Transform beetleBallCenter;
	public Rigidbody beetleBallRB;
	public float maxForce = 100.0f; 
	public bool startOff = true; 

	Transform chazHeadTransform; 
	Vector3 chazJoystickVector;
	Vector3 chazJoystickFlat;

	void Awake()
	{
		if(startOff)
		{
			SetObjectsKinematic(beetleBallRB.gameObject, true);
			SetObjectsKinematic(chazBeetle.gameObject, true);
			chazBeetle.gameObject.SetActive(false);
			this.enabled = false; 
		}
	}

	// Use this for initialization
	void Start ()
	{
		chazHeadTransform = chazBeetle.head.transform;	
	}
	
	// Update is called once per frame
	void Update ()
	{
		MoveBall();
	}


	void MoveBall()
	{
		//	Ball Movement
		chazJoystickVector = Vector3.Normalize(chazHeadTransform.position - beetleBallCenter.position);
		// Puts the ground point 2.125 units out from the ball center along the head direction.
		chazBeetle.groundOrigin = beetleBallCenter.position + chazJoystickVector * 2.125f;
		chazBeetle.groundUp = chazJoystickVector;
		if(maxForce > 0)
		{
			// Dropping y means a head straight above the center gives a zero vector and no push.
			chazJoystickFlat = new Vector3(chazJoystickVector.x, 0, chazJoystickVector.z);
			beetleBallRB.AddForce(chazJoystickFlat * maxForce);
		}
	}

	void SetObjectsKinematic(GameObject parent, bool toKinematic)
	{
		Rigidbody[] rbs = parent.GetComponentsInChildren<Rigidbody>();
		foreach(Rigidbody rb in rbs)
		{
			rb.isKinematic = toKinematic;
			// Velocity is zeroed on every body in the hierarchy, whether kinematics are being
			// turned on or off.
			rb.velocity = Vector3.zero;
		}
	}


	public void SetBallKinematic(bool toKinematic)
	{
		SetObjectsKinematic(beetleBallRB.gameObject, toKinematic);
	}

	public void SetChazKinematic(bool toKinematic)
	{
		SetObjectsKinematic(chazBeetle.gameObject, toKinematic);
	}

}
