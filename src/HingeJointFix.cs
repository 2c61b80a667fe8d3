using UnityEngine;

/// <summary>
/// Keeps a hinge where it was set up. The engine rebuilds a joint's rest frame from the body's
/// current pose whenever the object is re-activated, so the body is put back in its initial pose
/// while inactive and returned to where it was on the next frame. ResetToInitialValues puts the
/// body and the joint settings back as they were at the start.
/// </summary>
public class HingeJointFix : MonoBehaviour
{
	private HingeJoint joint;
	private Rigidbody body;

	private Vector3 initialLocalPosition;
	private Quaternion initialLocalRotation;
	private bool hasSettings;
	private JointSpring initialSpring;
	private JointLimits initialLimits;
	private bool initialUseSpring;
	private bool initialUseLimits;

	private bool restorePose;
	private Vector3 disabledLocalPosition;
	private Quaternion disabledLocalRotation;

	private void Awake()
	{
		// The newest hinge is the one this fix was added for; an older one may still await destruction.
		HingeJoint[] joints = GetComponents<HingeJoint>();
		joint = joints.Length > 0 ? joints[joints.Length - 1] : null;
		body = GetComponent<Rigidbody>();
		initialLocalPosition = transform.localPosition;
		initialLocalRotation = transform.localRotation;
	}

	// Settings are read in Start because a hinge added by code is configured after this is added.
	private void Start()
	{
		recordSettings();
	}

	private void OnDisable()
	{
		// Only a deactivated object has its joint rebuilt; a disabled or destroyed fix leaves the pose.
		if (joint == null || gameObject.activeInHierarchy)
		{
			return;
		}
		disabledLocalPosition = transform.localPosition;
		disabledLocalRotation = transform.localRotation;
		transform.localPosition = initialLocalPosition;
		transform.localRotation = initialLocalRotation;
		restorePose = true;
	}

	private void Update()
	{
		if (joint == null)
		{
			// Its hinge was destroyed (a replacement gets its own fix).
			Destroy(this);
			return;
		}
		if (restorePose)
		{
			restorePose = false;
			transform.localPosition = disabledLocalPosition;
			transform.localRotation = disabledLocalRotation;
		}
	}

	public void ResetToInitialValues()
	{
		recordSettings();
		restorePose = false;
		transform.localPosition = initialLocalPosition;
		transform.localRotation = initialLocalRotation;
		if (body != null && !body.isKinematic)
		{
			body.velocity = Vector3.zero;
			body.angularVelocity = Vector3.zero;
		}
		if (joint != null)
		{
			joint.spring = initialSpring;
			joint.limits = initialLimits;
			joint.useSpring = initialUseSpring;
			joint.useLimits = initialUseLimits;
		}
	}

	private void recordSettings()
	{
		if (hasSettings || joint == null)
		{
			return;
		}
		hasSettings = true;
		initialSpring = joint.spring;
		initialLimits = joint.limits;
		initialUseSpring = joint.useSpring;
		initialUseLimits = joint.useLimits;
	}
}
