using UnityEngine;
using Xunit;
using static SceneKit;

public class WhaleTests : ArchiveWorld
{
    const string Whale = "VVR_ARCHIVE_WHALE";
    ObjectPlug[] plugs = new ObjectPlug[3];
    Transform[] outlets = new Transform[3];
    VVRConsumable[] barnacles = new VVRConsumable[4];
    Headset prize;
    GameObject sparkle, whale;
    AudioLoop cleanMusic, glitchMusic;
    WhaleTalkerController talker;

    public WhaleTests()
    {
        Level(Whale, BuildWhale);
    }

    // Bernice: three outlets and their cables, barnacles, her voice lighting the screens, two music layers, the
    // headset she gives with its sparkle, the box that keeps it near.
    void BuildWhale(EagerScene scene)
    {
        Transform s = scene.transform;
        RootScene.Visual(whale = Make("Bernice", s, new Vector3(0, 2, 8)), "Whale");
        Material hide = RootScene.Mat("Barnacle");
        for (int i = 0; i < 3; i++)
        {
            BoxCollider hole = TriggerBox("Outlet" + i, s, new Vector3(-1.2f + 1.2f * i, 1.2f, 2.3f), Vector3.one * 0.5f);
            hole.tag = "Outlet";
            outlets[i] = Add<WhaleOutlet>(hole.gameObject).transform;
            GameObject plug = Prop("Plug" + i, s, new Vector3(-1.2f + 1.2f * i, 0, 2.5f), 0.2f);
            plugs[i] = Add<ObjectPlug>(plug, "connectAudioEvent", RootScene.Sfx(plug.transform, "Connect"), "disconnectAudioEvent", RootScene.Sfx(plug.transform, "Disconnect"));
        }
        for (int i = 0; i < 4; i++)
        {
            barnacles[i] = Consumable("Barnacle" + i, s, new Vector3(-0.15f + 0.1f * i, -0.3f, 1.2f), VVRConsumable.objectState.wholeStatic);
            barnacles[i].GetComponent<Renderer>().sharedMaterial = hide;
        }
        (prize = LyingHeadset("VVR_BOID_DREAM", s, new Vector3(0, 0, 1.5f))).gameObject.SetActive(false);
        (sparkle = Make("HeadsetSparkle", s)).SetActive(false);
        VVRDialogueSource voice = Voice("BerniceVoice", whale.transform);
        talker = Add<WhaleTalkerController>(voice.gameObject, "Loudness", Add<AudioSourceLoudness>(voice.gameObject), "LoudnessCurve", RootScene.Rise(),
            "ScreenMat", RootScene.Mat("Screen"), "GlowMat", RootScene.Mat("Glow"));
        WhaleSequenceScriptableObject content = ScriptableObject.CreateInstance<WhaleSequenceScriptableObject>();
        content.dialogue = new WhaleDialogue
        {
            aBerniceMonologue = Lines("Monologue", 6, 3f), aBerniceMonologueInterruptions = Lines("Interruption", 2), aFinishPluggingCables = Lines("FinishPlugging", 1)[0],
            bBarnaclePleas = Lines("Plea", 2), bBarnacleInterruptions = Lines("BarnacleCredit", 2), bBarnacleEncouragement = Lines("Encourage", 2),
            cBerniceThanks = Lines("Thanks", 2), dBernicePassDialogue = Lines("Pass", 2), dBerniceHints = Lines("Hint", 2)
        };
        content.dialogue.aBerniceMonologue[0].clip = Tone("Monologue0", 3f);
        VVR_Whale manager = Add<VVR_Whale>(scene.gameObject, "tweakables", content, "whale", whale, "plugs", plugs, "outlets", outlets, "barnacles", barnacles,
            "partiallyConsumedBarnacles", new Renderer[0], "headset", prize.GetComponent<ObjectBase>(), "headsetEffect", sparkle,
            "whaleDialogueSource", voice, "cleanMusic", cleanMusic = RootScene.Loop(s, "CleanMusic"), "glitchMusic", glitchMusic = RootScene.Loop(s, "GlitchMusic"));
        Add<WhaleBoundingBox>(TriggerBox("WhaleBounds", s, new Vector3(0, 0, 1.5f), Vector3.one).gameObject, "whaleSceneLogic", manager);
    }

    static float Volume(AudioLoop loop) { return loop.GetComponent<GvrAudioSource>().volume; }
    float BlockScale() { return whale.GetComponent<Renderer>().sharedMaterial.GetFloat("_BlockScale"); }

    // Swipes across the pad for the vacuum, then holds the pad's bottom half clicked to suck.
    static void Vacuum(Vector3 at, float seconds)
    {
        PointAt(at);
        EngineHost.Seconds(0.5f);
        Swipe(new Vector2(0.1f, 0.5f), new Vector2(0.9f, 0.5f));
        EngineHost.Seconds(1f);
        HoldVacuum(true, seconds);
    }

    // Bernice talks (screens glowing) with two cables in; the player plugs the last: the clean music takes over, her
    // form settles and her barnacles can be vacuumed. Cleaned, she thanks the player, the headset appears, and the
    // archive moves on to Hernandez.
    [Fact]
    public void PluggedAndCleanedWhaleGivesTheHeadset()
    {
        PersistentDataManager.OverwriteHasVaccum(true);
        StartIn(Whale);
        Wait(() => EagerScenes.SceneIsLoaded("VVR_BOID_DREAM"), 3f);
        Assert.Equal(new Vector2(0.3f, 0.6f), new Vector2(Volume(cleanMusic), Volume(glitchMusic)));
        Assert.Equal(3.5f, BlockScale(), 3);
        Assert.False(barnacles[0].GetComponent<Collider>().enabled);
        EngineHost.Seconds(2.5f);
        Assert.Equal(0.5f, talker.ScreenMat.GetFloat("_Volume"), 2);
        Grab(plugs[2].gameObject);
        PointAt(outlets[2].position);
        Wait(() => plugs[2].pluggedIn && !Manipulator.instance.isGrabbing(), 3f);
        Assert.Equal(new Vector2(1, 0), new Vector2(Volume(cleanMusic), Volume(glitchMusic)));
        Wait(() => barnacles[0].GetComponent<Collider>().enabled, 8f);
        Assert.Equal(5000f, BlockScale());
        Vacuum(barnacles[1].transform.position, 3f);
        Wait(() => prize.gameObject.activeSelf && sparkle.activeSelf, 5f);
        Assert.Equal(VVR_Archive.ArchiveStates.Hernandez, PersistentDataManager.GetArchiveState());
    }

    // Once the archive moved on, Bernice starts restored: cables in, barnacles gone, clean music, the headset
    // sparkling. Held, it stops sparkling; carried out of the box, it is put back, sparkling and floating.
    [Fact]
    public void RestoredWhaleKeepsHerHeadsetNear()
    {
        PersistentDataManager.OverwriteArchiveState(VVR_Archive.ArchiveStates.Hernandez);
        StartIn(Whale);
        Assert.True(System.Array.TrueForAll(plugs, p => p.pluggedIn) && plugs[0].targetTransformReference == outlets[1]);
        Assert.False(barnacles[0].GetComponent<Renderer>().enabled);
        Assert.True(Volume(cleanMusic) == 1 && prize.gameObject.activeSelf && sparkle.activeSelf);
        Vector3 start = prize.transform.position;
        Grab(prize.gameObject);
        EngineHost.Frame();
        Assert.False(sparkle.activeSelf);
        PointAt(new Vector3(1f, 0, 1.1f));
        EngineHost.Seconds(0.2f);
        Click();
        Wait(() => prize.transform.position == start && sparkle.activeSelf, 1f);
        Assert.False(prize.rb.useGravity);
    }
}
