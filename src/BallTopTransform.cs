using UnityEngine;

/// <summary>
/// Follows the ball each frame, raised by verticalOffset in world units.
/// </summary>
public class BallTopTransform : MonoBehaviour
{
	public Transform ballTransform;
	public float verticalOffset = 0;

	private Transform myTransform;

	void Awake ()
	{
	
	}

	// Use this for initialization
	void Start ()
	{
		myTransform = transform;
		myTransform.position = ballTransform.position + Vector3.up * verticalOffset;
	}
	
	// Update is called once per frame
	void Update ()
	{
		myTransform.position = ballTransform.position + Vector3.up * verticalOffset;	
	}
}
