using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : World
{
    // A new save: the preload menu holds the game until its start button is clicked; then the saved stack
    // (the login level) and the jail are loaded, one headset made per stacked scene, and the login level shown.
    [Fact]
    public void NewSaveWaitsForStartThenShowsTheLoginLevel()
    {
        EngineHost.Boot("VVR_ROOT");
        EngineHost.Seconds(10f);
        Assert.Null(EagerScenes.instance.activeScene);
        Assert.False(EagerScenes.instance.preloadMenu.canLeaveScene);
        PressStart();
        Assert.Equal("VVR_LVL_LOGIN", ActiveScene);
        Assert.Equal(new[] { "VVR_LVL_LOGIN" }, EagerScenes.instance.sceneSequence);
        Assert.Single(EagerScenes.instance.headsets);
        Assert.True(EagerScenes.SceneIsLoaded("VVR_LVL_JAIL"));
        Assert.False(EagerScenes.StringToScene("VVR_LVL_JAIL").gameObject.activeSelf);
        Assert.Equal(SceneManager.GetSceneByName("VVR_LVL_LOGIN"), SceneManager.GetActiveScene());
    }

    // The scenes stacked under the saved one: the hub under backstage, the login level under the kitchen.
    [Theory]
    [InlineData("VVR_LVL__BACKSTAGE", "VVR_LVL__HUB")]
    [InlineData("VVR_LVL_JOBKITCHEN", "VVR_LVL_LOGIN")]
    public void SavedSceneStandsOnItsLevelBelow(string saved, string below)
    {
        StartIn(saved);
        Assert.Equal(new[] { below, saved }, EagerScenes.instance.sceneSequence);
        Assert.Equal(2, EagerScenes.instance.headsets.Count);
    }

    // With admin access the hub stands on the scene select, and the other underhub scenes load beneath.
    [Fact]
    public void AdminHubHasTheUnderhubScenesBeneath()
    {
        PersistentDataManager.ReplaceAllSaveData(new VVR_SAVEDATA { hasAdminAccess = true });
        StartIn("VVR_LVL__HUB");
        Assert.True(EngineHost.Until(() => EagerScenes.instance.sceneSequence.Count == 6, 10f));
        Assert.Equal(new[] { "VVR_UNDERHUB_07_INFINITETUMBALL", "VVR_UNDERHUB_06_TENDEROFFICE_CREDITS", "VVR_UNDERHUB_04_FAKEDEBUG",
            "VVR_UNDERHUB_03_FAKEDROID", "VVR_UNDERHUB_01_SCENESELECT", "VVR_LVL__HUB" }, EagerScenes.instance.sceneSequence);
    }

    // A level started on its own (as in the editor) brings VVR_ROOT in beside it, which adopts it as the root level.
    [Fact]
    public void LevelStartedAloneLoadsTheRootAndIsAdopted()
    {
        EngineHost.Boot("VVR_LVL_BASIC");
        Assert.True(EngineHost.Until(() => EagerScenes.instance != null && EagerScenes.instance.activeScene != null, 5f));
        Assert.True(SceneManager.GetSceneByName("VVR_ROOT").isLoaded);
        Assert.Equal("VVR_LVL_BASIC", ActiveScene);
        Assert.Equal("VVR_LVL_BASIC", EagerScenes.instance.rootLoadedName);
        Assert.Equal(new[] { "VVR_LVL_BASIC" }, EagerScenes.instance.sceneSequence);
        Assert.Null(GameObject.Find("EagerMasterLoader"));
    }
}
