/*
 * Gathers fog, sky, scene lighting, reflection and up to four point-light settings and publishes
 * them as global shader properties. Activate removes null lights, pushes everything, and records
 * this instance as the active one. The static Add/Remove/Update helpers then forward to that
 * active instance and do nothing while none exists. Awake caches the property IDs the push methods
 * use, and ExecuteInEditMode makes this run in the editor too. Fish-eye strength is static, so one
 * value applies to every instance and is pushed whenever the property is set.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

namespace GVR.Gfx
{
    [ExecuteInEditMode]
    public class EnvironmentProperties : MonoBehaviour
    {
        [SerializeField, Header("Update Frequency")]
        private bool hasMovingLights;

        [Header("Fog Properties")]
        [FormerlySerializedAs("horizonFogDistance")]
        public float fullOpacityDistance = 0;
        [FormerlySerializedAs("fogHorizonColor")]
        [Space]
        public Color nearHorizonColor;
        [FormerlySerializedAs("horizonColor")]
        public Color farHorizonColor;
        [FormerlySerializedAs("horizonFogPoint")]
        public float horizonColorPivotDistance = 0;
        [FormerlySerializedAs("horizonFogBlendDistance")]
        public float horizonColorBlendLength = 0;
        int id_nearHorizonColor;
        int id_farHorizonColor;

        [FormerlySerializedAs("fogApexColor")]
        [Space]
        public Color nearApexColor;
        [FormerlySerializedAs("apexColor")]
        public Color farApexColor;
        [FormerlySerializedAs("apexFogDistance")]
        public float apexFullOpacityDistance = 0;
        [FormerlySerializedAs("apexFogPoint")]
        public float apexColorPivotDistance = 0;
        [FormerlySerializedAs("apexFogBlendDistance")]
        public float apexColorBlendLength = 0;
        int id_nearApexColor;
        int id_farApexColor;

        [Space]
        public float fogDensity = 0;
        int id_params;
        public Texture2D skyTexture;

        [Header("FishEye")]
        public static float _fishEyeStrength = 0.0f;
        public static float fishEyeStrength {
            get { return _fishEyeStrength; }
            set {
                _fishEyeStrength = value;
                pushFishEye();
            }
        }
        static int id_fishEyeStrength;
        /// <summary>
        /// The static setter can run before any instance's Awake has cached the ID, so pushFishEye
        /// looks it up itself on its first nonzero push.
        /// </summary>
        static bool firstFishPush = true;

        [Header("Lighting Properties")]
        public Color sceneLightColor;
        public Color sceneShadowColor;
        int id_VVRLightColor;
        int id_VVRShadowColor;
        int id_VVR_Light0, id_VVR_Light1, id_VVR_Light2, id_VVR_Light3;
        int id_VVR_ReflectionMap;
        int id_VVR_LightAtten;
        public Cubemap reflectionMap;

        [HideInInspector]
        [SerializeField]
        Shader skyShader;

        /// <summary>
        /// Only the first four entries are sent to the shaders, so list order decides which lights
        /// are visible.
        /// </summary>
        public List<VVR_Point> pointLights = new List<VVR_Point>(4);
        /// <summary>
        /// Holds the per-light attenuation for slots 0–3 in x, y, z and w; all four are sent as one
        /// vector.
        /// </summary>
        Vector4 lightAtten = new Vector4(0, 0, 0, 0);
        Vector4 emptyLight = new Vector4(0, 0, 0, 0);

        /// <summary>
        /// The instance most recently passed through Activate; only it answers the static helpers
        /// and per-frame light updates.
        /// </summary>
        static EnvironmentProperties _currentActiveProperties;

        int currentNumLights;

        void Awake()
        {
            id_nearHorizonColor = Shader.PropertyToID("_NearHorizonColor");
            id_nearApexColor = Shader.PropertyToID("_NearApexColor");
            id_farHorizonColor = Shader.PropertyToID("_FarHorizonColor");
            id_farApexColor = Shader.PropertyToID("_FarApexColor");
            id_params = Shader.PropertyToID("_FogParams");
            id_VVRLightColor = Shader.PropertyToID("_VVRLightColor");
            id_VVRShadowColor = Shader.PropertyToID("_VVRShadowColor");
            id_VVR_Light0 = Shader.PropertyToID("_VVR_Light0");
            id_VVR_Light1 = Shader.PropertyToID("_VVR_Light1");
            id_VVR_Light2 = Shader.PropertyToID("_VVR_Light2");
            id_VVR_Light3 = Shader.PropertyToID("_VVR_Light3");
            id_VVR_LightAtten = Shader.PropertyToID("_VVR_LightAtten");
            id_VVR_ReflectionMap = Shader.PropertyToID("_VVR_ReflectionMap");
            id_fishEyeStrength = Shader.PropertyToID("_FishEyeStrength");
        }

        /// <summary>
        /// Finds the GVR/Sky shader if the serialized reference is empty. It replaces the skybox
        /// with a new material when there is none or the current one uses another shader.
        /// </summary>
        private void ValidateSkybox()
        {
            if (skyShader == null)
                skyShader = Shader.Find("GVR/Sky");
            if (RenderSettings.skybox == null || RenderSettings.skybox.shader != skyShader)
            {
                Debug.LogWarning("Auto-Generated Sky Material.");
                RenderSettings.skybox = new Material(skyShader) { name = "Auto-Generated Sky Material" };
            }
        }

        void Update()
        {
            if (hasMovingLights && _currentActiveProperties == this)
                pushPointLights();
        }

        public void Activate()
        {
            // Null entries are removed before pushing because pushPointLights reads each light's
            // transform. The instance becomes active only after its values are out.
            FoolProofLightList();
            pushAllProperties();
            _currentActiveProperties = this;
        }

        public static void UpdateActivePointLights()
        {
            if (_currentActiveProperties != null)
            {
                _currentActiveProperties.pushPointLights();
            }
        }

        public static void AddPointLightToActiveEnvironment(VVR_Point point, bool forceIndex0 = false)
        {
            if (_currentActiveProperties != null)
            {
                _currentActiveProperties.addPointLight(point, forceIndex0);
            }
        }

        public static void RemovePointLightFromActiveEnvironment(VVR_Point point)
        {
            if (_currentActiveProperties != null)
            {
                _currentActiveProperties.removePointLight(point);
            }
        }

        /// <summary>
        /// Works on the active instance's list, which is this one when reached through
        /// AddPointLightToActiveEnvironment. A light already in the list is ignored. forceIndex0
        /// puts it in slot 0 and shifts the others back, so the old fourth light drops out of the
        /// sent set.
        /// </summary>
        void addPointLight(VVR_Point point, bool forceIndex0 = false)
        {
            if (!_currentActiveProperties.pointLights.Contains(point))
            {
                if (forceIndex0)
                {
                    _currentActiveProperties.pointLights.Insert(0, point);
                }
                else
                {
                    _currentActiveProperties.pointLights.Add(point);
                }
            }
        }

        void removePointLight(VVR_Point point)
        {
            // List.Remove takes out the first match and does nothing if the light is absent.
            pointLights.Remove(point);
        }

        public void FoolProofLightList()
        {
            // Stepping i back after RemoveAt re-checks the element that shifted into index i.
            // Without it, two adjacent nulls would leave the second in place.
            for (int i = 0; i < pointLights.Count; i++)
            {
                if (pointLights[i] == null)
                {
                    pointLights.RemoveAt(i);
                    i--;
                    continue;
                }
            }
        }

        public void pushAllProperties()
        {
            pushFishEye();
            pushSettings();
            pushPointLights();
        }

        static void pushFishEye()
        {
            // Any nonzero strength enables the FISHEYE keyword and sends the value. Zero only
            // disables the keyword and leaves the last float in place.
            if (fishEyeStrength != 0.0f)
            {
                Shader.EnableKeyword("FISHEYE");
                if (firstFishPush)
                {
                    id_fishEyeStrength = Shader.PropertyToID("_FishEyeStrength");
                    firstFishPush = false;
                }
                Shader.SetGlobalFloat(id_fishEyeStrength, fishEyeStrength);
            }
            else
            {
                Shader.DisableKeyword("FISHEYE");
            }
        }

        public void pushSettings()
        {
            // Multiplied into both opacity reciprocals, so with fog off the horizon and apex alpha
            // values are 0.
            int fogActive = RenderSettings.fog ? 1 : 0;

            Shader.SetGlobalTexture("_SkyTexture", skyTexture);
            Shader.SetGlobalVector(id_farHorizonColor, new Vector4(farHorizonColor.r, farHorizonColor.g, farHorizonColor.b, 1.0f / (0.1f + fullOpacityDistance) * fogActive));
            Shader.SetGlobalVector(id_farApexColor, new Vector4(farApexColor.r, farApexColor.g, farApexColor.b, 1.0f / (0.1f + apexFullOpacityDistance) * fogActive));
            // Pivot distances go out unchanged in the near colours' alpha, unlike the reciprocal
            // far values.
            Shader.SetGlobalVector(id_nearHorizonColor, new Vector4(nearHorizonColor.r, nearHorizonColor.g, nearHorizonColor.b, horizonColorPivotDistance));
            Shader.SetGlobalVector(id_nearApexColor, new Vector4(nearApexColor.r, nearApexColor.g, nearApexColor.b, apexColorPivotDistance));
            // Blend lengths are sent as reciprocals with the same 0.1 guard: a length of 1.9 gives
            // 0.5, and 0 gives 10. Density goes in z, and w is always 0.
            Shader.SetGlobalVector(id_params, new Vector4(1.0f / (0.1f + horizonColorBlendLength), 1.0f / (0.1f + apexColorBlendLength), fogDensity, 0.0f));
            Shader.SetGlobalVector(id_VVRLightColor, sceneLightColor);
            Shader.SetGlobalVector(id_VVRShadowColor, sceneShadowColor);
            Shader.SetGlobalTexture(id_VVR_ReflectionMap, reflectionMap);
        }

        public void pushPointLights()
        {
            // Each slot gets position in xyz and intensity in w. Its attenuation is 1/range², or 0
            // when noAttenuation is set; a range of 5 gives 0.04. A slot with no light gets a zero
            // vector and attenuation 1.
            currentNumLights = pointLights.Count;
            if (currentNumLights > 0)
            {
                Shader.SetGlobalVector(id_VVR_Light0, new Vector4(pointLights[0].transform.position.x, pointLights[0].transform.position.y, pointLights[0].transform.position.z, pointLights[0].intensity));
                lightAtten.x = pointLights[0].noAttenuation ? 0 : 1.0f / (Mathf.Pow(pointLights[0].range, 2));
            }
            else
            {
                Shader.SetGlobalVector(id_VVR_Light0, emptyLight);
                lightAtten.x = 1;
            }
            if (currentNumLights > 1)
            {
                Shader.SetGlobalVector(id_VVR_Light1, new Vector4(pointLights[1].transform.position.x, pointLights[1].transform.position.y, pointLights[1].transform.position.z, pointLights[1].intensity));
                lightAtten.y = pointLights[1].noAttenuation ? 0 : 1.0f / (Mathf.Pow(pointLights[1].range, 2));
            }
            else
            {
                Shader.SetGlobalVector(id_VVR_Light1, emptyLight);
                lightAtten.y = 1;
            }
            if (currentNumLights > 2)
            {
                Shader.SetGlobalVector(id_VVR_Light2, new Vector4(pointLights[2].transform.position.x, pointLights[2].transform.position.y, pointLights[2].transform.position.z, pointLights[2].intensity));
                lightAtten.z = pointLights[2].noAttenuation ? 0 : 1.0f / (Mathf.Pow(pointLights[2].range, 2));
            }
            else
            {
                Shader.SetGlobalVector(id_VVR_Light2, emptyLight);
                lightAtten.z = 1;
            }
            if (currentNumLights > 3)
            {
                Shader.SetGlobalVector(id_VVR_Light3, new Vector4(pointLights[3].transform.position.x, pointLights[3].transform.position.y, pointLights[3].transform.position.z, pointLights[3].intensity));
                lightAtten.w = pointLights[3].noAttenuation ? 0 : 1.0f / (Mathf.Pow(pointLights[3].range, 2));
            }
            else
            {
                Shader.SetGlobalVector(id_VVR_Light3, emptyLight);
                lightAtten.w = 1;
            }
            Shader.SetGlobalVector(id_VVR_LightAtten, lightAtten);
        }
    }
}
