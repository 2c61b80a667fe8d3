using System.Linq;
// The hub (VVR_LVL__HUB): Chaz hands over the headset of the saved job and a finished job advances the job state;
// the intro, reprimands, jail returns, union three, the HR headset and the clear-data buttons. JobKit holds what the
// levels' tests share (content assets with placeholder clips, Chaz, voices, props, headsets); JobWorld the job moves.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static SceneKit;
using static JobKit;

public static class JobKit
{
    // A content asset with a placeholder clip in every dialogue slot (pools get `count` lines).
    public static T Content<T>(float seconds = 0.3f, int count = 3) where T : ScriptableObject
    {
        T so = ScriptableObject.CreateInstance<T>();
        Fill(so, seconds, count, 0);
        return so;
    }

    static void Fill(object o, float s, int n, int depth)
    {
        for (Type t = o.GetType(); t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type ft = f.FieldType;
                Func<NPCDialogueClip[]> lines = () => Array.ConvertAll(new int[n], i => Line(f.Name, s));
                if (ft == typeof(NPCDialogueClip)) f.SetValue(o, Line(f.Name, s));
                else if (ft == typeof(NPCDialogueClip[])) f.SetValue(o, lines());
                else if (ft == typeof(List<NPCDialogueClip>)) f.SetValue(o, new List<NPCDialogueClip>(lines()));
                else if (ft == typeof(AudioClip[])) f.SetValue(o, Array.ConvertAll(lines(), l => l.clip));
                else if (ft == typeof(AudioClip)) f.SetValue(o, Clip(f.Name, s));
                else if (ft == typeof(DialogueScriptableObject))
                {
                    DialogueScriptableObject d = ScriptableObject.CreateInstance<DialogueScriptableObject>();
                    d.dialogueClip = Line(f.Name, s);
                    f.SetValue(o, d);
                }
                else if (depth < 3 && ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && !ft.IsGenericType && !ft.IsArray)
                {
                    object v = f.GetValue(o) ?? Activator.CreateInstance(ft);
                    f.SetValue(o, v);
                    Fill(v, s, n, depth + 1);
                }
            }
    }

    public static NPCDialogueClip Line(string name, float seconds) { return new NPCDialogueClip { clip = Clip(name, seconds) }; }

    public static JobReviewScriptableObject Review(string client, int stars)
    {
        JobReviewScriptableObject r = ScriptableObject.CreateInstance<JobReviewScriptableObject>();
        r.mReview = new JobReview { clientName = client, reviewText = client + " says", reviewScore = stars };
        return r;
    }

    public static VVRDialogueSource Voice(GameObject go)
    {
        RootScene.Speaker(go);
        go.AddComponent<Ears>();
        return go.AddComponent<VVRDialogueSource>();
    }

    // Waits until the source has sounded the line (now or earlier).
    public static bool Hears(VVRDialogueSource voice, NPCDialogueClip line, float seconds)
    {
        return EngineHost.Until(() => voice.GetComponent<Ears>().heard.Contains(line.clip), seconds);
    }

    // A grabbable box with a body (no gravity: the stand-in has no contact solver to rest it on anything).
    public static T Prop<T>(string name, Transform parent, Vector3 pos, bool kinematic = false, bool gravity = false) where T : ObjectBase
    {
        GameObject go = Make(name, parent, pos);
        RootScene.Visual(go);
        go.AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.isKinematic = kinematic;
        rb.useGravity = gravity;
        go.layer = LayerMask.NameToLayer("Grabbable");
        return go.AddComponent<T>();
    }

    // Makes a grabbable object a headset into the scene, its lens eye in front.
    public static Headset AsHeadset(GameObject go, string scene)
    {
        GameObject eye = Make("Eye", go.transform, new Vector3(0, 0, 0.05f));
        RootScene.Visual(eye, "HeadsetEye");
        return Add<Headset>(go, "headsetEye", eye, "sceneName", scene);
    }

    public static ObjectTrigger Trigger(string name, Transform parent, Vector3 pos, float size)
    {
        BoxCollider box = Make(name, parent, pos).AddComponent<BoxCollider>();
        box.size = Vector3.one * size;
        box.isTrigger = true;
        return box.gameObject.AddComponent<ObjectTrigger>();
    }

    // Chaz as his prefab holds him: a kinematic head with the spring and the storage hatch, the mouth's body in
    // front, the feet under the root positioner, the eye, the hips and the servo sounds.
    public static ChazController Chaz(Transform parent, Vector3 pos, VVRDialogueSource voice = null)
    {
        GameObject root = Make("Chaz", parent, pos);
        Transform r = root.transform;
        if (voice == null) voice = Voice(Make("ChazVoice", r));
        GameObject head = Make("ChazHead", r, new Vector3(0, 0.5f, 0));
        head.AddComponent<SphereCollider>().radius = 0.25f;
        head.AddComponent<Rigidbody>().isKinematic = true;
        head.AddComponent<SpringJoint>();
        head.AddComponent<ConfigurableJoint>().connectedAnchor = new Vector3(0, 0.2f, 0);
        GameObject feet = Make("RootPositioner", r), eye = Make("ChazEye", head.transform, new Vector3(0, 0, -0.2f));
        GameObject mouth = Make("Mouth", head.transform, new Vector3(0, 0, -0.3f)), lazer = Make("Lazer", r), ash = Make("Ash", r);
        Transform[] foot = new Transform[2];
        foreach (GameObject g in new[] { feet, mouth, (foot[0] = Make("LeftFoot", feet.transform, Vector3.left * 0.2f).transform).gameObject,
            (foot[1] = Make("RightFoot", feet.transform, Vector3.right * 0.2f).transform).gameObject })
            g.AddComponent<Rigidbody>().isKinematic = true;
        lazer.SetActive(false);
        ash.SetActive(false);
        return Add<ChazController>(root, "head", head, "eyeGlowGO", Make("EyeGlow", head.transform), "rootPositioner", Add<RootPositioner>(feet, "pos1", foot[0], "pos2", foot[1]),
            "chazSpeak", voice, "leftHip", Make("LeftHip", r).AddComponent<HingeJoint>(), "rightHip", Make("RightHip", r).AddComponent<HingeJoint>(),
            "chazEye", eye.transform, "chazPupil", Make("Pupil", eye.transform).transform, "eyeCenter", Make("EyeCenter", eye.transform).transform,
            "mouth", mouth.transform, "particleIn", Make("EatParticles", r), "eyeColorMat", RootScene.Mat("ChazEye"), "glowColorMat", RootScene.Mat("ChazGlow"),
            "chazCameraRotate", Make("ChazCamera", head.transform).AddComponent<RotateObject>(), "lazerAshPrefab", ash,
            "lazerLine", lazer.AddComponent<LineRenderer>(), "lazerEnd", Make("LazerEnd", lazer.transform), "lazerGO", lazer,
            "leftStepSFX", RootScene.Sfx(r, "LeftStep"), "rightStepSFX", RootScene.Sfx(r, "RightStep"), "bodyStepSFX", RootScene.Sfx(r, "BodyStep"),
            "servoLoop", RootScene.Loop(r, "Servo"), "openSound", RootScene.Sfx(r, "Open"), "closeSound", RootScene.Sfx(r, "Close"));
    }

    // Points the controller up at the head, holds the click and twists the wrist until the headset comes off.
    public static void TakeOff()
    {
        Vector3 up = new Vector3(0, 1, -0.3f);
        Aim(up);
        EngineHost.Frame();
        GvrController.ClickButton = true;
        for (int a = 0; a <= 60; a += 5)
        {
            Aim(Quaternion.AngleAxis(a, Vector3.right) * up);
            EngineHost.Frame();
        }
        GvrController.ClickButton = false;
        Aim(Vector3.forward);
        EngineHost.Seconds(1f);
    }

    static void Aim(Vector3 direction)
    {
        Quaternion q = Quaternion.LookRotation(direction);
        GvrController.Orientation = GvrArmModel.Instance.pointerRotation = GvrArmModel.Instance.wristRotation = q;
    }
}

public abstract class JobWorld : World
{
    protected HubScene hubScene;

    protected void Hub(Action<HubScene> more = null)
    {
        Level("VVR_LVL__HUB", scene => { hubScene = new HubScene(scene); if (more != null) more(hubScene); });
    }

    // The save at the job; the hub started on it; the headset Chaz presents put on.
    protected void EnterJob(VVR_HUB.JobStates job, string level)
    {
        PersistentDataManager.OverwriteHubState(VVR_HUB.HubStates.HubGiveJobs);
        PersistentDataManager.OverwriteJobState(job);
        StartIn("VVR_LVL__HUB");
        Headset headset = hubScene.jobHeadset;
        Assert.True(EngineHost.Until(() => headset.isActivated && headset.sceneName == level && hubScene.chaz.isPresenting, 90f));
        PutOn(headset.gameObject, level);
    }

    // Takes the headset on the leash and reels it in to the face until its scene is shown.
    protected static void PutOn(GameObject headset, string scene)
    {
        Take(headset);
        for (int i = 0; i < 20 && ActiveScene != scene; i++)
        {
            Swipe(new Vector2(0.5f, 0.1f), new Vector2(0.5f, 0.9f));
            EngineHost.Seconds(0.2f);
        }
        Assert.True(EngineHost.Until(() => ActiveScene == scene, 5f));
        EngineHost.Seconds(1f);
    }

    // Points at the thing until the cursor shows it can be grabbed or pressed, and clicks.
    protected static void Take(GameObject thing)
    {
        PointAt(thing.transform.position);
        EngineHost.Frames(2);
        EngineHost.Until(() => Manipulator.instance.currentGrabbableStatus == Manipulator.grabbableStatus.grabbable
            || Manipulator.instance.currentGrabbableStatus == Manipulator.grabbableStatus.button, 3f);
        Click();
    }

    protected static void Hold(Vector3 at, float seconds)
    {
        PointAt(at);
        EngineHost.Seconds(seconds);
    }

    // Moves the aim steadily from one spot to another, then holds it there.
    protected static void Carry(Vector3 from, Vector3 to, float seconds = 3f)
    {
        for (float t = 0; t < seconds; t += Time.deltaTime)
        {
            PointAt(Vector3.Lerp(from, to, t / seconds));
            EngineHost.Frame();
        }
        Hold(to, 1f);
    }

    protected static int SavedReview(VVR_HUB.JobStates job)
    {
        return PersistentDataManager.GetJobReviews()[JobReviewUtility.JobStateToReviewIndex(job)].reviewScore;
    }
}

// What a talking source has sounded, in order (a test's listener on the speaker).
public class Ears : MonoBehaviour
{
    public List<AudioClip> heard = new List<AudioClip>();

    void LateUpdate()
    {
        GvrAudioSource source = GetComponent<GvrAudioSource>();
        if (source.isPlaying && (heard.Count == 0 || heard[heard.Count - 1] != source.clip)) heard.Add(source.clip);
    }
}

// The hub as its scene holds it, built under the level root.
public class HubScene
{
    public VVR_HUB hub;
    public HubScriptableObject content;
    public ChazController chaz;
    public VVRDialogueSource chazVoice;
    public Headset jobHeadset;
    public UnionStapler unionStapler, u2Stapler, u3Stapler;
    public JobReviewBrowsingInterface reviews;
    public GameObject hrUnlocked, hrLocked;
    public ReviewTile[] tiles = new ReviewTile[10];
    public GameObject[] starsFull = new GameObject[5];
    public ObjectButton clear, confirm, cancel;

    public HubScene(EagerScene scene)
    {
        Transform s = scene.transform;
        content = JobKit.Content<HubScriptableObject>();
        chazVoice = JobKit.Voice(Make("ChazVoice", s));
        chaz = JobKit.Chaz(s, new Vector3(0, -0.5f, 1.5f), chazVoice);
        jobHeadset = JobKit.AsHeadset(JobKit.Prop<ObjectBase>("JobHeadset", s, new Vector3(1f, -0.5f, 1.5f)).gameObject, null);
        GameObject Off(string name) { GameObject g = Make(name, s); g.SetActive(false); return g; }
        Transform Spot(string name, float x, float z) { return Make(name, s, new Vector3(x, 0, z)).transform; }
        TextMesh Text(string n) { return Make(n, s).AddComponent<TextMesh>(); }
        hrUnlocked = Make("HRHeadsetUnlocked", s);
        hrLocked = Make("HRHeadsetLocked", s);
        ObjectBase pet = JobKit.Prop<ObjectBase>("HRHeadsetPet", hrLocked.transform, new Vector3(2, 0, 2));
        GVR.Gfx.EnvironmentProperties light = Make("LightEnvironment", s).AddComponent<GVR.Gfx.EnvironmentProperties>();
        unionStapler = Stapler("UnionStapler", s);
        u2Stapler = Stapler("U2Stapler", s);
        u3Stapler = Stapler("U3Stapler", s);
        Reviews(s);
        GameObject radio = Off("Radio");
        radio.AddComponent<Rigidbody>().isKinematic = true;
        radio.AddComponent<BoxCollider>();
        hub = Add<VVR_HUB>(scene.gameObject, "hubContent", content, "jobHeadset", jobHeadset.gameObject, "chazDialogueSource", chazVoice,
            "chazControl", chaz, "nervousEyeShaker", Make("NervousEyeShaker", s), "searchingUI", Make("SearchingUI", s), "plant", Off("Plant"),
            "fish", Off("Fish"), "chaz", chaz.gameObject, "spawnObjSound", RootScene.Speaker(Make("SpawnSound", s), "Spawn", 0.3f),
            "introMusic", RootScene.Loop(s, "IntroMusic"), "HRHeadsetUnlockedParent", hrUnlocked, "HRHeadsetLockedParent", hrLocked,
            "HRHeadsetPet", pet.gameObject, "HRCage", Make("HRCage", s), "sceneAudio", RootScene.Speaker(Make("SceneAudio", s)),
            "lightEnvironment", light, "darkEnvironment", Make("DarkEnvironment", s).AddComponent<GVR.Gfx.EnvironmentProperties>(),
            "lightMaterialProperties", Make("LightMaterials", s).AddComponent<MaterialUpdateController>(),
            "darkMaterialProperties", Make("DarkMaterials", s).AddComponent<MaterialUpdateController>(),
            "lightSun", Make("Sun", s).AddComponent<VVR_Point>(), "lightUnion", Make("UnionLight", s).AddComponent<VVR_Point>(),
            "sessionTimerText", Text("SessionTimer"), "nextJobText", Text("NextJob"), "worldTimeText", Text("WorldTime"), "searchingText", Text("Searching"),
            "clockTic", RootScene.Sfx(s, "ClockTic"), "chime", RootScene.Sfx(s, "Chime"),
            "reviewScript", reviews, "plantReview", JobKit.Review("Plant", 3), "fishReview", JobKit.Review("Fish", 4),
            "unionMessage", Clip("UnionMessage", 1f), "vacuumMessage", Clip("VacuumMessage", 1f), "phoneSound", Add<HubPhone>(Make("Phone", s)),
            "u2Stapler", u2Stapler, "u3Stapler", u3Stapler, "lightSwitch", Clip("LightSwitch", 0.2f), "unionStapler", unionStapler,
            "staplerSpawnPoint", unionStapler.transform.position, "spawnPoint", Spot("SpawnPoint", 0, 1), "pot", Off("Pot"),
            "radio", Add<AudioLoop>(radio, "loop", new AudioClipSettings { clip = Clip("Radio", 1f) }), "behindAestheticObject", Spot("Behind", -1, 2),
            "leftOfObjects", Spot("LeftOf", -2, 2), "tooClose", Spot("TooClose", 0, 0.8f), "backToOne", Spot("BackToOne", 0, 1.5f), "chazCorner", Spot("Corner", 2, 3),
            "hat", Off("Hat"), "mug", Off("Mug"), "lunchbox", Off("Lunchbox"), "croquet", Off("Croquet"), "beachball", Off("Beachball"));
        scene.mEnvironmentProperties = light;
        // The settings panel's clear-data button with its confirm and cancel pair.
        clear = Small("ClearData", s, 0.8f);
        confirm = Small("ConfirmClear", s, 1.2f);
        cancel = Small("CancelClear", s, 1.6f);
        Add<HubClearDataController>(clear.gameObject, "clearButton", clear, "clearButtonRenderer", clear.GetComponent<MeshRenderer>(),
            "clearButtonEnabledMat", RootScene.Mat("Enabled"), "clearButtonDisabledMat", RootScene.Mat("Disabled"), "confirmClearButton", confirm, "cancelClearButton", cancel);
    }

    static ObjectButton Small(string name, Transform s, float x)
    {
        ObjectButton b = RootScene.Button(name, s, new Vector3(x, 0.6f, 1.5f));
        b.GetComponent<BoxCollider>().size = Vector3.one * 0.25f;
        return b;
    }

    static UnionStapler Stapler(string name, Transform s)
    {
        ObjectBase body = JobKit.Prop<ObjectBase>(name, s, new Vector3(0.5f, -0.3f, 1f));
        GameObject go = body.gameObject;
        RootScene.Speaker(go);
        return Add<UnionStapler>(go, "stapler", body, "shaker", go.AddComponent<TransformShaker>(), "phoneRing", RootScene.Loop(go.transform, "Ring"),
            "phonePickup", RootScene.Sfx(go.transform, "Pickup"), "phoneMessage", RootScene.Speaker(Make("Message", go.transform)),
            "sourceMeter", Make("Meter", go.transform).AddComponent<AudioSourceLoudness>());
    }

    // The review panel: a row of tiles, the average score, the client's name and text, five stars full or empty.
    void Reviews(Transform s)
    {
        GameObject panel = Make("ReviewPanel", s, new Vector3(-1.5f, 0, 2)), review = Make("Review", panel.transform);
        GameObject full = Make("StarsFull", review.transform), empty = Make("StarsEmpty", review.transform);
        JobReviewScriptableObject[] defaults = new JobReviewScriptableObject[tiles.Length];
        GameObject[] starsEmpty = new GameObject[5];
        for (int i = 0; i < tiles.Length; i++)
        {
            ObjectButton b = Small("Tile" + i, panel.transform, 0.3f * i);
            b.transform.localPosition = new Vector3(0.3f * i, 0, 0);
            tiles[i] = Add<ReviewTile>(b.gameObject, "questionMark", Make("QuestionMark", b.transform).transform, "aiMesh", Make("AI", b.transform).transform);
            defaults[i] = JobKit.Review("Client" + i, 1);
            if (i < 5) { starsFull[i] = Make("Full" + i, full.transform); starsEmpty[i] = Make("Empty" + i, empty.transform); }
        }
        TextMesh average = Make("Average", panel.transform).AddComponent<TextMesh>();
        average.text = "0";
        reviews = Add<JobReviewBrowsingInterface>(panel, "reviewTiles", tiles, "AIReviewTransform", Make("AIReviewSpot", panel.transform).transform,
            "reviewParent", review.transform, "AIName", Make("AIName", review.transform).AddComponent<TextMesh>(),
            "AIReview", Make("AIReview", review.transform).AddComponent<TextMesh>(), "averageReviewText", average,
            "starsFull", starsFull, "starsEmpty", starsEmpty, "defaultJobReviews", defaults, "butterExtensionReviews", new[] { JobKit.Review("Butter", 2) });
    }
}

public class HubTests : JobWorld
{
    // The caged HR headset can't be led out on the leash: once it leaves the cage it is back in its middle.
    [Fact]
    public void CagedHeadsetStaysInItsCage()
    {
        GameObject headset = null;
        BoxCollider cage = null;
        Level(EagerScenes.hubLevel, scene =>
        {
            cage = Make("Cage", scene.transform, new Vector3(0, 0, 2f)).AddComponent<BoxCollider>();
            cage.isTrigger = true;
            headset = Make("CagedHRHeadset", scene.transform, new Vector3(0, 0, 2f));
            headset.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            headset.AddComponent<Rigidbody>().useGravity = false;
            Add<ObjectBase>(headset);
            Add<CageEnforcer>(Make("CageEnforcer", scene.transform), "headsetTransform", headset.transform, "cageCollider", cage);
        });
        StartIn(EagerScenes.hubLevel);
        Grab(headset);
        for (int i = 0; i < 60; i++)
        {
            PointAt(EagerMaster.instance.mainCamera.transform.position + new Vector3(3f, 0, 2f));
            EngineHost.Frame();
            Assert.True(cage.bounds.Contains(headset.transform.position));
        }
        Assert.True(Manipulator.instance.isGrabbing());
    }

    // Each job state leads to its own job's scene: the hub's list of job scenes is indexed by the state's number,
    // which the save stores.
    [Fact]
    public void EveryJobStateNamesItsJobsScene()
    {
        GameObject held = new GameObject("Hub");
        held.SetActive(false);
        string[] names = Get<string[]>(held.AddComponent<VVR_HUB>(), "jobNames");
        Assert.Equal(new[] { "VVR_LVL_JOBGARDEN", "VVR_LVL_JOBSUNSET", "VVR_LVL_JOBTUMBLEWEED_ONE", "VVR_LVL_VACUUM", "VVR_LVL_JOBSNACK",
            "VVR_LVL_JOBGARDEN_NIGHT", "VVR_LVL_JOBTUMBLEWEED_TWO", "VVR_LVL_JOBENDLESSDESIRE" },
            new[] { VVR_HUB.JobStates.Garden, VVR_HUB.JobStates.Sunset, VVR_HUB.JobStates.Tumbleweed1, VVR_HUB.JobStates.Union2Vacuum,
                VVR_HUB.JobStates.ButterSnack, VVR_HUB.JobStates.GardenNight, VVR_HUB.JobStates.Tumbleweed2, VVR_HUB.JobStates.LOOP }.Select(j => names[(int)j]));
        Assert.Equal(names.Length, System.Enum.GetValues(typeof(VVR_HUB.JobStates)).Length);
    }

    // A plain job level whose manager is the job base class.
    void PlainJob(string name) { Level(name, scene => Add<SceneBehaviorJob>(scene.gameObject)); }

    static void CompleteJob(string level) { EagerScenes.StringToScene(level).GetComponent<SceneBehaviorJob>().CompleteJob(); }

    // The jail level as its scene holds it: Chaz, his voice and his marks.
    void Jail()
    {
        Level("VVR_LVL_JAIL", scene =>
        {
            Transform s = scene.transform;
            VVRDialogueSource voice = Voice(Make("JailChazVoice", s));
            Add<VVR_Jail>(scene.gameObject, "chazController", Chaz(s, new Vector3(0, -0.5f, 2), voice), "nervousEyeShaker", Make("Shaker", s),
                "chazDialogueSource", voice, "tweakables", Content<JailScriptableObject>(), "start", s, "downCenter", s, "downRight", s, "downLeft", s,
                "lightProperties", Make("JailLights", s).AddComponent<MaterialUpdateController>());
        });
    }

    // In the job, a boid hugs the player: its headset carries them into the jail.
    static void CaughtIntoJail(string level)
    {
        Headset boid = AsHeadset(Prop<ObjectBase>("Boid", EagerScenes.StringToScene(level).transform, new Vector3(0, 0, 0.5f)).gameObject, "VVR_LVL_JAIL");
        EngineHost.Frame();
        boid.StartAddingHeadset();
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL_JAIL", 10f));
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__HUB", 60f));
    }

    [Fact]
    public void ChazHandsOverTheJobHeadsetAndAFinishedJobAdvancesTheJob()
    {
        Hub();
        PlainJob("VVR_LVL_JOBSUNSET");
        EnterJob(VVR_HUB.JobStates.Sunset, "VVR_LVL_JOBSUNSET");
        CompleteJob("VVR_LVL_JOBSUNSET");
        Assert.Equal("VVR_LVL__HUB", ActiveScene);
        Assert.True(EngineHost.Until(() => PersistentDataManager.GetJobState() == VVR_HUB.JobStates.Tumbleweed1, 5f));
        Assert.False(EagerScenes.SceneIsLoaded("VVR_LVL_JOBSUNSET"));
        Assert.True(EngineHost.Until(() => hubScene.jobHeadset.isActivated && hubScene.jobHeadset.sceneName == "VVR_LVL_JOBTUMBLEWEED_ONE", 90f));
    }

    // The first visit plays the intro: the aesthetic object's review goes into the second review slot, the HR headset
    // is caged, the hub state is saved, and the first job (the garden) is offered.
    [Fact]
    public void FirstVisitPlaysTheIntroThenOffersTheGarden()
    {
        Hub();
        StartIn("VVR_LVL__HUB");
        Assert.True(Hears(hubScene.chazVoice, hubScene.content.dialogue.iIntro, 10f));
        Assert.True(EngineHost.Until(() => PersistentDataManager.GetSavedHubState() == VVR_HUB.HubStates.HubGiveJobs, 120f));
        Assert.Equal("Plant", PersistentDataManager.GetJobReviews()[1].clientName);
        Assert.True(hubScene.hrLocked.activeSelf);
        Assert.True(EngineHost.Until(() => hubScene.jobHeadset.isActivated && hubScene.jobHeadset.sceneName == "VVR_LVL_JOBGARDEN", 60f));
    }

    // The last job, the endless loop, stays the job after it is finished.
    [Fact]
    public void FinishingTheLoopJobKeepsTheLoop()
    {
        Hub();
        PlainJob("VVR_LVL_JOBENDLESSDESIRE");
        EnterJob(VVR_HUB.JobStates.LOOP, "VVR_LVL_JOBENDLESSDESIRE");
        CompleteJob("VVR_LVL_JOBENDLESSDESIRE");
        Assert.True(EngineHost.Until(() => !EagerScenes.SceneIsLoaded("VVR_LVL_JOBENDLESSDESIRE"), 10f));
        EngineHost.Seconds(2f);
        Assert.Equal(VVR_HUB.JobStates.LOOP, PersistentDataManager.GetJobState());
    }

    // Coming back without finishing the job (the headset taken off), or finishing it while owning the vacuum, gets
    // the job's reprimand; the job state stays.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ComingBackWithoutFinishingGetsTheReprimand(bool finishedWithVacuum)
    {
        Hub();
        PlainJob("VVR_LVL_JOBSUNSET");
        PersistentDataManager.OverwriteHasVaccum(finishedWithVacuum);
        EnterJob(VVR_HUB.JobStates.Sunset, "VVR_LVL_JOBSUNSET");
        if (finishedWithVacuum) CompleteJob("VVR_LVL_JOBSUNSET");
        else TakeOff();
        Assert.Equal("VVR_LVL__HUB", ActiveScene);
        Assert.True(Hears(hubScene.chazVoice, hubScene.content.dialogue.sunsetInter, 5f));
        Assert.True(EagerScenes.SceneIsLoaded("VVR_LVL_JOBSUNSET"));
        Assert.Equal(VVR_HUB.JobStates.Sunset, PersistentDataManager.GetJobState());
    }

    // Caught backstage and sent back from the jail: Chaz's reaction escalates with the saved capture count.
    [Theory]
    [InlineData(0, "afterBackstageCapture")]
    [InlineData(1, "iWarnedYou")]
    [InlineData(2, "signOfPeace")]
    [InlineData(3, "sigh")]
    public void ReturnsFromJailEscalateWithTheCaptureCount(int caughtBefore, string reaction)
    {
        Hub();
        Jail();
        PlainJob("VVR_LVL_JOBSUNSET");
        for (int i = 0; i < caughtBefore; i++) PersistentDataManager.IncrementBackstageCaughtCounter();
        EnterJob(VVR_HUB.JobStates.Sunset, "VVR_LVL_JOBSUNSET");
        CaughtIntoJail("VVR_LVL_JOBSUNSET");
        Assert.True(Hears(hubScene.chazVoice, Get<NPCDialogueClip>(hubScene.content.dialogue, reaction), 10f));
        Assert.Equal(caughtBefore + 1, PersistentDataManager.GetBackstageCaughtCounter());
    }

    // After Hernandez the jail sends the player back to union three: the hub goes dark and the union's stapler rings;
    // hearing its message out completes union three (saved), lights the hub and the next job is given.
    [Fact]
    public void UnionThreeAfterHernandezCompletesWhenTheStaplerMessageIsHeard()
    {
        Hub();
        Jail();
        PlainJob("VVR_LVL_JOBENDLESSDESIRE");
        EnterJob(VVR_HUB.JobStates.LOOP, "VVR_LVL_JOBENDLESSDESIRE");
        VVR_Jail.instance.postHernandez = true;
        CaughtIntoJail("VVR_LVL_JOBENDLESSDESIRE");
        Assert.True(Hears(hubScene.chazVoice, hubScene.content.dialogue.irrelevant, 10f));
        UnionStapler stapler = hubScene.u3Stapler;
        GameObject light = Get<GVR.Gfx.EnvironmentProperties>(hubScene.hub, "lightEnvironment").gameObject;
        Assert.True(EngineHost.Until(() => stapler.gameObject.activeInHierarchy && stapler.phoneRing.spatializedSource.isPlaying && !light.activeSelf, 30f));
        Assert.True(EagerScenes.SceneIsLoaded("VVR_LVL_UNION_THREE"));
        Take(stapler.gameObject);
        Assert.True(EngineHost.Until(() => PersistentDataManager.GetUnion3Completed(), 10f));
        Assert.True(EngineHost.Until(() => light.activeSelf, 5f));
        Assert.True(EngineHost.Until(() => hubScene.jobHeadset.isActivated && hubScene.chaz.isPresenting, 90f));
    }

    // Once the archives are finished the hub offers the unlocked HR headset instead of a job, and HR is loaded.
    [Fact]
    public void FinishedArchivesUnlockTheHRHeadset()
    {
        Hub();
        PersistentDataManager.OverwriteHubState(VVR_HUB.HubStates.HubGiveJobs);
        PersistentDataManager.OverwriteArchiveState(VVR_Archive.ArchiveStates.ArchivesFinished);
        StartIn("VVR_LVL__HUB");
        Assert.True(EngineHost.Until(() => EagerScenes.SceneIsLoaded("VVR_ACTIVITUDE_HR"), 20f));
        Assert.True(hubScene.hrUnlocked.activeSelf);
        Assert.False(hubScene.hrLocked.activeSelf);
        Assert.False(hubScene.chaz.gameObject.activeSelf);
    }

    // Clearing the data takes two presses: the clear button only shows confirm and cancel; cancel keeps the save;
    // confirm wipes it and restarts the game on the new save's first level.
    [Fact]
    public void ClearingTheDataNeedsTheConfirmButton()
    {
        Hub();
        PersistentDataManager.OverwriteHubState(VVR_HUB.HubStates.HubGiveJobs);
        StartIn("VVR_LVL__HUB");
        Assert.False(hubScene.confirm.gameObject.activeSelf);
        Take(hubScene.clear.gameObject);
        Assert.True(hubScene.confirm.gameObject.activeSelf && hubScene.clear.ungrabbable);
        Take(hubScene.cancel.gameObject);
        Assert.False(hubScene.confirm.gameObject.activeSelf);
        Assert.Equal(VVR_HUB.HubStates.HubGiveJobs, PersistentDataManager.GetSavedHubState());
        Take(hubScene.clear.gameObject);
        Take(hubScene.confirm.gameObject);
        Assert.Equal(VVR_HUB.HubStates.Intro, PersistentDataManager.GetSavedHubState());
        Assert.True(EngineHost.Until(() => EagerScenes.instance != null && EagerScenes.instance.activeScene != null && ActiveScene == "VVR_LVL_LOGIN", 30f));
    }
}
