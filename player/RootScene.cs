// VVR_ROOT's objects, as that scene would hold them: the player rig with the camera and the controller, and the
// root singletons, each with the references its code reads. Missing art is a blank placeholder.
using UnityEngine;
using UnityEngine.Audio;
using static SceneKit;

/// <summary>
/// RootScene builds VVR_ROOT's objects and wires their references.
/// </summary>
public static class RootScene
{
    /// <summary>
    /// Builds the parts in an order that lets later ones take earlier ones. The mixers made for
    /// EagerMaster go on to the headset removal UI. The head camera, reached as the far clip
    /// plane's parent, carries the headset parent. The inactive Prefabs holder receives the headset
    /// template and the teleporter's dash.
    /// </summary>
    public static void Build()
    {
        GameObject masterGO = Make("EagerMaster");
        // This AudioSource is what EagerMaster gets as flatMixerSource; flatMix below is a
        // separate AudioMixer that only the headset removal UI receives.
        AudioSource flatMixer = masterGO.AddComponent<AudioSource>();
        flatMixer.playOnAwake = false;
        // gvrMixer is one instance handed to both EagerMaster and HeadsetRemovalUIManager, so both
        // hold the same mixer object.
        AudioMixer gvrMixer = new AudioMixer(), flatMix = new AudioMixer();
        Add<EagerMaster>(masterGO, "gvrMixer", gvrMixer, "flatMixerSource", flatMixer);

        // Prefabs: templates that the game instantiates, kept switched off.
        GameObject prefabs = Make("Prefabs");
        // Objects parented under this inactive holder are inactive in the hierarchy, so their
        // components do not wake while they sit here as templates.
        prefabs.SetActive(false);

        // The player rig: the camera is the head, the controller hangs from the player by the arm model's pose.
        GameObject player = Make("Player");
        // Tag lookups for "Player" find this object.
        player.tag = "Player";
        GameObject head = Make("Camera", player.transform);
        // Camera.main returns an enabled camera tagged MainCamera, so this head camera is the one
        // it finds in this scene.
        head.tag = "MainCamera";
        head.AddComponent<Camera>();
        // A trigger sphere of radius 0.15 marks the head; the kinematic Rigidbody lets it raise
        // trigger events without being pushed by physics.
        SphereCollider headCollider = head.AddComponent<SphereCollider>();
        headCollider.radius = 0.15f;
        headCollider.isTrigger = true;
        head.AddComponent<Rigidbody>().isKinematic = true;
        // On the Ignore Raycast layer, the head's own collider does not block raycasts cast with
        // the default layer mask.
        head.layer = LayerMask.NameToLayer("Ignore Raycast");
        // FarClipPlane sits 198 units along the head's forward axis and turns with it;
        // BuildHeadsetManager uses its parent, the head, to hang the headset parent from.
        GameObject farClip = Make("FarClipPlane", head.transform, Vector3.forward * 198f);

        GameObject controller = Make("Controller", player.transform);
        // The gun point sits 0.1 ahead of the controller; only the teleporter receives it.
        GameObject gun = Make("Gun", controller.transform, new Vector3(0, 0, 0.1f));
        // Manipulator and teleporter are both children of the controller, so both follow its pose.
        BuildManipulator(controller.transform);
        BuildTeleporter(controller.transform, gun, prefabs.transform);

        GameObject eagerScenesGO = Make("EagerScenes");
        // The headset template is built under the inactive Prefabs holder; the same object goes to
        // both EagerScenes and the headset manager.
        GameObject headsetPrefab = HeadsetPrefab(prefabs.transform);

        PauseMenu pauseMenu = BuildPauseMenu();
        PreloadMenu preloadMenu = BuildPreloadMenu();
        Add<EagerScenes>(eagerScenesGO, "pauseMenu", pauseMenu, "preloadMenu", preloadMenu, "headsetPrefab", headsetPrefab);

        // Passing farClip gives the manager both the plane and, through its parent, the head
        // transform.
        BuildHeadsetManager(headsetPrefab, farClip);
        BuildCursor();
        BuildHeadsetRemoval(gvrMixer, flatMix);

        Add<GlobalCoroutineContainer>(Make("GlobalCoroutineContainer"));
        Add<EagerTouch>(Make("EagerTouch"));
        GameObject sounds = Make("EagerSounds");
        // Each sound is a child of EagerSounds, and each field name matches its child object's
        // name.
        Add<EagerSounds>(sounds, "UI_Success", Sfx(sounds.transform, "UI_Success"), "UI_Wrong", Sfx(sounds.transform, "UI_Wrong"),
            "UI_Spawn", Sfx(sounds.transform, "UI_Spawn"));
        BuildSoundPools();
        // Both materials are fresh instances from Mat, not shared with any other part.
        Add<MaterialManager>(Make("MaterialManager"), "GhostedMat", Mat("Ghosted"), "DefaultVacMat", Mat("Vacuum"));
        BuildVacLabels();
        BuildDebug();
    }

    // ---- placeholders ----

    public static Material Mat(string shader) { return new Material(Shader.Find(shader)) { name = shader }; }

    /// <summary>
    /// Gives an object a MeshFilter with an empty mesh named only "Cube" and a MeshRenderer with
    /// its own new material. Every call makes a new mesh and material, so no two objects share
    /// them. Callers that need the filter fetch it afterwards with GetComponent.
    /// </summary>
    public static MeshRenderer Visual(GameObject go, string shader = "Standard")
    {
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Cube" };
        MeshRenderer r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = Mat(shader);
        return r;
    }

    // A one-shot sound with a blank clip of the given length.
    public static AudioEvent Sfx(Transform parent, string name, float seconds = 0.5f)
    {
        GameObject go = Make(name, parent);
        // AudioEvent's Awake, finding no source set, takes this GvrAudioSource as its spatialized
        // source; playOnAwake is off so nothing sounds at load.
        GvrAudioSource source = go.AddComponent<GvrAudioSource>();
        source.playOnAwake = false;
        // One alwaysPlay entry at the default volume 1; its clip length is what AudioEvent.Play
        // reports, e.g. 0.5 s at pitch 1.
        return Add<AudioEvent>(go, "alwaysPlay", new[] { new AudioClipSettings { clip = Clip(name, seconds) } });
    }

    /// <summary>
    /// Same layout as Sfx, but the blank clip (2 s by default) goes into AudioLoop's single loop
    /// entry, which AudioLoop.Play starts looping on this GvrAudioSource.
    /// </summary>
    public static AudioLoop Loop(Transform parent, string name, float seconds = 2f)
    {
        GameObject go = Make(name, parent);
        GvrAudioSource source = go.AddComponent<GvrAudioSource>();
        source.playOnAwake = false;
        return Add<AudioLoop>(go, "loop", new AudioClipSettings { clip = Clip(name, seconds) });
    }

    /// <summary>
    /// A bare GvrAudioSource on an existing object, silent at load; with no clip name it gets no
    /// clip.
    /// </summary>
    public static GvrAudioSource Speaker(GameObject go, string clip = null, float seconds = 1f)
    {
        GvrAudioSource source = go.AddComponent<GvrAudioSource>();
        source.playOnAwake = false;
        if (clip != null) source.clip = Clip(clip, seconds);
        return source;
    }

    /// <summary>
    /// Rise eases from 0 at time 0 to 1 at time 1, Fall the reverse; each call returns a new curve,
    /// so no two fields share one.
    /// </summary>
    public static AnimationCurve Rise() { return AnimationCurve.EaseInOut(0f, 0f, 1f, 1f); }
    public static AnimationCurve Fall() { return AnimationCurve.EaseInOut(0f, 1f, 1f, 0f); }

    /// <summary>
    /// A pressable object: a visual and a BoxCollider, a kinematic Rigidbody so gravity does not
    /// move it, and a TextMesh label child. It also gets an ObjectButton with isButton set and a
    /// click sound named after the button, 0.25 s long.
    /// </summary>
    public static ObjectButton Button(string name, Transform parent, Vector3 localPosition)
    {
        GameObject go = Make(name, parent, localPosition);
        Visual(go);
        go.AddComponent<BoxCollider>();
        go.AddComponent<Rigidbody>().isKinematic = true;
        Make("Label", go.transform).AddComponent<TextMesh>();
        ObjectButton button = Add<ObjectButton>(go, "isButton", true);
        Speaker(go, name + "Click", 0.25f);
        return button;
    }

    // ---- the parts ----

    static void BuildManipulator(Transform controller)
    {
        GameObject go = Make("Manipulator", controller);
        // The leash line: Bezier is told to draw through this LineRenderer and is given the
        // LineTip child.
        LineRenderer line = go.AddComponent<LineRenderer>();
        GameObject lineTip = Make("LineTip", go.transform);
        Bezier bezier = Add<Bezier>(go, "line", line, "useLineRenderer", true, "lineTip", lineTip);
        GameObject model = Make("ControllerModel", go.transform);
        // The controller model gets an empty Animation component; the transform clips go to
        // Manipulator separately.
        model.AddComponent<Animation>();
        GameObject tip = Make("Tip", go.transform);
        GameObject fillUI = Make("VacFillUI", model.transform);
        TextMesh fillText = Make("FillText", fillUI.transform).AddComponent<TextMesh>();
        // The vacuum fill readout starts hidden.
        fillUI.SetActive(false);
        MeshRenderer padTop = Visual(Make("TouchpadTop", model.transform)), padBottom = Visual(Make("TouchpadBottom", model.transform));

        // The black hole is made at the scene root, not under the controller, so parenting does
        // not carry it with the controller; it has gravity off and sits on the Vacuum layer.
        GameObject blackHoleGO = Make("BlackHole");
        SphereCollider bhCollider = blackHoleGO.AddComponent<SphereCollider>();
        bhCollider.radius = 0.1f;
        Rigidbody bhBody = blackHoleGO.AddComponent<Rigidbody>();
        bhBody.useGravity = false;
        blackHoleGO.layer = LayerMask.NameToLayer("Vacuum");
        GameObject sphere = Make("Sphere", blackHoleGO.transform);
        // The material Visual gives this sphere is the same one later passed as blackHoleMat.
        Visual(sphere, "BlackHole");
        // The nozzle's reach: a trigger sphere on a child, which the vacuum switches on when it is held.
        GameObject nearFood = Make("NearFoodTrigger", blackHoleGO.transform);
        // The trigger child shares the Vacuum layer; its 1.5 radius is in the child's local units.
        nearFood.layer = blackHoleGO.layer;
        SphereCollider nearFoodTrigger = nearFood.AddComponent<SphereCollider>();
        nearFoodTrigger.radius = 1.5f;
        nearFoodTrigger.isTrigger = true;
        // The consumer's mouth is the black hole's own transform.
        VVRConsumer consumer = Add<VVRConsumer>(blackHoleGO, "_nearFoodTrigger", nearFoodTrigger, "mouthTransform", blackHoleGO.transform);
        // All vacuum sounds and both particle systems become children of the black hole.
        Transform sfx = blackHoleGO.transform;
        Add<ObjectBlackHole>(blackHoleGO, "vacConsumer", consumer, "sphereHolder", sphere,
            "_suctionForceDistanceCurve", Fall(), "_shakeRangeCurve", Rise(),
            "particleIn", Make("ParticlesIn", sfx).AddComponent<ParticleSystem>(), "particleOut", Make("ParticlesOut", sfx).AddComponent<ParticleSystem>(),
            "blackHoleMat", sphere.GetComponent<MeshRenderer>().sharedMaterial,
            "vacOnSFX", Sfx(sfx, "VacOn"), "vacHumLoopSFX", Loop(sfx, "VacHum"), "vacOffSFX", Sfx(sfx, "VacOff"),
            "vacEatSFX", Sfx(sfx, "VacEat"), "vacEatLoopSFX", Loop(sfx, "VacEatLoop"), "vacBuildSFX", Sfx(sfx, "VacBuild"),
            "vacBuildLoopSFX", Loop(sfx, "VacBuildLoop"));
        // Passing true includes inactive children; both particle systems get playOnAwake off, so
        // neither starts when the black hole is switched on.
        foreach (ParticleSystem p in blackHoleGO.GetComponentsInChildren<ParticleSystem>(true)) p.playOnAwake = false;
        // The black hole starts off once its components are wired.
        blackHoleGO.SetActive(false);

        // The leash and tool sounds hang under the manipulator rather than the black hole.
        Transform s = go.transform;
        // The controller model object is what Manipulator receives as controllerGO.
        Add<Manipulator>(go, "controllerGO", model, "tipMesh", tip, "vacFillUI", fillUI, "fillText", fillText,
            "tempHackedBits", Make("HackedBits", model.transform), "ControllerLabelMat", Mat("ControllerLabel"),
            "HackedTouchpadTop", padTop, "HackedTouchpadBottom", padBottom,
            "transformRightAnim", new AnimationClip("TransformRight", 1f), "unTransformRightAnim", new AnimationClip("UnTransformRight", 1f),
            "swipeAnimCurve", Rise(), "blackHoleGO", blackHoleGO,
            "vacuumLeashMaterial", Mat("VacuumLeash"), "defaultLeashMaterial", Mat("Leash"),
            "leashOnSFX", Sfx(s, "LeashOn"), "leashOffSFX", Sfx(s, "LeashOff"), "leashOnSFXair", Sfx(s, "LeashOnAir"),
            "leashOffSFXair", Sfx(s, "LeashOffAir"), "leashBreakSFX", Sfx(s, "LeashBreak"), "switchToolsSFX", Sfx(s, "SwitchTools"),
            "leashHumSFX", Loop(s, "LeashHum"), "grabFailSFX", Sfx(s, "GrabFail"), "buttonPressSFX", Sfx(s, "ButtonPress"),
            "unionSpeaker", Speaker(Make("UnionSpeaker", s)));
        // The line's material is a separate "Leash" instance from the one passed as
        // defaultLeashMaterial.
        line.sharedMaterial = Mat("Leash");
    }

    /// <summary>
    /// The headset template has a 0.2 by 0.1 by 0.1 box collider, a Rigidbody with gravity left on,
    /// and an Eye 0.05 forward that Headset receives.
    /// </summary>
    static GameObject HeadsetPrefab(Transform prefabs)
    {
        GameObject h = Make("Headset", prefabs);
        h.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.1f, 0.1f);
        h.AddComponent<Rigidbody>();
        GameObject eye = Make("Eye", h.transform, new Vector3(0, 0, 0.05f));
        Visual(eye, "HeadsetEye");
        Visual(h, "Headset");
        // ObjectBase goes on before Headset, with no fields set.
        Add<ObjectBase>(h);
        Add<Headset>(h, "headsetEye", eye);
        return h;
    }

    /// <summary>
    /// The pause root holds the two texts and the pause controller; the pupil mask and black sphere
    /// are its siblings and start hidden.
    /// </summary>
    static PauseMenu BuildPauseMenu()
    {
        GameObject go = Make("PauseMenu");
        GameObject pauseParent = Make("PauseRoot", go.transform);
        TextMesh disconnect = Make("DisconnectText", pauseParent.transform).AddComponent<TextMesh>();
        TextMesh userPause = Make("UserPauseText", pauseParent.transform).AddComponent<TextMesh>();
        GameObject ctrl = Make("PauseController", pauseParent.transform);
        // PauseController gets two materials and the renderers of two parts, the app button and
        // the trackpad.
        PauseController pc = Add<PauseController>(ctrl, "normalMaterial", Mat("Normal"), "highlightMaterial", Mat("Highlight"),
            "appButtonMesh", Visual(Make("AppButton", ctrl.transform)), "trackpadMesh", Visual(Make("Trackpad", ctrl.transform)));
        GameObject pupil = Make("PupilMask", go.transform);
        Visual(pupil, "PupilMask");
        pupil.SetActive(false);
        GameObject blackSphere = Make("BlackSphere", go.transform);
        Visual(blackSphere, "Black");
        blackSphere.SetActive(false);
        return Add<PauseMenu>(go, "rootPauseParent", pauseParent.transform, "disconnectText", disconnect, "userPauseText", userPause,
            "controller", pc, "loadingWhoosh", Sfx(go.transform, "LoadingWhoosh"), "pupilMask", pupil, "blackSphere", blackSphere);
    }

    // The start button floats 3 units ahead of the player, where the controller points when held level.
    static PreloadMenu BuildPreloadMenu()
    {
        GameObject go = Make("PreloadMenu");
        ObjectButton start = Button("StartButton", go.transform, new Vector3(0, 0, 3f));
        // The loading bar frame sits 0.5 below the start button at the same depth; PreloadMenu
        // receives the bar's transform.
        GameObject frame = Make("LoadingBarFrame", go.transform, new Vector3(0, -0.5f, 3f));
        GameObject bar = Make("LoadingBar", frame.transform);
        Visual(bar);
        GameObject env = Make("PreloadEnvironment", go.transform);
        GVR.Gfx.EnvironmentProperties props = Add<GVR.Gfx.EnvironmentProperties>(env);
        GameObject cursor = Make("RootMouseCursor", go.transform);
        GameObject fade = Make("PreloadFade", go.transform);
        // Sounds of 2 s and 1 s mark the load's start and end; the fade renderer uses the "Fade"
        // shader with fadeTime 1.
        return Add<PreloadMenu>(go, "startButton", start, "loadingBar", bar.transform, "mEnvironmentProperties", props,
            "loadStart", Speaker(Make("LoadStart", go.transform), "LoadStart", 2f), "loadEnd", Speaker(Make("LoadEnd", go.transform), "LoadEnd", 1f),
            "rootMouseCursor", cursor, "rootMousePointer", Make("Pointer", cursor.transform), "rootMouseHand", Make("Hand", cursor.transform),
            "fadeTime", 1f, "fadeImage", Visual(fade, "Fade"));
    }

    static void BuildHeadsetManager(GameObject headsetPrefab, GameObject farClip)
    {
        // The manager object stays at the scene root; only the headset parts ride on the camera.
        GameObject go = Make("EagerHeadsetManager");
        // The headset parent rides on the camera (putting a headset on parents it there without moving it).
        GameObject parent = Make("HeadsetParent", farClip.transform.parent);
        // The three points lie along the head's forward axis: 0.5 ahead and 0.1 down, then 0.25
        // ahead, then 0.05 behind the camera origin.
        Transform start = Make("HeadsetStart", parent.transform, new Vector3(0, -0.1f, 0.5f)).transform;
        Transform middle = Make("HeadsetMiddle", parent.transform, new Vector3(0, 0, 0.25f)).transform;
        Transform end = Make("HeadsetEnd", parent.transform, new Vector3(0, 0, -0.05f)).transform;
        // LocalHeadset and its Eye are a separate object from the headset template.
        GameObject local = Make("LocalHeadset", parent.transform);
        GameObject eye = Make("Eye", local.transform);
        Visual(eye, "HeadsetEye");
        // The pupil mask sits under the manager, not on the camera.
        GameObject pupil = Make("HeadsetPupilMask", go.transform);
        Add<EagerHeadsetManager>(go, "headsetPrefab", headsetPrefab, "headsetOnSound", Sfx(go.transform, "HeadsetOn"),
            "headsetOffSound", Sfx(go.transform, "HeadsetOff"), "pupilMask", pupil.transform, "faceMesh", new Mesh { name = "Face" },
            "farClipPlane", farClip, "lensStencilMaterial", Mat("LensStencil"),
            "headset", local, "headsetParent", parent, "headsetEye", eye, "headsetStart", start, "headsetMiddle", middle, "headsetEnd", end,
            "fisheyeCurve", Fall());
    }

    static void BuildCursor()
    {
        GameObject go = Make("CursorReticle");
        // One renderer under the reticle carries the cursor state; colors are given for the
        // no-grab, air, grab and button cases.
        MeshRenderer state = Visual(Make("State", go.transform), "Cursor");
        Add<CursorReticle>(go, "stateRenderer", state, "outerCursorMaterial", Mat("CursorOuter"),
            "noGrabColor", Color.grey, "airColor", Color.white, "grabColor", Color.green, "buttonColor", Color.cyan);
    }

    // The teleporter sits with the manipulator on the controller: EagerMaster switches both off together.
    static void BuildTeleporter(Transform controller, GameObject gun, Transform prefabs)
    {
        GameObject go = Make("Teleporter", controller);
        GameObject particlesParent = Make("TeleportParticles", go.transform);
        ParticleSystem particles = particlesParent.AddComponent<ParticleSystem>();
        particles.playOnAwake = false;
        // Dash is built under Prefabs, so it stays inactive there; the teleport particles are
        // silent at load.
        GameObject dash = Make("Dash", prefabs);
        Visual(dash, "Dash");
        Add<Teleporter>(go, "gun", gun, "teleportParticles", particles, "lineDash", dash, "teleportSFX", Sfx(go.transform, "Teleport"),
            "fishEyeCurve", Fall(), "whooshVolumeCurve", Rise(), "yesColor", Color.cyan, "noColor", Color.red);
    }

    static void BuildHeadsetRemoval(AudioMixer gvrMix, AudioMixer flatMix)
    {
        GameObject go = Make("HeadsetRemovalUI");
        // Each message object is passed as a one-element array.
        GameObject admin = Make("CantRemoveAdmin", go.transform), force = Make("CantRemoveForce", go.transform);
        GameObject loopGO = Make("RemovalLoop", go.transform);
        // This loop uses a plain AudioSource, so AudioLoop's Awake, finding no GvrAudioSource,
        // picks it as flatSource.
        loopGO.AddComponent<AudioSource>().playOnAwake = false;
        AudioLoop removalLoop = Add<AudioLoop>(loopGO, "loop", new AudioClipSettings { clip = Clip("RemovalLoop", 2f) });
        Add<HeadsetRemovalUIManager>(go, "cantRemoveAdminUI", new[] { admin }, "cantRemoveForceUI", new[] { force },
            "removalLoop", removalLoop, "removalLoopCurve", Rise(), "deniedSound", Sfx(go.transform, "Denied"),
            "headsetGrabSFX", Sfx(go.transform, "HeadsetGrab"), "headsetPointLoopSFX", Loop(go.transform, "HeadsetPoint"),
            "gvrMix", gvrMix, "flatMix", flatMix, "lowpassCurve", Rise());
    }

    static void BuildSoundPools()
    {
        // The pool object carries its own GvrAudioSource, handed over as baseGVRAudioSource;
        // poolSize is 8 with two impact events.
        GameObject impacts = Make("ImpactSoundPool");
        Speaker(impacts);
        Add<ImpactSoundPool>(impacts, "poolSize", 8, "audioEvents", new[] { Sfx(impacts.transform, "ImpactNone"), Sfx(impacts.transform, "Impact1") },
            "baseGVRAudioSource", impacts.GetComponent<GvrAudioSource>());

        GameObject boids = Make("BoidSoundPool");
        Transform b = boids.transform;
        // Three music loops go in as an array; the two settings Speakers are made without a clip.
        Add<BoidSoundPool>(boids, "boidMusic", new[] { Loop(b, "BoidMusic0"), Loop(b, "BoidMusic1"), Loop(b, "BoidMusic2") },
            "boidFlying", Loop(b, "BoidFlying"), "boidConsuming", Loop(b, "BoidConsuming"), "boidOn", Sfx(b, "BoidOn"), "boidOff", Sfx(b, "BoidOff"),
            "audioSettingsSource", Speaker(Make("BoidAudioSettings", b)), "musicSettingsSource", Speaker(Make("BoidMusicSettings", b)));
    }

    static void BuildVacLabels()
    {
        GameObject go = Make("VacLabelManager");
        GameObject labelGO = Make("VacLabel", go.transform);
        GameObject text = Make("LabelText", labelGO.transform);
        GameObject stem = Make("Stem", labelGO.transform);
        // The line renderer is added to the label object itself; the stem renderer comes from
        // Visual.
        VacLabel label = Add<VacLabel>(labelGO, "labelBack", Make("LabelBack", labelGO.transform), "labelText", text.AddComponent<TextMesh>(),
            "labelTextGO", text, "upGO", Make("Up", labelGO.transform), "downGO", Make("Down", labelGO.transform),
            "unconsumableGO", Make("Unconsumable", labelGO.transform), "LabelMat", Mat("Label"),
            "upColor", Color.green, "downColor", Color.red, "neutralUpColor", Color.white, "neutralDownColor", Color.grey, "unconsumableColor", Color.black,
            "lineRenderer", labelGO.AddComponent<LineRenderer>(), "stemMeshRenderer", Visual(stem, "LabelStem"));
        // The stem's MeshFilter is added by Visual in the call above, so it is fetched and set
        // afterwards.
        Set(label, "stemMeshFilter", stem.GetComponent<MeshFilter>());
        Add<VacLabelManager>(go, "label", label);
    }

    static void BuildDebug()
    {
        GameObject logGO = Make("VVRLogDisplay");
        // The log display's text and scroll parts are children of one object that also carries the
        // CanvasGroup.
        VVRLogDisplay log = Add<VVRLogDisplay>(logGO, "globalVisibilityCanvas", logGO.AddComponent<CanvasGroup>(),
            "logTextField", Make("LogText", logGO.transform).AddComponent<UnityEngine.UI.Text>(),
            "fpsTextField", Make("FpsText", logGO.transform).AddComponent<UnityEngine.UI.Text>(),
            "logTextScroller", Make("LogScroll", logGO.transform).AddComponent<UnityEngine.UI.ScrollRect>());

        // The interface's grab handle sits on its panel, hidden with it; the buttons ride on the handle, which is
        // put 4 m before the player when the interface shows, its grab bar above them.
        GameObject ifGO = Make("VVRDebugInterface");
        GameObject panel = Make("InterfaceParent", ifGO.transform);
        GameObject handleGO = Make("DebugHandle", panel.transform);
        Transform face = handleGO.transform;
        // The grab bar collider is 1.2 wide and 0.2 high, centered 0.6 above the handle, above the
        // buttons, which run from 0.3 down to -0.6.
        BoxCollider bar = handleGO.AddComponent<BoxCollider>();
        bar.center = new Vector3(0, 0.6f, 0);
        bar.size = new Vector3(1.2f, 0.2f, 0.2f);
        // The handle's Rigidbody has gravity off but is not kinematic.
        handleGO.AddComponent<Rigidbody>().useGravity = false;
        Add<ObjectBase>(handleGO);
        DebugInterfaceHandle handle = Add<DebugInterfaceHandle>(handleGO);
        // Buttons go on the handle: left and right at ±0.5, two more below at -0.3 and -0.6; no
        // save states are given to choose from.
        VVRDebugInterface debugInterface = Add<VVRDebugInterface>(ifGO, "saveNavLButton", Button("SaveNavL", face, new Vector3(-0.5f, 0, 0)),
            "saveNavRButton", Button("SaveNavR", face, new Vector3(0.5f, 0, 0)),
            "saveAndResetButton", Button("SaveAndReset", face, new Vector3(0, -0.3f, 0)),
            "wipeAndResetButton", Button("WipeAndReset", face, new Vector3(0, -0.6f, 0)),
            "saveSelectionDisplay", Make("SaveSelection", face).AddComponent<TextMesh>(), "interfaceParent", panel,
            "loadableSaveStates", new SaveDataScriptableObject[0], "debugHandle", handle);

        GameObject dbg = Make("VVRDebug");
        // The two debug buttons sit 0.3 above the handle origin; all three toggles sit at the
        // origin itself.
        Add<VVRDebug>(dbg, "logDisplay", log, "debugInterface", debugInterface,
            "debugButton1", Button("DebugButton1", face, new Vector3(-0.5f, 0.3f, 0)), "debugButton2", Button("DebugButton2", face, new Vector3(0.5f, 0.3f, 0)),
            "dialogueSpeedUpToggle", Toggle("SpeedUpToggle", face), "debugToggle1", Toggle("DebugToggle1", face),
            "debugToggle2", Toggle("DebugToggle2", face));
        // Every ObjectButton under the handle, inactive ones and the toggles' buttons included, is
        // scaled to a quarter with positions unchanged; the toggles' On and Off objects carry no
        // ObjectButton, so they keep scale 1.
        foreach (ObjectButton b in handleGO.GetComponentsInChildren<ObjectButton>(true)) b.transform.localScale = Vector3.one * 0.25f;
    }

    public static ObjectToggle Toggle(string name, Transform parent)
    {
        // The toggle reuses Button, so one object carries both ObjectButton and ObjectToggle.
        ObjectButton button = Button(name, parent, Vector3.zero);
        // The On and Off objects only hold meshes: they are hidden, and only their MeshFilters are
        // handed over.
        GameObject on = Make(name + "On", parent), off = Make(name + "Off", parent);
        Visual(on); Visual(off);
        on.SetActive(false); off.SetActive(false);
        return Add<ObjectToggle>(button.gameObject, "onMesh", on.GetComponent<MeshFilter>(), "offMesh", off.GetComponent<MeshFilter>());
    }
}
