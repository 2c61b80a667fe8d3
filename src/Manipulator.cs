/*
 * Drives a handheld tool with two modes. In grab mode it raycasts from the camera along the
 * controller pointer, presses buttons or leashes a rigidbody, and pulls it with physics forces
 * toward a point in front of the controller. In vacuum mode it holds an ObjectBlackHole on a short
 * leash and shows its fill level on a controller label. Update does the mode switching, the
 * swipe-driven controller animation and the per-mode work, and FixedUpdate applies the leash
 * forces. Other code reaches the single instance through the static field to gate grabbing,
 * dropping and scrolling, to trigger fill messages and to drop or break the leash.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Bezier))]
public class Manipulator : MonoBehaviour {

    /// <summary>
    /// Settings for the sphere cast in CheckForGlimmerObjects: a radius-1 sphere starting half a
    /// unit ahead of the tool, with at most 36 hits stored.
    /// </summary>
    private const float spherecastRadius = 1f;
    private const float spherecastOffset = 0.5f;
    private const int maxSphereCasts = 36;

    public enum manipulatorMode { grab, vacuum, portal, zap };

    /// <summary>
    /// Set in Awake. The static setters and other callers dereference it without a null check, so
    /// they must not run before Awake.
    /// </summary>
    public static Manipulator instance;

    /// <summary>
    /// True while SwitchControllerBackOnDelay is waiting. While it is set, Update queues no further
    /// switch-back coroutines.
    /// </summary>
    private bool forceSwitching = false;
    
    public bool sceneCanVacuum = true;
    public bool userCanGrab { get; private set; }
    public bool userCanDrop { get; private set; }
    public bool userCanScroll { get; private set; }
    /// <summary>
    /// Length limit for the current mode: grabMaxLength in grab, vacMaxLength in vacuum, and 0 in
    /// any other mode. SwipeY, AnimateGrabToLength, Grab and GrabbableRange all clamp against it.
    /// </summary>
    private float gtdMax {
        get {
            if (currentManipulatorMode == manipulatorMode.grab)
                return grabMaxLength;
            else if (currentManipulatorMode == manipulatorMode.vacuum)
                return vacMaxLength;
            return 0f;
        }
    }

    /// <summary>
    /// Also drops whatever is held, with its release sound. Drop returns early in vacuum mode, so
    /// in that mode only the flag changes.
    /// </summary>
    public static void SetCanGrab(bool enable) {
        Manipulator.instance.userCanGrab = enable;
        Manipulator.instance.Drop(true);
    }
    public static void SetCanDrop(bool enable) {
        Manipulator.instance.userCanDrop = enable;
    }
    public static void SetCanScroll(bool enable) {
        Manipulator.instance.userCanScroll = enable;
    }

    /// <summary>
    /// True while a rigidbody is leashed. FixedUpdate applies forces only while this is set, and
    /// Grabbing draws the leash only while this is set.
    /// </summary>
    private bool grabbed = false;

    [HideInInspector]
    public Transform t;

    //Tool Modes
    public manipulatorMode currentManipulatorMode;

    public Material vacuumLeashMaterial;
    public Material defaultLeashMaterial;

    public GameObject tipMesh;

    #region Manipulator Animations
    [Header("Swipe Animation")]
    [Space]
    public GameObject controllerGO;
    public AnimationClip transformRightAnim, unTransformRightAnim;
    public AnimationCurve swipeAnimCurve;
    public float swipeAnimationDuration = 2f;
    /// <summary>
    /// Taken from controllerGO in Awake. Its clips are sampled by hand in UpdateToolSwitchAnimation
    /// rather than played.
    /// </summary>
    Animation controllerAnim;
#endregion

    #region Tool Switching 
    [Space]
    [Header("VacuumTool")]
    public GameObject blackHoleGO;
    public bool hasVacuum;
    public GameObject vacFillUI;
    public TextMesh fillText;
    public GameObject tempHackedBits;
    public Material ControllerLabelMat;
    public MeshRenderer HackedTouchpadTop, HackedTouchpadBottom;
    /// <summary>
    /// Shader property id for "_Color", cached in Awake so SetFillUIColor avoids a string lookup.
    /// </summary>
    private int colId;
    #endregion

    [Space]
    [Header("SFX")]
    public AudioEvent leashOnSFX;
    public AudioEvent leashOffSFX;
    public AudioEvent leashOnSFXair;
    public AudioEvent leashOffSFXair;
    public AudioEvent leashBreakSFX;
    public AudioEvent switchToolsSFX;
    public AudioLoop leashHumSFX;
    public AudioEvent grabFailSFX;
    public AudioEvent buttonPressSFX;

    [Header("Union Messages")]
    [Space]
    public GvrAudioSource unionSpeaker;

    //Fixed Leash
    private bool canGrab;
    [HideInInspector]
    public Bezier grabBezier;
    [HideInInspector]
    public ObjectBlackHole blackHole;

    /// <summary>
    /// Headset component of the leashed object, if it has one. FixedUpdate updates it each physics
    /// step, and Drop flags it as safely removed.
    /// </summary>
    private Headset grabbedHeadset;

    #region Touch input control vars
    /// <summary>
    /// Time of the first app-button press. AppButtonClicked compares the next press against it to
    /// detect a double click.
    /// </summary>
    private float firstClickTime;
    #endregion

    #region UI Update
    /// <summary>
    /// Last fill value written to fillText. The text is rewritten only when the rounded value
    /// differs from it.
    /// </summary>
    private float oldFill;
    private float roundedLerpingFill;
    private float lerpingFill;
    private float sqrCursorToFace;

    /// <summary>
    /// Target position on the animation ring: 0 for grab form, 1 for vacuum form. PlayClip sets it.
    /// </summary>
    private int gameplayAnimState;
    /// <summary>
    /// Position on a ring of length 2 that selects the controller pose. Values in [0,1) sample
    /// transformRightAnim and values in [1,2) sample unTransformRightAnim. It is wrapped back into
    /// [0,2) every frame.
    /// </summary>
    private float currentAnimState;
    private AnimationClip activeClip;

    private float animTimer;
    private bool animTimerActive;
    private float timerStartAnimState;
    private float timerEndAnimState;

    /// <summary>
    /// Touch status seen on the previous UpdateFillUIColors call, so the label colour is set only
    /// when the status changes.
    /// </summary>
    private EagerTouch.touchStatus pTouchStatus;
    private float fillTextTimer;
    private bool showingFillMessage;
    private float fillMessageTimer;
    private float fillMessageDuration;
    private int fillMessageNFlashes;
    #endregion

    #region grabVariables
    /// <summary>
    /// While true, AnimateGrab moves grabTargetDistance each frame. In grab mode it also blocks
    /// click handling and the raycast.
    /// </summary>
    private bool grabAnimating;
    private float grabAnimationEndGTD;
    private float grabAnimationStartGTD;
    private float animationLength;
    private float animationProgress;
    #endregion

    #region Raycasting vars

    private RaycastHit hitInfo;
    public enum grabbableStatus {
        grabbable,
        button,
        neutral,
        noHit
    }

    GameObject selectedGameObject;

    public grabbableStatus currentGrabbableStatus = grabbableStatus.noHit;

    [HideInInspector]
    public float hitPointDistance;
    [HideInInspector]
    public float grabTargetDistance;

    [HideInInspector]
    public Vector3 grabLocation = Vector3.zero;

    [HideInInspector]
    public ObjectBase hitObjectBase;
    private ObjectBase newHitObjectBase;

    public float grabMaxLength = 5f;
    
    private Rigidbody selectedRB;
    /// <summary>
    /// Child of this transform created in Grab that stores the held object's rotation at pickup.
    /// ApplyForceToObject turns the object toward it. Drop and the vacuum-to-grab switch destroy
    /// it.
    /// </summary>
    private Transform initialObjectTransform;

    [HideInInspector]
    public bool orientDuringGrab = false;

    [HideInInspector]
    public Quaternion grabbedTargetRotation = Quaternion.identity;
    [HideInInspector]
    public Vector3 heldHighVector = new Vector3(0f, 0f, 0f);
    #endregion

    #region Control Physics
    public float grabForce = 3000f;
    public float counterForce = 300f;
    /// <summary>
    /// Mass threshold in the force code. Lighter bodies are pushed at their centre, get gravity
    /// compensation and are rotated. Heavier bodies are pushed at the grab point.
    /// </summary>
    public float weightRotationCutoff = 8f;
    private float angularVelocity;
    public float grabCourseCorrection = 8f;
    private float moveFilterStrength;
    private Vector3 positionDelta;
    private Quaternion rotationDelta;
    private Vector3 axis;
    private float angle;

    private float velocityLerp;

    private float distanceLerp;
    #endregion

    #region Vacuum Vars
    public float touchPadSensitivityY = 1f;
    private float vacSwipeMult = 1f;
    public float vacMaxLength = 5f;
    #endregion

    #region SphereCast Vars
    [HideInInspector]
    public RaycastHit[] castResults;
    [HideInInspector]
    public int nResults;
    private VVRConsumable glimmerConsumable;
    #endregion

    #region Cursor Vars
    /// <summary>
    /// True when the next app-button press starts a new double-click window rather than completing
    /// one.
    /// </summary>
    private bool firstClick = true;
    [Header("Cursor Settings")]
    [Space]
    public float scaleCoefficient = 2f;
    public bool scaleCursor = true;
    private Vector3 rayDirection = Vector3.one;
    private Vector3 localHitPoint = Vector3.zero;
    #endregion

    /// <summary>
    /// Enforces a single instance, resets the permission flags, and restores the vacuum unlock
    /// state and fill from PersistentDataManager. Because a duplicate throws after Destroy, the
    /// rest of its setup never runs.
    /// </summary>
    private void Awake() {
        if (instance != null) {
            Destroy(this);
            throw new UnityException("Only one instance of FixedLeashGenerator in a scene is allowed.");
        }
        else
            instance = this;

        userCanGrab = true;
        userCanDrop = true;
        userCanScroll = true;
        sceneCanVacuum = true;

        t = transform;
        grabBezier = GetComponent<Bezier>();
        grabBezier.useLineRenderer = true;
        // Keeps the material the Bezier started with, so the vacuum-to-grab switch can restore it
        // after the vacuum material.
        defaultLeashMaterial = grabBezier.GetCurrentMaterial();

        blackHole = blackHoleGO.GetComponent<ObjectBlackHole>();

        hasVacuum = PersistentDataManager.GetVacuumState();
        // Both the black hole's consumer and EagerMaster start from the saved fill. VacuumUpdate
        // then keeps EagerMaster in step every frame.
        blackHole.vacConsumer.fill = PersistentDataManager.GetSavedVacuumValue();
        EagerMaster.instance.vacuumFill = blackHole.vacConsumer.fill;

        controllerAnim = controllerGO.GetComponent<Animation>();

        castResults = new RaycastHit[maxSphereCasts];

        colId = Shader.PropertyToID("_Color");
    }

    /// <summary>
    /// Saves the current fill so Awake can restore it on the next run.
    /// </summary>
    private void OnApplicationQuit() {
        PersistentDataManager.OverwriteVacuumValue(blackHole.vacConsumer.fill);
    }

    /// <summary>
    /// Leash forces run at the physics rate. Without a rigidbody nothing is applied, so a destroyed
    /// target stops the pull before Grabbing drops it.
    /// </summary>
    private void FixedUpdate() {
        if (grabbed) {
            if (selectedRB == null)
                return;

            ApplyForceToObject(selectedRB);
            if (grabbedHeadset != null)
            {
                grabbedHeadset.UpdateHeadset();
                // Hides the leash line for a held headset while EagerMaster reports a scene
                // switch.
                if (EagerMaster.instance.isSwitchingScenes && grabBezier.activeLine)
                {
                    grabBezier.ToggleLine(false);
                }
            }
        }
    }

    /// <summary>
    /// Two presses less than 0.30 s apart switch tools; a slower second press restarts the window.
    /// Passing the current mode satisfies the guard in SwitchTools, which then toggles to the other
    /// mode.
    /// </summary>
    private void AppButtonClicked() {
        if (firstClick) {
            firstClickTime = Time.time;
            firstClick = false;
        } else if (Time.time - firstClickTime < 0.30f) {
            SwitchTools(currentManipulatorMode);
            firstClick = true;
        } else {
            firstClickTime = Time.time;
        }
    }

    /// <summary>
    /// Moves the displayed fill toward the real fill at a rate of 10 per second, unless noLerp
    /// jumps straight to it. The value is rounded to one decimal, so 3.46 becomes Round(34.6)*0.1 =
    /// 3.5 and shows "3.5 TB". Text is written only on a change or when forced.
    /// </summary>
    private void UpdateFillText(bool noLerp = false, bool force = false) {

        if (noLerp)
            lerpingFill = blackHole.vacConsumer.fill;
        else
            lerpingFill = Mathf.Lerp(lerpingFill, blackHole.vacConsumer.fill, 10f * Time.deltaTime);

        roundedLerpingFill = Mathf.Round(lerpingFill * 10f) * 0.1f;

        if (oldFill != roundedLerpingFill || force) {
            fillText.text = roundedLerpingFill.ToString("F1") + " TB";
            oldFill = roundedLerpingFill;
        }
    }

    /// <summary>
    /// Toggles between grab and vacuum, but only when the argument equals the current mode; any
    /// other argument, and the portal or zap modes, change nothing.
    /// </summary>
    public void SwitchTools(manipulatorMode switchMode) {

        if (switchMode != currentManipulatorMode)
            return;

        switch (switchMode) {
            case manipulatorMode.grab:

                //Clear Leash 
                if (grabbed)
                    Drop();

                switchToolsSFX.Play();

                currentManipulatorMode = manipulatorMode.vacuum;

                UpdateFillText(true);

                blackHoleGO.SetActive(true);
                blackHoleGO.transform.position = t.position + t.forward * 0.1f;
                blackHoleGO.transform.rotation = t.rotation;

                // Leashes the black hole silently with the same Grab used for objects, then
                // shortens the leash to 0.4 over 0.4 s per unit of change.
                Grab(blackHole, blackHoleGO.transform.position, false);

                CursorReticle.instance.gameObject.SetActive(false);
                AnimateGrabToLength(0.4f, 0.4f, false);


                grabBezier.SetMaterial(vacuumLeashMaterial);

                break;
            case manipulatorMode.vacuum:

                switchToolsSFX.Play();

                // Clears the leash state by hand. Drop returns early in vacuum mode, so it cannot
                // be used here while the mode is still vacuum.
                grabbed = false;

                if (initialObjectTransform)
                    Destroy(initialObjectTransform.gameObject);

                if (EagerMaster.instance.leashGrabbed != null)
                {
                    EagerMaster.instance.leashGrabbed.GrabRelease();

                    EagerMaster.instance.leashGrabbed = null;
                }

                selectedRB = null;
                selectedGameObject = null;

                grabBezier.ToggleLine(false);


                currentManipulatorMode = manipulatorMode.grab;

                CursorReticle.instance.gameObject.transform.position = transform.position;

                CursorReticle.instance.gameObject.SetActive(true);

                // Parks the black hole far from the scene before deactivating it.
                blackHoleGO.transform.position = new Vector3(1000f, 1000f, 1000f);
                blackHoleGO.SetActive(false);


                grabBezier.SetMaterial(defaultLeashMaterial);

                break;
        }
    }

    /// <summary>
    /// Runs mode switching, then the controller animation, then the update for the current mode.
    /// The glimmer sphere cast runs every frame in every mode.
    /// </summary>
    private void Update() {

        // In a scene that forbids the vacuum, any vacuum use is switched back to grab after 0.15
        // s.
        if (!sceneCanVacuum && currentManipulatorMode == manipulatorMode.vacuum && !forceSwitching)
            GlobalCoroutineContainer.AddThread(SwitchControllerBackOnDelay(true, .15f), this);

        CheckForGlimmerObjects();

        // A swipe may switch tools only if the vacuum is unlocked, no headset is being added and
        // the touchpad is not clicked. In grab mode nothing may be held.
        bool canSwitchTools =
            hasVacuum && !EagerHeadsetManager.instance.isAddingHeadset&&(
            (currentManipulatorMode == manipulatorMode.grab && !grabbed && !GvrController.ClickButton) ||
            (currentManipulatorMode == manipulatorMode.vacuum && !GvrController.ClickButton));

        if (canSwitchTools) {
            // The swipe direction picks the way the controller animation turns. In scenes without
            // the vacuum, a switch back is queued after 0.35 s and OnSwitchTool is raised, so the
            // tool flips to vacuum briefly and then returns.
            if (EagerTouch.swipeLeftDetected || EagerTouch.swipeRightDetected) {
                bool transformAnim = currentManipulatorMode == manipulatorMode.grab;
                EagerTouch.instance.clearVelocity();

                if (EagerTouch.swipeLeftDetected) {
                    PlayClip(transformAnim, false);
                    if (!sceneCanVacuum && !forceSwitching) {
                    GlobalCoroutineContainer.AddThread(SwitchControllerBackOnDelay(false, .35f), this);
                        if (OnSwitchTool != null)
                            OnSwitchTool();
                    }
                }
                else if (EagerTouch.swipeRightDetected) {
                    PlayClip(transformAnim, true);
                    if (!sceneCanVacuum && !forceSwitching)
                    {
                        GlobalCoroutineContainer.AddThread(SwitchControllerBackOnDelay(true, .35f), this);
                        if (OnSwitchTool != null)
                            OnSwitchTool();
                    }
                }

                SwitchTools(currentManipulatorMode);

            }
        }

        UpdateToolSwitchAnimation(canSwitchTools);

        switch (currentManipulatorMode) {
            case manipulatorMode.grab:
                GrabGunUpdate();
                break;
            case manipulatorMode.vacuum:
                VacuumUpdate();
                break;
        }
    }

    /// <summary>
    /// A swipe timer plays PlayClip's path along the swipeAnimCurve. Without it, a finger on the
    /// touchpad drags the state directly (0.175 per unit of x delta) when switching is allowed, and
    /// otherwise the state eases back toward gameplayAnimState.
    /// </summary>
    private void UpdateToolSwitchAnimation(bool canSwitchTools) {

        if (animTimerActive) {
            animTimer += Time.deltaTime;
            float t = animTimer / swipeAnimationDuration;

            if (t > 1f) {
                animTimerActive = false;
                currentAnimState = timerEndAnimState;
            }

            currentAnimState = Mathf.Lerp(timerStartAnimState, timerEndAnimState, swipeAnimCurve.Evaluate(Mathf.Clamp01(t)));
        }
        else {
            if (canSwitchTools && GvrController.IsTouching) {
                currentAnimState += EagerTouch.delta.x * 0.175f;
            }
            else {

                // Takes the short way round the ring. For example, 1.9 heading to 0 first becomes
                // -0.1, then lerps up to 0, instead of sweeping back through 1.
                if (Mathf.Abs(currentAnimState - gameplayAnimState) > 1f)
                    currentAnimState -= 2f;

                currentAnimState = Mathf.Lerp(currentAnimState, gameplayAnimState, Time.deltaTime * 9f);

            }

        }



        // Wraps into [0,2): -0.25 becomes 1.75, and 2.3 becomes 0.3 through the modulo.
        while (currentAnimState < 0f)
            currentAnimState += 2f;

        currentAnimState %= 2f;

        // The fill label is visible only while the state is in [0.5,1.5], the half of the ring
        // nearest the vacuum pose at 1.
        if (vacFillUI.activeInHierarchy && (currentAnimState < 0.5f || currentAnimState > 1.5f))
            vacFillUI.SetActive(false);

        if (!vacFillUI.activeInHierarchy && (currentAnimState >= 0.5f && currentAnimState <= 1.5f))
            vacFillUI.SetActive(true);

        activeClip = currentAnimState < 1f ? transformRightAnim : unTransformRightAnim;

        // The fractional part picks the time within the clip. A state of 1.25 samples
        // unTransformRightAnim at a quarter of its length.
        activeClip.SampleAnimation(controllerGO, (currentAnimState % 1f) * activeClip.length);


    }

    /// <summary>
    /// Sets the target state (1 for vacuum form, 0 for grab) and starts the timed move. A right
    /// swipe must move the state upward and a left swipe downward, so the end is shifted by 2 when
    /// needed. From 1 to 0 swiping right, the end becomes 2 and the wrap turns it into 0.
    /// </summary>
    private void PlayClip(bool transform, bool swipeRight) {

        gameplayAnimState = transform ? 1 : 0;
        timerEndAnimState = gameplayAnimState;

        timerStartAnimState = currentAnimState;

        if (swipeRight && timerEndAnimState < timerStartAnimState)
            timerEndAnimState += 2f;
        else if (!swipeRight && timerEndAnimState > timerStartAnimState)
            timerEndAnimState -= 2f;

        animTimer = 0f;
        animTimerActive = true;
    }

    /// <summary>
    /// Keeps the tool on the wrist, lets swipes change the leash length and animates it. Grabbing
    /// keeps the leash drawn to the black hole. The label shows either the fill, refreshed every
    /// 0.05 s, or a flashing message.
    /// </summary>
    private void VacuumUpdate() {


        t.parent.localRotation = GvrArmModel.Instance.wristRotation;
        t.parent.localPosition = GvrArmModel.Instance.wristPosition;
        SwipeY();

        if (grabAnimating)
            AnimateGrab();

        //Grabbing
        Grabbing();

        //Update UI
        if (!showingFillMessage) {

            fillTextTimer += Time.deltaTime;
            if (fillTextTimer > 0.05f) {
                fillTextTimer = 0f;
                UpdateFillText();
            }

            UpdateFillUIColors();
        }
        else {
            UpdateFillUIMessage();
        }

        UpdateControllerButtons();

        EagerMaster.instance.vacuumFill = blackHole.vacConsumer.fill;
    }

    /// <summary>
    /// Colours the label by touchpad half: down colour for the bottom, up colour for the top, and
    /// neutral otherwise.
    /// </summary>
    private void UpdateFillUIColors() {

        if (pTouchStatus == EagerTouch.currentTouchStatus)
            return;

        pTouchStatus = EagerTouch.currentTouchStatus;

        switch (EagerTouch.currentTouchStatus) {
            case EagerTouch.touchStatus.touchBottom:
            case EagerTouch.touchStatus.clickBottom:
                SetFillUIColor(VacLabelManager.instance.label.downColor);
                break;
            case EagerTouch.touchStatus.touchTop:
            case EagerTouch.touchStatus.clickTop:
                SetFillUIColor(VacLabelManager.instance.label.upColor);
                break;
            default:
                SetFillUIColor(VacLabelManager.instance.label.neutralUpColor);
                break;
        }

    }

    /// <summary>
    /// Tilts the two touchpad halves. At rest they sit at -16 and +16 degrees. Touching the bottom
    /// adds 16, giving 0 and 32, and touching the top subtracts 16, giving -32 and 0. The halves
    /// slerp toward these angles at 20 per second.
    /// </summary>
    void UpdateControllerButtons()
    {
        float yClickOffset = 0f;

        switch (EagerTouch.currentTouchStatus)
        {
            case EagerTouch.touchStatus.touchBottom:
            case EagerTouch.touchStatus.clickBottom:
                yClickOffset = 16f;
                break;
            case EagerTouch.touchStatus.touchTop:
            case EagerTouch.touchStatus.clickTop:
                yClickOffset = -16f;
                break;
        }
        float xBottomAngle = -16f + yClickOffset;
        float xTopAngle = 16f + yClickOffset;
        Quaternion desiredBottomRotation = Quaternion.Euler(new Vector3(xBottomAngle, HackedTouchpadBottom.transform.localEulerAngles.y, HackedTouchpadBottom.transform.localEulerAngles.z));
        Quaternion desiredTopRotation = Quaternion.Euler(new Vector3(xTopAngle, HackedTouchpadTop.transform.localEulerAngles.y, HackedTouchpadTop.transform.localEulerAngles.z));
        HackedTouchpadBottom.transform.localRotation = Quaternion.Slerp(HackedTouchpadBottom.transform.localRotation, desiredBottomRotation, 20f * Time.deltaTime);
        HackedTouchpadTop.transform.localRotation = Quaternion.Slerp(HackedTouchpadTop.transform.localRotation, desiredTopRotation, 20f * Time.deltaTime);
    }

    private void SetFillUIColor(Color color) {
        ControllerLabelMat.SetColor(colId, color);
    }

    /// <summary>
    /// Replaces the fill text for the given time. VacuumUpdate then calls UpdateFillUIMessage
    /// instead of the normal fill refresh.
    /// </summary>
    public void TriggerFillUIMessage(string message, float duration, int nFlashes) {
        showingFillMessage = true;
        fillMessageTimer = 0f;
        fillMessageDuration = duration;
        fillMessageNFlashes = nFlashes;
        fillText.text = message;
    }

    /// <summary>
    /// When the time runs out, the fill text is rewritten by force. Until then the colour
    /// alternates between the up and neutral colours.
    /// </summary>
    private void UpdateFillUIMessage() {
        fillMessageTimer += Time.deltaTime;
        showingFillMessage = fillMessageTimer < fillMessageDuration;

        if (!showingFillMessage) {
            UpdateFillText(false, true);
            UpdateFillUIColors();
            return;
        }

        float fillFraction = Mathf.Clamp01(fillMessageTimer / fillMessageDuration);

        // Each flash is two halves. With 3 flashes over 1.5 s, at 0.3 s the fraction is 0.2, and
        // 0.2*6 = 1.2 gives 1, the neutral colour.
        int value = (int)((fillFraction * fillMessageNFlashes * 2f) % 2);

        SetFillUIColor(value == 0 ? VacLabelManager.instance.label.upColor : VacLabelManager.instance.label.neutralUpColor);


    }

    /// <summary>
    /// Scales the cursor, follows the wrist and handles a click unless a grab animation is running.
    /// It raycasts only while nothing is held and no animation is running, and keeps a held
    /// object's leash updated.
    /// </summary>
    private void GrabGunUpdate() {

        sqrCursorToFace = Vector3.SqrMagnitude(CursorReticle.instance.cursorTransform.position - Camera.main.transform.position);

        // Far hits scale the cursor by the log of distance in base scaleCoefficient; with a base
        // of 2, a hit 4 units away gives 2. A cursor within 1 unit of the camera shrinks: at 0.5
        // units, 0.25*3.5 = 0.875.
        if (hitPointDistance > scaleCoefficient && scaleCursor)
            CursorReticle.instance.scaleConstant = Mathf.Log(hitPointDistance, scaleCoefficient);
        else if (sqrCursorToFace < 1f)
            CursorReticle.instance.scaleConstant = Mathf.Clamp(sqrCursorToFace * 3.5f, 0f, 1f);
        else
            CursorReticle.instance.scaleConstant = 1f;

        t.parent.localRotation = GvrArmModel.Instance.wristRotation;
        t.parent.localPosition = GvrArmModel.Instance.wristPosition;

        if (userCanScroll)
            SwipeY();

        if(grabAnimating) {
            AnimateGrab();
        }
        else if (GvrController.ClickButtonDown) {
            GrabClickDown();
        }

        if (!grabbed && !grabAnimating && EagerMaster.instance.currentTool != EagerMaster.Tool.Teleporter && EagerMaster.instance.shouldRaycast) {
            RayCastCheck();
        }

        if (grabbed) {
            Grabbing();
        }
    }

    /// <summary>
    /// A click goes to the first case that applies: press a hovered button, grab a grabbable hit,
    /// drop the held object if dropping is allowed, or play the fail sound on a neutral hit that is
    /// not the player's head.
    /// </summary>
    private void GrabClickDown() {
        if (userCanGrab) {
            if (hitObjectBase && hitObjectBase.isButton && !hitObjectBase.ungrabbable) {
                Button(hitObjectBase);
            }
            else if (canGrab && !grabbed)
                Grab(hitObjectBase, grabLocation);
            else if (grabbed) {
                if (userCanDrop)
                    Drop();
            }
            else if (currentGrabbableStatus == grabbableStatus.neutral && !HeadsetRemovalUIManager.instance.PointingAtHead())
                grabFailSFX.Play();
        }
    }

    /// <summary>
    /// Sets up a timed change of grabTargetDistance. The end is clamped to gtdMax, and _speed is
    /// seconds per unit of change, so going from 2 to 0.4 at 0.4 takes 0.64 s.
    /// </summary>
    public void AnimateGrabToLength(float _newGrabTargetDistance, float _speed, bool dropObject)
    {
        grabAnimating = true;

        if (dropObject && grabbed)
            Drop();

        grabAnimationStartGTD = grabTargetDistance;
        grabAnimationEndGTD = _newGrabTargetDistance < gtdMax ? _newGrabTargetDistance : gtdMax;

        animationLength = _speed * Mathf.Abs(_newGrabTargetDistance - grabTargetDistance);

        animationProgress = 0f;
    }

    /// <summary>
    /// Moves linearly from start to end and snaps to the end once past 99% of the time.
    /// </summary>
    private void AnimateGrab()
    {
        animationProgress += Time.deltaTime;
        float t = animationProgress / animationLength;

        if (t > 0.99f)
        {
            t = 1f;
            grabAnimating = false;
        }

        grabTargetDistance = Mathf.Lerp(grabAnimationStartGTD, grabAnimationEndGTD, t);
    }

    /// <summary>
    /// Casts from the camera along the controller's pointer direction, turned by the player's
    /// rotation, up to grabMaxLength. It sets grabLocation, canGrab, the hover status and the
    /// hovered object, then turns the tool toward grabLocation.
    /// </summary>
    private void RayCastCheck() {

        if (!CursorReticle.instance.gameObject.activeSelf)
            CursorReticle.instance.gameObject.SetActive(true);

        rayDirection = EagerMaster.instance.player.transform.rotation * (GvrArmModel.Instance.pointerRotation * Vector3.forward);

        int layerMask = EagerMaster.instance.leashRayMask;

        if (Physics.Raycast(EagerMaster.instance.mainCamera.transform.position, rayDirection, out hitInfo, grabMaxLength, layerMask, QueryTriggerInteraction.Ignore))
        {
            grabLocation = hitInfo.point;

            hitPointDistance = Vector3.Distance(hitInfo.point, t.position);
            // The ObjectBase may sit on a child of the hit transform. GetObjectBaseForLeash can
            // then redirect to the object that is actually leashed.
            newHitObjectBase = hitInfo.transform.GetComponentInChildren<ObjectBase>();

            if (newHitObjectBase)
            {
                newHitObjectBase = newHitObjectBase.GetObjectBaseForLeash();
                canGrab = hitPointDistance <= GrabbableRange() && !newHitObjectBase.ungrabbable;

                localHitPoint = newHitObjectBase.transform.InverseTransformPoint(hitInfo.point);

                // Buttons are marked as buttons whether or not they are in range, and other
                // objects are grabbable only when in range and grabbing is allowed.
                if (canGrab && userCanGrab)
                    currentGrabbableStatus = (newHitObjectBase.isButton && !newHitObjectBase.ungrabbable) ? grabbableStatus.button : grabbableStatus.grabbable;
                else
                    currentGrabbableStatus = (newHitObjectBase.isButton && !newHitObjectBase.ungrabbable) ? grabbableStatus.button : grabbableStatus.neutral;

            }
            else
            {
                newHitObjectBase = null;
                canGrab = false;
                currentGrabbableStatus = grabbableStatus.neutral;
            }
        }
        else
        {
            newHitObjectBase = null;
            canGrab = false;
            currentGrabbableStatus = grabbableStatus.noHit;
            // On a miss the aim point is placed at full ray length, so the tool still turns toward
            // where it points.
            grabLocation = rayDirection * grabMaxLength + EagerMaster.instance.mainCamera.transform.position;
        }

        hitPointDistance = Vector3.Distance(hitInfo.point, t.position);

        // The tool eases toward the aim point at 10 per second, using the wrist's up vector so it
        // does not roll.
        t.rotation = Quaternion.Lerp(t.rotation, Quaternion.LookRotation(grabLocation - t.position, GvrArmModel.Instance.wristRotation * Vector3.up), 10f * Time.deltaTime);

        // Hover events go to the object that was hovered last frame and the object hovered now,
        // and only when the two differ.
        if (hitObjectBase == newHitObjectBase)
        {
            if (hitObjectBase)
            {
                hitObjectBase.OnHoverStay();
            }
        }
        else
        {
            if(hitObjectBase)
                hitObjectBase.OnHoverExit();
            if(newHitObjectBase)
                newHitObjectBase.OnHoverEnter();

            hitObjectBase = newHitObjectBase;
        }
    }

    /// <summary>
    /// Presses the object as a button, plays the click sound and sets the cursor to its grab scale.
    /// Nothing is leashed.
    /// </summary>
    private void Button(ObjectBase grabbedObjectBase) {
        grabbedObjectBase.OnButtonPress();

        //Play sound
        buttonPressSFX.Play();

        //Update cursor
        CursorReticle.instance.cursorTransform.localScale = CursorReticle.instance.grabScale;
    }

    /// <summary>
    /// Leashes the object's leash target. Objects without a rigidbody are ignored. The leash length
    /// starts at the distance to the grab point and is capped at gtdMax, with the grab point pulled
    /// in along the ray when it is too far.
    /// </summary>
    public void Grab(ObjectBase grabbedObjectBase, Vector3 grabPoint, bool playSound = true)
    {
        //Check for null
        if (!grabbedObjectBase.rb)
            return;

        //Update manipulator states
        grabbed = true;
        canGrab = false;

        //Update distances
        grabTargetDistance = Vector3.Distance(grabPoint, t.position);

        if (playSound)
        {
            //Play SFX
            leashHumSFX.Play();
            leashOnSFX.Play();
            leashOnSFXair.Play();
        }

        //Let the bezier generator know the object has been picked up
        grabBezier.ToggleLine(true);

        //Update global vars
        EagerMaster.instance.leashGrabbed = grabbedObjectBase.GetObjectBaseForLeash();
        // Uses the object from GetObjectBaseForLeash, which may differ from the passed object, for
        // the rigidbody, the headset lookup and the grab events.
        selectedGameObject = EagerMaster.instance.leashGrabbed.gameObject;

        //Update local rigidbody reference
        selectedRB = EagerMaster.instance.leashGrabbed.rb;

        grabbedHeadset = selectedGameObject.GetComponent<Headset>();

        //Update gtd
        if (grabTargetDistance > gtdMax)
        {
            grabLocation = rayDirection * gtdMax + t.position;
            grabTargetDistance = gtdMax;
        }
        else
            grabLocation = grabPoint;

        //Update object relative hitPoint
        localHitPoint = EagerMaster.instance.leashGrabbed.transform.InverseTransformPoint(grabPoint);

        //Initial corrective rotation
        initialObjectTransform = new GameObject().transform;
        initialObjectTransform.name = "initialPickupRotation";
        initialObjectTransform.parent = t;
        initialObjectTransform.position = t.position;
        initialObjectTransform.rotation = selectedGameObject.transform.rotation;

        // Lifts the rigidbody's spin cap so the angular velocity set in ApplyForceToObject is not
        // limited.
        selectedRB.maxAngularVelocity = float.MaxValue;

        if (hitObjectBase)
        {
            hitObjectBase.OnHoverExit();
            hitObjectBase = null;
        }

        //Stuff for updating holding rotation and position
        orientDuringGrab = false;
        grabbedTargetRotation = Quaternion.identity;
        // Starts the target equal to the current point, so orientDuringGrab changes nothing until
        // other code sets a new target.
        heldHighVector = localHitPoint;
        //Stuff for updating holding rotation and position

        EagerMaster.instance.leashGrabbed.GrabInitialize();

    }

    /// <summary>
    /// Drops when the leashed object is gone or inactive. Otherwise it smooths the tool toward the
    /// wrist, updates the grab point and draws the Bezier leash from just ahead of the tool to the
    /// object.
    /// </summary>
    private void Grabbing() {
        if(EagerMaster.instance.leashGrabbed == null || !EagerMaster.instance.leashGrabbed.gameObject.activeInHierarchy)
        {
            Drop();
            return;
        }

        if (orientDuringGrab) {
            initialObjectTransform.localRotation = Quaternion.Lerp(initialObjectTransform.localRotation, grabbedTargetRotation, 0.8f * Time.deltaTime);
            localHitPoint = Vector3.Lerp(localHitPoint, heldHighVector, 0.8f * Time.deltaTime);
        }

        angularVelocity = GvrController.Gyro.magnitude;
        // Hand rotation below 0.2 rad/s leaves the tool still, which filters jitter. Faster
        // rotation follows at up to 0.1 per frame; 1.7 rad/s gives (1.5)/15 = 0.1.
        moveFilterStrength = Mathf.Clamp((angularVelocity - 0.2f) / (15f), 0f, 0.1f);
        t.rotation = Quaternion.Lerp(t.rotation, EagerMaster.instance.player.transform.rotation * GvrArmModel.Instance.wristRotation, moveFilterStrength);
        //Compute new point to grabbed

        grabLocation = selectedRB.transform.TransformPoint(localHitPoint);
        grabBezier.DrawBezier(t.position + t.forward * 0.125f, t.forward * grabTargetDistance + t.position, grabLocation, 30);

        if(EagerMaster.instance.leashGrabbed != null)
            EagerMaster.instance.leashGrabbed.GrabUpdate();
    }

    /// <summary>
    /// Releases silently and plays only the break sound.
    /// </summary>
    public void Break() {
        Drop(false);
        leashBreakSFX.Play();
    }

    /// <summary>
    /// Does nothing in vacuum mode, so the black hole stays leashed. Otherwise it releases the
    /// object and clears every leash reference and the hum.
    /// </summary>
    public void Drop(bool playSFX = true) {
        if (currentManipulatorMode == manipulatorMode.vacuum)
            return;

        if (EagerMaster.instance.leashGrabbed != null) {
            EagerMaster.instance.leashGrabbed.GrabRelease();
            if (playSFX) {
                leashOffSFX.Play();
                leashOffSFXair.Play();
            }
        }

        grabbed = false;

        if (grabbedHeadset != null)
        {
            grabbedHeadset.headsetHasBeenSafelyRemoved = true;
            grabbedHeadset = null;
        }

        if (initialObjectTransform)
            Destroy(initialObjectTransform.gameObject);

        leashHumSFX.Stop();

        EagerMaster.instance.leashGrabbed = null;

        selectedRB = null;
        selectedGameObject = null;

        grabBezier.ToggleLine(false);

    }

    public bool isGrabbing() {
        return grabbed;
    }

    public float GrabbableRange() {
        return gtdMax;
    }

    /// <summary>
    /// Pulls the grab point toward the spot grabTargetDistance in front of the tool, damps its
    /// velocity, offsets gravity, sets velocity close in and turns the object toward its pickup
    /// rotation. It runs in FixedUpdate, where Time.deltaTime is the fixed step.
    /// </summary>
    private void ApplyForceToObject(Rigidbody selectedRB) {

        {
            grabLocation = selectedRB.transform.TransformPoint(localHitPoint);

            rotationDelta = initialObjectTransform.rotation * Quaternion.Inverse(selectedRB.transform.rotation);

            positionDelta = Quaternion.identity * t.forward * grabTargetDistance + t.position - grabLocation;

            hitPointDistance = Vector3.Distance(grabLocation, t.position);
            // Pull boost that fades with squared distance: at 2 units it is 1 - 4/25 = 0.84, and
            // at 5 units or more it is 0.
            distanceLerp = 1f - Mathf.Clamp01(hitPointDistance * hitPointDistance / (5 * 5));

            // Leads against the current velocity, more strongly with distance: at 10 units the
            // factor is 0.5, and at 20 units or more it is 1.
            positionDelta -= selectedRB.velocity * Time.deltaTime * grabCourseCorrection * Mathf.Clamp01(hitPointDistance * 0.05f);

            //Pulling Force
            if (selectedRB.mass < weightRotationCutoff) {
                selectedRB.AddForce(positionDelta * grabForce * (1f + distanceLerp) * Time.deltaTime);
            }
            else {
                selectedRB.AddForceAtPosition(positionDelta * grabForce * (1f + distanceLerp) * Time.deltaTime, grabLocation);
            }


            //Counter Force
            if (selectedRB.mass < weightRotationCutoff) {
                // Damping grows as the object nears its target; the +0.1 keeps the division finite
                // at zero offset.
                selectedRB.AddForce(-selectedRB.velocity * (counterForce / (positionDelta.magnitude + 0.1f)) * Time.deltaTime, ForceMode.Acceleration);
            }
            else {
                selectedRB.AddForceAtPosition(-selectedRB.velocity * (counterForce / (positionDelta.magnitude + 0.1f)) * Time.deltaTime, grabLocation, ForceMode.Acceleration);
            }

            //Gravity Compensation
            if (selectedRB.mass < weightRotationCutoff && selectedRB.useGravity) {
                // Cancels gravity in full up to mass 2 and fades to none at the cutoff. With a
                // cutoff of 8, mass 5 gets half, scaled further by distanceLerp.
                selectedRB.AddForce(-Physics.gravity * distanceLerp * (1f - Mathf.Clamp01((selectedRB.mass - 2) / (weightRotationCutoff - 2))), ForceMode.Acceleration);
            }


            velocityLerp = 1f - Mathf.Clamp01(hitPointDistance / 1.2f);
            if (selectedRB.mass < weightRotationCutoff / 2 && hitPointDistance < 1.2f) {
                // Light objects within 1.2 units have their velocity set toward the target, with
                // weight (1 - d/1.2)^4; at 0.6 units that is 0.0625.
                selectedRB.velocity = Vector3.Lerp(selectedRB.velocity, positionDelta * 8f / (Vector3.Distance(t.position, grabLocation) + 0.5f), Mathf.Pow(velocityLerp, 4));
            }


            //Rotating Force
            if (selectedRB.mass < weightRotationCutoff && selectedRB.constraints == RigidbodyConstraints.None) {
                // Wraps the angle into -180..180 so the object turns the short way. Heavier
                // objects get a smaller step per frame, 11 minus the mass.
                rotationDelta.ToAngleAxis(out angle, out axis);
                if (angle > 180)
                    angle -= 360;
                if (angle != 0) {
                    Vector3 angularTarget = angle * axis;
                    selectedRB.angularVelocity = Vector3.MoveTowards(selectedRB.angularVelocity, angularTarget, 11f - selectedRB.mass * 1f);
                }
            }

        }

    }

    /// <summary>
    /// Upward touch velocity shortens the leash and downward lengthens it. Vacuum mode is 1.7 times
    /// faster and touching adds 1.5 times. The length stays within 0.15..gtdMax.
    /// </summary>
    private void SwipeY() {
        vacSwipeMult = currentManipulatorMode == manipulatorMode.vacuum ? 1.7f : 1f;

        if (GvrController.IsTouching)
            grabTargetDistance = Mathf.Clamp(grabTargetDistance - EagerTouch.velocity.y * Time.deltaTime * touchPadSensitivityY * 1.5f * vacSwipeMult, 0.15f, gtdMax);
        else
            grabTargetDistance = Mathf.Clamp(grabTargetDistance - EagerTouch.velocity.y * Time.deltaTime * touchPadSensitivityY * vacSwipeMult, 0.15f, gtdMax);

        // A leash longer than the hit distance plus 0.25 eases back toward the hit.
        if (grabTargetDistance > hitPointDistance + 0.25f)
            grabTargetDistance = Mathf.Clamp(Mathf.Lerp(grabTargetDistance, hitPointDistance, 2.5f * Time.deltaTime), 0.15f, gtdMax);


    }

    /// <summary>
    /// After the delay it returns to grab mode if still in any other mode. Inside that branch
    /// transformAnim is false, so the animation heads to state 0.
    /// </summary>
    private IEnumerator SwitchControllerBackOnDelay(bool direction, float time)
    {
        forceSwitching = true;

        yield return GlobalCoroutineContainer.SafeWaitForSeconds(time, this);

        if (currentManipulatorMode != manipulatorMode.grab)
        {
            bool transformAnim = currentManipulatorMode == manipulatorMode.grab;
            PlayClip(transformAnim, direction);
            SwitchTools(manipulatorMode.vacuum);
        }


        forceSwitching = false;
    }

    public delegate void ToolSwitchEventHandler();
    public event ToolSwitchEventHandler OnSwitchTool;

    /// <summary>
    /// Sphere-casts forward from half a unit ahead of the tool, with no distance limit, and marks
    /// each hit VVRConsumable that is fully consumed as in glimmer range. Other states are skipped.
    /// </summary>
    public void CheckForGlimmerObjects() {
        Ray ray = new Ray(transform.position + transform.forward * spherecastOffset, transform.forward);
        nResults = Physics.SphereCastNonAlloc(ray, spherecastRadius, castResults);

        for (int i = 0; i < nResults; i++) {
            glimmerConsumable = castResults[i].collider.GetComponent<VVRConsumable>();

            if (glimmerConsumable == null)
                continue;

            if (glimmerConsumable.currentObjectState != VVRConsumable.objectState.fullyConsumedGlimmer &&
                glimmerConsumable.currentObjectState != VVRConsumable.objectState.fullyConsumedStatic)
                continue;

            // set object to marked
            glimmerConsumable.MarkInGlimmerRange();
        }

    }
}
