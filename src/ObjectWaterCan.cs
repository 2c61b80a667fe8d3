using UnityEngine;
using System.Collections.Generic;

/**
 * This script is added to a watering can in order to give it particular properties. Like the ability
 * to raycast outward, infront of the watering can object to find ObjectWater crosshairTargets. If an
 * ObjectWater target is in view, and the can is pouring, then calls the target's ObjectWater.WaterObject() function.
 */

public class ObjectWaterCan : ObjectBase {
	public LayerMask objectMask; 	// Mask used to only find objects. Masking out irrelevant collider.
	public Transform spout;		 	// Tranform component of the spout, used for raycasting.
	public float rayDistance = 2f;	 // Max distance for raycast.

	private bool foundWaterTarget;
	private RaycastHit[] hitInfo;
	private ObjectBase gossipObject;
	private List<ObjectBase> objList = new List<ObjectBase>();

	public ParticleSystem sparkles;

	private ObjectBase ob;
	private ObjectPlant obw;
	private ObjectPlant lastObw;

	/**
	 * Called when object is grabbed. Sets Manipulator to orient
	 * to the objects local rotation when grabbed.
	 */
	public override void GrabInitialize () {
        base.GrabInitialize();
        Manipulator.instance.orientDuringGrab = true;

        // The negative z extent of the mesh bounds, divided by the y scale, offsets the hold point
        // toward the back of the can. A uniform scale is assumed.
        float r = -GetComponent<MeshFilter>().mesh.bounds.extents.z;
        Manipulator.instance.heldHighVector = GetComponent<MeshFilter>().mesh.bounds.center
                        + new Vector3(0, 0, r) / transform.localScale.y;
    }
	
	/**
	 * Called when object is released. Stops the sparkles.
	 */
	public override void GrabRelease () {
		base.GrabRelease();
        sparkles.Stop();
	}

 	void OnDrawGizmos() {
        if (Application.isPlaying == false) return;
		Gizmos.color = Color.red;
        Gizmos.DrawRay(spout.position, spout.forward);
        Gizmos.DrawWireSphere(spout.position + spout.forward * 0.1f, 0.1f);
        Gizmos.DrawWireSphere(spout.position + spout.forward * rayDistance, 0.1f);

    }

    bool isPouring()
    {
        // The spout counts as pouring once its forward vector is more than about 24 degrees below
        // horizontal (within about 66 degrees of straight down), since the dot product with down
        // exceeds 0.4.
        if (Vector3.Dot(spout.forward, -Vector3.up) > 0.4f)
            return true;
        return false;
    }
	
	// This function is called every frame while the object is actively grasped.
	public override void GrabUpdate () {
		base.GrabUpdate();
		
		// The capsule starts 0.1 units past the spout and spans rayDistance with radius 0.225.
		// Hits against triggers are included.
		hitInfo = Physics.CapsuleCastAll(spout.position + spout.forward * 0.1f, spout.position + spout.forward * rayDistance, 0.225f, spout.forward, rayDistance, objectMask, QueryTriggerInteraction.Collide);
        // Raycast down from the Can's origin - if the can is pouring, look for ObjectWater crosshairTargets - end effects on Crosshairs found.
		if(isPouring() && hitInfo.Length > 0) {
			// The first unsatisfied ObjectWater hit is watered, and the method returns, so at most
			// one target is watered per frame. A hit without an ObjectBase stops the sparkles, but
			// a later hit in the same loop can still restart them.
			foreach (RaycastHit hit in hitInfo) {
                if (hit.collider.GetComponent<ObjectBase>()) {     // Hit someting, see if it's an ObjectBase
                    ob = hit.collider.GetComponent<ObjectBase>();  // IT'S AN OB!
                    if (ob is ObjectWater && !ob.isSatisfied) {    // Check if it's an ObjectWater!

                            sparkles.transform.position = hit.collider.bounds.center;
                            if (!sparkles.isPlaying) sparkles.Play();
                            ObjectWater os = (ObjectWater)ob;
                            os.WaterObject();
                            return;
                    }
                }
                else
                {
                    sparkles.Stop();
                }
            }
        }
        else
        {
            sparkles.Stop();
        }
        return;
    }
}
