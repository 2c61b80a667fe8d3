/*
 * Manages the archive scene, whose layout follows a persisted progress state. On first activation
 * it reads and marks persistent flags, caches the light intensities, builds the layout, queues the
 * jail scene and rings the stapler if the message is unheard. Later activations either start an
 * armed capture sequence or rebuild when the stored state has changed. StartArchive resets the
 * Eliza and Hernandez headsets and lights, then the per-state helpers re-enable headsets, fade
 * lights in and queue the matching scenes. A static instance lets other code arm the capture
 * sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class VVR_Archive : SceneBehaviorManager{
	public static VVR_Archive instance;
	public UnionStapler stapler;
	public AudioClip message;

	public enum ArchiveStates {
		Bernice,
		Hernandez,
		Eliza,
		ArchivesFinished
	};
		
	private ArchiveStates archiveState;

	[SerializeField]
	public GVR.Gfx.EnvironmentProperties environment;

	[SerializeField]
	private GameObject whaleHeadset;

	[SerializeField]
	private GameObject deadChazHeadset;

	[SerializeField]
	private GameObject elizaHeadset;

	[SerializeField]
	private Headset hernandezHeadset;

	[SerializeField]
	private GameObject elizaDioramaFinished;

	[SerializeField]
	private GameObject hernandezDioramaFinished;

	[SerializeField]
	private GameObject elizaDioramaStart;

	[SerializeField]
	private GameObject hernandezDioramaStart;

	[SerializeField]
	private VVR_Point whaleLight;

	[SerializeField]
	private VVR_Point elizaLight;

	[SerializeField]
	private VVR_Point hernandezLight;

	[CurveRange(0,1,-1,1)]
	public AnimationCurve lightSpawnCurve;

	[SerializeField]
	private PostHernandezChazCaptureSequence captureSequence;

	private float hernandezLightIntensity;
	private float elizaLightIntensity;

	[SerializeField]
	private float lightRangeSmall = 1.9f;

	[SerializeField]
	private float lightRangeLarge = 5f;

	private bool captureSequenceArmed;

	void Awake() {
		// A second instance throws, keeping the static reference unique.
		if (instance != null ) {
			throw new UnityException( "Only one instance of VVR_Archive in a scene is allowed." );
		}
		instance = this;
	}
		
	private bool firstActivation = true;

	protected override void OnFirstTimeSceneActivated() {
		archiveState = PersistentDataManager.GetArchiveState();
		PersistentDataManager.MarkHasBeenToArchives();
		PersistentDataManager.OverwriteInfoDeskState (true);
		// Cached before StartArchive zeroes both lights, so later enables restore the configured
		// intensity.
		elizaLightIntensity = elizaLight.intensity;
		hernandezLightIntensity = hernandezLight.intensity;
		StartArchive();
		firstActivation = false;
        EagerScenes.instance.LoadQueue("VVR_LVL_JAIL");
        if(PersistentDataManager.GetArchiveMessageHeard() == false)
        {
            stapler.RingStapler(message, UnionStapler.StaplerLocation.Archive, 5);
        }
        
    }
    
	protected override void OnSceneActivated() {
		// An armed capture runs instead of any rebuild and is disarmed so it fires only once.
		if (captureSequenceArmed) {
			captureSequence.BeginCaptureSequence();
			captureSequenceArmed = false;
		} else {
			captureSequence.Deactivate();
			// Rebuilds only after the first-time setup, only when the saved state has moved on,
			// and only when the player isn't locked into the scene.
			if (!firstActivation && archiveState != PersistentDataManager.GetArchiveState()  && !EagerHeadsetManager.GetPlayerLockedInScene()) {
				StartArchive();
			}
		}
	}

    public override void OnSceneDeactivated()
    {
        base.OnSceneDeactivated();
        // Leaving the scene turns teleporting and headset removal back on.
        Teleporter.SetTeleportEnabled(true);
        EagerHeadsetManager.SetCanRemoveHeadset(true);
    }

    private void StartArchive() {
		// Re-reads the state so the later comparison in OnSceneActivated tracks what was last
		// built.
		archiveState = PersistentDataManager.GetArchiveState();
		Debug.Log(archiveState);
		elizaHeadset.SetActive(false);
		elizaLight.intensity = 0f;
		hernandezHeadset.gameObject.SetActive(false);
		hernandezHeadset.gameObject.SetActive(false);
		hernandezLight.intensity = 0f;
		switch (archiveState) {
		case ArchiveStates.Bernice:
			ArchiveBernice();
			break;
		case ArchiveStates.Eliza:
			ArchiveEliza();
			break;
		case ArchiveStates.Hernandez:
			ArchiveHernandez();
			break;
		case ArchiveStates.ArchivesFinished:
			ArchiveHR();
			break;
		default:
			break;
		}
	}
		
	private void ArchiveBernice() {
		GlobalCoroutineContainer.AddThread(ArchiveIntroCoroutine(), this);
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_WHALE");
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_DEADCHAZ");
	}

	private IEnumerator ArchiveIntroCoroutine() {
		yield return null;
	}

	private void ArchiveHernandez() {
		EnableHernandez();
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_WHALE");
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_DEADCHAZ");
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_HERNANDEZ");
	}

	private void ArchiveEliza() {
		EnableEliza();
		EnableHernandez();
		FinishHernandez();
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_WHALE");
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_DEADCHAZ");
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_HERNANDEZ_POSTDEATH");
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_ELIZA");
	}

	private void ArchiveHR() {
		FinishEliza();
		FinishHernandez();
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_WHALE");
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_DEADCHAZ");
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_HERNANDEZ_POSTDEATH");
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_ELIZA");
	}

	private void EnableEliza() {
		spawnLight(elizaLight, 2f);
		elizaLight.intensity = elizaLightIntensity;
		environment.pushPointLights();
		elizaHeadset.SetActive(true);
		EagerScenes.instance.LoadQueue("VVR_ARCHIVE_ELIZA");
	}

	private void EnableHernandez() {
		spawnLight( hernandezLight, 2f);
		hernandezLight.intensity = hernandezLightIntensity;
		environment.pushPointLights();
		hernandezHeadset.gameObject.SetActive(true);
	}

	private void FinishEliza() {
		elizaLight.intensity = elizaLightIntensity;
		elizaLight.range = lightRangeLarge;
		environment.pushPointLights();
	}

	private void FinishHernandez() {
		// Points the Hernandez headset at the post-death scene.
		hernandezHeadset.sceneName = "VVR_ARCHIVE_HERNANDEZ_POSTDEATH";
		hernandezLight.range = lightRangeLarge;
		hernandezLight.intensity = hernandezLightIntensity;
		environment.pushPointLights();
	}

	private void spawnLight(VVR_Point light, float duration) {
		GlobalCoroutineContainer.AddThread(spawnLightCoroutine(light, duration), this);
	}

	/// <summary>
	/// Sets the flag consumed by the next OnSceneActivated.
	/// </summary>
	public static void ArmChazCaptureSequence() {
		instance.captureSequenceArmed = true;
	}

	/// <summary>
	/// Runs on the global coroutine container. It enables the light and waits two seconds. Then,
	/// for duration seconds (clamped to 0–10), it sets the range to lightRangeSmall times the curve
	/// value plus 1 and pushes point lights each frame.
	/// </summary>
	private IEnumerator spawnLightCoroutine(VVR_Point light, float duration) {
		light.gameObject.SetActive(true);
		duration = Mathf.Clamp(duration, 0, 10f);
		float orgRange = lightRangeSmall;
		float time = 0;
		yield return new WaitForSeconds(2f);
		while (time < duration) {
			// The curve is limited to -1..1, so the range spans 0 to twice lightRangeSmall; a
			// curve value of 0.5 with 1.9 gives 2.85.
			light.range = orgRange * (lightSpawnCurve.Evaluate(time / duration) + 1);
			environment.pushPointLights();
			time += Time.deltaTime;
			yield return null;
		}
		yield return null;
	}
}
