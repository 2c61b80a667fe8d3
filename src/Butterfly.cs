/*
 * Makes an object flutter around the spot where it starts. A coroutine started in Start picks a
 * new random destination within moveRadius of that spot every newSpotMin to newSpotMax seconds.
 * Update, throttled by flapTimer to run at most once per flapCount seconds, swings both wings
 * between their forward and back poses and eases position toward the current destination and
 * rotation toward a fresh random rotation.
 */
using UnityEngine;
using System.Collections;

public class Butterfly : MonoBehaviour
{
	public GameObject leftWing, rightWing;
	public Transform rotForwardLeft, rotBackLeft, rotForwardRight, rotBackRight;
	Vector3 destination;
	Vector3 originalPos;
	public float rotSpeed;
	float lp;
	public float moveSpeed = 1.0f;
	public float flapSpeed = 15.0f;
	public float moveRadius = 1.0f;
	public float newSpotMin = 0.25f;
	public float newSpotMax = 0.5f;
	private float flapCount = 0.02f;
	private float flapTimer;

	// Use this for initialization
	void Start ()
	{
		originalPos = transform.position;
		StartCoroutine(NewDestination());
	}

	// Update is called once per frame
	void Update ()
	{
		flapTimer += Time.deltaTime;
		if (flapTimer > flapCount) {
			flapTimer = 0;
			// Maps the sine from -1..1 to a 0..1 blend factor: -1 gives the forward poses and 1
			// gives the back poses.
			lp = (Mathf.Sin (Time.time * flapSpeed) + 1f) * 0.5f;
			leftWing.transform.rotation = Quaternion.Lerp (rotForwardLeft.rotation, rotBackLeft.rotation, lp);
			rightWing.transform.rotation = Quaternion.Lerp (rotForwardRight.rotation, rotBackRight.rotation, lp);

			transform.position = Utility.TCVRLerp(transform.position,destination,moveSpeed);
			transform.rotation = Utility.TCVRLerp(transform.rotation,Random.rotation,rotSpeed);
		}
	}

	IEnumerator NewDestination ()
	{
		while (true) {
			destination = Random.insideUnitSphere * moveRadius + originalPos;
			yield return new WaitForSeconds (Random.Range(newSpotMin,newSpotMax));
		}
	}
}
