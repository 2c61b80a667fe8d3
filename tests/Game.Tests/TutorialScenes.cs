// The tutorial level (VVR_LVL_LOGIN), its demo scenes and the kitchen, built as their scenes hold them: the level
// manager on the level root with every reference it reads, Chaz, the props, and the content assets made with
// ScriptableObject.CreateInstance and filled with placeholder lines. The stand-in has no contact forces, so props
// that rest on tables, pedestals and shelves in the scenes are built without gravity.
using System;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using static RootScene;
using static SceneKit;

// The player's moves these levels share: putting a headset on and taking it off by hand.
public abstract class TutorialWorld : World
{
    // Runs frames until the condition holds, failing the test if it does not within the time.
    protected static void Wait(Func<bool> condition, float seconds) { Assert.True(EngineHost.Until(condition, seconds)); }

    // The line a voice is playing now.
    protected static string Saying(VVRDialogueSource v) { AudioClip c = v.mAudioSource.clip; return v.mAudioSource.isPlaying && c != null ? c.name : null; }

    // The player points up at the head, holds the button and pulls the wrist down past 40 degrees, then lets go.
    protected static void TakeOffByHand()
    {
        // The scene under the current one is read before the gesture, so the wait at the end can
        // check that taking the headset off lands in exactly that scene.
        string below = EagerScenes.instance.GetSceneUnderCurrent();
        // A pitch of -80 degrees about x points the controller up at the head; wrist and pointer
        // get the same pose so whichever one is read, the aim is the same. The frame after it lets
        // that pose register before the button goes down.
        GvrArmModel.Instance.wristRotation = GvrArmModel.Instance.pointerRotation = Quaternion.Euler(-80, 0, 0);
        EngineHost.Frame();
        // The press gets a frame of its own, so the grab starts at the head pose and not partway
        // through the pull.
        GvrController.ClickButton = true;
        EngineHost.Frame();
        // Nine steps of 5 degrees, one frame each, so the pull is seen as motion rather than a
        // jump: the last step sets Euler(-35, 0, 0), which is 45 degrees below the starting -80
        // and so past the 40 the gesture needs.
        for (int a = 5; a <= 45; a += 5)
        {
            GvrArmModel.Instance.wristRotation = GvrArmModel.Instance.pointerRotation = Quaternion.Euler(-80 + a, 0, 0);
            EngineHost.Frame();
        }
        // The release gets its own frame after the pull, so the let-go is seen with the wrist
        // already down.
        GvrController.ClickButton = false;
        EngineHost.Frame();
        // Fails the test if the active scene has not become the one recorded at the start within 2
        // seconds.
        Wait(() => ActiveScene == below, 2f);
        // Releases whatever Manipulator.instance holds, so the next step starts with an empty
        // hand.
        Manipulator.instance.Drop();
    }
}

public static class TutorialScenes
{
    /// <summary>
    /// Default clip length, in seconds, for every placeholder line built here.
    /// </summary>
    public const float LineLength = 0.5f;

    // Every dialogue slot of a content block gets a placeholder line: single lines, arrays of three, feedback groups.
    public static void FillDialogue(object dialogue, float seconds = LineLength)
    {
        // Only public instance fields are visited; properties, non-public fields and fields of any
        // other type are left unset.
        foreach (FieldInfo f in dialogue.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // The type tests are exact equality, so a field whose type derives from one of these
            // types is skipped. Each clip is named after its field: a field named whistles gets
            // whistles as a single line, whistles0 to whistles2 as an array, or whistles0 and
            // whistles1 in a feedback group, so Saying can be checked against field names.
            if (f.FieldType == typeof(NPCDialogueClip)) f.SetValue(dialogue, Line(f.Name, seconds));
            else if (f.FieldType == typeof(NPCDialogueClip[]))
                f.SetValue(dialogue, new[] { Line(f.Name + 0, seconds), Line(f.Name + 1, seconds), Line(f.Name + 2, seconds) });
            else if (f.FieldType == typeof(FeedbackDialogueGroup))
                f.SetValue(dialogue, new FeedbackDialogueGroup { feedbackDialogue = new List<AudioClip> { Clip(f.Name + 0, seconds), Clip(f.Name + 1, seconds) } });
        }
    }

    // A slice of toast lying loose, light enough for the hand vacuum's low power.
    public static ObjectToast Toast(string name, Transform parent, Vector3 pos)
    {
        // The body Prop adds has gravity off; its mass is then set to 0.2 so the hand vacuum's low
        // power can pull it.
        ObjectToast t = Prop<ObjectToast>(name, parent, pos, 0.1f);
        t.GetComponent<Rigidbody>().mass = 0.2f;
        // The vacuum value of 1 is what consuming one slice counts for.
        Add<VVRConsumable>(t.gameObject, "totalVacuumValue", 1f);
        return t;
    }

    /// <summary>
    /// Wraps a clip of the given name and length, so Saying reports this name while the line plays.
    /// </summary>
    public static NPCDialogueClip Line(string name, float seconds = LineLength) { return new NPCDialogueClip { clip = Clip(name, seconds) }; }

    // A solid box with its visual; and one hidden until its stage shows it.
    public static GameObject Solid(GameObject go, float size) { Visual(go); go.AddComponent<BoxCollider>().size = Vector3.one * size; return go; }
    /// <summary>
    /// Returns the same object so it can be chained, as in Hidden(Solid(Make(...))).
    /// </summary>
    public static GameObject Hidden(GameObject go) { go.SetActive(false); return go; }

    // A grabbable prop: a box with a body and a visual.
    public static T Prop<T>(string name, Transform parent, Vector3 pos, float size = 0.3f) where T : ObjectBase
    {
        // The collider and the body go on before the component, because Unity runs Awake inside
        // AddComponent and so anything T looks up there already exists.
        GameObject go = Solid(Make(name, parent, pos), size);
        go.AddComponent<Rigidbody>().useGravity = false;
        return Add<T>(go);
    }

    public static Headset Headset(string name, Transform parent, Vector3 pos, string sceneName)
    {
        // Built from EagerScenes.instance.headsetPrefab; the prefab must carry a Rigidbody and a
        // Headset, or the GetComponent calls below return null and the next lines throw.
        GameObject h = Object.Instantiate(EagerScenes.instance.headsetPrefab, parent);
        h.name = name;
        h.transform.localPosition = pos;
        h.GetComponent<Rigidbody>().useGravity = false;
        Headset headset = h.GetComponent<Headset>();
        // The scene this headset leads to when it is put on.
        headset.sceneName = sceneName;
        return headset;
    }

    /// <summary>
    /// Speaker is called first, so the dialogue source is added to an object that is already set up
    /// as a speaker.
    /// </summary>
    public static VVRDialogueSource Voice(GameObject go) { Speaker(go); return Add<VVRDialogueSource>(go); }

    // Chaz standing at pos: the head (his body, with the voice, the head spring and the storage hatch joint), the
    // mouth that holds what he presents, the eye, two legs on hip hinges and the feet under the head.
    public static ChazController Chaz(Transform parent, Vector3 pos)
    {
        // The root stands at pos; every part below is placed relative to it, the head 0.6 up and
        // the legs centred 0.3 up.
        GameObject chaz = Make("Chaz", parent, pos);
        GameObject head = Make("ChazHead", chaz.transform, new Vector3(0, 0.6f, 0));
        Visual(head);
        head.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.3f, 0.4f);
        // Kinematic, so the head holds its place 0.6 above the root with no gravity or contact
        // forces acting on it.
        head.AddComponent<Rigidbody>().isKinematic = true;
        // The head spring of 10 and, below, the joint for the storage hatch with its anchor 0.2
        // up.
        head.AddComponent<SpringJoint>().spring = 10f;
        head.AddComponent<ConfigurableJoint>().connectedAnchor = new Vector3(0, 0.2f, 0);
        // Makes the head a grabbable object; BuildLogin passes this ObjectBase on as chazObj.
        Add<ObjectBase>(head);
        // The voice sits on the head; the controller gets it as chazSpeak, and BuildLogin reads it
        // back from there.
        VVRDialogueSource voice = Voice(head);
        GameObject mouth = Make("Mouth", head.transform, new Vector3(0, 0, 0.3f));
        // The mouth is kinematic so whatever it holds up to present stays put.
        mouth.AddComponent<Rigidbody>().isKinematic = true;
        GameObject eye = Make("Eye", head.transform, new Vector3(0, 0.1f, 0.2f));
        GameObject pupil = Make("Pupil", eye.transform), glow = Make("EyeGlow", eye.transform), camera = Make("ChazCamera", head.transform);
        GameObject root = Make("RootPositioner", chaz.transform);
        root.AddComponent<Rigidbody>().isKinematic = true;
        // Each leg is centred 0.3 up and 0.6 tall, so it spans from the feet at y 0 up to the head
        // at 0.6. Its grab behaviour depends on the side string: "Left" gives leftLegGrab and any
        // other value gives rightLegGrab.
        HingeJoint Leg(string side, float x)
        {
            GameObject leg = Make(side + "Leg", chaz.transform, new Vector3(x, 0.3f, 0));
            leg.AddComponent<Rigidbody>().isKinematic = true;
            leg.AddComponent<BoxCollider>().size = new Vector3(0.08f, 0.6f, 0.08f);
            Add<ObjectChazLeg>(leg, "grabBehavior", side == "Left" ? ChazController.chazMode.leftLegGrab : ChazController.chazMode.rightLegGrab);
            return leg.AddComponent<HingeJoint>();
        }
        // The returned hinges become the controller's leftHip and rightHip.
        HingeJoint left = Leg("Left", -0.2f), right = Leg("Right", 0.2f);
        // Feet are kinematic bodies on the ground at y 0 under each leg; the RootPositioner gets
        // them as pos1 and pos2.
        Transform Foot(string name, float x) { GameObject f = Make(name, chaz.transform, new Vector3(x, 0, 0)); f.AddComponent<Rigidbody>().isKinematic = true; return f.transform; }
        Add<RootPositioner>(root, "pos1", Foot("LeftFoot", -0.2f), "pos2", Foot("RightFoot", 0.2f));
        GameObject lazer = Make("Lazer", chaz.transform);
        GameObject ash = Make("LazerAsh", lazer.transform);
        // The laser starts inactive, and with it the ash child that is passed to the controller as
        // lazerAshPrefab.
        lazer.SetActive(false);
        Transform s = chaz.transform;
        // The controller is added only after every part exists, so all of the references it is
        // given point at built objects.
        ChazController c = Add<ChazController>(chaz, "head", head, "eyeGlowGO", glow, "rootPositioner", root.GetComponent<RootPositioner>(),
            "chazSpeak", voice, "leftHip", left, "rightHip", right, "chazEye", eye.transform, "chazPupil", pupil.transform, "eyeCenter", eye.transform,
            "mouth", mouth.transform, "particleIn", Make("ParticleIn", mouth.transform), "eyeColorMat", Mat("ChazEye"),
            "glowColorMat", Mat("ChazGlow"), "chazCameraRotate", Add<RotateObject>(camera), "stepCurve", Rise(),
            "lazerAshPrefab", ash, "lazerLine", Line2(lazer), "lazerEnd", Make("LazerEnd", lazer.transform), "lazerGO", lazer,
            "leftStepSFX", Sfx(s, "LeftStep"), "rightStepSFX", Sfx(s, "RightStep"), "bodyStepSFX", Sfx(s, "BodyStep"),
            "servoLoop", Loop(s, "Servo"), "openSound", Sfx(s, "HatchOpen"), "closeSound", Sfx(s, "HatchClose"));
        // The legs are found with includeInactive true and given the controller afterwards,
        // because the controller does not exist yet when each leg is added.
        foreach (ObjectChazLeg leg in chaz.GetComponentsInChildren<ObjectChazLeg>(true)) leg.chaz = c;
        return c;
    }

    /// <summary>
    /// Two positions, one for each end of the laser line.
    /// </summary>
    static LineRenderer Line2(GameObject go) { LineRenderer line = go.AddComponent<LineRenderer>(); line.positionCount = 2; return line; }

    /// <summary>
    /// For things a stage reveals later: hidden at first, with a visual and a SpawnScale.
    /// </summary>
    static GameObject Spawning(string name, Transform parent, Vector3 pos)
    {
        GameObject go = Hidden(Make(name, parent, pos));
        Visual(go);
        Add<SpawnScale>(go);
        return go;
    }

    // ---- VVR_LVL_LOGIN ----

    public class Login
    {
        /// <summary>
        /// Handles on the built level, kept so that tests can reach the sequence, the content and
        /// the props directly.
        /// </summary>
        public TutorialLevelSequence sequence; public LoginSequenceScriptableObject content; public ChazController chaz;
        public ObjectBase shoe, fish, plant, fishFood; public ObjectWaterCan can; public TutorialCoffeeTableSensor sensor; public ObjectRespawningDome dome;
        public GameObject fishDiagram, plantDiagram, table, teleportTarget, kitchenHeadset, employeeNumber; public List<GameObject> headsets; public Headset hacked;
    }

    // The player stands at the origin. The three choices float ahead on their pedestals, the coffee table below them,
    // the supplies to the sides, Chaz to the right facing the player; the respawn catcher lies beyond the left wall.
    public static Login BuildLogin(EagerScene scene)
    {
        Transform room = scene.transform;
        Login l = new Login();
        l.content = ScriptableObject.CreateInstance<LoginSequenceScriptableObject>();
        l.content.dialogue = new TutorialDialogue();
        // Every dialogue slot gets a named placeholder line before the sequence reads the content.
        FillDialogue(l.content.dialogue);

        // Placed at the same point as the RightDown spot below.
        l.chaz = Chaz(room, new Vector3(1.5f, -1.2f, 2.5f));
        // Turned 180 degrees about y, so it faces back toward the player at the origin from
        // positive z.
        l.chaz.transform.rotation = Quaternion.Euler(0, 180f, 0);
        Transform Spot(string name, Vector3 p) { return Make(name, room, p).transform; }

        GameObject intro = Make("Intro", room);
        GameObject number = Make("EmployeeNumber", intro.transform, new Vector3(0, 0.5f, 3f));
        number.AddComponent<TextMesh>();
        l.employeeNumber = number;
        GameObject boids = Make("IntroBoids", room);
        // A spawnCount of 0 and empty lists mean no boids are spawned; the only boid is the eater
        // made below.
        Add<BoidController>(boids, "spawnCount", 0, "playsMusic", false, "boidList", new List<ObjectBoid>(), "flyingSoundBoids", new List<ObjectBoid>(),
            "toConstruct", new List<VVRConsumable>(), "toDeconstruct", new List<VVRConsumable>());
        ObjectBoid eater = Prop<ObjectBoid>("EaterBoid", boids.transform, new Vector3(0, 1f, 3f));
        // The eater is given its controller by hand, because none is assigned to it through the
        // spawner.
        eater.controller = boids.GetComponent<BoidController>();

        Transform grab = Make("GrabLesson", room).transform;
        // The shoe and the fish are ObjectWater props and the plant a plain ObjectBase.
        l.shoe = Prop<ObjectWater>("Shoe", grab, new Vector3(-0.6f, -0.3f, 2f));
        l.fish = Prop<ObjectWater>("Fish", grab, new Vector3(0, -0.3f, 2f));
        l.plant = Prop<ObjectBase>("Plant", grab, new Vector3(0.6f, -0.3f, 2f));
        // Pedestals are listed in shoe, fish, plant order, each at its prop's x and 0.5 below it.
        GameObject[] pedestals = { Make("ShoePedestal", grab, new Vector3(-0.6f, -0.8f, 2f)), Make("FishPedestal", grab, new Vector3(0, -0.8f, 2f)), Make("PlantPedestal", grab, new Vector3(0.6f, -0.8f, 2f)) };
        l.fishDiagram = Spawning("FishDiagram", grab, new Vector3(-1f, 0.5f, 2.5f));
        l.plantDiagram = Spawning("PlantDiagram", grab, new Vector3(1f, 0.5f, 2.5f));
        l.table = Make("CoffeeTable", room, new Vector3(0, -1.2f, 1.5f));
        BoxCollider sensorBox = l.table.AddComponent<BoxCollider>();
        sensorBox.size = new Vector3(1.2f, 0.6f, 1.2f);
        // A trigger volume rather than a solid, so objects are sensed on the table without being
        // blocked by it.
        sensorBox.isTrigger = true;
        l.sensor = Add<TutorialCoffeeTableSensor>(l.table);
        l.fishFood = Prop<ObjectBase>("FishFood", grab, new Vector3(-0.8f, -0.6f, 1.2f), 0.15f);
        l.can = Prop<ObjectWaterCan>("WateringCan", grab, new Vector3(0.8f, -0.6f, 1.2f), 0.15f);
        l.can.spout = Make("Spout", l.can.transform, new Vector3(0, 0, 0.1f)).transform;
        // ~0 sets every bit, so the can's mask takes in all layers.
        l.can.objectMask = ~0;
        l.can.sparkles = Make("Sparkles", l.can.transform).AddComponent<ParticleSystem>();
        GameObject supplyPedestal = Make("SupplyPedestal", grab, new Vector3(0, -1f, 1.2f));
        GameObject domeGO = Make("RespawnCatcher", room, new Vector3(-4f, 0, 0));
        BoxCollider domeShape = domeGO.AddComponent<BoxCollider>();
        // Centred at x -4 and 4 wide, so the catcher covers x -6 to -2, beyond the left wall.
        domeShape.size = new Vector3(4f, 10f, 20f);
        domeShape.isTrigger = true;
        // The respawn point is the table's position at build time; Vector3 is a struct, so moving
        // the table later does not move the point.
        l.dome = Add<ObjectRespawningDome>(domeGO, "objectsToRespawn", new List<ObjectBase> { l.shoe, l.fish, l.plant, l.can, l.fishFood },
            "objectRespawnPoint", l.table.transform.position);

        GameObject controller = Make("ControllerDiagram", room, new Vector3(-0.5f, 0, 1f));
        Add<SpawnScale>(controller);
        MeshRenderer app = Visual(Make("AppButton", controller.transform)), touch = Visual(Make("Touchpad", controller.transform));
        MeshRenderer touchPos = Visual(Make("TouchPos", controller.transform));

        l.teleportTarget = Spawning("TeleportTarget", room, new Vector3(0, -1.5f, 4f));
        GameObject floor = Make("Floor", room, new Vector3(0, -1.6f, 0));
        floor.AddComponent<BoxCollider>().size = new Vector3(20f, 0.2f, 20f);
        // The floor is on the Teleport layer, which is what makes it a surface the player can
        // teleport onto.
        floor.layer = LayerMask.NameToLayer("Teleport");
        SphereCollider lavaPool = Make("LavaPool", room, new Vector3(0, -1.5f, 0)).AddComponent<SphereCollider>();
        SphereCollider platform = Make("SafetyPlatform", room, new Vector3(0, -1.5f, 0)).AddComponent<SphereCollider>();
        // The lava pool and the safety platform are both triggers centred at the same point.
        lavaPool.isTrigger = platform.isTrigger = true;

        // Index 0 is the access point that leads to VVR_LVL_TURBINE; the three box headsets that
        // follow lead back to VVR_LVL_LOGIN.
        l.headsets = new List<GameObject> { Headset("AccessPoint", room, new Vector3(0, -0.5f, 2f), "VVR_LVL_TURBINE").gameObject };
        GameObject box = Make("HeadsetBox", room);
        for (int i = 1; i <= 3; i++)
        {
            // Spaced 0.5 apart, at x -0.5, 0 and 0.5 inside the box.
            Headset h = Headset("BoxHeadset" + i, box.transform, new Vector3(-0.5f + 0.5f * (i - 1), 0, 0), "VVR_LVL_LOGIN");
            h.isActivated = false;
            h.gameObject.SetActive(false);
            l.headsets.Add(h.gameObject);
        }
        // With this line every headset in the list starts inactive: the access point and all three
        // box headsets.
        l.headsets[0].SetActive(false);
        l.hacked = Headset("HackedHeadset", room, new Vector3(0.5f, -0.5f, 1.5f), "VVR_LVL_RADIO");
        // Hidden is applied to the hacked headset's own object, so it starts inactive along with
        // its shaker.
        Hidden(Add<TransformShaker>(l.hacked.gameObject, "position", new Shaker(), "rotation", new Shaker(), "scale", new Shaker()).gameObject);
        // Stands at the same point as the access point headset.
        l.kitchenHeadset = Headset("KitchenHeadset", room, new Vector3(0, -0.5f, 2f), "VVR_LVL_JOBKITCHEN").gameObject;

        GameObject confetti = Make("Confetti", room);
        Speaker(confetti, "Confetti");
        Make("ConfettiBurst", confetti.transform).AddComponent<ParticleSystem>();

        // The sequence is added last, so every reference it is given already exists when its Awake
        // runs.
        l.sequence = Add<TutorialLevelSequence>(scene.gameObject, "tweakables", l.content, "chazDialogueSource", l.chaz.chazSpeak,
            "buttonPress", Mat("ButtonPress"), "buttonUp", Mat("ButtonUp"), "controllerApp", app, "controllerTouch", touch,
            "controllerTouchPos", touchPos, "controller", controller, "glowArrow", Make("GlowArrow", room),
            "cursorEyeTracker", Make("CursorEyeTracker", room).transform, "successSound", Speaker(Make("Success", room), "Success"),
            "activitudeUIMesh", Make("ActivitudeUI", intro.transform), "humansHelpingAIDrawings", new[] { Make("Drawing1", intro.transform), Make("Drawing2", intro.transform) },
            "employeeNumber", number, "chazNametag", Make("ChazNametag", intro.transform), "finePrint", Make("FinePrint", intro.transform),
            "boids", boids, "eaterBoid", eater, "employeeNumberTick", Loop(intro.transform, "Tick"),
            "chazControl", l.chaz, "chazObj", l.chaz.head.GetComponent<ObjectBase>(), "nervousEyeShaker", Make("NervousEye", room),
            "shoeObj", l.shoe, "fishObj", l.fish, "plantObj", l.plant, "plantDiagram", l.plantDiagram, "fishDiagram", l.fishDiagram,
            "grabTutorialPedestals", pedestals, "grabTutorialCoffeeTableStuff", l.table, "fishFoodObj", l.fishFood.gameObject,
            "wateringCanObj", l.can.gameObject, "grabTutorialFishWaterPedestal", supplyPedestal, "coffeeTableSensor", l.sensor,
            "objectCatchers", new[] { l.dome }, "teleportTarget", l.teleportTarget, "lavaSafetyPlatform", platform, "lavaPool", lavaPool,
            "lavaBurnSFX", Speaker(Make("LavaBurn", room), "LavaBurn"),
            "headsets", l.headsets, "headsetBox", box, "headsetHacked", l.hacked, "headsetHackedSound", Loop(room, "HackedHum"),
            "toKitchenHeadset", l.kitchenHeadset, "confettiParticles", confetti, "gradGifts", Make("GradGifts", room),
            "RightDown", Spot("RightDown", new Vector3(1.5f, -1.2f, 2.5f)), "CenterUp", Spot("CenterUp", new Vector3(0, -1.2f, 3f)),
            "CenterDown", Spot("CenterDown", new Vector3(0, -1.2f, 2.5f)), "LeftDown", Spot("LeftDown", new Vector3(-1.5f, -1.2f, 2.5f)),
            "lightProperties", Add<MaterialUpdateController>(Make("LoginLights", room)));
        return l;
    }

    // ---- VVR_LVL_JOBKITCHEN ----

    public class KitchenRoom
    {
        public Kitchen kitchen; public KitchenSequenceScriptableObject content; public VVRDialogueSource butterVoice;
        public KitchenFridgeDoorTrigger door; public ObjectButter butter; public Transform placeTarget; public GameObject eatTrigger;
        public ObjectToaster tutorialToaster, fireToaster; public ObjectToaster[] toasters; public ObjectDustBuster vacuum;
        public KitchenScoreboardManager scoreboard;
    }

    // The fridge to the left with the butter inside behind its door, the table ahead with the spot the butter goes,
    // the tutorial toaster on the table, three more toasters and the fire toaster round the room, the hand vacuum
    // on its spawn joint to the right of the table, the scoreboard, the radio.
    public static KitchenRoom BuildKitchen(EagerScene scene, int soliloquyLines = 18, Kitchen.KitchenStates from = Kitchen.KitchenStates.StartSequence)
    {
        Transform room = scene.transform;
        // Sets up the scene lighting, here through the helper from BackstageWorld.
        BackstageWorld.Lights(scene);
        KitchenRoom k = new KitchenRoom();
        k.content = ScriptableObject.CreateInstance<KitchenSequenceScriptableObject>();
        k.content.dialogue = new KitchenDialogue();
        FillDialogue(k.content.dialogue);
        // Replaces the three lines FillDialogue gave the soliloquy with soliloquyLines lines,
        // named cMainToastSoliloquy0 upward; the default of 18 gives names 0 to 17, and 0 gives an
        // empty array.
        k.content.dialogue.cMainToastSoliloquy = new NPCDialogueClip[soliloquyLines];
        for (int i = 0; i < soliloquyLines; i++) k.content.dialogue.cMainToastSoliloquy[i] = Line("cMainToastSoliloquy" + i);
        Add<KitchenToastManager>(Make("ToastManager", room));

        ObjectBase door = Prop<ObjectBase>("FridgeDoor", room, new Vector3(-0.8f, 0, 1.2f));
        // The door is held shut by a fixed joint; the trigger below is given a break force of 5
        // for it.
        door.gameObject.AddComponent<FixedJoint>();
        Speaker(door.gameObject);
        Add<AudioEvent>(door.gameObject, "alwaysPlay", new[] { new AudioClipSettings { clip = Clip("FridgeOpen") } });
        k.door = Add<KitchenFridgeDoorTrigger>(door.gameObject, "fixedJointBreakForce", 5f);

        // The butter is modelled small and scaled up 7.5 times, as the job sets it on the table.
        GameObject butter = Solid(Make("Butter", room, new Vector3(-0.6f, -0.3f, 1.8f)), 0.04f);
        // A 0.04 box scaled up 7.5 times is 0.3 across in the world, the same size as
        // ButterOnTable.
        butter.transform.localScale = Vector3.one * 7.5f;
        SphereCollider sticky = butter.AddComponent<SphereCollider>();
        sticky.isTrigger = true;
        // Scaled like the box, the sticky radius of 0.035 reaches 0.2625 in the world.
        sticky.radius = 0.035f;
        butter.AddComponent<Rigidbody>().useGravity = false;
        k.butterVoice = Voice(butter);
        // Reads the GvrAudioSource that Voice set up, so the butter's talk animation follows its
        // own voice.
        Add<AudioSourceLoudness>(butter, "audioSource", butter.GetComponent<GvrAudioSource>());
        Add<ButterTalk>(butter, "mouth", Make("ButterMouthShape", butter.transform), "body", Make("ButterBody", butter.transform), "pool", Make("ButterPool", butter.transform));
        VVRConsumable mouth = Add<VVRConsumable>(Solid(Make("ButterMouth", butter.transform, new Vector3(0, 0.01f, 0.01f)), 0.01f), "unconsumable", true, "totalVacuumValue", 1f, "destroyOnConsume", true);
        // The butter, worth 5, is linked to its mouth, worth 1; both are marked unconsumable, and
        // the mouth is also listed among the kitchen's invincibles.
        Add<VVRConsumable>(butter, "unconsumable", true, "totalVacuumValue", 5f, "destroyOnConsume", true, "linkedConsumables", new List<VVRConsumable> { mouth });
        ParticleSystem splat = Make("Splat", butter.transform).AddComponent<ParticleSystem>();
        // Turned off so the splat plays only on impact, not when the scene starts.
        splat.playOnAwake = false;
        k.butter = Add<ObjectButter>(butter, "objParent", Make("Stuck", butter.transform), "objMouthParent", Make("StuckInMouth", butter.transform),
            "impactParticles", splat, "splatSound", Sfx(butter.transform, "Splat"), "mouth", mouth, "stuckObj", new List<ObjectBase>(),
            "tweakables", k.content);
        // The hidden, solid 0.3 box marks where the butter goes on the table.
        k.placeTarget = Hidden(Solid(Make("ButterOnTable", room, new Vector3(0, -0.5f, 1.2f)), 0.3f)).transform;
        k.eatTrigger = Solid(Make("ButterEatTrigger", room, new Vector3(0, -0.5f, 0.8f)), 0.1f);
        Add<VVRConsumable>(k.eatTrigger, "totalVacuumValue", 1f, "destroyOnConsume", true);

        // Every toaster aims at the butter. Only the tutorial toaster is built not to start
        // cooking toast on Start; the fire toaster and the other three start at once.
        ObjectToaster Toaster(string name, Vector3 pos, bool tutorial = false, bool fire = false)
        {
            ObjectToaster t = BackstageWorld.Toaster(room, pos);
            t.name = name;
            t.tutorialToaster = tutorial;
            t.fireToaster = fire;
            t.target = butter;
            Set(t, "startCookingToastOnStart", !tutorial);
            return t;
        }
        k.tutorialToaster = Toaster("TutorialToaster", new Vector3(0.4f, -0.5f, 1.2f), tutorial: true);
        k.fireToaster = Toaster("FireToaster", new Vector3(0.8f, -0.5f, 2f), fire: true);
        // The kitchen's toaster array holds the three plain toasters and the fire toaster, but not
        // the tutorial toaster.
        k.toasters = new[] { Toaster("Toaster1", new Vector3(-1f, -0.5f, 2.5f)), Toaster("Toaster2", new Vector3(0, -0.5f, 2.5f)), Toaster("Toaster3", new Vector3(1f, -0.5f, 2.5f)), k.fireToaster };

        GameObject vac = Make("HandVacuum", room, new Vector3(0.4f, -0.3f, 0.5f));
        vac.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "DustBuster" };
        vac.AddComponent<MeshRenderer>().sharedMaterial = Mat("Standard");
        vac.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.3f);
        vac.AddComponent<Rigidbody>().useGravity = false;
        Speaker(vac);
        GameObject nozzle = Make("Nozzle", vac.transform, new Vector3(0, 0, 0.2f));
        SphereCollider near = nozzle.AddComponent<SphereCollider>();
        near.isTrigger = true;
        // The near trigger reaches a radius of 1 but starts disabled.
        near.radius = 1f;
        near.enabled = false;
        Add<VVRConsumer>(vac, "mouthTransform", nozzle.transform, "_nearFoodTrigger", near);
        k.vacuum = Add<ObjectDustBuster>(vac, "_suctionForceDistanceCurve", Fall(), "_shakeRangeCurve", Rise(),
            "EatSFX", Sfx(vac.transform, "VacEat"), "particleIn", Make("VacParticles", vac.transform).AddComponent<ParticleSystem>());
        // The joint has no connected body, so Unity pins the vacuum to the world until the joint
        // is broken or removed; it is passed to the kitchen as busterJoint.
        FixedJoint vacJoint = vac.AddComponent<FixedJoint>();
        // Uses the vacuum's local position under the same room parent, so the spawn effect sits
        // where the vacuum does.
        GameObject spawnFX = Hidden(Make("BusterSpawn", room, vac.transform.localPosition));

        GameObject ui = Make("Scoreboard", room, new Vector3(0, 1f, 3f));
        TextMesh Text(string name) { return Make(name, ui.transform).AddComponent<TextMesh>(); }
        // The three counters and the timer sit under the scoreboard object, which the kitchen is
        // given as its UI.
        k.scoreboard = Add<KitchenScoreboardManager>(ui, "countUncooked", Text("Uncooked"), "countToasted", Text("Toasted"), "countBurnt", Text("Burnt"), "timerText", Text("Timer"));
        GameObject radio = Make("Radio", room, new Vector3(1.5f, 0, 2f));
        GameObject lampGO = Solid(Make("Lamp", room, new Vector3(-1f, 0.5f, 2f)), 0.3f);
        GameObject matUpdate = Hidden(Make("BackstageMaterials", room)), deleteSounds = Hidden(Make("SceneDeleteSounds", room));
        // The kitchen is added after the butter, the toasters, the vacuum and the scoreboard, so
        // every reference it takes already exists.
        k.kitchen = Add<Kitchen>(scene.gameObject, "tweakables", k.content, "invincibles", new VVRConsumable[] { mouth }, "tutorialToaster", k.tutorialToaster,
            "fireToaster", k.fireToaster, "objectButter", k.butter, "vacuum", k.vacuum, "butterPlaceTarget", k.placeTarget, "sceneDeleteSounds", deleteSounds,
            "kitchenDoor", k.door, "butterDialogueSource", k.butterVoice, "kitchenToasters", k.toasters, "toasterPopInClip", Clip("PopIn"),
            "radioMusicSource", Speaker(radio), "radioStatic", Clip("RadioStatic", 2f), "radioSmoothMusic", Clip("RadioMusic", 2f), "staticHit", Clip("StaticHit"),
            "roomWalls", Make("RoomWalls", room), "loadOnChange", new[] { Make("BackstageView", room) }, "UI", ui, "matUpdate", matUpdate,
            "lamp", Add<VVRConsumable>(lampGO, "totalVacuumValue", 1f, "unconsumable", true), "kitchenMaterialProperties", scene.defaultMaterialProperties,
            "kitchenMaterialPropertiesDark", Add<MaterialUpdateController>(Make("DarkMaterials", room)), "butterEatTrigger", k.eatTrigger,
            "busterSpawn", Add<SpawnScalePulse>(spawnFX), "SpawnFX", Sfx(room, "SpawnFX"), "busterJoint", vacJoint,
            "boidCleanup", new List<VVRConsumable>(), "deleteOnBackstage", new List<GameObject> { Make("KitchenOnly", room) });
        // A back reference set after the fact, because the kitchen did not exist when the
        // scoreboard was added.
        k.scoreboard.kitchen = k.kitchen;
        // Written after the kitchen is added, so the job starts from the from state; a test can
        // pass a later state to begin partway through the sequence.
        Set(k.kitchen, "kitchenState", from);
        // The butter is built before the kitchen, so its kitchen reference can only be set here.
        Set(k.butter, "kitchen", k.kitchen);
        return k;
    }
}
