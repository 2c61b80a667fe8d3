/*
 * Shows the pause scene and puts the player back afterwards. On activation it saves the player's
 * position and the teleport, grab, drop and scroll flags, moves the player to the scene's spot and
 * turns the bubble to face the camera. It then disables those inputs and pops in the text.
 * Deactivation restores the saved position and flags. Each frame the controller model spins, and
 * the click or app button leaves the pause scene.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(GvrAudioSource))]
public class VVR_PAUSE : SceneBehaviorManager
{
    #region Variables/

    [SerializeField]
    private EagerScene mScene;

    // Animation Variables
    [SerializeField]
    private Transform pauseBubble;
    [SerializeField]
    private Animator pauseAnimator;
    // Delay the scaling of the model until after the controller has animated
    [SerializeField]
    private float scaleAnimationDelay = 0.8f;
    // Rotation speed
    [SerializeField]
    private float controllerRotateSpeed = 180f;

    [SerializeField]
    private GameObject pauseText;

    [SerializeField]
    private PauseController mPauseController;

    // Audio
    [SerializeField]
    private AudioClip pauseLoadSound;
    /// <summary>
    /// Taken from this object on activation; the RequireComponent attribute makes sure it exists.
    /// </summary>
    private GvrAudioSource mSource;

    // Cache previous state
    private Vector3 cachedPlayerPosition;
    private bool cachedCanTeleport;
    private bool cachedCanGrab, cachedCanDrop, cachedCanScroll;
    #endregion

    #region Init/Destroy Methods
    protected override void OnSceneActivated()
    {
        base.OnFirstTimeSceneActivated();

        mSource = GetComponent<GvrAudioSource>();

        // Set up player position in the pause scene
        cachedPlayerPosition = EagerMaster.instance.player.transform.position;
        EagerMaster.instance.player.transform.position = mScene.playerPos;

        // Line the model up directly in front of the user
        pauseBubble.rotation = Quaternion.LookRotation(ExtensionFunctions.Flatten(Camera.main.transform.forward));

        // Lock player from moving after inital positioning
        cachedCanTeleport = Teleporter.GetTeleportEnabled();
        cachedCanGrab = Manipulator.instance.userCanGrab;
        cachedCanDrop = Manipulator.instance.userCanDrop;
        cachedCanScroll = Manipulator.instance.userCanScroll;

        // The current values were saved above, before these calls switch input off, so
        // deactivation can restore them exactly.
        Teleporter.SetTeleportEnabled(false);
        Manipulator.SetCanDrop(false);
        Manipulator.SetCanGrab(false);
        Manipulator.SetCanScroll(false);
        if (VVR_HUB.instance != null)
        {
            // Tells the hub to skip its next re-entry handling, so coming back from pause does not
            // count as a fresh entry.
            VVR_HUB.instance.ignoreNextReentry = true;
        }

        // Start the animation coroutine
        StartCoroutine(popInTextOnDelay());
    }

    /// <summary>
    /// With the default delay, the text appears 0.8 seconds after activation and the sound plays
    /// 0.2 seconds after the Enter trigger.
    /// </summary>
    IEnumerator popInTextOnDelay()
    {
        pauseText.SetActive(false);
        yield return new WaitForSeconds(scaleAnimationDelay);
        pauseText.SetActive(true);
        pauseAnimator.SetTrigger("Enter");
        yield return new WaitForSeconds(0.2f);
        mSource.PlayOneShot(pauseLoadSound);
    }

    /// <summary>
    /// Undoes activation: the player position and each input flag return to the values saved when
    /// the scene opened.
    /// </summary>
    public override void OnSceneDeactivated()
    {
        base.OnSceneDeactivated();

        EagerMaster.instance.player.transform.position = cachedPlayerPosition;

        Teleporter.SetTeleportEnabled(cachedCanTeleport);
        Manipulator.SetCanDrop(cachedCanDrop);
        Manipulator.SetCanGrab(cachedCanGrab);
        Manipulator.SetCanScroll(cachedCanScroll);
    }
    #endregion

    #region Main Methods

    /// <summary>
    /// The controller turns controllerRotateSpeed degrees per second about up; at 180 and 60 frames
    /// per second that is 3 degrees per frame.
    /// </summary>
    void Update()
    {
        // Rotate Controller
        mPauseController.transform.rotation = Quaternion.AngleAxis(controllerRotateSpeed * Time.deltaTime, Vector3.up) * mPauseController.transform.rotation;

        // Check back button inputs
        if (GvrController.ClickButtonDown || GvrController.AppButtonDown)
        {
            EagerScenes.instance.LeavePauseScene();
        }
    }
    #endregion
}
