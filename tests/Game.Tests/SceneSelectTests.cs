/*
 * Builds the scene-select control room as a test level and checks how it reads and writes the
 * save. The builder makes twenty checkpoint toggles, each carrying its own save asset, then a
 * toggle group and loader that link them to the go button, then the survey, headset grabber and
 * scene behaviour. It stores the toggles, buttons and note in fields for the tests to use. Each
 * test first replaces the save, often through Saved, and then opens a scene. The tests check which
 * toggle is lit, that go replaces the save and resets onto the hub, and that the survey runs after
 * the merge ending.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;

public class SceneSelectTests : World
{
    /// <summary>
    /// One name serves for registering the level, starting it and asserting the active scene and
    /// the sequence.
    /// </summary>
    const string SceneSelect = "VVR_UNDERHUB_01_SCENESELECT";
    /// <summary>
    /// Filled in build order, so a toggle's list index is its checkpoint number, which toggles[5],
    /// toggles[8] and IndexOf rely on.
    /// </summary>
    readonly List<NarrativeToggleButton> toggles = new List<NarrativeToggleButton>();
    ObjectButton goButton, surveyStart;
    SurveyButton surveyAnswer;
    GameObject gameOverNote;

    public SceneSelectTests()
    {
        // Registers the builder for the scene name; the fields below stay unset until that scene
        // is built, so the tests read them only after StartIn.
        Level(SceneSelect, BuildSceneSelect);
    }

    // The control room as its scene holds it: twenty checkpoint toggles (each with its save state asset) in a
    // toggle group, the go button, the survey room, the room's own headset and the headset grabber.
    void BuildSceneSelect(EagerScene scene)
    {
        Transform room = scene.transform;
        GameObject loaderGO = Make("NarrativeLoader", room);
        GameObject groupGO = Make("Checkpoints", room);
        // Two rows of ten: i % 10 picks the column and i < 10 the upper row; e.g. i = 13 gives x =
        // -1.5 + 0.33 * 3 = -0.51 and y = 0.
        for (int i = 0; i < 20; i++)
        {
            ObjectToggle plain = RootScene.Toggle("Checkpoint" + i, groupGO.transform);
            GameObject go = plain.gameObject;
            go.transform.localPosition = new Vector3(-1.5f + 0.33f * (i % 10), i < 10 ? 0.4f : 0f, 3f);
            go.transform.localScale = Vector3.one * 0.25f;
            // The plain toggle component goes so the narrative toggle takes its place on the same
            // object; its two meshes are still read from it below.
            Object.DestroyImmediate(plain);
            SaveDataScriptableObject asset = ScriptableObject.CreateInstance<SaveDataScriptableObject>();
            asset.name = "Checkpoint" + i;
            asset.saveData = CheckpointSave(i);
            // The loader is passed as null because it is created only after every toggle exists;
            // the loop after it fills it in.
            toggles.Add(Add<NarrativeToggleButton>(go, "loader", null, "mySaveState", asset, "label", "Checkpoint " + i,
                "onMesh", Get<MeshFilter>(plain, "onMesh"), "offMesh", Get<MeshFilter>(plain, "offMesh")));
        }
        // The group gets the toggles in list order, so group order and checkpoint numbers match.
        ObjectToggleGroup group = Add<ObjectToggleGroup>(groupGO, "groupToggles", toggles.ConvertAll(t => (ObjectToggle)t).ToArray());
        goButton = RootScene.Button("GoButton", room, new Vector3(0, -1f, 3f));
        goButton.transform.localScale = Vector3.one * 0.25f;
        NarrativeSceneLoader loader = Add<NarrativeSceneLoader>(loaderGO, "mToggleGroup", group,
            "sceneLabelTitle", Make("Title", room).AddComponent<TextMesh>(), "sceneLabelHeader", Make("Header", room).AddComponent<TextMesh>(),
            "sceneLabelBody", Make("Body", room).AddComponent<TextMesh>(), "goButton", goButton, "goButtonParent", goButton.transform,
            "hrMurderSkipButton", Make("MurderSkip", room), "goButtonOn", Make("GoOn", room), "goButtonOff", Make("GoOff", room),
            "resetSound", RootScene.Speaker(Make("ResetSound", room), "Reset"), "buttonSound", RootScene.Speaker(Make("ButtonSound", room), "Button"));
        // Fills in the loader on each toggle now that it exists; without this the toggles would
        // keep null.
        foreach (NarrativeToggleButton t in toggles) Set(t, "loader", loader);

        EndingSurvey survey = BuildSurvey(room);
        GameObject anchor = Make("HeadsetAnchor", room, new Vector3(0, 0, 1f));
        // A kinematic body keeps the anchor in place as the grabber's target.
        anchor.AddComponent<Rigidbody>().isKinematic = true;
        HeadsetGrabber grabber = Add<HeadsetGrabber>(Make("HeadsetGrabber", room), "headsetInterpolationCurve", RootScene.Rise(), "headsetAnchor", anchor.GetComponent<Rigidbody>());
        // The room's own headset is an instance of the game's headset prefab, parented to the
        // room.
        GameObject daydream = Object.Instantiate(EagerScenes.instance.headsetPrefab, room);
        gameOverNote = Make("GameOverNote", room);
        // The game-over note starts hidden; the ending test expects it shown once the player is
        // back in the room.
        gameOverNote.SetActive(false);
        GameObject gameOverController = Make("GameOverController", room);
        gameOverController.SetActive(false);
        Add<VVR_SceneSelect>(scene.gameObject, "usabilitySpawnPoint", Make("UsabilitySpawn", room, new Vector3(0, 0, -1f)).transform, "survey", survey,
            "realDaydream", daydream.GetComponent<Headset>(), "gameOverNote", gameOverNote, "gameOverController", gameOverController,
            "loader", loader, "grabberControlRoom", grabber, "versionNumber", Make("Version", room).AddComponent<TextMesh>());
    }

    /// <summary>
    /// Builds four screens under one parent and sets the surveyStart and surveyAnswer fields that
    /// the ending test presses.
    /// </summary>
    EndingSurvey BuildSurvey(Transform room)
    {
        GameObject surveyGO = Make("Survey", room);
        GameObject screens = Make("Screens", surveyGO.transform);
        RootScene.Speaker(screens, "Answered");
        GameObject start = Make("StartScreen", screens.transform), question = Make("QuestionScreen", screens.transform);
        GameObject between = Make("InbetweenScreen", screens.transform), end = Make("EndScreen", screens.transform);
        RootScene.Speaker(end, "End");
        surveyStart = RootScene.Button("SurveyStart", start.transform, new Vector3(3f, 0, 3f));
        ObjectButton answer = RootScene.Button("Answer", question.transform, new Vector3(3f, 0, 3f));
        surveyAnswer = Add<SurveyButton>(answer.gameObject, "responseButton", answer, "responseText", answer.GetComponentInChildren<TextMesh>());
        SurveySequenceScriptableObject content = ScriptableObject.CreateInstance<SurveySequenceScriptableObject>();
        SurveyQuestion q = new SurveyQuestion { questionType = SurveyQuestion.SurveyQuestionType.OneResponse, questionText = "Did you like it?", questionResponses = new[] { "Yes" } };
        // Two join questions and one reset question, each with a single answer; the ending test
        // answers twice before it waits for completion.
        content.surveyQuestionsJoin = new[] { q, q };
        content.surveyQuestionsReset = new[] { q };
        // Short show times keep each survey step within the ending test's 3 to 5 second waits; the
        // end screen's 2 s decides when it goes off.
        content.inbetweenShowTime = 0.5f; content.checkShowTime = 0.5f; content.endScreenShowTime = 2f;
        return Add<EndingSurvey>(surveyGO, "tweakables", content, "startScreen", start, "questionScreen", question, "inbetweenScreen", between,
            "endScreen", end, "questionScreenTextMesh", question.AddComponent<TextMesh>(), "endScreenTextMesh", end.AddComponent<TextMesh>(),
            "startButton", surveyStart, "responseButton", surveyAnswer);
    }

    // What each checkpoint asset holds, as far as the reset and the control room read it.
    static VVR_SAVEDATA CheckpointSave(int index)
    {
        // Every checkpoint is the hub with jobs given and the tutorial finished; only index 8
        // differs, by the ButterSnack job state that the checkpoint test reads back.
        VVR_SAVEDATA save = new VVR_SAVEDATA { tutorialCompletion = TutorialLevelSequence.TutorialStates.Finished, hubState = VVR_HUB.HubStates.HubGiveJobs };
        save.reloadScene = StartingScene.VVR_LVL__HUB;
        if (index == 8) save.jobState = VVR_HUB.JobStates.ButterSnack;
        return save;
    }

    /// <summary>
    /// The base save has admin access and reloads into the control room; the callback changes it
    /// further before it is returned.
    /// </summary>
    static VVR_SAVEDATA Saved(System.Action<VVR_SAVEDATA> change)
    {
        VVR_SAVEDATA save = new VVR_SAVEDATA { hasAdminAccess = true, reloadScene = StartingScene.VVR_UNDERHUB_01_SCENESELECT };
        change(save);
        return save;
    }

    // The toggle of the saved progress is lit; the player picks another checkpoint and presses go: the save is
    // replaced by the checkpoint's, keeping the player's own settings, and the game resets onto it.
    [Fact]
    public void ChoosingACheckpointReplacesTheSaveAndResetsOntoIt()
    {
        // The debug flag, vacuum value and aesthetic object get non-default values so the test can
        // check they survive the checkpoint replacing the save.
        PersistentDataManager.ReplaceAllSaveData(Saved(s =>
        {
            s.tutorialCompletion = TutorialLevelSequence.TutorialStates.Finished;
            s.hubState = VVR_HUB.HubStates.HubGiveJobs;
            s.jobState = VVR_HUB.JobStates.Sunset;
            s.canActivateDebug = true;
            s.savedVacuumValue = 2.5f;
            s.aestheticObject = TutorialLevelSequence.AestheticObjects.Shoe;
        }));
        StartIn(SceneSelect);
        // This progress, at the sunset job, lights toggle 5 and no other.
        Assert.True(toggles[5].toggleState);
        Assert.Single(toggles.FindAll(t => t.toggleState));

        Press(toggles[8]);
        Assert.True(toggles[8].toggleState);
        Assert.False(toggles[5].toggleState);
        Press(goButton);
        Assert.True(EngineHost.Until(() => EagerScenes.instance != null && EagerScenes.instance.activeScene != null && ActiveScene == "VVR_LVL__HUB", 20f));

        // Reads the save back from storage, so the test checks what was written and not only what
        // is held in memory.
        VVR_SAVEDATA saved = SaveLoadUtility.Load();
        Assert.Equal(VVR_HUB.JobStates.ButterSnack, saved.jobState);
        Assert.Equal(StartingScene.VVR_LVL__HUB, saved.reloadScene);
        Assert.True(saved.hasAdminAccess);
        Assert.True(saved.canActivateDebug);
        Assert.Equal(2.5f, saved.savedVacuumValue);
        Assert.Equal(TutorialLevelSequence.AestheticObjects.Shoe, saved.aestheticObject);
        // After the reset the hub is last in the sequence and the control room sits directly
        // beneath it.
        Assert.Equal(SceneSelect, EagerScenes.instance.sceneSequence[EagerScenes.instance.sceneSequence.Count - 2]);
    }

    // The saved progress picks the lit toggle, in the order the loader tests it.
    [Theory]
    [InlineData(0)]   // the tutorial unfinished
    [InlineData(1)]   // hub intro, last seen in the kitchen
    [InlineData(2)]   // hub intro, last seen backstage
    [InlineData(3)]   // hub intro elsewhere
    [InlineData(11)]  // the job loop
    [InlineData(12)]  // the elevator key unlocked, archives not yet seen
    [InlineData(14)]  // archives on Hernandez
    [InlineData(16)]  // archives finished, last seen in the hub
    public void SavedProgressLightsItsCheckpoint(int expected)
    {
        // The control room is opened with the base save first; the progress under test replaces it
        // afterwards.
        PersistentDataManager.ReplaceAllSaveData(Saved(s => { }));
        StartIn(SceneSelect);
        VVR_SAVEDATA progress = new VVR_SAVEDATA();
        if (expected > 0) progress.tutorialCompletion = TutorialLevelSequence.TutorialStates.Finished;
        // Case 1 reloads into the kitchen, case 2 into backstage, and every other case into the
        // hub.
        progress.reloadScene = expected == 1 ? StartingScene.VVR_LVL_JOBKITCHEN : expected == 2 ? StartingScene.VVR_LVL__BACKSTAGE : StartingScene.VVR_LVL__HUB;
        // Only cases 11, 12, 14 and 16 pass this test; they all share the job loop and differ by
        // elevator key or archive state.
        if (expected > 3)
        {
            progress.hubState = VVR_HUB.HubStates.HubGiveJobs;
            progress.jobState = VVR_HUB.JobStates.LOOP;
            if (expected == 12) progress.elevatorData.keyState = ElevatorSaveData.KeyStates.Unlocked;
            if (expected == 14) progress.archiveState = VVR_Archive.ArchiveStates.Hernandez;
            if (expected == 16) progress.archiveState = VVR_Archive.ArchiveStates.ArchivesFinished;
        }
        PersistentDataManager.ReplaceAllSaveData(progress);
        // Re-runs the loader's choice on the new progress without restarting the scene.
        Object.FindObjectOfType<NarrativeSceneLoader>().SetUpNarrativeControlsByContext();
        // Maps every lit toggle to its index; the list must be exactly the expected one, so two
        // lit toggles or none would fail.
        Assert.Equal(new[] { expected }, toggles.FindAll(t => t.toggleState).ConvertAll(t => toggles.IndexOf(t)));
    }

    // After the merge ending's headset comes off into the control room, the other scenes are torn down, the save
    // points at the control room, and the survey runs to its end screen.
    [Fact]
    public void AfterAnEndingTheSurveyRuns()
    {
        PersistentDataManager.ReplaceAllSaveData(Saved(s => s.reloadScene = StartingScene.VVR_ENDING_MERGE));
        StartIn("VVR_ENDING_MERGE");
        // Waits until six scenes are stacked before the headset is taken off.
        Assert.True(EngineHost.Until(() => EagerScenes.instance.sceneSequence.Count == 6, 10f));
        EagerHeadsetManager.instance.RemoveHeadset();
        Assert.True(EngineHost.Until(() => ActiveScene == SceneSelect, 2f));
        Assert.True(gameOverNote.activeSelf);
        Assert.Equal(SceneSelect, PersistentDataManager.GetLastLoadedScene());
        // The merge ending is gone from the loaded scenes.
        Assert.False(EagerScenes.SceneIsLoaded("VVR_ENDING_MERGE"));
        EndingSurvey survey = Object.FindObjectOfType<EndingSurvey>();
        Assert.Equal(EndingSurvey.SurveyStates.SurveyIdle, survey.currentSurveyState);

        EngineHost.Seconds(2f);   // the ejected headset drops out of the way
        Press(surveyStart);
        for (int i = 0; i < 2; i++)
        {
            Assert.True(EngineHost.Until(() => surveyAnswer.gameObject.activeInHierarchy, 3f));
            Press(surveyAnswer.responseButton);
            // Two frames between answers give the survey time to move to the next screen.
            EngineHost.Frames(2);
        }
        Assert.True(EngineHost.Until(() => survey.currentSurveyState == EndingSurvey.SurveyStates.SurveyComplete, 5f));
        Assert.True(survey.endScreen.activeSelf);
        // The complete state gives way to off once the end screen's show time has run out, and the
        // end screen then hides.
        Assert.True(EngineHost.Until(() => survey.currentSurveyState == EndingSurvey.SurveyStates.SurveyOff, 5f));
        Assert.False(survey.endScreen.activeSelf);
    }
}
