using UnityEngine;

public class CageEnforcer : MonoBehaviour
{
	public Transform headsetTransform;
	public Collider cageCollider; 

	// Update is called once per frame
	void Update ()
	{
		// Checks an axis-aligned box, so a rotated cage is tested against its larger world bounds.
		if(!cageCollider.bounds.Contains(headsetTransform.position))
		{
			// Snaps the headset to the box centre at once instead of clamping it to the edge.
			headsetTransform.position = cageCollider.bounds.center;
		}
	}
}
