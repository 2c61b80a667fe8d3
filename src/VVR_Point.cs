/*
 * Stores point-light intensity and range, drawn as gizmos, and scales both by a factor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VVR_Point : MonoBehaviour {

	[Range(0, 50)]
	public float intensity = 1f;
    public bool mainLight;
    public bool dontLerpValues;
    public bool noAttenuation;
    private float startIntensity;
    private float startRange;
    public float range = 10f;
    private bool startValuesInitialized;

    void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, range);
        Gizmos.DrawSphere(transform.position, 0.2f);
    }

    public void LerpValues(float t)
    {
        if (dontLerpValues)
        {
            return;
        }

        // Start values are captured on the first call, so t scales the originals, not earlier
        // results: intensity 4, range 10 and t 0.5 give 2 and 5.
        if(!startValuesInitialized)
        {
            startIntensity = intensity;
            startRange = range;
            startValuesInitialized = true;
        }

        intensity = t * startIntensity;
        range = t * startRange;
    }
}
