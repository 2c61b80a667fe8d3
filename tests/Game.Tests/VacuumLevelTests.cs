// The union hack, VVR_LVL_VACUUM: reached from the dark hub through the ringing union stapler (union 2); the vacuum
// is unlocked, a swipe switches to it, the mugs are vacuumed and a flamingo filled, the vacuum put away; the job
// completes and the save keeps the vacuum.
using UnityEngine;
using Xunit;
using static SceneKit;
using static JobKit;

public class VacuumLevelTests : JobWorld
{
    /// <summary>
    /// Assigned only when the level's scene builder runs, so the tests read it only after the
    /// stapler has taken the player into the level; they check its rightLight and stars.
    /// </summary>
    VVR_VacuumLevel level;
    /// <summary>
    /// Both mugs start whole, 0.6 ahead and 0.05 apart, so a single aim can reach either of them;
    /// the second test shows that both must be emptied.
    /// </summary>
    VVRConsumable[] mugs;
    /// <summary>
    /// The flamingo starts emptied at 0.6 behind, so blowing at it is what refills it.
    /// </summary>
    VVRConsumable flamingo;

    /// <summary>
    /// Registers the hub's union stapler as a headset into the level, and the level's scene
    /// builder, before the game starts; the fields above are filled when the level is built.
    /// </summary>
    void Build()
    {
        // The union's stapler is the hacked headset into the union's level.
        Hub(hub => AsHeadset(hub.u2Stapler.gameObject, "VVR_LVL_VACUUM"));
        Level("VVR_LVL_VACUUM", scene =>
        {
            Transform s = scene.transform;
            // Each part hangs under the level's root and starts inactive unless on is true.
            GameObject Part(string name, bool on = false) { GameObject g = Make(name, s); g.SetActive(on); return g; }
            GvrAudioSource Sound(string name) { return RootScene.Speaker(Make(name, s), name, 0.2f); }
            // Index i ties the kinematic star, its empty star and its boss together.
            Rigidbody[] stars = new Rigidbody[5];
            GameObject[] emptyStars = new GameObject[5], bosses = new GameObject[5];
            for (int i = 0; i < 5; i++)
            {
                GameObject star = Part("Star" + i);
                stars[i] = star.AddComponent<Rigidbody>();
                stars[i].isKinematic = true;
                emptyStars[i] = Part("EmptyStar" + i);
                bosses[i] = Part("Boss" + i);
            }
            mugs = new[] { Consumable("Mug0", s, new Vector3(0, 0, 0.6f), false), Consumable("Mug1", s, new Vector3(0.05f, 0, 0.6f), false) };
            flamingo = Consumable("Flamingo", s, new Vector3(0, 0, -0.6f), true);
            // Every serialized field the level reads is set here by name, including the two mugs
            // and the single flamingo the test drives.
            level = Add<VVR_VacuumLevel>(scene.gameObject, "outsideParent", Part("Outside"), "vocalPoint", Voice(Make("Union", s)),
                "cleanupTool", Part("CleanupTool"), "cleanupDownArrow", Part("DownArrow"), "hacktivitudeParent", Part("Hacktivitude", true),
                "leftLight", Part("LeftLight"), "rightLight", Part("RightLight"), "swipeText", Part("SwipeText"), "toolText", Part("ToolText"),
                "letterH", Part("LetterH"), "activitudeLogo", Part("Logo"), "foamShaker", Part("Foam", true), "consumableCheck", new VVRConsumable[0],
                "humanUnionLogo", Part("UnionLogo", true), "dingSound", Sound("Ding"), "lightSound", Sound("Light"), "windSound", Sound("Wind"),
                "bossParents", bosses, "stars", stars, "emptyStars", emptyStars, "mugs", mugs, "flamingos", new[] { flamingo },
                "outsideTrigger", Trigger("Outside", s, new Vector3(0, 0, 13), 4), "tweakables", Content<VaccumSequenceScriptableObject>(0.3f, 2));
        });
    }

    // A vacuumable thing: a small kinematic box with a renderer, whole or emptied.
    static VVRConsumable Consumable(string name, Transform parent, Vector3 pos, bool empty)
    {
        GameObject go = Make(name, parent, pos);
        RootScene.Visual(go);
        go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
        go.AddComponent<Rigidbody>().isKinematic = true;
        // Each item holds 2 in value; empty picks fullyConsumedStatic, otherwise wholeStatic.
        return Add<VVRConsumable>(go, "totalVacuumValue", 2f,
            "currentObjectState", empty ? VVRConsumable.objectState.fullyConsumedStatic : VVRConsumable.objectState.wholeStatic);
    }

    // Holds the click on the vacuum with a finger on the bottom (suck) or top (blow) of the touchpad.
    static void Vacuum(Vector3 at, bool suck, float seconds)
    {
        PointAt(at);
        HoldVacuum(suck, seconds);
    }

    /// <summary>
    /// Right-to-left swipe, plus one frame for the switch to register; the same call both takes the
    /// vacuum out and puts it away.
    /// </summary>
    static void SwipeTool() { Swipe(new Vector2(0.9f, 0.5f), new Vector2(0.1f, 0.5f)); EngineHost.Frame(); }

    [Fact]
    public void UnionHackUnlocksTheVacuumAndVacuumingTheMugsCompletesTheJob()
    {
        Build();
        // The save puts the hub in HubGiveJobs with job Union2Vacuum before launch, which is the
        // state in which the test expects the stapler to ring.
        PersistentDataManager.OverwriteHubState(VVR_HUB.HubStates.HubGiveJobs);
        PersistentDataManager.OverwriteJobState(VVR_HUB.JobStates.Union2Vacuum);
        StartIn("VVR_LVL__HUB");
        UnionStapler stapler = hubScene.u2Stapler;
        GameObject light = Get<GVR.Gfx.EnvironmentProperties>(hubScene.hub, "lightEnvironment").gameObject;
        // The hub must be dark (its light environment off) and the stapler ringing before it can
        // be put on.
        Assert.True(EngineHost.Until(() => stapler.gameObject.activeInHierarchy && stapler.phoneRing.spatializedSource.isPlaying && !light.activeSelf, 30f));
        PutOn(stapler.gameObject, "VVR_LVL_VACUUM");

        Assert.True(EngineHost.Until(() => Manipulator.instance.hasVacuum, 60f));
        SwipeTool();
        Assert.Equal(Manipulator.manipulatorMode.vacuum, Manipulator.instance.currentManipulatorMode);
        // A second passes after the switch before the first suck.
        EngineHost.Seconds(1f);
        Vacuum(mugs[0].transform.position, true, 2f);
        Vacuum(mugs[1].transform.position, true, 2f);
        // Sucking leaves each mug in fullyConsumedGlimmer, not fullyConsumedStatic.
        Assert.All(mugs, m => Assert.Equal(VVRConsumable.objectState.fullyConsumedGlimmer, m.currentObjectState));
        // The right light marks both mugs emptied; the second test shows it stays off with only
        // one.
        Assert.True(EngineHost.Until(() => level.rightLight.activeSelf, 10f));
        Vacuum(flamingo.transform.position, false, 2f);
        // Once refilled, the flamingo may be shaking or still, so both whole states pass.
        Assert.True(EngineHost.Until(() => flamingo.currentObjectState == VVRConsumable.objectState.wholeStatic
            || flamingo.currentObjectState == VVRConsumable.objectState.wholeShaking, 10f));
        EngineHost.Seconds(3f);
        // Putting the vacuum away ends the level; the player lands back in the hub.
        SwipeTool();
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__HUB", 60f));
        Assert.True(PersistentDataManager.GetVacuumState());
        // Finishing this level leaves union 3 not completed, and the job state advances to
        // ButterSnack.
        Assert.False(PersistentDataManager.GetUnion3Completed());
        Assert.True(EngineHost.Until(() => PersistentDataManager.GetJobState() == VVR_HUB.JobStates.ButterSnack, 10f));
    }

    // Once the vacuum is given every star is put away; with the first mug out of reach, emptying only the last one
    // does not move the union on.
    [Fact]
    public void TheStarsAreHiddenAndEveryMugMustBeEmptied()
    {
        Build();
        PersistentDataManager.OverwriteHubState(VVR_HUB.HubStates.HubGiveJobs);
        PersistentDataManager.OverwriteJobState(VVR_HUB.JobStates.Union2Vacuum);
        StartIn("VVR_LVL__HUB");
        UnionStapler stapler = hubScene.u2Stapler;
        Assert.True(EngineHost.Until(() => stapler.gameObject.activeInHierarchy && stapler.phoneRing.spatializedSource.isPlaying, 30f));
        PutOn(stapler.gameObject, "VVR_LVL_VACUUM");
        Assert.True(EngineHost.Until(() => Manipulator.instance.hasVacuum, 60f));
        // Every star is inactive as soon as the vacuum is given.
        Assert.All(level.stars, s => Assert.False(s.gameObject.activeSelf));
        // Moving the first mug 3 to the left takes it out of the aim, so only the second mug is
        // sucked.
        mugs[0].transform.position = new Vector3(-3f, 0, 0.6f);
        SwipeTool();
        EngineHost.Seconds(1f);
        Vacuum(mugs[1].transform.position, true, 2f);
        Assert.Equal(VVRConsumable.objectState.fullyConsumedGlimmer, mugs[1].currentObjectState);
        Assert.NotEqual(VVRConsumable.objectState.fullyConsumedGlimmer, mugs[0].currentObjectState);
        // Five seconds is ample time; the light staying off shows one empty mug is not enough.
        EngineHost.Seconds(5f);
        Assert.False(level.rightLight.activeSelf);
    }
}
