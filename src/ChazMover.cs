/*
 * Pushes this rigidbody toward the target's horizontal position at a fixed height of 2. If no
 * target is assigned, it uses the cursor reticle instead.
 */
using UnityEngine;

public class ChazMover : MonoBehaviour
{
	Rigidbody rb;
	public Transform targetTransform;
	Vector3 targetPosition;
	public float moveForce = 1.0f;

	// Use this for initialization
	void Start ()
	{
		rb = GetComponent<Rigidbody>();
		if(targetTransform == null)
			targetTransform = CursorReticle.instance.cursorTransform;
	}
	
	// Update is called once per frame
	void Update ()
	{
		targetPosition = new Vector3(targetTransform.position.x, 2.0f, targetTransform.position.z);
		// Pushing stops within 1.2 units, so the body settles near the target instead of being
		// forced onto it.
		if(Vector3.Distance(rb.position, targetPosition) > 1.2f)
		{
			rb.AddForce((targetPosition - rb.position).normalized * Time.deltaTime * moveForce);
		}
	}
}
