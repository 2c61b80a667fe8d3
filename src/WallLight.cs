/*
 * Each frame, clamps the vacuum fill to 30–150 and maps it from that range onto 2–1 through
 * MathHelpers.LinMap. The result is written as _RimPower on three materials. If no consumer is
 * assigned, the one on the black hole is used.
 */
using UnityEngine;

public class WallLight : MonoBehaviour
{
    public Material foamSuck;
    public Material foamStatic;
    public Material floor;

    int rimPropID;

    public VVRConsumer sphereVac;

    float clampedVacFill;
    float rimLight = 2.2f;

    void Start()
    {
        // The property ID is cached once so Update sets the floats by ID rather than by name.
        rimPropID = Shader.PropertyToID("_RimPower");
        if (sphereVac == null)
        {
            sphereVac = Manipulator.instance.blackHole.vacConsumer;
        }
    }

    void Update()
    {
        clampedVacFill = Mathf.Clamp(sphereVac.fill, 30f, 150f);
        rimLight = MathHelpers.LinMap(30f, 150f, 2f, 1f, clampedVacFill);
        foamSuck.SetFloat(rimPropID, rimLight);
        foamStatic.SetFloat(rimPropID, rimLight);
        floor.SetFloat(rimPropID, rimLight);
    }
}
