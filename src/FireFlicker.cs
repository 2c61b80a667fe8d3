/*
 * Flickers a point light each frame with Perlin noise sampled along time, so intensity moves
 * between about 60% and 90% of its base and range between about 80% and 100%.
 */
using UnityEngine;

public class FireFlicker : MonoBehaviour 
{
	public float baseIntensity;
	public float baseRange;

	VVR_Point point;

	void Start () 
	{
		point = GetComponent<VVR_Point>();
	}

	void Update ()
	{
		point.intensity = baseIntensity * .6f + ( baseIntensity * .3f ) * Mathf.PerlinNoise( Time.time * 8, 0 );
		point.range = baseRange * .8f + ( baseRange * .2f ) * Mathf.PerlinNoise( Time.time * 5, 0 );
	}
}
