/*
 * Blends the main environment's fog, horizon, apex and scene light settings toward a target set of
 * values over a chosen time. MatchEnvironment captures the current main values as the start and
 * the target's values as the end. Update then advances the blend each frame until the elapsed
 * count reaches the duration. Each step lerps every value, optionally lerps the point lights, and
 * pushes the results to the main environment. Point lights are swapped at the start of a blend
 * when lighting changes are requested.
 */
using System.Collections.Generic;
using UnityEngine;
using GVR.Gfx;
using Edelweiss.Coroutine;

public class ElevatorEnvironments : MonoBehaviour {
    [Header("References")]
    [SerializeField]
    ElizaEnvironmentProperties[] environments;
    [SerializeField]
    EnvironmentProperties mainEnvironment;
    // Color values
    float t = 0;
    /// <summary>
    /// Duration of the current blend in seconds. Update blends only while the count is below it.
    /// </summary>
    float lerpNewVariablesTime;
    /// <summary>
    /// Elapsed blend time, clamped to the duration.
    /// </summary>
    float lerpNewVariablesCount;

    /// <summary>
    /// Blend fraction used for every value in the current step. For example, 0.5 s into a 2 s blend
    /// gives 0.25.
    /// </summary>
    float enviroT;

    /// <summary>
    /// Each _FROM/_TO pair holds the start value captured when the blend began and the target
    /// value.
    /// </summary>
    float fullOpacityDistance_FROM, fullOpacityDistance_TO;
    Color nearHorizonColor_FROM, nearHorizonColor_TO;
    Color farHorizonColor_FROM, farHorizonColor_TO;
    float horizonColorPivotDistance_FROM, horizonColorPivotDistance_TO;
    float horizonColorBlendLength_FROM, horizonColorBlendLength_TO;
    Color nearApexColor_FROM, nearApexColor_TO;
    Color farApexColor_FROM, farApexColor_TO;
    float apexFullOpacityDistance_FROM, apexFullOpacityDistance_TO;
    float apexColorPivotDistance_FROM, apexColorPivotDistance_TO;
    float apexColorBlendLength_FROM, apexColorBlendLength_TO;

    Color sceneLightColor_FROM, sceneLightColor_TO;
    Color sceneShadowColor_FROM, sceneShadowColor_TO;

    /// <summary>
    /// Remembered per blend, so point lights are lerped and pushed only when the blend was started
    /// with lighting changes.
    /// </summary>
    bool changeLighting;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {

        // Both values start at 0, so nothing blends until a MatchEnvironment call sets a duration.
        if (lerpNewVariablesCount < lerpNewVariablesTime) {
            handleValueChange();
        }
    }

    // Method to be used when we want to lerp to a new environment
    public void MatchEnvironment(float lTime, int envIndex, bool changeLighting = true) {
        // envIndex must be a valid index into the environments array.
        MatchEnvironment(lTime, environments[envIndex], changeLighting);
    }

    public void MatchEnvironment(float lTime, ElizaEnvironmentProperties newProperties, bool changeLighting = true) {
        ChangeValues(lTime, newProperties.fullOpacityDistanceMax, newProperties.nearHorizonColor, newProperties.farHorizonColor, newProperties.horizonColorPivotDistanceMax,
            newProperties.horizonColorBlendLengthMax, newProperties.nearApexColor, newProperties.farApexColor, newProperties.apexFullOpacityDistanceMax,
            newProperties.apexColorPivotDistanceMax, newProperties.apexColorBlendLengthMax,
            newProperties.sceneLightColor, newProperties.sceneShadowColor, newProperties.pointLights, changeLighting);
    }

    /// <summary>
    /// Old lights are deactivated before new ones are activated, so a light present in both lists
    /// ends up active.
    /// </summary>
    public void MatchPointLights(List<VVR_Point> newPointLights) {
        for (int i = 0; i < mainEnvironment.pointLights.Count; i++) {
            mainEnvironment.pointLights[i].gameObject.SetActive(false);
        }

        // The main environment now refers to the list passed in.
        mainEnvironment.pointLights = newPointLights;

        for (int i = 0; i < mainEnvironment.pointLights.Count; i++) {
            mainEnvironment.pointLights[i].gameObject.SetActive(true);
        }
    }

    // Method to be used when data is unknown
    void ChangeValues(float lerpTime, float fullOpacityDistance, Color newHorizonColorNear, Color newHorizonColorFar, float newHorizonColorPivotDistance, float newHorizonColorBlendLength, Color newApexColorNear, Color newApexColorFar, float newApexFullOpacityDistance,
        float newApexColorPivotDistance, float newApexColorBlendLength, Color newSceneLightColor, Color newSceneShadowColor, List<VVR_Point> newPointLights, bool changeLighting) {
        // Ready new variables 
        lerpNewVariablesTime = lerpTime;
        // Restarting the count means a new call interrupts any running blend.
        lerpNewVariablesCount = 0.0f;

        // The start values come from the main environment as it is now, so an interrupted blend
        // continues smoothly from wherever it stopped.
        fullOpacityDistance_FROM = mainEnvironment.fullOpacityDistance;
        fullOpacityDistance_TO = fullOpacityDistance;

        nearHorizonColor_FROM = mainEnvironment.nearHorizonColor;
        nearHorizonColor_TO = newHorizonColorNear;

        farHorizonColor_FROM = mainEnvironment.farHorizonColor;
        farHorizonColor_TO = newHorizonColorFar;

        horizonColorPivotDistance_FROM = mainEnvironment.horizonColorPivotDistance;
        horizonColorPivotDistance_TO = newHorizonColorPivotDistance;

        horizonColorBlendLength_FROM = mainEnvironment.horizonColorBlendLength;
        horizonColorBlendLength_TO = newHorizonColorBlendLength;

        nearApexColor_FROM = mainEnvironment.nearApexColor;
        nearApexColor_TO = newApexColorNear;

        farApexColor_FROM = mainEnvironment.farApexColor;
        farApexColor_TO = newApexColorFar;

        apexFullOpacityDistance_FROM = mainEnvironment.apexFullOpacityDistance;
        apexFullOpacityDistance_TO = newApexFullOpacityDistance;

        apexColorPivotDistance_FROM = mainEnvironment.apexColorPivotDistance;
        apexColorPivotDistance_TO = newApexColorPivotDistance;

        apexColorBlendLength_FROM = mainEnvironment.apexColorBlendLength;
        apexColorBlendLength_TO = newApexColorBlendLength;

        sceneLightColor_FROM = mainEnvironment.sceneLightColor;
        sceneLightColor_TO = newSceneLightColor;

        sceneShadowColor_FROM = mainEnvironment.sceneShadowColor;
        sceneShadowColor_TO = newSceneShadowColor;

        this.changeLighting = changeLighting;

        // Lights are swapped immediately, before any blending, so the new lights' LerpValues calls
        // drive the blend.
        if (changeLighting)
            MatchPointLights(newPointLights);

        // A zero duration would divide by zero. Instead the duration and count are both set to 1,
        // so the next step clamps to enviroT 1 and snaps to the targets, and Update then stops
        // calling.
        if (lerpTime == 0f) {
            lerpNewVariablesTime = 1f;
            lerpNewVariablesCount = lerpNewVariablesTime;
            handleValueChange();
        }
    }

    /// <summary>
    /// Advances the elapsed time by one frame, derives enviroT and writes every blended value into
    /// the main environment.
    /// </summary>
    void handleValueChange() {
        // Go forward time
        lerpNewVariablesCount += Time.deltaTime;

        // Check to make sure we don't over lerp
        if (lerpNewVariablesCount > lerpNewVariablesTime) {
            // Clamping the count keeps the final step exactly at the targets and makes Update's
            // less-than check stop further calls.
            lerpNewVariablesCount = lerpNewVariablesTime;
        }

        // Set the time 
        enviroT = Mathf.Clamp01(lerpNewVariablesCount / lerpNewVariablesTime);
        // Do the lerping of values
        mainEnvironment.fullOpacityDistance = Mathf.Lerp(fullOpacityDistance_FROM, fullOpacityDistance_TO, enviroT);
        mainEnvironment.nearHorizonColor = Color.Lerp(nearHorizonColor_FROM, nearHorizonColor_TO, enviroT);
        mainEnvironment.farHorizonColor = Color.Lerp(farHorizonColor_FROM, farHorizonColor_TO, enviroT);
        mainEnvironment.horizonColorPivotDistance = Mathf.Lerp(horizonColorPivotDistance_FROM, horizonColorPivotDistance_TO, enviroT);
        mainEnvironment.horizonColorBlendLength = Mathf.Lerp(horizonColorBlendLength_FROM, horizonColorBlendLength_TO, enviroT);
        mainEnvironment.nearApexColor = Color.Lerp(nearApexColor_FROM, nearApexColor_TO, enviroT);
        mainEnvironment.farApexColor = Color.Lerp(farApexColor_FROM, farApexColor_TO, enviroT);
        mainEnvironment.apexFullOpacityDistance = Mathf.Lerp(apexFullOpacityDistance_FROM, apexFullOpacityDistance_TO, enviroT);
        mainEnvironment.apexColorPivotDistance = Mathf.Lerp(apexColorPivotDistance_FROM, apexColorPivotDistance_TO, enviroT);
        mainEnvironment.apexColorBlendLength = Mathf.Lerp(apexColorBlendLength_FROM, apexColorBlendLength_TO, enviroT);

        mainEnvironment.sceneLightColor = Color.Lerp(sceneLightColor_FROM, sceneLightColor_TO, enviroT);
        mainEnvironment.sceneShadowColor = Color.Lerp(sceneShadowColor_FROM, sceneShadowColor_TO, enviroT);

        // Each point light gets the same enviroT before they are pushed together.
        if (changeLighting) {
            for (int i = 0; i < mainEnvironment.pointLights.Count; i++) {
                mainEnvironment.pointLights[i].LerpValues(enviroT);
            }
            mainEnvironment.pushPointLights();
        }

        // Finally, after all the lerping has been done send them to the environment settings
        mainEnvironment.pushSettings();
    }
}
