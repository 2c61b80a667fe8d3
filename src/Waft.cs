/*
 * Moves a wind trail along windVector with a per-axis wave scaled by curviness. Once lifeSpan has
 * passed, it thins the trail and then destroys the object.
 */
using UnityEngine;

public class Waft : MonoBehaviour {

	[HideInInspector]
	public float timeOffset;
	private float startTime;
	[HideInInspector]
	public float lifeSpan;

	[HideInInspector]
	public Vector3 windVector = new Vector3(0f,0f,1f);
	[HideInInspector]
	public Vector3 curviness = new Vector3(0f,0f,0f);

	private TrailRenderer windRenderer;


	// Use this for initialization
	void Start () {
		startTime = Time.time;
		windRenderer = GetComponent<TrailRenderer>();
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 move = new Vector3(windVector.x + Mathf.Cos(Time.time - startTime + timeOffset) * curviness.x,
		                           windVector.y + Mathf.Sin(Time.time - startTime + timeOffset) * curviness.y,
		                           windVector.z + Mathf.Sin(Time.time - startTime + timeOffset) * curviness.z);
		transform.Translate(move * Time.deltaTime);

		if (Time.time - startTime >= lifeSpan) {
			// Shrinking is per frame, not per second: a start width of 0.05 lasts about 50 frames
			// before the object is destroyed.
			windRenderer.time-=.02f;
			windRenderer.startWidth-=.001f;
			if (windRenderer.startWidth < .001f || windRenderer.time < .02f) {
				Destroy (gameObject);
			}
		}
	}
}
