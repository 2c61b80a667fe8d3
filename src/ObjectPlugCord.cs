/*
 * Grabbing the cord sets the parent plug's joint break limits to 200 so pulling can free it, and
 * lets the plug seat itself while only the cord is held.
 */
using UnityEngine;

public class ObjectPlugCord : ObjectBase {

	public ObjectPlug	parentPlug;


	public override void GrabInitialize()
	{
		base.GrabInitialize();
		if (parentPlug.PlugJointReference != null)
		{
			parentPlug.PlugJointReference.breakForce = 200;
			parentPlug.PlugJointReference.breakTorque = 200;
			parentPlug.rb.isKinematic = false;
		}
		parentPlug.SetExtPlugIn(true);
	}
	
	public override void GrabRelease()
	{
		base.GrabRelease();
		// External plug-in is allowed only while the cord is held.
		parentPlug.SetExtPlugIn(false);
	}
}
