/*
 * A three-position lever held by a HingeJoint spring, with idle at 0, on at -90 and off at 90.
 * While the lever is grabbed, a point in front of the controller is compared with the grab
 * location along z or y. A gap beyond ±1 moves the lever one state, plays the sound and any
 * sparks, and starts a 0.5 s delay.
 */
using UnityEngine;

public class ObjectPowerSwitch : ObjectBase {

	public HingeJoint		hinge;
	public JointSpring 		jointSpring;

	public enum leverState {on, idle, off}
	public	leverState		currentLeverState = leverState.idle;
	private enum leverType {horizontal, vertical}
	[SerializeField]
	private leverType		mLeverType = leverType.vertical;

	GvrAudioSource			switchSound;
	ParticleSystem			powerSparks;
	
	float grabForce;
	float leverDelay;

	Vector3 manipulatorTarget;

	protected override void Awake()
	{
		base.Awake();
		hinge = GetComponent<HingeJoint>();
		switchSound = GetComponent<GvrAudioSource>();
		powerSparks = GetComponentInChildren<ParticleSystem>();

		// Sets the spring target to 0 to match the idle default.
		MoveHandle(0);
	}

	public override void GrabInitialize()
	{
		base.GrabInitialize();
	}

	public void MoveHandle(float pos)
	{
		// JointSpring is a struct, so it is copied, changed and assigned back.
		jointSpring = hinge.spring;
		jointSpring.targetPosition = pos;
		hinge.spring = jointSpring;
	}

	public override void GrabUpdate()
	{
		base.GrabUpdate();
		// The target lies along the controller's forward at least 2 units away; multiplying by
		// Quaternion.identity leaves it unchanged.
		manipulatorTarget = (Quaternion.identity * 
		                    Manipulator.instance.transform.forward * 
		                    Mathf.Max(2, Manipulator.instance.grabTargetDistance)) + 
							Manipulator.instance.transform.position;

		if (mLeverType == leverType.horizontal)
		{
			// Target y 1.5 against grab y 0.2 gives 1.3, which is above 1, so idle moves to on.
			grabForce = manipulatorTarget.z - Manipulator.instance.grabLocation.z;
		}
		else
		{
			grabForce = manipulatorTarget.y - Manipulator.instance.grabLocation.y;
		}

		leverDelay -= Time.deltaTime;
		
		jointSpring = hinge.spring;
		
		// Only one step is taken per 0.5 s, so going from off to on passes through idle.
		if (leverDelay <= 0)
		{
			switch (currentLeverState)
			{
			case leverState.on:
				if (grabForce < -1)
				{
					leverDelay = 0.5f;
					jointSpring.targetPosition = 0;
					currentLeverState = leverState.idle;
					switchSound.Play();
					if (powerSparks != null)
					{
						powerSparks.Play();
					}
				}
				break;
			case leverState.idle:
				if (grabForce < -1)
				{
					leverDelay = 0.5f;
					jointSpring.targetPosition = 90;
					currentLeverState = leverState.off;
					switchSound.Play();
					if (powerSparks != null)
					{
						powerSparks.Play();
					}
				}
				else if (grabForce > 1)
				{
					leverDelay = 0.5f;
					jointSpring.targetPosition = -90;
					currentLeverState = leverState.on;
					switchSound.Play();
					if (powerSparks != null)
					{
						powerSparks.Play();
					}
				}
				break;
			case leverState.off:
				if (grabForce > 1)
				{
					leverDelay = 0.5f;
					jointSpring.targetPosition = 0;
					currentLeverState = leverState.idle;
					switchSound.Play();
					if (powerSparks != null)
					{
						powerSparks.Play();
					}
				}
				break;
			}
			
			hinge.spring = jointSpring;
		}
	}

	public override void GrabRelease()
	{
		base.GrabRelease();
	}
}
