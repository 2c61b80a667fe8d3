using UnityEngine;
using System.Collections.Generic;

[RequireComponent( typeof(GvrAudioSource) )]
[RequireComponent( typeof(ObjectBase) )]
public class BuoyantObject : MonoBehaviour
{
	public Rigidbody mRigidBody { get; private set; }
	ObjectBase objBase;
	[SerializeField] protected GvrAudioSource splashSound;
	public float distanceFromWater;

	/// <summary>
	/// The maximum magnitude the object is allowed while floating.
	/// This prevents it from being launched when surfacing from
	/// the water.
	/// </summary>
	public float maxMagnitude = .5f;
	/// <summary>
	/// The force acting on the object when it is floating.
	/// </summary>
	public float buoyencyForce = .15f;

	/// <summary> The water it is currently in (if in any water). </summary>
	protected SunsetWater water = null;
	public bool floating = false;

	protected virtual void Awake()
	{
		mRigidBody = GetComponent<Rigidbody>();
		objBase = GetComponent<ObjectBase>();
		if ( splashSound == null )
		{
			splashSound = GetComponent<GvrAudioSource>();
		}
	}

	void FixedUpdate()
	{
		if ( water != null )
		{
			// Stays at its last value once the object leaves the water.
			distanceFromWater = transform.position.y - water.transform.position.y;
		}

		if ( objBase.isGrabbed && floating )
		{
			LeaveWater();
		}

		// Rising more than 0.2 above the water surface releases the object.
		if ( distanceFromWater > .2 && floating )
		{
			LeaveWater();
		}

		addBuoyencyForce();
	}

	private void addBuoyencyForce()
	{
		if ( floating && water != null )
		{
			float newLevel = transform.position.y - water.transform.position.y;
			// Below -0.1 the force pushes up; otherwise it pulls down by the same amount, so the
			// object bobs around that level.
			if ( newLevel < -.1f )
			{
				mRigidBody.AddForce( -( Physics.gravity * buoyencyForce ) ); 
			}
			else
			{
				mRigidBody.AddForce( ( Physics.gravity * buoyencyForce ) ); 
			}
			// Caps the speed so surfacing can't launch the object.
			mRigidBody.velocity = Vector3.ClampMagnitude( mRigidBody.velocity, maxMagnitude );
		}
	}

	/// <summary>
	/// Set the wate level that will determine the floating
	/// level of the object.
	/// </summary>
	/// <param name="set">The water this object will bob on.</param>
	public virtual void SetWater( SunsetWater set )
	{
		// A zero force leaves the object sinking normally, but the splash still plays.
		if ( buoyencyForce != 0 )
		{
			// Reset the velocity to prevent weird launching.
			mRigidBody.velocity = Vector3.zero;
			mRigidBody.AddForce( Vector3.up * 5f );

			// Set the flags.
			floating = true;
			water = set;
			mRigidBody.useGravity = false;
		}

		// Play the spashing.
		splashSound.Play();
	}	

	/// <summary>
	/// Removes this object from the water.
	/// </summary>
	public void LeaveWater()
	{
		// Set the flags.
		floating = false;
		mRigidBody.useGravity = true;

		// Also removes this object from the water's list; floating must be true here or water is
		// null.
		water.floatingObjects.Remove( this );

		water = null;
	}
}
