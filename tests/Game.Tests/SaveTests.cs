using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

#pragma warning disable SYSLIB0011
public class SaveTests : World
{
    static byte[] Serialized(object data)
    {
        MemoryStream m = new MemoryStream();
        new BinaryFormatter().Serialize(m, data);
        return m.ToArray();
    }

    // While the game runs, a prepared save (a copy of a save-state asset, as the checkpoint picker loads it)
    // replaces the save and the game is reset: VVR_ROOT reloads without the preload menu and stacks the new
    // save's scene (the hub under backstage); the next run reads the same data back.
    [Fact]
    public void ReplacedSaveRestartsTheGameOnTheNewData()
    {
        SaveDataScriptableObject asset = ScriptableObject.CreateInstance<SaveDataScriptableObject>();
        asset.saveData.reloadScene = StartingScene.VVR_LVL__BACKSTAGE;
        asset.saveData.hasVacuum = true;
        StartGame();
        Assert.Equal("VVR_LVL_LOGIN", ActiveScene);
        EagerScenes before = EagerScenes.instance;
        PersistentDataManager.ReplaceAllSaveData(Object.Instantiate(asset).saveData);
        EagerScenes.ResetGame();
        Assert.True(EngineHost.Until(() => EagerScenes.instance != null && EagerScenes.instance != before
            && EagerScenes.instance.activeScene != null && !EagerMaster.instance.manipulatorDisabled, 30f));
        Assert.Equal(new[] { "VVR_LVL__HUB", "VVR_LVL__BACKSTAGE" }, EagerScenes.instance.sceneSequence);
        Assert.Equal("VVR_LVL__BACKSTAGE", ActiveScene);
        Assert.True(Manipulator.instance.hasVacuum);

        NewRun();
        Assert.Equal("VVR_LVL__BACKSTAGE", PersistentDataManager.GetLastLoadedScene());
        Assert.True(PersistentDataManager.GetVacuumState());
    }

    // Each setter writes the file; the next run reads it back. ResetAllSaveData then writes a shorter save over
    // the longer one (the file is opened without truncation), and the run after reads the defaults, not the old
    // progress.
    [Fact]
    public void ResetSaveWrittenOverALongerOneReadsBackAsDefaults()
    {
        PersistentDataManager.OverwriteLastLoadedScene("VVR_LVL__HUB");
        PersistentDataManager.OverwriteHubState(VVR_HUB.HubStates.HubGiveJobs);
        for (int i = 0; i < 50; i++) PersistentDataManager.MarkCoroutinePlayed("Line" + i);
        PersistentDataManager.PushConsumableData("VVR_LVL__HUB", new ConsumableSaveData[20]);
        long longSave = new FileInfo(SaveFile).Length;

        NewRun();
        Assert.Equal("VVR_LVL__HUB", PersistentDataManager.GetLastLoadedScene());
        Assert.Equal(VVR_HUB.HubStates.HubGiveJobs, PersistentDataManager.GetSavedHubState());
        Assert.Equal(50, PersistentDataManager.GetPlayedCoroutines().Count);

        PersistentDataManager.ResetAllSaveData();
        Assert.True(Serialized(new VVR_SAVEDATA()).Length < longSave);

        NewRun();
        StartGame();
        Assert.Equal(new[] { "VVR_LVL_LOGIN" }, EagerScenes.instance.sceneSequence);
        Assert.Equal(VVR_HUB.HubStates.Intro, PersistentDataManager.GetSavedHubState());
        Assert.Empty(PersistentDataManager.GetPlayedCoroutines());
        Assert.Null(PersistentDataManager.GetLevelConsumableData("VVR_LVL__HUB"));
    }

    // A save file that can't be read as a save: text in base64 (as the Android push writes it) is read as
    // that save; anything else is replaced by the default save, which the next run reads.
    [Theory]
    [InlineData("base64", "VVR_LVL__BACKSTAGE")]
    [InlineData("garbage", "VVR_LVL_LOGIN")]
    [InlineData("not a save", "VVR_LVL_LOGIN")]
    public void UnreadableSaveFallsBackAsTheCodeSays(string file, string startScene)
    {
        byte[] backstage = Serialized(new VVR_SAVEDATA { reloadScene = StartingScene.VVR_LVL__BACKSTAGE });
        switch (file)
        {
            case "base64": File.WriteAllText(SaveFile, System.Convert.ToBase64String(backstage)); break;
            case "garbage": File.WriteAllText(SaveFile, new string('x', 5000)); break;
            case "not a save": File.WriteAllBytes(SaveFile, Serialized(new System.Collections.Generic.List<string> { "a" })); break;
        }
        StartGame();
        Assert.Equal(startScene, ActiveScene);

        NewRun();
        Assert.Equal(startScene, PersistentDataManager.GetLastLoadedScene());
    }
}
