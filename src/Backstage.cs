/*
 * Builds the backstage scene once, from persisted progress and from the fields isLoadingFromJob
 * and jobLoadIndex. On first activation it reads the saved backstage state and shows only that
 * state's object. It shows or hides the info booth and rings the stapler while its message is
 * still unheard. It then runs the Intro or JobIntrusion branch. Both branches call
 * BackstageIntrusionFromJobSetup, which lays out the job displays, globes, roost courier and
 * spotlight, then clears isLoadingFromJob.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Backstage : SceneBehaviorManager
{
    public static Backstage instance;

    #region Enums
    /// <summary>
    /// The numeric value of each state indexes backstageStateObjects, so Intro uses entry 0 and
    /// JobIntrusion uses entry 1; the array must follow this order.
    /// </summary>
    public enum BackstageStates
    {
        Intro,
        JobIntrusion
    }

    #endregion

    #region Variables

    #region Project Settings
    private BackstageStates backstageStates;
    #endregion

    [SerializeField] private GameObject infoBooth;
    [SerializeField] private GameObject[] backstageStateObjects;
    public GameObject[] jobGlobes;
    public GameObject[] randomGlobes;
    public GameObject hugeGlobeClosed;
    public GameObject jobGlobe;
    public AudioClip transitionSound;
    public AggroTimer mainSwarmAggro;

    [SerializeField] private GameObject roostCourier;
    [SerializeField] private BackstageJobDisplay[] jobDisplays;

    [SerializeField] private BackstageCourier[] couriers;

    [SerializeField] private VVR_Point spotlightScript;
    [SerializeField] private GameObject spotlight;
    [SerializeField] private Rigidbody spotlightRB;

    [Header("Union Calls")]
    public UnionStapler stapler;
    public AudioClip message;

    /// <summary>
    /// When true, jobLoadIndex picks the globe slot, courier and spotlight angle used by the next
    /// setup, and the setup resets this flag to false.
    /// </summary>
    [HideInInspector, Space]
    public bool isLoadingFromJob;
    [HideInInspector]
    public int jobLoadIndex;

    public BoidController mainSwarmController;
    #endregion

    /// <summary>
    /// Keeps a single static reference: a second Backstage that wakes while one is registered
    /// throws instead of replacing it.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            throw new UnityException("Only one instance of Backstage in a scene is allowed.");
        }

        instance = this;
    }

    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();
        // The saved state decides both which state object is shown and which setup branch runs at
        // the end of StartBackstage.
        backstageStates = PersistentDataManager.GetBackstageState();
        StartBackstage();
    }

    private void StartBackstage()
    {
        // Every state object is hidden first, so only the one matching the current state stays
        // active.
        for (int i = 0; i < backstageStateObjects.Length; i++)
        {
            backstageStateObjects[i].SetActive(false);
        }

        backstageStateObjects[(int)backstageStates].SetActive(true);

        // The archive scene is queued and the stapler rings only while the info desk is unlocked;
        // the ring repeats on each first activation until the message is marked heard.
        if (PersistentDataManager.GetInfoDeskState())
        {
            EagerScenes.instance.LoadQueue("VVR_ARCHIVE");

            infoBooth.SetActive(true);
            if (!PersistentDataManager.GetInfoMessageHeard())
            {
                stapler.RingStapler(message, UnionStapler.StaplerLocation.InfoDesk, 0f);
            }
        }
        else
        {
            infoBooth.SetActive(false);
        }

        switch (backstageStates)
        {
            case BackstageStates.Intro:
                BackstageIntro();
                break;
            case BackstageStates.JobIntrusion:
                BackstageJobIntrusion();
                break;
        }
    }

    private void BackstageIntro()
    {
        // The intro does not let the headset be removed; the layout is built before the coroutine
        // starts adjusting the swarm timers.
        EagerHeadsetManager.SetCanRemoveHeadset(false);
        BackstageIntrusionFromJobSetup();
        GlobalCoroutineContainer.AddThread(BackstageIntroCoroutine(), this);

    }

    /// <summary>
    /// Starts the swarm with shorter timers, then lengthens them once the player has walked away
    /// from the start point.
    /// </summary>
    IEnumerator BackstageIntroCoroutine()
    {
        mainSwarmAggro.failsafeTimer = 60;
        mainSwarmAggro.chaseTimer = 40;
        mainSwarmAggro.searchTimer = 20;

        // Waiting one frame lets Camera.main settle before its position is taken as the start
        // point.
        yield return null;

        Vector3 playerStartPosition = Camera.main.transform.position;
        // The squared distance is compared with 25, so the loop ends once the camera is more than
        // 5 units from where it started.
        while (Vector3.SqrMagnitude(playerStartPosition - Camera.main.transform.position) < 25)
        {
            yield return null;
        }

        // With the values set above, the timers go from 60/40/20 to 80/60/40.
        mainSwarmAggro.failsafeTimer += 20;
        mainSwarmAggro.chaseTimer += 20;
        mainSwarmAggro.searchTimer += 20;

    }

    private void BackstageJobIntrusion()
    {
        // Marks the hub as mid-job and coming from backstage; without a hub only an error is
        // logged and setup still runs.
        if (VVR_HUB.instance != null)
        {
            VVR_HUB.instance.hasStartedJob = true;
            VVR_HUB.instance.wasInBackstage = true;
        }
        else
        {
            Debug.LogError("No VVR_HUB instance, BAD");
        }

        BackstageIntrusionFromJobSetup();
        GlobalCoroutineContainer.AddThread(BackstageJobIntrusionCoroutine(), this);
    }

    IEnumerator BackstageJobIntrusionCoroutine()
    {
        yield return null;
        EagerScenes.instance.LoadQueue("VVR_BACKSTAGE_ELEVATOR");

    }

    /// <summary>
    /// Lays out the displays, globes, roost courier and spotlight. It needs jobDisplays to have at
    /// least jobGlobes.Length entries, and couriers to reach jobLoadIndex when loading from a job.
    /// </summary>
    private void BackstageIntrusionFromJobSetup()
    {
        List<int> globeIndexes = new List<int>();
        BackstageJobDisplay.ResetDisplayList();

        for (int i = 0; i < randomGlobes.Length; i++)
        {
            randomGlobes[i].SetActive(false);
        }

        if (isLoadingFromJob)
        {
            // The last globe slot is the huge globe. Returning from any other slot closes the huge
            // globe and moves the job globe to that slot, 0.05 units lower. Returning from the
            // last slot marks it as Error and hides both globes.
            if (jobLoadIndex != jobGlobes.Length - 1)
            {
                jobDisplays[jobGlobes.Length - 1].SetupDisplay(BackstageJobDisplay.DisplayState.InUse);
                jobGlobe.transform.position = jobGlobes[jobLoadIndex].transform.position - Vector3.up * 0.05f;
                hugeGlobeClosed.SetActive(true);
            }
            else
            {
                jobDisplays[jobGlobes.Length - 1].SetupDisplay(BackstageJobDisplay.DisplayState.Error);
                hugeGlobeClosed.SetActive(false);
                jobGlobe.SetActive(false);
            }
        }
        else
        {
            jobDisplays[jobGlobes.Length - 1].SetupDisplay(BackstageJobDisplay.DisplayState.InUse);
            jobGlobe.SetActive(false);
            hugeGlobeClosed.SetActive(true);
            // 100 is outside every slot index, so the loop below finds no Error slot and fills
            // every regular slot with a random globe.
            jobLoadIndex = 100;
        }

        // The last slot is excluded here because the huge globe's display was set above.
        for (int i = 0; i < jobGlobes.Length - 1; i++)
        {
            if (i == jobLoadIndex)
            {
                jobDisplays[i].SetupDisplay(BackstageJobDisplay.DisplayState.Error);
            }
            else
            {
                // The retry loop picks indexes without repeats, so randomGlobes needs at least one
                // entry per filled slot or the loop cannot finish.
                int globeID = Random.Range(0, randomGlobes.Length);

                while (globeIndexes.Contains(globeID))
                {
                    globeID = Random.Range(0, randomGlobes.Length);
                }

                globeIndexes.Add(globeID);

                randomGlobes[globeID].SetActive(true);

                // The globe's object name decides the display: names containing "InUse" show
                // InUse. Any other globe shows Offline and its consumables are handed to the
                // swarm.
                if (randomGlobes[globeID].name.Contains("InUse"))
                {
                    jobDisplays[i].SetupDisplay(BackstageJobDisplay.DisplayState.InUse);
                }
                else
                {
                    jobDisplays[i].SetupDisplay(BackstageJobDisplay.DisplayState.Offline);
                    List<VVRConsumable> tempList = new List<VVRConsumable>();
                    randomGlobes[globeID].GetComponentsInChildren(tempList);
                    mainSwarmController.AddToConsumableList(true, tempList, "OfflineGlobe");
                }


                // The chosen globe takes the slot's position, 0.05 units lower, matching the
                // offset used for the job globe.
                randomGlobes[globeID].transform.position = jobGlobes[i].transform.position - Vector3.up * 0.05f;
            }
        }

        if (isLoadingFromJob)
        {
            couriers[jobLoadIndex].gameObject.SetActive(false);
            // The roost courier replaces the hidden courier at its x and z and rotation, with its
            // height fixed at 0.
            roostCourier.transform.position = new Vector3(couriers[jobLoadIndex].transform.position.x, 0, couriers[jobLoadIndex].transform.position.z);
            roostCourier.transform.rotation = couriers[jobLoadIndex].transform.rotation;
        }
        else
        {
            // With no job to return from, a random courier is replaced.
            int roostIndex = Random.Range(0, couriers.Length);
            couriers[roostIndex].gameObject.SetActive(false);
            roostCourier.transform.position = new Vector3(couriers[roostIndex].transform.position.x, 0, couriers[roostIndex].transform.position.z);
            roostCourier.transform.rotation = couriers[roostIndex].transform.rotation;
        }


        if (isLoadingFromJob)
        {
            // The rotation is written while the body is kinematic and then physics is turned back
            // on. Indexes 0 to 4 map to -135, 135, -45, 45 and 0 degrees about up; any other index
            // keeps the current rotation.
            spotlightRB.isKinematic = true;
            if (jobLoadIndex == 0)
            {
                spotlight.transform.rotation = Quaternion.Euler(Vector3.up * -135);
            }
            else if (jobLoadIndex == 1)
            {
                spotlight.transform.rotation = Quaternion.Euler(Vector3.up * 135);
            }
            else if (jobLoadIndex == 2)
            {
                spotlight.transform.rotation = Quaternion.Euler(Vector3.up * -45);
            }
            else if (jobLoadIndex == 3)
            {
                spotlight.transform.rotation = Quaternion.Euler(Vector3.up * 45);
            }
            else if (jobLoadIndex == 4)
            {
                spotlight.transform.rotation = Quaternion.Euler(Vector3.zero);
            }
            spotlightRB.isKinematic = false;
        }
        else
        {
            spotlightRB.isKinematic = true;
            spotlight.transform.rotation = Quaternion.Euler(Vector3.up * Random.Range(0f, 360f));
            spotlightRB.isKinematic = false;
        }

        // Clearing the flag makes the next setup random unless the caller sets it again.
        isLoadingFromJob = false;
    }
}
