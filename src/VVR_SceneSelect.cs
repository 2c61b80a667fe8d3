/*
 * Sets up the scene-select control room each time its scene activates. From the last removed
 * headset it decides whether the player arrived from the join or the murder ending, and if so it
 * puts the room in game-end mode: the survey is set up for that ending, all other scenes are
 * destroyed and the player is moved to a spawn point. It also swaps the room's own headset in for
 * a headset whose scene is outside the scene sequence and refreshes the narrative loader. Around
 * visits to the scene-select scene, it saves and restores the player's teleport and manipulation
 * permissions.
 */
using Edelweiss.Coroutine;
using UnityEngine;

/// <summary>
/// Management script for figuring out what routine should be performed at the end of the game
/// </summary>
public class VVR_SceneSelect : SceneBehaviorManager
{
    public static VVR_SceneSelect instance;

    public bool isJoinEnding = false;
    public bool isMurderEnding = false;

    bool isGameEnding = false;
    bool hasDetectedGameEndMode = false;

    #region Game End Mode
    [SerializeField]
    Transform usabilitySpawnPoint;

    [SerializeField]
    EndingSurvey survey;

    [SerializeField]
    Headset realDaydream;
    [SerializeField]
    GameObject gameOverNote;
    [SerializeField]
    GameObject gameOverController;
    [SerializeField]
    NarrativeSceneLoader loader;

    [SerializeField]
    HeadsetGrabber grabberControlRoom;

    [SerializeField]
    TextMesh versionNumber;
    #endregion

    bool cachedCanTeleport = false, cachedCanGrab = false, cachedCanDrop = false, cachedCanScroll = false;

    private void Awake()
    {
        // A second instance throws; instance is set only here and never cleared in this class.
        if (instance != null)
            throw new UnityException("Only one instance of VVR_SceneSelect in a scene is allowed.");

        instance = this;
    }

    protected override void OnFirstTimeSceneActivated()
    {
        base.OnFirstTimeSceneActivated();

        versionNumber.text = "v. " + Application.version;
        survey.SetupSurveyRoom();

        // Subscribed once, on first activation, so the permission handler runs for every later
        // scene change.
        EagerScenes.instance.OnSceneActivated += manageCachedRestrictions;
    }

    protected override void OnSceneActivated()
    {
        base.OnSceneActivated();

        if (VVR_HUB.instance != null)
            VVR_HUB.instance.ignoreNextReentry = true;

        SetupControlRoom();
        
    }

    /// <summary>
    /// Entering the scene-select scene from a non-admin scene saves the teleport, grab, drop and
    /// scroll permissions and turns all four on; leaving it for a non-admin scene puts the saved
    /// values back. With no previous scene, nothing happens.
    /// </summary>
    void manageCachedRestrictions(EagerScene newScene, EagerScene oldScene)
    {
        if(oldScene != null)
        {
            if(newScene.sceneName == "VVR_UNDERHUB_01_SCENESELECT" && !oldScene.adminScene)
            {
                cachedCanTeleport = Teleporter.GetTeleportEnabled();
                cachedCanGrab = Manipulator.instance.userCanGrab;
                cachedCanDrop = Manipulator.instance.userCanDrop;
                cachedCanScroll = Manipulator.instance.userCanScroll;

                Teleporter.SetTeleportEnabled(true);
                Manipulator.SetCanDrop(true);
                Manipulator.SetCanGrab(true);
                Manipulator.SetCanScroll(true);
            } else if(oldScene.sceneName == "VVR_UNDERHUB_01_SCENESELECT" && !newScene.adminScene)
            {
                Teleporter.SetTeleportEnabled(cachedCanTeleport);
                Manipulator.SetCanDrop(cachedCanDrop);
                Manipulator.SetCanGrab(cachedCanGrab);
                Manipulator.SetCanScroll(cachedCanScroll);
            }
        }
    }

    /// <summary>
    /// Function for automatically using the correct Daydream texture to prepare for the game end continuation.
    /// Also has the ability to test join and murder continuations
    /// </summary>
    void SetupControlRoom()
    {

        // hasDetectedGameEndMode latches: once an ending is found, these checks are skipped on
        // later activations. The murder ending also needs HRMurder to exist and report its scene
        // complete.
        if (EagerScenes.instance.lastHeadsetRemoved != null && !hasDetectedGameEndMode)
        {
            if(EagerScenes.instance.lastHeadsetRemoved.sceneName == "VVR_ENDING_MERGE")
            {
                isJoinEnding = true;
                isMurderEnding = false;
                hasDetectedGameEndMode = true;
            } else if(EagerScenes.instance.lastHeadsetRemoved.sceneName == "VVR_ENDING_MURDER" && HRMurder.instance != null && HRMurder.instance.murderSceneComplete)
            {
                isJoinEnding = false;
                isMurderEnding = true;
                hasDetectedGameEndMode = true;
            } else
            {
                isJoinEnding = false;
                isMurderEnding = false;
            }

            if (hasDetectedGameEndMode)
            {
                
                // In game-end mode the player is sent to the usability spawn, with the control
                // room's headset grabber disabled and manipulation turned on.
                PersistentDataManager.OverwriteLastLoadedScene("VVR_UNDERHUB_01_SCENESELECT");
                gameOverNote.SetActive(true);
                gameOverController.SetActive(true);
                grabberControlRoom.enabled = false;

                survey.isJoinEnding = isJoinEnding;
                survey.isMurderEnding = isMurderEnding;
                survey.SetupSurveyRoom();
                EagerScenes.instance.DestroyAllScenesExcept("VVR_UNDERHUB_01_SCENESELECT");

                realDaydream.isActivated = false;
                EagerMaster.instance.player.transform.position = usabilitySpawnPoint.position;
                EagerMaster.instance.ToggleManipulator(true);
                EagerHeadsetManager.SetLockPlayerInScene(false);
            }
        } else if(EagerScenes.instance.lastHeadsetRemoved == null)
        {
            survey.SetupSurveyRoom();
            realDaydream.isActivated = false;
        }


        // If the last removed headset is some other headset whose scene is not in sceneSequence,
        // the room's own headset takes over its scene, spawn and placement, and the old one is
        // hidden. Pointing lastHeadsetRemoved at realDaydream makes this check fail on the next
        // activation.
        if (EagerScenes.instance.lastHeadsetRemoved != null && realDaydream != EagerScenes.instance.lastHeadsetRemoved && EagerScenes.instance.sceneSequence.IndexOf(EagerScenes.instance.lastHeadsetRemoved.sceneName) < 0)
        {
            realDaydream.spawnPos = EagerScenes.instance.lastHeadsetRemoved.spawnPos;
            realDaydream.sceneName = EagerScenes.instance.lastHeadsetRemoved.sceneName;

            realDaydream.transform.position = EagerScenes.instance.lastHeadsetRemoved.transform.position;
            realDaydream.transform.rotation = EagerScenes.instance.lastHeadsetRemoved.transform.rotation;

            realDaydream.hasBeenUsed = true;
            EagerScenes.instance.lastHeadsetRemoved.gameObject.SetActive(false);
            EagerScenes.instance.lastHeadsetRemoved = realDaydream;
            realDaydream.gameObject.SetActive(true);
        }

        loader.SetUpNarrativeControlsByContext();
        // The grabber is told about the activation only outside game-end mode, which is where it
        // stays enabled.
        if (!hasDetectedGameEndMode)
        {
            grabberControlRoom.ReactToSceneActivated();
        }
    }
}
