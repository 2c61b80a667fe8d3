using UnityEngine;

/// <summary>
/// Ball that drifts on a ConstantForce until grabbed and plays a bounce sound on each impact.
/// </summary>
[RequireComponent(typeof(GvrAudioSource))]
public class BouncingBallObj : ObjectBase
{
    /*
     * SCRIPT INFORMATION
     * On Collided, plays a sound whose volume is determined by its relative velocity and whose pitch is randomized.
     */

    // Const variables
    private const float maxVolumeVelocity = 10f;

    [SerializeField] private AudioClip[] bounceSfxPool;

    private ConstantForce cForce;
    private GvrAudioSource mAudioSource;

    // Start is called before the first frame update
    void Start()
    {
        cForce     = GetComponent<ConstantForce>();
        mAudioSource = GetComponent<GvrAudioSource>();

        // Initial movement is random
        Vector3 randomForceDirection = Random.rotation * Vector3.forward;
        // Keeps the authored force magnitude but turns its direction 10% toward a random
        // direction.
        cForce.force = cForce.force.magnitude * Vector3
            .Slerp(cForce.force.normalized, randomForceDirection, 0.1f).normalized;
    }

    public override void GrabInitialize()
    {
        base.GrabInitialize();
        if (cForce != null)
        {
            // Grabbing removes the drift for good; the force is never re-added.
            Destroy(cForce);
        }
    }

    // On Collided, plays an sfx based on relative velocity
    public void OnCollisionEnter(Collision other)
    {
        // Example: a relative speed of 5 gives volume 0.5; speeds of 10 or more are clamped to 1.
        float loudness = Mathf.InverseLerp(0f, maxVolumeVelocity, other.relativeVelocity.magnitude);
        if (mAudioSource != null)
        {
            // Impacts while a sound is playing are dropped, so quick bounces do not stack.
            if (!mAudioSource.isPlaying)
            {
                mAudioSource.volume = Mathf.Lerp(0f, 1f, loudness);
                mAudioSource.pitch  = Random.Range(0.85f, 1.15f);
                mAudioSource.PlayOneShot(bounceSfxPool[Random.Range(0, bounceSfxPool.Length)]);
            }
        }
    }
}
