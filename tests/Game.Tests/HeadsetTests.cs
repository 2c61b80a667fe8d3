using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A level's behaviour manager that counts the calls EagerScene makes to it.
public class SceneProbe : SceneBehaviorManager
{
    public int firstTime, activated, deactivated;
    protected override void OnFirstTimeSceneActivated() { firstTime++; }
    protected override void OnSceneActivated() { activated++; }
    public override void OnSceneDeactivated() { deactivated++; }
}

public class HeadsetTests : World
{
    const string Login = "VVR_LVL_LOGIN", Basic = "VVR_LVL_BASIC", Psych = "VVR_LVL_PSYCH", Jail = EagerScenes.jailLevel;

    // A headset for a scene lying in the level 2 units ahead of the player's eyes, made from the headset prefab.
    static Headset PlaceHeadset(EagerScene scene, string forScene)
    {
        GameObject go = Object.Instantiate(EagerScenes.instance.headsetPrefab, scene.transform);
        go.transform.localPosition = new Vector3(0, 0, 2f);
        go.GetComponent<Rigidbody>().useGravity = false;
        Headset h = go.GetComponent<Headset>();
        h.sceneName = forScene;
        return h;
    }

    static void Load(string scene)
    {
        EagerScenes.instance.LoadQueue(scene);
        Assert.True(EngineHost.Until(() => EagerScenes.SceneIsLoaded(scene), 5f));
    }

    static void Wrist(float pitch)
    {
        GvrArmModel.Instance.wristRotation = GvrArmModel.Instance.pointerRotation = Quaternion.Euler(pitch, 0, 0);
    }

    // The player points the controller up at the head, holds the button, pulls the wrist down past 40 degrees
    // and keeps holding a moment, so a removed headset stays on the leash. Returns the refusal icon shown, if any.
    static string TakeOffByHand()
    {
        Wrist(-80);
        EngineHost.Frame();
        GvrController.ClickButton = true;
        EngineHost.Frame();
        for (int a = 5; a <= 45; a += 5)
        {
            Wrist(-80 + a);
            EngineHost.Frame();
        }
        string icon = new[] { "CantRemoveAdmin", "CantRemoveForce" }.FirstOrDefault(n => GameObject.Find(n) != null);
        EngineHost.Seconds(0.6f);
        GvrController.ClickButton = false;
        Wrist(0);
        EngineHost.Frame();
        return icon;
    }

    // headsets with sceneSequence, and loadedScenes with loadedSceneNames: the same index, the same scene.
    static void AssertStacksInStep()
    {
        EagerScenes es = EagerScenes.instance;
        Assert.Equal(es.sceneSequence, es.headsets.Select(h => h.sceneName));
        Assert.Equal(SceneKit.Get<List<string>>(es, "loadedSceneNames"), SceneKit.Get<List<EagerScene>>(es, "loadedScenes").Select(s => s.sceneName));
    }

    // Putting on a headset grabbed and reeled to the face pushes its scene and activates it; taking it off (a
    // click pointing at the head, the wrist pulled) pops back to the level below; on again, the scene's
    // first-time call does not repeat.
    [Fact]
    public void HeadsetPutOnPushesItsSceneAndTakenOffPopsBack()
    {
        Headset headset = null;
        SceneProbe probe = null;
        Level(Login, s => headset = PlaceHeadset(s, Basic));
        Level(Basic, s => probe = s.gameObject.AddComponent<SceneProbe>());
        StartGame();
        Load(Basic);

        PutOnByHand(headset);
        Assert.Equal(new[] { Login, Basic }, EagerScenes.instance.sceneSequence);
        Assert.Same(headset, EagerScenes.instance.headsets[1]);
        Assert.Equal((1, 1), (probe.firstTime, probe.activated));

        Assert.Null(TakeOffByHand());
        Assert.Equal(Login, ActiveScene);
        Assert.Equal(new[] { Login }, EagerScenes.instance.sceneSequence);
        Assert.Equal(1, probe.deactivated);
        Assert.Same(headset.gameObject, EagerMaster.instance.leashGrabbed.gameObject);

        PutOnByHand(headset);
        Assert.Equal((1, 2), (probe.firstTime, probe.activated));
        AssertStacksInStep();
    }

    // Taking a headset off is refused while the player is locked in (the force icon), while removal is switched
    // off, and for a non-admin when the jail, an admin scene or nothing lies below (the admin icon); an admin
    // may step down into an admin scene.
    [Theory]
    [InlineData("locked in", "CantRemoveForce")]
    [InlineData("removal off", "CantRemoveAdmin")]
    [InlineData("jail below", "CantRemoveAdmin")]
    [InlineData("admin scene below", "CantRemoveAdmin")]
    [InlineData("nothing below", "CantRemoveAdmin")]
    [InlineData("admin player, admin scene below", null)]
    public void TakingOffIsRefusedOrAllowedByTheRules(string situation, string icon)
    {
        if (situation.StartsWith("admin player")) PersistentDataManager.ReplaceAllSaveData(new VVR_SAVEDATA { hasAdminAccess = true });
        StartGame();
        switch (situation)
        {
            case "locked in": Load(Basic); PutOnAtFace(Basic); EagerHeadsetManager.SetLockPlayerInScene(true); break;
            case "removal off": Load(Basic); PutOnAtFace(Basic); EagerHeadsetManager.SetCanRemoveHeadset(false); break;
            case "jail below": PutOnAtFace(Jail); Load(Basic); PutOnAtFace(Basic); break;
            case "admin scene below": Load("VVR_UNDERHUB_03_FAKEDROID"); PutOnAtFace("VVR_UNDERHUB_03_FAKEDROID"); Load(Basic); PutOnAtFace(Basic); break;
            case "admin player, admin scene below": Assert.True(EngineHost.Until(() => EagerScenes.instance.sceneSequence.Count == 6, 10f)); break;
        }
        List<string> stack = EagerScenes.instance.sceneSequence.ToList();

        Assert.Equal(icon, TakeOffByHand());
        if (icon == null)
        {
            Assert.Equal(stack.Take(stack.Count - 1), EagerScenes.instance.sceneSequence);
            Assert.Equal("VVR_UNDERHUB_01_SCENESELECT", ActiveScene);
        }
        else
        {
            Assert.Equal(stack, EagerScenes.instance.sceneSequence);
            Assert.Equal(stack.Last(), ActiveScene);
        }
        AssertStacksInStep();
    }

    // The game's forced moves keep the stacks in step: overwriting the top scene (destroying the old one),
    // destroying the level under the top (as the kitchen does with the login level), but never the active one.
    [Fact]
    public void OverwriteAndDestroyKeepTheStacksInStep()
    {
        StartIn("VVR_LVL_JOBKITCHEN");
        Load(Psych);
        EagerScenes.instance.OverwriteScene(Psych, true);
        Assert.Equal(Psych, ActiveScene);
        Assert.Equal(new[] { Login, Psych }, EagerScenes.instance.sceneSequence);
        Assert.False(EagerScenes.SceneIsLoaded("VVR_LVL_JOBKITCHEN"));
        AssertStacksInStep();

        EagerScenes.instance.DestroyScene(Login);
        EagerScenes.instance.DestroyScene(Psych);
        Assert.Equal(new[] { Psych }, EagerScenes.instance.sceneSequence);
        Assert.False(EagerScenes.SceneIsLoaded(Login));
        Assert.True(EagerScenes.SceneIsLoaded(Psych));
        AssertStacksInStep();
    }

    // TakeOffAllHeadsets pops one headset at a time down to the base level, or, for an admin, down to the
    // level standing on the admin scenes; then headsets may be taken off again.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TakeOffAllHeadsetsPopsDownToTheBase(bool admin)
    {
        if (admin) PersistentDataManager.ReplaceAllSaveData(new VVR_SAVEDATA { hasAdminAccess = true });
        StartGame();
        int baseDepth = admin ? 6 : 1;
        Assert.True(EngineHost.Until(() => EagerScenes.instance.sceneSequence.Count == baseDepth, 10f));
        Load(Basic);
        Load(Psych);
        PutOnAtFace(Basic);
        PutOnAtFace(Psych);

        EagerScenes.instance.TakeOffAllHeadsets();
        EngineHost.Seconds(0.1f);
        Assert.Equal(baseDepth + 1, EagerScenes.instance.sceneSequence.Count);
        EngineHost.Seconds(2f);
        Assert.Equal(Login, ActiveScene);
        Assert.Equal(baseDepth, EagerScenes.instance.sceneSequence.Count);
        Assert.False(EagerHeadsetManager.GetPlayerLockedInScene());
        AssertStacksInStep();
    }

    // A job world merged into backstage: the top of the stack becomes backstage, and the job world stays shown
    // (its own environment switched off), moved onto its globe in backstage.
    [Fact]
    public void MergedJobWorldStaysOnItsBackstageGlobe()
    {
        GameObject globe = null;
        Level(EagerScenes.backstageLevel, s =>
        {
            // The backstage level's own set-up is not built here: only the globes that MergeScene reads.
            globe = SceneKit.Make("JobGlobe0", s.transform, new Vector3(5, 1, 5));
            SceneKit.Add<Backstage>(SceneKit.Make("Backstage", s.transform), "jobGlobes", new[] { globe, SceneKit.Make("JobGlobe1", s.transform) });
        });
        GameObject environment = null;
        Level("VVR_LVL_JOBGARDEN", s => SceneKit.Add<GVR.Gfx.EnvironmentProperties>(environment = SceneKit.Make("Environment", s.transform)));
        StartGame();
        Load("VVR_LVL_JOBGARDEN");
        Load(EagerScenes.backstageLevel);
        PutOnAtFace("VVR_LVL_JOBGARDEN");
        EagerScene garden = EagerScenes.instance.activeScene;

        EagerScenes.instance.MergeScene(EagerScenes.backstageLevel);
        EngineHost.Frame();
        Assert.Equal(EagerScenes.backstageLevel, ActiveScene);
        Assert.Equal(new[] { Login, EagerScenes.backstageLevel }, EagerScenes.instance.sceneSequence);
        Assert.True(garden.gameObject.activeInHierarchy);
        Assert.False(environment.activeSelf);
        Assert.Same(Backstage.instance.transform, garden.transform.parent);
        Assert.Equal(globe.transform.position, garden.transform.position);
        AssertStacksInStep();
    }

    // A headset used for a level not loaded yet loads that level and leaves the player where they are, also while
    // the queue is loading another level, and again for the next level not loaded.
    [Fact]
    public void AHeadsetForALevelNotLoadedLoadsItEachTime()
    {
        StartIn(Basic);
        EagerScenes.instance.LoadQueue(Login);
        EagerScenes.instance.GoToScene(Psych, true);
        Assert.True(EngineHost.Until(() => EagerScenes.SceneIsLoaded(Login) && EagerScenes.SceneIsLoaded(Psych), 5f));
        Assert.Equal(Basic, ActiveScene);
        EngineHost.Seconds(0.5f);

        EagerScenes.instance.GoToScene("VVR_LVL_FAUST", true);
        Assert.True(EngineHost.Until(() => EagerScenes.SceneIsLoaded("VVR_LVL_FAUST"), 5f));
        Assert.Equal(new[] { Basic }, EagerScenes.instance.sceneSequence);
    }
}
