/*
 * When a scene activates and it holds no headset, takes the headset EagerScenes last recorded as
 * removed and starts a global coroutine to pull it in. After a 0.2 s wait, the coroutine moves the
 * headset kinematically to headsetAnchor over headsetGrabTime, turning it along the flattened
 * camera-to-anchor direction. It then attaches the headset with a breakable FixedJoint. Update
 * clears myHeadset once that coroutine is not running and no joint exists, as after Unity removes
 * a broken joint, so a later activation can grab again.
 */
using UnityEngine;
using System.Collections;
using Edelweiss.Coroutine;

public class HeadsetGrabber : MonoBehaviour
{
    [UnityEngine.SerializeField]private float headsetGrabTime = 1;
    [UnityEngine.SerializeField]private UnityEngine.AnimationCurve headsetInterpolationCurve;

    [UnityEngine.SerializeField]private float fixedJointBreakForce = 20;
    [UnityEngine.SerializeField]private Rigidbody headsetAnchor;

    [HideInInspector]
    public Headset myHeadset;
    private FixedJoint myHeadsetJoint;

    private SafeCoroutine grabThread;

    public void ReactToSceneActivated()
    {
        if(myHeadset == null)
        {
            myHeadset = EagerScenes.instance.lastHeadsetRemoved;
            if (myHeadset != null)
            {
                grabThread = GlobalCoroutineContainer.AddThread(grabHeadsetSequence(EagerScenes.instance.lastHeadsetRemoved), this);
            }
            else
            {
                Debug.Log("HeadsetGrabber could not find EagerHeadsetManager.instance.lastRemovedHeadset");
            }
        }
    }

    private void Update()
    {
        if(grabThread != null && !grabThread.IsRunning && myHeadset != null && myHeadsetJoint == null)
        {
            myHeadset = null;
        }
    }
        
    IEnumerator grabHeadsetSequence(Headset targetHeadset)
    {
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.2f, this);
        Vector3 originalHeadsetPos = targetHeadset.transform.position;
        Quaternion originalHeadsetRot = targetHeadset.transform.rotation;
        // Kinematic so physics does not fight the direct transform writes below; it is made
        // dynamic again before the joint is added.
        targetHeadset.rb.isKinematic = true;
        float timer = 0;
        while (timer < headsetGrabTime)
        {
            // Checked every frame, so a leash grab during the pull is dropped at once.
            if(EagerMaster.instance.leashGrabbed == myHeadset.GetComponent<ObjectBase>())
            {
                Manipulator.instance.Drop(true);
            }

            timer += Time.deltaTime;
            // t can pass 1 on the last frame. Quaternion.Slerp clamps it, but the curve sample is
            // used unclamped.
            float t = timer / headsetGrabTime;
            float curvedT = headsetInterpolationCurve.Evaluate(t);

            Quaternion toPlayer = Quaternion.LookRotation((headsetAnchor.transform.position - Camera.main.transform.position).Flatten().normalized);
            targetHeadset.transform.rotation = Quaternion.Slerp(originalHeadsetRot, toPlayer, t);

            // The unclamped lerp lets the curve overshoot: with a curve value of 1.1, going from 0
            // to 10 gives 11.
            targetHeadset.transform.position = new Vector3(
                unclampedLerp(originalHeadsetPos.x, headsetAnchor.transform.position.x, curvedT),
                unclampedLerp(originalHeadsetPos.y, headsetAnchor.transform.position.y, curvedT),
                unclampedLerp(originalHeadsetPos.z, headsetAnchor.transform.position.z, curvedT));
            
            yield return null;
        }
        targetHeadset.rb.isKinematic = false;
        myHeadsetJoint = targetHeadset.gameObject.AddComponent<FixedJoint>();
        myHeadsetJoint.connectedBody = headsetAnchor;
        myHeadsetJoint.breakForce = fixedJointBreakForce;
    }

    static float unclampedLerp(float a, float b, float t)
    {
        float val = a * (1f - t) + b * t;
        return val;
    }
}
