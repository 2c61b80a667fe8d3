using UnityEngine;

public class TransformShaker : MonoBehaviour 
{
	public bool usePosition = true;
	public bool useRotation = true;
	public Shaker position;
	public Shaker rotation;

	public bool useScale;
	public Shaker scale;

	private Vector3 initialPosition;
	private Quaternion initialRotation;
	private Vector3 initialScale;

	void Awake()
	{
				//resets any circular values to just give up and have 0 values or be constant if one or both of the values is 0.

		if (!usePosition) 
		{
			// Zeroing frequency also stops Update driving that channel, since it requires
			// frequency above zero.
			position.frequency = 0;
			position.amount = 0;
		}

		if (!useRotation) 
		{
			rotation.frequency = 0;
			rotation.amount = 0;
		}

		if (!useScale) 
		{
			scale.frequency = 0;
			scale.amount = 0;
		}

		// Shakes are offsets from this rest pose. Call SetInitialValues again after moving the
		// object, or it snaps back.
		SetInitialValues ();
	}

	public void SetInitialValues()
	{
		initialPosition = transform.localPosition;
		initialRotation = transform.localRotation;
		initialScale = transform.localScale;
	}

	void Update () 
	{
		// Update Position
		if (usePosition && position.frequency > 0)
		{
			position.Update(Time.deltaTime);
			transform.localPosition = initialPosition + position.Position;
		}

		// Update Rotation
		if (useRotation && rotation.frequency > 0) 
		{
			rotation.Update(Time.deltaTime);
			// Pre-multiplied, so the shake acts in the parent's axes.
			transform.localRotation = rotation.YawPitch * initialRotation;
		}

		// Update Scale.
		if (useScale && scale.frequency > 0) 
		{
			scale.Update(Time.deltaTime);
			transform.localScale = initialScale + scale.Scalar * Vector3.one;
		}
	}

	public void Reshake()
	{
		position.Reset();
		rotation.Reset();
		scale.Reset();
	}
}
