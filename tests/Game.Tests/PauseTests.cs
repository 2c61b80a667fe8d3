// Pause: the hub's pause button closes the eyes and takes the player to the VVR_PAUSE scene, which locks the
// player's abilities; a click leaves it, giving back the position and abilities it cached on the way in.
using UnityEngine;
using Xunit;
using static SceneKit;

public class PauseTests : World
{
    static readonly Vector3 PauseRoom = new Vector3(0, 0, 100f);

    // The hub with its pause button 2 m ahead, and the pause scene: its room, the controller model turning in the
    // bubble, the text that pops in.
    ObjectButton pause;
    VVRDialogueSource chaz;

    void HubWithPauseScene()
    {
        Level(EagerScenes.hubLevel, scene =>
        {
            pause = RootScene.Button("PauseButton", scene.transform, new Vector3(0, 0, 2f));
            Add<HubPauseController>(pause.gameObject);
            chaz = TalkKit.Talker(Make("ChazVoice", scene.transform, new Vector3(-1f, 1f, 2f)));
        });
        Level("VVR_PAUSE", scene =>
        {
            scene.playerPos = PauseRoom;
            GameObject bubble = Make("PauseBubble", scene.transform, PauseRoom + Vector3.forward);
            GameObject model = Make("ControllerModel", bubble.transform);
            PauseController shown = Add<PauseController>(model, "normalMaterial", RootScene.Mat("Normal"), "highlightMaterial", RootScene.Mat("Highlight"),
                "appButtonMesh", RootScene.Visual(Make("App", model.transform)), "trackpadMesh", RootScene.Visual(Make("Pad", model.transform)));
            RootScene.Speaker(scene.gameObject);
            Add<VVR_PAUSE>(scene.gameObject, "mScene", scene, "pauseBubble", bubble.transform, "pauseAnimator", bubble.AddComponent<Animator>(),
                "pauseText", Make("PauseText", bubble.transform), "mPauseController", shown, "pauseLoadSound", Clip("PauseLoad", 1f));
        });
    }

    void StartInHub()
    {
        HubWithPauseScene();
        StartIn(EagerScenes.hubLevel);
        // The hub's manager queues the pause scene each time the hub opens.
        EagerScenes.instance.LoadQueue("VVR_PAUSE");
        Assert.True(EngineHost.Until(() => EagerScenes.SceneIsLoaded("VVR_PAUSE") && Get<bool>(EagerScenes.instance.pauseMenu, "eyeOpen"), 5f));
    }

    // In the hub (the player 1 m to the side, not allowed to scroll) the player clicks the pause button: the eyes
    // close, and the pause scene opens with the player in its room, unable to teleport, grab, drop or scroll,
    // its text popping in. A click closes the eyes again and takes the player back to the hub where they stood,
    // as they were allowed.
    [Fact]
    public void PauseButtonTakesThePlayerToThePauseSceneAndBack()
    {
        StartInHub();
        Transform player = EagerMaster.instance.player.transform;
        player.position = new Vector3(1f, 0, 0);
        Manipulator.SetCanScroll(false);
        Manipulator m = Manipulator.instance;
        PauseMenu menu = EagerScenes.instance.pauseMenu;

        Press(pause);
        Assert.True(EngineHost.Until(() => menu.pupilMask.activeSelf, 1f));
        Assert.True(EngineHost.Until(() => menu.blackSphere.activeSelf, 2f));
        Assert.Equal(EagerScenes.hubLevel, ActiveScene);
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_PAUSE", 1f));
        Assert.Equal(PauseRoom, player.position);
        Assert.False(Teleporter.GetTeleportEnabled() || m.userCanGrab || m.userCanDrop || m.userCanScroll);
        Assert.Null(GameObject.Find("PauseText"));
        EngineHost.Seconds(1.2f);
        Assert.False(menu.blackSphere.activeSelf);
        Assert.NotNull(GameObject.Find("PauseText"));

        Click();
        Assert.True(EngineHost.Until(() => menu.blackSphere.activeSelf, 2f));
        Assert.Equal("VVR_PAUSE", ActiveScene);
        Assert.True(EngineHost.Until(() => ActiveScene == EagerScenes.hubLevel, 1f));
        Assert.Equal(new Vector3(1f, 0, 0), player.position);
        Assert.True(Teleporter.GetTeleportEnabled() && m.userCanGrab && m.userCanDrop);
        Assert.False(m.userCanScroll);
        Assert.True(EngineHost.Until(() => !EagerMaster.instance.manipulatorDisabled, 2f));
        Assert.False(menu.blackSphere.activeSelf);
    }

    // A second click while the pause is being left does not leave it twice: the hub opens once.
    [Fact]
    public void QuickSecondClickLeavesThePauseOnce()
    {
        StartInHub();
        Press(pause);
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_PAUSE", 3f));
        EngineHost.Seconds(1.2f);
        int hubOpened = 0;
        EagerScenes.instance.OnSceneActivated += (now, before) => { if (now.sceneName == EagerScenes.hubLevel) hubOpened++; };
        Click();
        EngineHost.Seconds(0.2f);
        Click();
        Assert.True(EngineHost.Until(() => !EagerMaster.instance.manipulatorDisabled, 5f));
        EngineHost.Seconds(2f);
        Assert.Equal(1, hubOpened);
    }

    // A line Chaz is saying in the hub stops when the player pauses (the hub is hidden) and goes on from where
    // it stopped once the player is back.
    [Fact]
    public void LineCutByThePauseGoesOnWhereItStopped()
    {
        StartInHub();
        NPCDialogueClip line = TalkKit.Line("Welcome", 6f);
        chaz.PlayClip(line);
        EngineHost.Seconds(2f);
        Press(pause);
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_PAUSE", 3f));
        float stoppedAt = chaz.GetClipQueue()[0].progressTime;
        Assert.InRange(stoppedAt, 2f, 3.5f);
        Assert.False(chaz.mAudioSource.isPlaying);
        EngineHost.Seconds(2f);
        Click();
        Assert.True(EngineHost.Until(() => chaz.mAudioSource.isPlaying, 3f));
        Assert.Equal(EagerScenes.hubLevel, ActiveScene);
        Assert.Equal(stoppedAt, chaz.mAudioSource.time, 1);
        Assert.Equal(line.clip, chaz.mAudioSource.clip);
    }
}
