/*
 * A pinwheel that spins with audio loudness while free and with smoothed grab speed while held,
 * and that turns every frame to face the camera about the vertical axis.
 */
using UnityEngine;

public class ObjectPinwheel : ObjectBase
{
	private float wheeTime;
	
	[SerializeField]
	private RotateObject rotator;
	
	[SerializeField]
	private AudioSourceLoudness asl;
	
	Vector3			lookSwivel;
	Vector3			rotationSpeed;
	Vector3 		targetPosition;

	[HideInInspector]
	public float rbVelMag;

	protected override void Awake()
	{
		base.Awake();
	}

	void Update () 
	{	
		if (!isGrabbed)
		{
			rotator.rotation.z = 5000 * asl.lerpLoudness;
		}
		
		// The target keeps the pinwheel's own height, so LookAt only yaws it toward the camera.
		targetPosition = new Vector3(EagerMaster.instance.mainCamera.transform.position.x, transform.position.y, EagerMaster.instance.mainCamera.transform.position.z);
		transform.LookAt(targetPosition);
	}

	public override void GrabUpdate()
	{
		base.GrabUpdate();
		// Exponential moving average of squared speed with a weight of 0.01 per call; a steady
		// sqrMagnitude of 4 drifts toward 4, giving a spin of 200, and the 1200 clamp is reached
		// at an average of 24.
		rbVelMag = 0.99f * rbVelMag + 0.01f * rb.velocity.sqrMagnitude;
		rotator.rotation.z = Mathf.Clamp(50f * rbVelMag, 0f, 1200f);


		if (wheeTime > 1.6f)
		{
			Satisfaction();
		}
	}

	public override void GrabInitialize()
	{
		base.GrabInitialize();
		Manipulator.instance.orientDuringGrab = true;
		Manipulator.instance.heldHighVector = new Vector3(0, 0.1f, 0);
	}
	
	public override void GrabRelease()
	{
		// The spin is zeroed before base release so the free-state Update takes over from rest.
		rotator.rotation = Vector3.zero;		
		base.GrabRelease();
	}

	public override void OnHoverEnter()
	{
		base.OnHoverEnter();
		// The flag is set only when a JobGarden instance exists.
		if (JobGarden.instance)
		{
			JobGarden.instance.hasHoveredOver = true;
		}
	}
}
