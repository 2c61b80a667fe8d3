using UnityEngine;

// Logic for pouring a liquid from a receptacle.
public class ParticlePourController : MonoBehaviour
{
    public ParticleSystem flowingParticleSystem;    // Flowing particle system.
    public GvrAudioSource waterAudioLoop;           // 3D Audio.

    private ParticleSystem.EmissionModule em;                   // Emitter component.
    private ParticleSystem.MinMaxCurve rate;                    // Emitting speed.
    private float defaultRateConstant;                          // Default emission rate constant.
    private float defaultStartSpeed;                            // Emitting speed.
    private float volScale = 1;
    private Vector3 flowVector;                                 // Current forward flow.

    // Use this for initialization
    void Start()
    {
        // Initialize our variables.
        em = flowingParticleSystem.emission;
        // These are captured once as the full-flow values. Update scales them down from here every
        // frame, so they must be read before any scaling.
        defaultRateConstant = em.rate.constant;
        defaultStartSpeed = flowingParticleSystem.startSpeed;
        flowVector = flowingParticleSystem.transform.forward;
        if (waterAudioLoop != null) volScale = waterAudioLoop.volume;
    }

    // Update is called once per frame
    void Update()
    {
        // If our particle is invalid or it's stopped, return or play.
        if (flowingParticleSystem == null)
            return;
        // The system is restarted if it has stopped. With val at zero it stays playing but emits
        // nothing.
        if (flowingParticleSystem.isStopped)
            flowingParticleSystem.Play();

        // Calculate vector.
        flowVector = flowingParticleSystem.transform.forward;
        float val = Mathf.Clamp(Vector3.Dot(flowVector, -Vector3.up), 0f, 1f);
        // Tilts below the 0.4 threshold fully stop the flow, matching the pouring test on the can.
        // Above it, flow jumps straight to 40% or more rather than ramping up from zero.
        if (val < 0.4f) val = 0;

        // Update emission and speed.
        rate = em.rate;
        rate.constant = defaultRateConstant * val;
        em.rate = rate;
        // volScale holds the authored volume, so the audio fades proportionally with the flow. At
        // val 0.5 it plays at half volume.
        if (waterAudioLoop != null) waterAudioLoop.volume = val * volScale;
        flowingParticleSystem.startSpeed = defaultStartSpeed * val;
    }
}
