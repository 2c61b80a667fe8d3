/*
 * Animates a speaking character from the loudness value in asl. Awake records the rest scale and
 * rotations and builds targets from them. Every frame, Update blends pool scale, body tilt and
 * mouth rotation toward those targets by asl.lerpLoudness. When particles is on, Update also sets
 * emission rate and start speed from that same loudness.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButterTalk : MonoBehaviour
{
    public AudioSourceLoudness asl;
    public bool scaling = true;

    Vector3 startScale;
    Vector3 maxScale;

    Quaternion startBodyRotation;
    Quaternion startMouthRotatoin;
    Quaternion targetBodyRotation;
    Quaternion targetMouthRotation;

    public GameObject mouth;
    public GameObject body;
    public GameObject pool;

    public bool particles;
    public ParticleSystem speakParticles;
    public float particleScalar = 1f;
    public float particleSpeedScalar = 15f;

    ParticleSystem.EmissionModule em;
    ParticleSystem.MinMaxCurve rate;
    float defaultRateConstant;
    float defaultStartSpeed;

    void Awake()
    {
        startScale = pool.transform.localScale;
        // The target is 20% larger than rest. With lerpLoudness 0.25, Update uses 0.25 * 2 = 0.5,
        // which gives startScale * 1.1.
        maxScale = startScale * 1.2f;
        if (asl == null)
        {
            asl = GetComponentInParent<AudioSourceLoudness>();
        }
        startBodyRotation = body.transform.localRotation;
        startMouthRotatoin = mouth.transform.localRotation;
        // Body target is the rest pose with X lowered by 5 degrees; the mouth target below raises
        // X by 30, and both keep Y and Z.
        targetBodyRotation = Quaternion.Euler(startBodyRotation.eulerAngles.x - 5, startBodyRotation.eulerAngles.y, startBodyRotation.eulerAngles.z);
        targetMouthRotation = Quaternion.Euler(startMouthRotatoin.eulerAngles.x + 30, startMouthRotatoin.eulerAngles.y, startMouthRotatoin.eulerAngles.z);

        // Overwrites any inspector value with the first ParticleSystem on this object or its
        // children. With none found, emission defaults are never captured.
        speakParticles = GetComponentInChildren<ParticleSystem>();
        if (speakParticles == null) { return; }
        em = speakParticles.emission;
        defaultRateConstant = em.rate.constant;
        defaultStartSpeed = speakParticles.startSpeed;
    }

    void Update()
    {
        if (scaling && pool != null)
        {
            pool.transform.localScale = Vector3.Lerp(startScale, maxScale, asl.lerpLoudness * 2f);
        }

        if (body != null)
        {
            // Lerp clamps t, so the rotations reach their targets at loudness 0.4 and the scale
            // reaches its target at 0.5.
            body.transform.localRotation = Quaternion.Lerp(startBodyRotation, targetBodyRotation, asl.lerpLoudness * 2.5f);
        }

        if (mouth != null)
        {
            mouth.transform.localRotation = Quaternion.Lerp(startMouthRotatoin, targetMouthRotation, asl.lerpLoudness * 2.5f);
        }

        if (particles)
        {
            if (speakParticles == null) { return; }
			// Restarts emission after earlier frames stopped it while particles was off.
			if (speakParticles.isStopped) { speakParticles.Play(); }
            rate = em.rate;
			// Rate scales from the captured default. Loudness 0.2 with particleScalar 1 gives 0.2
			// * 10 = 2 times the default.
			rate.constant = defaultRateConstant * asl.lerpLoudness * 10f * particleScalar;
			em.rate = rate;
			speakParticles.startSpeed = defaultStartSpeed * asl.lerpLoudness * particleSpeedScalar * particleScalar;
        }
        else
        {
            if (speakParticles != null)
            {
                speakParticles.Stop();
            }
        }
    }
}
