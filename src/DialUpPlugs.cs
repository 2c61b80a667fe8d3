using Edelweiss.Coroutine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DialUpPlugs : MonoBehaviour
{
	public AudioClip plugSound;
	public ParticleSystem plugParticles;
	public VVR_STAMPER_23_PLUGS levelScript;
	GameObject cable;
	bool pluggedIn;

	void OnTriggerEnter(Collider other)
	{
		// Only a collider under a SpringJoint counts as a cable; pluggedIn makes this happen once
		// only.
		if (!pluggedIn && other.GetComponentInParent<SpringJoint>())
		{
			cable = other.transform.parent.gameObject;
			this.AddThread(this.PlugInCord());
		}
	}

	private IEnumerator PlugInCord()
    {
		//Drop the cable
		Manipulator.instance.Drop(true);
		//Set pluggedIn to true to prevent it happening again
		pluggedIn = true;
		//Play the particles
		plugParticles.Play(true);
		//Play sound clip
		AudioSource.PlayClipAtPoint(plugSound, this.transform.position);
		//Disable gravity on the cable
		cable.GetComponentInParent<Rigidbody>().isKinematic = true;

		levelScript.PluggedIn();

		// Drives the kinematic cable along its forward axis at 5 units/s until it is at height 0.6
		// or lower.
		while (cable.transform.position.y > .6f)
        {
			cable.transform.position += cable.transform.forward * 5f * Time.deltaTime;
			yield return null;
        }

		yield return null;
	}
}
