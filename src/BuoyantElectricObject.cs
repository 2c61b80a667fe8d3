using UnityEngine;

public class BuoyantElectricObject : BuoyantObject
{
	[SerializeField] protected GvrAudioSource brokenNoise;
	[SerializeField] protected GameObject friedParticle;

	protected GvrAudioSource[] allAudio;

	protected override void Awake()
	{
		base.Awake();
		allAudio = GetComponents<GvrAudioSource>();
	}

	/// <summary>
	/// Set the wate level that will determine the floating
	/// level of the object.
	/// </summary>
	/// <param name="set">The water this object will bob on.</param>
	public override void SetWater(SunsetWater set)
	{
		// Reset the velocity to prevent weird launching.
		mRigidBody.velocity = Vector3.zero;
		// Every audio source on the object stops, then the splash plays again and the broken noise
		// starts.
		mRigidBody.AddForce( Vector3.up * 5f );

		// Set the flags.
		floating = true;
		water = set;
		mRigidBody.useGravity = false;

		// Unlike the base class, this always floats, even when buoyencyForce is 0.
		for ( int i = 0; i < allAudio.Length; ++i )
		{
			allAudio[ i ].Stop();
		}

		// Play the spashing.
		splashSound.Play();

		// Play breaking noise.
		if ( brokenNoise != null && !brokenNoise.isPlaying )
		{
			brokenNoise.Play();
		}

		// Add blackening mesh.
		if ( friedParticle != null && !friedParticle.activeInHierarchy )
		{
			friedParticle.SetActive( true );
		}
	}
}
