/*
 * Property attribute that stores a magnitude for property drawers, 1 by default.
 */
using UnityEngine;

public class VectorMagnitudeAttribute : PropertyAttribute
{
	public float Magnitude { get; protected set; }

	public VectorMagnitudeAttribute() : this(1.0f) { }
	public VectorMagnitudeAttribute(float magnitude) { this.Magnitude = magnitude; }
}
