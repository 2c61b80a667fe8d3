/*
 * Moves the object along one local axis in a repeating loop while bobbing it up and down. Start
 * records the starting local position. Each Update advances a phase t between 0 and 1 and maps it
 * through traversalCurve onto the span from startPos to endPos. It also adds a sine bounce to the
 * starting height.
 */
using UnityEngine;

public class BackstageHighBoyAnimation : MonoBehaviour
{
	Transform myTransform; 
	Vector3 initialLocalPos; 

	public AnimationCurve traversalCurve;
	public float t;
	public float speed = 1.0f;
	public float bounceSpeed = 1.0f;
	public float bounceOffset = 1.0f; 
	public float bounceMagnitude = 1.0f; 

	public bool zAxis = true; 
	public float startPos = -200f; 
	public float endPos = 200f; 

	// Use this for initialization
	void Start ()
	{
		myTransform = transform;
		initialLocalPos = myTransform.localPosition; 
	}
	
	// Update is called once per frame
	void Update ()
	{
		t += Time.deltaTime * speed; 
		// Wraps the phase back into range. With speed 1 and t at 0.98, a 0.05 s frame gives 1.03,
		// which becomes 0.03, so the traversal starts over.
		while(t > 1.0f)
			t--; 

		if(zAxis)
		{
			myTransform.localPosition = new Vector3 (
				initialLocalPos.x, 
				initialLocalPos.y + Mathf.Sin (Time.time * bounceSpeed + t * bounceOffset) * bounceMagnitude,
				startPos + traversalCurve.Evaluate (t) * (endPos - startPos));
		}
		else
		{
			myTransform.localPosition = new Vector3 (
				startPos + traversalCurve.Evaluate (t) * (endPos - startPos),
				initialLocalPos.y + Mathf.Sin (Time.time * bounceSpeed + t * bounceOffset) * bounceMagnitude, 
				initialLocalPos.z);
		}
	}
}
