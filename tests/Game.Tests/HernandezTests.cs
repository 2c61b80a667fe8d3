// The archive stories: the boss Hernandez (VVR_ARCHIVE_HERNANDEZ, and his office after his death) and the robot Eliza
// (VVR_ARCHIVE_ELIZA), entered from the archive (VVR_ARCHIVE) by their headsets. StoryKit builds what their scenes hold
// (content assets with blank clips of set lengths); StoryWorld is the archive and what the player does in the stories.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static SceneKit;

// The player's ear on a voice: the lines it says, in order, as they start.
public class Ear : MonoBehaviour
{
    public VVRDialogueSource voice;
    public List<string> heard = new List<string>();

    void Update()
    {
        string line = StoryKit.Saying(voice);
        if (line != "" && (heard.Count == 0 || heard[heard.Count - 1] != line)) heard.Add(line);
    }

    public static Ear On(VVRDialogueSource voice) { return Add<Ear>(voice.gameObject, "voice", voice); }
}

public static class StoryKit
{
    public const string Archive = "VVR_ARCHIVE", HernandezScene = "VVR_ARCHIVE_HERNANDEZ", ElizaScene = "VVR_ARCHIVE_ELIZA";

    // A content asset with every line a blank clip of the given length (named after its field), one line in each
    // list, no hurry-ups.
    public static T Content<T>(float seconds) where T : ScriptableObject
    {
        T so = ScriptableObject.CreateInstance<T>();
        Fill(so, seconds, 0);
        return so;
    }

    static void Fill(object o, float s, int depth)
    {
        for (Type t = o.GetType(); t != null && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                if (ft == typeof(NPCDialogueClip)) f.SetValue(o, Line(f.Name, s));
                else if (ft == typeof(AudioClip)) f.SetValue(o, Clip(f.Name, s));
                else if (ft == typeof(NPCDialogueClip[])) f.SetValue(o, Lines(f.Name, 1, s));
                else if (ft == typeof(List<NPCDialogueClip>)) f.SetValue(o, new List<NPCDialogueClip>(Lines(f.Name, 1, s)));
                else if (ft == typeof(List<AudioClip>)) f.SetValue(o, new List<AudioClip> { Clip(f.Name, s) });
                else if (depth < 3 && ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && !ft.IsArray && !ft.IsGenericType
                    && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft != typeof(string) && ft != typeof(HurryUpDialogueUnit))
                {
                    object v = f.GetValue(o);
                    if (v == null) { v = Activator.CreateInstance(ft); f.SetValue(o, v); }
                    Fill(v, s, depth + 1);
                }
            }
    }

    public static NPCDialogueClip Line(string name, float seconds) { return new NPCDialogueClip { clip = Clip(name, seconds) }; }

    public static NPCDialogueClip[] Lines(string name, int count, float seconds)
    {
        NPCDialogueClip[] a = new NPCDialogueClip[count];
        for (int i = 0; i < count; i++) a[i] = Line(name + i, seconds);
        return a;
    }

    // The line a voice is saying now ("" when silent).
    public static string Saying(VVRDialogueSource voice)
    {
        List<DialoguePlaybackInstance> q = voice.GetClipQueue();
        return q != null && q.Count > 0 ? q[0].mClipData.clip.name : "";
    }

    public static VVRDialogueSource Voice(string name, Transform parent, Vector3 localPos = default)
    {
        GameObject go = Make(name, parent, localPos);
        RootScene.Speaker(go);
        return Add<VVRDialogueSource>(go);
    }

    public static GameObject Part(string name, Transform parent, bool on = true)
    {
        GameObject go = Make(name, parent);
        go.SetActive(on);
        return go;
    }

    public static Animator Animated(string name, Transform parent) { return Make(name, parent).AddComponent<Animator>(); }

    // A body with a box collider and a renderer that floats (the stand-in has no contact solver) and soon comes to rest.
    public static GameObject Body(string name, Transform parent, Vector3 localPos, float size, bool kinematic = false)
    {
        GameObject go = Make(name, parent, localPos);
        RootScene.Visual(go);
        go.AddComponent<BoxCollider>().size = Vector3.one * size;
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.isKinematic = kinematic;
        rb.drag = 4f;
        return go;
    }

    // Something vacuumed away that the vacuum builds back.
    public static VVRConsumable Piece(string name, Transform parent, Vector3 localPos)
    {
        return Add<VVRConsumable>(Body(name, parent, localPos, 0.4f, true), "totalVacuumValue", 2f, "currentObjectState", VVRConsumable.objectState.fullyConsumedStatic);
    }

    // A headset lying in a level, made from the headset prefab, leading to its scene.
    public static Headset LyingHeadset(string sceneName, Transform parent, Vector3 localPos)
    {
        GameObject go = UnityEngine.Object.Instantiate(EagerScenes.instance.headsetPrefab, parent);
        go.transform.localPosition = localPos;
        go.GetComponent<Rigidbody>().useGravity = false;
        Headset h = go.GetComponent<Headset>();
        h.sceneName = sceneName;
        return h;
    }

    // A Chaz robot as its prefab holds it: the head on its spring over the root positioner between the feet, the hips,
    // the eye and pupil, the lazer with its ash, voice and servo.
    public static ChazController Chaz(string name, Transform parent)
    {
        GameObject go = Make(name, parent);
        Transform s = go.transform;
        GameObject head = Body("Head", s, Vector3.up, 0.5f), root = Make("RootPositioner", s);
        root.AddComponent<Rigidbody>().isKinematic = true;
        head.AddComponent<SpringJoint>().connectedBody = root.GetComponent<Rigidbody>();
        GameObject footL = Make("FootL", s, new Vector3(-0.2f, 0, 0)), footR = Make("FootR", s, new Vector3(0.2f, 0, 0));
        footL.AddComponent<Rigidbody>().isKinematic = true;
        footR.AddComponent<Rigidbody>().isKinematic = true;
        GameObject eye = Make("Eye", head.transform), lazer = Part("Lazer", s, false);
        LineRenderer line = lazer.AddComponent<LineRenderer>();
        line.positionCount = 2;
        return Add<ChazController>(go, "head", head, "eyeGlowGO", Make("EyeGlow", head.transform),
            "rootPositioner", Add<RootPositioner>(root, "pos1", footL.transform, "pos2", footR.transform), "chazSpeak", Voice("Voice", head.transform),
            "leftHip", footL.AddComponent<HingeJoint>(), "rightHip", footR.AddComponent<HingeJoint>(), "chazEye", eye.transform,
            "chazPupil", Make("Pupil", eye.transform).transform, "eyeCenter", Make("EyeCenter", eye.transform).transform,
            "mouth", Make("Mouth", head.transform).transform, "particleIn", Make("ParticleIn", head.transform),
            "eyeDefault", Color.white, "eyeAngry", Color.red, "eyeColorMat", RootScene.Mat("ChazEye"), "glowColorMat", RootScene.Mat("ChazGlow"),
            "chazCameraRotate", Add<RotateObject>(Make("CameraRotate", head.transform)), "stepCurve", RootScene.Rise(),
            "lazerAshPrefab", Part("LazerAsh", s, false), "lazerLine", line, "lazerEnd", Make("LazerEnd", lazer.transform), "lazerGO", lazer,
            "leftStepSFX", RootScene.Sfx(s, "LeftStep"), "rightStepSFX", RootScene.Sfx(s, "RightStep"), "bodyStepSFX", RootScene.Sfx(s, "BodyStep"),
            "servoLoop", RootScene.Loop(s, "Servo"), "openSound", RootScene.Sfx(s, "Open"), "closeSound", RootScene.Sfx(s, "Close"));
    }
}

// The archive and what the player does in the stories: putting on a headset, reeling in, the vacuum, teleporting.
public abstract class StoryWorld : World
{
    protected Headset hernandezHeadset, elizaHeadset;

    protected StoryWorld()
    {
        Level(StoryKit.Archive, BuildArchive);
        Level(EagerScenes.jailLevel, scene => Add<VVR_Jail>(scene.gameObject));
    }

    // The archive as its scene holds it: the story headsets on their pedestals with their lights, the environment the
    // lights are pushed to, and Chaz's capture sequence with its swarm (switched off until armed).
    void BuildArchive(EagerScene scene)
    {
        Transform s = scene.transform;
        GVR.Gfx.EnvironmentProperties env = Add<GVR.Gfx.EnvironmentProperties>(Make("Environment", s));
        scene.mEnvironmentProperties = env;
        hernandezHeadset = StoryKit.LyingHeadset(StoryKit.HernandezScene, s, new Vector3(-1f, 0, 2f));
        elizaHeadset = StoryKit.LyingHeadset(StoryKit.ElizaScene, s, new Vector3(1f, 0, 2f));
        VVR_Point Light(string name) { return Add<VVR_Point>(Make(name, s), "intensity", 1f, "range", 2f); }
        GameObject capture = Make("ChazCapture", s);
        Add<VVR_Archive>(scene.gameObject, "environment", env, "whaleHeadset", Make("WhaleHeadset", s), "deadChazHeadset", Make("DeadChazHeadset", s),
            "elizaHeadset", elizaHeadset.gameObject, "hernandezHeadset", hernandezHeadset, "whaleLight", Light("WhaleLight"), "elizaLight", Light("ElizaLight"),
            "hernandezLight", Light("HernandezLight"), "lightSpawnCurve", RootScene.Rise(),
            "captureSequence", Add<PostHernandezChazCaptureSequence>(capture, "mChazController", StoryKit.Chaz("CaptureChaz", capture.transform),
                "chazDialogueSource", StoryKit.Voice("CaptureChazVoice", capture.transform), "chazChewsYouOut", StoryKit.Lines("ChazChewsYouOut", 2, 0.3f),
                "boidController", Add<BoidController>(Make("Swarm", s), "spawnCount", 0)));
    }

    // The game started at the archive with the story reached there: the player has the vacuum, with some fill, and
    // has heard the archive's message.
    protected void StartInArchive(VVR_Archive.ArchiveStates state, Action<VVR_SAVEDATA> story = null)
    {
        VVR_SAVEDATA save = new VVR_SAVEDATA { archiveState = state, hasBeenToArchives = true, archiveMessageHeard = true, hasVacuum = true, savedVacuumValue = 100f };
        if (story != null) story(save);
        PersistentDataManager.ReplaceAllSaveData(save);
        StartIn(StoryKit.Archive);
    }

    // Swipes down the touchpad reel the held thing in, until the condition holds.
    protected static void ReelIn(Func<bool> until)
    {
        for (int i = 0; i < 20 && !until(); i++) Swipe(new Vector2(0.5f, 0.1f), new Vector2(0.5f, 0.9f));
    }

    // A swipe across the touchpad switches between the leash and the vacuum.
    protected static void SwitchTool()
    {
        Swipe(new Vector2(0.9f, 0.5f), new Vector2(0.1f, 0.5f));
        EngineHost.Seconds(0.5f);
    }

    // With the vacuum out: points at the thing, finger on the top of the touchpad, and blows while holding the click.
    protected static void Blow(Component at, float seconds = 1.2f)
    {
        PointAt(at.transform.position);
        HoldVacuum(false, seconds);
    }

    protected static bool Whole(VVRConsumable c)
    {
        return c.currentObjectState == VVRConsumable.objectState.wholeStatic || c.currentObjectState == VVRConsumable.objectState.wholeShaking;
    }

    // Holding the app button, the player tilts the controller until the teleport arc lands nearest the spot, then
    // lets go and glides there.
    protected static void TeleportTo(Vector3 spot)
    {
        Vector3 to = spot - Camera.main.transform.position;
        float yaw = (float)Math.Atan2(to.x, to.z) * Mathf.Rad2Deg, best = 0f, bestMiss = float.MaxValue;
        GvrController.AppButton = true;
        for (float pitch = -60f; pitch <= 40f; pitch += 2f)
        {
            GvrController.Orientation = Quaternion.Euler(pitch, yaw, 0);
            EngineHost.Frame();
            float miss = Vector3.Distance(Teleporter.instance.teleportIndicator.transform.position, spot);
            if (Teleporter.instance.teleportIndicator.activeSelf && miss < bestMiss) { bestMiss = miss; best = pitch; }
        }
        GvrController.Orientation = Quaternion.Euler(best, yaw, 0);
        EngineHost.Frames(3);
        GvrController.AppButton = false;
        Assert.True(EngineHost.Until(() => !Teleporter.instance.isLerpingToPosition && Vector3.Distance(EagerMaster.instance.player.transform.position, spot) < 0.5f, 5f));
    }
}

// Hernandez's office, gym and restoration site as the scene holds them; the player arrives facing the office.
public class HernandezRoom
{
    public HernandezTweakablesScriptableObject content;
    public VVRDialogueSource voice;
    public Ear ear;
    public HernandezMovementController body;
    public FreeDrawStylus stylus;
    public GameObject whiteboard, elizaHeadset, chazParent;
    public HernandezLeafController foliage;
    public List<HernandezLeaf> outer = new List<HernandezLeaf>(), inner = new List<HernandezLeaf>();
    public VVRConsumable[] gym, weights, restoration;
    public HernandezBarbellController[] barbells = new HernandezBarbellController[2];
    public GvrAudioSource song;

    public HernandezRoom(EagerScene scene)
    {
        Transform s = scene.transform;
        Transform Spot(string name, float x, float z) { return Make(name, s, new Vector3(x, 0, z)).transform; }
        content = StoryKit.Content<HernandezTweakablesScriptableObject>(0.5f);
        HernandezTweakablesScriptableObject.HernandezDialogue d = content.hernandezDialogue;
        d.restorationMonologue = new[] { Section(0.3f), Section(0.6f), Section(0.99f) };
        d.deathPluckMonologueScared = StoryKit.Lines("deathPluckMonologueScared", 2, 0.5f);
        d.playerReturnedFeedback.feedbackDialogue = new List<AudioClip> { Clip("playerReturned", 0.5f) };
        d.greetPlayer = StoryKit.Line("greetPlayer", 3f);

        // The boss: a body moved by its velocity, his voice, his foliage of leaves with the Eliza headset at its heart.
        GameObject boss = Make("Hernandez", s, new Vector3(0, 0, 5f));
        boss.AddComponent<Rigidbody>().useGravity = false;
        RootScene.Visual(Make("Foot", boss.transform, new Vector3(0, -0.5f, 0)));
        Transform center = Make("Center", boss.transform, new Vector3(0, 0.5f, 0)).transform;
        voice = StoryKit.Voice("Voice", boss.transform, Vector3.up);
        ear = Ear.On(voice);
        body = Add<HernandezMovementController>(boss, "officeStandingPoint", Spot("OfficeStand", 0, 5f), "officeMemoPacingPointA", Spot("PaceA", -0.5f, 5f),
            "officeMemoPacingPointB", Spot("PaceB", 0.5f, 5f), "gymStandingPoint", Spot("GymStand", 4f, 6f), "gymLiftingPoint", Spot("GymLift", 4f, 6.5f),
            "restorationPlayerFollowPoints", new[] { Spot("Follow0", 2f, 3f), Spot("Follow1", -2f, 3f), Spot("Follow2", -2f, 6f), Spot("Follow3", 2f, 6f) },
            "footRenderer", boss.GetComponentInChildren<Renderer>(), "walkingBounce", RootScene.Rise());
        Transform leafBody = Make("Leaves", boss.transform, new Vector3(0, 0.75f, 0)).transform;
        GameObject core = Make("Core", leafBody);
        core.AddComponent<Rigidbody>().isKinematic = true;
        elizaHeadset = StoryKit.Body("ElizaHeadset", leafBody, new Vector3(0, 0.9f, 0.2f), 0.25f);
        Make("Eye", elizaHeadset.transform, new Vector3(0, 0, 0.1f));
        FixedJoint heart = elizaHeadset.AddComponent<FixedJoint>();
        heart.connectedBody = core.GetComponent<Rigidbody>();
        Add<ObjectHeadsetLOD>(elizaHeadset);
        Headset eliza = Add<Headset>(elizaHeadset, "sceneName", StoryKit.ElizaScene);
        HeadsetWrangler wrangler = Add<HeadsetWrangler>(Make("ElizaHeadsetWrangler", s), "headsetGO", elizaHeadset);
        wrangler.enabled = false;
        for (int i = 0; i < 10; i++) outer.Add(Leaf("Leaf" + i, leafBody, new Vector3(-0.6f + 0.3f * (i % 5), 0.3f * (i / 5), 0.4f)));
        inner.Add(Leaf("InnerLeaf0", leafBody, new Vector3(-0.9f, 0.6f, 0.2f)));
        inner.Add(Leaf("InnerLeaf1", leafBody, new Vector3(0.9f, 0.6f, 0.2f)));
        GameObject foliageGO = Make("Foliage", s, new Vector3(0, 0, 5f));
        RootScene.Speaker(foliageGO);
        foliage = Add<HernandezLeafController>(foliageGO, "attachSound", Clip("Attach", 0.2f), "detachSound", Clip("Detach", 0.2f), "mouthLeaf", outer[0],
            "outerLeaves", outer, "innerLeaves", inner, "innerHeadsetObj", elizaHeadset.GetComponent<ObjectBase>(), "innerHeadsetFixedJoint", heart);

        // The office: its curtain; the stylus jointed to the desk, with its stroke sounds; the whiteboard beside.
        GameObject curtainGO = Make("Curtain", s, new Vector3(0, 0, 4f));
        curtainGO.AddComponent<Animator>();
        OfficeCurtainController curtain = Add<OfficeCurtainController>(curtainGO, "teleportBlocker", Make("TeleportBlocker", curtainGO.transform).AddComponent<BoxCollider>());
        GameObject pen = StoryKit.Body("Stylus", s, new Vector3(1f, 0, 2f), 0.1f);
        RootScene.Visual(Make("PenMesh", pen.transform));
        pen.AddComponent<FixedJoint>().breakForce = 20f;
        GameObject sfx = Make("StylusSfx", pen.transform);
        stylus = Add<FreeDrawStylus>(pen, "mCursor", Make("Cursor", pen.transform).transform, "lineRendererMat", RootScene.Mat("Line"), "cursorMask", (LayerMask)1,
            "sfxModule", Add<FreedrawSfx>(sfx, "loopingSource", RootScene.Speaker(Make("Loop", sfx.transform)), "accentSource", RootScene.Speaker(Make("Accent", sfx.transform)),
                "loopingStrokeAudio", Clip("Stroke", 1f), "strokeAccents", new[] { Clip("Accent", 0.2f) }));
        whiteboard = Make("Whiteboard", s, new Vector3(-2.5f, 0, 4.5f));
        whiteboard.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.1f);

        // The gym (its equipment and the two weights, all vacuumed away), and what the restoration builds back.
        GameObject gymGO = Make("Gym", s, new Vector3(4f, 0, 6f)), restorationGO = Make("Restoration", s);
        gym = new[] { StoryKit.Piece("Bench", gymGO.transform, new Vector3(-1f, 0, -2f)), StoryKit.Piece("Rack", gymGO.transform, new Vector3(-0.5f, 0, -2f)) };
        weights = new VVRConsumable[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject w = StoryKit.Body("Weight" + i, gymGO.transform, new Vector3(-1.5f + i, 0.5f, -3f), 0.3f);
            RootScene.Speaker(w);
            Make("Dust", w.transform).AddComponent<ParticleSystem>();
            barbells[i] = Add<HernandezBarbellController>(w, "liftSoundUp", Clip("LiftUp", 0.2f), "liftSoundDown", Clip("LiftDown", 0.2f));
            weights[i] = Add<VVRConsumable>(w, "totalVacuumValue", 2f, "currentObjectState", VVRConsumable.objectState.fullyConsumedStatic);
        }
        restoration = new[] { StoryKit.Piece("Fern0", restorationGO.transform, new Vector3(-1.5f, 0, 2.5f)),
            StoryKit.Piece("Fern1", restorationGO.transform, new Vector3(-1f, 0.5f, 3f)), StoryKit.Piece("Fern2", restorationGO.transform, new Vector3(-2f, -0.5f, 3f)) };
        HernandezLiftingHand Hand(string name)
        {
            GameObject h = Make(name, boss.transform);
            h.AddComponent<Rigidbody>().isKinematic = true;
            return Add<HernandezLiftingHand>(h, "lift", RootScene.Rise(), "hernandezCenter", center);
        }

        // The helper C4, the giant Chaz who leans in over the office at the end (hidden till then), and the music.
        HernandezC4Helper c4 = Helper(s, content, curtain);
        chazParent = Make("GiantChaz", s, new Vector3(0, 3f, 3f));
        ChazController chaz = StoryKit.Chaz("Chaz", chazParent.transform);
        chazParent.AddComponent<Animator>();
        chazParent.SetActive(false);
        GameObject music = Make("Music", s);
        song = RootScene.Speaker(Make("Song", music.transform), "Song", 60f);

        Add<VVR_Hernandez>(scene.gameObject, "tweakables", content, "hDialogue", voice, "hernandezBody", body, "hernandezCenter", center,
            "gymConsumableGroup", Add<ConsumableGroup>(gymGO, "mConsumables", gym), "secondRestorationConsumableGroup", Add<ConsumableGroup>(restorationGO, "mConsumables", restoration),
            "officeCenter", Spot("OfficeCenter", 0, 4f), "mStylus", stylus, "barbellConsumableGroup", Add<ConsumableGroup>(Make("WeightGroup", s), "mConsumables", weights),
            "leafManager", foliage, "helperC4Controller", c4, "curtainController", curtain, "helpers", new[] { c4.GetComponent<HernandezHelperBody>() },
            "firstDropLeaf", outer[1], "liftingHands", new[] { Hand("HandL"), Hand("HandR") },
            "barbells", barbells, "giantAngryChaz", chaz, "chazParent", chazParent, "elizaHeadsetObj", elizaHeadset.GetComponent<ObjectHeadsetLOD>(),
            "elizaHeadset", eliza, "elizaHeadsetWrangler", wrangler, "chazLeanAnimator", chazParent.GetComponent<Animator>(), "glowArrowAnimator", StoryKit.Animated("GlowArrow", s),
            "musicController", Add<HernandezMusicController>(music, "musicSource", song, "musicBreakTimestamps", new[] { 0f, 20f, 40f },
                "postHernandezDeathTimestamp", 50f, "liftMusicSource", RootScene.Speaker(Make("LiftSong", music.transform), "LiftSong", 10f)));
    }

    static HernandezTweakablesScriptableObject.BuildPercentageDialogue Section(float built)
    {
        return new HernandezTweakablesScriptableObject.BuildPercentageDialogue { buildPercentage = built,
            buildReaction = StoryKit.Line("buildReaction" + built, 0.5f), leafFallReaction = StoryKit.Line("leafFallReaction" + built, 0.5f) };
    }

    static HernandezLeaf Leaf(string name, Transform parent, Vector3 localPos) { return Add<HernandezLeaf>(StoryKit.Body(name, parent, localPos, 0.2f)); }

    // The helper, C4, as the scenes hold him: a floating body that walks his paths, his voice and eyes, and the
    // points of his rounds (those he never reaches stand far off); he reports to the boss beside the office.
    public static HernandezC4Helper Helper(Transform s, HernandezTweakablesScriptableObject content, OfficeCurtainController curtain)
    {
        GameObject go = Make("C4", s, new Vector3(-4f, 0, 5f)), pivot = Make("Pivot", go.transform), spring = Make("Spring", go.transform);
        go.AddComponent<Rigidbody>().useGravity = false;
        pivot.AddComponent<Rigidbody>().isKinematic = true;
        spring.AddComponent<Rigidbody>().isKinematic = true;
        Add<HernandezHelperBody>(go, "meshPivot", pivot.GetComponent<Rigidbody>(), "bottomPoint", Make("Bottom", go.transform).transform,
            "bodySpring", spring.AddComponent<SpringJoint>(), "body", Add<ObjectBase>(StoryKit.Body("Shell", pivot.transform, Vector3.zero, 0.3f, true)), "path", new Transform[0]);
        VVRDialogueSource voice = StoryKit.Voice("C4Voice", go.transform);
        GameObject eyes = Make("Eyes", pivot.transform);
        Add<ElizaEyeStates>(eyes, "rendererLeft", Make("EyeL", eyes.transform).AddComponent<TextMesh>(), "rendererRight", Make("EyeR", eyes.transform).AddComponent<TextMesh>(),
            "errorCharacters", new List<string> { "x" });
        Transform Point(string name, float x, float z) { return Make(name, s, new Vector3(x, 0, z)).transform; }
        HernandezC4Helper.C4Trigger Far() { return new HernandezC4Helper.C4Trigger { transform = Point("FarPoint", 50f, 50f) }; }
        Transform report = Point("ReportPoint", -1.2f, 5f);
        GameObject hand = Make("GrabHand", go.transform);
        hand.AddComponent<Rigidbody>().isKinematic = true;
        return Add<HernandezC4Helper>(go, "tweakables", content, "officeCurtains", curtain, "addressPlayerTrigger", Far(), "grabSupplementTrigger", Far(),
            "openDoorEntranceTrigger", Far(), "reachedHernandezTrigger", new HernandezC4Helper.C4Trigger { transform = report },
            "openDoorExitTrigger", Far(), "closeDoorExitTrigger", Far(), "postHernandezLoopingTrigger", Far(), "mDialogueSource", voice,
            "walkToPlayerPath", new Transform[0], "walkToHernandezPath", new[] { report },
            "postPlayerWarningPath", new[] { Point("Warn0", -4f, 2f), Point("Warn1", -4f, 8f) }, "postHernandezLoopingPath", new[] { Point("Loop0", -3f, 2f), Point("Loop1", -3f, 8f) },
            "supplementObject", Add<ObjectBase>(StoryKit.Body("Supplement", s, new Vector3(50f, 0, 50f), 0.2f)), "grabHand", hand.AddComponent<FixedJoint>(),
            "mEyes", Add<HernandezHelperEyes>(eyes, "mLoudness", Add<AudioSourceLoudness>(voice.gameObject)));
    }
}

public class HernandezTests : StoryWorld
{
    HernandezRoom room;

    public HernandezTests()
    {
        Level(StoryKit.HernandezScene, scene => room = new HernandezRoom(scene));
    }

    // From the archive the player puts on Hernandez's headset; the story goes on from the stage saved.
    void Enter(VVR_Hernandez.HernandezLevelState saved = VVR_Hernandez.HernandezLevelState.preEntry, int monologueIndex = 0,
        Action<HernandezTweakablesScriptableObject.HernandezDialogue> lines = null)
    {
        StartInArchive(VVR_Archive.ArchiveStates.Hernandez, save => { save.hernandezState = saved; save.hernandezRestorationMonologueIndex = monologueIndex; });
        Assert.True(EngineHost.Until(() => EagerScenes.SceneIsLoaded(StoryKit.HernandezScene), 10f));
        if (lines != null) lines(room.content.hernandezDialogue);
        PutOnByHand(hernandezHeadset);
    }

    static VVR_Hernandez.HernandezLevelState Saved { get { return PersistentDataManager.GetHernandezState(); } }

    bool Says(string line) { return StoryKit.Saying(room.voice) == line; }

    bool Quiet(VVR_Hernandez.HernandezLevelState stage) { return Saved == stage && !room.voice.isPlaying; }

    // The player grabs the leaf and puts it back where it hung.
    static void PutBack(HernandezLeaf leaf, Vector3 home)
    {
        Grab(leaf.gameObject);
        PointAt(home);
        Assert.True(EngineHost.Until(() => leaf.mAnchorConnection != null, 3f));
    }

    // The whole chapter as the player plays it: takes the boss's memo with the stylus on the whiteboard, puts his
    // fallen leaf back, builds the gym with the vacuum and lifts a weight, builds back his restoration, plucks him
    // until he dies and holds the Eliza headset from his heart to the face, when the giant Chaz takes the headset off;
    // each stage is saved as it starts, and back in the archive Chaz's capture moves the archives on to Eliza.
    [Fact]
    public void MemoLeafGymRestorationAndDeathAreSavedInTurnAndChazTakesTheHeadsetOff()
    {
        Enter();
        Assert.True(EngineHost.Until(() => Quiet(VVR_Hernandez.HernandezLevelState.takingMemo), 10f));
        Grab(room.stylus.gameObject);
        PointAt(room.whiteboard.transform.position);
        EngineHost.Seconds(3f);
        Click();
        Assert.NotNull(room.stylus.GetComponentInChildren<FreeDrawLineRenderer>());
        Assert.True(EngineHost.Until(() => Says("memoFull"), 2f));

        Assert.True(EngineHost.Until(() => Says("leafFallReactToLeafFalling"), 10f));
        Assert.Equal(VVR_Hernandez.HernandezLevelState.loseFirstLeaf, Saved);
        HernandezLeaf leaf = room.outer[1];
        Vector3 home = leaf.transform.position;
        Assert.True(leaf.mAnchorConnection == null);
        EngineHost.Seconds(1.5f);
        PutBack(leaf, home);
        Assert.True(EngineHost.Until(() => Says("leafFallExplanation"), 1f));

        Assert.True(EngineHost.Until(() => Says("gymJumpingJacks"), 20f));
        Assert.Equal(VVR_Hernandez.HernandezLevelState.gym, Saved);
        Assert.False(room.stylus.gameObject.activeSelf);
        SwitchTool();
        Click();
        Blow(room.gym[0]);
        Assert.True(Whole(room.gym[0]));
        Assert.True(EngineHost.Until(() => Quiet(VVR_Hernandez.HernandezLevelState.gym), 5f));
        Blow(room.weights[0]);
        Assert.True(EngineHost.Until(() => Quiet(VVR_Hernandez.HernandezLevelState.gym), 10f));
        Assert.True(Vector3.Distance(room.weights[0].transform.position, room.body.transform.position) < 1f);
        SwitchTool();
        Grab(room.barbells[0].gameObject);
        Assert.True(EngineHost.Until(() => Quiet(VVR_Hernandez.HernandezLevelState.restoration), 10f));
        Assert.False(Manipulator.instance.isGrabbing());

        SwitchTool();
        Click();
        foreach (VVRConsumable piece in room.restoration) Blow(piece);
        Assert.True(EngineHost.Until(() => Quiet(VVR_Hernandez.HernandezLevelState.hernandezDeath), 10f));
        Assert.Equal(3, PersistentDataManager.GetHernandezRestorationMonologueIndex());
        SwitchTool();

        HernandezLeaf pluck = room.outer.Find(l => l.mAnchorConnection != null && l != room.outer[0]);
        Grab(pluck.gameObject);
        ReelIn(() => pluck.mAnchorConnection == null);
        Assert.True(EngineHost.Until(() => Says("deathPostPluckEnthusiastic"), 1f));
        Click();
        Assert.True(EngineHost.Until(() => Says("deathFinalBegging"), 20f));
        Grab(room.elizaHeadset);
        ReelIn(() => ActiveScene != StoryKit.HernandezScene);
        Assert.True(room.foliage.isDead);
        Assert.True(room.chazParent.activeSelf);
        Assert.True(EngineHost.Until(() => room.song.isPlaying && room.song.time >= 50f, 3f));
        Assert.True(EngineHost.Until(() => ActiveScene == StoryKit.Archive, 5f));
        Assert.Equal(VVR_Hernandez.HernandezLevelState.hernandezDeath, Saved);
        Assert.True(EngineHost.Until(() => PersistentDataManager.GetArchiveState() == VVR_Archive.ArchiveStates.Eliza, 5f));
    }

    // A reload goes on from the stage the save holds: from the memo on the boss first greets the returning player,
    // then opens with that stage's line; the stylus is out only for the memo, the gym is shown from the gym on; once
    // he is done his body is gone and he says nothing.
    [Theory]
    [InlineData(VVR_Hernandez.HernandezLevelState.hernandezIntro, "greetPlayer")]
    [InlineData(VVR_Hernandez.HernandezLevelState.takingMemo, "playerReturned,memoGrabThisStylus")]
    [InlineData(VVR_Hernandez.HernandezLevelState.gym, "playerReturned,gymTransition")]
    [InlineData(VVR_Hernandez.HernandezLevelState.hernandezDeath, "playerReturned,deathWhosTheBoss")]
    [InlineData(VVR_Hernandez.HernandezLevelState.done, "")]
    public void AReloadResumesAtTheSavedStage(VVR_Hernandez.HernandezLevelState saved, string firstLines)
    {
        Enter(saved);
        EngineHost.Seconds(0.5f);
        Assert.StartsWith(firstLines, string.Join(",", room.ear.heard));
        Assert.Equal(saved == VVR_Hernandez.HernandezLevelState.takingMemo, room.stylus.gameObject.activeSelf);
        Assert.Equal(saved >= VVR_Hernandez.HernandezLevelState.gym, room.gym[0].gameObject.activeInHierarchy);
        Assert.Equal(saved == VVR_Hernandez.HernandezLevelState.done, room.body == null);
        Assert.Equal(saved, Saved);
    }

    // While the boss explains, the leaf put back falls again 4 s later, then 5 s after the second time; the third
    // time he reacts and it stays on.
    [Fact]
    public void APutBackLeafFallsAgainOnAGrowingDelayUntilTheThirdTime()
    {
        Enter(VVR_Hernandez.HernandezLevelState.loseFirstLeaf, 0, d => d.leafFallExplanation = StoryKit.Line("leafFallExplanation", 40f));
        HernandezLeaf leaf = room.outer[1];
        Assert.True(EngineHost.Until(() => Says("leafFallReactToLeafFalling"), 10f));
        Vector3 home = leaf.transform.position;
        EngineHost.Seconds(1.5f);
        foreach (float delay in new[] { 4f, 5f })
        {
            PutBack(leaf, home);
            EngineHost.Seconds(delay - 0.5f);
            Assert.True(leaf.mAnchorConnection != null);
            Assert.True(EngineHost.Until(() => leaf.mAnchorConnection == null, 1f));
            EngineHost.Seconds(1f);
        }
        PutBack(leaf, home);
        Assert.True(EngineHost.Until(() => Says("leafFallReattachReaction"), 1f));
        EngineHost.Seconds(8f);
        Assert.True(leaf.mAnchorConnection != null);
        Assert.Equal(VVR_Hernandez.HernandezLevelState.loseFirstLeaf, Saved);
    }

    // A reload in the restoration goes on from the saved monologue section: with two sections saved as said, building
    // everything plays only the last reaction, then the death begins.
    [Fact]
    public void TheRestorationGoesOnFromTheSavedMonologueSection()
    {
        Enter(VVR_Hernandez.HernandezLevelState.restoration, 2);
        Assert.True(EngineHost.Until(() => Quiet(VVR_Hernandez.HernandezLevelState.restoration), 10f));
        SwitchTool();
        Click();
        foreach (VVRConsumable piece in room.restoration) Blow(piece);
        Assert.True(EngineHost.Until(() => Saved == VVR_Hernandez.HernandezLevelState.hernandezDeath, 10f));
        Assert.Contains("buildReaction0.99", room.ear.heard);
        Assert.DoesNotContain("buildReaction0.3", room.ear.heard);
        Assert.DoesNotContain("buildReaction0.6", room.ear.heard);
        Assert.Equal(3, PersistentDataManager.GetHernandezRestorationMonologueIndex());
    }

    // A barbell raised and lowered by more than a stroke makes one lift, told as new for the frame after the stroke.
    [Fact]
    public void AFullStrokeOfTheBarbellIsToldAsANewLiftOnce()
    {
        HernandezBarbellController barbell = null;
        Level(Props.Basic, scene => barbell = Add<HernandezBarbellController>(Props.Box("Barbell", scene.transform, Vector3.zero)));
        StartIn(Props.Basic);
        var told = new List<bool>();
        foreach (float y in new[] { 1.4f, 0f, 0f })
        {
            barbell.transform.position = new Vector3(0, y, 0);
            EngineHost.Frame();
            told.Add(barbell.NewLiftThisFrame());
        }
        Assert.Equal(new[] { false, true, false }, told);
        Assert.Equal(1f, barbell.numLifts);
    }
}

// After his death the archive's Hernandez headset leads to the post-death office, where the helper comes up to the
// player and tells him the boss is dead.
public class HernandezPostDeathTests : StoryWorld
{
    const string PostDeath = "VVR_ARCHIVE_HERNANDEZ_POSTDEATH";
    Ear c4;

    public HernandezPostDeathTests()
    {
        Level(PostDeath, scene =>
        {
            HernandezC4Helper helper = HernandezRoom.Helper(scene.transform, StoryKit.Content<HernandezTweakablesScriptableObject>(0.5f), null);
            c4 = Ear.On(helper.mDialogueSource);
            Add<VVR_Hernandez_PostDeath>(scene.gameObject, "helperC4Controller", helper);
        });
    }

    [Fact]
    public void TheHelperGreetsThePlayerWithTheBossDead()
    {
        StartInArchive(VVR_Archive.ArchiveStates.Eliza);
        Assert.Equal(PostDeath, hernandezHeadset.sceneName);
        PutOnByHand(hernandezHeadset);
        Assert.True(EngineHost.Until(() => c4.heard.Count > 0, 10f));
        Assert.Equal(new[] { "hernandezIsDeadGreeting" }, c4.heard);
    }
}
