/*
 * Runs the loading screen. SetUpPreloadMenu fades in from black through animateIn and then either
 * waits for the start button or starts straight away. startGame shows the loading bar and records
 * the load progress at that moment. From then on, Update drives the bar width from a blend of fake
 * and real progress, held back by a minimum time. TransitionToStart waits for the fade-in and for
 * a nearly full bar, then plays sounds, collapses the bar, fades to black, closes the eyes and
 * deactivates the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GVR.Gfx;

public class PreloadMenu : MonoBehaviour
{
    public bool canLeaveScene { get; private set; }

    [SerializeField]
    private ObjectButton startButton;
    [SerializeField]
    private Transform loadingBar;

    private float currentLoadingProg = 0;
    private float loadProgSmoothingVel = 0;

    [SerializeField]
    private AnimationCurve loadingBarSmoothing = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    [SerializeField]
    private float fakeLoadMax = .25f;
    [SerializeField]
    private float fakeLoadSpeed = .1f;

    private float loadProgWhenButtonPushed = 0;
    private float fakeLoadProg = 0;

    [SerializeField]
    private EnvironmentProperties mEnvironmentProperties;

    [SerializeField]
    private GvrAudioSource loadStart;
    [SerializeField]
    private GvrAudioSource loadEnd;

    [SerializeField]
    private GameObject rootMouseCursor;
    [SerializeField]
    private GameObject rootMousePointer;
    [SerializeField]
    private GameObject rootMouseHand;

    Coroutine animateInCoroutine;

    public void DisablePreloadMenu()
    {
        gameObject.SetActive(false);
    }

    public void SetUpPreloadMenu(bool useButton)
    {
        // animateInCoroutine is never cleared, so any later call does nothing.
        if (animateInCoroutine == null)
        {
            fadeImage.sharedMaterial.SetFloat("_Alpha", 1);
            mEnvironmentProperties.Activate();

            loadingBar.gameObject.SetActive(false);

            Manipulator.instance.sceneCanVacuum = false;
            animateInCoroutine = StartCoroutine(animateIn(true));
            if (useButton)
            {
                // The listener is removed again in startGame, so the button fires only once.
                startButton.onClickEvent.AddListener(startGame);
                CursorReticle.instance.hideCursor = true;
                EagerMaster.instance.ToggleManipulator(false);
            }
            else
            {
                EagerMaster.instance.ToggleManipulator(true);
                startButton.gameObject.SetActive(false);
                startGame();
            }
        }
    }

    float displayValue;

    [SerializeField]
    private float minLoadCount = 0;
    [SerializeField]
    private float minLoadTime = 4;

    Vector3 cursorPos;
    Vector3 cursorDirection;
    [SerializeField]
    private float fadeTime;
    [SerializeField]
    private Renderer fadeImage;

    private IEnumerator animateIn(bool enableManipulator)
    {
            
        fadeImage.sharedMaterial.SetFloat("_Alpha", 1);
        yield return EagerScenes.instance.pauseMenu.AnimateEyes(true, true);


        float timer = 0;

        while (timer < fadeTime)
        {
            fadeImage.sharedMaterial.SetFloat("_Alpha", 1 - (timer / fadeTime));
            timer += Time.deltaTime;
            yield return null;
        }

        fadeImage.sharedMaterial.SetFloat("_Alpha", 0);
    }

    void startGame()
    {
        startButton.GetComponent<Renderer>().enabled = false;
        startButton.transform.GetChild(0).gameObject.SetActive(false);
        loadStart.Play();
        canLeaveScene = true;
        loadingBar.gameObject.SetActive(true);
        // This progress value becomes the zero point of the bar; loading that happened before the
        // press does not fill it.
        loadProgWhenButtonPushed = EagerScenes.instance.GetLoadProgress(loadingBarSmoothing);
        startButton.onClickEvent.RemoveAllListeners();

        loadingBar.localScale = new Vector3(0, loadingBar.localScale.y, loadingBar.localScale.z);
        rootMouseCursor.SetActive(false);
        CursorReticle.instance.hideCursor = false;
    }

    private void Update()
    {
        // Places the cursor 7 units from the camera, along the direction to the reticle, facing
        // the same way as the camera.
        cursorDirection = Vector3.Normalize(CursorReticle.instance.cursorTransform.position - Camera.main.transform.position);
        rootMouseCursor.transform.position = Camera.main.transform.position + cursorDirection * 7;
        rootMouseCursor.transform.rotation = Camera.main.transform.rotation;

        if(Manipulator.instance.currentGrabbableStatus == Manipulator.grabbableStatus.button)
        {
            rootMouseHand.SetActive(true);
            rootMousePointer.SetActive(false);
        }
        else
        {
            rootMouseHand.SetActive(false);
            rootMousePointer.SetActive(true);
        }

        if (canLeaveScene)
        {
            // minLoadCount starts from its serialized value.
            minLoadCount += Time.deltaTime;
            float minLoadCompletion = Mathf.Clamp01(minLoadCount / minLoadTime);
            fakeLoadProg = Mathf.Clamp(fakeLoadProg + Time.deltaTime * fakeLoadSpeed, 0, fakeLoadMax);

            float normalLoadProg = EagerScenes.instance.GetLoadProgress(null);
            // Example: with 0.6 at the press and 0.8 now, this gives (0.8-0.599)/0.401 ≈ 0.50. The
            // offset keeps the range non-empty if progress was already 1 at the press, so a
            // finished load still reads 1.
            float fromBtnPushToDone = Mathf.InverseLerp(loadProgWhenButtonPushed - .001f, 1, normalLoadProg);
            // The minimum-time factor caps the display. With minLoadTime 4, after 2 s at
            // fakeLoadSpeed 0.1 the fake value is 0.2, and the bar targets 0.5 × max(0.2, 0.50) =
            // 0.25.
            displayValue = Mathf.Lerp(0, Mathf.Max(fakeLoadProg, fromBtnPushToDone), minLoadCompletion);
            // Eases the bar toward the target over about 0.25 s, so jumps in the reported progress
            // do not snap it.
            currentLoadingProg = Mathf.SmoothDamp(currentLoadingProg, displayValue, ref loadProgSmoothingVel, .25f);
            loadingBar.localScale = new Vector3(currentLoadingProg, loadingBar.localScale.y, loadingBar.localScale.z);
        }
    }

    public Coroutine TransitionToStart()
    {
        return StartCoroutine(loadSequence());
    }

    IEnumerator loadSequence()
    {
        if (animateInCoroutine != null)
        {
            yield return animateInCoroutine;
        }

        // The bar nears 0.95 only after both the minimum time has passed and loading is done,
        // because of the lerp and the smoothing above.
        while (loadingBar.localScale.x < .95f)
        {
            yield return null;
        }

        startButton.GetComponent<GvrAudioSource>().Play();
        loadStart.Stop();
        loadEnd.Play();
        yield return new WaitForSeconds(.25f);
        Vector3 startScale = loadingBar.transform.parent.localScale;
        float timer = 0;
        float lerp = 0;
        while (timer < fadeTime)
        {
            fadeImage.sharedMaterial.SetFloat("_Alpha", timer / fadeTime);
            // The bar's parent collapses vertically over the first quarter of fadeTime, easing
            // with a square. At an eighth of fadeTime the height is 0.5² = 0.25; at zero the
            // parent is deactivated.
            lerp = Mathf.Clamp01(1 - (timer / (fadeTime * .25f)));
            lerp *= lerp;
            loadingBar.transform.parent.localScale = new Vector3(startScale.x, startScale.y * lerp, startScale.z);
            if (lerp <= 0)
            {
                loadingBar.transform.parent.gameObject.SetActive(false);
            }
            timer += Time.deltaTime;
            yield return null;
        }

        fadeImage.sharedMaterial.SetFloat("_Alpha", 1f);

        yield return EagerScenes.instance.pauseMenu.AnimateEyes(false, true);

        gameObject.SetActive(false);
    }

}
