/*
 * While grabbed, plays jointSnap and calls Satisfaction once the FixedJoint is gone.
 */
using UnityEngine;

public class ObjectFixedJoint : ObjectBase {
    
    public AudioClip jointSnap;

    public override void GrabUpdate()
    {
        base.GrabUpdate();


        if (!isSatisfied && !GetComponent<FixedJoint>())
        {
            AudioSource.PlayClipAtPoint(jointSnap, transform.position);
            Satisfaction();
        }
    }

}
