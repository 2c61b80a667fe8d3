/*
 * Runs the hub scene as a singleton scene manager that sequences the character's scripted lines,
 * hands the player a headset for the next job scene and reacts when the player comes back from a
 * job. On first activation it reads the saved hub and job state, then starts either the intro
 * coroutine or the job-giving coroutine. Each later activation chooses between interrupting an
 * unfinished job and finishing a completed one; finishing resets props, destroys the other scenes,
 * plays a follow-up, advances the persisted job state and loops back to giving a job. Union and
 * vacuum interruptions darken the room, pause the main coroutine threads and resume them once
 * their condition is met. Shared flags such as hasStartedJob, chazComments and unionInterrupting
 * gate which reactions may start, and Update refreshes the countdown and session clocks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Edelweiss.Coroutine;

/// <summary>
/// Outside code can reach this object through instance, call the public Comment* methods when the
/// player touches hub props, and set ignoreNextReentry or the job visit flags; everything else runs
/// from scene activation and the coroutines started there.
/// </summary>
public class VVR_HUB : SceneBehaviorManager
{
	/// <summary>
	/// Set in Awake; a second VVR_HUB in the scene throws there instead of replacing this
	/// reference.
	/// </summary>
	public static VVR_HUB instance;

	/// <summary>
	/// Intro lasts only until the intro coroutine persists HubGiveJobs; after that, each first
	/// activation goes straight to GiveNextJob.
	/// </summary>
	public enum HubStates {Intro, HubGiveJobs};
	private HubStates hubState;

    /// <summary>
    /// Order matters: each value's integer indexes jobNames, and FinishJobCoroutine advances by
    /// adding one, stopping at LOOP, whose value is 7.
    /// </summary>
    public enum JobStates {Garden, Sunset, Tumbleweed1, Union2Vacuum, ButterSnack, GardenNight, Tumbleweed2, LOOP};
    private JobStates jobState;
	/// <summary>
	/// Scene names in the same order as JobStates; there must be exactly one entry per enum value,
	/// or jobNames[(int)jobState] falls out of range.
	/// </summary>
	private string[] jobNames = {"VVR_LVL_JOBGARDEN", "VVR_LVL_JOBSUNSET", 
		"VVR_LVL_JOBTUMBLEWEED_ONE", "VVR_LVL_VACUUM", "VVR_LVL_JOBSNACK", "VVR_LVL_JOBGARDEN_NIGHT", "VVR_LVL_JOBTUMBLEWEED_TWO", "VVR_LVL_JOBENDLESSDESIRE"};

    [SerializeField] private HubScriptableObject hubContent;

    /// <summary>
    /// The headset the character presents for the next job; when the player returns mid-job,
    /// GiveJobCoroutine swaps this for the headset last removed.
    /// </summary>
    [SerializeField] [Header("References:")]
    private GameObject jobHeadset;
    [SerializeField]
	private VVRDialogueSource chazDialogueSource;
    [SerializeField]
	private ChazController chazControl;
    [SerializeField]
	private GameObject nervousEyeShaker, searchingUI, plant, fish, chaz;
    [SerializeField]
	private List<GameObject> balloons;
    [SerializeField]
	private ObjectButton saveButton;
    [SerializeField]
	private GvrAudioSource spawnObjSound;
    [SerializeField]
	private AudioLoop introMusic;
    [SerializeField]
	private GameObject HRHeadsetUnlockedParent, HRHeadsetLockedParent, HRHeadsetPet, HRCage;
    [SerializeField]
    private GvrAudioSource sceneAudio;

    /// <summary>
    /// Two lighting setups that LightsOnCoroutine and LightsOffCoroutine swap between; lightSun and
    /// lightUnion are the single point light each setup receives.
    /// </summary>
    [Header("Environments:")]
	public GVR.Gfx.EnvironmentProperties lightEnvironment;
	public GVR.Gfx.EnvironmentProperties darkEnvironment;
	public MaterialUpdateController lightMaterialProperties;
	public MaterialUpdateController darkMaterialProperties;
	public VVR_Point lightSun;
	public VVR_Point lightUnion;

    /// <summary>
    /// Written by UpdateText every frame once a second has accumulated, and by GiveJobCoroutine
    /// when switching between SEARCHING and NEXT JOB.
    /// </summary>
    [Header("Activitude Main Panel:")]
    public TextMesh sessionTimerText;	
	public TextMesh nextJobText, ratingText, supervisorText, worldTimeText, searchingText;
	public AudioEvent clockTic, chime;

    [SerializeField]
    [Header("Review Panel:")]
    private JobReviewBrowsingInterface reviewScript;
	public JobReviewScriptableObject plantReview, fishReview;
	
	[SerializeField]
	[Header("Settings Panel:")]
	private ObjectButton resetButton;
	[SerializeField]
	private ObjectButton lightsButton;
	
	[Header("Stapler/Headset:")]
	public AudioClip unionMessage;
	[Header("Stapler/Headset:")]
	public AudioClip vacuumMessage;
    public HubPhone phoneSound;
    [SerializeField]
    private UnionStapler u2Stapler;
    [SerializeField]
    private UnionStapler u3Stapler;
	public AudioClip lightSwitch;
	public AudioClip vacuumWarning;
	public GameObject table;
	public UnionStapler unionStapler;
	public Vector3 staplerSpawnPoint;
	
	[Header("Spawn Props")]
	public Transform spawnPoint;
	public GameObject pot;
	public GameObject hat, mug, lunchbox, croquet, beachball;
	public AudioLoop radio;
	
	[Header("Blocking")]
	public Transform behindAestheticObject;
	public Transform leftOfObjects;
	public Transform tooClose;	
	public Transform backToOne;
	public Transform chazCorner;
	
	/// <summary>
	/// Once true, GiveJobCoroutine skips the welcome line; the intro sets it, and so do the
	/// resumed-job, union and welcome paths of GiveJobCoroutine.
	/// </summary>
	private bool hasLoggedIntoHub = false;
	/// <summary>
	/// The first interrupt of a job visit plays the job's own line and sets this; later interrupts
	/// use generic lines or the whistle until ResetHubVariables clears it.
	/// </summary>
	private bool hasInterrupted = false;
	/// <summary>
	/// True while a union or vacuum interruption owns the lights and the paused threads;
	/// VacuumInterruptStapler will not start another one while it is set.
	/// </summary>
	private bool unionInterrupting = false;
	/// <summary>
	/// Gate for every public Comment* method; it is cleared while the character gives a job,
	/// interrupts or finishes, and set again once those lines end.
	/// </summary>
	private bool chazComments = false;
    /// <summary>
    /// Handles let the code check IsRunning before starting duplicates, stop small talk when a
    /// comment begins, and pause the job flow during interruptions.
    /// </summary>
    private SafeCoroutine unionThread, jobFollowupThread, jobInterruptThread, finishJobThread, jailFollowupThread, giveJobThread, chazRetrieveThread, commentThread, smallTalkThread;

	/// <summary>
	/// Flags describing the last job visit; OnSceneActivated reads them to choose between
	/// InterruptJob and FinishJob, and ResetHubVariables clears all of them.
	/// </summary>
	[HideInInspector]
	public bool hasStartedJob, hasCompletedJob, wasInBackstage, wasInJail, jobTimerStarted, wasInUnion, postHernandez;
	/// <summary>
	/// When true, the next OnSceneActivated only clears it, so that one return to the hub queues no
	/// pause scene and triggers no interrupt or finish.
	/// </summary>
	public bool ignoreNextReentry = false;
	
	/// <summary>
	/// Props whose transforms are recorded on first activation and restored by ObjectReset; an
	/// object listed twice throws there, because Dictionary.Add rejects a repeated key.
	/// </summary>
	[SerializeField]
	private List<GameObject> resetObjects = new List<GameObject>();
	private Dictionary<GameObject, Vector3> resetObjectsPos = new Dictionary<GameObject, Vector3>();
	private Dictionary<GameObject, Quaternion> resetObjectsRot = new Dictionary<GameObject, Quaternion>();
	
    /// <summary>
    /// Extra props dropped one at a time at spawnPoint, 0.25 s apart, near the end of the third
    /// backstage-capture follow-up.
    /// </summary>
    public List<GameObject> multiObjectSpawn = new List<GameObject>();

	/// <summary>
	/// Time.time of the last OnDisable; InterruptJob lets a new interrupt replace a still-recorded
	/// one only when more than 15 s have passed since then.
	/// </summary>
	private float lastTime;
	
	/// <summary>
	/// Iterators for the pooled small talk lines; SmallTalk removes those already marked played and
	/// rebuilds the list when it runs empty.
	/// </summary>
	private List<IEnumerator> smallTalkPool;
	
	private TutorialLevelSequence.AestheticObjects aestheticObject;
	/// <summary>
	/// Time.time when the last comment finished its wait; each Comment* method needs more than 5 s
	/// since then before it starts.
	/// </summary>
	private float lastComment;
    /// <summary>
    /// Kept in memory only, unlike the backstage interrupt index, which is persisted; it stops the
    /// same generic line from playing twice in a row.
    /// </summary>
    private int lastJobInterruptIndex;
    private int year;
    /// <summary>
    /// ticker holds UpdateText back until one second has accumulated; nextJobTimer is the countdown
    /// in seconds, and a negative value is shown as NOW.
    /// </summary>
    private float ticker, nextJobTimer;
    /// <summary>
    /// Shared by both clocks in UpdateText; after each pass seconds holds the session second, which
    /// the next pass compares against to decide when to tick.
    /// </summary>
    private int minutes, seconds;


    private void Awake() {
        if (instance != null) {
            throw new UnityException("Only one instance of VVR_Hub in a scene is allowed.");
        }
        instance = this;
    }

    /// <summary>
    /// Removes the handler that OnSceneActivated adds, so a disabled hub ignores tool switches, and
    /// stamps lastTime for the 15 s check in InterruptJob.
    /// </summary>
    private void OnDisable() {
        Manipulator.instance.OnSwitchTool -= VacuumInterruptStapler;
        lastTime = Time.time;
    }

    /// <summary>
    /// Runs once per load of the hub: it builds the small talk pool, restores persisted state and
    /// starts either the intro or the job flow, before the per-activation logic in
    /// OnSceneActivated.
    /// </summary>
    protected override void OnFirstTimeSceneActivated(){
		base.OnFirstTimeSceneActivated();
		// list for small talk
		smallTalkPool = new List<IEnumerator>(){SmallTalkBackpat(), SmallTalkBrainJuice(), SmallTalkClientQuery(), SmallTalkColor(), 
					SmallTalkNap(),SmallTalkOverthink(),SmallTalkPingPong(), SmallTalkReadyBee(), SmallTalkRealLabor(),
					SmallTalkSeas(), SmallTalkWall(), SmallTalkYourAll()};

		// Both states are read before anything starts, since the intro and job branches and later
		// jobNames lookups depend on them.
		hubState = PersistentDataManager.GetSavedHubState();
		jobState = PersistentDataManager.GetJobState();
		
		SetUpSceneObjects();

		if(hubState == HubStates.Intro) {
			HubIntro();
		} else {
			GiveNextJob();
		}

        chazControl.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default);

		// Both union staplers start hidden; UnionTwoCoroutine and UnionThreeCoroutine enable them
		// only during their interruptions.
		if(u2Stapler.isActiveAndEnabled) {
			u2Stapler.gameObject.SetActive(false);
		}
        if (u3Stapler.isActiveAndEnabled) {
            u3Stapler.gameObject.SetActive(false);
        }
        // On first load the light setup is applied without the switch sound.
        LightsOn(false);
		// Transforms are captured at first activation, so ObjectReset returns props to where the
		// scene started rather than where the player left them.
		for(int i = 0; i < resetObjects.Count; i++){
			resetObjectsPos.Add(resetObjects[i], resetObjects[i].transform.position);
			resetObjectsRot.Add(resetObjects[i], resetObjects[i].transform.rotation);
		}
	}

	/// <summary>
	/// Each activation queues the pause scene, refreshes review data, subscribes the vacuum handler
	/// and allows headset removal, then decides how to treat the last job visit.
	/// </summary>
	protected override void OnSceneActivated() {
		base.OnSceneActivated();
		
        if(!ignoreNextReentry) {
			EagerScenes.instance.LoadQueue("VVR_PAUSE");
            reviewScript.UpdateReviewData();
            Manipulator.instance.OnSwitchTool += VacuumInterruptStapler;
            EagerHeadsetManager.SetCanRemoveHeadset(true);

			// Finished archives override the job flow: GiveJobCoroutine then takes its archive
			// branch and queues the HR scene instead of a job.
			if(PersistentDataManager.GetArchiveState() == VVR_Archive.ArchiveStates.ArchivesFinished) {
				GiveNextJob();
				return;
			}
			
			// With a started job, an unfinished one gives InterruptJob. A finished one gives
			// FinishJob unless the vacuum state is set and the player was neither in jail nor in
			// the union; for example, completed with vacuum state true and both flags false
			// interrupts instead.
			if( hasStartedJob ) {
				if( !hasCompletedJob ) {
					InterruptJob();
				} else {
					// Inside this branch hasCompletedJob is already true, so the test reduces to:
					// no vacuum state, or jail, or union.
					if( (hasCompletedJob && !PersistentDataManager.GetVacuumState()) || wasInJail || wasInUnion ) {
						FinishJob();
					} else {
						InterruptJob();
					}
				}
			}
		} else {
			ignoreNextReentry = false;
		}
	}
	
	/// <summary>
	/// The world clock shows today's month and day with the shifted year appended; the escaped
	/// slashes stay literal instead of becoming the culture's date separator.
	/// </summary>
	private void SetUpSceneObjects(){
		year = System.DateTime.Now.Year + 12; // time skip 12 years into the future
        worldTimeText.text = System.DateTime.Now.ToString("MM\\/dd\\/" + year);
	}
	
	private void HubIntro() {
		GlobalCoroutineContainer.AddThread(hubIntroCoroutine(), this);
	}
	
	/// <summary>
	/// Scripted first visit that waits for each clip to end before the next step: it spawns the
	/// aesthetic object chosen earlier, shows the review panel, brings in the HR headset and cage,
	/// then hides the character and hands off to GiveNextJob.
	/// </summary>
	private IEnumerator hubIntroCoroutine() {
		// Props revealed later in the sequence start hidden, and the review panel stays inactive
		// until the character turns to it.
		HRHeadsetUnlockedParent.SetActive(false);
		HRCage.SetActive(false);
		HRHeadsetLockedParent.SetActive(false);
        reviewScript.reviewInterfaceActive = false;
        unionStapler.gameObject.SetActive(true);
		// One frame passes before the hub is recorded as the last loaded scene and the backstage
		// scene is destroyed.
		yield return null;

		PersistentDataManager.OverwriteLastLoadedScene("VVR_LVL__HUB");
		EagerScenes.instance.DestroyScene("VVR_LVL__BACKSTAGE");
		
		// The headset the player just took off, if any, goes into the character's grab.
		if(EagerScenes.instance.lastHeadsetRemoved != null){
			chazControl.GrabObject(EagerScenes.instance.lastHeadsetRemoved.gameObject);
		}
        chazControl.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Happy);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
		chazDialogueSource.PlayClip(hubContent.dialogue.iIntro);
		while(chazDialogueSource.isPlaying) {
			yield return null;
		}
		
		chazControl.EyeLookAt(plant.transform, 3.5f, ChazController.eyeColor.Happy, false);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
		// The saved choice decides both which object appears and which review is pushed at index
		// 1.
		aestheticObject = PersistentDataManager.GetAestheticObject();
		spawnObjSound.Play();
		if(aestheticObject == TutorialLevelSequence.AestheticObjects.Fish){
			fish.SetActive(true);
			chazDialogueSource.PlayClip(hubContent.dialogue.iFishLiven);
			JobReviewUtility.PushJobReview(1, fishReview.mReview);
		} else {
			plant.SetActive(true);
			chazDialogueSource.PlayClip(hubContent.dialogue.iPlantTiedTogether);
			JobReviewUtility.PushJobReview(1, plantReview.mReview);
		}
		while(chazDialogueSource.isPlaying){
			yield return null;
		}
		
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
		chazDialogueSource.PlayClip(hubContent.dialogue.iReviewIntro);
		// The panel opens 6 s into the review clip (4 s, then 2 s), while the line is still
		// playing; the loop after it waits out the rest.
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(4.0f, this);
		chazControl.EyeLookAt(reviewScript.transform, 4.0f, ChazController.eyeColor.Default, false);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.0f, this);
		reviewScript.reviewInterfaceActive = true;
		reviewScript.SelectReviewTile(0);
		while(chazDialogueSource.isPlaying){
			yield return null;
		}
		
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.0f, this);
        chazControl.EyeLookAt(reviewScript.transform, 2.0f, ChazController.eyeColor.Angry, false);
        chazDialogueSource.PlayClip(hubContent.dialogue.iReviewReaction);
		while(chazDialogueSource.isPlaying) {
			yield return null;
		}

		yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.0f, this);
		reviewScript.HideReview();

        chazControl.EyeLookAt(nervousEyeShaker.transform, 0f, ChazController.eyeColor.Thinking);
		chazDialogueSource.PlayClip(hubContent.dialogue.iApologizing);
        while(chazDialogueSource.isPlaying) {
			yield return null;
		}

        chazControl.EyeLookAt(HRHeadsetLockedParent.transform, 2f, ChazController.eyeColor.Deactivated);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(2.0f, this);
		chazControl.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default);
        chazDialogueSource.PlayClip(hubContent.dialogue.iHRIntro);
		while(chazDialogueSource.isPlaying) {
			yield return null;
		}
		
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.25f, this);
		HRHeadsetLockedParent.SetActive(true);
		// Kinematic while the cage is absent, so the pet stays in place; physics resumes once
		// HRCage is shown.
		HRHeadsetPet.GetComponent<Rigidbody>().isKinematic = true;
		spawnObjSound.Play();
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.0f, this);
		chazDialogueSource.PlayClip(hubContent.dialogue.iHRCage);
		while(chazDialogueSource.isPlaying) {
			yield return null;
		}
		HRCage.SetActive(true);
		HRHeadsetPet.GetComponent<Rigidbody>().isKinematic = false;
		spawnObjSound.Play();
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.5f, this);
		chazDialogueSource.PlayClip(hubContent.dialogue.iGetAcquainted);
		while(chazDialogueSource.isPlaying) {
			yield return null;
		}
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
		chazDialogueSource.PlayClip(hubContent.dialogue.iPartingWords);
        while (chazDialogueSource.isPlaying) {
            yield return null;
        }
        
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.25f, this);
		introMusic.Play();
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
		// Hiding the character here sends GiveJobCoroutine down its hidden-character branch: a
		// random 3 to 10 s countdown before the character reappears.
		chaz.SetActive(false);
		spawnObjSound.Play();
        // Persisting HubGiveJobs makes the next load skip this intro, and hasLoggedIntoHub true
        // skips the welcome line in the job flow.
        hubState = HubStates.HubGiveJobs;
        PersistentDataManager.OverwriteHubState(hubState);
		hasStartedJob = false;
		hasLoggedIntoHub = true;
		
		GiveNextJob();
	}
	
	/// <summary>
	/// Starts the job flow only when no job thread is running, so repeated calls during one flow
	/// are ignored; ResetHubVariables nulls the handle, so the call after a follow-up starts a
	/// fresh flow.
	/// </summary>
	private void GiveNextJob() {
		if(giveJobThread == null || !giveJobThread.IsRunning) {
			giveJobThread = GlobalCoroutineContainer.AddThread(GiveJobCoroutine(), this);
		}
	}
	
	/// <summary>
	/// Picks the hub's next step: hand off to the HR archive, resume a job already started, run the
	/// union vacuum job, or take the normal path of welcome, countdown, intro line and headset
	/// presentation.
	/// </summary>
	private IEnumerator GiveJobCoroutine() {
		Manipulator.SetCanDrop(true);

		aestheticObject = PersistentDataManager.GetAestheticObject();
		// At a backstage caught count of 2, neither object is re-enabled here; that is the count
		// whose jail follow-up lasers the object.
		if(PersistentDataManager.GetBackstageCaughtCounter() != 2){
			if(aestheticObject == TutorialLevelSequence.AestheticObjects.Fish){
				fish.SetActive(true);
			} else {
				plant.SetActive(true);
			}
		}
		
		// With archives finished, the HR headset unlocks, the HR scene is queued and the character
		// leaves, and no job is given.
		if(PersistentDataManager.GetArchiveState() == VVR_Archive.ArchiveStates.ArchivesFinished) {
			ChazStopRetrievingHeadsets();
			HRHeadsetLockedParent.SetActive(false);
			HRHeadsetUnlockedParent.SetActive(true);
			EagerScenes.instance.LoadQueue("VVR_ACTIVITUDE_HR");
			chaz.SetActive(false);
			yield break;
		}
		
		HRHeadsetLockedParent.SetActive(true);
		HRHeadsetUnlockedParent.SetActive(false);
		
		// When the player returns with a job underway, the headset they removed becomes
		// jobHeadset, and a timer of -1 makes UpdateText show NOW.
		if(hasStartedJob) {
			ChazRetrieveHeadsets();
			hasLoggedIntoHub = true;
			jobHeadset.SetActive(false);
			jobHeadset = EagerScenes.instance.lastHeadsetRemoved.gameObject;
			jobHeadset.SetActive(true);

			nextJobTimer = -1f;
			jobTimerStarted = true;
			nextJobText.text = "NOW";
			yield break;
		}
		
		// The union job has no headset handoff; UnionTwoCoroutine runs instead, and only when no
		// union thread is recorded.
		if(jobState == JobStates.Union2Vacuum){
			if(unionThread == null){
				unionThread = GlobalCoroutineContainer.AddThread(UnionTwoCoroutine(), this);
			}
			hasLoggedIntoHub = true;
			yield break;
		}
		
		// Welcome line on first arrival. Each clip for Monday to Thursday, and one shared by
		// Saturday and Sunday, plays once, keyed by its string in persistent data; on Friday, or
		// once the day's clip is used, a random login line plays.
		if(!hasLoggedIntoHub) {
			yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.5f, this);
			if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Monday && !PersistentDataManager.HasPlayedCoroutine("mondayWelcome")) {
		           chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.mondayWelcome);
                PersistentDataManager.MarkCoroutinePlayed("mondayWelcome");
			} else if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Tuesday && !PersistentDataManager.HasPlayedCoroutine("tuesdayWelcome")) {
                chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.tuesdayWelcome);
                PersistentDataManager.MarkCoroutinePlayed("tuesdayWelcome");
            } else if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Wednesday && !PersistentDataManager.HasPlayedCoroutine("wednesdayWelcome")) {
                chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.wednesdayWelcome);
                PersistentDataManager.MarkCoroutinePlayed("wednesdayWelcome");
            } else if (System.DateTime.Now.DayOfWeek == System.DayOfWeek.Thursday && !PersistentDataManager.HasPlayedCoroutine("thursdayWelcome")) {
                chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.thursdayWelcome);
                PersistentDataManager.MarkCoroutinePlayed("thursdayWelcome");
            } else if ((System.DateTime.Now.DayOfWeek == System.DayOfWeek.Saturday || System.DateTime.Now.DayOfWeek == System.DayOfWeek.Sunday) && !PersistentDataManager.HasPlayedCoroutine("weekendWelcome")) {
                chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.weekendWelcome);
                PersistentDataManager.MarkCoroutinePlayed("weekendWelcome");
            } else {
                // Random.Range with int bounds excludes the maximum, so the index runs from 0 to
                // Length - 1.
                chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.loginWelcomes[(Random.Range(0, hubContent.dialogue.loginWelcomes.Length))]);
            }
            hasLoggedIntoHub = true;
		}
		
		while(chazDialogueSource.isPlaying) {
			yield return null;
		}
		
		// The job scene starts loading here so it can finish during the countdown and intro line;
		// the loop after the intro blocks until it is loaded.
		EagerScenes.instance.LoadQueue(jobNames[(int)jobState]);
		
		searchingUI.SetActive(true);
		searchingText.text = "SEARCHING";
		
		// With the character hidden, a random 3 to 10 s countdown runs, then the character
		// reappears at backToOne's x and z with a height of 2.2.
		if(!chaz.activeInHierarchy){
			searchingUI.SetActive(false);
			searchingText.text = "NEXT JOB";
			chime.Play();
			nextJobTimer = Random.Range(3f, 10f);
			jobTimerStarted = true;
			while( nextJobTimer > 0f ) {
				nextJobTimer -= Time.deltaTime;
				yield return null;
			}
			chaz.transform.position = new Vector3(backToOne.position.x, 2.2f, backToOne.position.z);
			chaz.SetActive(true);
			spawnObjSound.Play();
			yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
		} else {
			yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.5f, this);
			
			// Small talk runs first. If a player-triggered comment starts meanwhile, small talk is
			// stopped so the two do not overlap, and the flow then waits for the comment to end.
			SmallTalk();
			chazComments = true;
			while(smallTalkThread != null && smallTalkThread.IsRunning) {
				if(commentThread != null && commentThread.IsRunning) {
					smallTalkThread.Stop();
					break;
				} 
				yield return null;
			}
			while (commentThread != null && commentThread.IsRunning) {
			    yield return null;
			}
	
			chazComments = false;
	
			chazControl.EyeLookAt(nextJobText.transform, 0f, ChazController.eyeColor.Default, false);
			searchingUI.SetActive(false);
			searchingText.text = "NEXT JOB";
			chime.Play();
	
			// Fixed 5.5 s countdown; UpdateText floors it, so the panel first reads 0:05.
			nextJobTimer = 5.5f;
			jobTimerStarted = true;
			// This loop yields before subtracting, while the branch above subtracts first; both
			// end on the first frame the timer is at or below zero.
			while( nextJobTimer > 0f ) {
				yield return null;
				nextJobTimer -= Time.deltaTime;
			}
		}
		
		chazControl.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default);
		chazControl.WalkTowards(Camera.main.transform.position, 1f);
		
		// Each job has its own intro line, and LOOP draws one of several clips at random with the
		// same exclusive upper bound.
		switch(jobState) {
			case (JobStates.Garden):
				chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.gardenOneIntro);
				break;
			case (JobStates.Sunset):
				chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.sunsetIntro);
				break;
			case (JobStates.Tumbleweed1):
				chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.tumbleOneIntro);
				break;
			case (JobStates.Union2Vacuum):
				break;
			case (JobStates.ButterSnack):
				chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.butterTwoIntroEnd);
				break;
			case (JobStates.GardenNight):
				chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.gardenTwoIntro);
				break;
			case (JobStates.Tumbleweed2):
				chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.tumbleTwoIntro);
				break;
			case (JobStates.LOOP):
				chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.endlessDesireIntro[Random.Range(0, hubContent.dialogue.endlessDesireIntro.Length)]);
				break;
		}
		Debug.Log("<color=blue>Job Ready</color>");
		// The headset is armed only once its scene reports loaded, plus one more second.
		while(!EagerScenes.SceneIsLoaded(jobNames[(int)jobState])) {
			yield return null;
		}

		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);

        // Arming writes the scene name into the headset, activates it and makes it grabbable, then
        // the character presents it; ChazRetrieveHeadsets takes it back if the player leaves it
        // alone for 5 s.
        jobHeadset.GetComponent<Headset>().sceneName = jobNames[(int)jobState];
        jobHeadset.GetComponent<Headset>().isActivated = true;
        jobHeadset.GetComponent<ObjectBase>().ungrabbable = false;

		chazControl.PresentObject(jobHeadset);
		ChazRetrieveHeadsets();
		
		while(chazDialogueSource.isPlaying) {
			yield return null;
		}
		
		// Comments come back on only after the job intro line has ended.
		chazComments = true;
	}
	
	/// <summary>
	/// Picks a random unplayed line. A pick that is already marked played is removed and the method
	/// recurses; when the list is empty, played marks are cleared and all twelve lines are rebuilt.
	/// The started line is marked played straight away.
	/// </summary>
	private void SmallTalk() {
		if(smallTalkPool == null || smallTalkPool.Count <= 0){
			PersistentDataManager.ClearCoroutines();
			smallTalkPool = new List<IEnumerator>{SmallTalkBackpat(), SmallTalkBrainJuice(), SmallTalkClientQuery(), SmallTalkColor(), 
					SmallTalkNap(),SmallTalkOverthink(),SmallTalkPingPong(), SmallTalkReadyBee(), SmallTalkRealLabor(),
					SmallTalkSeas(), SmallTalkWall(), SmallTalkYourAll()}; 
		}
		IEnumerator coroutine = smallTalkPool[Random.Range(0, smallTalkPool.Count)];
		if(PersistentDataManager.HasPlayedCoroutine(coroutine)){
			smallTalkPool.Remove(coroutine);
			SmallTalk();
		} else {
			smallTalkThread = GlobalCoroutineContainer.AddThread(coroutine, this);
	        PersistentDataManager.MarkCoroutinePlayed(coroutine);
		}
	}
	
	private IEnumerator SmallTalkBasic(){
		chazControl.WalkTo(chazCorner.position);
		chazControl.EyeLookAt(chazCorner, 8f, ChazController.eyeColor.Thinking, true);
		
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(10f, this);
	}
	
	/// <summary>
	/// Each pooled routine moves and aims the character, plays one clip and clears smallTalkThread
	/// itself, which ends GiveJobCoroutine's wait loop.
	/// </summary>
	private IEnumerator SmallTalkBackpat(){
		chazControl.WalkTo(backToOne.position);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(3f, this);
		chazDialogueSource.PlayClip(hubContent.dialogue.backpat);
		chazControl.WalkTowards(Camera.main.transform.position, 1f);
		chazControl.EyeLookAt(Camera.main.transform, 5.5f, ChazController.eyeColor.Happy, true);
		while(chazDialogueSource.isPlaying){
			yield return null;
		}
		smallTalkThread = null;
		yield return null;
	}
	private IEnumerator SmallTalkBrainJuice(){
		chazControl.WalkTo(backToOne.position);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(3f, this);
		chazDialogueSource.PlayClip(hubContent.dialogue.brainJuice);
		chazControl.EyeLookAt(Camera.main.transform, 3f, ChazController.eyeColor.Happy, true);
		chazControl.EyeLookAt(Camera.main.transform, 6f, ChazController.eyeColor.Happy, false);
		while(chazDialogueSource.isPlaying){
			yield return null;
		}
		// Twenty straightening steps 0.2 s apart, about 4 s after the line ends.
		for(int i = 0; i < 20; i++){
			chazControl.ReStraighten();
			yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.2f, this);
		}
		smallTalkThread = null;
		yield return null;
	}
	/// <summary>
	/// This routine clears smallTalkThread 1 s after starting its clip, so the job flow can move on
	/// while the line may still be playing.
	/// </summary>
	private IEnumerator SmallTalkClientQuery(){
		chazControl.WalkTo(behindAestheticObject.position);
		chazControl.EyeLookAt(nextJobText.transform, 0f, ChazController.eyeColor.Default, true);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(5f, this);
		chazControl.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
		chazDialogueSource.PlayClip(hubContent.dialogue.clientQuery);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);
		smallTalkThread = null;
		yield return null;
	}
	private IEnumerator SmallTalkColor(){
		chazControl.WalkTowards(chazCorner.position, 2f);
		chazControl.EyeLookAt(nervousEyeShaker.transform, 5f, ChazController.eyeColor.Thinking, true);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(2f, this);
		chazDialogueSource.PlayClip(hubContent.dialogue.color);
		while(chazDialogueSource.isPlaying){
			yield return null;
		}
		smallTalkThread = null;
		yield return null;
	}
	/// <summary>
	/// Not in the pool; InterruptJobCoroutine runs it as the extra draw beyond the backstage
	/// interrupt lines.
	/// </summary>
	private IEnumerator SmallTalkEyes(){
		chazDialogueSource.PlayClip(hubContent.dialogue.eyes);
		chazControl.EyeLookAt(Camera.main.transform, 2.2f, ChazController.eyeColor.Angry, true);
        chazControl.EyeLookAt(nervousEyeShaker.transform, 1f, ChazController.eyeColor.Thinking, false);
        chazControl.EyeLookAt(Camera.main.transform, 3f, ChazController.eyeColor.Angry, false);
		while(chazDialogueSource.isPlaying){
			yield return null;
		}
		smallTalkThread = null;
		yield return null;
	}
	private IEnumerator SmallTalkNap(){
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.5f, this);
		chazDialogueSource.PlayClip(hubContent.dialogue.nap);
		while(chazDialogueSource.isPlaying){
			yield return null;
        }
        chazControl.PowerDown(false, 3f);
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(3f, this);
		smallTalkThread = null;
		yield return null;
	}
	/// <summary>
	/// This routine clears smallTalkThread right after starting its clip, without waiting for it to
	/// end.
	/// </summary>
	private IEnumerator SmallTalkOverthink(){
		chazControl.WalkTo(chazCorner.position);
		chazControl.EyeLookAt(nervousEyeShaker.transform, 0f, ChazController.eyeColor.Default, true);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(9f, this);
		chazControl.WalkTowards(Camera.main.transform.position, 0.8f);
		chazDialogueSource.PlayClip(hubContent.dialogue.overthink);
		smallTalkThread = null;
		yield return null;
	}
	private IEnumerator SmallTalkPingPong(){
		chazControl.WalkTowards(Camera.main.transform.position, 1f);
		chazControl.EyeLookAt(Camera.main.transform, 3f, ChazController.eyeColor.Happy, true);
		chazDialogueSource.PlayClip(hubContent.dialogue.pingPong);
		while(chazDialogueSource.isPlaying){
			yield return null;
		}
		smallTalkThread = null;
		yield return null;
	}
	private IEnumerator SmallTalkReadyBee(){
		chazControl.WalkTo(backToOne.position);
		chazControl.EyeLookAt(nervousEyeShaker.transform, 6f, ChazController.eyeColor.Default, true);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(6f, this);
		chazDialogueSource.PlayClip(hubContent.dialogue.readyBee);
		while(chazDialogueSource.isPlaying){
			yield return null;
		}
		smallTalkThread = null;
		yield return null;
	}
	private IEnumerator SmallTalkRealLabor(){
		chazControl.WalkTo(chazCorner.position);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(3f, this);
		chazDialogueSource.PlayClip(hubContent.dialogue.realLabor);
		while(chazDialogueSource.isPlaying){
			yield return null;
		}
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.5f, this);
		smallTalkThread = null;
		yield return null;
	}
	private IEnumerator SmallTalkSeas(){
                chazControl.EyeLookAt(reviewScript.transform, 1f, ChazController.eyeColor.Default, true);
        chazControl.EyeLookAt(nervousEyeShaker.transform, 3f, ChazController.eyeColor.Default, false);
		chazControl.WalkTowards(reviewScript.transform.position, -1f);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(4f, this);
		chazDialogueSource.PlayClip(hubContent.dialogue.seas);
		while(chazDialogueSource.isPlaying){
			yield return null;
		}
		smallTalkThread = null;
		yield return null;
	}
	private IEnumerator SmallTalkWall(){
		chazControl.EyeLookAt(nervousEyeShaker.transform, 3f, ChazController.eyeColor.Default, false);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(3f, this);
		chazDialogueSource.PlayClip(hubContent.dialogue.wall);
		chazControl.EyeLookAt(reviewScript.transform, 3f, ChazController.eyeColor.Default, true);
		chazControl.WalkTowards(reviewScript.transform.position, -1f);
		while(chazDialogueSource.isPlaying){
			yield return null;
		}
		smallTalkThread = null;
		yield return null;
	}
	private IEnumerator SmallTalkYourAll(){
        chazControl.EyeLookAt(reviewScript.transform, 3f, ChazController.eyeColor.Default, true);
		chazControl.WalkTowards(reviewScript.transform.position, -1f);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(3f, this);
		chazControl.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
		chazDialogueSource.PlayClip(hubContent.dialogue.yourCall);
		while(chazDialogueSource.isPlaying){
			yield return null;
		}
		smallTalkThread = null;
		yield return null;
	}
	/// <summary>
	/// Entry point for reactions to the HR cage. It starts only when comments are on, more than 5 s
	/// have passed since the last comment, no comment is running and the stored counter is below
	/// the clip count; the counter is bumped through PrejobSetHRCage as soon as the thread starts.
	/// </summary>
	public void CommentHRCage(){
		if(chazComments && Time.time - lastComment > 5f && PersistentDataManager.PrejobGetHRCage() < hubContent.dialogue.HRHeadset.Length ){
			if(commentThread == null ||!commentThread.IsRunning){
				commentThread = GlobalCoroutineContainer.AddThread(CommentHRCageCoroutine(PersistentDataManager.PrejobGetHRCage()), this);
				PersistentDataManager.PrejobSetHRCage();
			}
		}
	}
	/// <summary>
	/// Example: an 8 s clip waits 0.5 s, then 8 - 3 = 5 s, so lastComment is set 5.5 s in and the
	/// next comment may start more than 5 s after that.
	/// </summary>
	private IEnumerator CommentHRCageCoroutine(int i){
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
        chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.HRHeadset[i]);
		chazControl.EyeLookAt(HRCage.transform, 5f, ChazController.eyeColor.Default, true);
        chazControl.WalkTowards(HRCage.transform.position, 0.5f);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(hubContent.dialogue.HRHeadset[i].duration - 3f, this);
		lastComment = Time.time;
		commentThread = null;
	}
	/// <summary>
	/// Same gating as CommentHRCage, with its own stored counter and clip list.
	/// </summary>
	public void CommentChazAbuse(){
		if(chazComments && Time.time - lastComment > 5f && PersistentDataManager.PrejobGetChazAbuse() < hubContent.dialogue.chazAbuse.Length ){
			if(commentThread == null ||!commentThread.IsRunning){
				commentThread = GlobalCoroutineContainer.AddThread(CommentChazAbuseCoroutine(PersistentDataManager.PrejobGetChazAbuse()), this);
				PersistentDataManager.PrejobSetChazAbuse();
			}
		}
	}
	/// <summary>
	/// No lead-in delay here; lastComment is set 2 s before the clip ends.
	/// </summary>
	private IEnumerator CommentChazAbuseCoroutine(int i){
		chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.chazAbuse[i]);
		chazControl.WalkTowards(Camera.main.transform.position, -0.5f);
		chazControl.EyeLookAt(Camera.main.transform, 5f, ChazController.eyeColor.Angry, true);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(hubContent.dialogue.chazAbuse[i].duration - 2f, this);
		lastComment = Time.time;
		commentThread = null;
	}
	public void CommentSaveButton(){
		if(chazComments && Time.time - lastComment > 5f && PersistentDataManager.PrejobGetSaveButton() < hubContent.dialogue.saveButton.Length ){
			if(commentThread == null ||!commentThread.IsRunning){
				commentThread = GlobalCoroutineContainer.AddThread(CommentSaveButtonCoroutine(PersistentDataManager.PrejobGetSaveButton()), this);
				PersistentDataManager.PrejobSetSaveButton();
			}
		}
	}
	/// <summary>
	/// Waits 1.5 s, then the clip duration minus 1.5 s, so lastComment lands exactly at the clip's
	/// end.
	/// </summary>
	private IEnumerator CommentSaveButtonCoroutine(int i){
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.5f, this);
        chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.saveButton[i]);
		chazControl.WalkTowards(Camera.main.transform.position, 1.5f);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(hubContent.dialogue.saveButton[i].duration - 1.5f, this);
		lastComment = Time.time;
		commentThread = null;
	}
	/// <summary>
	/// One-shot reaction: instead of a counter, it asks persistent data whether this routine has
	/// played and marks it once the thread has started.
	/// </summary>
	public void CommentBalloons(){
		if(chazComments && Time.time - lastComment > 5f && !PersistentDataManager.HasPlayedCoroutine(CommentBalloonsCoroutine())){
			if(commentThread == null ||!commentThread.IsRunning){
				commentThread = GlobalCoroutineContainer.AddThread(CommentBalloonsCoroutine(), this);
                PersistentDataManager.MarkCoroutinePlayed(CommentBalloonsCoroutine());
			}
		}
	}
	private IEnumerator CommentBalloonsCoroutine(){
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
        chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.balloons);
        chazControl.WalkTowards(Manipulator.instance.grabLocation, 1f);
		// A 0.5 s lead plus duration - 2 means the cooldown starts 1.5 s before the clip ends.
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(hubContent.dialogue.balloons.duration - 2f, this);
		lastComment = Time.time;
		commentThread = null;
	}
	/// <summary>
	/// Same one-shot gating as CommentBalloons, keyed by the fishbowl routine.
	/// </summary>
	public void CommentFishbowl(){
		if(chazComments && Time.time - lastComment > 5f && !PersistentDataManager.HasPlayedCoroutine(CommentFishbowlCoroutine())){
			if(commentThread == null ||!commentThread.IsRunning){
				commentThread = GlobalCoroutineContainer.AddThread(CommentFishbowlCoroutine(), this);
                PersistentDataManager.MarkCoroutinePlayed(CommentFishbowlCoroutine());
			}
		}
	}
	private IEnumerator CommentFishbowlCoroutine(){
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
        chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.fishbowl);
		chazControl.WalkTowards(fish.transform.position, 0.5f);
		chazControl.EyeLookAt(fish.transform, 5f, ChazController.eyeColor.Default, true);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(hubContent.dialogue.fishbowl.duration - 2f, this);
		lastComment = Time.time;
		commentThread = null;
	}
	/// <summary>
	/// Same one-shot gating as CommentBalloons, keyed by the plant routine.
	/// </summary>
	public void CommentPlant(){
		if(chazComments && Time.time - lastComment > 5f && !PersistentDataManager.HasPlayedCoroutine(CommentPlantCoroutine())){
			if(commentThread == null ||!commentThread.IsRunning){
				commentThread = GlobalCoroutineContainer.AddThread(CommentPlantCoroutine(), this);
                PersistentDataManager.MarkCoroutinePlayed(CommentPlantCoroutine());
			}
		}
	}
	private IEnumerator CommentPlantCoroutine(){
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
        chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.plant);
		chazControl.WalkTowards(plant.transform.position, 0.5f);
		chazControl.EyeLookAt(plant.transform, 5f, ChazController.eyeColor.Default, true);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(hubContent.dialogue.plant.duration - 2f, this);
		lastComment = Time.time;
		commentThread = null;
	}
	/// <summary>
	/// Same one-shot gating as CommentBalloons, keyed by the stapler routine.
	/// </summary>
	public void CommentStapler(){
		if(chazComments && Time.time - lastComment > 5f && !PersistentDataManager.HasPlayedCoroutine(CommentStaplerCoroutine())){
			if(commentThread == null ||!commentThread.IsRunning){
				commentThread = GlobalCoroutineContainer.AddThread(CommentStaplerCoroutine(), this);
                PersistentDataManager.MarkCoroutinePlayed(CommentStaplerCoroutine());
			}
		}
	}
	private IEnumerator CommentStaplerCoroutine(){
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
        chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.stapler);
		chazControl.WalkTowards(Manipulator.instance.grabLocation, 1f);
		chazControl.EyeLookAt(unionStapler.transform, 9f, ChazController.eyeColor.Default, true);
        chazControl.EyeLookAt(unionStapler.transform, 2f, ChazController.eyeColor.Angry, false);
		// Waits the full clip plus 1 s after the 0.5 s lead, so lastComment lands 1.5 s after the
		// line ends.
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(hubContent.dialogue.stapler.duration + 1f, this);
		lastComment = Time.time;
		commentThread = null;
	}
	private IEnumerator CommentWait(){
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(5f, this);
		commentThread = null;
	}
	public void CommentPlushie(){
		if(chazComments && Time.time - lastComment > 5f && !PersistentDataManager.HasPlayedCoroutine(CommentPlushieCoroutine())){
			if(commentThread == null ||!commentThread.IsRunning){
				commentThread = GlobalCoroutineContainer.AddThread(CommentPlushieCoroutine(), this);
                PersistentDataManager.MarkCoroutinePlayed(CommentPlushieCoroutine());
			}
		}
	}
	/// <summary>
	/// Walks toward whatever EagerMaster reports as grabbed; 0.5 s plus duration plus 2 s puts the
	/// cooldown start 2.5 s after the clip ends.
	/// </summary>
	private IEnumerator CommentPlushieCoroutine(){
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
        chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.plushie);
		chazControl.WalkTowards(EagerMaster.instance.leashGrabbed.transform.position, 1.5f);
		chazControl.EyeLookAt(EagerMaster.instance.leashGrabbed.transform, 5f, ChazController.eyeColor.Happy, true);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(hubContent.dialogue.plushie.duration + 2f, this);
		lastComment = Time.time;
		commentThread = null;
	}
	/// <summary>
	/// Plays the intro music together with the whistle clip, and straightens the character after
	/// each 0.75 s of playback for as long as the clip plays.
	/// </summary>
	private IEnumerator CommentWhistle(){
		introMusic.Play();
        chazDialogueSource.PlayClip(hubContent.dialogue.whistle);
		float t = 0f;
		while(chazDialogueSource.isPlaying){
			t += Time.deltaTime;
			if(t > 0.75){
				chazControl.ReStraighten();
				t = 0f;
			}
			yield return null;
		}
		yield return null;
	}
	
	/// <summary>
	/// Bound to the A key in Update: stops walking and sets the root's x and z to backToOne's minus
	/// the head's current world x and z, keeping the root's height.
	/// </summary>
	private void ChazReset(){
        chazControl.StopWalking();
		chaz.transform.position = new Vector3(backToOne.position.x - chazControl.head.transform.position.x, 
											chaz.transform.position.y, 
											backToOne.position.z - chazControl.head.transform.position.z);
	}
	
	/// <summary>
	/// Restores each recorded prop and zeroes its Rigidbody velocities, so a prop thrown before the
	/// reset does not keep moving from its restored spot; an object without a recorded entry keeps
	/// its transform.
	/// </summary>
	private void ObjectReset() {
		for(int i = 0; i < resetObjects.Count; i++){
			if(resetObjectsPos.ContainsKey(resetObjects[i])){
				resetObjects[i].transform.position = resetObjectsPos[resetObjects[i]];
			}
			if(resetObjectsRot.ContainsKey(resetObjects[i])){
				resetObjects[i].transform.rotation = resetObjectsRot[resetObjects[i]];
			}
			Rigidbody rb = resetObjects[i].GetComponent<Rigidbody>();
			if(rb != null){
				rb.velocity = Vector3.zero;
				rb.angularVelocity = Vector3.zero;
			}
		}
	}
	
	/// <summary>
	/// Clears everything tied to one job visit. Nulling giveJobThread keeps the running check in
	/// GiveNextJob from blocking the call that follows.
	/// </summary>
	private void ResetHubVariables() {
		hasCompletedJob = false;
		hasStartedJob = false;
		wasInBackstage = false;
		wasInUnion = false;
		hasInterrupted = false;
		jobTimerStarted = false;
		wasInJail = false;
		postHernandez = false;
		chazComments = false;
		jobInterruptThread = null;
		giveJobThread = null;
	}
	
	private void FinishJob() {
		finishJobThread = GlobalCoroutineContainer.AddThread(FinishJobCoroutine(), this);
	}
	
	/// <summary>
	/// Wraps up a completed job: props and the headset are reset, every other scene is destroyed,
	/// the retrieval loop stops, the character takes the headset back if it can, a follow-up is
	/// chosen by wasInJail, and the persisted job state advances.
	/// </summary>
	private IEnumerator FinishJobCoroutine() {
		ObjectReset();
		Debug.Log("<color=blue>Job Completed</color>");
		EagerScenes.instance.DestroyAllScenesExcept("VVR_LVL__HUB");
		jobHeadset.GetComponent<Headset>().ResetHeadset();
        jobHeadset.GetComponent<Headset>().ResetPosition();
        jobHeadset.GetComponent<Headset>().isActivated = false;
        jobHeadset.GetComponent<ObjectBase>().ungrabbable = true;
		
		if(chazRetrieveThread != null && chazRetrieveThread.IsRunning){
			chazRetrieveThread.Stop();
		}
		
		// The character grabs the headset only when powered up and the headset is active in the
		// scene.
		if(chazControl.poweredUp && jobHeadset != null && jobHeadset.activeInHierarchy){
			chazControl.GrabObject(jobHeadset);
		}
        
        chazControl.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default);
		
		PersistentDataManager.OverwriteLastLoadedScene("VVR_LVL__HUB");
		
		// Comments stay off until a follow-up or the next job flow turns them back on.
		chazComments = false;
		if(wasInJail) {
			JailFollowup();
		} else {
			JobFollowup();
		}
		
		yield return null;
		
		// Advance capped at LOOP: Tumbleweed2 (6) becomes LOOP (7), while LOOP gives 7 + 1 = 8,
		// fails the test and repeats.
		if((int)PersistentDataManager.GetJobState() + 1 <= 7) {
            PersistentDataManager.OverwriteJobState(PersistentDataManager.GetJobState() + 1);
            jobState = PersistentDataManager.GetJobState();
        }

        reviewScript.UpdateReviewData();
    }
	
	private void JobFollowup() {
		jobFollowupThread = GlobalCoroutineContainer.AddThread(JobFollowupCoroutine(), this);
	}
	
	/// <summary>
	/// Plays the outro for the finished job, then queues the jail scene, clears the visit flags and
	/// starts the next job flow.
	/// </summary>
	private IEnumerator JobFollowupCoroutine() {
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(0f, this);
		switch(jobState) {
			case (JobStates.Garden):
				chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.gardenOne);
				yield return GlobalCoroutineContainer.SafeWaitForSeconds(3f, this);
				// The pot appears 0.2 above the character's head for 7 s, then vanishes with the
				// spawn sound.
				pot.transform.position = chazControl.head.transform.position + Vector3.up * 0.2f;
				pot.SetActive(true);
				spawnObjSound.Play();
				yield return GlobalCoroutineContainer.SafeWaitForSeconds(7f, this);
				pot.SetActive(false);
				spawnObjSound.Play();
				chazControl.WalkTo(behindAestheticObject.position);
				break;
			case (JobStates.Sunset):
				chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.sunset);
				while(chazDialogueSource.isPlaying){
					yield return null;
				}
				chazControl.WalkTo(chazCorner.position);
				chazControl.EyeLookAt(chazCorner, 0f, ChazController.eyeColor.Default, true);
				break;
			case (JobStates.Tumbleweed1):
				// Tumbleweed1 has no outro line and only waits one frame.
				yield return null;
				break;
			case (JobStates.Union2Vacuum):
                chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.unionOutro);
				break;
			default:
				chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.rJobFinishedCongrats);
				break;
		}
		EagerScenes.instance.LoadQueue("VVR_LVL_JAIL");
		
		ResetHubVariables();
		GiveNextJob();
		yield return null;
	}
	
	private void JailFollowup() {
		jailFollowupThread = GlobalCoroutineContainer.AddThread(JailFollowupCoroutine(), this);
	}
	
	/// <summary>
	/// Reaction to returning from jail. With postHernandez set and the third union not done, it
	/// starts UnionThreeCoroutine, which itself resets the flags and gives the next job; when both
	/// are true, this routine ends without starting a job flow. Otherwise it branches on the stored
	/// backstage caught count and then resets and gives the next job.
	/// </summary>
	private IEnumerator JailFollowupCoroutine() {
		chazControl.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
		if(postHernandez){
			if(!PersistentDataManager.GetUnion3Completed()){
				chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.irrelevant);
				yield return GlobalCoroutineContainer.SafeWaitForSeconds(4.5f, this);
				unionThread = GlobalCoroutineContainer.AddThread(UnionThreeCoroutine(), this);
			} else {
				yield return null;
			}
		} else {
			// Count 1 warns and hides the character, count 2 lasers the aesthetic object, count 3
			// restores it and hands out a run of props, and any other count only sighs.
			switch(PersistentDataManager.GetBackstageCaughtCounter()) {
				case 1:
					chazControl.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
					chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.afterBackstageCapture);
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(5f, this);
					chazControl.EyeLookAt(nervousEyeShaker.transform, 3f, ChazController.eyeColor.Default, true);
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(11f, this);
					chazControl.EyeLookAt(Camera.main.transform, 2f, ChazController.eyeColor.Angry, true);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
                    chaz.SetActive(false);
                    spawnObjSound.Play();
                    break;
				case 2:
					chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.iWarnedYou);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					chazControl.WalkTo(behindAestheticObject.position);
					chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.seeThis);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					chazDialogueSource.PlayClip(hubContent.dialogue.aestheticLuxury);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					// Whichever aesthetic object is active is the one lasered.
					if(fish.activeInHierarchy){
						chazControl.LazerObject(fish, false);
					} else {
						chazControl.LazerObject(plant, false);
					}
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.5f, this);
					chazDialogueSource.PlayClip(hubContent.dialogue.youLikeThis);
					while(chazDialogueSource.isPlaying) {
						yield return null;
					}
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(2f, this);
					chazDialogueSource.PlayClip(hubContent.dialogue.cleanUpThatMess);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
                    chaz.SetActive(false);
                    spawnObjSound.Play();
                    break;
				case 3:
					// The object is hidden before the peace line and shown again after it, with
					// the spawn sound.
					if(aestheticObject == TutorialLevelSequence.AestheticObjects.Fish){
						fish.SetActive(false);
					} else {
						plant.SetActive(false);
					}
					chazControl.WalkTo(behindAestheticObject.position);
					chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.signOfPeace);
					while(chazDialogueSource.isPlaying) {
						yield return null;
					}
					spawnObjSound.Play();
					if(aestheticObject == TutorialLevelSequence.AestheticObjects.Fish){
						fish.SetActive(true);
					} else {
						plant.SetActive(true);
					}
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.5f, this);
					chazControl.WalkTo(leftOfObjects.position);
					chazDialogueSource.PlayClip(hubContent.dialogue.lifeWithoutBeauty);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					chazControl.WalkTo(tooClose.position);
					chazControl.EyeLookAt(Camera.main.transform, 2f, ChazController.eyeColor.Happy, true);
					chazDialogueSource.PlayClip(hubContent.dialogue.youreAGem);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					chazControl.EyeLookAt(Camera.main.transform, 2f, ChazController.eyeColor.Happy, true);
					chazDialogueSource.PlayClip(hubContent.dialogue.youreGoingToLoveIt);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					radio.gameObject.SetActive(true);
					chazControl.PresentObject(radio.gameObject);
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);
					radio.Play();
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.3f, this);
					// Fifteen straightening steps 0.3 s apart, about 4.5 s of radio before the
					// dance line.
					for(int i = 0; i < 15; i++){
						chazControl.ReStraighten();
						yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.3f, this);
					}
					chazDialogueSource.PlayClip(hubContent.dialogue.danceWithMe);
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);
					for(int i = 0; i < 3; i++){
						chazControl.ReStraighten();
						yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.3f, this);
					}
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					radio.Stop();
					chazControl.CloseStorage(0);
					chazDialogueSource.PlayClip(hubContent.dialogue.tooLoud);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					// Each prop appears at spawnPoint right after the clip that introduces it
					// ends, with a short pause before the next clip.
					hat.transform.position = spawnPoint.position;
					hat.SetActive(true);
					spawnObjSound.Play();
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(1f, this);
					chazDialogueSource.PlayClip(hubContent.dialogue.coffeeCup);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					mug.transform.position = spawnPoint.position;
					mug.SetActive(true);
					spawnObjSound.Play();
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
					chazDialogueSource.PlayClip(hubContent.dialogue.lunchBox);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					lunchbox.transform.position = spawnPoint.position;
					lunchbox.SetActive(true);
					spawnObjSound.Play();
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
					chazDialogueSource.PlayClip(hubContent.dialogue.croquetSet);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					croquet.transform.position = spawnPoint.position;
					croquet.SetActive(true);
					spawnObjSound.Play();
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
					chazDialogueSource.PlayClip(hubContent.dialogue.surprise);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					beachball.transform.position = spawnPoint.position;
					beachball.SetActive(true);
					spawnObjSound.Play();
					yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.5f, this);
					chazDialogueSource.PlayClip(hubContent.dialogue.beachballAndMore);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					for(int i = 0; i < multiObjectSpawn.Count; i++){
						multiObjectSpawn[i].transform.position = spawnPoint.position;
						multiObjectSpawn[i].SetActive(true);
						spawnObjSound.Play();
						yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.25f, this);
					}
					chazControl.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Happy, true);
					chazDialogueSource.PlayClip(hubContent.dialogue.sameSide);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
					chazDialogueSource.PlayClip(hubContent.dialogue.proudOfYou);
					while(chazDialogueSource.isPlaying){
						yield return null;
					}
                    chaz.SetActive(false);
                    spawnObjSound.Play();
                    break;
				default:
					chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.sigh);
					break;
			}
			EagerScenes.instance.LoadQueue("VVR_LVL_JAIL");
			ResetHubVariables();
			GiveNextJob();
		}
	}
	
	/// <summary>
	/// Runs in place of a headset job: the character powers down, the lights go off, the main
	/// threads pause and a ringing stapler waits until the player holds the vacuum; then the hub
	/// stapler goes into the player's hand, the lights return and the flow moves to the next job.
	/// </summary>
	private IEnumerator UnionTwoCoroutine() {
        // With admin, the vacuum is taken away first, so the wait below depends on the player
        // getting it again.
        if(PersistentDataManager.GetHasAdmin()) {
            PersistentDataManager.OverwriteHasVaccum(false);
            Manipulator.instance.hasVacuum = false;
        }

		ChazStopRetrievingHeadsets();
		unionInterrupting = true;
		// The union scene loads while the intro line plays; the lights go off only once it has
		// loaded.
		EagerScenes.instance.LoadQueue(jobNames[(int)jobState]);
		chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.unionIntro);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(6.1f, this);
		chazControl.PowerDown(true, 0f);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.5f, this);
		
		while(!EagerScenes.SceneIsLoaded(jobNames[(int)jobState])){
			yield return null;
		}
		
		LightsOff();
		// Pausing stops the job flow threads from speaking over the interruption; this thread is
		// not among those PauseAllMainThreads pauses.
		PauseAllMainThreads();
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(2f, this);
		unionStapler.gameObject.SetActive(false);
		u2Stapler.gameObject.SetActive(true);
		u2Stapler.RingStapler(unionMessage, UnionStapler.StaplerLocation.Backstage, 0f);
		
		// Polls every frame until Manipulator reports the vacuum; this wait has no timeout.
		while(!Manipulator.instance.hasVacuum){
			yield return null;
		}
		jobHeadset.SetActive(false);
		
		PersistentDataManager.OverwriteHasVaccum(true);
		phoneSound.Stop();
		u2Stapler.gameObject.SetActive(false);
		unionStapler.gameObject.SetActive(true);
		// Places the hub stapler 0.30 units in front of the camera and grabs it on the player's
		// behalf.
		unionStapler.transform.position = Camera.main.transform.position + Camera.main.transform.forward * 0.30f;
		Manipulator.instance.Grab(unionStapler.GetComponent<ObjectBase>(), unionStapler.transform.position);
		Manipulator.SetCanDrop(true);
		
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(2f, this);
		
		LightsOn(true);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(1.5f, this);
		
		ResumeAllMainThreads();
		chazControl.PowerUp(true, 0f);
		unionInterrupting = false;
		
		EagerScenes.instance.LoadQueue("VVR_LVL_JAIL");
		ResetHubVariables();
		GiveNextJob();
	}
	
	/// <summary>
	/// Started from JailFollowupCoroutine: it darkens the hub, loads the third union scene, rings
	/// its stapler and waits on the persisted completion flag before restoring the room and giving
	/// the next job.
	/// </summary>
	private IEnumerator UnionThreeCoroutine() {
		hasStartedJob = false;
		ChazStopRetrievingHeadsets();
		unionInterrupting = true;
		PauseAllMainThreads();
        chazControl.PowerDown(true, 0f);
		LightsOff();
		EagerScenes.instance.LoadQueue("VVR_LVL_UNION_THREE");
		
		while(!EagerScenes.SceneIsLoaded("VVR_LVL_UNION_THREE")){
			yield return null;
		}
		unionStapler.gameObject.gameObject.SetActive(false);
		u3Stapler.gameObject.SetActive(true);
		u3Stapler.RingStapler(unionMessage, UnionStapler.StaplerLocation.Backstage, 0f);
        
        // Marks that this union step has begun; JailFollowupCoroutine branches on it.
        postHernandez = true;
        // Polls persisted state every frame, and the hub stays dark and paused until the flag is
        // set.
        while (!PersistentDataManager.GetUnion3Completed()) {
			yield return null;
		}
		jobHeadset.SetActive(false);
        LightsOn(true);
		chazControl.PowerUp(true, 0f);
		u3Stapler.gameObject.SetActive(false);
		unionStapler.gameObject.SetActive(true);
		unionStapler.transform.position = Camera.main.transform.position + Camera.main.transform.forward * 0.30f;
		Manipulator.instance.Grab(unionStapler.GetComponent<ObjectBase>(), unionStapler.transform.position);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(3f, this);
		
		ResumeAllMainThreads();
		unionInterrupting = false;
		
		EagerScenes.instance.LoadQueue("VVR_LVL_JAIL");
		ResetHubVariables();
		GiveNextJob();
		yield return null;
	}

	/// <summary>
	/// Runs as a coroutine so the optional switch sound can play 0.4 s before the swap.
	/// </summary>
	protected void LightsOn(bool sound) {
		GlobalCoroutineContainer.AddThread(LightsOnCoroutine(sound), this);
	}
	
	private IEnumerator LightsOnCoroutine(bool sound){
        if(sound) {
            sceneAudio.clip = lightSwitch;
            sceneAudio.Play();
            yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.40f, this);
        }

		lightEnvironment.gameObject.SetActive(true);
		darkEnvironment.gameObject.SetActive(false);
		// Each setup gets exactly one point light: lightSun here, lightUnion for the dark setup.
		lightEnvironment.pointLights = new List<VVR_Point>{lightSun};
		lightEnvironment.Activate();
		lightMaterialProperties.PushMaterials();
		// The EagerScene component is pointed at the active setup, so it holds the same materials
		// and environment the room now shows.
		GetComponent<EagerScene>().defaultMaterialProperties = lightMaterialProperties;
		GetComponent<EagerScene>().mEnvironmentProperties = lightEnvironment;
		yield return null;
	}

	protected void LightsOff() {
		GlobalCoroutineContainer.AddThread(LightsOffCoroutine(), this);
	}

	private IEnumerator LightsOffCoroutine() {
        sceneAudio.clip = lightSwitch;
        sceneAudio.Play();
        yield return GlobalCoroutineContainer.SafeWaitForSeconds(0.40f, this);
        darkEnvironment.gameObject.SetActive(true);
        lightEnvironment.gameObject.SetActive(false);
        darkEnvironment.pointLights = new List<VVR_Point> {lightUnion};
        darkEnvironment.Activate();
		darkMaterialProperties.PushMaterials();
		GetComponent<EagerScene>().defaultMaterialProperties = darkMaterialProperties;
		GetComponent<EagerScene>().mEnvironmentProperties = darkEnvironment;
		yield return null;
	}
	
	/// <summary>
	/// Only the job flow threads are paused; union, comment, small talk and interrupt threads keep
	/// running, which lets the interruption coroutine that calls this carry on.
	/// </summary>
	private void PauseAllMainThreads() {
		if(jobFollowupThread != null && jobFollowupThread.IsRunning){
			jobFollowupThread.Pause();
		}
		if(finishJobThread != null && finishJobThread.IsRunning){
			finishJobThread.Pause();
		}
		if(jailFollowupThread != null && jailFollowupThread.IsRunning){
			jailFollowupThread.Pause();
		}
		if(giveJobThread != null && giveJobThread.IsRunning){
			giveJobThread.Pause();
		}
		if(chazRetrieveThread != null && chazRetrieveThread.IsRunning){
			chazRetrieveThread.Pause();
		}
	}

	/// <summary>
	/// Resumes only threads that are still paused, so one that finished or was stopped is left
	/// alone.
	/// </summary>
	private void ResumeAllMainThreads() {
		if(jobFollowupThread != null && jobFollowupThread.IsPaused){
			jobFollowupThread.Resume();
		}
		if(finishJobThread != null && finishJobThread.IsPaused){
			finishJobThread.Resume();
		}
		if(jailFollowupThread != null && jailFollowupThread.IsPaused){
			jailFollowupThread.Resume();
		}
		if(giveJobThread != null && giveJobThread.IsPaused){
			giveJobThread.Resume();
		}
		if(chazRetrieveThread != null && chazRetrieveThread.IsPaused){
			chazRetrieveThread.Resume();
		}
	}
	
	/// <summary>
	/// Handler for Manipulator's tool switch event, added on each activation and removed in
	/// OnDisable; it acts only while the vacuum message is unheard, no other interruption runs and
	/// the player lacks admin.
	/// </summary>
	private void VacuumInterruptStapler() {
		if(!PersistentDataManager.GetVacuumMessageHeard() && !unionInterrupting && !PersistentDataManager.GetHasAdmin()) {
			PauseAllMainThreads();
			GlobalCoroutineContainer.AddThread(VacuumInterruptStaplerCoroutine(), this);
		}
	}
	
	/// <summary>
	/// Same dark-room pattern as the union routines: the stapler rings at staplerSpawnPoint, and
	/// the room stays dark until the message is heard or a headset is being added; then whatever
	/// the player holds is dropped.
	/// </summary>
	private IEnumerator VacuumInterruptStaplerCoroutine() {
		ChazStopRetrievingHeadsets();
		unionInterrupting = true;
		PauseAllMainThreads();
        chazControl.PowerDown(true, 0f);
        LightsOff();
		unionStapler.gameObject.SetActive(true);
		unionStapler.transform.position = staplerSpawnPoint;
		unionStapler.RingStapler(vacuumMessage, UnionStapler.StaplerLocation.Vacuum, 0f);
		
		while(!PersistentDataManager.GetVacuumMessageHeard() && !EagerHeadsetManager.instance.isAddingHeadset) {
			yield return null;
		}
		Manipulator.instance.Drop(false);
		LightsOn(true);
		chazControl.PowerUp(true, 0f);
		yield return GlobalCoroutineContainer.SafeWaitForSeconds(3f, this);
		
		ResumeAllMainThreads();
		unionInterrupting = false;
		yield return null;
	}
	
	private void InterruptJob() {
		// A recorded interrupt thread blocks new ones unless more than 15 s have passed since the
		// hub was last disabled; the handle is cleared when an interrupt finishes and by
		// ResetHubVariables.
		if(jobInterruptThread == null || Time.time - lastTime > 15f) {
			jobInterruptThread = GlobalCoroutineContainer.AddThread(InterruptJobCoroutine(), this);
		}
	}
	
	/// <summary>
	/// Reaction when the player comes back without finishing a job: the character takes the headset
	/// back, retrieval restarts, and a line is chosen by how the player left.
	/// </summary>
	private IEnumerator InterruptJobCoroutine() {
		Debug.Log("<color=cyan>Get back to the job Bee.</color>");
		chazComments = false;
		if(jobHeadset != null && jobHeadset.activeInHierarchy){
			chazControl.GrabObject(jobHeadset, false);
		}
		ChazRetrieveHeadsets();
		if(wasInBackstage) {
			// The index runs from 0 to Length inclusive, and the extra value Length plays
			// SmallTalkEyes. Example: with four backstage lines, 0 to 3 pick a clip and 4 plays
			// the eyes routine; the draw repeats until it differs from the persisted last index.
			int i = Random.Range(0, (hubContent.dialogue.suspiciousInter.Length + 1));
			while(i == PersistentDataManager.GetLastHubInterruptIndex()){
				i = Random.Range(0, (hubContent.dialogue.suspiciousInter.Length + 1));
			}
			if(i == hubContent.dialogue.suspiciousInter.Length) {
				GlobalCoroutineContainer.AddThread(SmallTalkEyes(), this);
			} else {
				chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.suspiciousInter[i]);
			}
			PersistentDataManager.OverwriteLastHubInterruptIndex(i);
		} else if(hasInterrupted) {
			// One chance in eight: the whistle replaces the handle and the routine ends early,
			// leaving comments off and the handle set, so the next interrupt also needs the 15 s
			// rule.
			if(Random.Range(0, 8) == 0){
				jobInterruptThread = GlobalCoroutineContainer.AddThread(CommentWhistle(), this);
				yield break;
			}
			int i = Random.Range(0, (hubContent.dialogue.genericInter.Length));
			// Redraws until the line differs from the last one. The gaze is set only on redraws,
			// toward nervousEyeShaker for the last three indices, for example 7, 8 or 9 out of ten
			// lines.
			while(i == lastJobInterruptIndex){
				i = Random.Range(0, (hubContent.dialogue.genericInter.Length));
				if(i >= hubContent.dialogue.genericInter.Length-3){
					chazControl.EyeLookAt(nervousEyeShaker.transform, 0f, ChazController.eyeColor.Default, true);
				} else {
					chazControl.EyeLookAt(Camera.main.transform, 0f, ChazController.eyeColor.Default, true);
				}
			}
			chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.genericInter[i]);
			lastJobInterruptIndex = i;
		} else {
			// The first interrupt of a visit uses the job's own line; jobs without one draw a
			// generic line.
			switch(jobState) {
				case (JobStates.ButterSnack):
					chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.butterTwoInter);
					break;
				case (JobStates.Garden):
					chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.gardenOneInter);
					break;
				case (JobStates.GardenNight):
					chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.gardenTwoInter);
					break;
				case (JobStates.Sunset):
					chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.sunsetInter);
					break;
				case (JobStates.Tumbleweed1):
					chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.tumbleOneInter);
					break;
				case (JobStates.Tumbleweed2):
					chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.tumbleTwoInter);
					break;
				default:
					chazDialogueSource.ForcePlayClipOverwrite(hubContent.dialogue.genericInter[Random.Range(0, hubContent.dialogue.genericInter.Length)]);
					break;
			}
			hasInterrupted = true;
		}
		
		while(chazDialogueSource.isPlaying) {
			yield return null;
		}
		chazComments = true;
		jobInterruptThread = null;
	}
	
	/// <summary>
	/// Stores the new loop's handle, so ChazStopRetrievingHeadsets, FinishJobCoroutine and
	/// PauseAllMainThreads can reach it.
	/// </summary>
	private void ChazRetrieveHeadsets() {
		chazRetrieveThread = GlobalCoroutineContainer.AddThread(ChazRetrieveCoroutine(), this);
	}
	
	private void ChazStopRetrievingHeadsets() {
		if(chazRetrieveThread != null && chazRetrieveThread.IsRunning){
			chazRetrieveThread.Stop();
			chazRetrieveThread = null;
		}
	}

	/// <summary>
	/// Counts continuous time while the character is powered up, not presenting and the player is
	/// not holding the job headset; any break resets the count. After 5 s the character grabs the
	/// headset and the count restarts. The loop ends when the controller is disabled, or when 5 s
	/// pass while the headset is inactive, since t then stays at or above 5.
	/// </summary>
	private IEnumerator ChazRetrieveCoroutine() {
		float t = 0f;
        // Waits one frame before the first check.
        yield return null;
        while (t < 5f) {
			if(chazControl.poweredUp && !chazControl.isPresenting && EagerMaster.instance.leashGrabbed != jobHeadset.GetComponent<ObjectBase>() ) {
				t += Time.deltaTime;
				if(t >= 5f && jobHeadset != null && jobHeadset.activeInHierarchy){
					chazControl.GrabObject(jobHeadset, false);
					t = 0f;
				}
			} else {
				t = 0f;
			}
			if(!chazControl.isActiveAndEnabled){
				yield break;
			}
            yield return null;
        }
        yield return null;
	}
	
	private void Update(){
		UpdateText();

        if(Input.GetKeyDown(KeyCode.A)){
			ChazReset();
        }
    }
	
	/// <summary>
	/// Refreshes the next-job and session clocks, skipped until one second has accumulated. Only
	/// the countdown branch resets ticker, so in the idle, searching and NOW states the text
	/// updates every frame.
	/// </summary>
	private void UpdateText() {
        ticker += Time.deltaTime;
        if(ticker < 1f) {
            return;
        }

		// With no timer running, the panel shows a dashed placeholder, or nothing while the
		// searching UI is up.
		if(!jobTimerStarted && !searchingUI.activeInHierarchy){
			nextJobText.text = "- : - -";
		}
		else if (!jobTimerStarted && searchingUI.activeInHierarchy) {
			nextJobText.text = string.Empty;
		}
		else if(nextJobTimer >= 0f) {
            // seconds still holds the session second from the previous pass, so the tick plays
            // whenever the real-time second has changed.
            if(seconds != Mathf.FloorToInt(Time.realtimeSinceStartup % 60f))
                clockTic.Play();
			// Example: a nextJobTimer of 75.4 gives 1 minute and 15 seconds, shown as 1:15;
			// seconds below ten get a leading zero, so 5.5 shows as 0:05.
			minutes = Mathf.FloorToInt(nextJobTimer / 60f);
			seconds = Mathf.FloorToInt(nextJobTimer % 60f);
			if(seconds < 10){
				nextJobText.text = minutes + ":0" + seconds;
			} else {
				nextJobText.text = minutes + ":" + seconds;
			}
            ticker = 0;
		} else {
			nextJobText.text = "NOW";
		}

        // Session clock from real time since startup; for example 125.7 s shows 2:05, and minutes
        // keep counting past 59 without rolling into hours.
        minutes = Mathf.FloorToInt(Time.realtimeSinceStartup / 60f);
        seconds = Mathf.FloorToInt(Time.realtimeSinceStartup % 60f);
        if(seconds < 10) {
            sessionTimerText.text = minutes + ":0" + seconds;
        } else {
            sessionTimerText.text = minutes + ":" + seconds;
        }
    }
}
