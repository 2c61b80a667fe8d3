/*
 * Keeps this handle still and facing the main camera. Each frame its rigidbody velocity is zeroed
 * unless it is the object EagerMaster reports as leashGrabbed.
 */
using UnityEngine;

using Edelweiss.Coroutine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(ObjectBase))]
public class DebugInterfaceHandle : MonoBehaviour
{
    private ObjectBase mObjectBase;
    private Rigidbody mRigidbody;
    private Vector3 startingOffset;

    void Awake()
    {
        mObjectBase = GetComponent<ObjectBase>();
        mRigidbody = GetComponent<Rigidbody>();
    }

    public void ResetPosition()
    {
        // Forward's Y is dropped and the vector is not renormalised, so the handle sits at camera
        // height. Its distance is 4 only when the camera looks level and shrinks as the camera
        // tilts up or down.
        transform.position = Camera.main.transform.position + 4 * new Vector3(Camera.main.transform.forward.x, 0, Camera.main.transform.forward.z);
    }

    void Update()
    {
        if (EagerMaster.instance.leashGrabbed != null && EagerMaster.instance.leashGrabbed == mObjectBase)
        {
        }
        else
        {
            mRigidbody.velocity = Vector3.zero;
        }
        transform.LookAt(Camera.main.transform.position);
    }
}
