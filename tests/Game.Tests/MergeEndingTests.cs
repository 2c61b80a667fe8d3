// The merge ending (VVR_ENDING_MERGE): put on from HR's merge headset; the player's core is uploaded into Chaz's
// (the loading bar, the files), the two Chazes lazer the brain, then the new hub logs the player in and the headset
// comes off.
using UnityEngine;
using Xunit;
using static SceneKit;

/// <summary>
/// Builds the merge ending's objects under the given scene and wires them into an HRMerge on the
/// scene's root, keeping in fields the parts that MergeEndingTests watches: the loading bar, the
/// file text, the brain, the voices, the hub objects and the loaded shapes.
/// </summary>
public class MergeScene
{
    public HRMerge merge;
    public GameObject hubParent, mergeParent, loadingBar, brain, newAesthetic, archiveHeadsets;
    public TextMesh fileText;
    public VVRDialogueSource coreVoice, chazVoice;
    public MergeScriptableObject content;
    /// <summary>
    /// Two MergingObjects, one per holder; each gets the matching row of loadShapes as its
    /// "gameObjects".
    /// </summary>
    public MergingObject[] loadObjects;
    /// <summary>
    /// Row i is the same array handed to loadObjects[i], so the test can see which of the three
    /// shapes HRMerge has switched on.
    /// </summary>
    public GameObject[][] loadShapes;

    /// <summary>
    /// Makes a child named after the sound and puts a speaker on it whose clip lasts the given
    /// seconds. The default is half a second.
    /// </summary>
    static GvrAudioSource Sound(Transform parent, string name, float seconds = 0.5f) { return RootScene.Speaker(Make(name, parent), name, seconds); }

    /// <summary>
    /// Makes a 0.2 body for the brain Chaz. With hinge set, the flag also goes to HRScene.Body and
    /// the limb gets a HingeJoint.
    /// </summary>
    static GameObject Limb(string name, Transform parent, Vector3 pos, bool hinge)
    {
        GameObject go = Make(name, parent, pos);
        HRScene.Body(go, 0.2f, hinge);
        if (hinge) go.AddComponent<HingeJoint>();
        return go;
    }

    public MergeScene(EagerScene scene)
    {
        Transform s = scene.transform;
        content = JobKit.Content<MergeScriptableObject>(0.3f);
        hubParent = Make("NewHub", s);
        mergeParent = Make("Merge", s);
        Transform m = mergeParent.transform, h = hubParent.transform;
        // Passed to HRMerge as envDark and envHub.
        GVR.Gfx.EnvironmentProperties dark = Add<GVR.Gfx.EnvironmentProperties>(Make("DarkEnv", s)), hubEnv = Add<GVR.Gfx.EnvironmentProperties>(Make("HubEnv", s));

        // The merge: Chaz's core over the player's, the upload's bar and file names, the shapes that flick by.
        GameObject chazCore = Make("ChazCore", m, new Vector3(0, 2, 2));
        coreVoice = JobKit.Voice(Make("ChazCoreVoice", chazCore.transform));
        GameObject barFrame = Make("LoadingBarFrame", m, new Vector3(0, 1, 2));
        loadingBar = Make("LoadingBar", barFrame.transform);
        GameObject fileFrame = Make("FileFrame", m, new Vector3(0, 0.8f, 2));
        fileText = Make("FileText", fileFrame.transform).AddComponent<TextMesh>();
        loadObjects = new MergingObject[2];
        loadShapes = new GameObject[2][];
        // With x = i - 0.5, the holders stand at x -0.5 and 0.5, at z 3 before the player.
        for (int i = 0; i < 2; i++)
        {
            GameObject holder = Make("Loaded" + i, m, new Vector3(i - 0.5f, 0, 3));
            loadShapes[i] = new[] { Make("Cube", holder.transform), Make("Ball", holder.transform), Make("Cone", holder.transform) };
            loadObjects[i] = Add<MergingObject>(holder, "gameObjects", loadShapes[i]);
        }
        GameObject leftMount = Make("ChazLeftMount", m, new Vector3(-3, 0, 6)), rightMount = Make("ChazRightMount", m, new Vector3(3, 0, 6));
        // Both mounts sit at z 6 and face along -z, toward the brain Chaz at z 5 and the player's
        // side.
        leftMount.transform.rotation = rightMount.transform.rotation = Quaternion.LookRotation(Vector3.back);
        ChazController left = JobKit.Chaz(leftMount.transform, Vector3.zero), right = JobKit.Chaz(rightMount.transform, Vector3.zero);
        // Both mounts start inactive, so the two lazering Chazes are hidden at first.
        leftMount.SetActive(false);
        rightMount.SetActive(false);
        GameObject brainGO = Make("BrainChaz", m, new Vector3(0, 0, 5));
        ChazController brainChaz = JobKit.Chaz(brainGO.transform, Vector3.zero);
        // Built without a hinge. The test waits for this object to go inactive as the sign that
        // the lazering is done.
        brain = Limb("Brain", brainGO.transform, new Vector3(0, 1, 0), false);
        GameObject plug = Make("Plug", m, new Vector3(0, 1.5f, 1));
        HRScene.Body(plug, 0.1f, false);
        // The plug has a 0.1 body held by a FixedJoint; its Rigidbody is passed to HRMerge as
        // plugRB.
        plug.AddComponent<FixedJoint>();
        plug.AddComponent<MergePlug>();
        // Parented to the scene root rather than to mergeParent, so turning the merge parent off
        // does not hide it.
        GameObject beeCore = Make("BeeCore", s, new Vector3(0, 1, 1));
        GameObject mainCore = Make("MainCore", m, new Vector3(0, 2, 2));

        // The new hub: Chaz's voice, his servos, the lights, the archive headsets, the aesthetic objects and the letters.
        chazVoice = JobKit.Voice(Make("HubChazVoice", h, new Vector3(0, 0, 2)));
        GameObject servo = Make("Servos", h), oldAesthetic = Make("OldAesthetic", h);
        servo.AddComponent<AudioSource>().clip = Clip("Servo", 1f);
        (archiveHeadsets = Make("ArchiveHeadsets", h)).SetActive(false);
        (newAesthetic = Make("NewAesthetic", h)).SetActive(false);
        VVRConsumable[] letters = new VVRConsumable[3];
        // Three letters at x -1, 0 and 1, each a vacuumable body worth 2. The "V" is made apart,
        // above them.
        for (int i = 0; i < 3; i++) letters[i] = Add<VVRConsumable>(HRScene.Body(Make("Letter" + i, h, new Vector3(i - 1, 2, 3)), 0.2f, true).gameObject, "totalVacuumValue", 2f);
        VVRConsumable v = Add<VVRConsumable>(HRScene.Body(Make("LetterV", h, new Vector3(0, 2.5f, 3)), 0.2f, true).gameObject, "totalVacuumValue", 2f);
        GameObject sign = Make("Sign", h, new Vector3(0, 2, 3.5f)), pupil = Make("PupilMask", s);
        VVRConsumer signConsumer = Add<VVRConsumer>(sign);
        // The sign and the pupil mask start inactive.
        sign.SetActive(false);
        pupil.SetActive(false);

        // Each name–value pair sets the HRMerge field of that name. A misspelt name leaves that
        // field unset.
        merge = Add<HRMerge>(scene.gameObject, "mergeContent", content, "hubParent", hubParent, "mergeParent", mergeParent, "envDark", dark, "envHub", hubEnv,
            "soundtrack", Sound(s, "Soundtrack", 60f), "chazCoreDialogue", coreVoice, "chazCoreDialogueSource", coreVoice.GetComponent<GvrAudioSource>(),
            "chazCore", chazCore, "chazLeft", left, "chazRight", right, "loadingBar", loadingBar, "loadObjects", loadObjects,
            "floatingObjects", Make("Floating", m).transform, "rotatingLights", Make("RotatingLights", m).transform, "fileText", fileText,
            "brainChaz", brainChaz, "brainLegRight", Limb("LegR", brainGO.transform, new Vector3(0.3f, 0.5f, 0), true),
            "brainLegLeft", Limb("LegL", brainGO.transform, new Vector3(-0.3f, 0.5f, 0), true),
            "brainLegLeftLower", Limb("LegLLow", brainGO.transform, new Vector3(-0.3f, 0, 0), false),
            "brainLegRightLower", Limb("LegRLow", brainGO.transform, new Vector3(0.3f, 0, 0), false), "brainBrain", brain,
            "brainRootPositioner", brainChaz.rootPositioner, "plugRB", plug.GetComponent<Rigidbody>(),
            "beeCore", beeCore.transform, "coreSwivelPos", Make("CoreSwivel", m, new Vector3(1, 1, 1)).transform,
            "coreRestPos", Make("CoreRest", m, new Vector3(0, 1, 2)).transform,
            "beeLaserDummy", Make("BeeDummy1", m, new Vector3(0, 0, 1)), "beeLaserDummy2", Make("BeeDummy2", m, new Vector3(0, 0, 1)), "mainCore", mainCore.transform,
            "pupilMask", pupil, "chazDialogue", chazVoice, "chazDialogueSource", chazVoice.GetComponent<GvrAudioSource>(), "eyeVignette", Make("EyeVignette", h),
            "servoSounds", servo.GetComponent<AudioSource>(), "archiveHeadsets", archiveHeadsets, "oldAestheticObjects", oldAesthetic,
            "newAestheticObjects", newAesthetic, "hubLight", Make("HubLight", h).AddComponent<VVR_Point>(),
            "activitudeV", v, "activitudeLetters", letters, "fakeConsumer", signConsumer);
        // Each listed sound field gets its own half-second speaker, named after the field.
        foreach (string f in new[] { "mergeSound", "corePlugInSound", "unplugSound", "dialupSound", "lightsOnSound", "objectSpawnSound", "objectSwitchSound",
            "loginSoundtrack", "newUserSound", "logoFillSound", "loginSound", "flapSound" }) Set(merge, f, Sound(s, f));
    }
}

/// <summary>
/// Runs HR and the merge ending together, following the player from the merge headset to the admin
/// scenes.
/// </summary>
public class MergeEndingTests : World
{
    MergeScene merge;
    HRScene hr;

    // Back in HR after the crash, the player leaves the cores alone and takes Chaz's offer: the merge headset goes
    // on. Every other scene but the admin ones is dropped; Chaz's core welcomes the peaceful player; the upload
    // fills its bar while file names and shapes flick by; the two Chazes lazer the old brain; the new hub logs the
    // player in with its new aesthetic objects, and the headset comes off onto the admin scenes below.
    [Fact]
    public void MergeHeadsetFromHRRunsTheUploadAndTheNewHubThenComesOff()
    {
        // The save is replaced before the levels are registered, so both scenes start with admin
        // access and the vacuum.
        PersistentDataManager.ReplaceAllSaveData(new VVR_SAVEDATA { hasAdminAccess = true, hasVacuum = true });
        Level("VVR_ACTIVITUDE_HR", scene => hr = new HRScene(scene));
        // Each builder stores its scene object when that scene is built, so hr and merge are only
        // filled after the scenes load.
        Level("VVR_ENDING_MERGE", scene => merge = new MergeScene(scene));
        StartIn("VVR_ACTIVITUDE_HR");
        // The headset is ready once it is active and the beetle Chaz is saying the innocent "now
        // is your chance" clip. This can take up to 60 seconds.
        Assert.True(EngineHost.Until(() => hr.mergeHeadset.gameObject.activeInHierarchy && HRScene.Saying(hr.beetleChaz) == hr.content.dialogue.mNowIsYourChanceInnocent.clip, 60f));
        EngineHost.Seconds(3f);
        PutOnByHand(hr.mergeHeadset.GetComponent<Headset>());
        // Putting on the headset unloads HR at once, and the manipulator is disabled during the
        // merge.
        Assert.False(EagerScenes.SceneIsLoaded("VVR_ACTIVITUDE_HR"));
        Assert.True(EagerMaster.instance.manipulatorDisabled);
        Assert.True(EngineHost.Until(() => HRScene.Saying(merge.coreVoice) != null, 5f));
        // The peaceful welcome is chosen because the cores in HR were left alone.
        Assert.Same(merge.content.dialogue.mPeacefulWelcome.clip, HRScene.Saying(merge.coreVoice));

        // A non-empty file name marks the start of the upload.
        Assert.True(EngineHost.Until(() => merge.fileText.text != "", 10f));
        float bar = merge.loadingBar.transform.localScale.x;
        // The bar's x scale stands for its fill, so at the start it is at most a fifth of full
        // width.
        Assert.InRange(bar, 0f, 0.2f);
        // Exactly one of the first holder's three shapes shows at a time.
        Assert.Single(merge.loadShapes[0], g => g.activeSelf);
        Assert.True(EngineHost.Until(() => merge.loadingBar.transform.localScale.x >= 1f, 40f));
        // Once the bar reaches 1, the file text clears within a second.
        Assert.True(EngineHost.Until(() => merge.fileText.text == "", 1f));
        Assert.True(EngineHost.Until(() => !merge.brain.activeSelf, 40f));

        // The hub replaces the merge: hubParent comes on and mergeParent goes off.
        Assert.True(EngineHost.Until(() => merge.hubParent.activeSelf, 10f));
        Assert.False(merge.mergeParent.activeSelf);
        Assert.True(EngineHost.Until(() => merge.newAesthetic.activeSelf, 30f));
        Assert.True(merge.archiveHeadsets.activeSelf);
        // When the headset comes off, the active scene becomes one of the underhub admin scenes.
        Assert.True(EngineHost.Until(() => ActiveScene != "VVR_ENDING_MERGE", 20f));
        Assert.StartsWith("VVR_UNDERHUB_", ActiveScene);
    }
}
