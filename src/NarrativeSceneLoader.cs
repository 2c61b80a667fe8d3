/*
 * Drives the scene-select panel that lets the player pick a story point and restart from it. Each
 * NarrativeToggleButton carries a preset save, and when one is toggled on it calls
 * OverwriteSaveWithButton. That method stores the save, carrying over some current persistent
 * values, and shows the button's title, subtitle and description. SetUpNarrativeControlsByContext
 * preselects the toggle that matches the saved progress. Pressing the go button runs a coroutine
 * that writes the stored save over all persistent data and resets the game, and the go button
 * shows its off object until a player-triggered selection switches on its on object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Edelweiss.Coroutine;

public class NarrativeSceneLoader : MonoBehaviour
{
    [SerializeField]
    ObjectToggleGroup mToggleGroup;

    [SerializeField]
    TextMesh sceneLabelTitle;
    [SerializeField]
    TextMesh sceneLabelHeader;
    [SerializeField]
    TextMesh sceneLabelBody;

    [SerializeField]
    ObjectButton goButton;

    [SerializeField]
    Transform goButtonParent;

    [SerializeField]
    GameObject hrMurderSkipButton;

    /// <summary>
    /// Holds the running reload coroutine; while it is non-null, further go-button clicks start
    /// nothing.
    /// </summary>
    SafeCoroutine resetThread;

    VVR_SAVEDATA currentSave;
    NarrativeToggleButton activeButton;

    bool loadedFromRoot = false;

    bool goButtonActivated = false;
    [SerializeField]
    GameObject goButtonOn;
    [SerializeField]
    GameObject goButtonOff;

    [SerializeField]
    GvrAudioSource resetSound;
    [SerializeField]
    GvrAudioSource buttonSound;

    // Start is called before the first frame update
    void Start()
    {
        // Clicks on the go button start the reload; the scene activation hook and the go button's
        // off display are also set up here, once.
        goButton.onClickEvent.AddListener(reloadReset);
        EagerScenes.instance.OnSceneActivated += this.ReactToSceneActivated;
        goButtonOff.SetActive(true);
        goButtonOn.SetActive(false);
    }

    /// <summary>
    /// Resets the go button to its off state, then picks the toggle that matches the saved
    /// progress.
    /// </summary>
    public void SetUpNarrativeControlsByContext()
    {
        goButtonOff.SetActive(true);
        goButtonOn.SetActive(false);

        loadCurrentSaveState();
    }

    public void ClearState()
    {
        mToggleGroup.ClearState();
    }

    private void reloadReset()
    {
        if (resetThread == null)
            resetThread = GlobalCoroutineContainer.AddThread(reloadSequence(), this);
    }

    IEnumerator reloadSequence()
    {
        // Waits one frame, then plays the sounds, swaps the button back to off and resets.
        yield return null;
        resetSound.Play();
        buttonSound.Play();
        goButtonOff.SetActive(true);
        goButtonOn.SetActive(false);

        // The save held from the last OverwriteSaveWithButton call replaces all persistent data,
        // and only then is the game reset.
        PersistentDataManager.ReplaceAllSaveData(currentSave);
        EagerScenes.ResetGame();
    }

    /// <summary>
    /// Called from a toggled-on NarrativeToggleButton. The five values read first come from the
    /// current persistent data and are written into the incoming save, so debug permission, admin
    /// access, vacuum power, aesthetic choice and played coroutines survive the reload that
    /// follows.
    /// </summary>
    public void OverwriteSaveWithButton(VVR_SAVEDATA saveIn, NarrativeToggleButton toggleIn, bool playerTriggered)
    {

        bool canDebugBuffer = PersistentDataManager.GetCanActivateDebug();
        bool hasAdminBuffer = PersistentDataManager.GetHasAdmin();
        float initialVacuumPower = PersistentDataManager.GetSavedVacuumValue();
        List<string> playedCoroutines = PersistentDataManager.GetPlayedCoroutines();
        TutorialLevelSequence.AestheticObjects aestheticPreference = PersistentDataManager.GetAestheticObject();
        currentSave = saveIn;
        currentSave.canActivateDebug = canDebugBuffer;
        currentSave.hasAdminAccess = hasAdminBuffer;
        currentSave.savedVacuumValue = initialVacuumPower;
        currentSave.aestheticObject = aestheticPreference;
        currentSave.playedCoroutines = playedCoroutines;
        activeButton = toggleIn;
        sceneLabelTitle.text = toggleIn.label;
        sceneLabelHeader.text = toggleIn.subTitle;
        sceneLabelBody.text = toggleIn.description;
        

        // Only a player's selection lights the go button; other selections still update the labels
        // and the pending save.
        if (playerTriggered)
        {
            activateGoButton();
        }
    }

    void activateGoButton()
    {
        goButtonOff.SetActive(false);
        goButtonOn.SetActive(true);
    }

    /// <summary>
    /// Clears the group and toggles at most one index. The checks run top to bottom and the first
    /// true one wins, so their order sets priority. For example, a save whose job state is Garden
    /// selects 4 even if an archive state is also set, while ButterSnack through LOOP (8 to 11) are
    /// reached only when no archive or ending check matched. If nothing matches, no toggle is
    /// selected.
    /// </summary>
    void loadCurrentSaveState()
    {
        mToggleGroup.ClearState();


        //Logic for which button to enable
        if(PersistentDataManager.GetSavedTutorialState() != TutorialLevelSequence.TutorialStates.Finished)
        {
            mToggleGroup.ToggleAtIndex(0); //Tutorial
        } else if (PersistentDataManager.GetSavedHubState() == VVR_HUB.HubStates.Intro && PersistentDataManager.GetLastLoadedScene() == "VVR_LVL_JOBKITCHEN")
        {
            mToggleGroup.ToggleAtIndex(1); //Kitchen
        } 
        else if (PersistentDataManager.GetSavedHubState() == VVR_HUB.HubStates.Intro && PersistentDataManager.GetLastLoadedScene() == "VVR_LVL__BACKSTAGE")
        {
            mToggleGroup.ToggleAtIndex(2); //Backstage
        }
        else if (PersistentDataManager.GetSavedHubState() == VVR_HUB.HubStates.Intro)
        {
            mToggleGroup.ToggleAtIndex(3); //HUB, Teleport Only
        }
        
        
        else if (PersistentDataManager.GetJobState() == VVR_HUB.JobStates.Garden) 
        {
            mToggleGroup.ToggleAtIndex(4); //Blank State
        } else if(PersistentDataManager.GetJobState() == VVR_HUB.JobStates.Sunset)
        {
            mToggleGroup.ToggleAtIndex(5); //Sunset
        } else if (PersistentDataManager.GetJobState() == VVR_HUB.JobStates.Tumbleweed1)
        {
            mToggleGroup.ToggleAtIndex(6); //Tumbleweed 1
        } else if (PersistentDataManager.GetJobState() == VVR_HUB.JobStates.Union2Vacuum)
        {
            mToggleGroup.ToggleAtIndex(7); //Union to Vacuum
        } else if (PersistentDataManager.GetHasBeenToArchives() == false && PersistentDataManager.GetElevatorData().keyState == ElevatorSaveData.KeyStates.Unlocked)
        {
            // Index 12 needs both conditions: archives not yet visited and the elevator key
            // unlocked.
            mToggleGroup.ToggleAtIndex(12); //Post-Mahir state
        }
        else if (PersistentDataManager.GetHasBeenToArchives() == true && PersistentDataManager.GetArchiveState() == VVR_Archive.ArchiveStates.Bernice)
        {
            mToggleGroup.ToggleAtIndex(13); //Post-Sid state
        }
        else if (PersistentDataManager.GetArchiveState() == VVR_Archive.ArchiveStates.Hernandez)
        {
            mToggleGroup.ToggleAtIndex(14); //Post-Hernandez state
        }
        else if (PersistentDataManager.GetArchiveState() == VVR_Archive.ArchiveStates.Eliza)
        {
            mToggleGroup.ToggleAtIndex(15); //Post-Eliza state
        }
        else if (PersistentDataManager.GetArchiveState() == VVR_Archive.ArchiveStates.ArchivesFinished && (PersistentDataManager.GetLastLoadedScene() == "VVR_LVL__BACKSTAGE" || PersistentDataManager.GetLastLoadedScene() == "VVR_LVL__HUB"))
        {
            // The finished-archives state counts only when the last scene was backstage or the
            // hub; otherwise the last-scene checks below are tried.
            mToggleGroup.ToggleAtIndex(16); //Archives finished state
        }
        else if (PersistentDataManager.GetLastLoadedScene() == "VVR_ACTIVITUDE_HR")
        {
            mToggleGroup.ToggleAtIndex(17); //Join Ending. Check this first, since it has a new Boot Number
        }
        else if (PersistentDataManager.GetLastLoadedScene() == "VVR_ENDING_MERGE")
        {
            mToggleGroup.ToggleAtIndex(18); //Join Ending
        }
        else if (PersistentDataManager.GetLastLoadedScene() == "VVR_ENDING_MURDER")
        {
            mToggleGroup.ToggleAtIndex(19); //Murder Ending
        }
        else if(PersistentDataManager.GetJobState() == VVR_HUB.JobStates.ButterSnack)
        {
            mToggleGroup.ToggleAtIndex(8); //Butter Snack
        } else if(PersistentDataManager.GetJobState() == VVR_HUB.JobStates.GardenNight)
        {
            mToggleGroup.ToggleAtIndex(9); //Garden Night
        } else if(PersistentDataManager.GetJobState() == VVR_HUB.JobStates.Tumbleweed2)
        {
            mToggleGroup.ToggleAtIndex(10); //Tumbleweed 2
        } else if(PersistentDataManager.GetJobState() == VVR_HUB.JobStates.LOOP)
        {
            mToggleGroup.ToggleAtIndex(11); //Loop sweep
        }
    }

    
    /// <summary>
    /// A scene activation with no previous scene sets loadedFromRoot; nothing in this class clears
    /// it.
    /// </summary>
    private void ReactToSceneActivated(EagerScene newScene, EagerScene oldScene)
    {
        if(oldScene == null)
        {
            loadedFromRoot = true;
        }
    }
}
