/*
 * Moves the sun on a circle around pathCenter in the plane of its starting x, and maps its height
 * to fog, light and fire settings. FixedUpdate lowers the angle sunsetTheta at sunsetSpeed·π rad/s
 * while in orbit, or reads it from angrySequence when angry. When the sun is out of orbit and not
 * held, resetOutOfBounds pulls it back through MoveSun. Update pushes new environment settings
 * only when the light's direction changes. The job and ObjectSun steer it through SetSunT,
 * SetSunsetSpeed, SetIsInOrbit and MoveSun.
 */
using UnityEngine;
using System.Collections;
using GVR.Gfx;

[RequireComponent(typeof(ObjectSun))]
public class SunsetBehavior : MonoBehaviour {
	#region fields

	#region Sunset Orbit
	[Header("Tweakables")]
	[SerializeField]
	private float sunsetSpeed = 0.5f;
	/// <summary>
	/// Starts at -1, so the first Update recomputes settings unless dot is also -1.
	/// </summary>
	private float lastDot = -1f;
	private bool isInOrbit = true;
	#endregion

	#region Fog Fields
	[Header("Environment Fog:")]
	public float fullOpacityDistanceMax = 50f;

	public float horizonColorPivotDistanceMax = 5f;
	public float horizonColorBlendLengthMax = 5f;

	public float apexFullOpacityDistanceMax = 250f;

	public float apexColorPivotDistanceMax = 250f;
	public float apexColorBlendLengthMax = 400f;
	#endregion

	#region Sunlight Fields
	[Header("Sun Point Light:")]
	public float sunIntensityMax = 50f;
	public float sunRangeMax = 200f;
	#endregion

	#region Bonfire Fields
	[Header("Bonfire Point Light:")]
	public float fireIntensityMax = 50f;
	public float fireRangeMax = 200f;
	#endregion

	#region References
	[SerializeField]
	[Header("References")]
	public EnvironmentProperties environment;
	[SerializeField]
	public VVR_Point sunPointLight;
	[SerializeField]
	public FireFlicker firePointLight;
	[SerializeField]
	public Material[] stars;
	[SerializeField]
	public Transform directionLight;
	[SerializeField]
	public Transform pathCenter;

    [SerializeField]
    private Transform topOfSun;

    [SerializeField]
    private ParticleSystem fireParticles;

    private ObjectSun sunObject;

	[SerializeField]
	private AnimationCurve angrySequence;
	/// <summary>
	/// Seconds spent in the angry sequence. It is used as the time input of angrySequence.
	/// </summary>
	private float sequenceT;
	#endregion

	#region Math/Calc Fields
	// Computation for calculating sun position on an circle
	private float dot;
	private float radiusFromCenter;
	private float positionValue;
	private float sunsetTheta;
	private Vector3 centerPoint;
	private float sunsetXAxis;
	#endregion

	#region Secondary Events
	public bool isAngry;

	#region Sun Moving fields
	private bool isMoving = false;
	#endregion
	#endregion

	#region Distance Scalar 
	DistanceScalar scaleInfo;
	#endregion
	#region Animation Curves
	[CurveRange(0,1,0,1)]

	#region Fog Curves
	public AnimationCurve fullOpacityDistance;
	public Gradient nearHorizonColor;
	public Gradient farHorizonColor;

	[CurveRange(0,1,0,1)]
	public AnimationCurve horizonColorPivotDistance;

	[CurveRange(0,1,0,1)]
	public AnimationCurve horizonColorBlendLength;

	public Gradient nearApexColor;
	public Gradient farApexColor;

	[CurveRange(0,1,0,1)]
	public AnimationCurve apexFullOpacityDistance;

	[CurveRange(0,1,0,1)]
	public AnimationCurve apexColorPivotDistance;

	[CurveRange(0,1,0,1)]
	public AnimationCurve apexColorBlendLength;
	#endregion

	#region Lights Curves
	[Header("Environment Lighting:")]
	public Gradient sceneLightColor;
	public Gradient sceneShadowColor;

	[CurveRange(0,1,0,1)]
	public AnimationCurve sunIntensity;

	[CurveRange(0,1,0,1)]
	public AnimationCurve sunRange;

	[CurveRange(0,1,0,1)]
	public AnimationCurve fireIntensity;

	[CurveRange(0,1,0,1)]
	public AnimationCurve fireRange;
	#endregion
	#endregion
	#region Lerp Counter Fields
	float lerpNewVariablesTime;
	float lerpNewVariablesCount;

	float t;
	#endregion
	#endregion

	#region Unity Events
	void Awake() {
		init();
	}

	protected void Update() {
		updateSunVisuals ();
	}

	/// <summary>
	/// While angry, each step forces the sun back into orbit, so grabbing or SetIsInOrbit(false)
	/// cannot hold it outside.
	/// </summary>
	protected void FixedUpdate() {
		if (isInOrbit) {
			if (!isAngry) {
				processSunsetPath ();
			} else {
				processSunsetPath (true);
			}
		}
		if (isAngry) {
			isInOrbit = true;
			StepAngrySequence ();
		}
		if (!isInOrbit && !sunObject.isGrabbed) {
			resetOutOfBounds ();
		}
	}
	#endregion

	#region Main Functions
	void processSunsetPath (bool forceSnap = false) {
		if (!isAngry) {
			// Example: speed 0.005 and a 0.02 s step lower the angle by about 0.000314 rad per
			// step.
			sunsetTheta -= Time.fixedDeltaTime * sunsetSpeed * Mathf.PI;
		}
		Vector2 newPos = findPointOnCircle (sunsetTheta, radiusFromCenter, centerPoint);
		// The circle's cos term drives z and its sin term drives y, while x stays fixed at its
		// starting value.
		Vector3 newSunPos = new Vector3 (sunsetXAxis, newPos.y, newPos.x);

		if (!forceSnap) {
			// Inside FixedUpdate, Time.deltaTime returns the fixed step, so the sun moves about 6%
			// of the way per 0.02 s step. The angry path instead snaps it halfway each step.
			transform.position = Vector3.Slerp (transform.position, newSunPos, 3f * Time.deltaTime);
		} else {
			transform.position = Vector3.Slerp (transform.position, newSunPos, 0.5f);
		}
	}

	/// <summary>
	/// Refuses while the sun is in orbit unless force is set, so callers must first call
	/// SetIsInOrbit(false).
	/// </summary>
	public void MoveSun(Vector3 newPos, float time, bool force = false) {
		if (!isInOrbit || force) {
			isMoving = true;
			GlobalCoroutineContainer.AddThread (MoveSunCoroutine (newPos, time), this);
		} else {
			Debug.LogWarning ("Sun is in orbit not and/or letting anyone else move it");
		}
	}

	/// <summary>
	/// Each frame the step length grows by deltaTime until it reaches speed, and the move per frame
	/// is capped at 0.5. The loop ends within 0.03 of the target, when the sun is grabbed, or when
	/// isMoving is cleared.
	/// </summary>
	public IEnumerator MoveSunCoroutine(Vector3 newPos, float speed) {
		float currentLerpTime = 0f;

		while (Mathf.Abs (Vector3.Distance (transform.position, newPos)) > 0.03f && isMoving) {
			if (sunObject.isGrabbed) {
				isMoving = false;
				break;
			}
			currentLerpTime = Mathf.MoveTowards (currentLerpTime, speed, Time.deltaTime);
			Vector3 slerpPos = Vector3.MoveTowards (transform.position, newPos, currentLerpTime);
			transform.position = Vector3.MoveTowards (transform.position, slerpPos, 0.5f);
			yield return null;
		}
		isMoving = false;
	}

	/// <summary>
	/// The angle is read from the curve at the elapsed time rather than advanced by sunsetSpeed.
	/// </summary>
	public void StepAngrySequence() {
		isInOrbit = true;
		isAngry = true;
		sequenceT += Time.deltaTime;
		sunsetTheta = angrySequence.Evaluate (sequenceT);
	}

	/// <summary>
	/// More than 100 units from the camera, the sun is moved 10% of the way toward it. Below y -2,
	/// with its top under 5, it is nudged up 0.1. Neither move starts while another move is
	/// running.
	/// </summary>
	void resetOutOfBounds () {
		float dist = Vector3.Distance (transform.position, Camera.main.transform.position);
		if (dist >= 100f) {
			Vector3 slerpCamPos = Vector3.Slerp (transform.position, Camera.main.transform.position, 0.1f);
			if (!isMoving) {
				MoveSun(slerpCamPos, 0.15f);
			}
		} else if (transform.position.y <= -2f) {
			if (!sunObject.isGrabbed) {
				if (isMoving)
					return;

				if (topOfSun.position.y < 5f) {
					Vector3 v3 = transform.position;
					v3.y += 0.1f;
					MoveSun (v3, 0.1f);
				}

			}
		}
	}

	void updateSunVisuals() {
		// Cosine between world up and the direction from the origin to the sun light.
		dot = Vector3.Dot (Vector3.up, sunPointLight.transform.position.normalized);
		if (Mathf.Abs (dot - lastDot) > 1e-05f) {
			// The dot is clamped to -0.4..1 and mapped in reverse to 1..0. Overhead (1) gives 0,
			// -0.4 gives 1, and 0.3 gives 0.5.
			positionValue = MapValue (Mathf.Clamp(dot, -0.4f, 1f), -0.4f, 1f, 1f, 0f);
			updateSunsettings (positionValue);
		}
		lastDot = dot;

		// Points the directional light from the sun toward the world origin.
		directionLight.rotation = Quaternion.LookRotation (-transform.position);
	}

	void updateSunsettings(float val) {
		environment.fullOpacityDistance = fullOpacityDistanceMax * fullOpacityDistance.Evaluate(val);
		environment.nearHorizonColor = nearHorizonColor.Evaluate(val);
		environment.farHorizonColor = farHorizonColor.Evaluate(val);
		environment.horizonColorPivotDistance = horizonColorPivotDistanceMax * horizonColorPivotDistance.Evaluate(val);
		environment.horizonColorBlendLength = horizonColorBlendLengthMax * horizonColorBlendLength.Evaluate(val);

		environment.nearApexColor = nearApexColor.Evaluate(val);
		environment.farApexColor = farApexColor.Evaluate(val);
		environment.apexFullOpacityDistance = apexFullOpacityDistanceMax * apexFullOpacityDistance.Evaluate(val);
		environment.apexColorPivotDistance = apexColorPivotDistanceMax * apexColorPivotDistance.Evaluate(val);
		environment.apexColorBlendLength = apexColorBlendLengthMax * apexColorBlendLength.Evaluate(val);

		environment.sceneLightColor = sceneLightColor.Evaluate(val);
		environment.sceneShadowColor = sceneShadowColor.Evaluate(val);

		sunPointLight.intensity = sunIntensityMax * sunIntensity.Evaluate(val);
		sunPointLight.range = sunRangeMax * sunRange.Evaluate(val);

		firePointLight.baseIntensity = fireIntensityMax * fireIntensity.Evaluate(val);
		firePointLight.baseRange = fireRangeMax * fireRange.Evaluate(val);

		// Fire particle emission follows the fire light: on while its intensity is above zero, off
		// otherwise.
		if (firePointLight.baseIntensity > 0) {
			if (!fireParticles.emission.enabled) {
				ParticleSystem.EmissionModule em = fireParticles.emission;
				em.enabled = true;
			}
		} else {
			ParticleSystem.EmissionModule em = fireParticles.emission;
			em.enabled = false;
		}

		environment.pushSettings();
	}

	/// <summary>
	/// Linear remap from the old range onto the new one. oldMin equal to oldMax divides by zero.
	/// </summary>
	public float MapValue(float oldVal, float oldMin, float oldMax, float newMin, float newMax) {
		return ((oldVal - oldMin) * (newMax - newMin) / (oldMax - oldMin)) + newMin;
	}
		

	void init() {
		scaleInfo = GetComponent<DistanceScalar> ();
		
		centerPoint = pathCenter.position;
		sunsetXAxis = transform.position.x;
		sunObject = GetComponent<ObjectSun> ();

		// The orbit radius is fixed at the sun's starting distance from pathCenter.
		radiusFromCenter = Mathf.Abs (Vector3.Distance (transform.position, pathCenter.position));

        if (topOfSun == null) {
            Debug.LogError("Top of sun isn't assigned in scene, issues will occur");
            // Without a top point, the sun's own transform is used for the height check in
            // resetOutOfBounds.
            topOfSun = transform;
        }
	}
	#endregion

	#region Methods for outside sources
	Vector2 findPointOnCircle(float tValue, float radius, Vector3 centerPoint) {
		// The result's x holds a world z coordinate, matching how processSunsetPath unpacks it.
		float xPos = centerPoint.z + radius * Mathf.Cos(tValue);
		float yPos = centerPoint.y + radius * Mathf.Sin(tValue);
		Vector2 pos = new Vector2 (xPos, yPos);
		return pos;
	}

	public void SetSunT(float value) {
		sunsetTheta = value;
	}

	public void SetIsInOrbit(bool value) {
		isInOrbit = value;
	}

	public void SetSunsetSpeed(float value) {
		sunsetSpeed = value;
	}

	public float GetSunT() {
		return sunsetTheta;
	}
	#endregion

	#region Gizmos
	void OnDrawGizmos() {
		Gizmos.color = new Color (0, 1, 1, 0.3f);
		// In edit mode Awake has not run, so the radius is zero and is computed from the current
		// positions.
		if (radiusFromCenter != 0) {
			Gizmos.DrawWireSphere (pathCenter.position, radiusFromCenter);
		} else {
			// For testing in edit mode:
			Gizmos.DrawWireSphere (pathCenter.position, Mathf.Abs (Vector3.Distance (transform.position, pathCenter.position)));
		}
	}
	#endregion
}
