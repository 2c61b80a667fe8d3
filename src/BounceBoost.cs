/*
 * Launches this rigidbody when it hits an ObjectBase whose body is heavier than 100. It gets an
 * impulse of 100 times the relative velocity, plus an upward impulse of 50 times that speed.
 */
using UnityEngine;

public class BounceBoost : MonoBehaviour
{
	Rigidbody myRB;
	ObjectBase bounceBase;

	// Use this for initialization
	void Start ()
	{
		myRB = GetComponent<Rigidbody>();
	}

	
	void OnCollisionEnter(Collision collision)
	{
		bounceBase = collision.collider.transform.GetComponent<ObjectBase>();
		if(bounceBase != null && bounceBase.rb != null && bounceBase.rb.mass > 100)
		{
			myRB.AddForce(collision.relativeVelocity * 100f, ForceMode.Impulse);
			myRB.AddForce(collision.relativeVelocity.magnitude * Vector3.up * 50.0f, ForceMode.Impulse);
		}
	}
}
