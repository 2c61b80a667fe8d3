/*
 * Raises rigidbody drag to 0.5 while the planet is held and restores the earlier drag on release.
 */
using UnityEngine;

public class ObjectPlanet : ObjectBase
{

	private float oldDrag;

	public override void GrabInitialize()
	{
		base.GrabInitialize();
		oldDrag = rb.drag;
		rb.drag = 0.5f;
	}

	public override void GrabRelease()
	{
		base.GrabRelease();
		rb.drag = oldDrag;
	}

}
