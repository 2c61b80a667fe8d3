/*
 * Drives the intensity of a VVR_Point light on the same object from the loudness that an
 * AudioSourceLoudness component reports, once per frame.
 */
using UnityEngine;

public class ElevatorTalker : MonoBehaviour
{
    private AudioSourceLoudness elevatorLoudness;
    private VVR_Point mPointSource;

    [SerializeField] private float minPointLightIntensity = 0.7f;
    [SerializeField] private float maxPointLightIntensity = 3.5f;
    [SerializeField] private float loudnessLerpMultiplier = 2.0f;

    private void Start()
    {
        elevatorLoudness = GetComponent<AudioSourceLoudness>();
        mPointSource = GetComponent<VVR_Point>();
    }
    
    private void Update()
    {
        // Lerp clamps t to 0..1, so a loudness of 0.25 gives t 0.5 and an intensity of 2.1, and
        // any loudness from 0.5 up holds at 3.5.
        mPointSource.intensity = Mathf.Lerp(minPointLightIntensity, maxPointLightIntensity, elevatorLoudness.lerpLoudness * loudnessLerpMultiplier);
    }
}
