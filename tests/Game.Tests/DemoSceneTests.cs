// The tutorial's demo scenes, each run from its activation to the end its manager's code gives.
using System.Collections.Generic;
using System.Linq;
using GVR.Gfx;
using UnityEngine;
using Xunit;
using static RootScene;
using static SceneKit;
using static TutorialScenes;

public class DemoSceneTests : TutorialWorld
{
    // The game started on a save in the scene; returns the game time the scene was shown.
    float StartShown(string scene)
    {
        PersistentDataManager.OverwriteLastLoadedScene(scene);
        EngineHost.Boot("VVR_ROOT");
        float shown = -1f;
        EagerScenes.instance.OnSceneActivated += (now, before) => { if (shown < 0f) shown = Time.time; };
        PressStart();
        Assert.Equal(scene, ActiveScene);
        return shown;
    }

    // ---- VVR_LVL_UNDERWATER and the boid dream ----

    VVRDialogueSource chaz;
    boidAwaken awaken;
    GameObject whiteWorld;

    void BuildUnderwater()
    {
        Level("VVR_LVL_UNDERWATER", scene =>
        {
            chaz = Voice(Make("Chaz", scene.transform, new Vector3(0, 0, 2f)));
            Add<UnderwaterScript>(scene.gameObject, "chazDialogueSource", chaz, "bernice", Line("Bernice", 2f), "surface", Line("Surface", 1f));
        });
        Level("VVR_BOID_DREAM", scene =>
        {
            BackstageWorld.Lights(scene);
            BoidController swarm = BackstageWorld.Swarm("Swarm", scene.transform, new Vector3(0, 0, 3f), null, 0);
            ObjectBoid hugger = Prop<ObjectBoid>("Hugger", swarm.transform, Vector3.zero);
            Add<ObjectBoid>(hugger.gameObject, "controller", swarm, "eyeGlow", Make("EyeGlow", hugger.transform), "eyeWhite", Make("EyeWhite", hugger.transform),
                "eyeBlack", Make("EyeBlack", hugger.transform));
            hugger.enabled = false;
            whiteWorld = Hidden(Make("WhiteWorld", scene.transform));
            GameObject lights = Make("WhiteLights", scene.transform);
            GameObject radio = Make("RadioAI", scene.transform);
            GameObject wake = Make("Awaken", scene.transform);
            Speaker(wake);
            awaken = Add<boidAwaken>(wake, "lensColor", Mat("Lens"), "mainSwarm", swarm, "hugger", hugger, "radioScene", scene,
                "whiteSceneObjectParent", whiteWorld.transform, "whiteEnvironment", Add<EnvironmentProperties>(lights),
                "whiteMaterialProperties", Add<MaterialUpdateController>(lights), "lightsOn", Clip("LightsOn"), "boidOn", Clip("BoidOn"),
                "radioAI", Loop(radio.transform, "RadioAI"));
        });
    }

    // Underwater, Chaz's Bernice line plays a second in and the surface line eight seconds after it ends, and the
    // boid dream is loaded; hugged into the dream, the lens flickers and 2.2 s on the lights come on: the white world
    // shows, its lighting becomes the scene's, the radio AI stops and the hugger wakes.
    [Fact]
    public void UnderwaterMonologueThenTheBoidDreamWakes()
    {
        BuildUnderwater();
        float start = StartShown("VVR_LVL_UNDERWATER");
        Wait(() => Saying(chaz) == "Bernice", 2f);
        Assert.InRange(Time.time - chaz.mAudioSource.time - start, 1f, 1.1f);
        Wait(() => Saying(chaz) == null, 3f);
        float ended = Time.time;
        Wait(() => Saying(chaz) == "Surface", 10f);
        Assert.InRange(Time.time - ended, 8f, 8.1f);
        Assert.True(EagerScenes.SceneIsLoaded("VVR_BOID_DREAM"));

        float inDream = -1f;
        EagerScenes.instance.OnSceneActivated += (now, before) => { if (inDream < 0f) inDream = Time.time; };
        PutOnAtFace("VVR_BOID_DREAM");
        EagerScene dream = EagerScenes.instance.activeScene;
        AudioLoop radioAI = Get<AudioLoop>(awaken, "radioAI");
        radioAI.Play();
        Assert.True(radioAI.spatializedSource.isPlaying);
        Assert.False(awaken.hugger.enabled);
        Wait(() => whiteWorld.activeSelf, 4f);
        // Half a second's delay, 2.2 s of flicker, then 0.3 s after the lights-on sound.
        Assert.InRange(Time.time - inDream, 2.95f, 3.1f);
        Assert.True(awaken.hugger.enabled);
        Assert.Equal(Color.white, awaken.lensColor.GetColor("_Color"));
        Assert.Same(Get<MaterialUpdateController>(awaken, "whiteMaterialProperties"), dream.defaultMaterialProperties);
        Assert.Same(Get<EnvironmentProperties>(awaken, "whiteEnvironment"), dream.mEnvironmentProperties);
        Assert.False(radioAI.spatializedSource.isPlaying);
    }

    // ---- VVR_LVL_GARDEN_VIGNETTE ----

    // Chaz's short monologue a second after the garden is shown, and the time-to-go line ten seconds after it ends.
    [Fact]
    public void GardenVignetteMonologueThenTimeToGo()
    {
        Level("VVR_LVL_GARDEN_VIGNETTE", scene =>
        {
            ChazController c = Chaz(scene.transform, new Vector3(0, -1f, 2f));
            chaz = c.chazSpeak;
            Add<GardenVignetteScript>(scene.gameObject, "chazControl", c, "chazDialogueSource", chaz,
                "chazQuickMono", Line("QuickMono", 2f), "timeToGo", Line("TimeToGo", 1f));
        });
        float start = StartShown("VVR_LVL_GARDEN_VIGNETTE");
        Wait(() => Saying(chaz) == "QuickMono", 2f);
        Assert.InRange(Time.time - chaz.mAudioSource.time - start, 1f, 1.1f);
        Wait(() => Saying(chaz) == null, 3f);
        float ended = Time.time;
        Wait(() => Saying(chaz) == "TimeToGo", 12f);
        Assert.InRange(Time.time - ended, 10f, 10.1f);
    }

    // ---- VVR_LVL_PHONEBOOTH ----

    GameObject phone, boothHeadset;
    GvrAudioSource ring, sounds, glitch;

    static GvrAudioSource Source(string name, Transform room, float seconds = 0f, bool loop = false)
    {
        GvrAudioSource source = Speaker(Make(name, room), seconds > 0f ? name : null, seconds);
        source.loop = loop;
        return source;
    }

    // The ringing phone on its hook ahead of the player; it is the headset to the radio bait, its phone mesh and
    // the headset mesh (with its dark eye) both on it, as the morph needs them.
    void BuildBoothNew()
    {
        Level("VVR_LVL_PHONEBOOTH", scene =>
        {
            Transform room = scene.transform;
            phone = Prop<ObjectBase>("Phone", room, new Vector3(0.3f, -0.2f, 1f), 0.15f).gameObject;
            phone.GetComponent<Rigidbody>().isKinematic = true;
            GameObject phoneMesh = Make("PhoneMesh", phone.transform), headsetMesh = Make("HeadsetMesh", phone.transform), eye = Hidden(Make("HeadsetEye", phone.transform));
            Visual(phoneMesh, "Flubber"); Visual(headsetMesh, "Flubber"); Visual(eye, "HeadsetEye");
            Add<TransformShaker>(phone, "position", new Shaker { amount = 0.01f, frequency = 10f }, "rotation", new Shaker { amount = 5f, frequency = 10f }, "scale", new Shaker());
            Add<Headset>(phone, "headsetEye", eye, "sceneName", "VVR_LVL_RADIOBAIT");
            ObjectMorphToHeadset morph = Add<ObjectMorphToHeadset>(phone, "fromObjectMesh", phoneMesh, "headsetMeshObj", headsetMesh.GetComponent<MeshRenderer>(),
                "headsetEyeRenderer", eye.GetComponent<MeshRenderer>(), "headsetEyeLitUpMat", Mat("EyeLit"), "headsetEyeDarkMat", Mat("EyeDark"));
            ring = Source("Ringing", room, 2f, true); sounds = Source("PhoneSounds", room); glitch = Source("Glitch", room, 0.5f);
            Add<RadioPhoneBoothNew>(scene.gameObject, "phoneHeadsetMorpher", morph, "phoneRingSound", ring, "phoneSounds", sounds, "phoneGlitch", glitch,
                "phonePickUp", Clip("PickUp", 1f), "phoneDialTone", Clip("DialTone", 1f), "phonePutDown", Clip("PutDown"), "phoneMessage", Clip("Message", 2f));
        });
    }

    // The phone can't be taken for ten seconds, then rings; picked up, it clicks, gives a dial tone, and a second and
    // a half on morphs into a headset whose eye flickers on; after the message and five seconds more it is drawn
    // onto the face, into the radio bait. The eye's twenty flicker steps last eyeFlickerPhaseTime (0.03 s) each.
    [Fact]
    public void PhoneRingsThenMorphsIntoTheHeadsetToTheRadioBait()
    {
        BuildBoothNew();
        float start = StartShown("VVR_LVL_PHONEBOOTH");
        EagerScenes.instance.LoadQueue("VVR_LVL_RADIOBAIT");
        Aim(phone);
        Assert.Equal(Manipulator.grabbableStatus.neutral, Manipulator.instance.currentGrabbableStatus);
        Wait(() => ring.isPlaying, 10f);
        Assert.InRange(Time.time - start, 10f, 10.1f);
        EngineHost.Frame();
        Grab(phone);
        Assert.False(ring.isPlaying);
        Assert.Equal("PickUp", sounds.clip.name);
        Wait(() => sounds.clip.name == "DialTone", 2f);
        Headset h = phone.GetComponent<Headset>();
        GameObject eye = h.headsetEye;
        Wait(() => eye.activeSelf, 5f);
        float lit = Time.time;
        Wait(() => h.isActivated, 2f);
        Assert.InRange(Time.time - lit, 0.6f, 0.7f);
        Assert.False(phone.transform.Find("PhoneMesh").gameObject.activeSelf);
        Wait(() => glitch.clip.name == "Message", 1f);
        Wait(() => ActiveScene == "VVR_LVL_RADIOBAIT", 10f);
        Assert.Equal(new[] { "VVR_LVL_PHONEBOOTH", "VVR_LVL_RADIOBAIT" }, EagerScenes.instance.sceneSequence);
    }

    // The older booth: picked up, the phone stops ringing and the headset grows in its place over five seconds
    // while the phone shrinks away, and is then live; when the call sounds end and five seconds pass, the phone is
    // put down, the player may drop things again, and the headset goes on to the radio bait.
    [Fact]
    public void OlderBoothGrowsTheHeadsetFromThePhone()
    {
        GameObject phoneMesh = null;
        Level("VVR_LVL_PHONEBOOTH", scene =>
        {
            Transform room = scene.transform;
            ObjectBase handset = Prop<ObjectBase>("Phone", room, new Vector3(0.3f, -0.2f, 1f), 0.15f);
            phone = handset.gameObject;
            phoneMesh = Make("PhoneMesh", phone.transform);
            Visual(phoneMesh, "Flubber");
            Headset h = Headset("RadioHeadset", room, new Vector3(-0.3f, -0.2f, 1f), "VVR_LVL_RADIOBAIT");
            boothHeadset = h.gameObject;
            ring = Source("Ringing", room, 2f, true); sounds = Source("Call", room, 1f);
            Add<RadioPhoneBooth>(scene.gameObject, "radioHeadset", boothHeadset.GetComponent<ObjectBase>(), "phone", handset, "phoneRingSound", ring,
                "phoneSounds", sounds, "phonePickUp", Clip("PickUp"), "phoneDialTone", Clip("DialTone"), "phonePutDown", Clip("PutDown"),
                "phoneMat", Mat("Flubber"), "headsetMat", Mat("Flubber"), "headset", boothHeadset, "headsetEye", h.headsetEye,
                "phoneGO", phoneMesh, "headsetScript", h);
        });
        StartShown("VVR_LVL_PHONEBOOTH");
        EagerScenes.instance.LoadQueue("VVR_LVL_RADIOBAIT");
        Assert.False(boothHeadset.activeSelf);
        Grab(phone);
        Wait(() => boothHeadset.activeSelf, 1f);
        Assert.False(ring.isPlaying);
        Assert.False(Manipulator.instance.userCanDrop);
        Headset headset = boothHeadset.GetComponent<Headset>();
        Wait(() => headset.isActivated, 6f);
        Assert.Equal(Vector3.zero, phoneMesh.transform.localScale);
        Assert.Equal(Vector3.one, boothHeadset.transform.localScale);
        Wait(() => sounds.clip.name == "PutDown", 6f);
        Assert.False(Manipulator.instance.isGrabbing());
        Assert.True(Manipulator.instance.userCanDrop);
        PutOnByHand(headset);
        Assert.Equal("VVR_LVL_RADIOBAIT", ActiveScene);
    }

    // ---- VVR_LVL_RADIOBAIT ----

    // The radio bait reached from the login level below it, as the demo headsets lead there.
    void IntoRadioBait()
    {
        StartGame();
        EagerScenes.instance.LoadQueue("VVR_LVL_RADIOBAIT");
        PutOnAtFace("VVR_LVL_RADIOBAIT");
    }

    // The HR variant: once the neon sign has been in view, its bee flickers on and, a second and a half later, its
    // arrow; taking the HR headset plays its glitch and message and then every headset comes off, down to the login
    // level.
    [Fact]
    public void RadioBaitHRNeonThenTheHRHeadsetTakesEveryHeadsetOff()
    {
        GameObject bee = null, arrow = null, hr = null;
        GvrAudioSource message = null;
        Level("VVR_LVL_RADIOBAIT", scene =>
        {
            Transform room = scene.transform;
            bee = Make("NeonBee", room, new Vector3(0, 1f, 4f));
            arrow = Make("NeonArrow", room, new Vector3(1f, 1f, 4f));
            hr = Headset("HRHeadset", room, new Vector3(0.4f, -0.3f, 1f), "VVR_ACTIVITUDE_HR").gameObject;
            message = Source("HRMessage", room, 1f);
            Add<RadioBaitHR>(scene.gameObject, "HRHeadset", hr.GetComponent<ObjectBase>(), "neonBee", bee, "neonArrow", arrow,
                "headsetGlitch", Source("HRGlitch", room, 0.5f), "headsetMessage", message, "neonVisible", Make("NeonSpot", room, new Vector3(0, 1f, 4f)).transform);
        });
        IntoRadioBait();
        Assert.False(bee.activeSelf || arrow.activeSelf);
        Wait(() => bee.activeSelf, 4f);
        float beeOn = Time.time;
        Wait(() => arrow.activeSelf, 3f);
        Assert.InRange(Time.time - beeOn, 1.5f, 1.85f);

        Grab(hr);
        Assert.False(Manipulator.instance.userCanDrop);
        Wait(() => message.isPlaying, 1f);
        Wait(() => ActiveScene == "VVR_LVL_LOGIN", 3f);
        Assert.Equal(new[] { "VVR_LVL_LOGIN" }, EagerScenes.instance.sceneSequence);
        Assert.True(Manipulator.instance.userCanDrop);
    }

    VVRConsumable chazHead;
    List<VVRConsumable> letters;
    BoidController baitSwarm;
    ObjectVacuum baitVacuum;

    // The bait: the vacuum floating by the player, Chaz's head ahead, a swarm whose boids carry fill to build with,
    // and five words of one letter each, not yet built, over the swarm.
    void BuildRadioBait()
    {
        Level("VVR_LVL_RADIOBAIT", scene =>
        {
            Transform room = scene.transform;
            GameObject vac = Make("Vacuum", room, new Vector3(0.3f, -0.3f, 0.8f));
            Solid(vac, 0.1f).AddComponent<Rigidbody>().useGravity = false;
            vac.AddComponent<AudioSource>().playOnAwake = false;
            GameObject nozzle = Make("Nozzle", vac.transform, new Vector3(0, 0, 0.2f));
            SphereCollider near = nozzle.AddComponent<SphereCollider>();
            near.isTrigger = true;
            near.enabled = false;
            Add<VVRConsumer>(vac, "mouthTransform", nozzle.transform, "_nearFoodTrigger", near);
            baitVacuum = Add<ObjectVacuum>(vac, "sphereHolder", Make("Sphere", vac.transform), "particleIn", Make("In", vac.transform).AddComponent<ParticleSystem>(),
                "particleOut", Make("Out", vac.transform).AddComponent<ParticleSystem>());
            chazHead = Add<VVRConsumable>(Solid(Make("ChazHead", room, new Vector3(0, 0, 1.3f)), 0.3f), "totalVacuumValue", 2f);
            GameObject boid = BackstageWorld.BoidPrefab(Hidden(Make("Prefabs", room)).transform);
            boid.GetComponent<VVRConsumer>().fill = 20f;
            baitSwarm = BackstageWorld.Swarm("BaitSwarm", room, new Vector3(0, 1f, 3f), boid, 3);
            letters = new List<VVRConsumable>();
            List<VVRConsumable>[] words = new List<VVRConsumable>[5];
            for (int i = 0; i < 5; i++)
            {
                GameObject letter = Solid(Make("Letter" + i, room, new Vector3(-1f + 0.5f * i, 1f, 3f)), 0.2f);
                letters.Add(Add<VVRConsumable>(letter, "totalVacuumValue", 1f, "currentObjectState", VVRConsumable.objectState.fullyConsumedStatic, "unconsumable", true));
                letter.SetActive(false);
                words[i] = new List<VVRConsumable> { letters[i] };
            }
            Add<RadioBaitScript>(scene.gameObject, "boidSwarm", baitSwarm, "chazHead", chazHead, "vacuumBase", baitVacuum, "wordOne", words[0], "wordTwo", words[1],
                "wordThree", words[2], "wordFour", words[3], "wordFive", words[4], "worldSix", new List<VVRConsumable>(), "chazDead", Clip("ChazDead"));
            // The level's objects start while it loads, before its EagerScene's Start hides it: the EagerScene is last.
            Object.DestroyImmediate(scene);
            Add<EagerScene>(room.gameObject, "sceneName", "VVR_LVL_RADIOBAIT", "playerPos", Vector3.zero);
        });
    }

    // The bait hands the player the vacuum on arrival; sucking on Chaz's head until half of it is gone plays his
    // death line, and the first word's letter appears for the swarm, now set to build it. (The boids' building of
    // the letters, and so the words after it, is the boids' part.)
    [Fact]
    public void RadioBaitHandsOverTheVacuumForChazsHeadThenSetsTheSwarmOnTheFirstWord()
    {
        BuildRadioBait();
        IntoRadioBait();
        Assert.Same(baitVacuum, EagerMaster.instance.leashGrabbed);
        Assert.Equal(Manipulator.manipulatorMode.vacuum, Manipulator.instance.currentManipulatorMode);
        StartSuckingChazsHead();
        Wait(() => GameObject.Find("One shot audio") != null, 3f);
        Assert.True(chazHead.currentVacuumValueCapped <= chazHead.totalVacuumValue * 0.5f);
        GvrController.ClickButton = false;
        GvrController.IsTouching = false;
        EngineHost.Frame();
        Assert.True(letters[0].gameObject.activeSelf && !letters[1].gameObject.activeSelf);
        Assert.Equal(new[] { letters[0] }, baitSwarm.toConstruct);
        Assert.Equal(ObjectBoid.behaviorMode.construct, baitSwarm.swarmBehavior);
        Assert.Equal(3, baitSwarm.boidList.Count(b => b.currentBehavior == ObjectBoid.behaviorMode.construct));
    }

    // Aims the bait's vacuum at Chaz's head, clicks it, and holds the click with the thumb low on the pad (suck).
    void StartSuckingChazsHead()
    {
        PointAt(chazHead.transform.position);
        EngineHost.Seconds(1f);
        Click();
        GvrController.TouchPos = new Vector2(0.5f, 0.9f);
        GvrController.IsTouching = true;
        EngineHost.Frame();
        GvrController.ClickButton = true;
    }

    // The bait's vacuum is heard while it sucks: its sound fades in with the click held and out once let go.
    [Fact]
    public void RadioBaitVacuumSoundFadesInWhileSucking()
    {
        BuildRadioBait();
        IntoRadioBait();
        AudioSource sound = baitVacuum.GetComponent<AudioSource>();
        StartSuckingChazsHead();
        EngineHost.Seconds(1f);
        Assert.True(sound.volume > 0.9f);
        GvrController.ClickButton = false;
        GvrController.IsTouching = false;
        EngineHost.Seconds(1f);
        Assert.True(sound.volume < 0.1f);
    }
}
