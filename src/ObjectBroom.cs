/*
 * Shrinks each object tagged Dirt while it stays in the broom's trigger, faster the quicker the
 * broom moves, and plays dust particles meanwhile. Dirt whose render bounds shrink under 0.4 m
 * across is deactivated.
 */
using UnityEngine;

public class ObjectBroom : ObjectBase {
	ParticleSystem dirt;
	public AudioClip broomSweeping;
	private float sweepAmount;
	private float velocity;
	private float sweepSatisfied = 0.5f;
	[HideInInspector]
	public bool broomCanSweep = true;
	ParticleSystem.EmissionModule em;
	Rigidbody r;

	protected override void Awake() {
		base.Awake ();
		dirt = transform.FindChild ("SoilSweep").GetComponentInChildren<ParticleSystem> ();
		em = dirt.emission;
		r = GetComponent<Rigidbody> ();
	}

	void OnTriggerStay(Collider other) {
		if (other.tag == "Dirt"){
			if (!dirt.isPlaying)
				dirt.Play();
		    // Holds the squared speed, not the speed.
		    velocity = r.velocity.sqrMagnitude;
		    if (!broomCanSweep)
		    	return;
			// Squared speed 4 gives t = 0.25, which TCVRLerp takes per 60 fps frame: about 0.4% per physics step.
			other.transform.localScale = Utility.TCVRLerp (other.transform.localScale, Vector3.zero, (0.25f * velocity) * 0.25f);
			if (other.GetComponent<Renderer>().bounds.size.magnitude < 0.4f){
				other.gameObject.SetActive(false);
				dirt.Stop();
			}
			// Emission follows squared speed, so 4 gives 40 particles per second.
			em.rate = velocity * 10;
		}
	}

	void OnTriggerExit(Collider other) {
		if (other.tag == "Dirt")
			dirt.Stop();
	}
}
