/*
 * Makes a grabbed Butterfly either hover in place with fast wing flaps or fall apart, and restores
 * its motion settings on release. Awake stores the result of
 * defaultButterfly.GetCopyOf(butterfly), and GrabRelease reads flapSpeed, rotSpeed and moveSpeed
 * back from it. With dieOnGrab set, grabbing starts Die instead, which breaks the wings off as
 * loose physics bodies and destroys the rest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Butterfly))]
public class ObjectButterfly : ObjectBase {

    public bool dieOnGrab;
    /// <summary>
    /// Scales the random torque impulse given to each wing in Die.
    /// </summary>
    public float deathSpin = 5f;

    Butterfly butterfly;

    Butterfly defaultButterfly;

    GameObject leftWing;
    Rigidbody lRB;
    GameObject rightWing;
    Rigidbody rRB;

    protected override void Awake() {
        base.Awake();

        defaultButterfly = new Butterfly();
        butterfly = GetComponent<Butterfly>();
        defaultButterfly = defaultButterfly.GetCopyOf(butterfly);
    }
    
    public override void GrabInitialize() {
        base.GrabInitialize();

        if (dieOnGrab)
        {
            StartCoroutine(Die());
        }
        else
        {
            // Fast flapping with no turning or travel keeps the held butterfly in place.
            butterfly.flapSpeed = 40f;
            butterfly.rotSpeed = 0f;
            butterfly.moveSpeed = 0f;
        }
    }

    public override void GrabRelease() {
        base.GrabRelease();

        butterfly.flapSpeed = defaultButterfly.flapSpeed;
        butterfly.rotSpeed = defaultButterfly.rotSpeed;
        butterfly.moveSpeed = defaultButterfly.moveSpeed;
    }

    IEnumerator Die()
    {
        yield return new WaitForSeconds(0.3f);
        leftWing = GetComponent<Butterfly>().leftWing;
        // Unparenting keeps each wing alive when Destroy(gameObject) removes the body below.
        leftWing.transform.parent = null;

        rightWing = GetComponent<Butterfly>().rightWing;
        rightWing.transform.parent = null;

        leftWing.AddComponent<BoxCollider>();
        lRB = leftWing.AddComponent<Rigidbody>();
        lRB.drag = 6;
        // A zero centre of mass puts the spin pivot at the wing's own origin.
        lRB.centerOfMass = Vector3.zero;
        lRB.AddForce(Random.insideUnitSphere, ForceMode.Impulse);
        lRB.AddTorque(Random.insideUnitSphere * deathSpin, ForceMode.Impulse);

        rightWing.AddComponent<BoxCollider>();
        rRB = rightWing.AddComponent<Rigidbody>();
        rRB.drag = 6;
        rRB.centerOfMass = Vector3.zero;
        rRB.AddForce(Random.insideUnitSphere, ForceMode.Impulse);
        rRB.AddTorque(Random.insideUnitSphere * deathSpin, ForceMode.Impulse);

        // The drop is called before Destroy so it runs while the grabbed object still exists.
        Manipulator.instance.Drop(true);

        Destroy(gameObject);

        yield return null;
    }
}
