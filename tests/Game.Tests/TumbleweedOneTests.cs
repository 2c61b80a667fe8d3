// The first tumbleweed job, VVR_LVL_JOBTUMBLEWEED_ONE: the player takes the leaf blower from its pedestal and blows
// while the looping conveyor runs through its speed tiers; the score grows with the belt's speed and the time on it;
// a fall off the belt respawns the tumbleweed, and more than six falls give the bad review. Entered with the headset
// Chaz hands over in the hub.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;
using static JobKit;

public class TumbleweedOneTests : JobWorld
{
    JobTumbleweedOne job;
    ObjectLeafBlower blower;
    GameObject tumbleweed;

    // The stand-in has no contact solver to hold the tumbleweed on the belt: a steady tumbleweed is kinematic, a
    // loose one falls through it.
    void Build(bool steady, float sectionSeconds)
    {
        Hub();
        Level("VVR_LVL_JOBTUMBLEWEED_ONE", scene =>
        {
            Transform s = scene.transform;
            TumbleweedOneScriptableObject content = Content<TumbleweedOneScriptableObject>(0.3f, 2);
            content.firstWait = 1f;
            content.tumbleSectionOne = content.tumbleSectionTwo = content.tumbleSectionThree = sectionSeconds;
            content.grizzlyWait = 1f;

            ObjectTumbleweed weed = Prop<ObjectTumbleweed>("Tumbleweed", s, new Vector3(0, 0.5f, 2), steady, !steady);
            tumbleweed = weed.gameObject;
            Voice(tumbleweed);

            GameObject belt = Make("Conveyor", s);
            RootScene.Speaker(belt);
            belt.AddComponent<AudioLoop>().loop = new AudioClipSettings { clip = Clip("Belt", 1f) };
            List<ConveyorLink> links = new List<ConveyorLink>();
            for (int i = 0; i < 8; i++)
            {
                GameObject link = Make("Flat", belt.transform);
                Make("Slat", link.transform, new Vector3(0, 0.2f, 0));
                link.AddComponent<BoxCollider>().size = new Vector3(3, 0.1f, 0.5f);
                link.AddComponent<Rigidbody>().isKinematic = true;
                links.Add(link.AddComponent<ConveyorLink>());
            }
            ConveyorLooper conveyor = Add<ConveyorLooper>(belt, "start", Make("BeltStart", s, new Vector3(0, 0, 4)).transform,
                "end", Make("BeltEnd", s, new Vector3(0, 0, -2)).transform, "linkList", links);

            GameObject spawnerGO = Make("PropSpawner", s, new Vector3(0, 0, -2));
            BoxCollider gate = spawnerGO.AddComponent<BoxCollider>();
            gate.isTrigger = true;
            gate.size = new Vector3(4, 1, 0.2f);
            GameObject cactus = Make("Cactus", s), grizzly = Make("Grizzly", s);
            cactus.SetActive(false);
            grizzly.SetActive(false);
            ConveyorPropSpawner spawner = Add<ConveyorPropSpawner>(spawnerGO, "cactusList", new List<GameObject> { cactus }, "grizzly", grizzly);

            GameObject gravelGO = Make("Gravel", s, new Vector3(0, 3, 3));
            for (int i = 0; i < 3; i++) Make("Pebble" + i, gravelGO.transform).AddComponent<Rigidbody>().useGravity = false;
            GravelRespawn gravel = Add<GravelRespawn>(gravelGO, "respawnHeight", -5f);

            blower = Prop<ObjectLeafBlower>("LeafBlower", s, new Vector3(0.6f, -0.3f, 1f), true);
            RootScene.Speaker(blower.gameObject);
            GameObject nozzle = Make("Nozzle", blower.transform, new Vector3(0, 0, 0.2f));
            SphereCollider near = nozzle.AddComponent<SphereCollider>();
            near.isTrigger = true;
            Add<VVRConsumer>(blower.gameObject, "mouthTransform", nozzle.transform, "_nearFoodTrigger", near);
            blower.particleOut = Make("Blow", blower.transform).AddComponent<ParticleSystem>();
            Set(blower, "dustCloud", Make("Dust", s).AddComponent<ParticleSystem>());
            GameObject pedestal = Make("Pedestal", s, new Vector3(0.6f, -0.6f, 1f));
            pedestal.AddComponent<SpawnScale>();

            TextMesh Text(string n) { return Make(n, s).AddComponent<TextMesh>(); }
            AudioLoop Loop(string n) { return RootScene.Loop(s, n); }
            job = Add<JobTumbleweedOne>(scene.gameObject, "tumbleOneContent", content, "tumbleweed", tumbleweed, "gravel", gravel,
                "wind", Loop("Wind"), "eagle", RootScene.Sfx(s, "Eagle"), "spacialMusic", Loop("Music"), "flatMusic", Loop("FlatMusic"),
                "respawnPoint", new Vector3(0, 0.5f, 3), "conveyor", conveyor, "spawner", spawner, "leafblower", blower.gameObject, "pedestal", pedestal,
                "scoreText", Text("Score"), "fallText", Text("Falls"), "timeText", Text("Time"),
                "badReview", Review("Bad", 1), "goodReview", Review("Good", 4));
        });
    }

    void TakeTheBlower()
    {
        EnterJob(VVR_HUB.JobStates.Tumbleweed1, "VVR_LVL_JOBTUMBLEWEED_ONE");
        Assert.True(EngineHost.Until(() => job.pedestal.activeSelf, 30f));
        Take(blower.gameObject);
        Assert.True(blower.isGrabbed);
    }

    // A tumbleweed kept on the belt: the belt runs up through the tiers and stops, the score is the belt speed
    // summed over the time on it, and the review is the good one.
    [Fact]
    public void BlowingTheTumbleweedAlongTheBeltScoresSpeedTimesTimeAndGivesTheGoodReview()
    {
        Build(true, 2f);
        TakeTheBlower();
        GvrController.ClickButton = true;
        EngineHost.Seconds(1f);
        Assert.True(blower.IsBlowing);
        GvrController.ClickButton = false;
        float expected = 0f, top = 0f;
        while (ActiveScene == "VVR_LVL_JOBTUMBLEWEED_ONE" && job.leafblower.activeSelf)
        {
            EngineHost.Frame();
            expected += job.currMaxSpeed * Time.deltaTime;
            top = Mathf.Max(top, job.conveyor.speed);
        }
        Assert.Equal(job.insaneSpeed, top, 2);
        Assert.InRange(job.score, Mathf.FloorToInt(expected) - 1, Mathf.FloorToInt(expected) + 1);
        Assert.Equal(job.score.ToString().PadLeft(5, '0'), job.scoreText.text);
        Assert.Equal(0, job.falls);
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__HUB", 30f));
        Assert.Equal(4, SavedReview(VVR_HUB.JobStates.Tumbleweed1));
    }

    // A tumbleweed that falls off the belt is put back at the respawn point and counted; past six falls the review
    // is the bad one.
    [Fact]
    public void FallsRespawnTheTumbleweedAndMoreThanSixGiveTheBadReview()
    {
        Build(false, 10f);
        TakeTheBlower();
        Assert.True(EngineHost.Until(() => job.falls == 1, 30f));
        Assert.Equal("1", job.fallText.text);
        Assert.True(EngineHost.Until(() => tumbleweed.transform.position == job.respawnPoint, 10f));
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__HUB", 120f));
        Assert.True(job.falls > 6);
        Assert.Equal(1, SavedReview(VVR_HUB.JobStates.Tumbleweed1));
    }

    // A fall while the belt is still speeding up to its first tier: the belt comes to a halt, then runs up again to
    // the tier with its sound.
    [Fact]
    public void AFallWhileTheBeltSpeedsUpHaltsItAndItRunsAgainWithItsSound()
    {
        Build(true, 20f);
        TakeTheBlower();
        Assert.True(EngineHost.Until(() => job.conveyor.changingSpeed, 30f));
        EngineHost.Seconds(1f);
        tumbleweed.transform.position = new Vector3(5f, 0.5f, 2f);
        Assert.True(EngineHost.Until(() => job.falls == 1, 1f));
        Assert.True(EngineHost.Until(() => job.conveyor.speed == 0f, 3f));
        EngineHost.Seconds(5f);
        Assert.Equal(job.easySpeed, job.conveyor.speed);
        Assert.True(job.conveyor.GetComponent<GvrAudioSource>().isPlaying);
    }
}
