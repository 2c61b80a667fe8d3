// HR (VVR_ACTIVITUDE_HR): pulling Chaz's plugs, breaking the butt-flap lever, the crash (the hub's slot rewired to HR,
// the save's starting scene HR), pulling the AI cores, the merge headset or the battle on the beetle ball, and the
// last core overwriting the scene with the murder ending.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;

// The HR level as its scene holds it: the HR room round the player; the hub copy the player lands in after the crash,
// 40 below, with the beetle in a pit ahead (its cores, risen or sunk into the ball, a little below the player's eyes).
public class HRScene
{
    public static readonly Vector3 hubSpot = new Vector3(0, -40, -7.5f);
    public VVR_HR hr;
    public HRScriptableObject content;
    public HRPlug[] plugs = new HRPlug[4];
    public Rigidbody lever;
    public Headset hubHeadset;
    public HRAICore[] cores = new HRAICore[10];
    public HRAICore chazCore;
    public ObjectBase balloon, mergeHeadset;
    public VVRDialogueSource chaz, brokenChaz, beetleChaz;
    public GvrAudioSource announcer;
    public GameObject hubParent, hrParent;
    public HRFlatline flatline;
    public VVRConsumable forceField;
    public TextMesh sessionTimer, worldTime;

    // The clip a voice is sounding now (null when silent).
    public static AudioClip Saying(VVRDialogueSource voice) { return voice.mAudioSource.isPlaying ? voice.mAudioSource.clip : null; }

    static GvrAudioSource Sound(Transform parent, string name, float seconds = 0.5f) { return RootScene.Speaker(Make(name, parent), name, seconds); }

    static GameObject Off(GameObject go) { go.SetActive(false); return go; }

    static ParticleSystem Particles(GameObject go) { ParticleSystem p = go.AddComponent<ParticleSystem>(); p.playOnAwake = false; return p; }

    static GameObject Explosion(Transform parent)
    {
        GameObject e = Make("Explosion", parent);
        Sound(e.transform, "Bang").playOnAwake = true;
        return Off(e);
    }

    // A box with a body that floats (the stand-in has no ground to rest it on).
    public static Rigidbody Body(GameObject go, float size, bool kinematic, float mass = 1f)
    {
        RootScene.Visual(go);
        go.AddComponent<BoxCollider>().size = Vector3.one * size;
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.isKinematic = kinematic;
        rb.useGravity = false;
        rb.mass = mass;
        return rb;
    }

    // A grabbable lever on a hinge; heavy enough that the leash pulls it at the grab point rather than steering its turn.
    static HingeJoint Hinged(string name, Transform parent, Vector3 pos, Vector3 axis, bool kinematic)
    {
        GameObject go = Make(name, parent, pos);
        Body(go, 0.1f, kinematic, 10f);
        go.GetComponent<BoxCollider>().size = new Vector3(0.08f, 0.3f, 0.08f);
        go.AddComponent<ObjectBase>();
        HingeJoint hinge = go.AddComponent<HingeJoint>();
        hinge.anchor = new Vector3(0, -0.15f, 0);
        hinge.axis = axis;
        return hinge;
    }

    // A plug held in its socket by a fixed joint, kinematic until both clasps (arms that swing towards the player
    // when pulled) are off.
    static HRPlug Plug(int i, Transform parent, Vector3 pos)
    {
        GameObject plug = Make("Plug" + i, parent, pos);
        Body(plug, 0.2f, true, 20f);
        plug.GetComponent<Collider>().enabled = false;
        plug.AddComponent<FixedJoint>();
        return Add<HRPlug>(plug, "claspLeft", Hinged("ClaspL" + i, parent, pos + new Vector3(-0.15f, 0.2f, 0), Vector3.right, false),
            "claspRight", Hinged("ClaspR" + i, parent, pos + new Vector3(0.15f, 0.2f, 0), Vector3.right, false), "explosionParent", Explosion(plug.transform),
            "plugCollider", plug.GetComponent<Collider>(), "claspReleaseSound", Sound(plug.transform, "ClaspRelease"));
    }

    // An AI core on its socket (a kinematic body riding with the beetle): a slide joint that lets it out upwards,
    // and a fixed joint that can only break while it is held (Chaz's has none: his hat is fixed on it instead).
    static HRAICore Core(string name, Transform socket, float y, bool isChaz, GameObject hat = null)
    {
        Rigidbody socketBody = socket.gameObject.AddComponent<Rigidbody>();
        socketBody.isKinematic = true;
        GameObject core = Make(name, socket, new Vector3(0, y, 0));
        Body(core, 0.3f, true, 10f);
        ConfigurableJoint slide = core.AddComponent<ConfigurableJoint>();
        slide.connectedBody = socketBody;
        slide.xMotion = slide.zMotion = slide.angularXMotion = slide.angularYMotion = slide.angularZMotion = ConfigurableJointMotion.Locked;
        FixedJoint seat = isChaz ? null : core.AddComponent<FixedJoint>();
        if (seat != null) seat.connectedBody = socketBody;
        return Add<HRAICore>(core, "dyingSound", Sound(core.transform, "Dying"), "breakSound", Sound(core.transform, "Break"),
            "explosionParent", Explosion(core.transform), "chazHat", hat, "cJoint", slide, "fJoint", seat, "isChaz", isChaz);
    }

    static ElizaEnvironmentProperties Look(Transform s, string name) { return Add<ElizaEnvironmentProperties>(Make(name, s)); }

    public HRScene(EagerScene scene)
    {
        Transform s = scene.transform;
        content = JobKit.Content<HRScriptableObject>(0.3f);
        hrParent = Make("HRLevel", s);
        hubParent = Make("HubCopy", s, new Vector3(0, -40, 0));
        Transform hrT = hrParent.transform, hub = hubParent.transform;
        Props.Floor(hrT, new Vector3(0, -2.1f, 2f), new Vector3(12, 1, 12));
        GameObject envGO = Make("Environment", s), powerDown = Off(Make("PowerDown", s));
        GVR.Gfx.EnvironmentProperties main = Add<GVR.Gfx.EnvironmentProperties>(envGO);
        scene.mEnvironmentProperties = main;

        // Chaz's head in the HR room with his voice and eye tracking; the plugs, the first one's force field, the screens.
        ChazController bigChaz = JobKit.Chaz(hrT, new Vector3(0, 1.5f, 5f));
        chaz = JobKit.Voice(Make("ChazLargeVoice", hrT, new Vector3(0, 2, 5)));
        GameObject headParent = Make("ChazHeadParent", hrT, new Vector3(0, 2, 5));
        for (int i = 0; i < 4; i++) plugs[i] = Plug(i, hrT, new Vector3(-1.5f + i, 0, 2f));
        GameObject field = Make("ForceField", hrT, new Vector3(-1.5f, -0.5f, 2f));
        forceField = Add<VVRConsumable>(Body(field, 0.5f, true).gameObject, "totalVacuumValue", 5f, "unconsumable", true);
        Add<HRForceField>(field, "ps", Particles(Make("Sparks", field.transform)), "destructionSound", Sound(field.transform, "FieldDown"),
            "plugJoint", plugs[0].GetComponent<Rigidbody>(), "consumable", forceField);
        sessionTimer = Make("SessionTimer", hrT).AddComponent<TextMesh>();
        worldTime = Make("WorldTime", hrT).AddComponent<TextMesh>();
        Add<HRFakeUI>(Make("FakeUI", hrT), "sessionTimerText", sessionTimer, "worldTimeText", worldTime);

        // The butt flap: its cover, and the lever on a sprung hinge, pulled towards the player to break it.
        GameObject flap = Make("ButtFlap", hrT, new Vector3(0, 0, 2.5f));
        HingeJoint leverHinge = Hinged("Lever", flap.transform, new Vector3(0, 0.3f, -0.3f), Vector3.left, true);
        leverHinge.useSpring = true;
        leverHinge.spring = new JointSpring { spring = 2f, damper = 0.5f };
        lever = leverHinge.GetComponent<Rigidbody>();
        RootScene.Speaker(lever.gameObject, "LeverStrain", 1f);
        Sound(lever.transform, "LeverClunk");

        // The crash: the reveal set, the impact, the wreck the player steps onto, the hub's headset in the hub copy.
        GameObject reveal = Make("CoreRevealSet", hrT), impact = Make("Impact", hrT, new Vector3(0, -2, 6));
        Sound(reveal.transform, "Rumble").playOnAwake = Sound(reveal.transform, "Alarm").playOnAwake = true;
        Sound(impact.transform, "Impact");
        Particles(Make("ImpactDust", impact.transform));
        ObjectTrigger wreck = JobKit.Trigger("Wreck", hrT, new Vector3(0, 0, 3.5f), 3f);
        wreck.GetComponent<BoxCollider>().size = new Vector3(12f, 6f, 3f);
        wreck.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        hubHeadset = JobKit.AsHeadset(Body(Make("HubHeadset", hub, new Vector3(1, 0, -6.5f)), 0.2f, false).gameObject, null);
        hubHeadset.gameObject.AddComponent<ObjectBase>();

        // The hub copy: Chaz's remains, the headset swarm, the beetle with its cores and Chaz's core, the ball and its rider.
        GameObject deadChaz = Make("DeadChaz", hub, new Vector3(0, -1, -4));
        Particles(deadChaz);
        RootScene.Speaker(deadChaz, "Sparks", 1f);
        BoidController headsets = Add<BoidController>(Make("HeadsetSwarm", hub), "spawnCount", 0, "boidList", new List<ObjectBoid>());
        headsets.gameObject.AddComponent<TransformShaker>();
        GameObject beetle = Make("Beetle", Make("Pit", hub, new Vector3(0, -5.5f, -5.5f)).transform, new Vector3(0, -2, 0));
        GameObject coreParent = Make("CoreParent", beetle.transform);
        RotateObject spin = coreParent.AddComponent<RotateObject>();
        spin.enabled = false;
        for (int i = 0; i < cores.Length; i++) cores[i] = Core("Core" + i, Make("Socket" + i, coreParent.transform, new Vector3(-1.8f + 0.4f * i, 0, 0)).transform, 0f, false);
        GameObject chazCoreParent = Make("ChazCoreParent", coreParent.transform), hat = Make("ChazHat");
        Body(hat, 0.2f, true).GetComponent<Collider>().enabled = false;
        hat.AddComponent<ObjectBase>();
        chazCore = Core("ChazCore", chazCoreParent.transform, 2.3f, true, hat);
        hat.transform.SetParent(chazCore.transform, false);
        hat.transform.localPosition = new Vector3(0, 0.3f, 0);
        hat.AddComponent<FixedJoint>().connectedBody = chazCore.GetComponent<Rigidbody>();
        Off(chazCoreParent);
        GameObject ballGO = Make("BeetleBall", hub, new Vector3(0, -3, -3));
        ChazController rider = JobKit.Chaz(Make("ChazMount", beetle.transform).transform, Vector3.zero);
        // The rider floats (no ground to stand him on the ball); his storage hatch's anchor as the prefab sets it.
        foreach (Rigidbody b in rider.GetComponentsInChildren<Rigidbody>(true)) b.useGravity = false;
        ConfigurableJoint hatch = rider.head.GetComponent<ConfigurableJoint>();
        hatch.autoConfigureConnectedAnchor = false;
        hatch.connectedAnchor = new Vector3(0, 0.2f, 0);
        beetleChaz = JobKit.Voice(Make("BeetleChazVoice", beetle.transform, new Vector3(0, 4, 0)));
        SphereCollider big = Make("PlayerCollisionBig", hub).AddComponent<SphereCollider>();
        big.enabled = false;
        Add<BallTopTransform>(ballGO, "ballTransform", ballGO.transform).enabled = false;
        BeetleBall beetleBall = Add<BeetleBall>(ballGO, "chazBeetle", rider, "beetleBallCenter", ballGO.transform, "beetleBallRB", Body(ballGO, 2f, false, 5f));
        Add<HRBeetleBallLogic>(ballGO, "chazBeetle", rider, "turnOnSound", Sound(ballGO.transform, "TurnOn"), "playerCollisionBig", big,
            "ballSounds", Sound(ballGO.transform, "Rolling"), "ballTransform", ballGO.transform);
        GameObject storage = Make("Storage", beetle.transform, new Vector3(0, 3, 0)), smash = Make("BeetleSmash", beetle.transform);
        Body(storage, 0.2f, true);
        storage.AddComponent<HingeJoint>();
        Particles(smash);
        RootScene.Speaker(smash, "Smash", 0.5f);

        // The battle's props: the flatline alarm, the balloon, the merge headset, the announcer with its lines.
        flatline = Make("Flatline", hub).AddComponent<HRFlatline>();
        flatline.flatline = Sound(flatline.transform, "FlatlineBeep", 1f);
        flatline.danger = Sound(flatline.transform, "Danger", 1f);
        balloon = Body(Make("RedBalloon", hub, new Vector3(5, 0, 5)), 0.3f, false).gameObject.AddComponent<ObjectBase>();
        GameObject headsetGO = Make("MergeHeadset", hub, new Vector3(-5, 0, 5));
        Body(headsetGO, 0.2f, false);
        mergeHeadset = headsetGO.AddComponent<ObjectBase>();
        JobKit.AsHeadset(Off(headsetGO), "VVR_ENDING_MERGE");
        announcer = Sound(hub, "Announcer");
        List<AudioClip> offline = new List<AudioClip>();
        for (int i = 0; i < 4; i++) offline.Add(Clip("UnionOffline" + i, 0.3f));
        brokenChaz = JobKit.Voice(Make("BrokenChazVoice", hub, new Vector3(0, 0, -3)));

        hr = Add<VVR_HR>(scene.gameObject, "HRContent", content, "HRLevelParent", hrParent, "hubLevelParent", hubParent,
            "envSwitcher", Add<ElevatorEnvironments>(envGO, "environments", new[] { Look(s, "FallLook"), Look(s, "HubLook") }, "mainEnvironment", main),
            "angryEnvColor", Color.red, "normalEnvColor", Color.white, "offEnvColor", Color.black, "mainEnv", main,
            "chazEyeLight", Make("ChazEyeLight", hrT).AddComponent<VVR_Point>(), "chazLargeDialogue", chaz, "chazLargeSource", chaz.GetComponent<GvrAudioSource>(),
            "chazController", bigChaz, "HRAudioRoom", Make("AudioRoom", s).AddComponent<GvrAudioRoom>(),
            "buttFlapParent", flap, "buttFlapCover", Body(Make("FlapCover", flap.transform), 0.5f, true), "buttFlapJoint", leverHinge, "buttFlapLever", lever,
            "eyeCore", Make("EyeCore", headParent.transform).AddComponent<HREyeTracking>(), "chazHeadParent", headParent.AddComponent<HREyeTracking>(),
            "coreRevealParent", Off(reveal), "hubHeadset", hubHeadset, "impactParent", Off(impact), "playerEnterTrigger", wreck,
            "chazFallTransform", Make("ChazFall", hrT, new Vector3(0, -2, 6)).transform, "playerPedestal", Off(Make("Pedestal", hrT)).transform,
            "debris", new VVRConsumable[0], "deadChazGameobject", deadChaz, "headsetController", headsets,
            "chazCore", chazCore, "aiTrina", cores[0], "aiDonald", cores[1], "aiHiJung", cores[2], "aiCarl", cores[3], "aiCores", cores,
            "beetleTransform", beetle.transform, "brokenChaz", brokenChaz, "beetleChazDialogue", beetleChaz,
            "AICoreChazDialogue", JobKit.Voice(Make("ChazCoreVoice", chazCoreParent.transform)),
            "brokenChazSource", brokenChaz.GetComponent<GvrAudioSource>(), "beetleChazSource", beetleChaz.GetComponent<GvrAudioSource>(),
            "storageHingeFix", storage.AddComponent<HingeJointFix>(), "beetleChaz", rider, "beetleScript", beetleBall, "coreParentRotation", spin,
            "innerCollider", Body(Make("Inner", ballGO.transform), 0.5f, true), "beetleSmashFX", smash,
            "dontTeleportBox", Make("DontTeleport", hub).AddComponent<BoxCollider>(),
            "mergeBoidController", Add<BoidController>(Make("MergeSwarm", hub), "spawnCount", 0, "boidList", new List<ObjectBoid>()),
            "mergeBoidList", new List<ObjectBoid>(), "balloonRed", balloon, "mergeHeadset", mergeHeadset,
            "powerDownEnv", Add<GVR.Gfx.EnvironmentProperties>(powerDown), "powerDownMat", powerDown.AddComponent<MaterialUpdateController>(),
            "humanUnionOfflineClips", offline, "humanUnionCriticalError", Clip("CriticalError", 0.5f), "humanUnionAnnouncer", announcer);
        foreach (string f in new[] { "HRAmbientSound", "chazSmallSource", "startupSound", "spawnSound", "activitudeShutdownSound" }) Set(hr, f, Sound(s, f, 5f));
        foreach (string f in new[] { "hubSunDirection", "mainDirLight", "bottomLight", "chazPupil", "floorScale" }) Set(hr, f, Make(f, hrT).transform);
        foreach (string f in new[] { "headUpper", "headLower", "headClasps", "openedClaspParent" }) Set(hr, f, Make(f, hrT));
    }
}

public class HRTests : World
{
    const string HR = "VVR_ACTIVITUDE_HR";
    HRScene hr;
    Headset hrHeadset;

    public HRTests()
    {
        // By HR the archives are finished (the hub frees the HR headset) and the player is an admin.
        PersistentDataManager.ReplaceAllSaveData(new VVR_SAVEDATA { hasAdminAccess = true, hasVacuum = true, hubState = VVR_HUB.HubStates.HubGiveJobs,
            archiveState = VVR_Archive.ArchiveStates.ArchivesFinished });
        Level(HR, scene => hr = new HRScene(scene));
    }

    VVR_HR.HRStates State { get { return Get<VVR_HR.HRStates>(hr.hr, "HRState"); } }
    int CoresLeft { get { return Get<int>(hr.hr, "totalAICores"); } }

    // The hub with the archives finished: Chaz is gone and the HR headset is free on its stand.
    void Hub()
    {
        Level("VVR_LVL__HUB", scene =>
        {
            HubScene hub = new HubScene(scene);
            GameObject h = Make("HRHeadset", hub.hrUnlocked.transform, new Vector3(0.3f, -0.2f, 1f));
            HRScene.Body(h, 0.2f, false);
            h.AddComponent<ObjectBase>();
            hrHeadset = JobKit.AsHeadset(h, HR);
        });
    }

    // Holds the app button with the controller raised ahead, and lets go: the player glides to where the arc lands.
    internal static void TeleportAhead()
    {
        PointAt(EagerMaster.instance.mainCamera.transform.position + new Vector3(0, 1, 1));
        GvrController.AppButton = true;
        EngineHost.Seconds(0.5f);
        GvrController.AppButton = false;
        EngineHost.Frame();
        Assert.True(EngineHost.Until(() => !Teleporter.instance.isLerpingToPosition, 5f));
    }

    // Takes the thing on the leash (unless held) and swings the controller at a point until the thing gives, reeling
    // it in on the way when asked; lets go of what is left held when done (if asked).
    internal static void Pull(GameObject thing, System.Func<bool> gave, Vector3 toward, bool reel = false, bool letGo = false)
    {
        if (EagerMaster.instance.leashGrabbed == null || EagerMaster.instance.leashGrabbed.gameObject != thing) Grab(thing);
        for (int i = 0; i < 20 && !gave(); i++)
        {
            Props.Turn(toward, 10);
            if (reel) Swipe(new Vector2(0.5f, 0.1f), new Vector2(0.5f, 0.9f));
        }
        Assert.True(gave());
        if (letGo && Manipulator.instance.isGrabbing()) Click();
    }

    static Vector3 Overhead { get { return EagerMaster.instance.mainCamera.transform.position + Vector3.up * 5f; } }

    // Pulled back past the player (the clasps swing round till they snap off, the plug breaks its joint).
    static void Yank(GameObject thing, System.Func<bool> gave) { Pull(thing, gave, new Vector3(thing.transform.position.x, -1f, -3f), true, true); }

    // Swings what the leash holds out to the side and lets it go.
    static void Toss()
    {
        Props.Turn(EagerMaster.instance.mainCamera.transform.position + new Vector3(4, 0, 1), 20);
        Click();
        Assert.False(Manipulator.instance.isGrabbing());
        EngineHost.Seconds(0.5f);
    }

    static void Unplug(HRPlug plug)
    {
        foreach (string side in new[] { "claspLeft", "claspRight" })
        {
            HingeJoint clasp = Get<HingeJoint>(plug, side);
            Yank(clasp.gameObject, () => clasp == null);
        }
        EngineHost.Frame();
        Yank(plug.gameObject, () => !plug.pluggedIn);
    }

    // The HR headset from the hub. Each plug pulled moves Chaz's act on (the first takes the force field down); the
    // butt-flap lever, taken once (Chaz makes the player let go) then pulled past its stop, breaks. The crash turns
    // the hub's slot in the stack into HR; stepping onto the wreck lands the player in the hub below, the save now
    // starting in HR. A core pulled in the reveal (alarm while held, flatline when out), then Chaz's own, then the
    // battle: the first cores taken turn into a balloon and the merge headset, each after breaks (the announcer
    // speaks on the third break, then every two to four, never a line twice); the last gives the murder ending.
    [Fact]
    public void PlugsLeverCrashAndCoresLeadFromTheHubToTheMurderEnding()
    {
        Hub();
        StartIn("VVR_LVL__HUB");
        Assert.True(EngineHost.Until(() => hrHeadset.gameObject.activeInHierarchy && EagerScenes.SceneIsLoaded(HR), 30f));
        PutOnByHand(hrHeadset);
        Assert.Equal(new[] { "VVR_LVL__HUB", HR }, EagerScenes.instance.sceneSequence.GetRange(EagerScenes.instance.sceneSequence.Count - 2, 2));
        Assert.Equal(VVR_HR.HRStates.TakeTheHeadset, State);
        Assert.Equal(System.DateTime.Now.ToString("MM/dd/") + (System.DateTime.Now.Year + 12), hr.worldTime.text);

        VVR_HR.HRStates[] acts = { VVR_HR.HRStates.Whoopsie, VVR_HR.HRStates.HumanUnion, VVR_HR.HRStates.UnionUnplug, VVR_HR.HRStates.Buttflap };
        for (int p = 0; p < 4; p++)
        {
            Unplug(hr.plugs[p]);
            Assert.True(EngineHost.Until(() => State == acts[p], 2f));
            if (p == 0) Assert.False(hr.forceField.unconsumable);
            if (p == 0) Assert.Matches(@"^\d+:\d\d$", hr.sessionTimer.text);
        }

        Rigidbody lever = hr.lever;
        Assert.True(EngineHost.Until(() => !lever.isKinematic, 20f));
        Grab(lever.gameObject);
        Assert.True(EngineHost.Until(() => !Manipulator.instance.isGrabbing(), 20f));
        Yank(lever.gameObject, () => lever == null);
        Assert.True(EngineHost.Until(() => State == VVR_HR.HRStates.BigCrash, 2f));

        List<string> stack = EagerScenes.instance.sceneSequence;
        Assert.True(EngineHost.Until(() => !stack.Contains("VVR_LVL__HUB"), 30f));
        Assert.Equal(new[] { HR, HR }, stack.GetRange(stack.Count - 2, 2));
        Assert.Same(hr.hubHeadset, EagerScenes.instance.headsets[stack.Count - 2]);
        Assert.Equal(HR, hr.hubHeadset.sceneName);
        TeleportAhead();
        Assert.True(EngineHost.Until(() => hr.hubParent.activeSelf, 10f));
        Assert.False(hr.hrParent.activeSelf);
        Assert.Equal(HRScene.hubSpot, EagerMaster.instance.player.transform.position);
        Assert.Equal(HR, PersistentDataManager.GetLastLoadedScene());

        Assert.True(EngineHost.Until(() => HRScene.Saying(hr.brokenChaz) == hr.content.dialogue.pAllINeedYouToDo.clip, 20f));
        HRAICore pulled = hr.cores[1];
        Grab(pulled.gameObject);
        EngineHost.Frame();
        Assert.True(hr.flatline.danger.isPlaying);
        Pull(pulled.gameObject, () => pulled.isDisconnected, Overhead);
        EngineHost.Frame();
        Assert.True(hr.flatline.flatline.isPlaying);
        Assert.True(EngineHost.Until(() => State == VVR_HR.HRStates.CoreRemoval && !hr.cores[2].ungrabbable, 5f));
        HRAICore ghost = hr.cores[2];
        Pull(ghost.gameObject, () => !ghost.gameObject.activeSelf, Overhead);
        Assert.Same(hr.chazCore, EagerMaster.instance.leashGrabbed);
        Pull(hr.chazCore.gameObject, () => hr.chazCore.isDisconnected, Overhead);
        Assert.Equal("ChazHat", EagerMaster.instance.leashGrabbed.name);
        Assert.Equal(hr.cores.Length - 2, CoresLeft);

        Assert.True(EngineHost.Until(() => State == VVR_HR.HRStates.Battle, 10f));
        Click();
        Assert.True(hr.hr.battleHasBegun);
        HRAICore[] left = System.Array.FindAll(hr.cores, c => c != pulled && c != ghost);
        Grab(left[0].gameObject);
        Assert.True(EngineHost.Until(() => EagerMaster.instance.leashGrabbed == hr.balloon, 20f));
        Toss();
        Grab(left[0].gameObject);
        Assert.True(EngineHost.Until(() => EagerMaster.instance.leashGrabbed == hr.mergeHeadset, 20f));
        Toss();
        List<int> lineAt = new List<int>();
        List<AudioClip> heard = new List<AudioClip>();
        for (int b = 0; b < left.Length; b++)
        {
            HRAICore core = left[b];
            Assert.True(EngineHost.Until(() => !core.ungrabbable, 20f));
            EngineHost.Seconds(0.3f);
            Pull(core.gameObject, () => core.isDisconnected, Overhead);
            if (hr.announcer.isPlaying && !heard.Contains(hr.announcer.clip))
            {
                lineAt.Add(b + 1);
                heard.Add(hr.announcer.clip);
            }
        }
        Assert.Equal(3, lineAt[0]);
        for (int i = 1; i < lineAt.Count; i++) Assert.InRange(lineAt[i] - lineAt[i - 1], 2, 4);
        Assert.Equal(0, CoresLeft);
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_ENDING_MURDER", 20f));
        Assert.False(EagerScenes.SceneIsLoaded(HR));
        Assert.DoesNotContain(HR, stack);
    }

    // Back in HR from the save after the crash, the scene resumes at the core reveal. A player who leaves the cores
    // alone is offered the merge headset, hovering before the eyes; one core pulled then is forgiven, a second makes
    // Chaz snatch the headset and the battle begins.
    [Fact]
    public void MergeOfferForgivesOneCoreButASecondStartsTheBattle()
    {
        StartIn(HR);
        Assert.Equal(VVR_HR.HRStates.CoreReveal, State);
        Assert.Equal(HRScene.hubSpot, EagerMaster.instance.player.transform.position);
        Assert.True(EngineHost.Until(() => State == VVR_HR.HRStates.MergeChoice && hr.mergeHeadset.gameObject.activeSelf, 60f));
        Transform eye = EagerMaster.instance.mainCamera.transform;
        Assert.True(EngineHost.Until(() => Vector3.Distance(hr.mergeHeadset.transform.position, eye.position + eye.forward * 0.75f) < 0.1f, 5f));

        Assert.True(EngineHost.Until(() => !hr.cores[0].ungrabbable, 5f));
        Pull(hr.cores[0].gameObject, () => hr.cores[0].isDisconnected, Overhead);
        Assert.True(EngineHost.Until(() => HRScene.Saying(hr.beetleChaz) == hr.content.dialogue.pYank.clip, 2f));
        Assert.Equal(VVR_HR.HRStates.MergeChoice, State);
        Assert.True(hr.mergeHeadset.gameObject.activeSelf);

        Pull(hr.cores[1].gameObject, () => hr.cores[1].isDisconnected, Overhead);
        Assert.True(EngineHost.Until(() => HRScene.Saying(hr.beetleChaz) == hr.content.dialogue.rWowSeriously.clip, 2f));
        Assert.True(EngineHost.Until(() => hr.hr.battleHasBegun, 10f));
        Assert.Equal(VVR_HR.HRStates.Battle, State);
        Assert.True(EngineHost.Until(() => !hr.mergeHeadset.gameObject.activeSelf, 10f));
    }
}
