/*
 * Tracks whether the player has pulled a fridge door open. The door's fixed joint cannot break
 * except while the player holds the door, and playerOpened latches true once the door has been
 * held and the joint has broken.
 */
using UnityEngine;

[RequireComponent(typeof(ObjectBase))]
[RequireComponent(typeof(AudioEvent))]
[RequireComponent(typeof(FixedJoint))]
public class KitchenFridgeDoorTrigger : MonoBehaviour {
    [HideInInspector]
    public bool playerOpened;

    [SerializeField]
    private float fixedJointBreakForce;

    private ObjectBase mObjBase;
    private FixedJoint mFixedJoint;
    private AudioEvent mOpenNoise;

    private bool hasBeenHeldByPlayer;
    private bool fixedJointBroken;

    // Use this for initialization
    void Start () {
        mObjBase = GetComponent<ObjectBase>();
        mFixedJoint = GetComponent<FixedJoint>();
        mOpenNoise = GetComponent<AudioEvent>();

        mFixedJoint.breakForce = Mathf.Infinity;
    }
	
	// Update is called once per frame
	void Update () {
        if (EagerMaster.instance.leashGrabbed == mObjBase) {
            hasBeenHeldByPlayer = true;
            if (mFixedJoint != null) {
                mFixedJoint.breakForce = fixedJointBreakForce;
            }
        } else {
            if (mFixedJoint != null) {
                mFixedJoint.breakForce = Mathf.Infinity;
            }
        }

        if (hasBeenHeldByPlayer && fixedJointBroken) {
            playerOpened = true;
        }
	}

    /// <summary>
    /// Unity calls this when the joint breaks, which needs the finite force that Update sets only
    /// while the door is held.
    /// </summary>
    void OnJointBreak(float breakForce) {
        fixedJointBroken = true;
        mOpenNoise.Play();
    }
}
