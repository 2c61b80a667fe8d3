/*
 * Blends the sky, lighting, point lights, sun position and music loop between scene areas. In
 * Update, the camera's yaw is matched against each area's angle window, or an area is set through
 * SetNewArea. Each preset method records the area code in currentPosition and calls
 * MatchEnvironment. MatchEnvironment passes through to ChangeValues, which snapshots the current
 * settings as FROM and the preset as TO. Update then runs handleValueChange and
 * handleEnvironmentSwitch each frame until their counters reach their durations, easing values and
 * the sun with a sine ease-out. An area plays its own preset only once its completion flag is set;
 * until then the center-off preset plays and music fades out.
 */
using UnityEngine;
using System.Collections.Generic;

public class ElizaEnvironments : MonoBehaviour {
	/// <summary>
	/// Fetched in Start with GetComponent. changePresetCenterOff fetches it again if it is still
	/// null when that method runs.
	/// </summary>
	VVR_Eliza elizaScriptReference;
	
	/// <summary>
	/// Its environment object holds every sky value, colour and point light list that ChangeValues
	/// reads and handleValueChange writes. Its collider and enabled state are toggled whenever the
	/// beach is entered or left.
	/// </summary>
	public SunsetBehavior sunReference;
	ObjectSun sunObject;

	public VVR_Eliza elizaReference                                             { get { return elizaScriptReference; } }
	/// <summary>
	/// Members 0-5, 11 and 12 match the currentPosition codes handled by changePreset. Codes 6-10,
	/// the completed-area presets, have no member here. Error (-1) matches the value SetNewArea
	/// treats as disabling environment changes.
	/// </summary>
	public enum EnvironmentIndices {Beach = 0, Volcano = 1, Canyon = 2, Space = 3, Cave = 4, Center = 5, PreEliza = 11, Finale = 12, Error = -1}

	//Tweakables
	[Header("Tweakables")]
	public float cameraRange = 36f;

	/// <summary>
	/// Used both as the sun glide duration and as the environment blend duration, since every
	/// preset passes it to MatchEnvironment. If it is zero, the Update guards never pass, so
	/// neither the sun nor the environment values would change.
	/// </summary>
	public float sunMoveTime = 1f;

	//Environment references
	[Header("Environment References")]
	public float beachCameraAngle;
	/// <summary>
	/// Beach target when the beach is entered while environment changes are allowed.
	/// </summary>
	public Transform beachSunPositionUp;
	/// <summary>
	/// Target for the initial placement in Start and whenever the beach is left for another preset.
	/// </summary>
	public Transform beachSunPositionDown;
	/// <summary>
	/// Target used instead of the up position when environment changes are disallowed, paired with
	/// enviroPropertiesBeachSunset.
	/// </summary>
	public Transform beachSunPositionSet;

	public float volcanoCameraAngle;

	public float canyonCameraAngle;

	public float spaceCameraAngle;

	public float caveCameraAngle;
	
	//References
	[Header("References")]
	public ElizaEnvironmentProperties enviroPropertiesBeach;
	/// <summary>
	/// Replaces enviroPropertiesBeach when changePresetBeach runs with environment changes
	/// disallowed; that path passes no resetLights flag.
	/// </summary>
	public ElizaEnvironmentProperties enviroPropertiesBeachSunset;
	/// <summary>
	/// The Complete variants are reached only through changePreset codes 6-10, and always pass
	/// resetLights false.
	/// </summary>
	public ElizaEnvironmentProperties enviroPropertiesBeachComplete;
	public ElizaEnvironmentProperties enviroPropertiesVolcano;
	public ElizaEnvironmentProperties enviroPropertiesVolcanoComplete;
	public ElizaEnvironmentProperties enviroPropertiesCanyon;
	public ElizaEnvironmentProperties enviroPropertiesCanyonComplete;
	public ElizaEnvironmentProperties enviroPropertiesSpace;
	public ElizaEnvironmentProperties enviroPropertiesSpaceComplete;
	public ElizaEnvironmentProperties enviroPropertiesCave;
	public ElizaEnvironmentProperties enviroPropertiesCaveComplete;
	public ElizaEnvironmentProperties enviroPropertiesCenter;
	public ElizaEnvironmentProperties enviroPropertiesCenterOff;
	public ElizaEnvironmentProperties enviroPropertiesFinalShell;

	/// <summary>
	/// Passed as resetLights to MatchEnvironment and set true after the first visit. The first
	/// visit keeps point light intensity and range as they are; later visits zero them before the
	/// blend.
	/// </summary>
	bool hasSeenBeach;
	bool hasSeenVolcano;
	bool hasSeenCenter;
	bool hasSeenCenterOff;
	bool hasSeenCanyon;
	bool hasSeenSpace;
	bool hasSeenCave;

	/// <summary>
	/// Written only through SetUseCamera, which keeps it false while environment changes are
	/// disallowed.
	/// </summary>
	[HideInInspector]
	public bool useCameraAngle = true;

	//Animation
	float sunMoveCount;
	/// <summary>
	/// Captured by StartSunMove; handleEnvironmentSwitch lerps between them.
	/// </summary>
	Vector3 sunStartPosition;
	Vector3 sunTargetPosition;
	/// <summary>
	/// Eased sun progress, recomputed each frame of a sun move.
	/// </summary>
	float t;

	float currentAngle;
	/// <summary>
	/// Stays -1 until the first preset is applied, so no equality check against an area code
	/// matches before then. It uses the same codes as changePreset: 0-5 for areas, 6-10 for
	/// completed variants, 11 for center-off and 12 for the final shell.
	/// </summary>
	int currentPosition = -1;

	/// <summary>
	/// The blend is running while the count is below the time. Both start at zero, so no blend runs
	/// before the first ChangeValues call.
	/// </summary>
	float lerpNewVariablesTime;
	float lerpNewVariablesCount;

	float enviroT;

	/// <summary>
	/// Each _FROM/_TO pair is filled by ChangeValues; handleValueChange interpolates between them.
	/// </summary>
	float fullOpacityDistance_FROM;
	float fullOpacityDistance_TO;

	Color nearHorizonColor_FROM;
	Color nearHorizonColor_TO;
	
	Color farHorizonColor_FROM;
	Color farHorizonColor_TO;

	float horizonColorPivotDistance_FROM;
	float horizonColorPivotDistance_TO;

	float horizonColorBlendLength_FROM;
	float horizonColorBlendLength_TO;

	Color nearApexColor_FROM;
	Color nearApexColor_TO;

	Color farApexColor_FROM;
	Color farApexColor_TO;

	float apexFullOpacityDistance_FROM;
	float apexFullOpacityDistance_TO;

	float apexColorPivotDistance_FROM;
	float apexColorPivotDistance_TO;

	float apexColorBlendLength_FROM;
	float apexColorBlendLength_TO;

	Color sceneLightColor_FROM;
	Color sceneLightColor_TO;

	Color sceneShadowColor_FROM;
	Color sceneShadowColor_TO;

	/// <summary>
	/// Only stored here through SetCenterTrigger; nothing in this class reads it.
	/// </summary>
	public ElizaEnvironmentTrigger centerTrigger;
	ElizaEnvironmentTrigger _endingTrigger;

	/// <summary>
	/// Completion flags are only ever set to true, by the Complete* methods. Update reads them to
	/// choose between an area's preset and center-off.
	/// </summary>
	bool _beachComplete;
	bool _caveComplete;
	bool _canyonComplete;
	bool _spaceComplete;
	bool _volcanoComplete;

	public ElizaEnvironmentTrigger endingTrigger                                { get { return _endingTrigger; } }

	public bool beachComplete                                                   { get { return _beachComplete; } }
	public bool caveComplete                                                    { get { return _caveComplete; } }
	public bool canyonComplete                                                  { get { return _canyonComplete; } }
	public bool spaceComplete                                                   { get { return _spaceComplete; } }
	public bool volcanoComplete                                                 { get { return _volcanoComplete; } }
	
	// Use this for initialization
	void Start () {
		// The sun starts ungrabbable and static. It is re-enabled only when a sun move finishes
		// while currentPosition is 0 and environment changes are allowed.
		sunReference.GetComponent<Collider>().enabled = false;
		sunObject = sunReference.GetComponent<ObjectSun>();
		sunReference.SetIsInOrbit(false);
		sunReference.enabled = false;

		// Immediate mode leaves 0.1 s of the move. With sunMoveTime 1, the count starts at 0.9, so
		// the first eased t is sin(0.45π), about 0.988. The sun jumps almost to the down position.
		// currentPosition is still -1 here, so the collider step in handleEnvironmentSwitch does
		// not run.
		StartSunMove(beachSunPositionDown.position, true);

		elizaScriptReference = GetComponent<VVR_Eliza>();
	}
	
	// Update is called once per frame
	void Update () {
		// Sun glide in progress; StartSunMove resets the count to start one.
		if (sunMoveCount < sunMoveTime) {
			handleEnvironmentSwitch();
		}

		// Environment blend in progress; ChangeValues resets the count to start one.
		if (lerpNewVariablesCount < lerpNewVariablesTime) {
			handleValueChange();
		}

		if (useCameraAngle) {
			// Yaw in degrees, which Unity reports in the 0 to 360 range.
			currentAngle = Camera.main.transform.rotation.eulerAngles.y;

			// Each window is [angle - cameraRange, angle + cameraRange). For example, a beach
			// angle of 90 with range 36 matches yaw 54 up to, but not including, 126. The
			// currentPosition check skips the area already shown. An incomplete area sets
			// currentPosition to 11, so FadeOutMusic is called every frame while the gaze stays in
			// its window. The re-entered center-off call does nothing. The checks run in order, so
			// if windows overlap, a later match in the same frame wins.
			if (currentPosition != 0 && currentAngle >= (beachCameraAngle - cameraRange) && currentAngle < (beachCameraAngle + cameraRange)) {
				if (_beachComplete) {
					changePresetBeach();
					elizaScriptReference.FadeInMusic();
				} else {
					changePresetCenterOff();
					elizaScriptReference.FadeOutMusic();
				}
			}
			if (currentPosition != 1 && currentAngle >= (volcanoCameraAngle - cameraRange) && currentAngle < (volcanoCameraAngle + cameraRange)) {
				if (_volcanoComplete) {
					changePresetVolcano();
					elizaScriptReference.FadeInMusic();
				} else {
					changePresetCenterOff();
					elizaScriptReference.FadeOutMusic();
				}
			}
			if (currentPosition != 2 && currentAngle >= (canyonCameraAngle - cameraRange) && currentAngle < (canyonCameraAngle + cameraRange)) {
				if (_canyonComplete) {
					changePresetCanyon();
					elizaScriptReference.FadeInMusic();
				} else {
					changePresetCenterOff();
					elizaScriptReference.FadeOutMusic();
				}
			}
			if (currentPosition != 3 && currentAngle >= (spaceCameraAngle - cameraRange) && currentAngle < (spaceCameraAngle + cameraRange)) {
				if (_spaceComplete) {
					changePresetSpace();
					elizaScriptReference.FadeInMusic();
				} else {
					changePresetCenterOff();
					elizaScriptReference.FadeOutMusic();
				}
			}
			if (currentPosition != 4 && currentAngle >= (caveCameraAngle - cameraRange) && currentAngle < (caveCameraAngle + cameraRange)) {
				if (_caveComplete) {
					changePresetCave();
					elizaScriptReference.FadeInMusic();
				} else {
					changePresetCenterOff();
					elizaScriptReference.FadeOutMusic();
				}
			}
		}
	}

	/// <summary>
	/// Both branches take the start from the sun's current position, so an interrupted glide
	/// continues from wherever the sun is. Immediate mode sets the count 0.1 s short of sunMoveTime
	/// instead of snapping.
	/// </summary>
	void StartSunMove(Vector3 targetPos, bool immediate = false) {
		if (!immediate) {

			sunTargetPosition = targetPos;

			sunStartPosition = sunReference.transform.position;

			sunMoveCount = 0f;
		} else {
			sunTargetPosition = targetPos;
			
			sunStartPosition = sunReference.transform.position;
			
			sunMoveCount = sunMoveTime - 0.1f;
		}
	}

	void SyncBeachSettings() {
	}

	void handleEnvironmentSwitch() {
		// Once the count reaches sunMoveTime it is clamped, so t becomes exactly 1 and the sun
		// lands on the target. That same final frame sets whether the sun can be grabbed on the
		// beach.
		sunMoveCount += Time.deltaTime;
		
		if (sunMoveCount >= sunMoveTime) {
			sunMoveCount = sunMoveTime;

			if (currentPosition == 0) {
				// Only on the beach does the sun become grabbable, and only while environment
				// changes are allowed.
				if (VVR_Eliza.instance.allowEnvironmentChange) {
					sunObject.ungrabbable = false;
					sunReference.GetComponent<Collider>().enabled = true;
				} else {
					sunObject.ungrabbable = true;
					sunReference.GetComponent<Collider>().enabled = false;
				}
			}
		}
		
		t = sunMoveCount / sunMoveTime;
		
		// Sine ease-out: halfway through (t = 0.5) the sun is sin(π/4), about 70.7%, of the way
		// there.
		t = Mathf.Sin(t * Mathf.PI * 0.5f);
		
		sunReference.transform.position = Vector3.Lerp(sunStartPosition, sunTargetPosition, t);
	}

	/// <summary>
	/// Only the center (5) and center-off (11) presets use the immediate flag; the others always
	/// glide. Any code outside 0-12 falls back to the beach.
	/// </summary>
	void changePreset(int newPosition, bool immediate = false) {
		switch (newPosition) {
		case 0:
			changePresetBeach();
			break;
		case 1:
			changePresetVolcano();
			break;
		case 2:
			changePresetCanyon();
			break;
		case 3:
			changePresetSpace();
			break;
		case 4:
			changePresetCave();
			break;
		case 5:
			changePresetCenter(immediate);
			break;
		case 6:
			changePresetCaveComplete();
			break;
		case 7:
			changePresetVolcanoComplete();
			break;
		case 8:
			changePresetSpaceComplete();
			break;
		case 9:
			changePresetCanyonComplete();
			break;
		case 10:
			changePresetBeachComplete();
			break;
		case 11:
			changePresetCenterOff(immediate);
			break;
		case 12:
			changePresetFinalShell();
			break;
		default:
			changePresetBeach();
			break;
		}
	}

	void changePresetCenter(bool immediate = false) {
		// Repeated calls while already at the center do nothing, so the music flags are not reset
		// again.
		if (currentPosition != 5) {
			// Leaving the beach sends the sun down and makes it ungrabbable. The center and
			// center-off presets pass immediate to the glide; the other presets do not.
			if (currentPosition == 0) {
				sunReference.enabled = false;
				
				StartSunMove(beachSunPositionDown.position, immediate);
				
				sunObject.ungrabbable = true;
				sunReference.GetComponent<Collider>().enabled = false;
				
				SyncBeachSettings();
			}
			
			MatchEnvironment(sunMoveTime, enviroPropertiesCenter, hasSeenCenter);
			
			currentPosition = 5;

			hasSeenCenter = true;

			// This method and center-off check musicHandler for null; the area presets call it
			// directly.
			if (elizaScriptReference.musicHandler != null) {
				elizaScriptReference.musicHandler.ResetAdBools();
				elizaScriptReference.musicHandler.playCenterLoop = true;
			}
		}
	}

	void changePresetCenterOff(bool immediate = false) {
		// Reached every frame the camera rests on an incomplete area; this guard makes the repeats
		// no-ops.
		if (currentPosition != 11) {
			if (currentPosition == 0) {
				sunReference.enabled = false;

				StartSunMove(beachSunPositionDown.position, immediate);

				sunObject.ungrabbable = true;
				sunReference.GetComponent<Collider>().enabled = false;

				SyncBeachSettings();
			}

			MatchEnvironment(sunMoveTime, enviroPropertiesCenterOff, hasSeenCenterOff);

			currentPosition = 11;

			hasSeenCenterOff = true;

			if (elizaScriptReference == null) {
				elizaScriptReference = GetComponent<VVR_Eliza>();
			}

			if (elizaScriptReference.musicHandler != null) {
				// Clears the ad flags without choosing a loop.
				elizaScriptReference.musicHandler.ResetAdBools();
			}
		}
	}

	void changePresetBeach() {
		// Only the point light swap is guarded. The sun glide, environment blend and music changes
		// below rerun on every call, even when the beach is already showing.
		if (currentPosition != 0) {
			MatchPointLights(enviroPropertiesBeach.pointLights);
		
			currentPosition = 0;
		}

		// With environment changes disallowed, the beach shows the sunset preset and all ads stop.
		// Otherwise it shows the normal beach preset and starts its loop.
		if (!VVR_Eliza.instance.allowEnvironmentChange) {
			StartSunMove(beachSunPositionSet.position);

			MatchEnvironment(sunMoveTime, enviroPropertiesBeachSunset);

			elizaScriptReference.musicHandler.StopAllAds();
		} else {
			StartSunMove(beachSunPositionUp.position);

			MatchEnvironment(sunMoveTime, enviroPropertiesBeach, hasSeenBeach);
		
			hasSeenBeach = true;

			elizaScriptReference.musicHandler.ResetAdBools();
			elizaScriptReference.musicHandler.playMermanLoop = true;
		}
	}
	
	void changePresetVolcano() {
		// Same pattern for each area preset: if leaving the beach, send the sun down and disable
		// grabbing. Then blend to the area preset, zeroing point lights on repeat visits, record
		// the code, mark the area seen and choose its music loop.
		if (currentPosition != 1) {
			if (currentPosition == 0) {
				sunReference.enabled = false;
				
				StartSunMove(beachSunPositionDown.position);
				
				sunObject.ungrabbable = true;
				sunReference.GetComponent<Collider>().enabled = false;
				
				SyncBeachSettings();
			}

			MatchEnvironment(sunMoveTime, enviroPropertiesVolcano, hasSeenVolcano);

			currentPosition = 1;

			hasSeenVolcano = true;

			elizaScriptReference.musicHandler.ResetAdBools();
			elizaScriptReference.musicHandler.playVesuviusLoop = true;
		}
	}
	
	void changePresetCanyon() {
		if (currentPosition != 2) {
			if (currentPosition == 0) {
				sunReference.enabled = false;
				
				StartSunMove(beachSunPositionDown.position);
				
				sunObject.ungrabbable = true;
				sunReference.GetComponent<Collider>().enabled = false;
				
				SyncBeachSettings();
			}

			MatchEnvironment(sunMoveTime, enviroPropertiesCanyon, hasSeenCanyon);

			currentPosition = 2;

			hasSeenCanyon = true;

			elizaScriptReference.musicHandler.ResetAdBools();
			elizaScriptReference.musicHandler.playBalloonLoop = true;
		}
	}
	
	void changePresetSpace() {
		if (currentPosition != 3) {
			if (currentPosition == 0) {
				sunReference.enabled = false;
				
				StartSunMove(beachSunPositionDown.position);
				
				sunObject.ungrabbable = true;
				sunReference.GetComponent<Collider>().enabled = false;
				
				SyncBeachSettings();
			}

			MatchEnvironment(sunMoveTime, enviroPropertiesSpace, hasSeenSpace);

			currentPosition = 3;

			hasSeenSpace = true;

			elizaScriptReference.musicHandler.ResetAdBools();
			elizaScriptReference.musicHandler.playCosmicLoop = true;
		}
	}
	
	void changePresetCave() {
		if (currentPosition != 4) {
			if (currentPosition == 0) {
				sunReference.enabled = false;
				
				StartSunMove(beachSunPositionDown.position);
				
				sunObject.ungrabbable = true;
				sunReference.GetComponent<Collider>().enabled = false;
				
				SyncBeachSettings();
			}

			MatchEnvironment(sunMoveTime, enviroPropertiesCave, hasSeenCave);

			currentPosition = 4;

			hasSeenCave = true;
			
			elizaScriptReference.musicHandler.ResetAdBools();
			elizaScriptReference.musicHandler.playBurrowsLoop = true;
		}
	}
	
	/// <summary>
	/// Completed variants pass resetLights false and set no hasSeen flag, so their point lights are
	/// never zeroed before the blend. Each reuses its area's music loop.
	/// </summary>
	void changePresetCaveComplete() {
		if (currentPosition != 6) {
			if (currentPosition == 0) {
				sunReference.enabled = false;
				
				StartSunMove(beachSunPositionDown.position);
				
				sunObject.ungrabbable = true;
				sunReference.GetComponent<Collider>().enabled = false;
				
				SyncBeachSettings();
			}

			MatchEnvironment(sunMoveTime, enviroPropertiesCaveComplete, false);

			currentPosition = 6;

			elizaScriptReference.musicHandler.ResetAdBools();
			elizaScriptReference.musicHandler.playBurrowsLoop = true;
		}
	}
	
	void changePresetVolcanoComplete() {
		if (currentPosition != 7) {
			if (currentPosition == 0) {
				sunReference.enabled = false;
				
				StartSunMove(beachSunPositionDown.position);
				
				sunObject.ungrabbable = true;
				sunReference.GetComponent<Collider>().enabled = false;
				
				SyncBeachSettings();
			}

			MatchEnvironment(sunMoveTime, enviroPropertiesVolcanoComplete, false);

			currentPosition = 7;

			elizaScriptReference.musicHandler.ResetAdBools();
			elizaScriptReference.musicHandler.playVesuviusLoop = true;
		}
	}
	
	void changePresetSpaceComplete() {
		if (currentPosition != 8) {
			if (currentPosition == 0) {
				sunReference.enabled = false;
				
				StartSunMove(beachSunPositionDown.position);
				
				sunObject.ungrabbable = true;
				sunReference.GetComponent<Collider>().enabled = false;
				
				SyncBeachSettings();
			}

			MatchEnvironment(sunMoveTime, enviroPropertiesSpaceComplete, false);

			currentPosition = 8;

			elizaScriptReference.musicHandler.ResetAdBools();
			elizaScriptReference.musicHandler.playCosmicLoop = true;
		}
	}
	
	void changePresetCanyonComplete() {
		if (currentPosition != 9) {
			if (currentPosition == 0) {
				sunReference.enabled = false;
				
				StartSunMove(beachSunPositionDown.position);
				
				sunObject.ungrabbable = true;
				sunReference.GetComponent<Collider>().enabled = false;
				
				SyncBeachSettings();
			}

			MatchEnvironment(sunMoveTime, enviroPropertiesCanyonComplete, false);

			currentPosition = 9;

			elizaScriptReference.musicHandler.ResetAdBools();
			elizaScriptReference.musicHandler.playBalloonLoop = true;
		}
	}

	void changePresetBeachComplete() {
		if (currentPosition != 10) {
			if (currentPosition == 0) {
				sunReference.enabled = false;
				
				StartSunMove(beachSunPositionDown.position);
				
				sunObject.ungrabbable = true;
				sunReference.GetComponent<Collider>().enabled = false;
				
				SyncBeachSettings();
			}

			MatchEnvironment(sunMoveTime, enviroPropertiesBeachComplete, false);

			currentPosition = 10;

			elizaScriptReference.musicHandler.ResetAdBools();
			elizaScriptReference.musicHandler.playMermanLoop = true;
		}
	}

	/// <summary>
	/// Changes sky and sun only; no music flag is touched.
	/// </summary>
	void changePresetFinalShell() {
		if (currentPosition != 12) {
			if (currentPosition == 0) {
				sunReference.enabled = false;
				
				StartSunMove(beachSunPositionDown.position);
				
				sunObject.ungrabbable = true;
				sunReference.GetComponent<Collider>().enabled = false;
				
				SyncBeachSettings();
			}

			MatchEnvironment(sunMoveTime, enviroPropertiesFinalShell, false);

			currentPosition = 12;
		}
	}

	public void SetNewArea(int newArea, bool immediate = false) {
		// -1 turns environment changes off for the whole scene. changePreset(0) then takes the
		// sunset branch of the beach preset. SetUseCamera then forces camera switching off.
		if (newArea == -1) {
			VVR_Eliza.instance.allowEnvironmentChange = false;

			changePreset(0, false);
			SetUseCamera(false);
		} else {
			// Other codes are ignored while changes are disallowed. An accepted change also turns
			// off camera-driven switching until SetUseCamera(true) is called.
			if (VVR_Eliza.instance.allowEnvironmentChange) {
				changePreset(newArea, immediate);
				SetUseCamera(false);
			}
		}
	}

	public void SetUseCamera(bool newC) {
		if (VVR_Eliza.instance.allowEnvironmentChange) {
			useCameraAngle = newC;
		} else {
			useCameraAngle = false;
		}
	}

	/// <summary>
	/// The preset's pointLights list itself is handed on and assigned to the environment, so later
	/// edits to that list affect the live lights.
	/// </summary>
	public void MatchEnvironment(float lTime, ElizaEnvironmentProperties newProperties, bool resetLights = false) {
		ChangeValues(lTime, newProperties.fullOpacityDistanceMax, newProperties.nearHorizonColor, newProperties.farHorizonColor, newProperties.horizonColorPivotDistanceMax, newProperties.horizonColorBlendLengthMax, newProperties.nearApexColor, newProperties.farApexColor, newProperties.apexFullOpacityDistanceMax, newProperties.apexColorPivotDistanceMax, newProperties.apexColorBlendLengthMax, newProperties.sceneLightColor, newProperties.sceneShadowColor, newProperties.pointLights, resetLights);
	}

	/// <summary>
	/// Deactivates the old list before activating the new one. If the same list is passed, its
	/// lights end up active again.
	/// </summary>
	public void MatchPointLights(List<VVR_Point> newPointLights) {
		for (int i = 0; i < sunReference.environment.pointLights.Count; i++) {
			sunReference.environment.pointLights[i].gameObject.SetActive(false);
		}
		
		sunReference.environment.pointLights = newPointLights;
		
		for (int i = 0; i < sunReference.environment.pointLights.Count; i++) {
			sunReference.environment.pointLights[i].gameObject.SetActive(true);
		}
	}



	public void SetCenterTrigger(ElizaEnvironmentTrigger newC) {
		centerTrigger = newC;
	}
	
	public void SetEndingTrigger(ElizaEnvironmentTrigger newC) {
		_endingTrigger = newC;
	}

	public void CompleteBeach() {
		_beachComplete = true;
	}

	public void CompleteSpace() {
		_spaceComplete = true;
	}

	public void CompleteCanyon() {
		_canyonComplete = true;
	}

	public void CompleteCave() {
		_caveComplete = true;
	}

	public void CompleteVolcano() {
		_volcanoComplete = true;
	}

	/// <summary>
	/// FROM values come from the live environment rather than the last target. A blend interrupted
	/// midway therefore restarts from its current state, with the count back at zero.
	/// </summary>
	void ChangeValues(float lerpTime, float fullOpacityDistance, Color newHorizonColorNear, Color newHorizonColorFar, float newHorizonColorPivotDistance, float newHorizonColorBlendLength, Color newApexColorNear, Color newApexColorFar, float newApexFullOpacityDistance, float newApexColorPivotDistance, float newApexColorBlendLength, Color newSceneLightColor, Color newSceneShadowColor, List<VVR_Point> newPointLights, bool resetLights) {
		lerpNewVariablesTime = lerpTime;
		lerpNewVariablesCount = 0f;
		
		fullOpacityDistance_FROM = sunReference.environment.fullOpacityDistance;
		fullOpacityDistance_TO = fullOpacityDistance;
		
		nearHorizonColor_FROM = sunReference.environment.nearHorizonColor;
		nearHorizonColor_TO = newHorizonColorNear;
		
		farHorizonColor_FROM = sunReference.environment.farHorizonColor;
		farHorizonColor_TO = newHorizonColorFar;
		
		horizonColorPivotDistance_FROM = sunReference.environment.horizonColorPivotDistance;
		horizonColorPivotDistance_TO = newHorizonColorPivotDistance;
		
		horizonColorBlendLength_FROM = sunReference.environment.horizonColorBlendLength;
		horizonColorBlendLength_TO = newHorizonColorBlendLength;
		
		nearApexColor_FROM = sunReference.environment.nearApexColor;
		nearApexColor_TO = newApexColorNear;
		
		farApexColor_FROM = sunReference.environment.farApexColor;
		farApexColor_TO = newApexColorFar;
		
		apexFullOpacityDistance_FROM = sunReference.environment.apexFullOpacityDistance;
		apexFullOpacityDistance_TO = newApexFullOpacityDistance;
		
		apexColorPivotDistance_FROM = sunReference.environment.apexColorPivotDistance;
		apexColorPivotDistance_TO = newApexColorPivotDistance;
		
		apexColorBlendLength_FROM = sunReference.environment.apexColorBlendLength;
		apexColorBlendLength_TO = newApexColorBlendLength;
		
		sceneLightColor_FROM = sunReference.environment.sceneLightColor;
		sceneLightColor_TO = newSceneLightColor;
		
		sceneShadowColor_FROM = sunReference.environment.sceneShadowColor;
		sceneShadowColor_TO = newSceneShadowColor;



		for (int i = 0; i < sunReference.environment.pointLights.Count; i++) {
			sunReference.environment.pointLights[i].gameObject.SetActive(false);
		}
		
		sunReference.environment.pointLights = newPointLights;
		
		for (int i = 0; i < sunReference.environment.pointLights.Count; i++) {
			if (resetLights) {
				// The chained assignment zeroes both range and intensity. The lights can then grow
				// from nothing as the blend runs.
				sunReference.environment.pointLights[i].intensity = sunReference.environment.pointLights[i].range = 0f;
			}
			
			// Lights in the outgoing list stay inactive unless they also appear in the new list.
			sunReference.environment.pointLights[i].gameObject.SetActive(true);
		}
	}
	
	void handleValueChange() {
		lerpNewVariablesCount += Time.deltaTime;
		
		// Clamping makes the last frame land exactly on enviroT = 1, since sin(π/2) = 1. The
		// Update guard then stops further calls.
		if (lerpNewVariablesCount > lerpNewVariablesTime) {
			lerpNewVariablesCount = lerpNewVariablesTime;
		}
		
		enviroT = lerpNewVariablesCount / lerpNewVariablesTime;
		
		// The same sine ease-out as the sun. With a 1 s blend, 0.5 s in gives enviroT of about
		// 0.707.
		enviroT = Mathf.Sin(enviroT * Mathf.PI * 0.5f);
		
		sunReference.environment.fullOpacityDistance = Mathf.Lerp(fullOpacityDistance_FROM, fullOpacityDistance_TO, enviroT);
		
		sunReference.environment.nearHorizonColor = Color.Lerp(nearHorizonColor_FROM, nearHorizonColor_TO, enviroT);
		sunReference.environment.farHorizonColor = Color.Lerp(farHorizonColor_FROM, farHorizonColor_TO, enviroT);
		
		sunReference.environment.horizonColorPivotDistance = Mathf.Lerp(horizonColorPivotDistance_FROM, horizonColorPivotDistance_TO, enviroT);
		sunReference.environment.horizonColorBlendLength = Mathf.Lerp(horizonColorBlendLength_FROM, horizonColorBlendLength_TO, enviroT);
		
		sunReference.environment.nearApexColor = Color.Lerp(nearApexColor_FROM, nearApexColor_TO, enviroT);
		sunReference.environment.farApexColor = Color.Lerp(farApexColor_FROM, farApexColor_TO, enviroT);
		
		sunReference.environment.apexFullOpacityDistance = Mathf.Lerp(apexFullOpacityDistance_FROM, apexFullOpacityDistance_TO, enviroT);
		
		sunReference.environment.apexColorPivotDistance = Mathf.Lerp(apexColorPivotDistance_FROM, apexColorPivotDistance_TO, enviroT);
		sunReference.environment.apexColorBlendLength = Mathf.Lerp(apexColorBlendLength_FROM, apexColorBlendLength_TO, enviroT);
		
		sunReference.environment.sceneLightColor = Color.Lerp(sceneLightColor_FROM, sceneLightColor_TO, enviroT);
		sunReference.environment.sceneShadowColor = Color.Lerp(sceneShadowColor_FROM, sceneShadowColor_TO, enviroT);
		
		for (int i = 0; i < sunReference.environment.pointLights.Count; i++) {
			// Each point light in the current list is passed the same eased factor as the sky
			// values.
			sunReference.environment.pointLights[i].LerpValues(enviroT);
		}
		
		// Changed values are pushed after all fields are written, so the environment receives one
		// consistent set each frame.
		sunReference.environment.pushPointLights();
		
		sunReference.environment.pushSettings();
	}
}
