/*
 * Keeps one leaf hinged to a kinematic anchor beside it, and handles dropping it off, plucking it
 * and putting it back. Initialize records the two parents, builds the anchor at the leaf's pose
 * and joins the two with setUpJoint. DropFromBody destroys the joint and pushes the leaf outward
 * and upward. Reattaching can happen at once or by moving the leaf over reattachTime. While the
 * leaf is pluckable and held, its joint loses its spring and gets a finite break force. Every
 * attach and detach is reported to the owner through RegisterLeaf, which also changes which
 * colliders ignore each other.
 */
using UnityEngine;
using System.Collections;
using Edelweiss.Coroutine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public class HernandezLeaf : ObjectBase
{
    private const float manualDropOffForceMag = 100f;
    private const float manualDropOffAngle = 30f;
    private const float reattachTime = 0.3f;
    private const float pluckBreakForce = 30f;

    //Our dropoff vector is calculated by finding the vector pointing from the
    //center of hernandez to the leaf, removing Y, and then rotating that vector
    //by manualDropOffAngle around the horizontal axis perpendicular to it.

    [SerializeField] private AudioSourceLoudness mLoudnessModule;

    /// <summary>
    /// Set by Initialize, and used by nearly every other method, so Initialize must run first.
    /// </summary>
    protected HernandezLeafController mOwner;

    //In case we need to reparent if dropped off.
    private Transform detachedParent;
    /// <summary>
    /// The leaf's own parent at Initialize. reattachOverTime moves the leaf back under it before
    /// placing it at the anchor's local pose.
    /// </summary>
    private Transform attachedParent;

    /// <summary>
    /// Holds the pending delayed drop so that a later DropOnDelay call can cancel it.
    /// </summary>
    private SafeCoroutine delayDropThread;

    /// <summary>
    /// Only MakePluckable sets this, and only while a joint exists. Nothing in this class clears
    /// it.
    /// </summary>
    private bool isPluckable;

    public Collider mCollider { get; private set; }
    public Rigidbody mRigidbody { get; private set; }
    public HingeJoint mAnchorConnection { get; private set; }

    [SerializeField] private float leafJointFreedom = 10f;
    [SerializeField] private float leafJointNegativeFreedom = -10f;
    [SerializeField] private float leafJointBounciness = 0.5f;
    [SerializeField] private float leafJointSpringiness = 100f;
    [SerializeField] private float leafJointDamper = 1f;

    /// <summary>
    /// These two angles are the spring targets that Update uses for zero and full filtered
    /// loudness.
    /// </summary>
    [SerializeField] private float fullyClosedAngle = -5f;
    [SerializeField] private float fullyOpenAngle = 5f;
    [SerializeField] private float audioSourceLoudnessModifier = 10f;

    public PersistentCollisionIgnorer mCollisionIgnorer { get; private set; }

    public static event OnLeafEventHandler OnLeafPlucked;

    /// <summary>
    /// Both parents are recorded before any reparenting happens. The anchor is created under the
    /// leaf's parent at the leaf's local position, so it reads the leaf's current local pose as the
    /// pose to return to. Returns the anchor so the owner can keep it.
    /// </summary>
    public HernandezLeafAnchor Initialize(HernandezLeafController ownerIn)
    {
        mOwner = ownerIn;
        detachedParent = mOwner.transform.parent;
        attachedParent = this.transform.parent;
        mCollider = GetComponent<Collider>();
        mRigidbody = GetComponent<Rigidbody>();
        mCollisionIgnorer = gameObject.AddComponent<PersistentCollisionIgnorer>();

        HernandezLeafAnchor newAnchor = new GameObject().AddComponent<HernandezLeafAnchor>();
        newAnchor.transform.SetParent(this.transform.parent);
        newAnchor.transform.localPosition = this.transform.localPosition;
        newAnchor.Initialize(this, mOwner);
        ConnectToAnchor(newAnchor);
        return newAnchor;
    }

    /// <summary>
    /// The leaf registers as attached straight away, even in the smooth case where the joint only
    /// appears at the end of reattachOverTime.
    /// </summary>
    public void ConnectToAnchor(HernandezLeafAnchor attachee, bool smoothTransform = false)
    {
        if(mAnchorConnection != null)
        {
            Destroy(mAnchorConnection);
        }

        mOwner.RegisterLeaf(true, this);

        if(smoothTransform)
        {
            GlobalCoroutineContainer.AddThread(reattachOverTime(attachee), this);
        }
        else
        {
            setUpJoint(attachee);
        }

        
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the old joint can exist next to the
    /// new one until then. Zero anchors on both bodies make the leaf pivot about its own origin at
    /// the anchor's position. When useSpring is false the spring values are stored but not turned
    /// on. Update only drives a spring that is turned on.
    /// </summary>
    protected virtual void setUpJoint(HernandezLeafAnchor attachee, bool useSpring = true)
    {
        if (mAnchorConnection != null)
        {
            Destroy(mAnchorConnection);
        }

        mAnchorConnection = gameObject.AddComponent<HingeJoint>();
        gameObject.AddComponent<HingeJointFix>();
        mAnchorConnection.connectedBody = attachee.mRigidbody;
        mAnchorConnection.autoConfigureConnectedAnchor = false;
        mAnchorConnection.anchor = Vector3.zero;
        mAnchorConnection.connectedAnchor = Vector3.zero;
        mAnchorConnection.breakForce = Mathf.Infinity;
        JointLimits newLimits = new JointLimits();
        newLimits.min = leafJointNegativeFreedom;
        newLimits.max = leafJointFreedom;
        mAnchorConnection.limits = newLimits;
        mAnchorConnection.useLimits = true;

        JointSpring newSpring = new JointSpring();
        newSpring.spring = leafJointSpringiness;
        newSpring.damper = leafJointDamper;
        newSpring.targetPosition = 0;

        mAnchorConnection.spring = newSpring;

        if(useSpring)
        {
            mAnchorConnection.useSpring = true;
        }

        mAnchorConnection.enablePreprocessing = false;

        // The anchor keeps this joint, and that keeps its reattach trigger switched off.
        attachee.AttachLeaf(mAnchorConnection);
       
    }

    /// <summary>
    /// The body is kinematic while it moves, so physics does not fight the interpolation. The final
    /// frame can overshoot t past 1, but Lerp and Slerp clamp it, and the pose is snapped exactly
    /// afterward. The joint is built before physics is turned back on, and the velocities are
    /// zeroed so no motion is left over from before.
    /// </summary>
    private IEnumerator reattachOverTime(HernandezLeafAnchor newAnchor)
    {
        transform.SetParent(attachedParent);
        mRigidbody.isKinematic = true;
        float timer = 0f;
        Vector3 startingLocalPos = this.transform.localPosition;
        Quaternion startingLocalRot = this.transform.localRotation;
        Manipulator.instance.Drop(true);

        while (timer < reattachTime)
        {
            timer += Time.deltaTime;
            float t = timer / reattachTime;
            this.transform.localPosition = Vector3.Lerp(startingLocalPos, newAnchor.desiredLeafLocalPos, t);
            this.transform.localRotation = Quaternion.Slerp(startingLocalRot, newAnchor.desiredLeafLocalRot, t);
            yield return null;
        }

        this.transform.localPosition = newAnchor.desiredLeafLocalPos;
        this.transform.localRotation = newAnchor.desiredLeafLocalRot;

        mOwner.PlayLeafSfx(true);
        setUpJoint(newAnchor, true);

        mRigidbody.isKinematic = false;
        mRigidbody.velocity = Vector3.zero;
        mRigidbody.angularVelocity = Vector3.zero;

        
    }

    /// <summary>
    /// A call made while another is still waiting stops the earlier one, so only the latest delay
    /// leads to a drop.
    /// </summary>
    public void DropOnDelay(float delay, OnDelayDropCallback callback = null)
    {
        if(delayDropThread != null && delayDropThread.IsRunning)
        {
            delayDropThread.Stop();
        }

        delayDropThread = GlobalCoroutineContainer.AddThread(dropOnDelaySequence(delay, callback), this);
    }

    /// <summary>
    /// The callback runs even when DropFromBody finds no joint and only logs an error.
    /// </summary>
    private IEnumerator dropOnDelaySequence(float delay, OnDelayDropCallback callback)
    {
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(delay, this);
        DropFromBody();
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Collisions with the body leaves return after a 1.5 s delay. For example, with the flattened
    /// center-to-leaf vector at (1,0,0), the axis is (0,0,1), and a 30° turn gives about
    /// (0.87,0.5,0): outward and upward, scaled to 100. A leaf straight above or below the center
    /// gets a zero vector and no push.
    /// </summary>
    public void DropFromBody()
    {
        if (mAnchorConnection != null)
        {
            mOwner.PlayLeafSfx(false);

            Destroy(mAnchorConnection);
            mOwner.RegisterLeaf(false, this, 1.5f);
            Vector3 centerToUs = (this.transform.position - mOwner.transform.position).Flatten();

            Vector3 rotationAxis = Vector3.Cross(centerToUs, Vector3.up);
            Vector3 dropOffVec = Quaternion.AngleAxis(manualDropOffAngle, rotationAxis) * centerToUs;
            this.transform.SetParent(detachedParent);
            mRigidbody.AddForce(dropOffVec.normalized * manualDropOffForceMag);
            Debug.DrawLine(this.transform.position, this.transform.position + (dropOffVec.normalized * manualDropOffForceMag), Color.red, 99f);

        }
        else
        {
            Debug.LogError("Trying to drop off a leaf that's not actually attached!");
        }
    }

    /// <summary>
    /// Pluck mode turns on right away if this leaf is already held, because GrabInitialize will not
    /// run again until the next grab.
    /// </summary>
    public void MakePluckable()
    {
        if(mAnchorConnection != null)
        {
            isPluckable = true;
        }

        if(EagerMaster.instance.leashGrabbed == this)
        {
            setPluckMode(true);
        }
    }

    public override void GrabInitialize()
    {
        base.GrabInitialize();

        if(isPluckable && mAnchorConnection != null)
        {
            setPluckMode(true);
        }
    }

    /// <summary>
    /// Rebuilds the joint on the same anchor. In pluck mode the spring is off and the break force
    /// is 30. Otherwise the spring is on and the joint cannot break.
    /// </summary>
    private void setPluckMode(bool pluckMode)
    {
        if(mAnchorConnection != null)
        {
            setUpJoint(mAnchorConnection.connectedBody.GetComponent<HernandezLeafAnchor>(), !pluckMode);
            mAnchorConnection.breakForce = pluckMode ? pluckBreakForce : Mathf.Infinity;
        }
    }

    public override void GrabRelease()
    {
        base.GrabRelease();

        if (isPluckable && mAnchorConnection != null)
        {
            setPluckMode(false);
        }
    }

    /// <summary>
    /// Unity calls this when the joint breaks and then removes the joint. OnLeafPlucked fires only
    /// when this leaf is the one being held.
    /// </summary>
    private void OnJointBreak(float breakForce)
    {
        mOwner.RegisterLeaf(false, this);
        mOwner.PlayLeafSfx(false);
        if(EagerMaster.instance.leashGrabbed == this && OnLeafPlucked != null)
        {
            OnLeafPlucked(this);
        }
    }

    public delegate void OnDelayDropCallback();
    public delegate void OnLeafEventHandler(HernandezLeaf leaf);

    /// <summary>
    /// LerpAngle clamps loudness to 0..1. For example, 0.5 with the defaults of -5 and 5 gives a
    /// target of 0.
    /// </summary>
    private void Update()
    {
        if(mAnchorConnection != null && mLoudnessModule != null && mAnchorConnection.useSpring)
        {
            JointSpring newSpring = mAnchorConnection.spring;
            float filteredLoudness = mLoudnessModule.GetFilteredLoudness();
            newSpring.targetPosition = Mathf.LerpAngle(fullyClosedAngle, fullyOpenAngle, filteredLoudness);

            mAnchorConnection.spring = newSpring;
        }
    }
}
