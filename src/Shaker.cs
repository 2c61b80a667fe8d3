using UnityEngine;

/// <summary>
/// Smooth random shake from Perlin noise. frequency is how fast the noise is travelled (about
/// wobbles per second) and amount its size: units for Position and Scalar, degrees for YawPitch.
/// </summary>
[System.Serializable]
public class Shaker
{
	public float amount;
	public float frequency;

	private float time;
	private float seed = -1f;

	/// <summary>
	/// Each channel reads its own noise row, so the axes move independently.
	/// </summary>
	private float noise(int channel)
	{
		if (seed < 0f)
		{
			seed = Random.Range(0f, 1000f);
		}
		return Mathf.PerlinNoise(seed + channel * 31.7f, time) * 2f - 1f;
	}

	public void Update(float deltaTime)
	{
		time += deltaTime * frequency;
	}

	/// <summary>
	/// Starts a new, different shake pattern from its beginning.
	/// </summary>
	public void Reset()
	{
		time = 0f;
		seed = Random.Range(0f, 1000f);
	}

	public Vector3 Position
	{
		get { return new Vector3(noise(0), noise(1), noise(2)) * amount; }
	}

	public Quaternion YawPitch
	{
		get { return Quaternion.Euler(noise(3) * amount, noise(4) * amount, 0f); }
	}

	public float Scalar
	{
		get { return noise(5) * amount; }
	}
}
