/*
 * Watches plugJoint, and the first time it no longer has a FixedJoint it pushes the body down,
 * plays the particles with their children and the sound, clears unconsumable and calls
 * Manipulator.instance.Drop(true).
 */
using UnityEngine;

public class HRForceField : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem ps;
    [SerializeField]
    private GvrAudioSource destructionSound;
    private ObjectBase ob;

    [HideInInspector]
    public bool forceFieldOn;
    private bool hasBroken;

    public Rigidbody plugJoint;
    public VVRConsumable consumable;

    // Update is called once per frame
    void Update()
    {

        // hasBroken makes this fire once, and a null plugJoint skips it.
        if (plugJoint && !plugJoint.GetComponent<FixedJoint>() && !hasBroken)
        {
            hasBroken = true;

            plugJoint.AddForce(Vector3.up * -7500f);
            ps.Play(true);
            destructionSound.Play();
            consumable.unconsumable = false;
            Manipulator.instance.Drop(true);
        }
    }
}
