using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/*
 * File Purpose: This is a script for the teleportation mechanic
 */
public class Teleporter : MonoBehaviour
{
    // singleton
    public static Teleporter instance;                      // The instance for this class

    // teleporter
    public GameObject gun;                                  // The gun
    public GameObject teleportIndicator;                    // What's going to be used for teleportation indicator
    private Renderer teleportIndicatorRenderer;
    public ParticleSystem teleportParticles;                // The sparkles that appear when the player teleports
    public Color yesColor;                                  // The material that the indicator will have when it can teleport
    public Color noColor;                                   // The material that the indicator will have when it cannot teleport
    public bool dropOnTeleport = false;                     // Should picked up items be dropped when teleport is initiated?
    public bool orientOnSurface = false;                    // Should the head be forced the opposite way of the surface normal?
    [CurveRange(0, 1, -1, 1)]
    public AnimationCurve fishEyeCurve;                     // Animation curve for teleport visuals
    [CurveRange(0, 1, 0, 1)]
    public AnimationCurve whooshVolumeCurve;                // Animation curve for audio volume

    // teleporter dash information
    public GameObject lineDash;                             // The original dash
    [Header("SFX")]
    [Space]
    public AudioEvent teleportSFX;                          // What plays when you teleport

    // Track where the teleporter is hitting
    private RaycastHit hitInfo;                             // Tells where the ray is hitting
    [HideInInspector] public Vector3 hitPoint;              // Tells the point where the ray is hitting
    private RaycastHit hit;

    // teleporter mechanics
    [HideInInspector] public bool isLerpingToPosition = false;  // Is the player in the middle of teleporting?
    private float t;                                        // Track progress between two points
    private bool cancelDisabled = false;                    // Is button cancelling disabled?

    // calculating v0
    private bool canTeleportInternal = false;               // Tracks whether teleporting is possible
    private float timeHeld = 0.0f;                          // Track how long the trigger is held (for math only)
    public float minHoldTime = 0.14f;                       // The minimum amount of time the player has to hold the teleport trigger
    private Vector3 rayDirection;                           // The direction the ray is going towards
    public float lerpSpeed = 0.06f;                         // Seconds of teleport travel per unit of distance
    private float lerpDuration;                             // Lerp Duration between start and end positions
    private float lerpPercentage;                           // Track progress between two points
    public float minTeleportDot = 0.5f;                     // Min dot product between normal and world up for max distance
    private bool gunStuckInCollider = false;                // Is the gun stuck in a collider?
    private const float gunStuckRadius = 0.01f;             // The radius of the gun stuck check

    // dash stuff
    private GameObject lineDashParent;                      // Where all the Dashes are placed
    private Vector3 positionParameter;                      // Determining the position while achieving a nice arc
    private Vector3 velocity;                               // Determining velocity for more accurate arc
    private Vector3 gravity;                                // Determining gravity for more accurate arc
    private float endLength;                                // Track end of line length
    private float endInteration;                            // Track end of interation length
    public int dashIterations = 25;                         // The number of dash objects
    public float dashIterationLength = 0.05f;               // The Length of dashes to be traveled for each interation
    public int rayIterations = 60;                          // The number of ray segments
    public float rayIterationLength = 0.05f;                // The Length of each ray segment
    public float dashScaleCoefficient = 3f;                 // Determining dash scale
    public float teleportStrength = 4f;                     // Initial speed of the teleport arc
    public float gravityCoefficient = 1.0f;                 // How much the teleporter dash is affected by gravity
    private LayerMask layers;                               // What layers does the ray interact with?

    // trajectory logic stuff
    private Vector3 trajectoryDir = Vector3.zero;           // The direction of the trajectory
    private Vector3 trajectoryPos = Vector3.zero;           // The position of the trajectory
    private Vector3 oldTrajectoryPos = Vector3.zero;        // The previous trajectory position
    private List<GameObject> lineDashes = new List<GameObject>();

    // headroom/collision check stuff
    public float headroomSphereRadius = 0.35f;
    private RaycastHit[] headroomHits = new RaycastHit[nHeadRoomHits];
    private Collider[] headroomCols = new Collider[nHeadRoomHits];
    private const int nHeadRoomHits = 20;
    private Vector3? spherecastLoc;               // the location of the spherecast check for headroom
    private bool spherecastHit;

    // booleans
    private bool teleportEnabled = true;

    // start and end positions for teleportation
    private Vector3 _startPos = Vector3.zero;
    private Vector3 _endPos = Vector3.zero;

    // start and end rotation for teleportation
    private Quaternion _startRot = Quaternion.identity;
    private Quaternion _endRot = Quaternion.identity;

    // where the head will end up after teleporting
    private Vector3 headDestination;

    [HideInInspector] public float timeToLerp = 0.1f;   // Amount of seconds it will take to lerp between two points
    [CurveRange(0, 1, 0, 1)]
    public AnimationCurve rotationCurve =               // How should the delta time of the classic lerp interpolate?
        AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);       // Default lerp with curve
    [CurveRange(0, 1, -1, 1)]
    public AnimationCurve positionCurve =               // How should the delta time of the classic lerp interpolate?
        AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);                 // Defalt in that it's smooth in the first and last segments

    // events
    public delegate void OnFinishTeleportEventHandler(Vector3 startPos, Vector3 endPos);
    public static event OnFinishTeleportEventHandler OnFinishTeleportEvent;
    #region MonoBehaviors

    /// <summary>
    /// Awake is an 'Initialize' function to set up all the variables for later in the code
    /// </summary>
    void Awake()
    {
        // Last Awake wins. The static methods below dereference instance, so calling them before
        // any Teleporter has woken throws.
        instance = this;
        // If the teleport indicator has not been assigned...
        if (teleportIndicator == null)
        {
            // ... create an indicator, destroy its collider, assign a material, and set its default scale.
            teleportIndicator = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            teleportIndicator.name = "Teleport Indicator";
            // The collider is removed so the arc's raycasts and sphere checks never hit the
            // indicator itself.
            Destroy(teleportIndicator.GetComponent<SphereCollider>());
            // sharedMaterial is changed, not a copy, so every renderer sharing the primitive's
            // default material takes this colour.
            teleportIndicator.GetComponent<Renderer>().sharedMaterial.color = yesColor;
            teleportIndicator.transform.localScale = Vector3.one * 0.5f;
        }
        teleportIndicatorRenderer = teleportIndicator.GetComponent<Renderer>();

        // Un-assign the Teleporter from its parent so it doesn't move
        teleportIndicator.transform.SetParent(null);
        // Detached and moved to the VVR_ROOT scene so the indicator stays in world space and
        // doesn't follow the controller.
        SceneManager.MoveGameObjectToScene(teleportIndicator, SceneManager.GetSceneByName("VVR_ROOT"));

        // Create gameobject to hold the line dashes
        lineDashParent = new GameObject();
        SceneManager.MoveGameObjectToScene(lineDashParent, SceneManager.GetSceneByName("VVR_ROOT"));
        lineDashParent.name = "DashParent";

        // Create a new instance of a dash (in case of forgetting to assign one)
        if (lineDash == null)
        {
            lineDash = new GameObject("TempDash");
        }
    }

    /// <summary>
    /// Start is for initializing variables after awake, or before the first frame
    /// In this case, it's setting the Teleport indicator to not active since we don't need it yet
    /// </summary>
    void Start()
    {
        // Set our indicators to default not active
        teleportIndicator.SetActive(false);

        // Mask of every layer except these five, used by all arc and headroom queries. A missing
        // layer name gives -1, and 1 << -1 sets bit 31 because C# masks the shift count.
        layers = ~(
            (1 << LayerMask.NameToLayer("Vacuumed"))
            | (1 << LayerMask.NameToLayer("Vacuum"))
            | (1 << LayerMask.NameToLayer("FaceHugger"))
            | (1 << LayerMask.NameToLayer("Held"))
            | (1 << LayerMask.NameToLayer("UniqueCollision"))
        );
    }

    /// <summary>
    /// FixedUpdate is for updating all things physicsy
    /// </summary>
    void FixedUpdate()
    {
        // if the teleporter is initiated...
        if (isLerpingToPosition)
        {
            // This may call StopTeleport, which clears isLerpingToPosition, so the finish event
            // below fires only in the fixed step that completes the glide.
            LerpToPositionSpeed(_startPos, _endPos, _startRot, _endRot);
            if (!isLerpingToPosition && OnFinishTeleportEvent != null)
            {
                OnFinishTeleportEvent(_startPos, _endPos);
            }
            // Runs on every fixed step of the glide, including the final one.
            if (EagerMaster.instance.leashGrabbed) {
                EagerMaster.instance.leashGrabbed.onTeleport();
            }
        }
    }

    /// <summary>
    /// Update is for updating all things NOT physicsy
    /// </summary>
    void Update()
    {
        if (teleportEnabled)
        {
            // when player presses teleport trigger...
            if (GvrController.AppButtonDown && !cancelDisabled)
            {
                // reset the time it's held down
                timeHeld = 0;
            }

            // when player holds the trigger, show indicator and where they will be placed
            if (GvrController.AppButton && !cancelDisabled)
            {
                // tick up the time it's held down
                timeHeld += Time.deltaTime;

                // True only on the first frame of a hold, so the tool switch and grab shortening
                // happen once per press.
                if (!teleportIndicator.activeSelf)
                {
                    CursorReticle.instance.cursorTransform.gameObject.SetActive(false);
                    EagerMaster.instance.currentTool = EagerMaster.Tool.Teleporter;
                    if (Manipulator.instance.grabTargetDistance > 1.0f &&
                        Manipulator.instance.currentManipulatorMode != Manipulator.manipulatorMode.vacuum)
                        Manipulator.instance.AnimateGrabToLength(1.0f, 0.2f, dropOnTeleport);
                }

                // Set the ray direction
                rayDirection = EagerMaster.instance.player.transform.rotation * (GvrController.Orientation * Vector3.forward);

                // Start hit point at zero
                CalculateHitPoint(ref this.hitPoint);

                DrawDashes();

                // Show blue indicator if you can teleport
                float hmd_up_dot = Vector3.Dot(EagerMaster.instance.player.transform.up, rayDirection);
                // A dot above 0.93 means the ray is within about 21.6 degrees of the player's up,
                // so the arc is hidden and teleporting is refused.
                if (hmd_up_dot > 0.93f) {
                    ToggleLine(false);
                    teleportIndicator.SetActive(false);
                    canTeleportInternal = false;
                } else {
                    if (CursorReticle.instance.cursorTransform.gameObject.activeSelf) {
                        CursorReticle.instance.gameObject.SetActive(false);
                        Manipulator.instance.tipMesh.SetActive(false);
                    }
                    ToggleLine(true);
                }
                    
                // This follows hitPoint even when nothing was hit. hitInfo.normal then still holds
                // the last hit's normal.
                teleportIndicator.transform.position = hitPoint;
                teleportIndicator.transform.up = hitInfo.normal;
            }

            // when player lets go of the teleport trigger...
            if (GvrController.AppButtonUp && !cancelDisabled)
            {
                ToggleLine(false);
                EagerMaster.instance.currentTool = EagerMaster.Tool.Leash;

                // teleport if the player held the trigger long enough
                if (canTeleportInternal && timeHeld > minHoldTime)
                {
                    isLerpingToPosition = true;

                    if (orientOnSurface)
                    {
                        // Initiate teleport
                        positionParameter = new Vector3(hitPoint.x, hitPoint.y, hitPoint.z);
                        TeleportToPosition(positionParameter, hitInfo.normal);
                    }
                    else
                    {
                        // Initiate teleport
                        positionParameter = new Vector3(hitPoint.x, hitPoint.y, hitPoint.z);
                        TeleportToPosition(positionParameter);
                    }
                }

                // Not teleporting, so get rid of the indicator
                else
                {
                    teleportIndicator.SetActive(false);
                    teleportIndicator.transform.position = EagerMaster.instance.player.transform.position;
                }
            }
            // Runs every frame while enabled. The colour reflects the latest CalculateHitPoint
            // result.
            if (!canTeleportInternal)
            {
                teleportIndicatorRenderer.sharedMaterial.color = noColor;
            }
            else
            {
                teleportIndicatorRenderer.sharedMaterial.color = yesColor;
            }

        }

        // Outside the teleportEnabled check, so a cancel always ends at the next release, even
        // while teleporting is disabled.
        if (GvrController.AppButtonUp)
        {
            cancelDisabled = false;
        }
    }
    #endregion MonoBehaviors

    /// <summary>
    /// Calculates the hit point 
    /// </summary>
    /// <param name="hitPoint"></param>
    void CalculateHitPoint(ref Vector3 hitPoint)
    {

        // Arc position is gun + v·τ + ½·g·τ² with τ = (i+1)·rayIterationLength. With the defaults,
        // 59 segments reach τ = 2.95 s, which at strength 4 is up to 11.8 units along the aim
        // before gravity.
        velocity = rayDirection * teleportStrength;
        gravity = gravityCoefficient * Physics.gravity;
        
        oldTrajectoryPos = gun.transform.position;

        // Rays that start inside a collider don't report it, so a gun buried in geometry would let
        // the arc pass through walls. Teleporting is blocked instead.
        gunStuckInCollider = Physics.CheckSphere(gun.transform.position, gunStuckRadius, layers, QueryTriggerInteraction.Ignore);
        spherecastLoc = null;
        spherecastHit = false;

        if (gunStuckInCollider)
        {
            canTeleportInternal = false;
            return;
        }

        // find teleport vector from head to trigger
        for (int i = 0; i < rayIterations - 1; i++)
        {

            trajectoryPos =
                velocity * (i + 1) * rayIterationLength +
                gravity * Mathf.Pow((i + 1) * rayIterationLength, 2) * 0.5f +
                gun.transform.position;

            trajectoryDir = trajectoryPos - oldTrajectoryPos;
            hitPoint = trajectoryPos;
            if (Physics.Raycast(
            oldTrajectoryPos,
            trajectoryDir.normalized,
            out hitInfo,
            trajectoryDir.magnitude,
            layers,
            QueryTriggerInteraction.Ignore))
            {
                hitPoint = hitInfo.point;
                endLength = hitInfo.distance;
                // Arc time at the start of the hit segment. DrawDashes compares its own dash times
                // against this value.
                endInteration = i * rayIterationLength;

                // Landing needs all three: a surface facing up (within 60 degrees for the default
                // 0.5), the Teleport layer, and no DontTeleportThrough collider within 0.1 of the
                // hit.
                if (Vector3.Dot(hitInfo.normal, Vector3.up) > minTeleportDot &&
                    hitInfo.transform.gameObject.layer == LayerMask.NameToLayer("Teleport") &&
                   !Physics.CheckSphere(hitPoint, 0.1f, 1 << LayerMask.NameToLayer("DontTeleportThrough")))
                {
                    // Headroom is tested with a 0.35-radius sphere 1.5 units above the landing
                    // point. Only the first 20 overlaps fit in the buffer.
                    Vector3 spherecastPos = (hitInfo.point + Vector3.up * 1.5f);
                    spherecastLoc = spherecastPos;
                    int nHeadroomHits = Physics.OverlapSphereNonAlloc(spherecastPos, headroomSphereRadius, headroomCols, layers);
                    bool hitTrigger = true;
                    for (int checki = 0; checki < nHeadroomHits; ++checki)
                    {
                        // The overlap query can return triggers, so they are skipped. Any solid
                        // collider blocks the teleport.
                        if (headroomCols[checki].isTrigger) continue;

                        hitTrigger = false;
                        spherecastHit = true;
                        break;
                    }

                    canTeleportInternal = hitTrigger;
                }
                else
                {
                    canTeleportInternal = false;
                }
                teleportIndicator.SetActive(true);
                return;
            }

            // Derivation for position logic
            oldTrajectoryPos = trajectoryPos;
        }
        teleportIndicator.SetActive(false);
        // With no hit, the cut-off is set to the last segment so every dash is drawn along the
        // full arc.
        endInteration = (rayIterations - 2) * rayIterationLength;
        canTeleportInternal = false;
    }


    int marchingDashes
    {
        get
        {
            // The dash count ramps up over twice minHoldTime. With the defaults (25 dashes, 0.28
            // s), a hold of 0.14 s shows floor(0.14·25/0.28) = 12.
            if (timeHeld < minHoldTime * 2f)
            {
                return Mathf.FloorToInt(timeHeld * dashIterations / (minHoldTime * 2f));
            }
            else
            {
                return dashIterations;
            }
        }
    }
    Vector3 oldDashPos;
    Vector3 dashDir;
    Vector3 dashPos = Vector3.one;
    void DrawDashes()
    {
        oldDashPos = Vector3.zero;
        dashDir = Vector3.zero;
        dashPos = Vector3.one;
        velocity = rayDirection * teleportStrength;
        gravity = gravityCoefficient * Physics.gravity;

        oldDashPos = Vector3.zero;

        // Draws marchingDashes − 1 dashes, spaced 0.05 s apart in arc time by default, on the same
        // curve as the raycast.
        for (int i = 0; i < marchingDashes - 1; i++)
        {

            // Set dash position
            dashPos = oldDashPos;
            dashPos = gun.transform.position + dashPos;

            // Set object on position for dash
            AssignDashAt(i, dashPos);

            dashDir =
            velocity * (i + 1) * dashIterationLength +
            gravity * Mathf.Pow((i + 1) * dashIterationLength, 2) * 0.5f;

            oldDashPos = dashDir;
            dashDir = gun.transform.position + dashDir;

            // Past the hit segment's time, once a dash lies farther from that segment's start than
            // the hit distance, it is beyond the surface. All remaining dashes collapse onto the
            // current position.
            if (endInteration < (i + 1) * dashIterationLength)
                if (endLength * endLength < (oldTrajectoryPos - dashDir).sqrMagnitude)
                {
                    // AssignDashAt already sized the pool to marchingDashes − 1, so j stays in
                    // range.
                    for (int j = i; j < marchingDashes - 1; j++)
                    {
                        lineDashes[j].transform.position = dashPos;
                    }
                    teleportIndicator.SetActive(true);
                    return;

                }
        }
    }

    // AssignDashAt creates dashes at the position calculated if there isn't enough to render the line
    void AssignDashAt(int index, Vector3 pos)
    {
        // make objects for each dash if they haven't been created yet
        while (lineDashes.Count < marchingDashes - 1)
        {
            // The pool grows until it holds exactly marchingDashes − 1 dashes. It shrinks from the
            // front when the count drops.
            GameObject createdDash = Instantiate(lineDash, pos, Quaternion.identity, lineDashParent.transform);
            createdDash.transform.localScale = new Vector3(1, 1, 1) * dashScaleCoefficient;
            lineDashes.Add(createdDash);
        }

        while (lineDashes.Count > marchingDashes - 1)
        {
            Destroy(lineDashes[0]);
            lineDashes.RemoveAt(0);
        }

        // Update the position of the specified dash
        lineDashes[index].transform.position = pos;
    }

    #region teleportation
    /// <summary>
    /// Lerps from the start position to the end position
    /// 
    /// No speed
    /// </summary>
    /// <param name="startPos"></param>
    /// <param name="endPos"></param>
    void LerpToPosition(Vector3 startPos, Vector3 endPos)
    {
        // Advances t as a fraction of timeToLerp and does nothing once t reaches 1.
        if (t >= 0 && t < 1)
        {
            t += Time.deltaTime / timeToLerp;
            EagerMaster.instance.player.transform.position = Vector3.Lerp(startPos, endPos, t);
        }
    }

    /// <summary>
    /// Lerps from the start position to the end position
    /// Before using, make sure a lerp duration has been assigned (for calculations)
    /// 
    /// Speed
    /// </summary>
    /// <param name="startPos"></param>
    /// <param name="endPos"></param>
    /// <param name="startRot"></param>
    /// <param name="endRot"></param>
    void LerpToPositionSpeed(Vector3 startPos, Vector3 endPos, Quaternion startRot, Quaternion endRot)
    {
        // Track time
        t += Time.deltaTime;

        // speed = distance / time
        lerpPercentage = Mathf.Clamp01(t / lerpDuration);

        // lerp togehter the two positions
        EagerMaster.instance.player.transform.position = Vector3.Lerp(startPos, endPos, positionCurve.Evaluate(lerpPercentage));
        // Rotation follows its own curve, so facing can settle at a different pace from position.
        EagerMaster.instance.player.transform.rotation = Quaternion.Lerp(startRot, endRot, rotationCurve.Evaluate(lerpPercentage));

        // Check if lerp percentage is 1 so the teleport is finished
        if (lerpPercentage >= 1.0f)
        {
            StopTeleport();
            return;
        }
    }

    /// <summary>
    /// Stops the teleporting
    /// </summary>
    public void StopTeleport()
    {
        //Resets game object states
        teleportIndicator.SetActive(false);
        if (Manipulator.instance.currentManipulatorMode == Manipulator.manipulatorMode.grab &&
            EagerMaster.instance.leashGrabbed != null)
        {
            CursorReticle.instance.cursorTransform.gameObject.SetActive(true);
        }


        //Reset the hitpoint to the player position
        hitPoint = EagerMaster.instance.player.transform.position;
        teleportIndicator.transform.position = EagerMaster.instance.player.transform.position;
        isLerpingToPosition = false;
        teleportParticles.Stop();
        teleportParticles.Clear();

        // Resets all glide state so the next TeleportToPosition starts clean.
        lerpPercentage = 1.0f;

        // Resets timeHeld
        timeHeld = 0;
        t = 0;
    }

    /// <summary>
    /// Teleports to a position (does not change orientation)
    /// </summary>
    /// <param name="endPos"></param>
    public void TeleportToPosition(Vector3 endPos)
    {
        TeleportToPosition(endPos, EagerMaster.instance.player.transform.up);
    }

    /// <summary>
    /// Teleports to a position AND changes orientation
    /// </summary>
    /// <param name="endPos"></param>
    /// <param name="upVector"></param>
    public void TeleportToPosition(Vector3 endPos, Vector3 upVector)
    {
        // Assign the end position
        _endPos = endPos;

        // Restart the T
        t = 0f;

        // Gives the position to _startPos
        _startPos = EagerMaster.instance.player.transform.position;
        _startRot = EagerMaster.instance.player.transform.rotation;
        // Turns the player's current up onto upVector and keeps the rest of the orientation. With
        // the player's own up this is no rotation.
        _endRot = Quaternion.FromToRotation(EagerMaster.instance.player.transform.up, upVector) * _startRot;

        //if no change, don't do anything
        if (_endPos == _startPos)
            return;

        // This is for the particles of the teleporter
        headDestination = endPos;
        // Particles aim at head height above the landing point.
        headDestination.y += 1.5f;

        // Make the time to teleport equal to the distance
        lerpDuration = Vector3.Distance(_endPos, _startPos) * lerpSpeed;

        // let particles do stuff if the movement is at least semi-substantial
        if (lerpDuration > 0.25f)
        {
            teleportParticles.transform.parent.LookAt(headDestination);
            teleportParticles.Play();
        }
        // Runs on a shared coroutine host with this object as owner.
        GlobalCoroutineContainer.AddThread(playTeleportSound(lerpDuration), this);

        lerpPercentage = 0;

        // enable teleport lerping
        isLerpingToPosition = true;
    }

    IEnumerator playTeleportSound(float time)
    {
        // Timed to land 0.4 s before arrival.
        yield return new WaitForSeconds(time - 0.4f);
        // lerpDuration is read when the sound plays, not when it was queued. A 0.6 s glide gives
        // volume 0.48, and glides of 1 s or more cap at 0.8.
        teleportSFX.randVolume = Mathf.Clamp01(lerpDuration) * 0.8f;
        teleportSFX.Play();
    }
    #endregion

    /// <summary>
    /// Turns on and off the line
    /// </summary>
    public void ToggleLine(bool flag)
    {
        lineDashParent.SetActive(flag);
    }

    void OnDrawGizmos()
    {
        if (Application.isPlaying)
        {
            Matrix4x4 originalMatrix;
            if (spherecastLoc.HasValue)
            {
                originalMatrix = Gizmos.matrix;
                Gizmos.matrix = Matrix4x4.identity;
                Gizmos.color = spherecastHit ? Color.red : Color.green;
                Gizmos.DrawSphere(spherecastLoc.Value, headroomSphereRadius);
                Gizmos.matrix = originalMatrix;
            }

            Gizmos.color = Color.blue;
            // Marks a point straight along the controller ray at the last hit distance, measured
            // from the camera.
            Gizmos.DrawWireSphere(hitInfo.distance * (EagerMaster.instance.player.transform.rotation * (GvrController.Orientation * Vector3.forward)) + EagerMaster.instance.mainCamera.transform.position, 0.07f);

            Gizmos.color = Color.magenta;
            Gizmos.DrawRay(trajectoryPos, trajectoryDir);
        }

        if (GvrController.AppButton && teleportEnabled)
        {
            Gizmos.color = gunStuckInCollider ? Color.red : new Color(0f, 1f, 0.4f);
            Gizmos.DrawWireSphere(gun.transform.position, gunStuckRadius);
        }
    }

    /// <summary>
    /// Sets the teleport enabled
    /// </summary>
    /// <param name="enabledIn"></param>
    public static void SetTeleportEnabled(bool enabledIn)
    {
        // Requires instance to be set.
        instance.teleportEnabled = enabledIn;
        Debug.Log("<color=##ffdf2bff>TeleportEnabled is now " + enabledIn + "</color>");
    }

    /// <summary>
    /// Disables until re-pressed
    /// </summary>
    public static void CancelDisableTeleport()
    {
        // Only cancels during a hold. cancelDisabled stays set until the button is released.
        if (GvrController.AppButton)
        {
            instance.cancelDisabled = true;
            instance.ToggleLine(false);
            EagerMaster.instance.currentTool = EagerMaster.Tool.Leash;
            instance.teleportIndicator.SetActive(false);
            instance.teleportIndicator.transform.position = EagerMaster.instance.player.transform.position;
        }
    }

    /// <summary>
    /// Returns true or false for the current state of teleportation
    /// </summary>
    /// <returns></returns>
    public static bool GetTeleportEnabled()
    {
        return instance.teleportEnabled;
    }
}
