using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;

// Eliza's island as the scene holds it: the centre where the player arrives, the robot on her stage, five areas
// (sunset beach, cave, canyon, volcano, space) each with the thing the vacuum builds back there, the sky presets the
// areas blend to (told apart by their fog), the beach trigger before the setting sun, and the sea shells.
public class ElizaRoom
{
    public VVR_Eliza level;
    public ElizaSequenceScriptableObject content;
    public GVR.Gfx.EnvironmentProperties sky;
    public VVRDialogueSource voice;
    public Ear ear;
    public Dictionary<string, VVRConsumable> items = new Dictionary<string, VVRConsumable>();
    public Dictionary<string, ElizaEnvironmentProperties> presets = new Dictionary<string, ElizaEnvironmentProperties>();
    public SeaShell[] shells = new SeaShell[3];
    public GvrAudioSource finalShell;
    public GameObject[] letters;
    public Transform[] letterTargets;
    public Vector3 beach = new Vector3(0, -1.6f, 3f);

    public ElizaRoom(EagerScene scene)
    {
        Transform s = scene.transform;
        Transform Spot(string name, float x, float y, float z) { return Make(name, s, new Vector3(x, y, z)).transform; }
        GameObject Thing(string name, bool on = true) { return StoryKit.Part(name, s, on); }
        Animator Anim(string name) { return StoryKit.Animated(name, s); }
        content = StoryKit.Content<ElizaSequenceScriptableObject>(0.5f);
        ElizaDialogue d = content.dialogue;
        d.bOnMonologue = StoryKit.Lines("bOnMonologue", 3, 0.5f);
        d.cShellTedTalks = new ElizaShellData[4];
        for (int i = 0; i < 4; i++) d.cShellTedTalks[i] = new ElizaShellData { shellAudio = Clip("ShellTalk" + i, i < 3 ? 0.5f : 3f) };
        d.cShellMonologueSection01.elizaMonologueClips = StoryKit.Lines("ShellSectionA", 1, 0.5f);
        d.cShellMonologueSection02.elizaMonologueClips = StoryKit.Lines("ShellSectionB", 1, 0.5f);
        d.cShellMonologueSection03.elizaMonologueClips = StoryKit.Lines("ShellSectionC", 1, 0.5f);
        content.numShellsToAdvanceMonologue = new[] { 1, 2, 3 };
        content.pitchUpCurve = RootScene.Rise();
        content.pitchDownCurve = RootScene.Fall();
        content.turnOnTime = content.turnOffTime = content.walkToSunTime = content.vesuviusLetterTime = 0.5f;
        content.turnPadding = 0.2f;
        content.timeBetweenShellsOn = 0.1f;
        content.encourageShellTime = 30f;
        GameObject floor = Make("Floor", s, new Vector3(0, beach.y - 0.5f, 0));
        floor.AddComponent<BoxCollider>().size = new Vector3(40f, 1f, 40f);
        floor.layer = LayerMask.NameToLayer("Teleport");

        // The sky the presets blend and the sun over the beach.
        GameObject skyGO = Make("Sky", s);
        sky = Add<GVR.Gfx.EnvironmentProperties>(skyGO);
        scene.mEnvironmentProperties = sky;
        GameObject sunGO = StoryKit.Body("Sun", s, new Vector3(0, 2f, 12f), 1f, true);
        Add<ObjectSun>(sunGO);
        SunsetBehavior sun = Add<SunsetBehavior>(sunGO, "environment", sky, "pathCenter", Spot("SunPath", 0, 0, 12f), "topOfSun", sunGO.transform);
        string[] names = { "Beach", "BeachSunset", "BeachComplete", "Volcano", "VolcanoComplete", "Canyon", "CanyonComplete", "Space", "SpaceComplete",
            "Cave", "CaveComplete", "Center", "CenterOff", "FinalShell" };
        for (int i = 0; i < names.Length; i++) presets[names[i]] = Add<ElizaEnvironmentProperties>(Make(names[i], skyGO.transform), "fullOpacityDistanceMax", 100f + i);
        BoxCollider centerZone = Make("Center", s).AddComponent<BoxCollider>(), beachZone = Make("BeachTrigger", s, beach).AddComponent<BoxCollider>();
        centerZone.size = Vector3.one * 4f;
        beachZone.size = new Vector3(3f, 4f, 2f);
        centerZone.isTrigger = beachZone.isTrigger = true;

        // Eliza: her body hangs on a spring from the positioner on her stage; her head turns to look; eyes and mouth.
        GameObject stage = Make("ElizaStage", s, new Vector3(0, 0, 4f)), positioner = Make("Positioner", stage.transform, new Vector3(0, 0.5f, 0));
        positioner.AddComponent<Rigidbody>().isKinematic = true;
        GameObject eliza = StoryKit.Body("Eliza", stage.transform, Vector3.zero, 0.5f), shape = Make("Shape", eliza.transform), head = Make("Head", eliza.transform);
        voice = Add<VVRDialogueSource>(eliza);
        ear = Ear.On(voice);
        RootScene.Visual(shape);
        Add<ElizaTeleportEffect>(eliza, "elizaBlocks", new[] { Add<ElizaBlockyCreation>(shape, "animateOnEnable", false, "destroyOnComplete", false, "blockyMat", RootScene.Mat("Blocky")) });
        eliza.AddComponent<SpringJoint>().connectedBody = positioner.GetComponent<Rigidbody>();
        Add<ObjectBase>(eliza);
        Add<ElizaTeleportEffect>(head, "elizaBlocks", new ElizaBlockyCreation[0]);
        GameObject eyes = Make("Eyes", eliza.transform), mouth = Make("Mouth", eliza.transform);
        RootScene.Visual(mouth);

        // The five areas: where Eliza appears, what the player builds back, and the area's own vacuum that fills the rest.
        VVRConsumable[] Item(string area, float x, float y, float z) { return new[] { items[area] = StoryKit.Piece(area + "Item", s, new Vector3(x, y, z)) }; }
        VVRConsumer AreaVacuum(string area) { return Add<VVRConsumer>(Make(area + "Vacuum", s), "fill", 1000f); }
        letters = new[] { Thing("LetterV"), Thing("LetterS") };
        letterTargets = new[] { Spot("LetterVTarget", -5f, 3f, 6f), Spot("LetterSTarget", -4f, 3f, 6f) };
        GameObject fire = Make("EruptionLight", s);
        Add<VVR_Point>(fire);
        Add<FireFlicker>(fire).enabled = false;
        GameObject shellHolder = Make("ShellHolder", s, new Vector3(0, 0, 7f)), finalGO = Make("FinalShell", shellHolder.transform, new Vector3(0, 0.5f, 0));
        for (int i = 0; i < 3; i++) shells[i] = Shell("Shell" + i, shellHolder.transform, new Vector3(-0.8f + 0.8f * i, 0, 0));
        finalShell = RootScene.Speaker(finalGO);
        StoryKit.Animated("FinalShellModel", finalGO.transform);

        level = Add<VVR_Eliza>(scene.gameObject, "tweakables", content,
            "itemsToFillSunset", Item("Sunset", -2.5f, 0, 1.5f), "sunsetVacuum", AreaVacuum("Sunset"), "sunsetStagePosition", Spot("SunsetStage", 0, 0, 8f),
            "itemsToFillSpace", Item("Space", 0, 1.5f, -3f), "spaceVacuum", AreaVacuum("Space"), "spaceStagePosition", Spot("SpaceStage", 5f, 0, 0),
            "itemsToFillCanyon", Item("Canyon", 2.5f, 0, 1.5f), "canyonVacuum", AreaVacuum("Canyon"), "canyonStagePosition", Spot("CanyonStage", 4f, 0, 4f),
            "itemsToFillCave", Item("Cave", -1.5f, 0, -2.5f), "caveVacuum", AreaVacuum("Cave"), "caveStagePosition", Spot("CaveStage", -5f, 0, 0),
            "itemsToFillVolcano", Item("Volcano", 1.5f, 0, -2.5f), "volcanoVacuum", AreaVacuum("Volcano"), "volcanoStagePosition", Spot("VolcanoStage", -4f, 0, 4f),
            "eliza", eliza, "elizaColliders", new Collider[] { eliza.GetComponent<Collider>() }, "elizaTeleportTarget", stage, "elizaPositioner", positioner.GetComponent<Rigidbody>(),
            "elizaEyes", Add<ElizaEyeStates>(eyes, "rendererLeft", Make("EyeL", eyes.transform).AddComponent<TextMesh>(),
                "rendererRight", Make("EyeR", eyes.transform).AddComponent<TextMesh>(), "errorCharacters", new List<string> { "x", "#" }),
            "elizaMouth", Add<ElizaMouth>(mouth, "Loudness", Add<AudioSourceLoudness>(eliza), "LoudnessCurve", RootScene.Rise(), "LoudnessMultiplier", 1f,
                "onTransitionTime", 0.2f, "offTransitionTime", 0.2f),
            "elizaSunSetTarget", Spot("SunsetTarget", 0, 0, 9f), "backgroundAdvertisement", RootScene.Loop(s, "Ads"), "windLoop", RootScene.Loop(s, "Wind"),
            "rumbleLoop", RootScene.Loop(s, "Rumble"), "success", RootScene.Sfx(s, "Success"), "errorAudioEvent", RootScene.Sfx(s, "Error"),
            "onAudioEvent", RootScene.Sfx(s, "On"), "offAudioEvent", RootScene.Sfx(s, "Off"), "teleportAudioEvent", RootScene.Sfx(s, "Teleport"),
            "seaShells", shells, "finalSeaShell", finalShell, "fakeFinalSeaShell", Thing("FakeFinalShell", false), "shellHolder", shellHolder.transform,
            "elizaRideBalloon", Thing("RideBalloon"), "elizaCanyonBalloons", new[] { Anim("SmallBalloon") }, "canyonBigBalloonIdleAnim", new[] { Anim("BigBalloon") },
            "sunsetFlower", Anim("Flower"), "caveFlashlight", Anim("Flashlight"), "volcanoUmbrella", Anim("Umbrella"), "volcanoBoom", RootScene.Sfx(s, "Boom"),
            "volcanoMoveLetters", letters, "volcanoMoveTargets", letterTargets, "volcanoLetterStartPositions", new Vector3[2], "volcanoLetterStartEuler", new Vector3[2],
            "volcanoLava", Spot("Lava", 0, 0, 0), "mermanLetters", Thing("MermanLetters"), "mermanLetterTarget", Spot("MermanTarget", 0, 3f, 8f),
            "caveFires", new[] { Thing("CaveFire", false) }, "eruptionShockwave", Make("Shockwave", s).AddComponent<ParticleSystem>(),
            "eruptionLightFlicker", new[] { fire.GetComponent<FireFlicker>() });
        Add<ElizaRotationFollow>(head, "sceneReference", level, "eyeTarget", Make("EyeTarget", head.transform));
        foreach (SeaShell shell in shells) shell.elizaManagerReference = level;
        ElizaEnvironments environments = Add<ElizaEnvironments>(scene.gameObject, "sunReference", sun, "cameraRange", 20f,
            "beachSunPositionUp", Spot("SunUp", 0, 6f, 12f), "beachSunPositionDown", Spot("SunDown", 0, -6f, 12f), "beachSunPositionSet", Spot("SunSet", 0, 1f, 12f),
            "beachCameraAngle", 90f, "volcanoCameraAngle", 150f, "canyonCameraAngle", 210f, "spaceCameraAngle", 270f, "caveCameraAngle", 330f,
            "enviroPropertiesBeach", presets["Beach"], "enviroPropertiesBeachSunset", presets["BeachSunset"], "enviroPropertiesBeachComplete", presets["BeachComplete"],
            "enviroPropertiesVolcano", presets["Volcano"], "enviroPropertiesVolcanoComplete", presets["VolcanoComplete"], "enviroPropertiesCanyon", presets["Canyon"],
            "enviroPropertiesCanyonComplete", presets["CanyonComplete"], "enviroPropertiesSpace", presets["Space"], "enviroPropertiesSpaceComplete", presets["SpaceComplete"],
            "enviroPropertiesCave", presets["Cave"], "enviroPropertiesCaveComplete", presets["CaveComplete"], "enviroPropertiesCenter", presets["Center"],
            "enviroPropertiesCenterOff", presets["CenterOff"], "enviroPropertiesFinalShell", presets["FinalShell"]);
        environments.centerTrigger = Add<ElizaEnvironmentTrigger>(centerZone.gameObject, "elizaEnviroReference", environments, "isCenterTrigger", true);
        level.endingTrigger = Add<ElizaEnvironmentTrigger>(beachZone.gameObject, "elizaEnviroReference", environments, "isBeachTrigger", true);
        Add<ElizaMusicHandler>(scene.gameObject, "vesuviusLoop", RootScene.Loop(s, "Vesuvius"), "vesuviusRumble", RootScene.Loop(s, "VesuviusRumble"),
            "cosmicLoop", RootScene.Loop(s, "Cosmic"), "mermanLoop", RootScene.Loop(s, "Merman"), "burrowsLoop", RootScene.Loop(s, "Burrows"),
            "centerLoop", RootScene.Loop(s, "CenterLoop"), "balloonLoop", RootScene.Loop(s, "Balloon"), "finalLoop", RootScene.Loop(s, "Final"));
    }

    // A sea shell: held to the head it plays Eliza's talk; its play trigger listens for the head that follows it.
    static SeaShell Shell(string name, Transform holder, Vector3 localPos)
    {
        GameObject go = StoryKit.Body(name, holder, localPos, 0.2f, true), head = Make(name + "Head", holder);
        SphereCollider play = Make("PlayTrigger", go.transform).AddComponent<SphereCollider>(), ear = head.AddComponent<SphereCollider>();
        play.radius = 0.3f;
        ear.radius = 0.1f;
        play.isTrigger = ear.isTrigger = true;
        Add<SeaShellTrigger>(play.gameObject);
        head.tag = "MainCamera";
        ear.enabled = false;
        return Add<SeaShell>(go, "shellSource", RootScene.Speaker(go), "oceanSource", RootScene.Speaker(Make("Ocean", go.transform), "Ocean", 5f),
            "floatTarget", Make(name + "Float", holder, localPos).transform, "elizaIntro", StoryKit.Line(name + "Intro", 0.3f),
            "elizaResponse", StoryKit.Line(name + "Response", 0.3f), "playerHeadCollider", ear);
    }
}

public class ElizaTests : StoryWorld
{
    ElizaRoom room;

    public ElizaTests()
    {
        Level(StoryKit.ElizaScene, scene => room = new ElizaRoom(scene));
    }

    // From the archive the player puts on Eliza's headset and is at the centre, where she wakes, greets and powers
    // down again; the player takes out the vacuum.
    void Enter(Action<ElizaDialogue> lines = null)
    {
        StartInArchive(VVR_Archive.ArchiveStates.Eliza);
        Assert.True(EngineHost.Until(() => EagerScenes.SceneIsLoaded(StoryKit.ElizaScene), 10f));
        if (lines != null) lines(room.content.dialogue);
        PutOnByHand(elizaHeadset);
        Assert.True(EngineHost.Until(() => room.level.currentElizaState == VVR_Eliza.ElizaStates.ElizaBootingUp, 10f));
        SwitchTool();
        Click();
    }

    // Eliza is done with the areas filled so far: powered down again (her last words winding down with her), or on
    // for good.
    bool Settled() { return !room.level.elizaIsOn || room.level.currentElizaState != VVR_Eliza.ElizaStates.ElizaBootingUp; }

    float Sky { get { return room.sky.fullOpacityDistance; } }

    float Preset(string name) { return room.presets[name].fullOpacityDistanceMax; }

    // The area lines and greetings she said, in order.
    string Greetings()
    {
        return string.Join(",", room.ear.heard.FindAll(l => l.EndsWith("Dialogue0") || (l.StartsWith("aElizaGreetingsSection0") && l != "aElizaGreetingsSection010")));
    }

    // Eliza walks to the sun; the player follows to the beach, where the shells rise.
    void AtTheShells()
    {
        Assert.True(EngineHost.Until(() => room.level.currentElizaState == VVR_Eliza.ElizaStates.ElizaLookAtSun, 20f));
        SwitchTool();
        TeleportTo(room.beach);
        Assert.True(EngineHost.Until(() => room.level.currentElizaState == VVR_Eliza.ElizaStates.ElizaShellSection, 2f));
    }

    // The player picks the shell once it has risen and Eliza is quiet, and reels it to the ear, where it plays.
    void HoldToEar(SeaShell shell)
    {
        Assert.True(EngineHost.Until(() => shell.gameObject.activeInHierarchy && !room.voice.isPlaying, 20f));
        EngineHost.Seconds(2.2f);
        Grab(shell.gameObject);
        ReelIn(shell.ShellIsPlaying);
        Assert.True(shell.ShellIsPlaying());
    }

    // The whole archive as the player plays it: Eliza wakes at the centre; filling the sunset, the canyon and the
    // volcano (each blending the sky to its area) brings her back each time with the next greeting, the third time
    // for good; she walks to the sun, the player follows to the beach and listens to the three shells, each moving
    // her monologue on, then to the last shell under the final sky; admin access and the finished archives are saved
    // and the headsets come off down to the archive, with the admin scenes loaded beneath.
    [Fact]
    public void FillingThreeAreasWakesElizaAndHerShellsGiveAdminAccessThenTheHeadsetsComeOff()
    {
        Enter();
        Assert.Equal("aElizaGreetingsSection010", room.ear.heard[0]);
        Assert.Equal(Preset("CenterOff"), Sky, 2);
        string[] areas = { "Sunset", "Canyon", "Volcano" }, skies = { "Beach", "Canyon", "Volcano" };
        for (int i = 0; i < 3; i++)
        {
            Blow(room.items[areas[i]], 1f);
            Assert.True(Whole(room.items[areas[i]]));
            string greeting = "aElizaGreetingsSection0" + (i + 2) + "0";
            Assert.True(EngineHost.Until(() => room.ear.heard.Contains(greeting) && Settled(), 15f));
            Assert.Equal(Preset(skies[i]), Sky, 2);
        }
        Assert.Equal("aSunsetDialogue0,aElizaGreetingsSection020,aCanyonDialogue0,aElizaGreetingsSection030,aVolcanoDialogue0,aElizaGreetingsSection040", Greetings());
        for (int i = 0; i < 2; i++) Assert.True(Vector3.Distance(room.letterTargets[i].position, room.letters[i].transform.position) < 0.01f);
        AtTheShells();
        Assert.Contains("bOnMonologue2", room.ear.heard);
        string[] next = { "ShellSectionB0", "ShellSectionC0", "cPresentFinalShellLine" };
        for (int n = 0; n < 3; n++)
        {
            SeaShell shell = room.shells[n];
            HoldToEar(shell);
            Assert.Equal("ShellTalk" + n, shell.shellSource.clip.name);
            Assert.True(EngineHost.Until(() => !shell.ShellIsPlaying(), 5f));
            Click();
            Assert.True(EngineHost.Until(() => room.ear.heard.Contains(next[n]), 5f));
        }
        Assert.True(EngineHost.Until(() => room.finalShell.isPlaying, 5f));
        Assert.Equal("ShellTalk3", room.finalShell.clip.name);
        Assert.True(EngineHost.Until(() => Mathf.Abs(Sky - Preset("FinalShell")) < 0.01f, 2f));
        Assert.False(PersistentDataManager.GetHasAdmin());
        Assert.True(EngineHost.Until(() => room.ear.heard.Contains("dEndMonologue0"), 5f));
        Assert.True(EngineHost.Until(() => ActiveScene == StoryKit.Archive, 10f));
        Assert.True(PersistentDataManager.GetHasAdmin());
        Assert.Equal(VVR_Archive.ArchiveStates.ArchivesFinished, PersistentDataManager.GetArchiveState());
        Assert.Equal("VVR_UNDERHUB_01_SCENESELECT", EagerScenes.instance.GetSceneUnderCurrent());
    }

    // Each area filled brings Eliza there and blends the sky to the area's own preset (the sunset's is the beach);
    // the four story areas greet with the first greeting beat, the cave with none.
    [Theory]
    [InlineData("Sunset", "Beach", true)]
    [InlineData("Canyon", "Canyon", true)]
    [InlineData("Volcano", "Volcano", true)]
    [InlineData("Space", "Space", true)]
    [InlineData("Cave", "Cave", false)]
    public void AFilledAreaBlendsTheSkyToItsPreset(string area, string preset, bool greets)
    {
        Enter();
        Blow(room.items[area], 1f);
        Assert.True(EngineHost.Until(() => room.level.elizaIsOn, 15f));
        Assert.True(EngineHost.Until(() => !room.level.elizaIsOn, 15f));
        EngineHost.Seconds(1f);
        Assert.Equal(Preset(preset), Sky, 2);
        Assert.Contains("a" + area + "Dialogue0", room.ear.heard);
        Assert.Equal(greets, room.ear.heard.Contains("aElizaGreetingsSection020"));
        Assert.Equal(VVR_Eliza.ElizaStates.ElizaBootingUp, room.level.currentElizaState);
    }

    // Eliza's shape is blocky while she teleports in and out, and once each teleport is over it shows its own
    // material with no block scale left.
    [Fact]
    public void ElizaKeepsNoBlockScaleOnceATeleportIsOver()
    {
        Enter();
        Renderer shape = room.level.eliza.GetComponent<ElizaTeleportEffect>().elizaBlocks[0].GetComponent<Renderer>();
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        Blow(room.items["Sunset"], 1f);
        Assert.True(EngineHost.Until(() => room.level.elizaIsOn, 15f));
        EngineHost.Seconds(1.5f);
        shape.GetPropertyBlock(block);
        Assert.Equal(0f, block.GetFloat("_BlockScale"));
        Assert.True(EngineHost.Until(() => !room.level.elizaIsOn, 15f));
        EngineHost.Seconds(1f);
        shape.GetPropertyBlock(block);
        Assert.Equal(0f, block.GetFloat("_BlockScale"));
    }

    // The fourth story area still greets, with the last beat: with the sunset last it is the sunset; with the sunset
    // first and the other three filled while she talks there, it is the space, the last of the three.
    [Theory]
    [InlineData("Canyon,Volcano,Space,Sunset", 0f,
        "aCanyonDialogue0,aElizaGreetingsSection020,aVolcanoDialogue0,aElizaGreetingsSection030,aSpaceDialogue0,aElizaGreetingsSection040,aSunsetDialogue0,aElizaGreetingsSection050")]
    [InlineData("Sunset,Canyon,Volcano,Space", 8f,
        "aSunsetDialogue0,aElizaGreetingsSection020,aCanyonDialogue0,aElizaGreetingsSection030,aVolcanoDialogue0,aElizaGreetingsSection040,aSpaceDialogue0,aElizaGreetingsSection050")]
    public void TheFourthAreaStillGreetsWithTheLastBeat(string order, float sunsetLineSeconds, string said)
    {
        Enter(sunsetLineSeconds > 0 ? d => d.aSunsetDialogue = StoryKit.Lines("aSunsetDialogue", 1, sunsetLineSeconds) : (Action<ElizaDialogue>)null);
        foreach (string area in order.Split(','))
        {
            Blow(room.items[area], 1f);
            if (sunsetLineSeconds == 0f) Assert.True(EngineHost.Until(() => room.ear.heard.Contains("a" + area + "Dialogue0") && Settled(), 15f));
        }
        Assert.True(EngineHost.Until(() => room.ear.heard.Contains("bOnMonologue0"), 30f));
        Assert.Equal(said, Greetings());
    }

    // A shell let go before half its talk is not counted: it stays where it was dropped and Eliza's monologue waits;
    // held to the ear again it goes on from where it stopped, and let go past half it counts.
    [Fact]
    public void AShellLetGoBeforeHalfWayWaitsAndGoesOnFromWhereItStopped()
    {
        Enter(d => d.cShellTedTalks[0].shellAudio = Clip("ShellTalk0", 4f));
        foreach (string area in new[] { "Sunset", "Canyon", "Volcano" }) Blow(room.items[area], 1f);
        AtTheShells();
        SeaShell shell = room.shells[0];
        HoldToEar(shell);
        EngineHost.Seconds(1f);
        Click();
        int stopped = room.level.GetShellDialoguePosition();
        Assert.True(stopped > 0);
        EngineHost.Seconds(3f);
        Assert.DoesNotContain("ShellSectionB0", room.ear.heard);
        HoldToEar(shell);
        Assert.True(shell.shellSource.timeSamples >= stopped);
        EngineHost.Seconds(1.5f);
        Click();
        Assert.True(EngineHost.Until(() => room.ear.heard.Contains("ShellSectionB0"), 5f));
    }

    // Filling the cave brings Eliza on and down again; powering down, her eyes show error glyphs that change every
    // tenth of a second, not every frame, and the blank beats of their flicker (a fifth of a second) stay blank.
    [Fact]
    public void PoweringDownEyesChangeTheirErrorGlyphEveryTenthOfASecond()
    {
        Enter();
        ElizaEyeStates eyes = Get<ElizaEyeStates>(room.level, "elizaEyes");
        eyes.timeBetweenFlickersLong = 0.2f;
        Blow(room.items["Cave"], 1f);
        Assert.True(EngineHost.Until(() => eyes.currentState == ElizaEyeStates.ElizaEyeState.EyesTurningOff, 15f));
        int held = 0, longest = 0;
        string shown = eyes.rendererLeft.text;
        for (int i = 0; i < 15; i++)
        {
            EngineHost.Frame();
            held = eyes.rendererLeft.text == shown ? held + 1 : 0;
            shown = eyes.rendererLeft.text;
            longest = Mathf.Max(longest, held);
        }
        Assert.True(longest >= 3, "longest hold " + longest + " frames");
        int blank = 0;
        while (eyes.currentState == ElizaEyeStates.ElizaEyeState.EyesTurningOff && blank < 6)
        {
            EngineHost.Frame();
            blank = eyes.rendererLeft.text == "" ? blank + 1 : 0;
        }
        Assert.Equal(6, blank);
    }
}
