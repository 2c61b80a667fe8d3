/*
 * Component holding a link's Rigidbody, broken flag and 0-to-1 percent.
 */
using UnityEngine;

public class ConveyorLink : MonoBehaviour
{
	public Rigidbody rb;

	public bool broken = false;

	[Range(0f, 1f)]
	public float percent = 0;

	private void Start()
	{
        // Overwrites any rb assigned in the Inspector.
        rb = GetComponent<Rigidbody>();
    }
}
