/*
 * Drives a wind spawner from this object's spin around z. Faster spin gives faster, denser and
 * shorter-lived wind, with curviness moving toward the gust setting.
 */
using UnityEngine;


public class WindController : MonoBehaviour {

    public WindWakerWindSpawner myGenerator;
    public Vector3 calmCurvinessAmount = new Vector3(0.5f, 1.5f, 1.5f);
    public Vector3 gustCurvinessAmount = new Vector3(0.5f, 4f, 1f);

    private Rigidbody propellers;
    private float activeGustForce;


	// Use this for initialization
	void Start () {
        propellers = gameObject.GetComponent<Rigidbody>();

	}
	
	// Update is called once per frame
	void Update () {
        // Lerp clamps its factor to 0..1, so any spin of 1 rad/s or more in either direction gives
        // full gust.
        activeGustForce = Mathf.Abs(propellers.angularVelocity.z / 1f);
        myGenerator._windVector = new Vector3(0,0, propellers.angularVelocity.z + 0.2f);

        lerpActiveGustForce();
	}

    void lerpActiveGustForce() {
        // Example: spin 0.5 gives speeds 3 to 16, lifespan up to 4.25, spawn gaps 0.105 to 0.55
        // and asynchronicity 1.25.
        myGenerator._windSpeedMin = Mathf.Lerp(1, 5, activeGustForce);
        myGenerator._windSpeedMax = Mathf.Lerp(7, 25, activeGustForce);

        myGenerator.lifespanMin = Mathf.Lerp(0.75f, 0.75f, activeGustForce);
        myGenerator.lifespanMax = Mathf.Lerp(5, 3.5f, activeGustForce);

        myGenerator.spawnTimeRangeSecondsMin = Mathf.Lerp(0.2f, 0.01f, activeGustForce);
        myGenerator.spawnTimeRangeSecondsMax = Mathf.Lerp(1f, 0.1f, activeGustForce);

        myGenerator.asynchronicity = Mathf.Lerp(2f, 0.5f, activeGustForce);

        myGenerator.curvinessMax = Vector3.Lerp(calmCurvinessAmount, gustCurvinessAmount, activeGustForce);
    }
}
