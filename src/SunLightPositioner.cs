using UnityEngine;

public class SunLightPositioner : MonoBehaviour {
	public GameObject sun;
	
	// Update is called once per frame
	void Update () {
		// Keeps the light half a sun-width above the sun's centre, using scale x as the diameter.
		transform.position = sun.transform.position + Vector3.up * sun.transform.localScale.x * 0.5f;
	}
}
