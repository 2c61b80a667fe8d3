/*
 * Drives a physics-moved character along the floor. Public calls pick a walk mode and target.
 * FixedUpdate turns that mode into a horizontal velocity toward the target, then adds a vertical
 * velocity that keeps the feet on the ground plus a curve-shaped bounce. Update turns the body to
 * face its motion or a look target. Arriving at a stop point fires a one-shot callback, pacing
 * alternates between two stored points, and follow mode steps around a ring of points toward the
 * one nearest the main camera; horizontal motion is dropped whenever the main camera stands just
 * ahead.
 */
using UnityEngine;

public class HernandezMovementController : MonoBehaviour
{
    //TWEAKABLES
    [SerializeField]
    float walkSpeed = 3;
    [SerializeField]
    float slowWalkSpeed = 3;
    [SerializeField]
    float lookSpeed = 10;
    [SerializeField]
    float walkingBounceHeight = .5f;
    [SerializeField]
    float slowWalkingBounceHeight = .35f;
    [SerializeField]
    float bouncesPerUnitWalked = 1;
    [SerializeField]
    float jumpingJackSpeed = 3f;

    //OFFICE MOVEMENT POINTS
    [SerializeField]
    Transform officeStandingPoint;
    [SerializeField]
    Transform officeMemoPacingPointA;
    [SerializeField]
    Transform officeMemoPacingPointB;

    //GYM MOVEMENT POINTS
    [SerializeField]
    Transform gymStandingPoint;
    [SerializeField]
    Transform gymLiftingPoint;

    //RESTORATION MOVEMENT POINTS
    [SerializeField]
    Transform[] restorationPlayerFollowPoints;

    //MISC REFERENCES
    [SerializeField]
    Renderer footRenderer;
    [SerializeField]
    LayerMask floorMask;
    [SerializeField]
    AnimationCurve walkingBounce;
    public delegate void HernandezMovementCallback();
    /// <summary>
    /// One-shot: cleared as it fires on arrival, so each WalkToGym call triggers it at most
    /// once.
    /// </summary>
    HernandezMovementCallback arrivedAtTargetCallback = null;
    /// <summary>
    /// Fires each time the bounce curve rises past 0.35 during jumping jacks; unlike the arrival
    /// callback, it stays set until DoJumpingJacks is called again.
    /// </summary>
    HernandezMovementCallback jumpingJackPeakCallback = null;
    Transform lookAtTarget = null;

    private enum WalkMode
    {
        stopOnArrive, pace, stopped, jumpingJacks, restorationFollowPlayer
    }
    /// <summary>
    /// stopped and jumpingJacks give no horizontal velocity; the other three modes compute a target
    /// on every physics step.
    /// </summary>
    WalkMode mWalkMode = WalkMode.stopped;
    Vector3 destination;
    Vector3[] pacingPoints;
    Vector3 target;
    int paceTargetIndex = 0;
    /// <summary>
    /// Follow state: the target index is the ring point nearest the camera, the next index is the
    /// neighbour being walked to, and the last visited index is where hop counting starts.
    /// </summary>
    int followPlayerTargetIndex = 0;
    int followPlayerNextIndex = 0;
    int lastVisitedFollowIndex = 0;
    Vector3 xzVelocity;
    /// <summary>
    /// Bounce progress from 0 to bouncesPerUnitWalked; it advances by distance while moving and by
    /// time otherwise.
    /// </summary>
    float bounceTravelCounter = 0;
    bool slowWalking = false;
    Transform dummyLookAtTarget;
    float oldBounceCurveScalar;
    /// <summary>
    /// Editor view: magenta marks the office and gym points, blue the last visited follow point,
    /// yellow the next one and cyan the target. The sphere ahead of the body turns red when the
    /// camera would block motion toward the current target.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(officeStandingPoint.position, 0.2f);
        Gizmos.DrawWireSphere(officeMemoPacingPointA.position, 0.2f);
        Gizmos.DrawWireSphere(officeMemoPacingPointB.position, 0.2f);
        Gizmos.DrawWireSphere(gymStandingPoint.position, 0.2f);
        Gizmos.DrawWireSphere(gymLiftingPoint.position, 0.2f);

        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(restorationPlayerFollowPoints[lastVisitedFollowIndex].position, 0.25f);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(restorationPlayerFollowPoints[followPlayerNextIndex].position, 0.25f);

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(restorationPlayerFollowPoints[followPlayerTargetIndex].position, 0.25f);

        float collisionCheckDistance = 1;
        Gizmos.color = isBlockedByPlayer(ExtensionFunctions.Flatten(target - transform.position).normalized) ? Color.red : new Color(.2f,.8f,.4f);
        Gizmos.DrawWireSphere(transform.position + transform.forward * collisionCheckDistance, lookForPlayerStopRadius);

        HernandezHelperBody.DrawPath(restorationPlayerFollowPoints, true);
    }
    void Awake()
    {
        mRigidbody = GetComponent<Rigidbody>();
    }
    void Update()
    {
        // Faces the horizontal velocity when moving faster than 0.01 per second, otherwise the
        // flattened direction to the look target; with neither, the rotation is left as it is.
        Vector3 lookForwardNormal = Vector3.zero;
        Vector3 movementForwardNormal = ExtensionFunctions.Flatten(mRigidbody.velocity);
        if(movementForwardNormal.magnitude >= 0.01f)
        {
            lookForwardNormal = movementForwardNormal;
        }
        else if(lookAtTarget != null)
        {
            lookForwardNormal = ExtensionFunctions.Flatten(lookAtTarget.position - transform.position).normalized;
        }
        if (lookForwardNormal != Vector3.zero)
        {
            // Quaternion.Slerp clamps t to 0..1, so with lookSpeed 10 at 60 frames per second t is
            // about 0.17, and each frame covers about a sixth of the remaining turn.
            float t = lookSpeed * Time.deltaTime;
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(lookForwardNormal, Vector3.up), t);
        }
    }

    Rigidbody mRigidbody;
    private float lookForPlayerForwardOffset = 1f;
    private float lookForPlayerStopRadius = 1.5f;

    private void FixedUpdate()
    {
        Vector3 forwardNormal = transform.forward;

        //if we are in a walk mode in which we want to move at some point
        if (mWalkMode != WalkMode.stopped && mWalkMode != WalkMode.jumpingJacks)
        {
            //calculate our target
            target = Vector3.zero;
            if (mWalkMode == WalkMode.stopOnArrive)
            {
                target = destination;
            }
            else if (mWalkMode == WalkMode.pace)
            {
                //go to one pace point and then then next will succeed it
                paceTargetIndex = paceTargetIndex % pacingPoints.Length;
                target = pacingPoints[paceTargetIndex];
            }
            else if (mWalkMode == WalkMode.restorationFollowPlayer)
            {
                target = getClosestFollowPointToPlayer();
            }
            // Flattening keeps height differences from tilting the velocity; the vertical part
            // comes separately from the bounce.
            forwardNormal = ExtensionFunctions.Flatten(target - transform.position).normalized;
            xzVelocity = forwardNormal * (slowWalking ? slowWalkSpeed : walkSpeed);
        }
        else
        {
            xzVelocity = Vector3.zero;
        }

        //if we should be arriving at a position, but we are close enough...
        if (mWalkMode == WalkMode.stopOnArrive && Vector3.Distance(transform.position.Flatten(), destination.Flatten()) <= 0.1f)
        {
            // Arrival is judged on horizontal distance alone, within 0.1 units; clearing the field
            // before the call keeps the same callback from firing again on the next physics step.
            HernandezMovementCallback callback = arrivedAtTargetCallback;
            arrivedAtTargetCallback = null;
            //stop moving
            mWalkMode = WalkMode.stopped;
            //if we should do something about arriving, do that thing
            if (callback != null)
            {
                // Invoked after the mode is set to stopped, so a callback can start a new walk
                // or set a new arrival callback.
                callback();
            }
        }
        //if we should be pacing and we are within some distance threshold of the target, head to the next point
        if (mWalkMode == WalkMode.pace && Vector3.Distance(ExtensionFunctions.Flatten(transform.position), ExtensionFunctions.Flatten(pacingPoints[paceTargetIndex])) <= .1f)
        {
            // Advances and wraps, so with two points the index goes 0, 1, 0; the new point is used
            // as the target from the next physics step.
            paceTargetIndex = (++paceTargetIndex) % pacingPoints.Length;
        }
        //if we should follow the player and we are close enough, try to continue to the next point
        if(mWalkMode == WalkMode.restorationFollowPlayer)
        {
            // Reaching the next ring point records it as visited, so hop counting restarts from
            // there; if it is also the target nearest the camera, horizontal velocity is zeroed so
            // the body waits there.
            float distToNextFollowPoint = Vector3.Distance(ExtensionFunctions.Flatten(transform.position), ExtensionFunctions.Flatten(restorationPlayerFollowPoints[followPlayerNextIndex].position));
            if(distToNextFollowPoint <= .1f)
            {
                lastVisitedFollowIndex = followPlayerNextIndex;
                if(followPlayerNextIndex == followPlayerTargetIndex)
                {
                    xzVelocity = Vector3.zero;
                }
            }
        }

        //tick the bounce travel
        if(mWalkMode == WalkMode.jumpingJacks )
        {
            tickBounceTravel(true);
        }
        else if(xzVelocity.magnitude != 0)
        {
            adjustBounceTravelByXZMovement();
        }
        else
        {
            tickBounceTravel(false);
        }

        //fold it into the final y velocity
        float yVelocity = getBouncedHeightVelocity();
        // A blocking camera cancels only horizontal motion; the vertical velocity still holds the
        // feet on the floor and keeps the bounce going.
        Vector3 actualXzVelocity = isBlockedByPlayer(forwardNormal) ? Vector3.zero : xzVelocity;
        mRigidbody.velocity = new Vector3(actualXzVelocity.x, getBouncedHeightVelocity(), actualXzVelocity.z);
    }

    /// <summary>
    /// Probes a point one unit from the body along the given direction, and reports blocked when
    /// the main camera is within lookForPlayerStopRadius of it in the horizontal plane; with the
    /// default 1.5, a camera 2 units straight ahead is 1 unit from the probe and blocks.
    /// </summary>
    private bool isBlockedByPlayer(Vector3 dirToTarget)
    {
        float collisionCheckDistance = 1;
        Vector3 checkTarget = transform.position + dirToTarget * collisionCheckDistance;
        return lookForPlayerStopRadius > Vector3.Distance(Camera.main.transform.position.Flatten(), checkTarget.Flatten());
    }

    //adjust the bounce traveling variable so that it will be dependent on your horizontal traveling distance
    void adjustBounceTravelByXZMovement()
    {
        // With walkSpeed 3, a 0.02 step and bouncesPerUnitWalked 1, the counter moves 0.06 per
        // step: 0.98 becomes 1.04, which wraps to 0.04, giving one bounce per unit walked.
        bounceTravelCounter += xzVelocity.magnitude * Time.fixedDeltaTime;
        while (bounceTravelCounter > bouncesPerUnitWalked)
        {
            bounceTravelCounter -= bouncesPerUnitWalked;
        }
    }

    //adjust the bounce travelling variable so that it will be dependent on constant time
    void tickBounceTravel(bool loop)
    {
        // Inside FixedUpdate, Time.deltaTime reads the fixed step, so with the defaults 3 and 1
        // the loop runs three jumps per second of physics time.
        if (loop)
        {
            bounceTravelCounter += Time.deltaTime * jumpingJackSpeed;
            while (bounceTravelCounter > bouncesPerUnitWalked)
            {
                bounceTravelCounter -= bouncesPerUnitWalked;
            }
        }
        else
        {
            // Past the midpoint the counter runs up to the end, otherwise down to zero, and the
            // clamp holds it there, so the bounce settles at whichever end of the curve is closer.
            if (bounceTravelCounter > bouncesPerUnitWalked / 2)
            {
                bounceTravelCounter += Time.deltaTime * jumpingJackSpeed;
            }
            else
            {
                bounceTravelCounter -= Time.deltaTime * jumpingJackSpeed;
            }
            bounceTravelCounter = Mathf.Clamp(bounceTravelCounter, 0, bouncesPerUnitWalked);
        }
    }

    float getBouncedHeightVelocity()
    {
        RaycastHit hit = new RaycastHit();
        // Casts 9 units straight down from the pivot against floorMask; with no hit the method
        // returns 0, and the body gets no vertical velocity this step.
        if (Physics.Raycast(transform.position, Vector3.down, out hit, 9f, floorMask.value))
        {
            // Adding the gap between the pivot and the bottom of the foot renderer gives the pivot
            // height at which the feet touch the hit point.
            float groundHeight = hit.point.y + (transform.position.y - footRenderer.bounds.min.y);
            float normalizedBounceTravel = bounceTravelCounter / bouncesPerUnitWalked;
            float bounceHeight = slowWalking ? slowWalkingBounceHeight : walkingBounceHeight;
            float bounceCurveScalar = walkingBounce.Evaluate(normalizedBounceTravel);

            if(mWalkMode == WalkMode.jumpingJacks && jumpingJackPeakCallback != null && oldBounceCurveScalar < .35f && bounceCurveScalar >= .35f)
            {
                jumpingJackPeakCallback.Invoke();
            }
            oldBounceCurveScalar = bounceCurveScalar;

            float goalHeight = groundHeight + bounceHeight * bounceCurveScalar;
            // Returns the speed that closes the height gap in one physics step: a goal of 1.20, a
            // position of 1.18 and a 0.02 step give 1 unit per second upward.
            return (goalHeight - transform.position.y) / Time.fixedDeltaTime;
        }
        return 0;
    }

    /// <summary>
    /// Index of the ring point nearest this body in the horizontal plane, comparing plain
    /// distances; 0 is returned if no point is nearer than 999.
    /// </summary>
    int getClosestFollowPointToMe()
    {
        //calculate which point is closest to me
        float bestSqMagnitude = 999f;
        int closestIndex = 0;
        for (int i = 0; i < restorationPlayerFollowPoints.Length; i++)
        {
            float sqDist = Vector3.Distance(restorationPlayerFollowPoints[i].position.Flatten(), transform.position.Flatten());
            if (bestSqMagnitude > sqDist)
            {
                bestSqMagnitude = sqDist;
                closestIndex = i;
            }
        }
        return closestIndex;
    }

    //figure out which point is closest to the player and then correspondingly figure out which one of the points adjacent to me is closest
    Vector3 getClosestFollowPointToPlayer()
    {
        //calculate which point is closest to the player
        float bestSqMagnitude = 999f;
        // Sets followPlayerTargetIndex to the ring point nearest the main camera; if every point
        // is 999 or more away, the previous target stays.
        for (int i = 0; i < restorationPlayerFollowPoints.Length; i++)
        {
            float sqDist = Vector3.Distance(restorationPlayerFollowPoints[i].position.Flatten(), Camera.main.transform.position.Flatten());
            if (bestSqMagnitude > sqDist)
            {
                bestSqMagnitude = sqDist;
                followPlayerTargetIndex = i;
            }
        }
        if (followPlayerTargetIndex == followPlayerNextIndex)
        {
            return restorationPlayerFollowPoints[followPlayerNextIndex].position;
        }
        else
        {
            // Counts hops from the last visited point to the target going up and going down the
            // ring, then takes the shorter way, with ties going up. With 8 points, last visited 1
            // and target 6, going up takes 5 hops and going down takes 3, so next becomes 0.
            int cwHops = 0;
            int ccwHops = 0;
            
            int checkCW = lastVisitedFollowIndex;
            while (checkCW != followPlayerTargetIndex)
            {
                checkCW++;
                checkCW %= restorationPlayerFollowPoints.Length;
                cwHops++;
            }
            int checkCCW = lastVisitedFollowIndex;
            while (checkCCW != followPlayerTargetIndex)
            {
                checkCCW--;
                if(checkCCW < 0)
                {
                    checkCCW = restorationPlayerFollowPoints.Length - 1;
                }
                ccwHops++;
            }
            bool isCW = cwHops <= ccwHops;
            followPlayerNextIndex = lastVisitedFollowIndex + (isCW ? 1 : -1);
            if (followPlayerNextIndex < 0)
            {
                followPlayerNextIndex = restorationPlayerFollowPoints.Length - 1;
            }
            if (followPlayerNextIndex >= restorationPlayerFollowPoints.Length)
            {
                followPlayerNextIndex = 0;
            }
            return restorationPlayerFollowPoints[followPlayerNextIndex].position;
        }
    }

    /*PUBLIC METHODS*/

    public void PaceInOffice()
    {
        // Slow walking also lowers the bounce height; paceTargetIndex is not reset, and the modulo
        // in FixedUpdate keeps it in range for the new two-point array.
        slowWalking = true;
        mWalkMode = WalkMode.pace;
        pacingPoints = new Vector3[2] { officeMemoPacingPointA.position, officeMemoPacingPointB.position };
    }
    public void DoJumpingJacks(HernandezMovementCallback callback)
    {
        // Leaves slowWalking unchanged, so the jump height is whichever bounce height the last
        // walk used.
        jumpingJackPeakCallback = callback;
        mWalkMode = WalkMode.jumpingJacks;
    }
    public void WalkToGym(HernandezMovementCallback callback)
    {
        slowWalking = false;
        mWalkMode = WalkMode.stopOnArrive;
        arrivedAtTargetCallback = callback;
        destination = gymStandingPoint.position;
    }
    public void WalkToLiftPoint()
    {
        slowWalking = false;
        mWalkMode = WalkMode.stopOnArrive;
        // Leaves arrivedAtTargetCallback untouched, so a callback still pending from WalkToGym
        // fires on arrival here instead.
        destination = gymLiftingPoint.position;
    }
    public void StopWalking()
    {
        mWalkMode = WalkMode.stopped;
    }

    public void SetLookAtTarget(Transform targetIn)
    {
        // Steers the body only while it stands still; while walking it faces its velocity.
        lookAtTarget = targetIn;
    }

    public void TurnForAside(float angle)
    {
        // Any earlier helper object is destroyed first, so repeated calls leave at most one.
        if(dummyLookAtTarget != null)
        {
            Destroy(dummyLookAtTarget.gameObject);
        }
        dummyLookAtTarget = new GameObject().transform;
        dummyLookAtTarget.name = "Hernandez Dummy LookAtTarget";
        // Placed one unit away along the body's forward vector rotated angle degrees about world
        // up, so 90 means a quarter turn to its right as seen from above.
        dummyLookAtTarget.position = transform.position + Quaternion.AngleAxis(angle, Vector3.up) * transform.forward;
        dummyLookAtTarget.parent = transform.parent;
        SetLookAtTarget(dummyLookAtTarget);
    }

    public void FollowPlayer()
    {
        slowWalking = false;
        mWalkMode = WalkMode.restorationFollowPlayer;
        // Computes the camera target first, but the three assignments below overwrite every follow
        // index from the point nearest this body; the index before that point, clamped at 0,
        // counts as visited.
        getClosestFollowPointToPlayer();
        lastVisitedFollowIndex = Mathf.Max(getClosestFollowPointToMe() - 1, 0);
        followPlayerNextIndex = getClosestFollowPointToMe();
        followPlayerTargetIndex = getClosestFollowPointToMe();
    }
}
