// What the elevator, office, stamper, archive and whale levels hold in common, and the player's acts on headsets.
using UnityEngine;
using Xunit;
using static SceneKit;

public abstract class ArchiveWorld : World
{
    protected static void Wait(System.Func<bool> condition, float seconds) { Assert.True(EngineHost.Until(condition, seconds)); }

    // A loose object with a collider and a floating body.
    protected static GameObject Prop(string name, Transform parent, Vector3 localPos, float size = 0.3f)
    {
        GameObject go = Make(name, parent, localPos);
        go.AddComponent<BoxCollider>().size = Vector3.one * size;
        go.AddComponent<Rigidbody>().useGravity = false;
        return go;
    }

    // A headset lying in a level, leading to its scene (its eye the first child).
    protected static Headset LyingHeadset(string sceneName, Transform parent, Vector3 localPos)
    {
        GameObject h = Prop(sceneName + " Headset", parent, localPos, 0.15f);
        GameObject eye = Make("Eye", h.transform, new Vector3(0, 0, 0.05f));
        RootScene.Visual(eye, "HeadsetEye");
        RootScene.Visual(h, "Headset");
        Add<ObjectBase>(h);
        return Add<Headset>(h, "headsetEye", eye, "sceneName", sceneName);
    }

    // The player grabs the headset (held within a unit of the face) and waits until it is on and its scene shown.
    protected static void PutOn(Headset headset)
    {
        string scene = headset.sceneName;
        Grab(headset.gameObject);
        Wait(() => ActiveScene == scene && !EagerHeadsetManager.instance.isAddingHeadset, 10f);
    }

    // The player points the controller up at the head, holds the button and pulls the wrist down past 40 degrees.
    protected static void TakeOff()
    {
        for (int a = -5; a <= 50; a += 5)
        {
            GvrArmModel.Instance.wristRotation = GvrArmModel.Instance.pointerRotation = Quaternion.Euler(-80 + Mathf.Max(a, 0), 0, 0);
            GvrController.ClickButton = a >= 0;
            EngineHost.Frame();
        }
        EngineHost.Seconds(0.6f);
        GvrController.ClickButton = false;
        PointAt(Vector3.forward);
        EngineHost.Seconds(1f);
    }

    protected static T Button<T>(string name, Transform parent, Vector3 localPos) where T : ObjectButton
    {
        GameObject go = Make(name, parent, localPos);
        go.transform.localScale = Vector3.one * 0.2f;
        RootScene.Visual(go);
        go.AddComponent<BoxCollider>();
        go.AddComponent<Rigidbody>().isKinematic = true;
        return Add<T>(go, "isButton", true);
    }

    protected static BoxCollider TriggerBox(string name, Transform parent, Vector3 localPos, Vector3 size)
    {
        BoxCollider box = Make(name, parent, localPos).AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
        return box;
    }

    protected static ObjectTrigger Trigger(string name, Transform parent, Vector3 localPos, Vector3 size, GameObject objectCheck = null)
    {
        return Add<ObjectTrigger>(TriggerBox(name, parent, localPos, size).gameObject, "objectCheck", objectCheck);
    }

    protected static ElizaEnvironmentProperties Env(string name, Transform parent, float fogDistance)
    {
        return Add<ElizaEnvironmentProperties>(Make(name, parent), "fullOpacityDistanceMax", fogDistance);
    }

    // The level's environment and the blender that moves it to presets.
    protected static ElevatorEnvironments Environments(EagerScene scene, params ElizaEnvironmentProperties[] presets)
    {
        GameObject go = Make("Environment", scene.transform);
        scene.mEnvironmentProperties = Add<GVR.Gfx.EnvironmentProperties>(go);
        return Add<ElevatorEnvironments>(go, "environments", presets, "mainEnvironment", scene.mEnvironmentProperties);
    }

    protected static NPCDialogueClip[] Lines(string name, int count, float seconds = 1f)
    {
        NPCDialogueClip[] lines = new NPCDialogueClip[count];
        for (int i = 0; i < count; i++) lines[i] = new NPCDialogueClip { clip = Clip(name + i, seconds) };
        return lines;
    }

    // A clip with sound in it, for what follows a voice's loudness.
    protected static AudioClip Tone(string name, float seconds)
    {
        AudioClip clip = Clip(name, seconds);
        float[] data = new float[clip.samples];
        for (int i = 0; i < data.Length; i++) data[i] = 0.5f;
        clip.SetData(data, 0);
        return clip;
    }

    protected static VVRDialogueSource Voice(string name, Transform parent)
    {
        GameObject go = Make(name, parent);
        RootScene.Speaker(go);
        return Add<VVRDialogueSource>(go);
    }

    // A swarm with only the boids listed by the scene.
    protected static BoidController Flock(string name, Transform parent)
    {
        return Add<BoidController>(Make(name, parent), "spawnCount", 0);
    }

    // A headset-bird: its body and the two eye states, listed in its swarm's boids.
    protected static ObjectBoid Boid(string name, Transform parent, Vector3 localPos, BoidController controller, bool listed = true)
    {
        GameObject go = Make(name, parent, localPos);
        go.AddComponent<Rigidbody>().useGravity = false;
        go.AddComponent<SphereCollider>().radius = 0.15f;
        GameObject white = Make("EyeWhite", go.transform), black = Make("EyeBlack", go.transform);
        black.SetActive(false);
        ObjectBoid boid = Add<ObjectBoid>(go, "controller", controller, "eyeWhite", white, "eyeBlack", black, "eyeGlow", Make("EyeGlow", go.transform));
        if (listed) controller.boidList.Add(boid);
        return boid;
    }

    // A Chaz robot: head on its spring and storage joint over the root positioner between the feet, hips, eye, mouth,
    // lazer and ash, voice and sounds.
    protected static ChazController Chaz(string name, Transform parent, Vector3 localPos, BoidController boids = null)
    {
        Transform s = Make(name, parent, localPos).transform;
        GameObject head = Prop("Head", s, Vector3.up, 0.5f), root = Make("RootPositioner", s), eye = Make("Eye", head.transform);
        GameObject footL = Make("FootL", s, Vector3.left * 0.2f), footR = Make("FootR", s, Vector3.right * 0.2f), mouth = Make("Mouth", head.transform);
        GameObject lazer = Make("Lazer", s), ash = Make("LazerAsh", s);
        foreach (GameObject g in new[] { root, footL, footR, mouth }) g.AddComponent<Rigidbody>().isKinematic = true;
        head.AddComponent<SpringJoint>().connectedBody = root.GetComponent<Rigidbody>();
        head.AddComponent<ConfigurableJoint>().connectedAnchor = new Vector3(0, 0.2f, 0);
        lazer.SetActive(false);
        ash.SetActive(false);
        LineRenderer line = lazer.AddComponent<LineRenderer>();
        line.positionCount = 2;
        return Add<ChazController>(s.gameObject, "head", head, "eyeGlowGO", Make("EyeGlow", head.transform),
            "rootPositioner", Add<RootPositioner>(root, "pos1", footL.transform, "pos2", footR.transform), "chazSpeak", Voice("Voice", head.transform),
            "leftHip", footL.AddComponent<HingeJoint>(), "rightHip", footR.AddComponent<HingeJoint>(), "chazEye", eye.transform,
            "chazPupil", Make("Pupil", eye.transform).transform, "eyeCenter", Make("EyeCenter", eye.transform).transform, "mouth", mouth.transform,
            "particleIn", Make("ParticleIn", head.transform), "eyeDefault", Color.white, "eyeAngry", Color.red,
            "eyeColorMat", RootScene.Mat("ChazEye"), "glowColorMat", RootScene.Mat("ChazGlow"), "stepCurve", RootScene.Rise(), "spawnBoids", boids,
            "chazCameraRotate", Add<RotateObject>(Make("CameraRotate", head.transform)), "lazerAshPrefab", ash, "lazerLine", line,
            "lazerEnd", Make("LazerEnd", lazer.transform), "lazerGO", lazer, "servoLoop", RootScene.Loop(s, "Servo"),
            "openSound", RootScene.Sfx(s, "Open"), "closeSound", RootScene.Sfx(s, "Close"));
    }

    // The union stapler: a grabbable phone that shakes while it rings and plays its message once picked up.
    protected static UnionStapler Stapler(Transform parent, Vector3 localPos)
    {
        Transform s = Make("UnionStapler", parent, localPos).transform;
        GameObject body = Prop("Stapler", s, Vector3.zero);
        return Add<UnionStapler>(s.gameObject, "stapler", Add<ObjectBase>(body), "shaker", Add<TransformShaker>(body, "rotation", new Shaker()),
            "phoneRing", RootScene.Loop(s, "StaplerRing"), "phonePickup", RootScene.Sfx(s, "StaplerPickup"),
            "phoneMessage", RootScene.Speaker(Make("Message", s)), "sourceMeter", Add<AudioSourceLoudness>(Make("Meter", s)));
    }

    // A prop that the vacuum can eat or build, in the given state.
    protected static VVRConsumable Consumable(string name, Transform parent, Vector3 localPos, VVRConsumable.objectState state)
    {
        GameObject go = Make(name, parent, localPos);
        go.transform.localScale = Vector3.one * 0.2f;
        RootScene.Visual(go);
        go.AddComponent<BoxCollider>();
        return Add<VVRConsumable>(go, "currentObjectState", state, "totalVacuumValue", 10f);
    }

    // A prop that morphs into a headset to the given scene: the prop's mesh, the hidden headset mesh and its eye.
    protected static ObjectMorphToHeadset Morpher(string name, Transform parent, Vector3 localPos, string sceneName)
    {
        GameObject go = Prop(name, parent, localPos), prop = Make("Prop", go.transform), mesh = Make("HeadsetMesh", go.transform);
        GameObject eye = Make("Eye", mesh.transform);
        RootScene.Visual(prop, name);
        eye.SetActive(false);
        Add<ObjectBase>(go);
        Add<Headset>(go, "headsetEye", eye, "sceneName", sceneName);
        Add<TransformShaker>(go, "position", new Shaker { amount = 0.01f, frequency = 5f }, "rotation", new Shaker { amount = 5f, frequency = 5f });
        return Add<ObjectMorphToHeadset>(go, "fromObjectMesh", prop, "headsetMeshObj", RootScene.Visual(mesh, "Headset"),
            "headsetEyeRenderer", RootScene.Visual(eye, "HeadsetEye"), "headsetEyeLitUpMat", RootScene.Mat("EyeLit"), "headsetEyeDarkMat", RootScene.Mat("EyeDark"));
    }
}
