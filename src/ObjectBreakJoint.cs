/*
 * Grabbing runs the usual grab setup, then removes any FixedJoint, freeing the object.
 */
using UnityEngine;

public class ObjectBreakJoint : ObjectBase {

	public override void GrabInitialize() {

		base.GrabInitialize ();
		if (GetComponent<FixedJoint> ()) {
			Destroy (GetComponent<FixedJoint> ());
		}
	}
}
