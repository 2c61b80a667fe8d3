/*
 * Models a plug held by two hinged clasps. Turning a clasp past -85 degrees detaches it, and once
 * both are gone the plug's joint can break. Pulling the plug free then sets off an explosion and
 * reports the break to VVR_HR. Update polls the clasps each frame, and OnJointBreak handles the
 * plug's removal.
 */
using UnityEngine;

public class HRPlug : ObjectBase
{
    [SerializeField]
    HingeJoint claspLeft;
    [SerializeField]
    HingeJoint claspRight;
    [SerializeField]
    GameObject explosionParent;
    [SerializeField]
    Collider plugCollider;
    [SerializeField]
    GvrAudioSource claspReleaseSound;


    /// <summary>
    /// These flags make each one-time step, the release sound per clasp and the unlocking of the
    /// plug, happen only once.
    /// </summary>
    bool claspsOff;
    bool claspLeftOpen;
    bool claspRightOpen;

    [HideInInspector]
    public bool pluggedIn = true;

    protected override void Awake()
    {
        base.Awake();
        // Clasp colliders are enabled at start so the clasps can be grabbed and turned.
        claspLeft.GetComponent<Collider>().enabled = true;
        claspRight.GetComponent<Collider>().enabled = true;
    }

    void Update()
    {
        // A destroyed hinge compares equal to null in Unity, so this detects a clasp removed by
        // the branch below.
        if (!claspLeftOpen) 
        {
            if (claspLeft == null) 
            {
                claspLeftOpen = true;
                claspReleaseSound.Play();
            }
        }
        if (!claspRightOpen) 
        {
            if (claspRight == null) 
            {
                claspRightOpen = true;
                claspReleaseSound.Play();
            }
        }
        // With both clasps gone, the plug collider is enabled, the joint can break under 300 force
        // or torque, and the plug is handed to physics.
        if (!claspsOff && claspLeft == null && claspRight == null)
        {
            plugCollider.enabled = true;
            claspsOff = true;
            GetComponent<Joint>().breakForce = 300;
            GetComponent<Joint>().breakTorque = 300;
            rb.isKinematic = false;
        }
        else
        {
            // Destroy takes effect at the end of the frame, so the null checks above see it on the
            // next Update.
            if (claspLeft != null && claspLeft.angle < -85) 
            {
                Manipulator.instance.Drop(true);//Force stop Manipulator grabbing
                claspLeft.GetComponent<Rigidbody>().isKinematic = true;
                Destroy(claspLeft.GetComponent<ObjectBase>());
                VVR_HR.instance.ParentPlugClasp(claspLeft.gameObject.transform);
                Destroy(claspLeft);
            }
            
            if (claspRight != null && claspRight.angle < -85) 
            {
                Manipulator.instance.Drop(true);//Force stop Manipulator grabbing
                claspRight.GetComponent<Rigidbody>().isKinematic = true;
                Destroy(claspRight.GetComponent<ObjectBase>());
                VVR_HR.instance.ParentPlugClasp(claspRight.gameObject.transform);
                Destroy(claspRight);
            }
        }
    }

    /// <summary>
    /// Unity calls this when the plug's joint breaks. It drops any grab, shows the explosion,
    /// pushes the plug by 5000 along -up and reports the break.
    /// </summary>
    private void OnJointBreak()
    {
        Manipulator.instance.Drop(true);//Force stop Manipulator grabbing
        explosionParent.SetActive(true);
        explosionParent.GetComponentInChildren<GvrAudioSource>().playOnAwake = false;
        rb.AddForce(myTransform.up * -5000);
        pluggedIn = false;
        if (VVR_HR.instance)
            VVR_HR.instance.PlugBreak();
    }

}
