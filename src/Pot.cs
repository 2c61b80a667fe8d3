using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Pot : ObjectBase {
    private bool planting;                                          // True when animating simulated planting.
    protected GameObject plant;                                           // The plant object that's been inserted.
    private Rigidbody potRB;
    public List<GameObject> dontBreakOnColliders;
    public ObjectShard[] smashPieces;
    public GameObject smashParticles;
    public AudioClip[] smashAudio;
    /// <summary>
    /// The x, y and z components are the durations of the three planting stages in order. They are
    /// not a position.
    /// </summary>
    public Vector3 timeLength = new Vector3(0.25f, 0.25f, 0.25f); 	// First: Moving to pot, Second: Middle zero-g, Third: Mid-air and spin down.

    [CurveRange(0, 1, 0, 1)]
    public AnimationCurve curve1 = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f); // First by pot. | Second in the air
    [CurveRange(0, 1, 0, 1)]
    public AnimationCurve curve2 = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    [CurveRange(0, 1, 0, 1)]
    public AnimationCurve curve3 = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    [CurveRange(0, 1, 0, 1)]
    public AnimationCurve curveSpin = AnimationCurve.EaseInOut(1, 1, 1, 1);
    [CurveRange(0, 1, 0, 2)]
    public AnimationCurve curveZscale = AnimationCurve.EaseInOut(1, 1, 1.2f, 0.9f);

    protected ObjectPottable plantObjectBase;

    // Animation interpolations.
    private Vector3 startPos = Vector3.zero;                        // Initial plant position.
    private Quaternion startRot = Quaternion.identity;              // Initial plant rotation.
    private Quaternion potRot = Quaternion.identity;
    private Vector3 startScale = Vector3.one;                       // Initial plant scale.


    private Vector3 pos1, pos2, pos3;                               // Local position for planting animations. 1 = Above pot, 2: Bit lower, 3 = Pot position.
    private float curveEvaluated, scaleEvaluated, spinEvaluated;     // For evaluating AnimationCurves.
    private float time;
    private ObjectPottable testPottableObject;
    private Rigidbody plantRB;

    protected override void Start () {
        base.Start();
        potRB = GetComponent<Rigidbody>();
        // This lowers the pot's centre of mass to 0.045 on y to steady it. The same offset is
        // reapplied to the plant after potting.
        GetComponent<Rigidbody>().centerOfMass = new Vector3(0f, 0.045f, 0f);
    }

    // ATTACH TO LEASH
    public override ObjectBase GetObjectBaseForLeash () {
        // Once a plant is inside, grabbing the pot grabs the plant instead, because the pot
        // becomes its child.
        if (plant) {
            return plantObjectBase;
        }
        else {
            return base.GetObjectBaseForLeash();
        }
    }

    // TRIGGER ENTER
    protected virtual void OnTriggerEnter(Collider other) {
        // Check if the collider is a pluggable plant, and the manipulator isn't grasping it.
        testPottableObject = other.GetComponent<ObjectPottable>();
        // Potting happens only for a free, pottable plant when this pot is empty and not itself
        // held.
        if (testPottableObject != null && !testPottableObject.isPotted && testPottableObject.isPottable &&
            plant == null && this != EagerMaster.instance.leashGrabbed) {
            plantObjectBase = testPottableObject;
            PotThePlant(other.gameObject);              // Call the Pot script's plug function.
        }

    }

    protected void PotThePlant(GameObject _plant) {
        plantRB = _plant.GetComponent<Rigidbody>();
        plantRB.isKinematic = true;                 // Make the plant kinematic while potting.
        // The pot's mass is moved onto the plant and the pot's rigidbody is destroyed, so the
        // plant's body carries both. Because of this, rb must not be used after potting.
        plantObjectBase.rb.mass += rb.mass;
        Destroy(rb);                                // Destroy pot's RB

        planting = true;
        plant = _plant;
        startPos = _plant.transform.position;
        startRot = _plant.transform.rotation;
        startScale = _plant.transform.localScale;
        potRot = transform.rotation;
        time = 0f;
        StartCoroutine(PotCoroutine());
    }
    // This function gets called in Update when the plant is actively being potted.
    void Planting() {
        if(planting) {
            // Determine animation position.
            time += Time.deltaTime;
            pos1 = transform.TransformPoint(0f, 0.2f, 0f);      // Pot offset before final insertion.
            pos2 = transform.TransformPoint(0f, 0.3f, 0f);     //Larger offset before insertion.
            // pos1 to pos3 are recomputed every frame from the pot's transform, so the animation
            // follows the pot even while the stage-one rotation is changing.
            pos3 = transform.TransformPoint(-plantObjectBase.potOffset);    // Offset for inserting into the plant into the pot at its 'trigger' position. - can make a variable in Plant Script for custom offsets.
            // Just lerp toward the pot...or not! Use a staged lerp.
            if(time <= timeLength.x) {
                curveEvaluated = curve1.Evaluate(time/timeLength.x);
                // We should only ever realign the pot upward if it's not too close to ups.
                if(Mathf.Acos( Vector3.Dot(potRot * Vector3.up, Vector3.up)) * Mathf.Rad2Deg > 45f)
                    transform.rotation = Quaternion.Lerp(potRot, Quaternion.FromToRotation(potRot * Vector3.up, Vector3.up) * potRot, curveEvaluated);
                plant.transform.rotation = Quaternion.Lerp(startRot, Quaternion.FromToRotation(startRot * Vector3.up, transform.up) * startRot, curveEvaluated);
                plant.transform.position = Vector3.Lerp(startPos, pos1, curveEvaluated);

            } else if ( time <= timeLength.x + timeLength.y) {
                // Each stage normalises its elapsed time to the range 0 to 1 for its curve. For
                // example, with all lengths at 0.25 s, a time of 0.35 gives 0.4 in stage two.
                curveEvaluated = curve2.Evaluate((time - timeLength.x) / (timeLength.y));
                plant.transform.position = Vector3.Lerp(pos1, pos2, curveEvaluated);
                
            } else if ( time <= timeLength.x + timeLength.y + timeLength.z) {
                curveEvaluated = curve3.Evaluate((time - timeLength.x - timeLength.y) / (timeLength.z));
                scaleEvaluated = curveZscale.Evaluate((time - timeLength.x - timeLength.y) / (timeLength.z));
                spinEvaluated = curveSpin.Evaluate((time - timeLength.x - timeLength.y) / (timeLength.z));
                plant.transform.position = Vector3.Lerp(pos2, pos3, curveEvaluated);
                // The spin rate peaks at 480 degrees per second, scaled by curveSpin. The z-scale
                // squash is measured against the scale the plant had at the start.
                plant.transform.Rotate(Vector3.up, 480f * spinEvaluated * Time.deltaTime);
                plant.transform.localScale = new Vector3(startScale.x, startScale.y, startScale.z * scaleEvaluated);
            }
            Soiling();
            // Completion is checked after the stage update. The pot then becomes a child of the
            // plant, and the plant's colliders are re-gathered so they include the pot's.
            if(time > timeLength.x + timeLength.y + timeLength.z) {
                planting = false;
                transform.SetParent(plant.transform);
                plantRB.isKinematic = false;
                plantObjectBase.colliders = plantObjectBase.GetComponentsInChildren<Collider>();
                plantObjectBase.rb.centerOfMass = plantObjectBase.potOffset + new Vector3(0, 0.045f, 0f);
            }
        }
    }
    void Soiling() {

    }

    /*
     * This coroutine runs the potting animation once a plant enters the pot.
     * It hands the plant the pot, drops the plant if it's held, animates it
     * into place and then marks the pot as satisfied.
     */
    private IEnumerator PotCoroutine() {
        
        plantObjectBase.myPot = this;
        plantObjectBase.OnPotted();
        // A held plant is dropped first, because it becomes kinematic during the animation.
        if (plantObjectBase == EagerMaster.instance.leashGrabbed) {
            Manipulator.instance.Drop(true);
        }
        while (planting) {
            Planting();
            yield return null;
        }
        Satisfaction();
        yield return null;
    }

    public void BreakPot() {
        StopCoroutine(PotCoroutine());
        Vector3 v;
        Vector3 w;
        // Shards inherit the velocity of whichever body is moving. After potting, the pot has no
        // rigidbody, so the plant's is used.
        if (plantObjectBase != null) {
            v = plantObjectBase.rb.velocity;
            w = plantObjectBase.rb.angularVelocity;
        }
        else {
            v = rb.velocity;
            w = rb.angularVelocity;
        }
        foreach (ObjectShard g in smashPieces) {
            g.OnBreak();
            g.gameObject.SetActive(true);
            g.shardRb.velocity = v;
            g.shardRb.angularVelocity = w;
            g.shardRb.angularVelocity = w;

            if (plantObjectBase != null) {
                // Shards and particles are reparented out of the pot before it is destroyed,
                // otherwise they would be destroyed with it.
                g.transform.SetParent(plantObjectBase.transform.parent);
            }
            else {
                g.transform.SetParent(transform.parent);
            }
        }
        if (plantObjectBase != null) {
            smashParticles.transform.parent = plantObjectBase.transform.parent;
        }
        else {
            smashParticles.transform.parent = transform.parent;
        }
        smashParticles.SetActive(true);
        if (plant) {
            plantObjectBase.OnPottedBreak();
            plantObjectBase.myPot = null;
            plantRB.isKinematic = false;
            plant.layer = LayerMask.NameToLayer("Grabbable");
        }
        // Whatever the manipulator holds, either the pot or its plant, is dropped so it doesn't
        // keep referring to a destroyed object.
        if (this == EagerMaster.instance.leashGrabbed || (plantObjectBase && plantObjectBase == EagerMaster.instance.leashGrabbed))
            Manipulator.instance.Drop(true);

        Destroy(gameObject);
        Destroy(this);
    }

    public bool hasPlant() {
        if (plant) return true;
        else return false;
    }

    protected override void OnCollisionEnter(Collision collision) {
        base.OnCollisionEnter(collision);

        // Collisions while the teleporter is moving the player are ignored. Otherwise, the high
        // relative speed would smash the pot.
        if (Teleporter.instance.isLerpingToPosition) return;    // Prevent breaking when teleporting.
        if (collision.relativeVelocity.magnitude > smashVelocityMin) {
            // An empty exclusion list means that any impact above smashVelocityMin breaks the pot.
            if (dontBreakOnColliders.Count > 0) {
                if (!dontBreakOnColliders.Contains(collision.gameObject)) {
                    BreakPot();
                }
            } else {
                BreakPot();
            }
        }
    }
}
