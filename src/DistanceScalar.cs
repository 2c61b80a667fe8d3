/*
 * Scales the object uniformly each frame according to its distance from a reference point, falling
 * back to the main camera's transform when none is set. The distance is clamped to the min and
 * max, remapped so the nearest distance gives 1 and the farthest gives 0, shaped by the curve,
 * then remapped into the min to max scale range.
 */
using UnityEngine;

public class DistanceScalar : MonoBehaviour
{
	public Transform referencePoint;

	public float minScale;
	public float maxScale;

	public float minDistance;
	public float maxDistance;

	[CurveRange( 0, 1, 0, 1 )]
	public AnimationCurve scalar;

	float currDistance;
	float currScale;

	void Start()
	{
		if ( referencePoint == null )
		{
			referencePoint = Camera.main.transform;
		}
	}

	// Update is called once per frame
	void Update()
	{
		if ( referencePoint == null )
		{
			referencePoint = Camera.main.transform;
		}

		currDistance = Mathf.Clamp( Vector3.Distance( transform.position, referencePoint.position ), minDistance, maxDistance );

		// For example, with distances 2 to 10, a distance of 4 remaps to 0.75; with a linear curve
		// and scales 1 to 3 the scale becomes 2.5.
		currScale = MapValue( scalar.Evaluate( MapValue( currDistance, minDistance, maxDistance, 1, 0 ) ), 0, 1, minScale, maxScale );

		transform.localScale = new Vector3( currScale, currScale, currScale );
	}

	/// <summary>
	/// Linear remap of oldVal from one range into another; values outside the old range are
	/// extrapolated, not clamped.
	/// </summary>
	public float MapValue( float oldVal, float oldMin, float oldMax, float newMin, float newMax )
	{
		return ( oldVal - oldMin ) * ( newMax - newMin ) / ( oldMax - oldMin ) + newMin;
	}
}
