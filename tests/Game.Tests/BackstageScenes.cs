// The late jobs, the backstage, the jail and the boids as their scenes would hold them, and the player's moves their
// tests share. Content assets are made with CreateInstance and blank clips (a line lasts 0.2 s unless given).
using System.Collections.Generic;
using GVR.Gfx;
using UnityEngine;
using Xunit;
using static RootScene;
using static SceneKit;

public abstract class BackstageWorld : World
{
    // ---- content and parts ----

    public static NPCDialogueClip Line(string name, float seconds = 0.2f) { return new NPCDialogueClip { clip = Clip(name, seconds) }; }

    // A line with sound in it (a steady level of 0.1), for mouths that follow their voice's loudness.
    public static NPCDialogueClip Voiced(string name, float seconds)
    {
        NPCDialogueClip line = Line(name, seconds);
        float[] data = new float[line.clip.samples];
        for (int i = 0; i < data.Length; i++) data[i] = 0.1f;
        line.clip.SetData(data, 0);
        return line;
    }

    public static NPCDialogueClip[] Lines(string name, int count)
    {
        NPCDialogueClip[] lines = new NPCDialogueClip[count];
        for (int i = 0; i < count; i++) lines[i] = Line(name + i);
        return lines;
    }

    // Every NPCDialogueClip field of a dialogue class filled with a line named after the field.
    public static T Dialogue<T>(float seconds = 0.2f) where T : new()
    {
        T d = new T();
        foreach (var f in typeof(T).GetFields())
            if (f.FieldType == typeof(NPCDialogueClip)) f.SetValue(d, Line(f.Name, seconds));
        return d;
    }

    public static VVRDialogueSource Talker(GameObject go)
    {
        Speaker(go);
        return Add<VVRDialogueSource>(go);
    }

    // What the character is saying now: the clip on its source.
    public static string Saying(VVRDialogueSource talker) { AudioClip c = talker.mAudioSource.clip; return c == null ? null : c.name; }

    public static T On<T>(string name, Transform parent) where T : Component { return Make(name, parent).AddComponent<T>(); }

    public static Rigidbody Body(GameObject go, bool kinematic = true, bool gravity = false)
    {
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.isKinematic = kinematic;
        rb.useGravity = gravity;
        return rb;
    }

    // A solid prop: its mesh, a box of the given size, and a floating body if asked.
    public static GameObject Prop(string name, Transform parent, Vector3 localPos, float size = 0.2f, bool body = false)
    {
        GameObject go = Make(name, parent, localPos);
        Visual(go);
        go.AddComponent<BoxCollider>().size = Vector3.one * size;
        if (body) Body(go, false);
        return go;
    }

    public static Collider Trigger(GameObject go, float radius)
    {
        SphereCollider c = go.AddComponent<SphereCollider>();
        c.radius = radius;
        c.isTrigger = true;
        return c;
    }

    // The level's lighting, on a child as the levels hold it.
    public static void Lights(EagerScene scene)
    {
        GameObject env = Make("Environment", scene.transform);
        scene.mEnvironmentProperties = Add<EnvironmentProperties>(env);
        scene.defaultMaterialProperties = Add<MaterialUpdateController>(env);
    }

    // ---- the player's moves ----

    // The hub under the jobs: its VVR_HUB (with the panel texts its clock writes) registered, held on a child so
    // the hub's own sequence stays out of these runs.
    protected void HubBelow()
    {
        Level("VVR_LVL__HUB", scene => Add<VVR_HUB>(Make("HubBehaviour", scene.transform), "searchingUI", Make("SearchingUI", scene.transform),
            "nextJobText", On<TextMesh>("NextJobText", scene.transform), "sessionTimerText", On<TextMesh>("SessionTimerText", scene.transform)));
    }

    // The job's headset as the hub hands it over (its scene queued, the headset held up ahead); the player grabs it,
    // A job level with its lights, and the backstage it goes to: the job's own objects are built by the test.
    protected void JobLevel(string sceneName, System.Action<EagerScene> build)
    {
        Level("VVR_LVL__BACKSTAGE", scene => BuildBackstage(scene));
        Level(sceneName, scene =>
        {
            Lights(scene);
            build(scene);
        });
    }

    // it goes on, and the lens effect settles (unless the scene is left first, as a short scolding can be).
    protected static void PutOn(string sceneName)
    {
        EagerScenes.instance.LoadQueue(sceneName);
        Assert.True(EngineHost.Until(() => EagerScenes.SceneIsLoaded(sceneName), 10f));
        Headset h = EagerScenes.instance.CreateNewHeadset(sceneName);
        h.transform.SetParent(EagerScenes.instance.activeScene.transform);
        h.transform.position = Camera.main.transform.position + Camera.main.transform.forward * 0.8f;
        h.GetComponent<Rigidbody>().useGravity = false;
        h.gameObject.SetActive(true);
        Grab(h.gameObject);
        Assert.True(EngineHost.Until(() => ActiveScene == sceneName, 10f));
        EngineHost.Until(() => !EagerHeadsetManager.instance.isAddingHeadset || ActiveScene != sceneName, 2f);
    }

    // A save at the job (hub intro done, vacuum owned, the backstage past its first visit), the hub below it, and
    // the job's headset put on.
    protected void StartJob(string sceneName, VVR_HUB.JobStates job, System.Action<VVR_SAVEDATA> more = null)
    {
        HubBelow();
        VVR_SAVEDATA save = new VVR_SAVEDATA { hubState = VVR_HUB.HubStates.HubGiveJobs, jobState = job, hasVacuum = true,
            backstageState = Backstage.BackstageStates.JobIntrusion };
        if (more != null) more(save);
        PersistentDataManager.ReplaceAllSaveData(save);
        StartIn("VVR_LVL__HUB");
        PutOn(sceneName);
    }

    // A swipe across the touchpad switches from the grab leash to the vacuum.
    protected static void SwitchToVacuum()
    {
        Swipe(new Vector2(0.1f, 0.5f), new Vector2(0.9f, 0.5f));
        Assert.True(EngineHost.Until(() => Manipulator.instance.currentManipulatorMode == Manipulator.manipulatorMode.vacuum, 2f));
    }

    // Points the vacuum (its mouth 0.4 units along the leash) at the spot and clicks with the thumb on the pad's
    // lower half (suck), half a second a click, until the condition holds.
    protected static bool SuckAt(Vector3 spot, System.Func<bool> until, float seconds = 10f)
    {
        PointAt(spot);
        GvrController.TouchPos = new Vector2(0.5f, 0.9f);
        GvrController.IsTouching = true;
        EngineHost.Frame();
        bool done = false;
        for (float t = 0f; t < seconds && !done; t += 0.5f)
        {
            GvrController.ClickButton = true;
            done = EngineHost.Until(until, 0.5f);
            GvrController.ClickButton = false;
            EngineHost.Frame();
        }
        GvrController.IsTouching = false;
        EngineHost.Frame();
        return done;
    }

    // ---- the kitchen butter (snack and endless desire) ----

    // The butter 0.9 units ahead: its sticky trigger, voice, body and mouth (unconsumable until the job says), and
    // its eat trigger in front, where the vacuum's mouth comes to rest.
    public static GameObject Butter(Transform parent, out VVRConsumable eatTrigger)
    {
        GameObject butter = Prop("Butter", parent, new Vector3(0f, 0f, 0.9f), 0.3f);
        Trigger(butter, 0.25f);
        Body(butter);
        Talker(butter);
        VVRConsumable mouth = Add<VVRConsumable>(Prop("ButterMouth", butter.transform, new Vector3(0f, 0.1f, -0.1f), 0.05f),
            "unconsumable", true, "totalVacuumValue", 1f, "destroyOnConsume", true);
        Add<VVRConsumable>(butter, "unconsumable", true, "totalVacuumValue", 5f, "destroyOnConsume", true, "linkedConsumables", new List<VVRConsumable> { mouth });
        eatTrigger = Add<VVRConsumable>(Prop("EatTrigger", butter.transform, new Vector3(0f, 0f, -0.45f), 0.1f), "totalVacuumValue", 1f, "destroyOnConsume", true);
        Add<ObjectButter>(butter, "objParent", Make("Stuck", butter.transform), "objMouthParent", Make("StuckInMouth", butter.transform),
            "impactParticles", On<ParticleSystem>("Splat", butter.transform), "splatSound", Sfx(butter.transform, "Splat"), "mouth", mouth,
            "stuckObj", new List<ObjectBase>());
        return butter;
    }

    // A toaster whose launches aim along +x; its two slices wait inside it, the template for more beside them.
    public static ObjectToaster Toaster(Transform parent, Vector3 localPos)
    {
        GameObject go = Prop("Toaster", parent, localPos, 0.16f);
        Body(go);
        go.AddComponent<AudioSource>();
        GameObject slot = Make("Slot", go.transform, new Vector3(0f, 0.05f, 0f)), template = Toast("ToastTemplate", go.transform);
        template.SetActive(false);
        return Add<ObjectToaster>(go, "extraToast", new ObjectToast[0], "smokeParticles", On<ParticleSystem>("Smoke", go.transform),
            "toastParticles", On<ParticleSystem>("Toasting", go.transform), "burntParticles", On<ParticleSystem>("Burning", go.transform),
            "target", Make("Aim", go.transform, new Vector3(1f, 0f, 1f)), "handle", Make("Handle", go.transform), "toastParent", slot,
            "toastLeft", Toast("ToastLeft", slot.transform), "toastRight", Toast("ToastRight", slot.transform), "toastCopyTemplate", template,
            "toastStart", Clip("ToastStart"), "toastEject", Clip("ToastEject"), "toastExplosion", Clip("ToastExplosion"),
            "uncookedMesh", new Mesh(), "cookedMesh", new Mesh(), "burntMesh", new Mesh());
    }

    static GameObject Toast(string name, Transform parent)
    {
        GameObject t = Prop(name, parent, Vector3.zero, 0.1f);
        t.GetComponent<BoxCollider>().enabled = false;
        Body(t, true, true);
        Add<VVRConsumable>(t, "totalVacuumValue", 1f);
        Add<ObjectToast>(t).enabled = false;
        return t;
    }

    // ---- the backstage ----

    // The five job slots sit 40 units out around the stage; the swarm hangs 4 units ahead of the player's start.
    public static readonly Vector3[] globeSpots = { new Vector3(-40, 0, 40), new Vector3(40, 0, 40), new Vector3(-40, 0, -40), new Vector3(40, 0, -40), new Vector3(0, 0, 80) };

    public static Backstage BuildBackstage(EagerScene scene)
    {
        Transform root = scene.transform;
        Lights(scene);
        GameObject prefabs = Make("Prefabs", root);
        prefabs.SetActive(false);
        BoidController swarm = Swarm("MainSwarm", root, new Vector3(0f, 0f, 4f), BoidPrefab(prefabs.transform), 3);
        GameObject[] globes = new GameObject[5];
        BackstageJobDisplay[] displays = new BackstageJobDisplay[5];
        BackstageCourier[] couriers = new BackstageCourier[5];
        for (int i = 0; i < 5; i++)
        {
            globes[i] = Make("JobGlobe" + i, root, globeSpots[i]);
            GameObject d = Make("JobDisplay" + i, root, globeSpots[i] + Vector3.back * 3f);
            GameObject[] fakes = new GameObject[9], reals = new GameObject[4], lights = new GameObject[3];
            for (int f = 0; f < 9; f++) (fakes[f] = Make("FakeAI" + f, d.transform)).SetActive(false);
            for (int r = 0; r < 4; r++) (reals[r] = Make("RealAI" + r, d.transform)).SetActive(false);
            for (int l = 0; l < 3; l++) (lights[l] = Make("Light" + l, d.transform)).SetActive(false);
            displays[i] = Add<BackstageJobDisplay>(d, "AIDisplayParent", Make("AIDisplay", d.transform), "lightError", lights[0], "lightOnline", lights[1],
                "lightOffline", lights[2], "AIName", On<TextMesh>("AIName", d.transform), "humanName", On<TextMesh>("HumanName", d.transform),
                "rating", On<TextMesh>("Rating", d.transform), "timer", On<TextMesh>("Timer", d.transform), "fakeAIModels", fakes, "AIModels", reals);
            GameObject courier = Make("Courier" + i, root, globeSpots[i] * 1.2f);
            Speaker(courier);
            couriers[i] = Add<BackstageCourier>(courier);
        }
        // Four random globes in use, and two offline ones whose wrecks the swarm is sent to rebuild.
        GameObject[] randoms = new GameObject[6];
        for (int i = 0; i < 6; i++)
        {
            randoms[i] = Make(i < 4 ? "GlobeInUse" + i : "GlobeOffline" + i, root);
            if (i >= 4) Add<VVRConsumable>(Prop("Wreck", randoms[i].transform, Vector3.zero));
        }
        GameObject girderGlobe = Make("GirderGlobe", root, new Vector3(10, 0, 10));
        Add<BackstageGlobeAnimations>(girderGlobe, "girder", Make("Girder", girderGlobe.transform));
        Add<BackstageHighBoyAnimation>(Make("HighBoy", root, new Vector3(20, 5, 0)), "traversalCurve", Rise(), "speed", 0.1f);
        Add<BackstagePistonAnimation>(Make("Piston", root, new Vector3(-20, 0, 0)));
        GameObject spotlight = Make("Spotlight", root, new Vector3(0, 30, 0));
        return Add<Backstage>(root.gameObject, "infoBooth", Make("InfoBooth", root, new Vector3(3, 0, 0)),
            "backstageStateObjects", new[] { Make("IntroSet", root), Make("JobIntrusionSet", root) }, "jobGlobes", globes, "randomGlobes", randoms,
            "hugeGlobeClosed", Make("HugeGlobeClosed", root, globeSpots[4]), "jobGlobe", Make("JobGlobe", root), "transitionSound", Clip("Transition"),
            "mainSwarmAggro", Add<AggroTimer>(swarm.gameObject, "aggroSwarm", swarm), "roostCourier", Make("RoostCourier", root),
            "jobDisplays", displays, "couriers", couriers, "spotlight", spotlight, "spotlightRB", Body(spotlight, false),
            "stapler", Stapler(root, new Vector3(3, 0, 1.5f)), "message", Clip("InfoDeskMessage", 0.5f), "mainSwarmController", swarm);
    }

    // The union stapler on the info desk: a grabbable stapler that shakes while its phone rings.
    static UnionStapler Stapler(Transform parent, Vector3 localPos)
    {
        GameObject go = Make("UnionStapler", parent, localPos);
        GameObject stapler = Prop("Stapler", go.transform, Vector3.zero, 0.2f, true);
        Add<TransformShaker>(stapler, "position", new Shaker(), "rotation", new Shaker(), "scale", new Shaker()).enabled = false;
        return Add<UnionStapler>(go, "stapler", Add<ObjectBase>(stapler), "shaker", stapler.GetComponent<TransformShaker>(), "phoneRing", Loop(go.transform, "PhoneRing"),
            "phonePickup", Sfx(go.transform, "PhonePickup"), "phoneMessage", Speaker(Make("PhoneMessage", go.transform)),
            "sourceMeter", On<AudioSourceLoudness>("Meter", go.transform));
    }

    // ---- the boids ----

    public static readonly int boidLayer = LayerMask.NameToLayer("FaceHugger");

    // A boid as its prefab holds it: a floating body with a sphere (powered) and a box (powered off), eyes, the
    // straps it hugs with, a mouth that bites consumables, and the headset it is, which leads to the jail.
    public static GameObject BoidPrefab(Transform prefabs)
    {
        GameObject b = Make("Boid", prefabs);
        b.layer = boidLayer;
        GameObject eye = Make("Eye", b.transform, new Vector3(0, 0, 0.05f)), straps = Make("Straps", b.transform), near = Make("NearFood", b.transform);
        Visual(eye, "HeadsetEye");
        Visual(b, "Headset");
        Body(b, false);
        b.AddComponent<SphereCollider>().radius = 0.12f;
        b.AddComponent<BoxCollider>().enabled = false;
        near.layer = boidLayer;
        Add<VVRConsumer>(b, "_nearFoodTrigger", Trigger(near, 1f), "_mouthRadius", 0.3f, "capacity", 20f);
        Add<Headset>(b, "headsetEye", eye, "sceneName", "VVR_LVL_JAIL");
        Add<BoidStraps>(straps, "StrapMat", Mat("Straps"), "NLengthSubdivs", 3, "StrapLength", 0.2f, "StrapThickness", 0.02f, "StrapHeight", 0.01f,
            "ExtensionAnimCurve", Rise(), "FlareAnimCurve", Rise(), "ConvergenceAnimCurve", Rise(),
            "mRenderer", straps.AddComponent<MeshRenderer>(), "mFilter", straps.AddComponent<MeshFilter>());
        GameObject black = Make("EyeBlack", b.transform);
        black.SetActive(false);
        Add<ObjectBoid>(b, "eyeWhite", Make("EyeWhite", b.transform), "eyeBlack", black, "eyeGlow", Make("EyeGlow", b.transform),
            "struggleCurve", Rise(), "Straps", straps.GetComponent<BoidStraps>());
        return b;
    }

    public static BoidController Swarm(string name, Transform parent, Vector3 localPos, GameObject prefab, int count,
        ObjectBoid.behaviorMode mode = ObjectBoid.behaviorMode.ambient)
    {
        return Add<BoidController>(Make(name, parent, localPos), "boidPrefab", prefab, "spawnCount", count, "spawnRadius", 0.5f,
            "searchLayer", (LayerMask)(1 << boidLayer), "swarmBehavior", mode, "toDeconstruct", new List<VVRConsumable>(),
            "toConstruct", new List<VVRConsumable>(), "boidList", new List<ObjectBoid>());
    }

    // ---- the jail ----

    // The cell: Chaz (a floating head on a spring over two feet, eye and pupil, hips, servo hum, voice) with his
    // blocking marks, his lines (a second each) and the cell lights.
    public static VVR_Jail BuildJail(EagerScene scene)
    {
        Transform root = scene.transform;
        GameObject chaz = Make("Chaz", root, new Vector3(0, 0, 2));
        GameObject head = Prop("ChazHead", chaz.transform, Vector3.up * 1.2f, 0.4f, true), feet = Make("RootPositioner", chaz.transform);
        head.AddComponent<SpringJoint>();
        Body(feet);
        GameObject left = Make("FootL", chaz.transform, new Vector3(-0.2f, 0, 0)), right = Make("FootR", chaz.transform, new Vector3(0.2f, 0, 0));
        GameObject eye = Make("ChazEye", head.transform, new Vector3(0, 0, 0.2f)), leftHip = Make("LeftHip", chaz.transform), rightHip = Make("RightHip", chaz.transform);
        Body(left); Body(right); Body(leftHip); Body(rightHip);
        ChazController chazControl = Add<ChazController>(chaz, "head", head, "eyeGlowGO", Make("Glow", head.transform),
            "rootPositioner", Add<RootPositioner>(feet, "pos1", left.transform, "pos2", right.transform),
            "chazSpeak", Talker(head), "leftHip", leftHip.AddComponent<HingeJoint>(), "rightHip", rightHip.AddComponent<HingeJoint>(),
            "chazEye", eye.transform, "chazPupil", Make("Pupil", eye.transform).transform, "eyeCenter", Make("EyeCenter", eye.transform).transform,
            "mouth", head.transform, "eyeDefault", Color.white, "eyeAngry", Color.red, "eyeColorMat", Mat("ChazEye"), "glowColorMat", Mat("ChazGlow"),
            "chazCameraRotate", On<RotateObject>("ChazCamera", head.transform), "stepCurve", Rise(), "servoLoop", Loop(chaz.transform, "Servo"));
        JailScriptableObject lines = ScriptableObject.CreateInstance<JailScriptableObject>();
        lines.dialogue = Dialogue<JailDialogue>(1f);
        return Add<VVR_Jail>(root.gameObject, "chazController", chazControl, "nervousEyeShaker", Make("NervousEyeShaker", root, new Vector3(1, 1, 2)),
            "chazDialogueSource", chazControl.chazSpeak, "tweakables", lines, "start", Make("Start", root, new Vector3(0, 0, 2)).transform,
            "downCenter", Make("DownCenter", root, new Vector3(0, 0, 1)).transform, "downRight", Make("DownRight", root, new Vector3(1, 0, 1)).transform,
            "downLeft", Make("DownLeft", root, new Vector3(-1, 0, 1)).transform, "lightProperties", On<MaterialUpdateController>("CellLights", root));
    }
}
