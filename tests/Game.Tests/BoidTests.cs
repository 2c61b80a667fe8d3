// The boids: swarms that bite, roost, scatter and escalate on timers, the terminal lever that powers them, and the
// panopticon's turning flock.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static BackstageWorld;
using static RootScene;
using static SceneKit;

public class BoidTests : BackstageWorld
{
    BoidController swarm;

    // A level with a swarm of the given size and mode some units ahead, plus what the test adds; started from a save.
    void Field(int boids, ObjectBoid.behaviorMode mode, System.Action<Transform> more = null, string level = "VVR_LVL_BASIC", float distance = 5f)
    {
        Level(level, scene =>
        {
            GameObject prefabs = Make("Prefabs", scene.transform);
            prefabs.SetActive(false);
            swarm = Swarm("Swarm", scene.transform, new Vector3(0f, 1f, distance), BoidPrefab(prefabs.transform), boids, mode);
            if (more != null) more(scene.transform);
        });
        StartIn(level);
        Assert.True(EngineHost.Until(() => swarm.boidList.Count == boids, 1f));
    }

    // A swarm set to destroy finds the melon by it, bites it and drains it to nothing into its own mouths.
    [Fact]
    public void DestroyingSwarmBitesAConsumableEmpty()
    {
        VVRConsumable melon = null;
        Field(2, ObjectBoid.behaviorMode.destroy, root => melon = Add<VVRConsumable>(Prop("Melon", root, new Vector3(0.5f, 1f, 5.5f), 0.3f), "totalVacuumValue", 3f));
        Assert.True(EngineHost.Until(() => melon.currentObjectState >= VVRConsumable.objectState.fullyConsumedStatic, 20f));
        Assert.Equal(3f, swarm.boidList.Sum(b => b.GetComponent<VVRConsumer>().fill), 2);
    }

    // A boid that bites the melon holds on to its bite until the melon is drained: it stays biting, never flying off.
    [Fact]
    public void BitingBoidHoldsItsBiteUntilTheConsumableIsEmpty()
    {
        VVRConsumable melon = null;
        Field(1, ObjectBoid.behaviorMode.destroy, root => melon = Add<VVRConsumable>(Prop("Melon", root, new Vector3(0.5f, 1f, 5.5f), 0.3f), "totalVacuumValue", 15f));
        ObjectBoid boid = swarm.boidList[0];
        Assert.True(EngineHost.Until(() => boid.currentAction == ObjectBoid.actionMode.transfering, 20f));
        bool letGo = false;
        Assert.True(EngineHost.Until(() =>
        {
            letGo |= boid.currentAction != ObjectBoid.actionMode.transfering && melon.currentObjectState < VVRConsumable.objectState.fullyConsumedStatic;
            return melon.currentObjectState >= VVRConsumable.objectState.fullyConsumedStatic;
        }, 20f));
        Assert.False(letGo);
    }

    // A swarm spawned to build, its mouths holding paint and a letter queued for it, sets out building: no boid falls
    // back to ambient.
    [Fact]
    public void SwarmSpawnedToConstructSetsOutBuilding()
    {
        Field(2, ObjectBoid.behaviorMode.construct, root =>
        {
            swarm.boidPrefab.GetComponent<VVRConsumer>().fill = 1f;
            swarm.toConstruct.Add(Add<VVRConsumable>(Prop("Letter", root, new Vector3(0.5f, 1f, 5.5f), 0.3f), "totalVacuumValue", 1f,
                "currentObjectState", VVRConsumable.objectState.fullyConsumedStatic));
        });
        EngineHost.Seconds(1f);
        Assert.All(swarm.boidList, b => Assert.Equal(ObjectBoid.behaviorMode.construct, b.currentBehavior));
    }

    // Set to roost, a boid claims one of the free perches (a Roost and an ObjectRoost register themselves), flies
    // before it, docks and sits. Leaving the level and coming back (the perches switched off and on) keeps the claim:
    // the controller's lists are not emptied on the way out, so the taken perch is not offered again.
    [Fact]
    public void RoostingBoidSitsOnAFreePerchWhichStaysTakenWhenTheLevelIsLeft()
    {
        RoostController roosts = null;
        Field(1, ObjectBoid.behaviorMode.ambient, root =>
        {
            roosts = Add<RoostController>(Make("Roosts", root), "unoccupiedRoostPositions", new List<GameObject>(), "occupiedRoostPositions", new List<GameObject>());
            Add<Roost>(Make("Perch0", roosts.transform, new Vector3(-1f, 1f, 3f)), "roostController", roosts);
            Add<ObjectRoost>(Make("Perch1", roosts.transform, new Vector3(1f, 1f, 3f)), "roostController", roosts);
            swarm.roostController = roosts;
        });
        Assert.Equal(2, roosts.unoccupiedRoostPositions.Count);
        swarm.SetSwarmBehavior(ObjectBoid.behaviorMode.roost);
        ObjectBoid boid = swarm.boidList[0];
        Assert.True(EngineHost.Until(() => boid.currentAction == ObjectBoid.actionMode.sitting, 20f));
        Assert.Equal(boid.targetRoost.transform.position, boid.transform.position);
        Assert.Equal(new[] { boid.targetRoost }, roosts.occupiedRoostPositions);

        PutOn("VVR_LVL_FAUST");
        EagerHeadsetManager.instance.RemoveHeadset(false);
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL_BASIC", 2f));
        Assert.Equal(new[] { boid.targetRoost }, roosts.occupiedRoostPositions);
        Assert.Single(roosts.unoccupiedRoostPositions);
    }

    // Grabbing a boid, or anything entering a scatter trigger, spreads the swarm to four times its spacing, easing
    // back over three seconds; a swarm that may attack turns on the player when one of it is grabbed.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void GrabbingABoidOrTheScatterTriggerSpreadsTheSwarm(bool grab)
    {
        Field(3, ObjectBoid.behaviorMode.ambient, root =>
        {
            swarm.velocity = 0.3f;
            swarm.canAttack = true;
            GameObject gate = Make("ScatterGate", root, new Vector3(0f, 0f, 10f));
            Trigger(gate, 0.5f);
            Add<ScatterTrigger>(gate, "swarms", new List<BoidController> { swarm });
        });
        if (grab)
        {
            ObjectBoid boid = swarm.boidList[0];
            Assert.True(EngineHost.Until(() => { PointAt(boid.transform.position); return Manipulator.instance.currentGrabbableStatus == Manipulator.grabbableStatus.grabbable; }, 3f));
            Click();
            Assert.Equal(ObjectBoid.actionMode.held, boid.currentAction);
            Assert.Equal(ObjectBoid.behaviorMode.chase, swarm.swarmBehavior);
        }
        else Prop("Rock", EagerScenes.instance.activeScene.transform, new Vector3(0f, 0f, 10f), 0.2f, true);
        EngineHost.Seconds(1f);
        Assert.Equal(8f, swarm.neighborDist, 1);
        EngineHost.Seconds(2.5f);
        Assert.Equal(2f, swarm.neighborDist, 1);
    }

    // The player's head walking into a chase zone sets the swarm chasing.
    [Fact]
    public void PlayerEnteringTheChaseZoneSetsTheSwarmChasing()
    {
        Field(2, ObjectBoid.behaviorMode.ambient, root =>
        {
            GameObject zone = Make("ChaseZone", root, new Vector3(0f, 0f, -3f));
            Trigger(zone, 1f);
            Add<ChaseTrigger>(zone, "aggroSwarm", swarm);
        });
        Assert.Equal(ObjectBoid.behaviorMode.ambient, swarm.swarmBehavior);
        EagerMaster.instance.player.transform.position = new Vector3(0f, 0f, -3f);
        EngineHost.Frames(2);
        Assert.Equal(ObjectBoid.behaviorMode.chase, swarm.swarmBehavior);
    }

    // A slow swarm 8 units off escalates on its timer: the backstage's timer sets it searching, two seconds later
    // chasing; the offices' timer sets it chasing on its conditional timer while the condition holds, else on its
    // search timer. On the failsafe the first boid is put just above and ahead of the player's head.
    [Theory]
    [InlineData(false, false, ObjectBoid.behaviorMode.search)]
    [InlineData(true, true, ObjectBoid.behaviorMode.chase)]
    [InlineData(true, false, ObjectBoid.behaviorMode.chase)]
    public void AggroTimerEscalatesTheSwarmThenPutsABoidInThePlayersFace(bool office, bool condition, ObjectBoid.behaviorMode first)
    {
        Field(2, ObjectBoid.behaviorMode.ambient, root =>
        {
            swarm.velocity = 0.2f;
            if (office) Add<OfficeAggroTimer>(swarm.gameObject, "aggroSwarm", swarm, "condition", condition, "conditionalTimer", condition ? 2f : 9f,
                "searchTimer", condition ? 9f : 2f, "chaseTimer", 9f, "failsafeTimer", 6f);
            else Add<AggroTimer>(swarm.gameObject, "aggroSwarm", swarm, "searchTimer", 2f, "chaseTimer", 4f, "failsafeTimer", 6f);
        }, distance: 8f);
        Transform head = Camera.main.transform, boid = swarm.boidList[0].transform;
        Assert.True(EngineHost.Until(() => swarm.swarmBehavior == first, 3f));
        float t1 = Time.time;
        Assert.True(EngineHost.Until(() => swarm.swarmBehavior == ObjectBoid.behaviorMode.chase, 3f));
        Assert.Equal(office ? 0f : 2f, Time.time - t1, 1);
        Assert.True(Vector3.Distance(boid.position, head.position) > 4f);
        Assert.True(EngineHost.Until(() => Vector3.Distance(boid.position, head.position) < 2f, 5f));
        Assert.Equal(4f, Time.time - t1, 1);
    }

    // The boid-switch terminal: pulling its lever down from idle to off powers the swarm down boid by boid (dark
    // eyes, falling), stops the spinner and lights the off light; pushing it back to idle powers them up again.
    [Fact]
    public void TerminalLeverPowersTheSwarmDownAndBackUp()
    {
        BoidTerminal terminal = null;
        Material off = Mat("LightOff"), idle = Mat("LightIdle");
        Field(3, ObjectBoid.behaviorMode.ambient, root =>
        {
            GameObject go = Make("BoidTerminal", root, new Vector3(0f, 0f, 2f)), lever = Prop("Lever", go.transform, Vector3.zero, 0.2f, true);
            lever.AddComponent<HingeJoint>();
            Speaker(lever);
            Add<ObjectPowerSwitch>(lever);
            GvrAudioSource music = Speaker(Make("Music", go.transform), "BoidMusic", 30f);
            music.Play();
            terminal = Add<BoidTerminal>(go, "powerLight", Visual(Make("PowerLight", go.transform, Vector3.up)), "lightOn", Mat("LightOn"),
                "lightOff", off, "lightIdle", idle, "powerSparks", On<ParticleSystem>("Sparks", go.transform), "switchSound", Sfx(go.transform, "Switch"),
                "music", music, "boidz", new List<BoidController> { swarm }, "spinner", On<RotateObject>("Spinner", go.transform),
                "environmentController", Add<ElevatorEnvironments>(go, "environments", new ElizaEnvironmentProperties[0], "mainEnvironment", On<GVR.Gfx.EnvironmentProperties>("Env", go.transform)),
                "onEnvironment", On<ElizaEnvironmentProperties>("OnEnv", go.transform), "idleEnvironment", On<ElizaEnvironmentProperties>("IdleEnv", go.transform),
                "offEnvironment", On<ElizaEnvironmentProperties>("OffEnv", go.transform));
        }, "VVR_STAMPER_16_BOIDSWITCH");
        Renderer light = GameObject.Find("PowerLight").GetComponent<Renderer>();
        Assert.True(EngineHost.Until(() => light.sharedMaterial == idle, 1f));

        Grab(GameObject.Find("Lever"));
        PointAt(new Vector3(0f, -1.5f, 2f));
        Assert.True(EngineHost.Until(() => swarm.boidList.All(b => !b.Power && b.rb.useGravity && b.eyeBlack.activeSelf), 3f));
        Assert.Equal(off, light.sharedMaterial);
        Assert.Equal(0f, terminal.spinner.rotation.y);

        EngineHost.Seconds(0.5f);
        PointAt(new Vector3(0f, 1.5f, 2f));
        Assert.True(EngineHost.Until(() => light.sharedMaterial == idle, 1f));
        PointAt(new Vector3(0f, 0f, 2f));
        Assert.Equal(20f, terminal.spinner.rotation.y);
        Assert.True(EngineHost.Until(() => swarm.boidList.All(b => b.Power && !b.rb.useGravity), 5f));
        Assert.Equal(idle, light.sharedMaterial);
    }

    // In the panopticon the flock's ring turns at its rate times the panopticon's scalar (eased to 0.5 while the
    // key is not held); a marker hovers a unit above the consumable it follows, also as the player drags it.
    [Fact]
    public void FlockRingTurnsWithThePanopticonAndAFollowerHoversOverItsConsumable()
    {
        Transform ring = null, marker = null;
        GameObject melon = null;
        Field(2, ObjectBoid.behaviorMode.ambient, root =>
        {
            PanopticonController pano = Add<PanopticonController>(Make("Panopticon", root), "flockA", swarm, "flockB", swarm,
                "trigger", On<ObjectTrigger>("KeySlot", root), "buzzAudio", new List<GvrAudioSource>(), "grabMusic", On<AudioSource>("GrabMusic", root));
            ring = Add<RotateBoidFlock>(Make("FlockRing", root), "rotation", new Vector3(0f, 90f, 0f), "panoController", pano).transform;
            melon = Prop("Melon", root, new Vector3(0.5f, 0f, 2f), 0.3f, true);
            Add<ObjectBase>(melon);
            marker = Add<BoidFollowObject>(Make("Marker", root), "follow", Add<VVRConsumable>(melon), "height", 1f).transform;
        }, "VVR_ARCHIVE_OFFICES");
        float yaw = ring.eulerAngles.y;
        EngineHost.Seconds(2f);
        Assert.Equal(90f, (ring.eulerAngles.y - yaw + 360f) % 360f, 0);
        Assert.Equal(melon.transform.position + Vector3.up, marker.position);
        Grab(melon);
        PointAt(new Vector3(-1f, 0f, 2f));
        EngineHost.Seconds(1f);
        Assert.True(melon.transform.position.x < 0f);
        Assert.Equal(melon.transform.position + Vector3.up, marker.position);
    }
}
