/*
 * Puts the credits room's loose physics objects back where they started each time the scene is
 * activated. CacheObjectTransforms records every Rigidbody's pose and every FixedJoint's transform
 * into serialized arrays, and the first activation also stores each joint's connected body. Each
 * activation then runs resetTransforms, which freezes the bodies and glides them back to the
 * cached poses along ResetObjectCurve. It then re-creates joints that are missing and hands the
 * bodies back to physics. Update lets a swipe drop the leaf blower or the stylus.
 */
using UnityEngine;
using System.Collections;

public class VVR_Underhub_06_TenderOffice_Credits : SceneBehaviorManager
{
    /// <summary>
    /// Rigidbodies, InitialObjectPositions and InitialObjectRotations are parallel arrays: index i
    /// in each belongs to the same body, so all three must come from the same CacheObjectTransforms
    /// call.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    Rigidbody[] Rigidbodies;
    [SerializeField]
    [HideInInspector]
    Vector3[] InitialObjectPositions;
	[HideInInspector]
    [SerializeField]
    Quaternion[] InitialObjectRotations;
    [SerializeField]
    [HideInInspector]
    Transform[] FixedJointTransforms;
    /// <summary>
    /// Each fixed joint's partner, read when the room is first shown, so a joint put back links the
    /// same two bodies.
    /// </summary>
    Rigidbody[] FixedJointConnectedBodies;

    /// <summary>
    /// Scratch space for the poses found at the start of a reset; CacheObjectTransforms sizes it to
    /// match Rigidbodies.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    Vector3[] foundObjectPositions;
    [HideInInspector]
    [SerializeField]
    Quaternion[] foundObjectRotations;
    public AnimationCurve ResetObjectCurve;
    public float ResetObjectDuration;

    [SerializeField] FreeDrawStylus mStylus;

    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();
        // Indexed like FixedJointTransforms; an entry stays null wherever that transform has no
        // FixedJoint at this moment.
        FixedJointConnectedBodies = new Rigidbody[FixedJointTransforms.Length];
        for (int i = 0; i < FixedJointTransforms.Length; i++)
        {
            FixedJoint joint = FixedJointTransforms[i].GetComponent<FixedJoint>();
            if (joint != null)
            {
                FixedJointConnectedBodies[i] = joint.connectedBody;
            }
        }
    }

    protected override void OnSceneActivated()
    {
        base.OnSceneActivated();
        // Falls back to the last entry in headsets when no headset has been recorded as removed.
        if (EagerScenes.instance.lastHeadsetRemoved == null)
        {
            EagerScenes.instance.lastHeadsetRemoved = EagerScenes.instance.headsets[EagerScenes.instance.headsets.Count - 1];
        }

        GlobalCoroutineContainer.AddThread(resetTransforms(), this);
        mStylus.UndrawAllTrails();
	}

    /// <summary>
    /// Instant reset: it zeroes motion and snaps each body to its cached pose. It then adds a
    /// FixedJoint with break force 20 wherever one is missing, without setting that joint's
    /// connected body.
    /// </summary>
    void ResetObjectTransforms()
    {
        for (int i = 0; i < Rigidbodies.Length; i++)
        {
            Rigidbody rb = Rigidbodies[i];
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.transform.position = InitialObjectPositions[i];
            rb.transform.rotation = InitialObjectRotations[i];
        }
        for (int i = 0; i < FixedJointTransforms.Length; i++)
        {
            FixedJoint joint = FixedJointTransforms[i].GetComponent<FixedJoint>();
            if (joint == null)
            {
                joint = FixedJointTransforms[i].gameObject.AddComponent<FixedJoint>();
                joint.breakForce = 20f;
            }
        }
    }

    public void CacheObjectTransforms()
    {
        // FindObjectsOfType returns only active objects, so bodies and joints that are inactive
        // when this runs are not part of later resets.
        Rigidbodies = FindObjectsOfType<Rigidbody>();
        InitialObjectPositions = new Vector3[Rigidbodies.Length];
        InitialObjectRotations = new Quaternion[Rigidbodies.Length];
        for (int i = 0; i < Rigidbodies.Length; i++)
        {
            InitialObjectPositions[i] = Rigidbodies[i].transform.position;
            InitialObjectRotations[i] = Rigidbodies[i].transform.rotation;
        }
        FixedJoint[] joints = FindObjectsOfType<FixedJoint>();
        FixedJointTransforms = new Transform[joints.Length];

        for (int i = 0; i < joints.Length; i++)
        {
            FixedJointTransforms[i] = joints[i].transform;
        }

        foundObjectPositions = new Vector3[Rigidbodies.Length];
        foundObjectRotations = new Quaternion[Rigidbodies.Length];
    }

    void Update()
    {
        ObjectBase grabbed = EagerMaster.instance.leashGrabbed;
        if (grabbed != null)
        {
            // While the leash holds the leaf blower or the stylus, a left or right swipe drops it.
            if (grabbed is ObjectLeafBlower || grabbed is FreeDrawStylus)
            {
                if (EagerTouch.swipeLeftDetected || EagerTouch.swipeRightDetected)
                {
                    Manipulator.instance.Drop(true);
                }
            }
        }
    }

    IEnumerator resetTransforms()
    {
        for (int i = 0; i < Rigidbodies.Length; i++)
        {
            foundObjectPositions[i] = Rigidbodies[i].transform.position;
            foundObjectRotations[i] = Rigidbodies[i].transform.rotation;

            // Made kinematic and without collisions, the bodies can be moved through each other
            // during the glide without physics pushing back.
            Rigidbodies[i].isKinematic = true;
            Rigidbodies[i].velocity = Vector3.zero;
            Rigidbodies[i].angularVelocity = Vector3.zero;

            Rigidbodies[i].detectCollisions = false;
        }

        float timer = 0;
#pragma warning disable 162

        while (timer < ResetObjectDuration)
        {
            timer += Time.deltaTime;
            // The curve maps progress to a blend weight: with ResetObjectDuration 2, one second in
            // reads the curve at 0.5. The unclamped lerp and slerp allow overshoot past the cached
            // pose, and the final frame reads the curve at 1.
            float t = ResetObjectCurve.Evaluate(Mathf.Clamp01(timer / ResetObjectDuration));
            for (int i = 0; i < Rigidbodies.Length; i++)
            {
                Rigidbodies[i].transform.position = Vector3.LerpUnclamped(foundObjectPositions[i], InitialObjectPositions[i], t);
                Rigidbodies[i].transform.rotation = Quaternion.SlerpUnclamped(foundObjectRotations[i], InitialObjectRotations[i], t);
            }
            yield return null;
        }

        // A joint that broke before the reset is gone, so it is rebuilt with break force 20 and
        // the partner stored on first activation.
        for (int i = 0; i < FixedJointTransforms.Length; i++)
        {
            FixedJoint joint = FixedJointTransforms[i].GetComponent<FixedJoint>();
            if (joint == null)
            {
                joint = FixedJointTransforms[i].gameObject.AddComponent<FixedJoint>();
                joint.breakForce = 20f;
                joint.connectedBody = FixedJointConnectedBodies[i];
            }
        }

        // Physics is restored only after the joints exist again, so rejoined bodies start at rest
        // and connected.
        for (int i = 0; i < Rigidbodies.Length; i++)
        {
            Rigidbodies[i].isKinematic = false;
            Rigidbodies[i].velocity = Vector3.zero;
            Rigidbodies[i].angularVelocity = Vector3.zero;

            Rigidbodies[i].detectCollisions = true;
        }
#pragma warning restore 162
    }
}
