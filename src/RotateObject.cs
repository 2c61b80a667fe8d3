using UnityEngine;

/// <summary>
/// Spins this transform about its own axes; rotation is in degrees per second per axis.
/// </summary>
public class RotateObject : MonoBehaviour
{
	public Vector3 rotation;

	private void Update()
	{
		transform.Rotate(rotation * Time.deltaTime);
	}
}
