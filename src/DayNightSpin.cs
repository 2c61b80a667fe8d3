/*
 * Each frame, drives the turbine's material colour grading and the sky's tilt from this object's Z
 * rotation. The rotation is read once and reused for four curve lookups (hue, saturation,
 * brightness, contrast) and for the angle of the celestial bodies.
 */
using UnityEngine;

public class DayNightSpin : MonoBehaviour {

    public GameObject turbine;
    public GameObject celestialBodies;

    [CurveRange(0f, 360f, 0f, 1f)]
    public AnimationCurve _hueCurve;
    [CurveRange(0f, 360f, 0f, 1f)]
    public AnimationCurve _satCurve;
    [CurveRange(0f, 360f, 0f, 1f)]
    public AnimationCurve _brightCurve;
    [CurveRange(0f, 360f, 0f, 1f)]
    public AnimationCurve _contrastCurve;

    Material myMaterial;

    int huePropertyID;
    int satPropertyID;
    int brightPropertyID;
    int contrastPropertyID;


    // Use this for initialization
    void Start ()
    {
        // Uses sharedMaterial, so the values set in Update change the material itself for every
        // renderer using it, not a per-object copy.
        myMaterial = turbine.GetComponent<Renderer>().sharedMaterial;
        huePropertyID = Shader.PropertyToID("_Hue");
        satPropertyID = Shader.PropertyToID("_Saturation");
        brightPropertyID = Shader.PropertyToID("_Brightness");
        contrastPropertyID = Shader.PropertyToID("_Contrast");

    }
		
	// Update is called once per frame
	void Update ()
    {
        // Unity reports localEulerAngles in degrees from 0 to 360, which matches the curves' 0–360
        // horizontal range; a rotation of 90 evaluates every curve at 90.
        float turbRot = transform.localEulerAngles.z;
        myMaterial.SetFloat(huePropertyID, _hueCurve.Evaluate(turbRot));
        myMaterial.SetFloat(satPropertyID, _satCurve.Evaluate(turbRot));
        myMaterial.SetFloat(brightPropertyID, _brightCurve.Evaluate(turbRot));
        myMaterial.SetFloat(contrastPropertyID, _contrastCurve.Evaluate(turbRot));
        // The sky follows the turbine with an offset: at 90 degrees the bodies get an X rotation
        // of -140, with Y fixed at 20 and Z at 0.
        celestialBodies.transform.localEulerAngles = new Vector3(-turbRot - 50, 20, 0);
    }
}
