/*
 * Drives a ball-rolling beetle once the sibling BeetleBall component is enabled. On the first
 * enabled frame it plays a start sound and enables a large player collider. After that, every
 * frame it keeps that collider at the main camera, and every chargeTime seconds it sends
 * chazBeetle walking to a fresh random point near the player. A fixed-step loop turns the ball
 * transform's rotation from step to step into rolling-sound volume and pitch, and the scene gizmo
 * draws the current target.
 */
using UnityEngine;

public class HRBeetleBallLogic : MonoBehaviour
{
    private BeetleBall ballMasterScript;
    public ChazController chazBeetle;
    private Vector3 nextPos = Vector3.zero;
    private float chargeTime = 5f;

    [SerializeField]
    private GvrAudioSource turnOnSound;
    [SerializeField]
    private Collider playerCollisionBig;
    bool hasBeenEnabled = false;

    private float chargeCount;

    private float pitchMax = .9f;
    private float pitchRandomAmount = 0.4f;
    private float pitchRandomSpeed = 3f;
    private float pitchShiftSpeed = 0.1f;
    private float targetPitch;

    private float currentVolume;
    private float targetVolume;
    [SerializeField]
    private GvrAudioSource ballSounds;
    [SerializeField]
    private Transform ballTransform;
    private Quaternion ballRot;
    private Quaternion lastBallRot;
    private float ballVel;

    void Start()
    {
        ballMasterScript = GetComponent<BeetleBall>();
    }

    void Update()
    {
        if (ballMasterScript.enabled)
        {
            if (!hasBeenEnabled)
            {
                turnOnSound.Play();
                playerCollisionBig.enabled = true;
                hasBeenEnabled = true;
            }
            SetNextBallTarget();
        }
    }

    void FixedUpdate()
    {
        if (ballMasterScript.enabled)
        {
            UpdateSound();
        }
    }

    void SetNextBallTarget()
    {
        playerCollisionBig.transform.position = Camera.main.transform.position;
        // chargeCount starts at zero, so the first enabled frame picks a target at once; after
        // that a new one comes every 5 seconds.
        chargeCount -= Time.deltaTime;
        if (chargeCount > 0f)
        {
            return;
        }
        chargeCount = chargeTime;
        
        // Vector3.forward is world +Z, not the player's facing. The random offset of up to 5 units
        // is then flattened onto the player's height, so the target lies within 5 units
        // horizontally of a point 5 units ahead.
        nextPos = EagerMaster.instance.player.transform.position + Vector3.forward * 5;
        nextPos += Random.onUnitSphere * 5f;
        nextPos.y = EagerMaster.instance.player.transform.position.y;
        chazBeetle.WalkTo(nextPos);
    }

    void UpdateSound()
    {
        if(!ballSounds.isPlaying)
        {
            ballSounds.Play();
        }
        ballRot = ballTransform.rotation;
        ballVel = Quaternion.Angle(ballRot, lastBallRot);
        ballVel *= 5;
        lastBallRot = ballRot;

        // Example: a 0.1° turn per step gives 0.5, which is above 0.4, so volume heads to 1. A
        // still ball clamps to 0.3 and heads to 0, though the clamp below keeps the volume at
        // least 0.25.
        ballVel = Mathf.Clamp(ballVel, 0.3f, 1.25f);
        targetVolume = ballVel > 0.4f ? 1f : 0f;

        // Lerping by 0.4 gives ballVel × (0.6 + 0.4 × noise), so pitch wobbles below the speed
        // value.
        targetPitch = Mathf.Lerp(ballVel, ballVel * Mathf.PerlinNoise(Time.time * pitchRandomSpeed, 0f), pitchRandomAmount);

        currentVolume = Mathf.Lerp(currentVolume, targetVolume, pitchShiftSpeed);
        currentVolume = Mathf.Clamp(currentVolume, 0.25f, 0.5f);
        ballSounds.volume = currentVolume;
        ballSounds.pitch = Mathf.Lerp(ballSounds.pitch, targetPitch, pitchShiftSpeed);

        targetVolume = 1f;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(this.transform.position, nextPos);
    }
}
