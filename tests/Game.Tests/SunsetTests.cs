// The sunset, VVR_LVL_JOBSUNSET: keeping still lets the boat talk to the end (the perfect review); grabbing things
// escalates to the rant and rapid sunsets (the bad review); the sun dragged into the boat sets it alight (the fire
// review). Entered with the headset Chaz hands over in the hub.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;
using static JobKit;

public class SunsetTests : JobWorld
{
    JobSunset job;
    SunsetDialogue lines;
    ObjectSun sun;
    SunsetCombustable boatFire;
    List<ObjectBase> things = new List<ObjectBase>();
    Vector3 pathCenter;
    bool windless;

    void EnterSunset(float monologueSeconds = 3f, float rantSeconds = 0.3f)
    {
        Hub();
        Level("VVR_LVL_JOBSUNSET", scene =>
        {
            Transform s = scene.transform;
            scene.sceneMaxGrabDistance = 40f;
            SunsetSequenceScripableObject content = Content<SunsetSequenceScripableObject>(0.3f, 9);
            lines = content.dialogueOptions;
            lines.beforeTheSunSets.dialogueClip = Line("BeforeTheSunSets", monologueSeconds);
            lines.beforeTheSunSets.dialogueClip.mInterruptability = Interruptability.unlimitedInterruptions;
            lines.miscDialogue[(int)MiscSunsetDialogue.aboutTheSun] = Line("AboutTheSun", rantSeconds);
            GameObject boat = Make("Boat", s, new Vector3(0, -1, 2)), fire = Make("BoatFire", boat.transform);
            boat.AddComponent<AudioSourceLoudness>();
            Add<BoatTalk>(boat, "mouth", Make("Mouth", boat.transform).transform);
            BoxCollider hull = fire.AddComponent<BoxCollider>();
            hull.isTrigger = true;
            hull.size = new Vector3(2, 1, 2);
            boatFire = Add<SunsetCombustable>(fire, "fireParticleSystem", Make("Fire", fire.transform).AddComponent<ParticleSystem>());
            sun = Prop<ObjectSun>("Sun", s, new Vector3(0, 0, 20));
            sun.GetComponent<BoxCollider>().size = Vector3.one;
            sun.middle = sun.transform;
            sun.rightEdge = Make("RightEdge", sun.transform, Vector3.right).transform;
            GameObject bonfire = Make("Bonfire", s);
            bonfire.AddComponent<VVR_Point>();
            Add<SunsetBehavior>(sun.gameObject, "environment", Make("Sky", s).AddComponent<GVR.Gfx.EnvironmentProperties>(),
                "sunPointLight", Make("SunLight", sun.transform).AddComponent<VVR_Point>(), "firePointLight", bonfire.AddComponent<FireFlicker>(),
                "directionLight", Make("DirectionLight", s).transform, "pathCenter", Make("PathCenter", s, pathCenter).transform, "topOfSun", Make("Top", sun.transform, Vector3.up).transform,
                "fireParticles", Make("SunFire", s).AddComponent<ParticleSystem>());
            for (int i = 0; i < 5; i++) things.Add(Prop<ObjectBase>("Thing" + i, s, new Vector3(-1.5f + 0.6f * i, 0, 1.5f), true));
            BoxCollider lake = Make("Water", s, new Vector3(0, -3, 10)).AddComponent<BoxCollider>();
            lake.isTrigger = true;
            lake.size = new Vector3(40, 1, 40);
            WaterBoiling boiler = Add<WaterBoiling>(lake.gameObject, "boilingWater", Make("Boiling", s).AddComponent<ParticleSystem>(),
                "boilingPoint", Make("BoilingPoint", s), "sunObj", sun);
            GvrAudioSource Sound(string name) { return RootScene.Speaker(Make(name, s), name, 1f); }
            job = Add<JobSunset>(scene.gameObject, "sunObj", sun, "boat", Voice(boat), "music", Sound("Music"), "recordScratch", Sound("Scratch"),
                "waterBoiler", boiler, "angryWind", windless ? null : Sound("Wind"), "tweakables", content, "badEnding", Review("Bad", 1), "fireEnding", Review("Fire", 0),
                "goodEnding", Review("Good", 4), "perfectEnding", Review("Perfect", 5));
        });
        EnterJob(VVR_HUB.JobStates.Sunset, "VVR_LVL_JOBSUNSET");
        PointAt(new Vector3(0, 5, 20));
    }

    [Fact]
    public void KeepingStillLetsTheBoatTalkAndGivesThePerfectReviewOnce()
    {
        EnterSunset();
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__HUB", 60f));
        Assert.True(EngineHost.Until(() => PersistentDataManager.GetJobState() == VVR_HUB.JobStates.Tumbleweed1, 10f));
        EngineHost.Seconds(5f);
        Assert.Equal(VVR_HUB.JobStates.Tumbleweed1, PersistentDataManager.GetJobState());
        Assert.Equal(5, SavedReview(VVR_HUB.JobStates.Sunset));
    }

    // With the vacuum in hand the hub leaves the finished sunset loaded: put on again, it gives no second review.
    [Fact]
    public void AFinishedSunsetPutOnAgainKeepsItsReview()
    {
        EnterSunset();
        PersistentDataManager.OverwriteHasVaccum(true);
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__HUB", 60f));
        EngineHost.Seconds(1f);
        PutOnByHand(hubScene.jobHeadset);
        EngineHost.Seconds(3f);
        Assert.Equal(5, SavedReview(VVR_HUB.JobStates.Sunset));
    }

    // The sun's path is a circle about its path centre (here 10 m nearer than the sun, in depth): waiting at its start
    // angle, the sun keeps that 10 m from the centre.
    [Fact]
    public void TheSunOrbitsItsPathCentre()
    {
        pathCenter = new Vector3(0, 0, 10);
        EnterSunset(60f);
        EngineHost.Seconds(5f);
        Assert.Equal(10f, Vector3.Distance(sun.transform.position, pathCenter), 1);
        Assert.True(sun.transform.position.z > pathCenter.z);
    }

    // Grabbing five things while the boat talks: each of the first four gets a reaction line; the fifth gets none, the
    // record scratches and the boat rants, the sun sets again and again, and the review is the bad one; the same
    // without the angry wind, which the scene may leave out.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GrabbingFiveThingsEscalatesWithoutAReactionToTheFifthAndGivesTheBadReview(bool withoutWind)
    {
        windless = withoutWind;
        EnterSunset(60f);
        Ears ears = job.boat.GetComponent<Ears>();
        Assert.True(Hears(job.boat, lines.beforeTheSunSets.dialogueClip, 30f));
        HashSet<AudioClip> reactions = new HashSet<AudioClip>(System.Array.ConvertAll(lines.grabReactions, r => r.clip));
        for (int i = 0; i < 5; i++)
        {
            int before = ears.heard.Count;
            Take(things[i].gameObject);
            EngineHost.Seconds(2f);
            Assert.Equal(i < 4, ears.heard.GetRange(before, ears.heard.Count - before).Exists(reactions.Contains));
        }
        Assert.True(Hears(job.boat, lines.miscDialogue[2], 1f));
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__HUB", 60f));
        Assert.Equal(1, SavedReview(VVR_HUB.JobStates.Sunset));
    }

    // The sun grabbed while the boat talks and held in the boat: the boat catches fire, the fire line plays and the
    // fire review is saved.
    [Fact]
    public void TheSunHeldInTheBoatStartsTheFireEnding()
    {
        EnterSunset(60f, 10f);
        Assert.True(EngineHost.Until(() => !sun.ungrabbable, 30f));
        Take(sun.gameObject);
        Assert.True(sun.isGrabbed);
        for (int i = 0; i < 40 && !boatFire.onFire; i++)
        {
            PointAt(boatFire.transform.position);
            Swipe(new Vector2(0.5f, 0.1f), new Vector2(0.5f, 0.9f));
        }
        Assert.True(EngineHost.Until(() => boatFire.onFire, 5f));
        Assert.True(Hears(job.boat, lines.miscDialogue[(int)MiscSunsetDialogue.startFire], 5f));
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__HUB", 30f));
        Assert.Equal(0, SavedReview(VVR_HUB.JobStates.Sunset));
    }
}
