/*
 * Marks a scene's root object. On Start it hides itself unless EagerScenes reports it as the
 * active scene. StartSceneBehavior later wakes its behavior manager, environment and materials,
 * records the scene as the reload point when it is a checkpoint, fires its event and loads
 * consumables once. OnSceneUnloaded saves consumables back before it deactivates the behavior
 * manager.
 */
using UnityEngine;
using UnityEngine.Events;

public class EagerScene : MonoBehaviour
{
	[HideInInspector]
	public string sceneName;
	[HideInInspector]
	public int sceneIndex;
	public Vector3 playerPos;
	public int backstageSpawnPos;

	[SerializeField]
	private bool isCheckpoint = false;

	public bool adminScene;
	public bool sustainedPerformanceMode;
	private bool hasBeenActivated = false;
	[SerializeField]
	private SceneBehaviorManager mSceneBehaviour;
	public GVR.Gfx.EnvironmentProperties mEnvironmentProperties;
	public MaterialUpdateController defaultMaterialProperties;

	public ConsumableSaveSyncer mConsumableSyncer;

	public bool useFarClipPlane = true;
	public float farClipDistance = 200;
	public UnityEvent onSceneInitialized;
	public float padding;

	public float sceneMaxGrabDistance = 10f;

	public float cursorScalar = 3.0f;
	public bool useCursorScalar = true;

	public float sceneMaxVacDistance = 7f;
	public bool sceneCanUseVacuum = true;
	public GvrAudioRoom sceneAudioRoom;

	public Color sceneSkyColor = Color.white;

	[HideInInspector]
	public Color mainColor = Color.white;

	[HideInInspector]
	public Color shadowColor = Color.grey;

	[Range(0.0f,5.0f)]
	public float fisheyeScalar = 1.0f;

	/// <summary>
	/// Draws a magenta wire sphere of radius 0.33 at playerPos in world space, shown only in the
	/// editor.
	/// </summary>
	void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;
		Gizmos.DrawWireSphere(playerPos, 0.33f);
	}

	public void StartSceneBehavior()
	{
		if (mSceneBehaviour == null)
		{
			mSceneBehaviour = GetComponent<SceneBehaviorManager>();
		}
		if(mSceneBehaviour != null)
		{
			mSceneBehaviour.ActivateSceneBehavior();
		}
		if(mEnvironmentProperties != null)
		{
			mEnvironmentProperties.Activate();
		}
		if (defaultMaterialProperties != null)
		{
			defaultMaterialProperties.PushMaterials();
		}

		// EagerScenes.instance is read here without a null check, so this method needs that
		// singleton to exist. The checkpoint is written only while this scene is the active one.
		if(EagerScenes.instance.activeScene != null && EagerScenes.instance.activeScene.sceneName == sceneName && isCheckpoint)
		{
			setSelfAsCheckpoint();
		}

		if(onSceneInitialized != null)
		{
			onSceneInitialized.Invoke();
		}

		// Consumables load only on the first activation; later activations keep the in-scene state
		// that OnSceneUnloaded has saved.
		if (!hasBeenActivated)
		{
			if (mConsumableSyncer != null)
			{
				mConsumableSyncer.LoadConsumables();
			}
			hasBeenActivated = true;
		}
	}

	public void OnSceneUnloaded()
	{
		if (mConsumableSyncer != null)
		{
			mConsumableSyncer.SaveConsumables();
		}
		if(mSceneBehaviour != null)
		{
			mSceneBehaviour.OnSceneDeactivated();
		}
	}

	void Start()
	{
		// With no EagerScenes instance or no active scene, the object stays active.
		if(EagerScenes.instance != null && EagerScenes.instance.activeScene != null && EagerScenes.instance.activeScene.sceneName != sceneName)
		{
			this.gameObject.SetActive(false);
		}
	}

	public void removeCheckpoint()
	{
		isCheckpoint = false;
	}

	/// <summary>
	/// OverwriteLastLoadedScene parses sceneName as a StartingScene member, so a name outside that
	/// enum throws.
	/// </summary>
	private void setSelfAsCheckpoint()
	{
		PersistentDataManager.OverwriteLastLoadedScene(sceneName);
	}
}
