/*
 * Pushes a loose tumbleweed with random wind gusts every frame unless it is held, and respawns it
 * if it drifts far from the origin.
 */
using UnityEngine;

public class ObjectTumbleweed : ObjectBase 
{
	Vector3 windForce = new Vector3(0.5f,0,0.5f);
	float gustInterval = 0.5f;
	float deltaTime;
	bool beingHeld;
	
	protected override void Awake()
	{
		base.Awake();
		rb = GetComponent<Rigidbody>();
		// The centre of mass is lowered by 0.05 along y.
		rb.centerOfMass = new Vector3(rb.centerOfMass.x,rb.centerOfMass.y-0.05f,rb.centerOfMass.z);
	}
	
	void Update ()
	{
		if (beingHeld)
		{
			return;
		}

		deltaTime+=Time.deltaTime;
		rb.AddForceAtPosition(windForce * Time.deltaTime, transform.position);
		if (deltaTime > gustInterval)
		{
			// The wind is negated, so x falls in -70..-5 and z in -50..-5; at height 2, y falls in
			// -140..50.
			windForce = -1*new Vector3(Random.Range(5f, 70f),Random.Range (-50f,160f-transform.position.y*10),Random.Range(5f,50f));
			gustInterval = Random.Range(0.3f,1f);
			deltaTime = 0;
		}
		// A sqrMagnitude above 5000 means about 70.7 units from the origin.
		if (transform.position.sqrMagnitude > 5000)
		{
			transform.position = new Vector3(Random.Range(30f,50f),2f,Random.Range(-25f,50f));
		}
	}
	
	public override void GrabInitialize()
	{
		beingHeld = true;
		base.GrabInitialize();
	}
	
	public override void GrabRelease()
	{
		base.GrabRelease();
		beingHeld = false;
	}
}
