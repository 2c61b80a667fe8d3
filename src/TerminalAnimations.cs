/*
 * Animates a terminal in two ways: a piston that rises and returns while two wires tilt and
 * untilt, and a headset distortion effect driven through shader properties on a renderer's
 * material. AnimateSwitch combines both, switching the distortion on at once and off again 0.3 s
 * later. DistortHeadset and StopHeadsetDistortion can also be called on their own to hold the
 * effect for longer. Coroutines run through GlobalCoroutineContainer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TerminalAnimations : MonoBehaviour
{
    [SerializeField]
    Transform topPiston;
    [SerializeField]
    Transform leftWire;
    [SerializeField]
    Transform rightWire;

    [SerializeField]
    Renderer distortHeadsetX;

    [Header("Headset Distortion")]
    [SerializeField]
    float distortionValue = 0.5f;
    [SerializeField]
    float waterValue = 6f;

    [SerializeField]
    [Header("Piston Parameters")]
    float pistonMovementDistance = 1.5f;
    [SerializeField]
    float wireRotationAngle = 15f;

    private void Start()
    {
    }

    public void AnimatePrint()
    {
    }

    public void AnimateSwitch()
    {
        DistortHeadset();
        animatePiston();
        GlobalCoroutineContainer.AddThread(StopHeadsetOnDelay(0.3f), this);
    }

    void animatePiston()
    {
        GlobalCoroutineContainer.AddThread(PistonMovement(), this);
    }

    /// <summary>
    /// Runs two 0.15 s phases: up by pistonMovementDistance, then back. Each frame blends from the
    /// current pose rather than the starting pose, with a factor that grows from 0 to 1, so most of
    /// the motion happens early in each phase.
    /// </summary>
    IEnumerator PistonMovement()
    {
        Vector3 bottomPos = topPiston.position;
        Vector3 topPos = topPiston.position;

        Quaternion startLeft = leftWire.rotation;
        Quaternion startRight = rightWire.rotation;
        // The targets are absolute world rotations about z, not offsets from the wires' starting
        // rotations; the second phase returns to the captured start rotations.
        Quaternion targetLeft = Quaternion.AngleAxis(wireRotationAngle, Vector3.forward);
        Quaternion targetRight = Quaternion.AngleAxis(-wireRotationAngle, Vector3.forward);

        topPos.y += pistonMovementDistance;

        float timer = Time.time;
        while (Time.time - timer < 0.15f)
        {
            float lerp = Mathf.Clamp01((Time.time - timer) / 0.15f);
            topPiston.position = Vector3.Slerp(topPiston.position, topPos, lerp);
            leftWire.rotation = Quaternion.Slerp(leftWire.rotation, targetLeft, lerp);
            rightWire.rotation = Quaternion.Slerp(rightWire.rotation, targetRight, lerp);
            yield return null;
        }

        timer = Time.time;
        while (Time.time - timer < 0.15f)
        {
            float lerp = Mathf.Clamp01((Time.time - timer) / 0.15f);
            topPiston.position = Vector3.Slerp(topPiston.position, bottomPos, lerp);
            leftWire.rotation = Quaternion.Slerp(leftWire.rotation, startLeft, lerp);
            rightWire.rotation = Quaternion.Slerp(rightWire.rotation, startRight, lerp);
            yield return null;
        }

    }

    /// <summary>
    /// Renderer.material gives this renderer its own material instance, so other objects sharing
    /// the material asset are not changed. The x component of _Distortion carries distortionValue.
    /// </summary>
    public void DistortHeadset()
    {

        Vector4 distortionVector = new Vector4(distortionValue, 0, 0, 1);
        distortHeadsetX.material.SetFloat("_WaterLevel", waterValue);
        distortHeadsetX.material.SetVector("_Distortion", distortionVector);
        Debug.Log("Distorting Headsets");
    }

    /// <summary>
    /// Zeroes _Distortion only; _WaterLevel keeps the value DistortHeadset set.
    /// </summary>
    public void StopHeadsetDistortion()
    {
        Vector4 distortionVector = Vector4.zero;
        distortHeadsetX.material.SetVector("_Distortion", distortionVector);
    }

    IEnumerator StopHeadsetOnDelay(float t)
    {
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(t, this);
        StopHeadsetDistortion();
    }

}
