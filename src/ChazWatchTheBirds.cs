/*
 * Each time the object is enabled, passes birdToWatch to the ChazController's EyeLookAt.
 */
using UnityEngine;

public class ChazWatchTheBirds : MonoBehaviour
{
	private ChazController chaz;
	public Transform birdToWatch;

	// Use this for initialization
	void Start ()
	{
	}

	void OnEnable ()
	{
		chaz = gameObject.GetComponent<ChazController> ();
		chaz.EyeLookAt (birdToWatch);
	}
}
