/*
 * Pairs two reflectors: the grabbed one becomes the controller, copies its local position and
 * rotation onto the partner each frame, and makes the partner kinematic; both start as
 * controllers.
 */
using UnityEngine;

public class ObjectReflector : ObjectBase
{
	public	ObjectReflector	reflectObject;

	bool controller = true;

	public override void GrabInitialize()
	{
		base.GrabInitialize();
		SetReflector(true);
	}

	void Update ()
	{
		if (controller)
		{
			// Local values are copied, so the two match relative to their own parents.
			reflectObject.transform.localPosition = transform.localPosition;
			reflectObject.transform.localRotation = transform.localRotation;
		}
	}

	void SetReflector(bool master)
	{
		if (master)
		{
			controller = true;
			reflectObject.controller = false;
			rb.isKinematic = false;
			reflectObject.rb.isKinematic = true;
		}
	}
}
