using UnityEngine;

/// <summary>
/// Marks an AnimationCurve field with the range its curve is drawn and edited in (x is time, y is
/// value); without arguments the range is 0..1 on both axes.
/// </summary>
public class CurveRangeAttribute : PropertyAttribute
{
	public readonly float xMin;
	public readonly float xMax;
	public readonly float yMin;
	public readonly float yMax;

	public CurveRangeAttribute() : this(0f, 1f, 0f, 1f)
	{
	}

	public CurveRangeAttribute(float xMin, float xMax, float yMin, float yMax)
	{
		this.xMin = xMin;
		this.xMax = xMax;
		this.yMin = yMin;
		this.yMax = yMax;
	}
}
