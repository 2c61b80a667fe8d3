/*
 * Drives the pause overlay and an eyelid-style fade between views. The pause coroutine closes the
 * eyes, freezes time and shows either the disconnect or the user-pause text beside a growing,
 * spinning controller model while paused stays true; it then fades these out, restores time and
 * reopens the eyes. AnimateEyes lets only one eye animation run at a time, using eyeCoroutine and
 * eyeOpen. AnimatePupils slides pupilMask along the camera's forward axis between 15 and 0.12
 * units, and when the eyes end closed it parks blackSphere on the camera.
 */
using System.Collections;
using UnityEngine;

public class PauseMenu : MonoBehaviour {
    public enum PauseType {
        controllerDisconnected,
        userPause
    }

    [SerializeField]
    private Transform rootPauseParent;
    [SerializeField]
    private TextMesh disconnectText;
    [SerializeField]
    private TextMesh userPauseText;
    [SerializeField]
    private PauseController controller;
    [SerializeField]
    private AudioEvent loadingWhoosh;

    public static PauseMenu instance;

    public GameObject pupilMask;
    public GameObject blackSphere;
    float textValue = 1f;

    float textCount;
    /// <summary>
    /// Length in seconds of one pupil animation; pupilLerp counts Time.deltaTime up to it.
    /// </summary>
    float pupilLerpMax = 1f;
    float pupilLerp;

    bool paused;
    bool stillLoading = true;
    bool eyeOpen;

    PauseType currentPauseType;

    float disconnectLerp;

    Coroutine eyeCoroutine;
    Vector3 maxPupilDistance = Vector3.forward * 15f;
    Vector3 minPupilDistance = Vector3.forward * 0.12f;
    Vector3 controllerScale = Vector3.one * 0.75f;

    Vector3 startPos;
    Vector3 endPos;
    float pupilVal;

    private void Awake() {
        // A second PauseMenu throws here instead of replacing instance, so instance keeps pointing
        // at the first one.
        if (instance != null) {
            throw new UnityException("Only one instance of PauseMenu in a scene is allowed.");
        }

        instance = this;
    }

    void Start() {
        rootPauseParent.gameObject.SetActive(false);
    }

    public void FinishedLoading() {
        stillLoading = false;
        transform.position = EagerMaster.instance.mainCamera.transform.position;
    }

    IEnumerator PauseGameCoroutine(PauseType pauseTypeIn) {
        AnimateEyes(false);

        // Polls eyeOpen rather than the returned Coroutine, because AnimateEyes returns null when
        // it refuses a request.
        while (eyeOpen) {
            yield return null;
        }

        // Time is frozen only after the eyes have closed, because AnimatePupils advances on
        // Time.deltaTime, which stays zero while timeScale is 0.
        Time.timeScale = 0.0f;

        disconnectLerp = 0.0f;
        // Only the camera's yaw is copied, so the menu stays upright even if the head is tilted at
        // the moment of pausing.
        rootPauseParent.position = Camera.main.transform.position;
        rootPauseParent.eulerAngles = new Vector3(0f, Camera.main.transform.eulerAngles.y, 0f);
        TextMesh pauseText;

        if (pauseTypeIn == PauseType.controllerDisconnected) {
            disconnectText.gameObject.SetActive(true);
            userPauseText.gameObject.SetActive(false);
            pauseText = disconnectText;
        }
        else {
            disconnectText.gameObject.SetActive(false);
            userPauseText.gameObject.SetActive(true);
            pauseText = userPauseText;
        }

        rootPauseParent.gameObject.SetActive(true);

        while (paused) {
            // Steps by a fixed 0.05 per frame instead of deltaTime, since time is frozen here. The
            // text reaches full white after 20 frames, and Color.Lerp and Vector3.Lerp clamp any
            // larger value.
            disconnectLerp += 0.05f;
            pauseText.color = Color.Lerp(Color.black, Color.white, disconnectLerp);

            controller.HighlightControls(pauseTypeIn == PauseType.userPause);
            controller.transform.localScale = Vector3.Lerp(Vector3.zero, controllerScale, disconnectLerp);
            // Turns the controller 0.4 degrees per frame about its local forward axis for as long
            // as the pause lasts.
            controller.transform.localRotation *= Quaternion.AngleAxis(0.4f, Vector3.forward);

            yield return null;
        }

        // Forced to 1 so the fade-out always starts from full strength, even when the pause ended
        // before 20 frames had passed.
        disconnectLerp = 1.0f;

        while (disconnectLerp > 0.0f) {
            disconnectLerp -= 0.05f;
            pauseText.color = Color.Lerp(Color.black, Color.white, disconnectLerp);
            controller.HighlightControls(pauseTypeIn == PauseType.userPause);
            controller.transform.localScale = Vector3.Lerp(controllerScale, Vector3.zero, disconnectLerp);

            yield return null;
        }

        rootPauseParent.gameObject.SetActive(false);
        // Time is restored before the eyes reopen; otherwise deltaTime would stay zero and the
        // opening animation would never advance.
        Time.timeScale = 1.0f;
        AnimateEyes(true);

        while (!eyeOpen) {
            yield return null;
        }
    }

    public Coroutine AnimateEyes(bool openEyes, bool immediate = false) {
        // Refused, with null returned, while another eye animation runs or when the eyes are
        // already in the requested state. Callers can yield on the returned Coroutine to wait for
        // it.
        if (eyeCoroutine == null && openEyes != eyeOpen) {
            Coroutine started = StartCoroutine(AnimatePupils(openEyes, immediate));
            // An immediate animation has already run to its end (clearing eyeCoroutine) when
            // StartCoroutine returns, so it is not kept as the running one.
            if (!immediate) eyeCoroutine = started;
            return started;
        }

        return null;
    }

    IEnumerator AnimatePupils(bool openEyes, bool immediate = false) {
        // Starting at pupilLerpMax makes the loop condition false at once, so an immediate call
        // jumps straight to the end state.
        pupilLerp = immediate ? pupilLerpMax : 0.0f;
        blackSphere.SetActive(false);

        if (openEyes) {
            if (!immediate) {
                WhooshSFX();
            }

            startPos = maxPupilDistance;
            endPos = minPupilDistance;
        }
        else {
            startPos = minPupilDistance;
            endPos = maxPupilDistance;
        }

        pupilMask.SetActive(true);
        // Parenting to the camera makes localPosition a distance straight ahead of the viewer, and
        // the 180-degree yaw turns the mask back to face it.
        pupilMask.transform.parent = EagerMaster.instance.mainCamera.transform;
        pupilMask.transform.localPosition = startPos;
        pupilMask.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);

        if (openEyes && !immediate) {
            EagerHeadsetManager.instance.SetEnableFisheye();
        }

        // Runs for pupilLerpMax seconds of scaled time. On the last frame pupilVal can pass 1, and
        // Vector3.Lerp clamps it to endPos.
        while (pupilLerp / pupilLerpMax < 1f) {
            pupilLerp += Time.deltaTime;
            pupilVal = pupilLerp / pupilLerpMax;

            if (!openEyes) {
                // Closing eases in steeply. At half time 0.5^8 ≈ 0.004, so the mask has moved only
                // about 0.06 of its 14.88-unit path, then it races out near the end.
                pupilVal = Mathf.Pow(pupilVal, 8f);
            }

            pupilMask.transform.localPosition = Vector3.Lerp(startPos, endPos, pupilVal);

            yield return null;
        }

        // When the eyes end open the sphere stays hidden; when they end closed it is centred on
        // the camera and shown.
        if (openEyes) {
            blackSphere.transform.position = Camera.main.transform.position;
            blackSphere.SetActive(false);
            eyeOpen = true;
        } 
        else {
            blackSphere.transform.position = Camera.main.transform.position;
            blackSphere.SetActive(true);
            eyeOpen = false;
        }

        // Handed back to this object and hidden, so it no longer follows the camera between
        // animations.
        pupilMask.transform.parent = this.transform;
        pupilMask.SetActive(false);

        // Cleared only after the final state is written, so AnimateEyes refuses new requests until
        // this run has finished.
        eyeCoroutine = null;

        if (openEyes && !immediate) {
            EagerHeadsetManager.instance.SetRemoveFisheye();
        }
    }

    /// <summary>
    /// Re-centres blackSphere on the camera; otherwise it is placed only when an eye animation
    /// ends.
    /// </summary>
    public void RepositionHeadSphere() {
        blackSphere.transform.position = Camera.main.transform.position;
    }

    public void WhooshSFX() {
        loadingWhoosh.Play();
    }
}
