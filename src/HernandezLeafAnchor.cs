/*
 * A kinematic body that a leaf hinges to, with a trigger sphere for catching the leaf again.
 * Update turns the trigger on only while the owner accepts reattaching and no joint is recorded.
 * OnTriggerStay connects a held leaf that has no joint, and raises OnLeafReattached.
 */
using UnityEngine;

public class HernandezLeafAnchor : MonoBehaviour
{
    private const float reattachRadius = 0.3f;

    public delegate void OnLeafReattachedHandler();
    public static event OnLeafReattachedHandler OnLeafReattached;

    public Rigidbody mRigidbody { get; private set; }
    public Quaternion desiredLeafLocalRot { get; private set; }
    public Vector3 desiredLeafLocalPos { get; private set; }

    /// <summary>
    /// Once the joint is destroyed, Unity's == makes this compare equal to null, which is how the
    /// anchor notices that its leaf dropped.
    /// </summary>
    private HingeJoint mLeafConnection;

    private HernandezLeafController owner;
    private SphereCollider mSphereCollider;

    /// <summary>
    /// The body is kinematic so joint forces never move the anchor. The desired pose is the leaf's
    /// local pose at creation.
    /// </summary>
    public void Initialize(HernandezLeaf startingLeaf, HernandezLeafController ownerIn)
    {
        this.name = "Leaf Anchor";
        owner = ownerIn;
        mRigidbody = this.gameObject.AddComponent<Rigidbody>();
        mRigidbody.isKinematic = true;

        mSphereCollider = this.gameObject.AddComponent<SphereCollider>();
        mSphereCollider.radius = reattachRadius;
        mSphereCollider.isTrigger = true;

        desiredLeafLocalPos = startingLeaf.transform.localPosition;
        desiredLeafLocalRot = startingLeaf.transform.localRotation;
    }

    /// <summary>
    /// Switching the collider off stops OnTriggerStay calls while reattaching is not possible.
    /// </summary>
    private void Update()
    {
        if (mSphereCollider.enabled)
        {
            if (!owner.acceptReattaching || mLeafConnection != null)
            {
                mSphereCollider.enabled = false;
            }
        }
        else
        {
            if (owner.acceptReattaching && mLeafConnection == null)
            {
                mSphereCollider.enabled = true;
            }
        }
    }

    /// <summary>
    /// The checks are repeated here because the collider's state can lag behind the owner's flag by
    /// up to a frame.
    /// </summary>
    private void OnTriggerStay(Collider c)
    {
        if (owner.acceptReattaching && mLeafConnection == null)
        {
            HernandezLeaf attemptAttach = c.gameObject.GetComponent<HernandezLeaf>();
            if (attemptAttach != null && attemptAttach.mAnchorConnection == null
                && EagerMaster.instance.leashGrabbed == attemptAttach )
            {
                attemptAttach.ConnectToAnchor(this, true);

                if(OnLeafReattached != null)
                {
                    OnLeafReattached();
                }
            }
        }
    }

    public void AttachLeaf(HingeJoint leafConnectionIn)
    {
        mLeafConnection = leafConnectionIn;
    }
}
