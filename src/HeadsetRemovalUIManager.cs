/*
 * Lets the user pull the headset off by pressing click while the controller points near the head,
 * then rotating the wrist. Rotation progress lives in the public value field and drives fisheye
 * strength and a lowpass cutoff on two audio mixers. When value reaches ceiling, the component
 * calls EagerHeadsetManager.RemoveHeadset. Once the button is released, value decays back to zero.
 * CannotTakeOffHeadset instead shows the admin or force icon set briefly and plays a denied sound.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HeadsetRemovalUIManager : MonoBehaviour 
{
    public static HeadsetRemovalUIManager instance;
    [SerializeField]
    private GameObject[] cantRemoveAdminUI;
    [SerializeField]
    private GameObject[] cantRemoveForceUI;

    public bool canRemove = true;
    [Range(0,1)]
    public float value;
    private Vector3 pupilStartPos, pupilEndPos;

    public AudioLoop removalLoop;
    [CurveRangeAttribute(0, 1, 0, 1)]
    public AnimationCurve removalLoopCurve;
    public AudioEvent deniedSound;
    public AudioEvent headsetGrabSFX;
    public AudioLoop headsetPointLoopSFX;
    public UnityEngine.Audio.AudioMixer gvrMix;
    public UnityEngine.Audio.AudioMixer flatMix;

    [CurveRangeAttribute(0, 1, 0, 1)]
    public AnimationCurve lowpassCurve;

    private float pointTargetVolume;

    void Awake()
    {
        instance = this;
    }
    void Start()
    {
        for (int i = 0; i < cantRemoveAdminUI.Length; i++)
        {
            cantRemoveAdminUI[i].SetActive(false);
        }
        for (int i = 0; i < cantRemoveForceUI.Length; i++)
        {
            cantRemoveForceUI[i].SetActive(false);
        }
        // PointingAtHead reads headTransform, so it depends on Start having run.
        headTransform = Camera.main.transform;
    }
    Transform headTransform;
    float fadeLerp = 0;
    private float ceiling = 1.0f;
    [HideInInspector]
    public float currentFisheyeScalar = 1;
    private float tempFisheye;
    private Vector3 projectedVector, lockVector, initialVector;
    private Vector3 planeNormal, lockedforwardVector;
    private Quaternion initialRotation;
    private float workingPointVolume = 1.0f;

    /// <summary>
    /// Measured in degrees. value is pullAngle/40, and the pull plane locks at 20 degrees.
    /// </summary>
    private float removalThreshold = 40f;
    private float valDiff;
    private bool pullingOff;
    private bool planeLocked = false;
    private Quaternion lockRotation;
    private float pullAngle;

    void Update()
    {
        // HEADSET REMOVAL LOGIC
        if (canRemove && (!EagerHeadsetManager.instance.isAddingHeadset))
        {
            HeadSetRemovalLogic();
        }

        if (value > 0)
        {
            if (!pullingOff)
            {
                // Decays at 10 per second, so a value of 1 returns to zero in 0.1 s.
                value -= Time.deltaTime * 10f;

                if (value < 0)
                    value = 0;
            }

            if (value > 0.001f)
            {
                GVR.Gfx.EnvironmentProperties.fishEyeStrength = -EagerHeadsetManager.instance.fisheyeStrength * currentFisheyeScalar * value;

                // The cutoff is 4000 and 6000 times the curve; a curve output of 0.5 gives 2000
                // and 3000.
                gvrMix.SetFloat("lowpassFilter", 4000f * lowpassCurve.Evaluate(value));
                flatMix.SetFloat("lowpassFilter", 6000f * lowpassCurve.Evaluate(value));
            }
            else
            {
                // Snapping to zero also zeroes the fisheye. The mixers are reset to 22000 on the
                // next frame by the else branch.
                value = 0;
                GVR.Gfx.EnvironmentProperties.fishEyeStrength = -EagerHeadsetManager.instance.fisheyeStrength * currentFisheyeScalar * value;
            }
        }
        else
        {
            gvrMix.SetFloat("lowpassFilter", 22000f);
            flatMix.SetFloat("lowpassFilter", 22000f);
        }
    }

    public void CannotTakeOffHeadset(bool adminOrForce)
    {
        value = 0;
        // Whatever SetEnableFisheye does to the strength is overwritten with the saved value
        // before SetRemoveFisheye runs.
        tempFisheye = GVR.Gfx.EnvironmentProperties.fishEyeStrength;
        EagerHeadsetManager.instance.SetEnableFisheye();
        GVR.Gfx.EnvironmentProperties.fishEyeStrength = tempFisheye;
        EagerHeadsetManager.instance.SetRemoveFisheye();

        StartCoroutine(RejectHeadsetCoroutine(adminOrForce));
    }

    IEnumerator RejectHeadsetCoroutine(bool adminOrForce)
    {
        // true selects the admin icon set.
        var doNotRemoveIcons = adminOrForce ? cantRemoveAdminUI : cantRemoveForceUI;

        for (int i = 0; i < doNotRemoveIcons.Length; i++)
        {
            doNotRemoveIcons[i].SetActive(true);
        }

        deniedSound.Play();

        // For 0.5 s the panel follows the camera, 1.5 units ahead of it.
        fadeLerp = 0.5f;

        while (fadeLerp > 0)
        {
            fadeLerp -= Time.deltaTime;

            transform.rotation = Camera.main.transform.rotation;
            transform.position = Camera.main.transform.position + Camera.main.transform.forward * 1.5f;
            yield return null;
        }

        for (int i = 0; i < doNotRemoveIcons.Length; i++)
        {
            doNotRemoveIcons[i].SetActive(false);
        }
    }

    private void HeadSetRemovalLogic()
    {
        // A pull starts only on the click-down frame, while pointing at the head and while
        // Manipulator is not grabbing.
        if (GvrController.ClickButtonDown && PointingAtHead() && !Manipulator.instance.isGrabbing())
        {
            removalLoop.Play();
            headsetGrabSFX.Play();
            initialRotation = GvrArmModel.Instance.wristRotation;
            initialVector = initialRotation * Vector3.forward;
            pullingOff = true;
            value = 0;
            planeLocked = false;
            transform.position = Camera.main.transform.position  + Camera.main.transform.forward * 1.5f;
            transform.rotation = Camera.main.transform.rotation;
        }
        else if (GvrController.ClickButtonUp)
        {
            pullingOff = false;
            removalLoop.Stop();
        }

        if (pullingOff)
        {
            valDiff = value;

            UpdateRemovalValue();

            // valDiff becomes this frame's change in value. Example: a rise of 0.01 pulls the loop
            // volume toward 0.8, on top of the 0.03 floor.
            valDiff = value - valDiff;

            removalLoop.SetSourceVolume(0.03f + Mathf.Lerp(removalLoop.flatSource.volume, 80f * Mathf.Abs(valDiff), 15f * Time.deltaTime));
        }
    }

    public bool PointingAtHead()
    {
        // The wrist's forward direction must have a positive component along head up and less than
        // 0.2 along head forward.
        var dotUp = Vector3.Dot(headTransform.up, (GvrArmModel.Instance.wristRotation * Vector3.forward));
        var dotFor = Vector3.Dot(headTransform.forward, (GvrArmModel.Instance.wristRotation * Vector3.forward));

        if (dotUp > 0f && dotFor < 0.2f)
        {
            return true;
        }

        return false;
    }

    private void UpdateRemovalValue()
    {
        if (!planeLocked)
        {
            // Before locking, progress is the raw rotation difference from the grab pose.
            pullAngle = Quaternion.Angle(initialRotation, GvrArmModel.Instance.wristRotation);

            if (pullAngle > removalThreshold * 0.5f)
            {
                planeLocked = true;
                lockRotation = GvrArmModel.Instance.wristRotation;
                lockVector = lockRotation * Vector3.forward;

                // calculate plane normal for axis of movement.
                planeNormal = Vector3.Cross(initialVector, lockVector);

                // projected forward to verify being in expected direction.
                lockedforwardVector = Vector3.Cross(planeNormal, initialVector);
            }
        }        
        else
        {
            // do projection
            projectedVector = Vector3.ProjectOnPlane(GvrArmModel.Instance.wristRotation * Vector3.forward, planeNormal);

            // The angle updates only while the wrist stays on the pull's side of initialVector;
            // otherwise pullAngle keeps its last value.
            if (Vector3.Dot(lockedforwardVector, GvrArmModel.Instance.wristRotation * Vector3.forward) > 0f)
            {
                pullAngle = Vector3.Angle(initialVector, projectedVector);
            }
        }

        // Example: 30 degrees gives 0.75, and 40 degrees reaches ceiling 1, which triggers
        // removal.
        value = Mathf.Clamp(pullAngle / removalThreshold, 0, 9999);

        if (value >= ceiling)
        {
            // trigger headset removal.
            pullingOff = false;
            value = 0;
            removalLoop.Stop();
            EagerHeadsetManager.instance.RemoveHeadset(true);
            CursorReticle.instance.objectNear = false;
        }
    }
}
