// The hidden debug interface of VVR_ROOT: with canActivateDebug saved, four quick clicks show the panel the save
// names (the game's log or its frame rate); holding the fourth click opens the save-state picker, which steps
// through the prepared saves and resets the game on the chosen one.
using UnityEngine;
using Xunit;
using static SceneKit;

public class DebugTests : World
{
    static void SaveWith(DebugPanelType panel, bool canDebug = true)
    {
        PersistentDataManager.ReplaceAllSaveData(new VVR_SAVEDATA { canActivateDebug = canDebug, debugPanelType = panel });
    }

    // Quick clicks in the air, the last one held for the given time.
    static void Clicks(int count, float holdLast = 0f)
    {
        for (int i = 0; i < count; i++)
        {
            GvrController.ClickButton = true;
            EngineHost.Frame();
            if (i == count - 1) EngineHost.Seconds(holdLast);
            GvrController.ClickButton = false;
            EngineHost.Frame();
        }
    }

    static VVRLogDisplay Log { get { return Get<VVRLogDisplay>(VVRDebug.instance, "logDisplay"); } }

    static string Text(string field) { return Get<UnityEngine.UI.Text>(Log, field).text; }

    // Four quick clicks show the panel of the saved type: the log lists what the game has logged, the frame-rate
    // panel shows the frame time and rate; with the panel disabled, or without the debug permission, nothing.
    [Theory]
    [InlineData(DebugPanelType.Log, true, "Log")]
    [InlineData(DebugPanelType.Fps, true, "Fps")]
    [InlineData(DebugPanelType.Disabled, true, null)]
    [InlineData(DebugPanelType.Log, false, null)]
    public void FourClicksShowThePanelTheSaveNames(DebugPanelType type, bool canDebug, string shown)
    {
        SaveWith(type, canDebug);
        StartIn("VVR_LVL_BASIC");
        Clicks(3);
        Assert.False(Log.gameObject.activeSelf);
        Clicks(1);
        Assert.Equal(shown != null, Log.gameObject.activeSelf);
        if (shown == null) return;
        EngineHost.Seconds(1f);
        Assert.Equal(1f, Get<CanvasGroup>(Log, "globalVisibilityCanvas").alpha);
        if (shown == "Log") Assert.Contains("Creating headset for VVR_LVL_BASIC", Text("logTextField"));
        else Assert.Equal("16.7 msf\n(60 FPS)", Text("fpsTextField"));
        Assert.Equal(shown == "Fps", Text("logTextField") == "");
        Clicks(4);
        Assert.False(Log.gameObject.activeSelf);
    }

    static SaveDataScriptableObject State(string name, StartingScene scene, VVR_HUB.JobStates job)
    {
        SaveDataScriptableObject state = ScriptableObject.CreateInstance<SaveDataScriptableObject>();
        state.name = name;
        state.saveData.reloadScene = scene;
        state.saveData.jobState = job;
        return state;
    }

    static string Shown { get { return GameObject.Find("SaveSelection").GetComponent<TextMesh>().text; } }

    // VVR_ROOT's debug interface holding three prepared saves. Four clicks, the last held, open the picker 4 m
    // ahead showing the first; the arrows step through them, wrapping at both ends; save and reset starts the
    // game again on a copy of the chosen one, the debug permission kept.
    [Fact]
    public void SavePickerResetsTheGameOnTheChosenSave()
    {
        SaveWith(DebugPanelType.Log);
        SaveDataScriptableObject[] states = { State("Kitchen", StartingScene.VVR_LVL_JOBKITCHEN, VVR_HUB.JobStates.Garden),
            State("Hub", StartingScene.VVR_LVL__HUB, VVR_HUB.JobStates.Sunset), State("Backstage", StartingScene.VVR_LVL__BACKSTAGE, VVR_HUB.JobStates.GardenNight) };
        EngineHost.RegisterScene("VVR_ROOT", () =>
        {
            RootScene.Build();
            Set(Object.FindObjectOfType<VVRDebugInterface>(), "loadableSaveStates", states);
        });
        StartIn("VVR_LVL_BASIC");
        VVRDebugInterface picker = Object.FindObjectOfType<VVRDebugInterface>();
        Clicks(4, 1f);
        Assert.True(picker.activated);
        Assert.Equal(4f, Vector3.Distance(Camera.main.transform.position, picker.debugHandle.transform.position), 2);
        Assert.Equal("Kitchen", Shown);
        var shown = new System.Collections.Generic.List<string>();
        foreach (string arrow in new[] { "SaveNavR", "SaveNavL", "SaveNavL", "SaveNavR", "SaveNavR" })
        {
            Press(GameObject.Find(arrow).GetComponent<ObjectButton>());
            shown.Add(Shown);
        }
        Assert.Equal(new[] { "Hub", "Kitchen", "Backstage", "Kitchen", "Hub" }, shown);

        Press(GameObject.Find("SaveAndReset").GetComponent<ObjectButton>());
        Assert.True(EngineHost.Until(() => EagerScenes.instance != null && EagerScenes.instance.activeScene != null
            && ActiveScene == EagerScenes.hubLevel, 10f));
        Assert.Equal(VVR_HUB.JobStates.Sunset, PersistentDataManager.GetJobState());
        Assert.True(PersistentDataManager.GetCanActivateDebug());
        NewRun();
        Assert.Equal(VVR_HUB.JobStates.Sunset, PersistentDataManager.GetJobState());
        Assert.True(PersistentDataManager.GetCanActivateDebug());
        Assert.False(states[1].saveData.canActivateDebug);
    }

    // Wipe and reset throws the progress away (a new game, on the login level) but keeps the debug permission.
    [Fact]
    public void WipeAndResetStartsANewGameKeepingTheDebugPermission()
    {
        PersistentDataManager.ReplaceAllSaveData(new VVR_SAVEDATA { canActivateDebug = true, jobState = VVR_HUB.JobStates.Sunset });
        StartIn("VVR_LVL_BASIC");
        Clicks(4, 1f);
        Press(GameObject.Find("WipeAndReset").GetComponent<ObjectButton>());
        Assert.True(EngineHost.Until(() => EagerScenes.instance != null && EagerScenes.instance.activeScene != null
            && ActiveScene == "VVR_LVL_LOGIN", 10f));
        NewRun();
        Assert.Equal(VVR_HUB.JobStates.Garden, PersistentDataManager.GetJobState());
        Assert.True(PersistentDataManager.GetCanActivateDebug());
    }
}
