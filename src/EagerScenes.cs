/*
 * Tracks which Unity scenes are loaded additively beneath one root scene, keeps each scene's
 * EagerScene root object under this object, and switches which one is active. It also keeps a
 * stack of headsets index-aligned with a stack of scene names. Scenes are requested through
 * LoadQueue, which feeds one coroutine that loads them one at a time with activation held back.
 * During the initial root load, finished loads wait in a dictionary until activateSuppressedScenes
 * releases them. GoToScene, OverwriteScene and MergeScene push, replace or merge the top stack
 * entry, while DestroyScene and CleanUpAssets release scenes and memory. The static helpers go
 * through the single instance set in Awake, so they need Awake to have run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Edelweiss.Coroutine;
using UnityEngine;
using UnityEngine.SceneManagement;



public class EagerScenes : MonoBehaviour
{
	//add the scene to the runtime possibilities
	public static List<string> sceneNames = new List<string>() {
		hubLevel,
		"VVR_LVL_JOBGARDEN_NIGHT",
		"VVR_ARCHIVE_HERNANDEZ",
		"VVR_ARCHIVE_ELIZA",
		"VVR_LVL_TURBINE",
		"VVR_ARCHIVE_WHALE",
		jailLevel,
		"VVR_ACTIVITUDE_HR",
		"VVR_LVL_JOBSUNSET",
		"VVR_LVL_RADIOBAIT",
		"VVR_LVL_PSYCH",
		"VVR_ARCHIVE_DEADCHAZ",
		"VVR_LVL_LOGIN",
		"VVR_ARCHIVE",
		backstageLevel,
		"VVR_LVL_JOBKITCHEN",
		"VVR_ARCHIVE_OFFICES",
		"VVR_LVL_PHONEBOOTH",
		"VVR_LVL_JOBTUMBLEWEED_ONE",
		"VVR_LVL_JOBSNACK",
		"VVR_LVL_BAIT",
		"VVR_LVL_FAUST",
		"VVR_LVL_UNDERWATER",
		"VVR_LVL_RADIO",
		"VVR_LVL_JOBGARDEN",
		"VVR_BACKSTAGE_ELEVATOR",
		"VVR_LVL_GARDEN_VIGNETTE",
		"VVR_LVL_VACUUM",
		"VVR_LVL_JACOBS_LADDER",
		"VVR_LVL_BASIC",
		"VVR_LVL_JOBTUMBLEWEED_TWO",
		"VVR_ARCHIVE_OFFICES4",
		"VVR_LVL_DIALUP",
		"VVR_LVL_JOBENDLESSDESIRE",
		"VVR_ENDING_MERGE",
		"VVR_ENDING_MURDER",
		"VVR_STAMPER_01_FLAMINGOS",
		"VVR_STAMPER_02_FISH",
		"VVR_STAMPER_03_WATERING",
		"VVR_STAMPER_04_MINECRAFT",
		"VVR_STAMPER_05_BEACH",
		"VVR_BEETLEBALL",
		"VVR_UNDERHUB_01_SCENESELECT",
		"VVR_UNDERHUB_02_FAKEDREAM",
		"VVR_UNDERHUB_03_FAKEDROID",
		"VVR_UNDERHUB_04_FAKEDEBUG",
		"VVR_UNDERHUB_05_FAKEUSERSURROUNDINGS",
		"VVR_UNDERHUB_06_TENDEROFFICE_CREDITS",
		"VVR_UNDERHUB_07_INFINITETUMBALL",
		"AUDIO_TEST_SCENE",
		"VVR_STAMPER_06_TURBINE",
		"VVR_STAMPER_07",
		"VVR_STAMPER_08_LASERS",
		"VVR_STAMPER_09",
		"VVR_STAMPER_10",
		"VVR_STAMPER_11",
		"VVR_STAMPER_12_FOURHALLS",
		"VVR_STAMPER_13_SOCCER",
		"VVR_STAMPER_14_CTHULHU",
		"VVR_STAMPER_15_SPOTLIGHTS",
		"VVR_STAMPER_16_BOIDSWITCH",
		"VVR_STAMPER_17",
		"VVR_STAMPER_18",
		"VVR_STAMPER_19_BAIT",
		"VVR_STAMPER_20_SKULL",
		"VVR_STAMPER_21_FAUST",
		"VVR_STAMPER_22",
		"VVR_STAMPER_23_PLUGS",
		"VVR_STAMPER_24",
		"VVR_STAMPER_25_FIREWATCH",
		"VVR_LVL_UNION_THREE",
		"VVR_BACKSTAGE_ELEVATORNEW",
		"VVR_BOID_DREAM",
		"VVR_ARCHIVE_HERNANDEZ_POSTDEATH",
		"VVR_PAUSE"
	  };



	/// <summary>
	/// Raised last in SetActiveScene with the scene just enabled and the previous activeScene,
	/// which may be null when nothing was active before.
	/// </summary>
	public delegate void SceneActivatedEventHandler(EagerScene newActiveScene, EagerScene FromScene);
	public event SceneActivatedEventHandler OnSceneActivated;

	public const string hubLevel = "VVR_LVL__HUB";
	public const string jailLevel = "VVR_LVL_JAIL";
	public const string backstageLevel = "VVR_LVL__BACKSTAGE";
	public EagerScene activeScene;
	/// <summary>
	/// Set by GoToScene when a headset is popped off the stack.
	/// </summary>
	public Headset lastHeadsetRemoved;
	public Headset activeHeadset;
	/// <summary>
	/// Used as a stack: the last element belongs to the scene currently worn, and index i always
	/// pairs with sceneSequence[i].
	/// </summary>
	public List<Headset> headsets = new List<Headset>();
	public bool rootLoaded;
	Transform worldRoot;
	/// <summary>
	/// While true, finished loads are parked in loadedScenesSuppressed with activation off instead
	/// of being adopted into loadedScenes.
	/// </summary>
	bool suppressLoadedSceneActivation = false;
	/// <summary>
	/// Parallel to loadedSceneNames; StringToScene relies on both lists holding the same scene at
	/// the same index.
	/// </summary>
	List<EagerScene> loadedScenes = new List<EagerScene>();
	public List<string> sceneSequence = new List<string>();
	/// <summary>
	/// While a CleanUpAssets pass runs, LoadQueue, GoToScene and OverwriteScene return without
	/// doing anything.
	/// </summary>
	bool isClearingMemory;
	List<string> loadedSceneNames = new List<string>();
	/// <summary>
	/// Names destroyed since the last cleanup; AsyncDeleteScene resets it once UnloadUnusedAssets
	/// completes.
	/// </summary>
	List<string> unloadedScenes = new List<string>();
	AsyncOperation loadSceneAsyncOperation;
	AsyncOperation aoDelete;
	string nextScene;
	/// <summary>
	/// Denominator of GetLoadProgress, set from the queue length by calibrateLoadBar.
	/// </summary>
	int loadSceneBarCount = 1;
	List<string> loadQueueList = new List<string>();
	/// <summary>
	/// Scene name to its held load operation, filled only while suppressLoadedSceneActivation is
	/// true.
	/// </summary>
	Dictionary<string, AsyncOperation> loadedScenesSuppressed = new Dictionary<string, AsyncOperation>();
	public string rootLoadedName;
	int lastSceneIndex;
	/// <summary>
	/// Cached delay between successive headset removals in BootToRoot.
	/// </summary>
	WaitForSeconds bootingTime = new WaitForSeconds(0.5f);
	bool isLoadingScenes;
	WaitForSeconds waitBootTime = new WaitForSeconds(2f);
	public static EagerScenes instance;
	public static bool loadedIntoSceneSelectThisRuntime = false;
	/// <summary>
	/// Static so it survives the scene reload started by ResetGame; RootInitialLoad clears it once
	/// the start scenes are active.
	/// </summary>
	static bool skipPreloadMenu = false;

	public PauseMenu pauseMenu;
	public PreloadMenu preloadMenu;
	public GameObject headsetPrefab;

	/// <summary>
	/// Non-null while a FallbackLoad runs, so only one fallback load exists at a time.
	/// </summary>
	Coroutine loadCoroutine = null;
	Headset baseHeadset;

	/// <summary>
	/// Needs a live instance; the reset itself runs as a coroutine on that instance.
	/// </summary>
	public static void ResetGame()
    {
		skipPreloadMenu = true;
		instance.StartCoroutine( instance.resetGameSequence() );
    }

	IEnumerator resetGameSequence()
    {
		EagerMaster.instance.ToggleManipulator(false);
		yield return pauseMenu.AnimateEyes(false);
		// Cleared before the reload so the Awake of the freshly loaded EagerScenes finds no
		// instance and does not throw.
		instance = null;
		if(skipPreloadMenu){
			SceneManager.LoadScene("VVR_ROOT");
			
		}else{
			SceneManager.LoadScene("VVR_LOGO");
		}
	}

	void Awake(){
		if (instance != null)
		{
			// We don't need multiples of this. We need EVERY call to EagerScenes to be talking to this one scene tracker.
			throw new UnityException("Only one instance of EagerScenes in a scene is allowed.");
		}
		instance = this;
		// Every adopted scene root is parented under this transform.
		worldRoot = transform;
	}

	void Start ()
	{
		StartCoroutine(SetupWorld());
	}



	/// <summary>
	/// After one frame, adopts any EagerScene roots already in the active scene. If there are none,
	/// it hands off to RootInitialLoad. Otherwise it treats the first one found as the root level,
	/// activates it, and gives it the base headset.
	/// </summary>
	IEnumerator SetupWorld()
	{
		yield return null;
		foreach (GameObject g in SceneManager.GetActiveScene().GetRootGameObjects().ToList()) {
			EagerScene scene = g.GetComponent<EagerScene>();
			if (scene != null) {
				loadedScenes.Add(scene);
				loadedSceneNames.Add(scene.sceneName);
				// Parenting under this object matches what MoveLoadedObjectsToActiveScene does for
				// scenes loaded later.
				g.transform.parent = this.transform;
			}
		}
		if(loadedScenes.Count == 0){
			rootLoaded = true;
			StartCoroutine(RootInitialLoad());
			yield break;
		}
		rootLoadedName = loadedScenes[0].sceneName; 
		SetActiveScene(loadedScenes[0], true);
		MovePlayerSafe(activeScene.playerPos);


		pauseMenu.FinishedLoading ();
		pauseMenu.AnimateEyes(true);
		preloadMenu.DisablePreloadMenu ();
		Debug.Log("ROOTLEVEL: " + activeScene.sceneName);
		baseHeadset = CreateNewHeadset(activeScene.sceneName);
		activeHeadset = baseHeadset;
		headsets.Add(baseHeadset);
		sceneSequence.Add(activeScene.sceneName);
		CheckLoadUnderhubScenes();
	}


	/// <summary>
	/// Builds the starting stack from the bottom up, queues it plus the jail level, and waits for
	/// the preload menu and the loads. It then creates the headsets in stack order and finally
	/// activates the start scene. Example: a saved backstage level gives the stack [hub,
	/// backstage]; hub's headset becomes the base and backstage's the active one.
	/// </summary>
	IEnumerator RootInitialLoad()
    {	
		EagerMaster.instance.ToggleManipulator(false);
		List<string> startingSceneStack = new List<string>();
		string startingScene = PersistentDataManager.GetLastLoadedScene();
		startingSceneStack.Add(startingScene);
		string[] scenesUnderStart = getScenesUnderFirstLoaded(startingScene);
		// Walking backwards while inserting at 0 keeps the returned order, so the first returned
		// scene ends up at the bottom.
		for(int s = scenesUnderStart.Length-1; s>=0; s--){
			startingSceneStack.Insert(0, scenesUnderStart[s] );
		}
		preloadMenu.SetUpPreloadMenu( !skipPreloadMenu );
		for(int e = 0; e<startingSceneStack.Count; e++){
			LoadQueue(startingSceneStack[e]);
		}
		LoadQueue(jailLevel);
		// Called after queuing so the bar counts exactly the queued names; names that were already
		// loaded or queued are skipped by LoadQueue and not counted.
		calibrateLoadBar();
		// The first queued load has already started by now, but it reads this flag only after its
		// progress reaches 0.9.
		suppressLoadedSceneActivation = true;
		if(!skipPreloadMenu){
			EagerMaster.instance.ToggleManipulator(true);
			// Waits for the player to dismiss the preload menu before the world appears.
			while(!preloadMenu.canLeaveScene){
				yield return null;
			}
		}
		EagerMaster.instance.ToggleManipulator(false);
		while(isLoadingScenes){
			yield return null;
		}
		for(int e = 0; e<startingSceneStack.Count; e++){
			Debug.Log("Creating headset for " + startingSceneStack[e]);
			Headset newHeadset = CreateNewHeadset(startingSceneStack[e]);
			if(e == 0){
				baseHeadset = newHeadset;
			}
			activeHeadset = newHeadset;
			headsets.Add(newHeadset);
			sceneSequence.Add(startingSceneStack[e]);
		}
		yield return preloadMenu.TransitionToStart();
		yield return null;
		skipPreloadMenu = false;
		if(suppressLoadedSceneActivation){
			suppressLoadedSceneActivation = false;
			// Suppressed scenes must be adopted first, because StringToScene below finds only
			// names in loadedSceneNames.
			yield return activateSuppressedScenes();
		}
		SetActiveScene(StringToScene(startingScene), true);
		MovePlayerSafe(activeScene.playerPos);
		activeHeadset.hasBeenUsed = true;
		CheckLoadUnderhubScenes();
		yield return new WaitForSeconds(1f);
		pauseMenu.AnimateEyes(true);
		yield return new WaitForSeconds(0.75f);
		EagerMaster.instance.ToggleManipulator(true);
	}

	/// <summary>
	/// Returns the scenes that must sit below the given start scene in the stack. The result is
	/// empty for any other scene, and also for the hub level without admin.
	/// </summary>
	string[] getScenesUnderFirstLoaded(string levelIn){
		if(levelIn == backstageLevel){
            return new string[] { hubLevel };
        }else if(levelIn == hubLevel){
            if(PersistentDataManager.GetHasAdmin()){
				return new string[] { "VVR_UNDERHUB_01_SCENESELECT" };
			}
        }else if(levelIn == "VVR_LVL_JOBKITCHEN"){
			return new string[] { "VVR_LVL_LOGIN" };
		}
		return new string[0];
	}

	/// <summary>
	/// Ignores names that are already loaded or already queued, and starts the queue coroutine only
	/// when none is running. isLoadingScenes is raised right away so waiters never see a stale
	/// false.
	/// </summary>
	public void LoadQueue(string sceneName)
	{
		if (isClearingMemory)
			return;
		
		if (!SceneIsLoaded(sceneName) && !loadQueueList.Contains(sceneName)) {
			isLoadingScenes = true;
			loadQueueList.Add(sceneName);
			if (loadQueueRef == null)
				loadQueueRef = StartCoroutine(LoadQueueCoroutine());
		}
	}

	/// <summary>
	/// Non-null exactly while LoadQueueCoroutine runs; FallbackLoad and AsyncDeleteScene poll it.
	/// </summary>
	Coroutine loadQueueRef;
	IEnumerator LoadQueueCoroutine()
	{
		while (loadQueueList.Count > 0) {
			isLoadingScenes = true;
			// The head is dropped only once it counts as done. Done means adopted in normal mode,
			// or parked in the dictionary in suppressed mode, because suppressed scenes never
			// reach loadedSceneNames. So after each load the loop comes back here to remove it,
			// and it also discards duplicates queued during suppression.
			if ((!suppressLoadedSceneActivation && SceneIsLoaded(loadQueueList[0])) || (suppressLoadedSceneActivation && loadedScenesSuppressed.ContainsKey(loadQueueList[0]))) {

				loadQueueList.RemoveAt(0);
			} else {
				nextScene = loadQueueList[0];
				yield return StartCoroutine(AsyncLoadAdditive(nextScene));
			}
			yield return null;

		}
		Debug.Log("All Scenes Loaded");
		isLoadingScenes = false;
		loadQueueRef = null;
	}


	/// <summary>
	/// Releases the parked scenes one at a time, waiting for each to be adopted before the next.
	/// The keys are copied to an array because the dictionary is cleared afterwards.
	/// </summary>
	IEnumerator activateSuppressedScenes()
	{
		string[] sceneStrings = loadedScenesSuppressed.Keys.ToArray();
		for(int s = 0; s < sceneStrings.Length; s++){
			loadedScenesSuppressed[sceneStrings[s]].allowSceneActivation = true;
			yield return StartCoroutine( MoveLoadedObjectsToActiveScene( SceneManager.GetSceneByName(sceneStrings[s]) ));
		}
		loadedScenesSuppressed.Clear();
	}

	//internal load function		
	IEnumerator AsyncLoadAdditive (string scene)
	{
		// Kept in a field so GetLoadProgress can add the in-flight fraction.
		loadSceneAsyncOperation = SceneManager.LoadSceneAsync (scene, LoadSceneMode.Additive);
		loadSceneAsyncOperation.allowSceneActivation = false;
		// With allowSceneActivation off, Unity holds progress at 0.9 until activation is allowed.
		while (loadSceneAsyncOperation.progress < 0.9f) {
			yield return null;
		}
		if(!suppressLoadedSceneActivation){
			loadSceneAsyncOperation.allowSceneActivation = true;
			yield return StartCoroutine(MoveLoadedObjectsToActiveScene(SceneManager.GetSceneByName(nextScene)));
		}else{
			loadedScenesSuppressed.Add(scene, loadSceneAsyncOperation);
		}


	}

	/// <summary>
	/// Only loads the scene; it does not enter it, so the headset call has to be made again.
	/// Clearing loadCoroutine lets a later fallback start and lets AsyncDeleteScene proceed.
	/// </summary>
	IEnumerator FallbackLoad(string sceneName)
	{
		LoadQueue(sceneName);
		while (loadQueueRef != null)
			yield return null;
		loadCoroutine = null;
	}

	/// <summary>
	/// Waits until the scene is loaded, then registers each root that carries an EagerScene. Each
	/// such root is moved into the active scene, parented under worldRoot and disabled until
	/// SetActiveScene enables it. Roots without an EagerScene stay where they were.
	/// </summary>
	IEnumerator MoveLoadedObjectsToActiveScene(Scene sceneIn){


		while (!sceneIn.isLoaded) {
			yield return null;
		}
		foreach (GameObject g in sceneIn.GetRootGameObjects()) {
			EagerScene eagerScene = g.GetComponent<EagerScene>();
			if (eagerScene) {
				Debug.Log("LOADED SCENE: " + eagerScene.sceneName);
				loadedScenes.Add(eagerScene);
				loadedSceneNames.Add(eagerScene.sceneName);
				SceneManager.MoveGameObjectToScene(g, SceneManager.GetActiveScene());
				g.transform.parent = worldRoot;
				g.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Each entry is inserted at index 0 in turn, so the last one ends up lowest: the final bottom
	/// order is 07, 06, 04, 03, 01, then the existing stack.
	/// </summary>
	private readonly string[] underhubSceneStack = new string[]
	{
		"VVR_UNDERHUB_01_SCENESELECT", 
		"VVR_UNDERHUB_03_FAKEDROID",
		"VVR_UNDERHUB_04_FAKEDEBUG",
		"VVR_UNDERHUB_06_TENDEROFFICE_CREDITS", 
		"VVR_UNDERHUB_07_INFINITETUMBALL"
	};

	public static void CheckLoadUnderhubScenes(){
		if(PersistentDataManager.GetHasAdmin()){
			instance.LoadScenesUnderneathCurrentScene(instance.underhubSceneStack);
		}
	}

	/// <summary>
	/// Loads the specified scenes and places their headsets at the bottom of the headset stack.
	/// </summary>
	/// <param name="scenesIn"></param>
	/// <param name="allowDuplicates"></param>
	public SafeCoroutine LoadScenesUnderneathCurrentScene(string[] scenesIn, bool allowDuplicates = false)
	{
		// Runs the loading through GlobalCoroutineContainer rather than this MonoBehaviour's
		// StartCoroutine.
		SafeCoroutine thisInstance = GlobalCoroutineContainer.AddThread(loadScenesBelowRoot(scenesIn, allowDuplicates), this);

		return thisInstance;
	}


	void calibrateLoadBar()
	{
		loadSceneBarCount = loadQueueList.Count;
	}

	//PreloadMenu Access

	public float GetLoadProgress(AnimationCurve smoothProgressCurve = null)
	{
		// Counts whole scenes done plus the fraction of the current one. Example: 3 queued scenes,
		// 2 still listed, current op at 0.5 gives (1 + 0.5) / 3 = 0.5. Once an op reaches 0.9 its
		// fraction is no longer added.
		float loadProgress = loadSceneBarCount - loadQueueList.Count;
		if (loadSceneAsyncOperation != null && loadSceneAsyncOperation.progress < 0.9f) {
			if(smoothProgressCurve == null)
				loadProgress += loadSceneAsyncOperation.progress;
			else
				loadProgress += smoothProgressCurve.Evaluate(loadSceneAsyncOperation.progress);
		}
		return loadProgress / loadSceneBarCount;
	}

	/// <summary>
	/// Waits for the whole queue, not just these scenes, then gives each scene not already in
	/// sceneSequence a used headset spawning at its playerPos. Each headset is inserted at the
	/// bottom without being pushed above admin scenes.
	/// </summary>
	IEnumerator loadScenesBelowRoot(string[] scenesIn, bool allowDuplicates)
	{
		for(int i = 0; i<scenesIn.Length; i++){
			LoadQueue(scenesIn[i]);
		}
		while(isLoadingScenes){
			yield return null;
		}
		for(int i = 0; i<scenesIn.Length; i++){
			if(!allowDuplicates && sceneSequence.Contains(scenesIn[i]))
				continue;
			Headset newHeadset = CreateNewHeadset(scenesIn[i]);
			newHeadset.spawnPos = StringToScene(scenesIn[i]).playerPos;
			newHeadset.hasBeenUsed = true;
			AddHeadsetAtIndex(newHeadset, 0, false);
		}
	}

	//Public Functions For Headset Use

	public void GoToScene(string sceneName, bool puttingOnHeadset)
	{
		if (isClearingMemory)
			return;
		
		if( loadedSceneNames.Contains(sceneName) )
		{
			if(puttingOnHeadset){
				// Saves where the player stands in the scene being left, so taking this next
				// headset off returns them there.
				if(headsets.Count>0)
					headsets[headsets.Count - 1].spawnPos = EagerMaster.instance.player.transform.position;
				headsets.Add(activeHeadset);
				sceneSequence.Add (sceneName);

				// A headset's first use starts at the scene's playerPos; later uses resume at the
				// saved spawnPos.
				if(activeHeadset.hasBeenUsed){
					MovePlayerSafe(activeHeadset.spawnPos);
				}else{
					MovePlayerSafe(StringToScene(sceneName).playerPos);
					activeHeadset.hasBeenUsed = true;
				}
			}else{
				lastHeadsetRemoved = headsets[headsets.Count-1];
				headsets[headsets.Count-1].spawnPos = EagerMaster.instance.player.transform.position;
				headsets.RemoveAt(headsets.Count-1);
				MovePlayerSafe(headsets[headsets.Count-1].spawnPos);
				sceneSequence.RemoveAt(sceneSequence.Count-1);
			}
			SetActiveScene(StringToScene(sceneName), true);
			return;
		}

		//The Scene Was Not Loaded
		if(loadCoroutine == null){
			Debug.LogError("Scene not loaded before headset used!");
			loadCoroutine = StartCoroutine( FallbackLoad(sceneName) );
		}
			
	}

	/// <summary>
	/// Replaces the top stack entry in place instead of pushing. The top headset is renamed to the
	/// new scene and the player starts at that scene's playerPos.
	/// </summary>
	public void OverwriteScene(string sceneName, bool destroyOldScene){


		if (isClearingMemory)
			return;
		
		if( loadedSceneNames.Contains(sceneName) )
		{
			string prevSceneName = activeScene.sceneName;
			activeHeadset = headsets[headsets.Count-1];
			activeHeadset.transform.parent = EagerHeadsetManager.instance.transform;
			activeHeadset.sceneName = sceneName;
			sceneSequence[sceneSequence.Count-1] = sceneName;
			MovePlayerSafe(StringToScene(sceneName).playerPos);
			activeHeadset.hasBeenUsed = true;
			activeHeadset.gameObject.SetActive(false);
			SetActiveScene(StringToScene(sceneName), true);
			// Must come after SetActiveScene, because DestroyScene refuses the active scene. The
			// top sceneSequence entry already holds the new name, so DestroyScene does not remove
			// the top headset.
			if(destroyOldScene){
				DestroyScene(prevSceneName);
			}
			return;
		}
		//The Scene Was Not Loaded
		if(loadCoroutine == null){
			Debug.LogError("Scene not loaded before headset used!");
			loadCoroutine = StartCoroutine( FallbackLoad(sceneName) );
		}
	}

 	/// <summary>
 	/// The old scene is disabled and told it was unloaded only when disableOldScene is true. The
 	/// new scene is enabled and made Unity's active scene by name, and its per-scene settings are
 	/// copied into the manipulator, camera and headset UI.
 	/// </summary>
 	public void SetActiveScene(EagerScene sceneIn, bool disableOldScene = true)
	{
		EagerScene sceneFrom = activeScene;
		if (activeScene != null && disableOldScene)
		{
			activeScene.gameObject.SetActive(false);
			activeScene.OnSceneUnloaded();
		}
		activeScene = sceneIn;
		SceneManager.SetActiveScene(SceneManager.GetSceneByName(activeScene.sceneName));
		activeScene.gameObject.SetActive(true);
		activeScene.StartSceneBehavior();
		Teleporter.CancelDisableTeleport();
		//Set sustained performance mode
		GvrSettings.SustainedPerformanceMode = activeScene.sustainedPerformanceMode;
		//Set grab length
		Manipulator.instance.grabMaxLength = activeScene.sceneMaxGrabDistance;
		Manipulator.instance.sceneCanVacuum = activeScene.sceneCanUseVacuum;
		Manipulator.instance.vacMaxLength = activeScene.sceneMaxVacDistance;
		Manipulator.instance.scaleCursor = activeScene.useCursorScalar;
		Manipulator.instance.scaleCoefficient = activeScene.cursorScalar;
		HeadsetRemovalUIManager.instance.currentFisheyeScalar = activeScene.fisheyeScalar;
		EagerHeadsetManager.instance.farClipPlane.SetActive( activeScene.useFarClipPlane );
		EagerMaster.instance.mainCamera.farClipPlane = activeScene.farClipDistance;
		//Oftentimes visual clutter is bad in a scene we have just removed the headset in, so we must show an invisible wall a few units ahead.
		EagerHeadsetManager.instance.farClipPlane.transform.localPosition = Vector3.forward * Mathf.Abs(activeScene.farClipDistance - 2);
		if (OnSceneActivated != null)
			OnSceneActivated(activeScene, sceneFrom);
	}

	/// <summary>
	/// Cancels any running teleport before setting the position, then re-aligns the pause menu's
	/// head sphere.
	/// </summary>
	void MovePlayerSafe(Vector3 startPosition)
	{
		Teleporter.instance.StopTeleport();
		EagerMaster.instance.player.transform.position = startPosition;
		pauseMenu.RepositionHeadSphere();
	}

	/// <summary>
	/// Does anything only for the backstage level, and only when it is loaded. The current scene
	/// stays enabled and is moved onto one of backstage's job globes, and the player is shifted by
	/// the same offset. Example: scene at (0,0,0), globe at (10,0,0), player at (1,0,0) gives
	/// displacement (-10,0,0), so the player moves to (11,0,0) and stays 1 unit from the scene
	/// origin.
	/// </summary>
	public void MergeScene(string sceneName){
		if( sceneName == backstageLevel && loadedSceneNames.Contains(sceneName) ){
			if(headsets.Count>0){
				headsets[headsets.Count - 1].spawnPos = EagerMaster.instance.player.transform.position;
			}
			if(PersistentDataManager.GetJobState()==VVR_HUB.JobStates.LOOP){
				// In the LOOP job state a random globe index replaces the scene's stored one.
				activeScene.backstageSpawnPos = Random.Range(0,Backstage.instance.jobGlobes.Length-1);
				Debug.Log("Randomize Globe Spawn");
			}

			// The top entry is renamed to backstage rather than pushed, so no new headset is
			// added.
			headsets[headsets.Count-1].sceneName = backstageLevel;
			sceneSequence[sceneSequence.Count-1] = backstageLevel;
			activeScene.playerPos = EagerMaster.instance.player.transform.position;
			activeScene.GetComponentInChildren<GVR.Gfx.EnvironmentProperties>().gameObject.SetActive(false);
			Backstage.instance.isLoadingFromJob = true;
			Backstage.instance.jobLoadIndex = activeScene.backstageSpawnPos;
			playerDisplacement = activeScene.transform.position - Backstage.instance.jobGlobes[activeScene.backstageSpawnPos].transform.position;
			MovePlayerSafe( EagerMaster.instance.player.transform.position - playerDisplacement );
			oldScene = activeScene;
			// disableOldScene false keeps the merged scene visible inside backstage.
			SetActiveScene(loadedScenes[loadedSceneNames.IndexOf(sceneName)], false);
			oldScene.transform.parent = Backstage.instance.transform;
			oldScene.transform.position = Backstage.instance.jobGlobes[oldScene.backstageSpawnPos].transform.position;
			return;
		}
   	}

	/// <summary>
	/// Refuses the active scene and scenes that are not loaded. Removes every sceneSequence entry
	/// with this name together with the headset at the same index, which relies on the two stacks
	/// staying aligned.
	/// </summary>
	public void DestroyScene(string sceneName)
	{
		if ((activeScene != null && activeScene.sceneName == sceneName) || !SceneIsLoaded(sceneName))
			return;

		removeIndex = loadedSceneNames.IndexOf(sceneName);
		if (loadedScenes [removeIndex] != null)
			Destroy(loadedScenes [removeIndex].gameObject);
		SceneManager.UnloadScene(SceneManager.GetSceneByName(sceneName));
		loadedScenes.RemoveAt(removeIndex);
		loadedSceneNames.RemoveAt(removeIndex);
		while(sceneSequence.IndexOf (sceneName)!=-1){
			int sceneSeqIndex = sceneSequence.IndexOf(sceneName);
			sceneSequence.RemoveAt(sceneSeqIndex);
			headsets.RemoveAt(sceneSeqIndex);
		}
		unloadedScenes.Add (sceneName);
	}

	/// <summary>
	/// The player must be in the protected scene, which DestroyScene would refuse anyway. The loop
	/// runs backwards because each DestroyScene call shrinks loadedSceneNames. VVR_PAUSE and admin
	/// scenes are always kept.
	/// </summary>
	public void DestroyAllScenesExcept(string protectedSceneName){
		if (activeScene.sceneName != protectedSceneName) {
			Debug.LogError("Player needs to be in the scene they don't want to destroy");
			return;
		}
		for (int i = loadedSceneNames.Count-1; i >= 0; i--) {
			if (loadedSceneNames [i] != protectedSceneName && loadedSceneNames [i] != "VVR_PAUSE" && StringToScene(loadedSceneNames [i]) != null && !StringToScene(loadedSceneNames [i]).adminScene )
				DestroyScene (loadedSceneNames [i]);
		}
	}
	Coroutine cleanUpCoroutine;
	/// <summary>
	/// Only one cleanup runs at a time; isClearingMemory blocks new loads and scene changes until
	/// it finishes.
	/// </summary>
	public void CleanUpAssets()
	{
		if (cleanUpCoroutine == null)
		{
			cleanUpCoroutine = StartCoroutine(AsyncDeleteScene());
			isClearingMemory = true;
		}
	}

	IEnumerator AsyncDeleteScene()
	{
		// Waits for queued and fallback loads to finish, since LoadQueue would refuse new ones
		// during the cleanup.
		while (loadCoroutine != null || loadQueueRef != null)
			yield return null;
		
		Debug.Log("EagerScenes: Started UnloadUnusedAssets");
		yield return null;
		aoDelete = Resources.UnloadUnusedAssets ();
		bool doneLoading = false;
		while (!doneLoading) {
			if (aoDelete.isDone) {
				doneLoading = true;
				unloadedScenes = new List<string>();
				Debug.Log("EagerScenes: Completed UnloadUnusedAssets");
			}
			yield return null;
		}
		isClearingMemory = false;
		cleanUpCoroutine = null;

	}
	Coroutine pauseThread;

	#pragma warning disable
	/// <summary>
	/// pauseThread guards both pause and unpause, so the two sequences never overlap. If VVR_PAUSE
	/// is not loaded, nothing changes.
	/// </summary>
	public void GoToPauseScene()
	{
		if(pauseThread == null){
			pauseThread = StartCoroutine( pauseSequence() );
		}
	}

	IEnumerator pauseSequence()
	{
		EagerScene pauseScene = StringToScene("VVR_PAUSE");
		if(pauseScene!=null){
			EagerMaster.instance.ToggleManipulator(false);
			yield return pauseMenu.AnimateEyes(false);
			// The stacks are left untouched, so unpausing returns to the top sceneSequence entry.
			SetActiveScene(pauseScene);
			pauseMenu.RepositionHeadSphere();
			yield return new WaitForSeconds(0.1f);
			pauseMenu.AnimateEyes(true);
		}
		pauseThread = null;
	} 
	#pragma warning restore

	public void LeavePauseScene()
	{
		if(pauseThread == null){
			pauseThread = StartCoroutine( unPauseSequence() );
		}
	}

	IEnumerator unPauseSequence()
	{
		yield return pauseMenu.AnimateEyes(false);
		SetActiveScene(StringToScene(sceneSequence[sceneSequence.Count-1]));
		pauseMenu.RepositionHeadSphere();
		yield return new WaitForSeconds(0.25f);
		yield return pauseMenu.AnimateEyes(true);
		EagerMaster.instance.ToggleManipulator(true);
		pauseThread = null;
	} 

	public string GetSceneUnderCurrent()
	{
		// Returns the second-to-last entry. Example: [hub, backstage] gives hub; a single entry
		// gives "ROOT".
		lastSceneIndex = sceneSequence.Count-2;
		if(	lastSceneIndex < 0){
			return "ROOT";
		}else{
			return sceneSequence[lastSceneIndex];
		}
	}

	//STATIC FUNCTIONS TO USE
	public static bool SceneIsLoaded(string levelName)
	{
		// Scenes still parked in loadedScenesSuppressed do not count as loaded.
		return instance.loadedSceneNames.Contains(levelName);
	}


	public static EagerScene StringToScene(string sceneName)
	{
		// Returns null for names not adopted yet.
		if( SceneIsLoaded(sceneName) ){
			return instance.loadedScenes[ instance.loadedSceneNames.IndexOf(sceneName) ];
		}else{
			return null;
		}
	}

	Coroutine removeHeadsetsCoroutine;


	public void TakeOffAllHeadsets()
	{
		if (removeHeadsetsCoroutine == null)
			removeHeadsetsCoroutine = StartCoroutine(BootToRoot());
		
	}

	/// <summary>
	/// Locks headset removal and the player, then removes one headset every 0.5 s until the scene
	/// below the top is ROOT or an admin scene. Afterwards it restores the locks.
	/// </summary>
	IEnumerator BootToRoot()
	{
		EagerHeadsetManager.SetCanRemoveHeadset(false);
		EagerHeadsetManager.SetLockPlayerInScene(true);
		EagerMaster.instance.playerUnderAttack = true;

		while (GetSceneUnderCurrent() != "ROOT" && !StringToScene(GetSceneUnderCurrent()).adminScene) {
			EagerHeadsetManager.instance.RemoveHeadset(false);
			yield return bootingTime;
		}

		EagerHeadsetManager.SetCanRemoveHeadset(true);
		EagerHeadsetManager.SetLockPlayerInScene(false);
		EagerMaster.instance.playerUnderAttack = false;
		removeHeadsetsCoroutine = null;
		yield return null;
	}

	/// <summary>
	/// The headset is created inactive under the headset manager but not added to headsets; callers
	/// push or insert it themselves.
	/// </summary>
	public Headset CreateNewHeadset(string sceneName){
		newHeadset = GameObject.Instantiate(headsetPrefab, EagerHeadsetManager.instance.transform);
		newHeadset.name = sceneName + " Headset";
		newHeadset.SetActive(false);
		newHeadset.GetComponent<Headset>().sceneName = sceneName;
		return newHeadset.GetComponent<Headset>();
	}

	GameObject newHeadset;

	public void AddHeadsetAtIndex(Headset newHeadset, int headsetIndex, bool forceAboveAdmin = true)
	{

		// Example: with headsets [admin, admin, hub] an index of 0 becomes 2, so the new headset
		// lands above the admin ones.
		while (forceAboveAdmin && StringToScene( headsets[headsetIndex].sceneName ).adminScene){
			headsetIndex++;
		}

		headsets.Insert(headsetIndex, newHeadset);
		// Inserting the name at the same index keeps sceneSequence aligned with headsets; index 0
		// also becomes the base headset.
		sceneSequence.Insert(headsetIndex, newHeadset.sceneName);
		if(headsetIndex==0)
			baseHeadset = newHeadset;
	}

	/// <summary>
	/// Working values shared by MergeScene and DestroyScene.
	/// </summary>
	Vector3 playerDisplacement;
	EagerScene oldScene;
	List<EagerScene> newScenes;
	EagerScene newSceneObject;
	int removeIndex;
}
