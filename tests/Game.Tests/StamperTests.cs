using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;

// Each stamper scene stacked from the save, its manager run as the scene holds it; the player acts on its props.
public class StamperTests : ArchiveWorld
{
    const string Jail = "VVR_LVL_JAIL";
    static readonly Vector3 pit = new Vector3(0, -2.77f, 1.6f);

    // A watering can two units ahead (spout along its front) and what it pours on, below it.
    static ObjectWaterCan WateringCan(Transform s)
    {
        GameObject go = Prop("WateringCan", s, new Vector3(0, 0, 2f));
        RootScene.Visual(go);
        ParticleSystem sparkles = Make("Sparkles", go.transform).AddComponent<ParticleSystem>();
        sparkles.playOnAwake = false;
        return Add<ObjectWaterCan>(go, "spout", Make("Spout", go.transform, Vector3.forward * 0.2f).transform, "objectMask", (LayerMask)~0, "sparkles", sparkles);
    }

    static ObjectWater WaterTarget(string name, Transform s)
    {
        return Add<ObjectWater>(TriggerBox(name, s, pit, Vector3.one * 0.6f).gameObject);
    }

    // The player grabs the can and tips it down: it tilts with the controller and pours.
    static void Pour(ObjectWaterCan can, float seconds)
    {
        Grab(can.gameObject);
        PointAt(new Vector3(0, -1.732f, 1f));
        EngineHost.Seconds(seconds);
    }

    // Watering the beach's target for over 1.25 s powers down all three swarms.
    [Fact]
    public void BeachWateredTargetPowersDownTheSwarms()
    {
        ObjectWaterCan can = null;
        ObjectWater target = null;
        List<ObjectBoid> boids = new List<ObjectBoid>();
        Level("VVR_STAMPER_05_BEACH", scene =>
        {
            Transform s = scene.transform;
            can = WateringCan(s);
            target = WaterTarget("Sandcastle", s);
            BoidController[] swarms = new BoidController[3];
            for (int i = 0; i < 3; i++) boids.Add(Boid("Boid" + i, s, new Vector3(-3 + 3 * i, 3, 6), swarms[i] = Flock("Swarm" + i, s)));
            Add<VVR_STAMPER_05>(Make("Beach", s), "waterTrigger", target, "swarm1", swarms[0], "swarm2", swarms[1], "swarm3", swarms[2]);
        });
        StartIn("VVR_STAMPER_05_BEACH");
        Assert.True(boids.TrueForAll(b => b.Power));
        Pour(can, 1f);
        Assert.False(target.isSatisfied);
        EngineHost.Seconds(1f);
        Assert.True(target.isSatisfied);
        EngineHost.Seconds(2f);
        Assert.True(boids.TrueForAll(b => !b.Power));
    }

    // The campfire (fire, flickering light, the burning trigger, the can, the laser headset, day and night light):
    // watering puts it out, light dies, night falls, the laser headset flies in; once grabbed it works and goes on.
    [Fact]
    public void DousedCampfireBringsNightAndTheLaserHeadset()
    {
        ObjectWaterCan can = null;
        Headset laser = null;
        ParticleSystem fire = null;
        FireFlicker flicker = null;
        Level("VVR_STAMPER_25_FIREWATCH", scene =>
        {
            Transform s = scene.transform;
            can = WateringCan(s);
            ObjectWater water = WaterTarget("Campfire", s);
            fire = Make("Fire", water.transform).AddComponent<ParticleSystem>();
            flicker = Add<FireFlicker>(Add<VVR_Point>(Make("FireLight", s, pit + Vector3.up)).gameObject, "baseIntensity", 1f, "baseRange", 5f);
            (laser = LyingHeadset(Jail, s, new Vector3(0, 8, 8))).isActivated = false;
            laser.GetComponent<Rigidbody>().isKinematic = true;
            ElizaEnvironmentProperties day = Env("Day", s, 40f), night = Env("Night", s, 12f);
            Add<VVR_STAMPER_25>(Make("Firewatch", s), "waterTrigger", water, "fire", fire, "point", flicker, "burnSound", RootScene.Sfx(s, "Burn"),
                "fireTrigger", Add<MultiObjectTrigger>(TriggerBox("FireTrigger", s, pit, Vector3.one).gameObject), "morphers", new List<ObjectMorphToHeadset>(),
                "endTransform", Make("LaserEnd", s, new Vector3(0, -0.3f, 0.7f)).transform, "laser", laser,
                "environmentController", Environments(scene, day, night), "dayEnvironment", day, "nightEnvironment", night);
        });
        StartIn("VVR_STAMPER_25_FIREWATCH");
        Assert.True(fire.isPlaying && !laser.gameObject.activeSelf);
        Pour(can, 2f);
        Assert.False(fire.isPlaying);
        Click();
        EngineHost.Seconds(2f);
        Assert.Equal(12f, EagerScenes.instance.activeScene.mEnvironmentProperties.fullOpacityDistance, 3);
        Wait(() => laser.gameObject.activeSelf, 3f);
        Assert.True(flicker.baseIntensity <= 0f && !fire.gameObject.activeInHierarchy && !laser.GetComponent<Collider>().enabled);
        EngineHost.Seconds(3.1f);
        Assert.True(Vector3.Distance(new Vector3(0, -0.3f, 0.7f), laser.transform.position) < 0.001f && !laser.isActivated);
        PutOn(laser);
        Assert.True(laser.isActivated);
    }

    // Two cables: the first plugged in starts the music at half volume, the last shows the headset with the success
    // sound at full volume; each plug is driven down into its socket.
    [Fact]
    public void PluggingEveryCableShowsTheHeadset()
    {
        GameObject[] cables = new GameObject[2];
        GvrAudioSource music = null;
        AudioSource success = null;
        GameObject headset = null;
        Level("VVR_STAMPER_23_PLUGS", scene =>
        {
            Transform s = scene.transform;
            DialUpPlugs[] plugs = new DialUpPlugs[2];
            for (int i = 0; i < 2; i++)
            {
                cables[i] = Make("Cable" + i, s, new Vector3(-1 + 2 * i, 0, 2.5f));
                cables[i].transform.localRotation = Quaternion.Euler(90, 0, 0);
                cables[i].AddComponent<Rigidbody>().useGravity = false;
                cables[i].AddComponent<SpringJoint>().maxDistance = 5f;
                Add<ObjectBase>(cables[i]);
                Make("Plug", cables[i].transform).AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
                GameObject socket = TriggerBox("Socket" + i, s, new Vector3(-1 + 2 * i, 1.5f, 2f), Vector3.one * 0.5f).gameObject;
                ParticleSystem p = Make("Sparks", socket.transform).AddComponent<ParticleSystem>();
                p.playOnAwake = false;
                plugs[i] = Add<DialUpPlugs>(socket, "plugSound", Clip("PlugIn"), "plugParticles", p);
            }
            (headset = LyingHeadset(Jail, s, new Vector3(0, 0, 0.8f)).gameObject).SetActive(false);
            music = RootScene.Speaker(Make("Music", s), "DialUpMusic", 20f);
            success = Make("Success", s).AddComponent<AudioSource>();
            success.playOnAwake = false;
            success.clip = Clip("Success");
            VVR_STAMPER_23_PLUGS level = Add<VVR_STAMPER_23_PLUGS>(scene.gameObject, "plugs", plugs, "music", music, "headset", headset, "successSound", success);
            foreach (DialUpPlugs p in plugs) p.levelScript = level;
        });
        StartIn("VVR_STAMPER_23_PLUGS");
        for (int i = 0; i < 2; i++)
        {
            Grab(cables[i]);
            PointAt(new Vector3(-1 + 2 * i, 1.5f, 2f));
            Wait(() => !Manipulator.instance.isGrabbing(), 3f);
            Assert.True(cables[i].GetComponent<Rigidbody>().isKinematic && music.isPlaying);
            Assert.Equal(0.5f * (i + 1), music.volume);
            Assert.Equal(i == 1, headset.activeSelf);
        }
        Assert.True(success.isPlaying);
        EngineHost.Seconds(1f);
        Assert.True(cables[0].transform.position.y <= 0.6f && cables[1].transform.position.y <= 0.6f);
    }

    // Three laser robots by a zone (robot 2 nearest, 3 farthest), a loose headset not working yet; the zone's trigger
    // holds the scene's manager. A headset carried into the zone is lasered to ash by the nearest powered robot; with
    // all robots down it works at once, until the nearest robot powers up with it in the zone and lasers it. Robot 1
    // down changes nothing while robot 2 is up.
    [Theory]
    [InlineData(true, false)]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void NearestPoweredRobotLasersAHeadsetBroughtIn(bool powered, bool firstRobotDown)
    {
        ChazController[] robots = new ChazController[3];
        Headset loose = null;
        Level("VVR_STAMPER_08_LASERS", scene =>
        {
            Transform s = scene.transform;
            Vector3[] at = { new Vector3(3, 0, 3), new Vector3(2.5f, 0, 0.5f), new Vector3(5, 0, 1.5f) };
            for (int i = 0; i < 3; i++) (robots[i] = Chaz("Robot" + i, Make("RobotRoot" + i, s).transform, at[i])).poweredUp = powered && !(firstRobotDown && i == 0);
            (loose = LyingHeadset(Jail, s, new Vector3(0, 0, 2.5f))).isActivated = false;
            GameObject zone = TriggerBox("LaserZone", s, new Vector3(2, 0, 1.5f), Vector3.one * 1.5f).gameObject;
            Set(scene, "mSceneBehaviour", Add<VVR_STAMPER_08>(zone, "chaz1", robots[0], "chaz2", robots[1], "chaz3", robots[2]));
        });
        StartIn("VVR_STAMPER_08_LASERS");
        EngineHost.Seconds(1f);
        Grab(loose.gameObject);
        PointAt(new Vector3(2, 0, 1.5f));
        EngineHost.Seconds(0.5f);
        System.Func<int, bool> lasering = i => robots[i].eyeColorMat.color == Color.red;
        Assert.True(lasering(1) == powered && !lasering(0) && !lasering(2));
        Assert.Equal(!powered, loose.isActivated);
        if (!powered)
        {
            robots[1].PowerUp();
            EngineHost.Seconds(0.3f);
            Assert.True(lasering(1));
        }
        EngineHost.Seconds(1f);
        Assert.False(loose.gameObject.activeSelf || Manipulator.instance.isGrabbing());
        Assert.NotNull(GameObject.Find("LazerAshPile"));
    }

    // The player starts in robot one's hall, whose trigger lets it hand out boids: both robots head for the player,
    // the loop plays, then robot one presents its waiting boid, which powers up.
    [Fact]
    public void HallRobotPresentsItsBoidWhileThePlayerIsInItsHall()
    {
        ChazController one = null, two = null;
        ObjectBoid boid = null;
        AudioLoop loop = null;
        Level("VVR_STAMPER_12_FOURHALLS", scene =>
        {
            Transform s = scene.transform;
            BoidController hatch = Flock("Hatchery", s);
            (boid = Boid("Boid", hatch.transform, Vector3.zero, hatch)).startPoweredOff = true;
            boid.gameObject.SetActive(false);
            one = Chaz("RobotOne", Make("HallOne", s).transform, new Vector3(0, 0, 6), hatch);
            two = Chaz("RobotTwo", Make("HallTwo", s).transform, new Vector3(6, 0, 0));
            VVR_STAMPER_12 halls = Add<VVR_STAMPER_12>(scene.gameObject, "chazOne", one, "chazTwo", two, "startLoop", loop = RootScene.Loop(s, "HallsLoop"));
            PlayerCollisionTrigger t = Add<PlayerCollisionTrigger>(TriggerBox("HallOneTrigger", s, Vector3.zero, Vector3.one * 4).gameObject);
            t.OnPlayerCollisionEnterEvent.AddListener(() => halls.SetChazOneCanSpawn(true));
            t.OnPlayerCollisionExitEvent.AddListener(() => halls.SetChazOneCanSpawn(false));
        });
        StartIn("VVR_STAMPER_12_FOURHALLS");
        Assert.True(two.GetWalking() && loop.GetComponent<GvrAudioSource>().isPlaying);
        Wait(() => boid.gameObject.activeSelf, 3f);
        Wait(() => boid.Power, 3f);
        Assert.True(Vector3.Distance(one.mouth.position - one.mouth.up * 0.3f, boid.transform.position) < 0.5f);
    }

    // Three robots race for the skull over a pit; the player drags them in by their heads. With one left its headset
    // stands on the platform three units toward the pitch; with none, only the death headset.
    [Fact]
    public void LastRobotStandingLeavesItsHeadset()
    {
        ChazController[] racers = new ChazController[3];
        GameObject[] prizes = new GameObject[4];
        GameObject platform = null, prizeRoot = null;
        Level("VVR_STAMPER_13_SOCCER", scene =>
        {
            Transform s = scene.transform;
            scene.sceneMaxGrabDistance = 40f;
            for (int i = 0; i < 3; i++)
            {
                racers[i] = Chaz("Racer" + i, Make("RacerRoot" + i, s).transform, new Vector3(-3 + 3 * i, 0, 12));
                Add<ObjectChazLeg>(racers[i].head, "chaz", racers[i], "grabBehavior", ChazController.chazMode.headGrab);
            }
            platform = Make("Platform", (prizeRoot = Make("HeadsetRoot", s)).transform);
            platform.SetActive(false);
            for (int i = 0; i < 4; i++) (prizes[i] = LyingHeadset(Jail, prizeRoot.transform, Vector3.up * 0.5f).gameObject).SetActive(false);
            Add<VVR_STAMPER_13>(scene.gameObject, "fishChaz", racers[0], "plantChaz", racers[1], "beachBallChaz", racers[2],
                "fishHeadset", prizes[0], "plantHeadset", prizes[1], "beachBallHeadset", prizes[2], "deathHeadset", prizes[3],
                "headsetPlatform", platform, "headsetRoot", prizeRoot, "skull", Make("Skull", s, new Vector3(0, 1, 20)));
        });
        StartIn("VVR_STAMPER_13_SOCCER");
        Assert.True(racers[0].GetWalking() || racers[1].GetWalking() || racers[2].GetWalking());
        for (int i = 1; i < 4; i++)
        {
            ChazController robot = racers[i % 3];
            Grab(robot.head);
            PointAt(new Vector3(robot.head.transform.position.x, -robot.head.transform.position.magnitude, 1f));
            Wait(() => robot.head.transform.position.y < -10f, 5f);
            Click();
            Assert.Equal(i > 1, platform.activeSelf);
            if (i == 2) Assert.True(prizes[0].activeSelf && !prizes[3].activeSelf && prizeRoot.transform.position == new Vector3(0, 3, 0));
        }
        Assert.True(!prizes[0].activeSelf && prizes[3].activeSelf);
    }

    // A stamper whose manager only plays its loop: it plays while shown, stops once the player leaves by headset.
    [Theory]
    [InlineData("VVR_STAMPER_01_FLAMINGOS", typeof(VVR_STAMPER_01))]
    [InlineData("VVR_STAMPER_14_CTHULHU", typeof(VVR_STAMPER_AudioOnly))]
    public void StamperLoopPlaysWhileItsSceneIsShown(string sceneName, System.Type manager)
    {
        AudioLoop loop = null;
        Headset exit = null;
        Level(sceneName, scene =>
        {
            Set(scene.gameObject.AddComponent(manager), "startLoop", loop = RootScene.Loop(scene.transform, "StamperLoop"));
            exit = LyingHeadset(Jail, scene.transform, new Vector3(0, -0.3f, 0.7f));
        });
        StartIn(sceneName);
        Assert.True(loop.GetComponent<GvrAudioSource>().isPlaying);
        PutOn(exit);
        Assert.False(loop.GetComponent<GvrAudioSource>().isPlaying);
    }

    // The flamingos' headset is held home until grabbed; carried off, it flies back three seconds after release.
    [Fact]
    public void FlamingoHeadsetFliesBackHome()
    {
        Headset flamingo = null;
        Level("VVR_STAMPER_01_FLAMINGOS", scene =>
        {
            GameObject nest = Make("Nest", scene.transform, new Vector3(1, 0, 2.5f));
            flamingo = LyingHeadset(Jail, nest.transform, Vector3.zero);
            Add<WranglerFlamingos>(nest, "headsetGO", flamingo.gameObject);
        });
        StartIn("VVR_STAMPER_01_FLAMINGOS");
        Vector3 home = flamingo.transform.position;
        flamingo.transform.position += Vector3.up;
        EngineHost.Frame();
        Assert.Equal(home, flamingo.transform.position);
        Grab(flamingo.gameObject);
        PointAt(new Vector3(-1, 0, 2.5f));
        EngineHost.Seconds(1f);
        Click();
        EngineHost.Seconds(2.5f);
        Assert.True(Vector3.Distance(home, flamingo.transform.position) > 1f);
        Wait(() => Vector3.Distance(home, flamingo.transform.position) < 0.05f, 3f);
    }
}
