/*
 * Runs the sequence for putting a headset on and taking one off, as the one scene-wide instance
 * that other scripts reach through the static instance. A Headset first fills in headset,
 * headsetEye, sceneName and activeHeadset and then calls AddHeadset. AddHeadset swaps the eye
 * material for a lens stencil and sets isAddingHeadset, so Update drives UpdateAddHeadset each
 * frame. UpdateAddHeadset pulls the headset toward the camera, switches scenes once it comes back
 * inside a depth threshold, and then fades a fisheye effect. RemoveHeadset goes the other way: it
 * applies lock and admin rules, goes to the scene underneath, ejects the removed headset with
 * physics and fades the fisheye in a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EagerHeadsetManager : MonoBehaviour {
    public static EagerHeadsetManager instance;

    public enum HeadsetRemovability {
        canRemove,
        adminNeeded,
        forceCantRemove
    }

    #region Variables

    public float lerpValSpeed = 7.5f;
    public float headsetAddSpeed = 30f;
    public float fisheyeLerpSpeed = 1.3f;
    public float fisheyeStrength = -3f;
    public GameObject headsetPrefab;
    public Headset activeHeadset;
    Headset lastRemovedHeadset;
    public AudioEvent headsetOnSound, headsetOffSound;
    public float headsetEjectForce = 100, headsetEjectTorque = 0.25f;
    public Transform pupilMask;
    bool lockPlayerInScene;
    public Mesh faceMesh;
    public GameObject farClipPlane;
    public bool isAddingHeadset;
    bool headsetRemovalEnabledWithoutAdmin = true;
    bool changedScene;
    bool usingLocalHeadset;
    public Material lensStencilMaterial;
    Material oldEyeMaterial;

    public GameObject headset,
        headsetParent,
        headsetEye;
    GameObject localHeadset;
    public Transform headsetStart;
    public Transform headsetMiddle;
    public Transform headsetEnd;
    float lerpVal;
    float lerpSpeedUp;
    Color nextColor;


    public bool isLoadingSequence;
    public string sceneName;
    MeshRenderer eyeRenderer;
    Vector3 lockIn, emptyLerp;
    bool waitToLoad;
    bool headsetHasBeenInFront;
    [CurveRange(0, 1, -1, 1)]
    [SerializeField]
    AnimationCurve fisheyeCurve;
    float fishEyeLerp, scaledRemoveVelocity;

    #endregion


    #region Awake/Start

    /// <summary>
    /// A second manager throws here before assigning itself, so the first manager keeps the static
    /// instance.
    /// </summary>
    void Awake() {
        if (instance != null) {
            throw new UnityException("Only one instance of EagerHeadsetManager in a scene is allowed.");
        }
        instance = this;
    }

    void Start() {
        // The headset assigned in the inspector is kept as localHeadset so that UpdateAddHeadset
        // can point headset back at it after a scene change.
        if (headset != null) {
            headset.SetActive(false);
            localHeadset = headset;
        }
    }
    #endregion

    #region Update

    void Update() {
        if (isAddingHeadset && headset != null) {
            UpdateAddHeadset();
        }
    }

    #endregion

    #region Add/Remove Headset Functions

    public void AddHeadset() {
        // Disabling the ObjectBoid and setting each direct child's local rotation to identity puts
        // the headset in a fixed pose before the add animation moves it.
        if (headset.GetComponent<ObjectBoid>()) {
            headset.GetComponent<ObjectBoid>().enabled = false;
            for (int i = 0; i < headset.transform.childCount; i++) {
                headset.transform.GetChild(i).localRotation = Quaternion.identity;
            }
        }

        // Parent the headset under the main camera.
        headsetParent.transform.parent = Camera.main.transform;

        // A headset already under headsetParent is the local one: it is snapped to headsetStart
        // and flagged so it gets hidden at the end. Any other headset is reparented, so its
        // localPosition.z is measured in headsetParent's space, which now follows the camera.
        if (headset.transform.IsChildOf(headsetParent.transform)) {
            usingLocalHeadset = true;
            headset.transform.position = headsetStart.position;
            eyeRenderer = headsetEye.GetComponent<MeshRenderer>();
        } else {
            headset.transform.parent = headsetParent.transform;
        }

        // Set the position and rotation of the headset, and disable camera.
        eyeRenderer = headsetEye.GetComponent<MeshRenderer>();
        // The original sharedMaterial is stored so that it can be put back after the scene switch.
        // The stencil color is reset to white because UpdateAddHeadset eases it from here toward
        // nextColor.
        oldEyeMaterial = eyeRenderer.sharedMaterial;
        eyeRenderer.sharedMaterial = lensStencilMaterial;
        lensStencilMaterial.color = Color.white;

        // Set next skycolor
        if (EagerScenes.SceneIsLoaded(sceneName)) {
            // nextColor is the target scene's sky color; if that scene is not loaded, it falls
            // back to white and logs an error, but the sequence still starts.
            nextColor = EagerScenes.StringToScene(sceneName).sceneSkyColor;
        } else {
            nextColor = Color.white;
            Debug.LogError("DONT TRY TO ADD A HEADSET IF THE SCENE IS NOT LOADED");
        }

        // Activate the headset in the scene.
        headset.SetActive(true);
        headsetEye.SetActive(true);

        // Set necessary incidentals.
        isAddingHeadset = true;
        changedScene = false;
        headsetOnSound.Play();
        // lerpVal starting at 0 makes the first frames slow. headsetHasBeenInFront must be cleared
        // because the scene switch waits for the headset to pass beyond z 0.08 and then return
        // within it.
        lerpVal = 0;
        headsetHasBeenInFront = false;
    }


    void UpdateAddHeadset() {

        // Update lerp value for dem like fancy animashuns
        if (!waitToLoad) {
            // Only activate once, at the start of adding the headset
            if (headset.transform.localPosition.z > 0.08f || !headsetHasBeenInFront) {
                activeHeadset.rb.isKinematic = true;
                if (headset.transform.localPosition.z > 0.08f) {
                    headsetHasBeenInFront = true;
                }
                // lerpVal both slides the target from headsetMiddle to headsetEnd and scales the
                // follow speed, so the headset starts slowly and speeds up as lerpVal nears 1.
                lerpVal = Utility.TCVRLerp(lerpVal, 1f, lerpValSpeed);
                emptyLerp = Vector3.Lerp(headsetMiddle.position, headsetEnd.position, lerpVal);
                headset.transform.position = Utility.TCVRLerp(headset.transform.position, emptyLerp, headsetAddSpeed * lerpVal);
                headset.transform.rotation = Quaternion.Lerp(headset.transform.rotation, Camera.main.transform.rotation, headsetAddSpeed * 2 * lerpVal);
                // The near clip plane shrinks with lerpVal, for example 0.065 at lerpVal 0.5, so
                // the headset can come closer before it gets clipped.
                Camera.main.nearClipPlane = Mathf.Lerp(0.1f, 0.03f, lerpVal);
                // The lens color moves 5% of the remaining distance toward nextColor each frame.
                lensStencilMaterial.SetColor("_Color", Color.Lerp(lensStencilMaterial.color, nextColor, 0.05f));
            }
        }

        // Once changedScene is set, this block keeps running on later frames so the fisheye fade
        // can finish after the switch.
        if ((headset.transform.localPosition.z < (0.08f) && headsetHasBeenInFront) || changedScene) {
            if (!changedScene) {
                // If the scene is not loaded, waitToLoad freezes the movement above, and the
                // switch is retried each frame until the scene loads.
                if (EagerScenes.SceneIsLoaded(sceneName)) {
                    EagerScenes.instance.GoToScene(sceneName, true);
                    waitToLoad = false;
                } else {
                    Debug.LogError("TRYING TO PUT ON HEADSET WHEN THE SCENE HASN'T BEEN LOADED, TSK TSK");
                    waitToLoad = true;
                    return;
                }


                // After the switch, the fisheye goes to full strength, the near clip is restored,
                // and the headset is hidden with its eye material set back. headset and headsetEye
                // then point again at localHeadset and its first child for the next use.
                EnableFisheye();
                Camera.main.nearClipPlane = 0.1f;
                changedScene = true;
                headset.SetActive(false);
                eyeRenderer.material = oldEyeMaterial;
                headset = localHeadset;
                headsetEye = headset.transform.GetChild(0).gameObject;
            } else {
                // At the default speed of 1.3 the fade takes about 0.77 s, scaling 5 ×
                // fisheyeStrength (−15 by default) by the curve until fishEyeLerp passes 1.
                fishEyeLerp += fisheyeLerpSpeed * Time.deltaTime;
                GVR.Gfx.EnvironmentProperties.fishEyeStrength = 5 * fisheyeStrength * fisheyeCurve.Evaluate(fishEyeLerp);
                if (fishEyeLerp > 1f) {
                    GVR.Gfx.EnvironmentProperties.fishEyeStrength = 0;
                    isAddingHeadset = false;
                    EagerMaster.instance.isSwitchingScenes = false;
                    // Once the fade has finished, the local headset is hidden; otherwise the
                    // reticle's objectNear flag is cleared.
                    if (usingLocalHeadset) {
                        headset.SetActive(false);
                    } else {
                        CursorReticle.instance.objectNear = false;
                    }

                }

            }
        }
    }

    /// <summary>
    /// Resetting fishEyeLerp to 0 is what lets both the fade in UpdateAddHeadset and the loop in
    /// RemoveFisheye run again.
    /// </summary>
    void EnableFisheye() {
        fishEyeLerp = 0;
        GVR.Gfx.EnvironmentProperties.fishEyeStrength = 5 * fisheyeStrength;
    }

    public void SetEnableFisheye() {
        EnableFisheye();
    }

    public void SetRemoveFisheye() {
        StartCoroutine(RemoveFisheye());
    }

    /// <summary>
    /// StopTeleport and the reticle scale reset run even when removal is then refused. The lock,
    /// admin-scene, removal-disabled and jail-scene refusals apply only when playerGrab is true; a
    /// missing scene underneath refuses every caller.
    /// </summary>
    public void RemoveHeadset(bool playerGrab = false) {
        Teleporter.instance.StopTeleport();
        CursorReticle.instance.scaleConstant = 1f;
        EagerScene currentScene = EagerScenes.StringToScene(EagerScenes.instance.GetSceneUnderCurrent());
        if (playerGrab && lockPlayerInScene) {
            HeadsetRemovalUIManager.instance.CannotTakeOffHeadset(false);
            return;
        }
        if (playerGrab && !PersistentDataManager.GetHasAdmin()) {
            if (currentScene == null || currentScene.adminScene) {
                HeadsetRemovalUIManager.instance.CannotTakeOffHeadset(true);
                return;
            }
        }
        if (playerGrab && !PersistentDataManager.GetHasAdmin() && !headsetRemovalEnabledWithoutAdmin) {
            HeadsetRemovalUIManager.instance.CannotTakeOffHeadset(true);
            return;
        }
        if (playerGrab && !PersistentDataManager.GetHasAdmin() && currentScene != null && currentScene.sceneName == "VVR_LVL_JAIL") {
            HeadsetRemovalUIManager.instance.CannotTakeOffHeadset(true);
            return;
        }
        if (currentScene == null) {
            HeadsetRemovalUIManager.instance.CannotTakeOffHeadset(false);
            Debug.LogError("There's no scene below you. You're fucked!");
            return;
        }
        // Go to the scene below the current
        EagerScenes.instance.GoToScene(EagerScenes.instance.GetSceneUnderCurrent(), false);
        // The headset to eject is read from EagerScenes after GoToScene. It is then reset, which
        // reactivates it, parents it into the active scene and makes its rigidbody non-kinematic
        // with gravity, so the forces below take effect.
        lastRemovedHeadset = EagerScenes.instance.lastHeadsetRemoved;
        lastRemovedHeadset.ResetHeadset();


        // Give it a little whack
        lastRemovedHeadset.transform.position = Camera.main.transform.position + Camera.main.transform.forward * 0.02f;
        lastRemovedHeadset.transform.rotation = Camera.main.transform.rotation;


        lastRemovedHeadset.rb.AddForce(lastRemovedHeadset.transform.forward * headsetEjectForce);
        lastRemovedHeadset.rb.AddForce(lastRemovedHeadset.transform.up * headsetEjectForce * 0.25f);
        lastRemovedHeadset.rb.AddTorque(Random.insideUnitSphere * headsetEjectTorque);

        headsetOffSound.Play();

        // Clear any objects in Manipulator.
        Manipulator.instance.Drop(false);

        // Grab the headset
        if (playerGrab) {
            // handMult is 1 for right-handed users and −1 otherwise, so the grab point sits 0.1 to
            // the headset's right or left. Resetting the removal fields lets Headset.UpdateHeadset
            // judge when the headset counts as safely removed.
            float handMult = GvrSettings.Handedness == GvrSettings.UserPrefsHandedness.Right ? 1 : -1;
            Manipulator.instance.Grab(lastRemovedHeadset.GetComponent<ObjectBase>(), lastRemovedHeadset.transform.position + lastRemovedHeadset.transform.right * 0.1f * handMult, false);
            lastRemovedHeadset.headsetHasBeenSafelyRemoved = false;
            lastRemovedHeadset.timeSinceRemoved = 0;
            Manipulator.instance.AnimateGrabToLength(1.25f, 0.35f, false);
        }

        ObjectBoid lastBoid = lastRemovedHeadset.GetComponent<ObjectBoid>();
        if (lastBoid != null) {
            lastBoid.OnRemovedHeadset();
        }

        EnableFisheye();
        StartCoroutine(RemoveFisheye());
    }

    /// <summary>
    /// These static accessors work through instance, so they need a manager's Awake to have run
    /// first.
    /// </summary>
    public static void SetCanRemoveHeadset(bool canRemove) {
        instance.headsetRemovalEnabledWithoutAdmin = canRemove;
    }

    public static void SetLockPlayerInScene(bool lockPlayer) {
        instance.lockPlayerInScene = lockPlayer;
    }

    public static bool GetPlayerLockedInScene() {
        return instance.lockPlayerInScene;
    }

    /// <summary>
    /// Reads the current strength once, then each frame scales it by fisheyeCurve at fishEyeLerp
    /// until fishEyeLerp passes 1, and finally sets it to 0. If fishEyeLerp is already 1 or more,
    /// the effect is zeroed right away.
    /// </summary>
    IEnumerator RemoveFisheye() {
        float startFish = GVR.Gfx.EnvironmentProperties.fishEyeStrength;
        while (fishEyeLerp < 1f) {
            yield return null;

            fishEyeLerp += fisheyeLerpSpeed * Time.deltaTime;
            GVR.Gfx.EnvironmentProperties.fishEyeStrength = startFish * fisheyeCurve.Evaluate(fishEyeLerp);

        }
        GVR.Gfx.EnvironmentProperties.fishEyeStrength = 0;
        yield return null;
    }

    #endregion
}
