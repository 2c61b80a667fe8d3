/*
 * Drives a speech particle effect from AudioSourceLoudness. While particles is true, the emission
 * rate and start speed scale each frame with lerpLoudness, and a secondary system starts once
 * loudness passes secondaryThreshold. When particles is false, both systems are stopped.
 */
using UnityEngine;

using emissionModule = UnityEngine.ParticleSystem.EmissionModule;
using MinMaxCurve = UnityEngine.ParticleSystem.MinMaxCurve;
public class WhaleTalk : MonoBehaviour {

    public AudioSourceLoudness asl;

    public bool particles = false;
    private emissionModule em;
    private MinMaxCurve rate;

    private float defaultRateConstant;
    private float defaultStartSpeed;
    public float particleScalar = 1f;
    public float secondaryThreshold;

    public ParticleSystem speakParticles, secondaryParticles;
	// Use this for initialization
	void Awake () {
        if (asl == null)
        {
            asl = GetComponentInParent<AudioSourceLoudness>();
        }
        em = speakParticles.emission;
        // The baseline rate and speed are read once in Awake, so later changes to the system's
        // settings are not picked up.
        defaultRateConstant = em.rate.constant;
        defaultStartSpeed = speakParticles.startSpeed;
	}
	
	// Update is called once per frame
	void Update () {

        if (particles)
        {
            if(speakParticles == null || secondaryParticles == null)
            {
                return;
            }
            if (speakParticles.isStopped)
            {
                speakParticles.Play();
            }
            rate = em.rate;
            // Silence drives both the rate and the start speed to zero; at loudness 0.1 with a
            // scalar of 1, the rate equals the default.
            rate.constant = defaultRateConstant * asl.lerpLoudness * 10f * particleScalar;
            em.rate = rate;

            speakParticles.startSpeed = defaultStartSpeed * asl.lerpLoudness * 17f * particleScalar;

            if(asl.lerpLoudness > secondaryThreshold && !secondaryParticles.isPlaying)
            {
                secondaryParticles.Play();
            }
        }
        else
        {
            speakParticles.Stop();
            secondaryParticles.Stop();
        }
	}
}
