/*
 * Each frame moves toward the path object's transform at flockSpeed units per second and turns to
 * face it, so it trails a moving TransformFollow.
 */
using UnityEngine;

public class PathFollower : MonoBehaviour 
{
	public TransformFollow path;
	public float flockSpeed = 1.0f;

	// Private

	Transform pathTransform;
	Transform myTransform;
	
	
	void Start () 
	{
		pathTransform = path.transform;
		myTransform = transform;
	}
	
	void Update () 
	{


		myTransform.position = Vector3.MoveTowards(myTransform.position, pathTransform.position, flockSpeed * Time.deltaTime);
		myTransform.LookAt(pathTransform);

	}
}
