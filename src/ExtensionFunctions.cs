using UnityEngine;

public static class ExtensionFunctions
{
	/// <summary>
	/// The vector with its height dropped (y = 0), for directions and distances along the ground.
	/// </summary>
	public static Vector3 Flatten(this Vector3 v)
	{
		return new Vector3(v.x, 0f, v.z);
	}
}
