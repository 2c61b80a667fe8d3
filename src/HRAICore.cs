/*
 * Models a grabbable core that tears loose once it is pulled high enough. While it is held, its
 * fixed joint gets a finite break force and torque; on release these go back to infinity, unless
 * OnJointBreak has already recorded a break. Each frame, non-Chaz cores become grabbable according
 * to VVR_HR.canGrabCores. When the local height passes a threshold, the core detaches, plays its
 * effects, reports AICoreBreak and disables itself, so the break runs only once.
 */
using UnityEngine;

public class HRAICore : ObjectBase
{
    [HideInInspector] public bool fixedJointBroken;
    [HideInInspector] public bool isDisconnected;

    [SerializeField] private GvrAudioSource dyingSound;
    [SerializeField] private GvrAudioSource breakSound;
    [SerializeField] private GameObject explosionParent;
    [SerializeField] private GameObject chazHat;
    [SerializeField] private ConfigurableJoint cJoint;

    [SerializeField] public FixedJoint fJoint;

    [SerializeField] public bool isChaz;

    private Vector3 startPos;

    protected override void Awake()
    {
        base.Awake();
        startPos = transform.localPosition;
    }

    public override void GrabInitialize()
    {
        base.GrabInitialize();
        if (fJoint && !fixedJointBroken)
        {
            // A force or torque of 200 lets a firm pull while holding snap the joint; on release
            // it is made unbreakable again.
            fJoint.breakForce = 200;
            fJoint.breakTorque = 200;
        }
        rb.isKinematic = false;
    }

    public override void GrabRelease()
    {
        base.GrabRelease();
        if (fJoint && !fixedJointBroken)
        {
            fJoint.breakForce = Mathf.Infinity;
            fJoint.breakTorque = Mathf.Infinity;
        }
    }

    private void Update()
    {
        if (!isChaz) { ungrabbable = !VVR_HR.instance.canGrabCores; }

		if (cJoint)
		{
			if (isChaz)
			{
				// A Chaz core is clamped at 2.525 and made kinematic instead of flying free. The
				// hand then takes over its hat instead.
				if (transform.localPosition.y > 2.525f)
				{
					rb.isKinematic = true;
					transform.localPosition = new Vector3(startPos.x, 2.525f, startPos.z);

					isDisconnected = true;

                    // The grab point is saved before Drop so the hat can be grabbed at the same
                    // spot.
                    Vector3 oldGrabLocation = Manipulator.instance.grabLocation;
					Manipulator.instance.Drop(true);
					chazHat.transform.parent = EagerScenes.instance.activeScene.transform;
					chazHat.GetComponent<Collider>().enabled = true;
					// Destroying the hat's FixedJoint frees it from the core before it is grabbed.
					Destroy(chazHat.GetComponent<FixedJoint>());
                    Manipulator.instance.Grab(chazHat.GetComponent<ObjectBase>(), oldGrabLocation, false);

					explosionParent.SetActive(true);
					breakSound.Play();

					ungrabbable = true;

					if (VVR_HR.instance)
						VVR_HR.instance.AICoreBreak();

					// Disabling the component stops Update, so neither break branch can run again.
					this.enabled = false;
				}
			}
			else if (transform.localPosition.y > 2.75f)
			{
				isDisconnected = true;
				Destroy(cJoint);
				explosionParent.SetActive(true);
				breakSound.Play();
				dyingSound.Play();
				Manipulator.instance.Drop(true);
				transform.parent = EagerScenes.instance.activeScene.transform;

				if (VVR_HR.instance)
					VVR_HR.instance.AICoreBreak();

				this.enabled = false;
			}
		}
    }

    /// <summary>
    /// Unity sends this message when a joint on this object breaks. From then on the grab handlers
    /// leave fJoint alone.
    /// </summary>
    void OnJointBreak()
    {
        fixedJointBroken = true;
    }
}
