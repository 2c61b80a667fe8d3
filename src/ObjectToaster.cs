/*
 * Runs a toaster through repeating cook cycles, using coroutines on GlobalCoroutineContainer.
 * CookToast waits, lowers the handle and slices, then steps the toast from Uncooked to Toasted to
 * Burning with matching meshes and particles, and finally ejects it on its own as SOS. EjectToast,
 * reached by a button press or that timeout, starts PopOutToast, which launches both slices with
 * physics, registers them with KitchenToastManager and then either deactivates the toaster or
 * reloads it. Reloading fills the slots with clones of a template or with the next two slices from
 * the static loaf list, slides them in and restarts CookToast. Each coroutine handle is checked,
 * and stopped where needed, before a new routine is started on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class ObjectToaster : ObjectBase {

    /// <summary>
    /// Scales both the upward and the sideways launch forces in PopOutToast.
    /// </summary>
    [Range(0.01f, 2f)]
    public float                            launchPower        = 1f;
    public bool                             toastLaunchDebug;

    public bool                             tutorialDone;
    public bool                             tutorialToaster;
    public bool                             fireToaster;

    /// <summary>
    /// Non-fire toasters add these slices to the shared loaf in Awake; reloads without the template
    /// take slices from there two at a time.
    /// </summary>
    public ObjectToast[]                    extraToast;

    public ParticleSystem                   burntParticles;
    public ParticleSystem                   smokeParticles;
    public ParticleSystem                   toastParticles;

    /// <summary>
    /// Remember which particle systems were playing so OnEnable can restart them after the toaster
    /// is disabled and re-enabled; CookToast and PopOutToast also set them as stages change.
    /// </summary>
    bool                                    uncookedparticlesShouldPlay     = false;
    bool                                    toastedParticlesShouldPlay      = false;
    bool                                    burntParticlesShouldPlay        = false;

    public GameObject                       target;

    public GameObject                       handle;
    public GameObject                       toastLeft;
    public GameObject                       toastRight;
    public GameObject                       toastParent;

    public AudioClip                        toastStart;
    public AudioClip                        toastEject;      
    public AudioClip                        toastExplosion;

    public Mesh                             uncookedMesh;
    public Mesh                             cookedMesh;
    public Mesh                             burntMesh;

    /// <summary>
    /// Stage durations in seconds, each drawn at random between its min and max outside the
    /// tutorial: toasting 6–15, burning 5–15, then 15–45 more before the toast ejects itself.
    /// </summary>
    float                                   maxStartTime    = 5f;
    float                                   minToastTime    = 6f;
    float                                   maxToastTime    = 15f;
    float                                   minBurnTime     = 5f;
    float                                   maxBurnTime     = 15f;
    float                                   minExplodeTime  = 15f;
    float                                   maxExplodeTime  = 45f;

    /// <summary>
    /// loadToasterTimer is shared by the handle animations in CookToast and PopOutToast and is
    /// reset to zero after each.
    /// </summary>
    float                                   waitTime;
    float                                   loadToasterTimer;

    /// <summary>
    /// startedToasting is true from the moment the handle is down until PopOutToast begins;
    /// EjectToast does nothing while it is false.
    /// </summary>
    [HideInInspector]
    public bool                             startedToasting;
    /// <summary>
    /// hasntEjected is cleared on the first pop and not set true again in this class.
    /// </summary>
    [HideInInspector]
    public bool                             hasntEjected    = true;

    // Toast and toaster start/end 
    Vector3                                 handleStart     = new Vector3(0f, 0.05f, 0f);
    /// <summary>
    /// Base force magnitudes; PopOutToast multiplies them by launchPower and draws the vertical one
    /// at random for each slice.
    /// </summary>
    float                                   lateralSpeed    = 45f;
    float                                   verticalSpeedMin= 65f;
    float                                   verticalSpeedMax= 95f;

    //value of toast
    public Toast                            toast;
    // For Coroutine management
    Edelweiss.Coroutine.SafeCoroutine       cookCoroutine;
    public float                            reloadTime = 2.5f;
    public float                            loadingSpeed = 1f;
    Edelweiss.Coroutine.SafeCoroutine       loadCoroutine;
    Edelweiss.Coroutine.SafeCoroutine       popCoroutine;

    /// <summary>
    /// Static, so every toaster draws from the same pool of spare slices.
    /// </summary>
    public static List<ObjectToast>         loaf = new List<ObjectToast>();

    /// <summary>
    /// Local positions captured in Awake; ReloadToasterRoutine puts new slices and their parent
    /// back at them.
    /// </summary>
    Vector3                                 toastStartLeft;
    Vector3                                 toastStartRight;
    Vector3                                 toastStartParent;
    /// <summary>
    /// Activated only for the instant it is copied, so clones start active while the template stays
    /// hidden.
    /// </summary>
    public GameObject                       toastCopyTemplate;

    [HideInInspector]
    public bool                             finalToast;

    [SerializeField]
    private bool                            startCookingToastOnStart = true;

    protected override void Awake() {
        base.Awake();
        toastStartLeft      = toastLeft.transform.localPosition;
        toastStartRight     = toastRight.transform.localPosition;
        toastStartParent    = toastParent.transform.localPosition;

        if (!fireToaster) {
            for (int i = 0; i < extraToast.Length; i++) {
                loaf.Add(extraToast[i]);
            }
        }
    }

    protected override void Start() {
        // A fire toaster starts with its slices hidden and waits for ActivateFireToaster; others
        // begin cooking at once unless startCookingToastOnStart is off.
        if (!fireToaster) {
            if (startCookingToastOnStart) {
                cookCoroutine = GlobalCoroutineContainer.AddThread(CookToast(), this);
            }
        } else {
            toastLeft.SetActive(false);
            toastRight.SetActive(false);
        }

        // Slices inside the toaster cannot be vacuumed up; PopOutToast lifts this after its launch
        // animation.
        toastRight.GetComponent<VVRConsumable>().unconsumable = true;
        toastLeft.GetComponent<VVRConsumable>().unconsumable = true;
    }


    void OnEnable() {
        if (uncookedparticlesShouldPlay) 
            smokeParticles.Play();
        if (toastedParticlesShouldPlay) 
            toastParticles.Play();
        if (burntParticlesShouldPlay) 
            burntParticles.Play();
    }

    void OnDisable() {
        // Captures the actual playing state on disable, which OnEnable reads back.
        uncookedparticlesShouldPlay = smokeParticles.isPlaying;
        toastedParticlesShouldPlay = toastParticles.isPlaying;
        burntParticlesShouldPlay = burntParticles.isPlaying;
    }

    /// <summary>
    /// Starts a fresh cook cycle only when none is running; a call while cooking is ignored.
    /// </summary>
    public void     StartCookingToast() {
        //cook toast
        if (
                cookCoroutine == null || 
                ((cookCoroutine != null) && !cookCoroutine.IsRunning)
            ) {
            if ((cookCoroutine != null) && cookCoroutine.IsRunning) {
                cookCoroutine.Stop();
            }

            cookCoroutine = GlobalCoroutineContainer.AddThread(CookToast(), this);
        }

    }

    /// <summary>
    /// Drives one full cycle. Waits add up Time.deltaTime each frame, so they run in game time.
    /// Outside the tutorial a cycle takes 5 s to start, about one second to lower the handle, 6–15
    /// s to toast, 5–15 s to burn and 15–45 s before ejecting; the tutorial uses 2, 3 and 4 s for
    /// the first three waits but keeps the random explode delay.
    /// </summary>
    private IEnumerator   CookToast() {
        // A pending reload is cancelled, because it would start a second cook cycle on top of this
        // one when it finished.
        if ((loadCoroutine != null) && loadCoroutine.IsRunning) {
            loadCoroutine.Stop();
            loadCoroutine = null;
        }

        toast = Toast.Uncooked;

        if (!tutorialToaster) {
            waitTime = UnityEngine.Random.Range(5f,          maxStartTime);
        } else {
            waitTime = 2f;
        }

        handle.transform.localPosition = handleStart;

        float t = 0f;
        while (t < waitTime) {
            t += Time.deltaTime;
            yield return null;
        }

        AudioSource.PlayClipAtPoint(toastStart, transform.position, 0.1f);

        // Lerping from the current position with a growing factor eases the handle and slices
        // down; once the timer reaches 1, the lerp lands exactly on zero.
        while (loadToasterTimer < 1f) {
            loadToasterTimer                += Time.deltaTime;
            handle.transform.localPosition  = Vector3.Lerp(handle.transform.localPosition, Vector3.zero, loadToasterTimer);
            toastParent.transform.localPosition = Vector3.Lerp(toastParent.transform.localPosition, Vector3.zero, loadToasterTimer);
            yield return null;
        }
        // Reset so the next animation using the shared timer starts from zero.
        loadToasterTimer = 0f;
        isButton = true;
        startedToasting = true;
        handle.transform.localPosition = Vector3.zero;

        smokeParticles.Play();
        uncookedparticlesShouldPlay = true;

        if (!tutorialToaster) {
            waitTime = UnityEngine.Random.Range(minToastTime, maxToastTime);
        } else {
            waitTime = 3f;
        }

        t = 0f;
        while (t < waitTime) {
            t += Time.deltaTime;
            yield return null;
        }
        // From here an eject hands out Toasted slices; the stage is copied onto each slice when it
        // pops.
        toast = Toast.Toasted;
        toastLeft.GetComponent<MeshFilter>().mesh   = cookedMesh;
        toastRight.GetComponent<MeshFilter>().mesh  = cookedMesh;
        smokeParticles.Stop();
        uncookedparticlesShouldPlay = false;

        toastParticles.Play();
        toastedParticlesShouldPlay = true;

        if (!tutorialToaster) {
            waitTime = UnityEngine.Random.Range(minBurnTime,  maxBurnTime);
        } else {
            waitTime = 4f;
        }

        t = 0f;
        while (t < waitTime) {
            t += Time.deltaTime;
            yield return null;
        }
        toastParticles.Stop();
        toastedParticlesShouldPlay = false;

        burntParticles.Play();
        burntParticlesShouldPlay = true;

        toast = Toast.Burning;
        toastLeft.GetComponent<MeshFilter>().mesh   = burntMesh;
        toastRight.GetComponent<MeshFilter>().mesh  = burntMesh;

        // This wait has no tutorial override.
        waitTime    = UnityEngine.Random.Range(minExplodeTime,maxExplodeTime);

        t = 0f;
        while (t < waitTime) {
            t += Time.deltaTime;
            yield return null;
        }
        // SOS marks toast that stayed in until the timeout; the eject passes false, so a reload
        // follows unless this is a tutorial toaster.
        toast = Toast.SOS;
        EjectToast(false);
        cookCoroutine = null;
    }

    /// <summary>
    /// Acts only while toast is down: it stops the cook cycle, records whether this is the last
    /// toast and hands over to PopOutToast. popLastToast true makes the toaster deactivate after
    /// popping instead of reloading.
    /// </summary>
    public void     EjectToast(bool popLastToast = false) {
        if (startedToasting) {
            if (tutorialToaster) {
                tutorialDone = true;
            }
            isButton        = false;
            finalToast      = popLastToast;
            if ((cookCoroutine != null) && cookCoroutine.IsRunning) {
                cookCoroutine.Stop();
                cookCoroutine = null;
            }

            popCoroutine = GlobalCoroutineContainer.AddThread(PopOutToast(), this);
        }
    }

    private IEnumerator   PopOutToast() {
        // Cleared at once so a second EjectToast before this routine finishes is ignored.
        startedToasting = false;
        if ((loadCoroutine != null) && loadCoroutine.IsRunning) {
            loadCoroutine.Stop();
            loadCoroutine = null;
        }

        yield return null;

        GetComponent<AudioSource>().Stop();
        smokeParticles.Stop();
        burntParticles.Stop();
        toastParticles.Stop();
        uncookedparticlesShouldPlay = false;
        toastedParticlesShouldPlay = false;
        burntParticlesShouldPlay = false;

        hasntEjected = false;
        AudioSource.PlayClipAtPoint(toastEject, transform.position, 0.4f);

        // Setup toast until finalized - animate toast tossing
        toastRight.transform.parent     = EagerScenes.instance.activeScene.transform;
        // Reparenting both slices to the active scene frees them from the toaster, and making
        // their rigidbodies non-kinematic hands them to physics.
        toastLeft.transform.parent      = EagerScenes.instance.activeScene.transform;
        toastRight.GetComponent<Rigidbody>().isKinematic = false;
        toastLeft.GetComponent<Rigidbody>().isKinematic = false;
        Vector3 dirToButter;
        // The aim points at the target shifted one unit back along world forward. Only its
        // horizontal part is kept below, without renormalizing, so a target far above or below the
        // toaster gives a smaller sideways push. With no target the direction is straight up,
        // which zeroing y turns into no sideways push at all.
        if (target != null) {
            dirToButter =  (target.transform.position - Vector3.forward - transform.position).normalized;
        } else {
            dirToButter = Vector3.up;
        }
        dirToButter.y                   = 0f;
        // Each slice gets its own random upward force between 65 and 95 times launchPower, plus 45
        // times launchPower sideways, and a random spin; with launchPower 1 a slice might get 80
        // up and 45 sideways.
        toastRight.GetComponent<Rigidbody>().AddForce(Vector3.up * UnityEngine.Random.Range(verticalSpeedMin, verticalSpeedMax) * launchPower + dirToButter * lateralSpeed * launchPower);
        toastLeft.GetComponent<Rigidbody>().AddForce(Vector3.up * UnityEngine.Random.Range(verticalSpeedMin, verticalSpeedMax) * launchPower + dirToButter * lateralSpeed * launchPower);
        toastRight.GetComponent<Rigidbody>().AddTorque(UnityEngine.Random.onUnitSphere * 1000f);
        toastLeft.GetComponent<Rigidbody>().AddTorque(UnityEngine.Random.onUnitSphere * 1000f);

        // add toast to list to be despawned
        toastRight.GetComponent<ObjectToast>().toastState   = toast;
        // The stage reached is stored on each slice before it is registered as loose kitchen
        // toast.
        toastLeft.GetComponent<ObjectToast>().toastState    = toast;
        KitchenToastManager.AddKitchenToast(toastLeft.GetComponent<ObjectToast>());
        KitchenToastManager.AddKitchenToast(toastRight.GetComponent<ObjectToast>());

        // The handle rises back to handleStart over about one second, with the same easing as in
        // CookToast.
        loadToasterTimer = 0f;
        while (loadToasterTimer < 1f) {
            // Enable the toast's collider and behaviour once it is clear of the toaster.
            if (loadToasterTimer > 0.25f) {
                toastRight.GetComponent<Collider>().enabled = true;
                toastLeft.GetComponent<Collider>().enabled = true;
                toastRight.GetComponent<ObjectToast>().enabled = true;
                toastLeft.GetComponent<ObjectToast>().enabled = true;
            }

            loadToasterTimer                    += Time.deltaTime;
            handle.transform.localPosition      = Vector3.Lerp(handle.transform.localPosition, handleStart, loadToasterTimer);
            yield return null;
        }

        loadToasterTimer = 0f;
        // Only now can the launched slices be vacuumed up.
        toastRight.GetComponent<VVRConsumable>().unconsumable = false;
        toastLeft.GetComponent<VVRConsumable>().unconsumable = false;

        // A final pop deactivates the toaster; a tutorial toaster neither deactivates nor reloads
        // here.
        if (finalToast) {
            Deactivate();
        } else if (!tutorialToaster) {
            Reload(true);
        }
    }

    /// <summary>
    /// Starts a reload only when neither a cook cycle nor another reload is running;
    /// generateNewToast true clones the template, false draws from the loaf.
    /// </summary>
    public void     Reload(bool generateNewToast = false) {
        if (
            cookCoroutine == null || 
            ((cookCoroutine != null) && !cookCoroutine.IsRunning)
        ) {
            if (
                loadCoroutine == null || 
                ((loadCoroutine != null) && !loadCoroutine.IsRunning)
            ) {
                startedToasting = false;
                loadCoroutine = GlobalCoroutineContainer.AddThread(ReloadToasterRoutine(generateNewToast), this);
            }
        }
    }

    /// <summary>
    /// After reloadTime seconds, toastLeft and toastRight are pointed at new slice objects; the
    /// launched slices stay in the scene and remain tracked by KitchenToastManager.
    /// </summary>
    private IEnumerator   ReloadToasterRoutine(bool generateNewToast = false) {
        yield return new WaitForSeconds(reloadTime);
        if (generateNewToast) {
            toastCopyTemplate.SetActive(true);

            toastLeft   = Instantiate(toastCopyTemplate);
            toastRight  = Instantiate(toastCopyTemplate);

            toastCopyTemplate.SetActive(false);
        } else if (loaf.Count > 1) {
            toastLeft   = loaf[0].gameObject;
            toastRight  = loaf[1].gameObject;
            loaf.RemoveAt(0);
            loaf.RemoveAt(0);
        } else {
            enabled     = false;
            yield break;
        }

        toast = Toast.Uncooked;

        toastLeft.SetActive(true);
        toastRight.SetActive(true);

        toastLeft.GetComponent<MeshFilter>().mesh  = uncookedMesh;
        toastRight.GetComponent<MeshFilter>().mesh = uncookedMesh;

        toastLeft.transform.parent    = toastParent.transform;
        toastRight.transform.parent   = toastParent.transform;

        // Kinematic again so the slices ride with the toaster parent instead of falling.
        toastLeft.GetComponent<Rigidbody>().isKinematic = true;
        toastRight.GetComponent<Rigidbody>().isKinematic = true;

        toastParent.transform.localPosition   = toastStartParent;
        toastLeft.transform.localPosition   = toastStartLeft;
        toastRight.transform.localPosition  = toastStartRight;

        toastLeft.transform.localRotation    = Quaternion.identity;
        toastRight.transform.localRotation   = Quaternion.identity;

        toastRight.GetComponent<VVRConsumable>().unconsumable = true;
        toastLeft.GetComponent<VVRConsumable>().unconsumable = true;

        // Loaf slices and clones alike take the template's scale.
        toastLeft.transform.localScale = toastCopyTemplate.transform.localScale;
        toastRight.transform.localScale = toastCopyTemplate.transform.localScale;

        // Setup and then start toast!!!!!!
        float loadingTimer = 0f;
        // Slides the parent from zero out to its start position; loadingSpeed 1 takes one second,
        // 2 takes half a second.
        while (loadingTimer < 1f) {
            loadingTimer                += Time.deltaTime * loadingSpeed;
            toastParent.transform.localPosition = Vector3.Lerp(Vector3.zero, toastStartParent, loadingTimer);
            yield return null;
        }
        loadingTimer = 0f;

        // Any running cook cycle is stopped so only the one started here drives the slices.
        if ((cookCoroutine != null) && cookCoroutine.IsRunning) {
            cookCoroutine.Stop();
        }
        cookCoroutine = GlobalCoroutineContainer.AddThread(CookToast(), this);
    }

    /// <summary>
    /// A press ejects normal toast, not the final toast, so a reload follows unless this is a
    /// tutorial toaster.
    /// </summary>
    public override void     OnButtonPress() {
        base.OnButtonPress();
        EjectToast();
    }

    /// <summary>
    /// Stops all three routines without touching the slices, particles or handle.
    /// </summary>
    public void     Deactivate() {
        if ((cookCoroutine != null) && cookCoroutine.IsRunning) {
            cookCoroutine.Stop();
            cookCoroutine = null;
        }

        if ((loadCoroutine != null) && loadCoroutine.IsRunning) {
            loadCoroutine.Stop();
            loadCoroutine = null;
        }

        if ((popCoroutine != null) && popCoroutine.IsRunning) {
            popCoroutine.Stop();
            popCoroutine = null;
        }
    }

    /// <summary>
    /// Skips cooking: the slices appear already Burning, the handle and parent are set down, and
    /// they are popped at once as the final toast, so the toaster deactivates afterwards. Unlike
    /// EjectToast, this does not require startedToasting.
    /// </summary>
    public void ActivateFireToaster()
    {
        toastRight.SetActive(true);
        toastLeft.SetActive(true);

        toast = Toast.Burning;

        // Setup and then start toast!!!!!!
        handle.transform.localPosition = Vector3.zero;
        toastParent.transform.localPosition = Vector3.zero;

        finalToast = true;
        popCoroutine = GlobalCoroutineContainer.AddThread(PopOutToast(), this);
    }

    /// <summary>
    /// The first three values match the indexes 0–2 that KitchenScoreboardManager reads for its
    /// uncooked, toasted and burnt counts.
    /// </summary>
    public enum Toast {
        Uncooked = 0,
        Toasted = 1,
        Burning = 2,
        SOS = 3,
        TBD = 4
    }
}
