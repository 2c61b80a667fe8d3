using UnityEngine;

/// <summary>
/// Bobs the prop around its starting height by up to height units.
/// </summary>
public class BackstagePistonAnimation : MonoBehaviour
{
	Transform myTransform; 
	Vector3 initialLocalPos; 

	public float speed = 1.0f; 
	public float height = 5.0f; 

	// Use this for initialization
	void Start ()
	{
		myTransform = transform;
		initialLocalPos = myTransform.localPosition; 
	}
	
	// Update is called once per frame
	void Update ()
	{
		myTransform.localPosition = 
			new Vector3 (initialLocalPos.x, initialLocalPos.y + Mathf.Sin (Time.time * speed) * height, initialLocalPos.z);  
	}
}
