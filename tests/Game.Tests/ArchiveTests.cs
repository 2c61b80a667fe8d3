using UnityEngine;
using Xunit;
using static SceneKit;
using States = VVR_Archive.ArchiveStates;

public class ArchiveTests : ArchiveWorld
{
    const string Archive = "VVR_ARCHIVE";
    Headset whaleHeadset, hernandezHeadset;
    GameObject elizaHeadset;
    VVR_Point elizaLight, hernandezLight;
    ChazController chaz;
    BoidController swarm;
    VVRDialogueSource chazVoice;

    public ArchiveTests()
    {
        Level(Archive, BuildArchive);
        // The jail holds its manager, which the capture tells that the player comes from Hernandez.
        Level("VVR_LVL_JAIL", scene => Add<VVR_Jail>(scene.gameObject));
    }

    // The stapler, the story headsets on pedestals with their lights, Chaz and his swarm waiting for the capture.
    void BuildArchive(EagerScene scene)
    {
        Transform s = scene.transform, capture = Make("ChazCapture", s).transform;
        scene.mEnvironmentProperties = Add<GVR.Gfx.EnvironmentProperties>(Make("Environment", s));
        whaleHeadset = LyingHeadset("VVR_ARCHIVE_WHALE", s, new Vector3(-0.6f, 0, 0.6f));
        hernandezHeadset = LyingHeadset("VVR_ARCHIVE_HERNANDEZ", s, new Vector3(0, 0, 0.8f));
        elizaHeadset = LyingHeadset("VVR_ARCHIVE_ELIZA", s, new Vector3(0.6f, 0, 0.6f)).gameObject;
        VVR_Point Light(string n) { return Add<VVR_Point>(Make(n, s), "intensity", 2f, "range", 1.9f); }
        swarm = Flock("Swarm", capture);
        Boid("Boid", capture, new Vector3(0, 3, 5), swarm).startPoweredOff = true;
        Add<VVR_Archive>(scene.gameObject, "stapler", Stapler(s, new Vector3(2, 0, 1)), "message", Clip("ArchiveMessage", 3f),
            "environment", scene.mEnvironmentProperties, "whaleHeadset", whaleHeadset.gameObject,
            "deadChazHeadset", LyingHeadset("VVR_ARCHIVE_DEADCHAZ", s, new Vector3(0, -0.6f, 0.6f)).gameObject, "elizaHeadset", elizaHeadset,
            "hernandezHeadset", hernandezHeadset, "whaleLight", Light("WhaleLight"), "elizaLight", elizaLight = Light("ElizaLight"),
            "hernandezLight", hernandezLight = Light("HernandezLight"), "lightSpawnCurve", new AnimationCurve(new Keyframe(0, -1), new Keyframe(1, 1)),
            "captureSequence", Add<PostHernandezChazCaptureSequence>(capture.gameObject, "mChazController", chaz = Chaz("Chaz", capture, new Vector3(0, 0, 4)),
                "chazDialogueSource", chazVoice = Voice("ChazYells", capture), "chazChewsYouOut", Lines("ChewOut", 2, 2f), "boidController", swarm,
                "forcePosition", Vector3.forward));
    }

    static readonly string[] Stories = { "VVR_ARCHIVE_WHALE", "VVR_ARCHIVE_DEADCHAZ", "VVR_ARCHIVE_HERNANDEZ", "VVR_ARCHIVE_HERNANDEZ_POSTDEATH", "VVR_ARCHIVE_ELIZA" };

    // The saved state picks the scenes loaded and the headsets shown: whale and dead Chaz; then Hernandez lit; then
    // Eliza too, Hernandez's headset to his post-death scene (his light growing in again); once finished, both
    // lights at full range and no story headset. The visit is saved.
    [Theory]
    [InlineData(States.Bernice, "11000", false, false, 1.9f)]
    [InlineData(States.Hernandez, "11100", true, false, 3.8f)]
    [InlineData(States.Eliza, "11011", true, true, 3.8f)]
    [InlineData(States.ArchivesFinished, "11011", false, false, 5f)]
    public void SavedStateSetsTheStoriesOnOffer(States state, string loaded, bool hernandez, bool eliza, float hernandezRange)
    {
        PersistentDataManager.OverwriteArchiveState(state);
        StartIn(Archive);
        EngineHost.Seconds(5f);
        for (int i = 0; i < Stories.Length; i++) Assert.Equal(loaded[i] == '1', EagerScenes.SceneIsLoaded(Stories[i]));
        Assert.Equal(hernandez, hernandezHeadset.gameObject.activeSelf);
        Assert.Equal(eliza, elizaHeadset.activeSelf);
        Assert.Equal(state >= States.Eliza ? "VVR_ARCHIVE_HERNANDEZ_POSTDEATH" : "VVR_ARCHIVE_HERNANDEZ", hernandezHeadset.sceneName);
        Assert.Equal(hernandezRange, hernandezLight.range, 2);
        Assert.Equal(state >= States.Hernandez ? 2f : 0f, hernandezLight.intensity);
        Assert.Equal(state >= States.Eliza ? 2f : 0f, elizaLight.intensity);
        Assert.True(PersistentDataManager.GetHasBeenToArchives() && PersistentDataManager.GetInfoDeskState());
    }

    // Back after Hernandez's death, Chaz captures the player: held, no teleport or headset removal, the Hernandez
    // headset lasered, Eliza saved, the jail told; three seconds later his swarm powers up and chases.
    [Fact]
    public void AfterHernandezChazCapturesThePlayer()
    {
        PersistentDataManager.OverwriteArchiveState(States.Hernandez);
        StartIn(Archive);
        Wait(() => EagerScenes.SceneIsLoaded("VVR_ARCHIVE_HERNANDEZ"), 5f);
        EngineHost.Seconds(4f);
        PutOn(hernandezHeadset);
        VVR_Archive.ArmChazCaptureSequence();
        TakeOff();
        Assert.Equal(Archive, ActiveScene);
        Assert.Equal(States.Eliza, PersistentDataManager.GetArchiveState());
        Assert.True(VVR_Jail.instance.postHernandez);
        Assert.Equal(Vector3.forward, EagerMaster.instance.player.transform.position);
        Assert.False(Get<bool>(Teleporter.instance, "teleportEnabled") || Get<bool>(EagerHeadsetManager.instance, "headsetRemovalEnabledWithoutAdmin"));
        Assert.True(chazVoice.isPlaying);
        Assert.False(hernandezHeadset.gameObject.activeSelf);
        EngineHost.Seconds(2.5f);
        Assert.Equal(ObjectBoid.behaviorMode.chase, swarm.swarmBehavior);
        Wait(() => swarm.boidList[0].Power, 3f);
    }

    // Back from the whale that moved it on, the archive is rebuilt: Hernandez's headset out, his scene loading.
    [Fact]
    public void ArchiveRebuildsWhenAStoryMovesItOn()
    {
        StartIn(Archive);
        Wait(() => EagerScenes.SceneIsLoaded("VVR_ARCHIVE_WHALE"), 5f);
        PutOn(whaleHeadset);
        PersistentDataManager.OverwriteArchiveState(States.Hernandez);
        TakeOff();
        Assert.Equal(Archive, ActiveScene);
        Assert.True(hernandezHeadset.gameObject.activeSelf);
        Wait(() => EagerScenes.SceneIsLoaded("VVR_ARCHIVE_HERNANDEZ"), 5f);
        Assert.False(chaz.transform.parent.gameObject.activeSelf);
    }
}
