/*
 * A plug that seats itself into an outlet trigger while the player holds it, or holds its cord. A
 * coroutine makes the rigidbody kinematic and slides it along the outlet's up axis from 6 to 0.4
 * units below the outlet, matching its rotation. It then joins the plug to the outlet's Rigidbody
 * with a FixedJoint and drops the grab. When the joint breaks, the plug is marked unplugged, a
 * WhaleOutlet is freed and a 2 s cooldown starts.
 */
using UnityEngine;
using System.Collections;


public class ObjectPlug : ObjectBase {

	ParticleSystem				connect;
	public AudioClip			connectClip;
	public Transform			connectRig;

	[HideInInspector]
	public bool	    pluggedIn;
	bool		allowExtPlugIn;
	public AudioEvent	connectAudioEvent;
	public AudioEvent	disconnectAudioEvent;

	WhaleOutlet	outletRef;

	float		directionDot;
	Edelweiss.Coroutine.SafeCoroutine	plugInRoutine;
	
	Transform	targetTransform;
	float		plugLerp;
	Vector3		startPosition;
	Vector3		targetPosition;
	Quaternion	startRotation;
	Quaternion	targetRotation;

	bool		isActive;

	FixedJoint	plugJoint;
	float		plugCoolDown;

	protected override void Awake()
	{
		base.Awake();
	}

	void OnTriggerStay(Collider other)
	{
		// Any stay frame that fails this test counts the cooldown down, including while plugged
		// in; because the field starts at 0, the first stay frame only decrements it.
		if (!pluggedIn && plugCoolDown < 0)
		{
			directionDot = Vector3.Dot(other.transform.forward, myTransform.up);
			
			if (other.tag == "Outlet" && EagerMaster.instance.leashGrabbed)
			{
				// Plugging in needs this plug to be the held leash object, or external plug-in
				// enabled through SetExtPlugIn.
				if (EagerMaster.instance.leashGrabbed == this || allowExtPlugIn)
				{
					if (other.gameObject.GetComponent<WhaleOutlet>() != null)
					{
						outletRef = other.gameObject.GetComponent<WhaleOutlet>();
						// A WhaleOutlet is marked occupied so that a second plug cannot claim it;
						// any other outlet is not tracked.
						if (!outletRef.isPluggedIn && plugInRoutine == null)
						{
							plugInRoutine = GlobalCoroutineContainer.AddThread(plugIn(other.transform), this);
							pluggedIn = true;
							outletRef.isPluggedIn = true;
						}
					}
					else if (plugInRoutine == null)
					{
						plugInRoutine = GlobalCoroutineContainer.AddThread(plugIn(other.transform), this);
						pluggedIn = true;
						print("pluggingIn");
					}
				}
			}
		}
		else
		{
			plugCoolDown -= Time.deltaTime;
		}
	}

	public override void GrabInitialize()
	{
		base.GrabInitialize();
		if (plugJoint != null)
		{
			// Grabbing a plugged-in plug sets the joint's break limits to 200 so it can be pulled
			// free.
			plugJoint.breakForce = 200;
			plugJoint.breakTorque = 200;
			rb.isKinematic = false;
		}
	}

	void OnTriggerExit(Collider other)
	{	
		if (other.tag == "Outlet")
		{
		}
	}

	public Transform targetTransformReference
	{
		get { return targetTransform; }
	}

	//Coroutines
	IEnumerator plugIn(Transform target)
	{
		targetTransform = target;
		targetPosition = targetTransform.position;
		plugLerp = 0f;
		startPosition = rb.position;
		startRotation = rb.rotation;
		rb.isKinematic = true;

		// Advancing by 1.2 per second, the slide takes about 0.83 s; the yield comes first, so the
		// first move happens on the next frame.
		while (plugLerp < 1f)
		{
			yield return null;
			plugLerp = Mathf.Clamp01(plugLerp + Time.deltaTime * 1.2f);
			// The path is recomputed each frame from the outlet's current transform, so a moving
			// outlet is followed.
			targetPosition = Vector3.Lerp(targetTransform.position + targetTransform.up * -6f, targetTransform.position + targetTransform.up * -0.4f, plugLerp);
			rb.MovePosition(Vector3.Lerp(startPosition, targetPosition, plugLerp));
			rb.MoveRotation(Quaternion.Lerp(startRotation, targetTransform.rotation, plugLerp));
		}

		if (connectAudioEvent != null)
		{
			connectAudioEvent.Play();
		}

		// The handle is cleared so a later plug-in can start after the joint breaks.
		plugInRoutine = null;

		createJoint();

		// Releases the grab once the plug is seated.
		Manipulator.instance.Drop(true);

	}

	public void StartPlugIn(Transform target)
	{
		if (plugInRoutine == null)
		{
			plugInRoutine = GlobalCoroutineContainer.AddThread(plugIn(target), this);
			pluggedIn = true;
			print("pluggingIn");
		}
	}

	/// <summary>
	/// Reaches the same seated pose and joint at once, with no slide or connect sound and no grab
	/// release.
	/// </summary>
	public void PlugInImmediate(Transform target)
	{
		targetTransform = target;
		targetPosition = targetTransform.position;
		startPosition = rb.position;
		startRotation = rb.rotation;
		rb.isKinematic = true;
		
		if (target.gameObject.GetComponent<WhaleOutlet>() != null)
		{
			outletRef = target.gameObject.GetComponent<WhaleOutlet>();
			outletRef.isPluggedIn = true;
		}
		
		targetPosition = targetTransform.position + targetTransform.up * -0.4f;
		transform.position = targetPosition;
		transform.rotation = targetTransform.rotation;

		createJoint();					
		pluggedIn = true;
	}

	public FixedJoint PlugJointReference
	{
		get { return plugJoint; }
	}

	void createJoint()
	{
		plugJoint = myTransform.gameObject.AddComponent<FixedJoint>();
		// If the target has no Rigidbody, connectedBody is null and Unity fixes the joint to the
		// world.
		plugJoint.connectedBody = targetTransform.gameObject.GetComponent<Rigidbody>();
		rb.isKinematic = false;
	}

	/// <summary>
	/// Unity message sent when the FixedJoint breaks.
	/// </summary>
	void OnJointBreak()
	{
		pluggedIn = false;
		plugCoolDown = 2f;
		// Unity removes a broken joint, so the reference is cleared.
		plugJoint = null;

		if (outletRef != null)
		{
			outletRef.isPluggedIn = false;
		}

		if (disconnectAudioEvent)
		{
			disconnectAudioEvent.Play();
		}
	}

	public void SetExtPlugIn(bool p)
	{
		allowExtPlugIn = p;
	}

}
