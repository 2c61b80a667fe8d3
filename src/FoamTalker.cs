/*
 * Makes a shaker's rest range and power and a light's intensity flicker with Perlin noise over
 * time. Start records the original values. Each frame, Update scales those originals by one shared
 * noise factor and adds fixed offsets.
 */
using UnityEngine;
using UnityEngine.UI;

public class FoamTalker : MonoBehaviour
{
    public VVR_Point vvrLight;
    public VVRConsumer shaker;
    public float lightBase = 0.5f;
    public float lightScalar = 2f;
    public float rangeScaler = 1.5f;
    public float powerScalar = 3;
    public float noiseSpeed = 1;
    float initRR;
    float initRP;
    float initIntensity;
    float perlinScalar;
    float perlinSubScalar;

    void Start()
    {
        // The originals are stored once so that Update scales from them and does not compound its
        // own output.
        if (shaker != null) { initRR = shaker.restRange; }
        if (shaker != null) { initRP = shaker.restPower; }
        if (vvrLight != null) { initIntensity = vvrLight.intensity; }
    }

    void Update()
    {
        perlinScalar = Mathf.PerlinNoise(Time.time * noiseSpeed, 2);
        // The faster second sample changes the first only slightly, multiplying it by roughly 0.95
        // to 1.0.
        perlinScalar *= 0.95f + 0.05f * Mathf.PerlinNoise(Time.time * noiseSpeed * 5.2f, 23.2f);
        if (shaker != null)
        {
            shaker.restRange = initRR * perlinScalar * rangeScaler + 1.8f;
            shaker.restPower = initRP * perlinScalar * powerScalar + 0.15f;
        }
        if (vvrLight != null)
        {
            vvrLight.intensity = initIntensity * perlinScalar * lightScalar + lightBase;
        }
    }
}
