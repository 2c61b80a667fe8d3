/*
 * Clears isKinematic on the Rigidbody when the object is grabbed.
 */
using UnityEngine;

public class ObjectKinematic : ObjectBase
{    

    public override void GrabInitialize()
    {
        base.GrabInitialize();
        if (rb)
            rb.isKinematic = false;
    }
}
