// The remaining scenes with code of their own: the psych job (VVR_LVL_PSYCH), the beetle ball (VVR_BEETLEBALL) and the
// dial-up plugs (VVR_LVL_DIALUP). VVR_LVL_FAUST's FaustScene has no behaviour beyond SceneBehaviorManager's.
using UnityEngine;
using Xunit;
using static SceneKit;

public class RemainingSceneTests : BackstageWorld
{
    // The psych job is put on from the hub; five seconds in, the lights flicker and the job world is merged into the
    // backstage, kept on its globe.
    [Fact]
    public void PsychJobBreaksOutToTheBackstageAfterFiveSeconds()
    {
        EagerScene psych = null;
        JobLevel("VVR_LVL_PSYCH", scene =>
        {
            psych = scene;
            Add<JobPsych>(scene.gameObject);
        });
        StartJob("VVR_LVL_PSYCH", VVR_HUB.JobStates.Garden);
        float start = Time.time;
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__BACKSTAGE", 10f));
        Assert.InRange(Time.time - start, 5f, 7f);
        Assert.Equal(new[] { "VVR_LVL__HUB", "VVR_LVL__BACKSTAGE" }, EagerScenes.instance.sceneSequence);
        Assert.True(psych.gameObject.activeInHierarchy);
        Assert.Same(Backstage.instance.transform, psych.transform.parent);
        Assert.Equal(Backstage.instance.jobGlobes[psych.backstageSpawnPos].transform.position, psych.transform.position);
        Assert.True(VVR_HUB.instance.wasInBackstage);
    }

    // The psych job's timer runs on the coroutine container, which holds it while its scene is hidden: the player
    // puts on another headset two seconds in and stays away long past five; only once the headset is off again does
    // the job go on to the backstage.
    [Fact]
    public void PsychTimerIsHeldWhileThePlayerIsAwayAndGoesOnAfter()
    {
        JobLevel("VVR_LVL_PSYCH", scene => Add<JobPsych>(scene.gameObject));
        StartJob("VVR_LVL_PSYCH", VVR_HUB.JobStates.Garden);
        EngineHost.Seconds(2f);
        EagerScenes.instance.LoadQueue("VVR_LVL_FAUST");
        PutOnAtFace("VVR_LVL_FAUST");
        EngineHost.Seconds(10f);
        Assert.Equal("VVR_LVL_FAUST", ActiveScene);
        Assert.Equal(new[] { "VVR_LVL__HUB", "VVR_LVL_PSYCH", "VVR_LVL_FAUST" }, EagerScenes.instance.sceneSequence);
        EagerHeadsetManager.instance.RemoveHeadset(true);
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL_PSYCH", 2f));
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__BACKSTAGE", 4f));
    }

    // The beetle ball: Chaz rides it, the ball rolls the way his head leans from its centre, and his ground is put on
    // the ball's surface under his head; its logic keeps the ball's big player collider on the player.
    [Fact]
    public void BeetleBallRollsWhereChazLeans()
    {
        Rigidbody ball = null;
        ChazController chaz = null;
        Level("VVR_BEETLEBALL", scene =>
        {
            Transform s = scene.transform;
            GameObject ballGO = Make("Ball", s, new Vector3(0, 0, 6));
            ballGO.AddComponent<SphereCollider>().radius = 2f;
            ball = ballGO.AddComponent<Rigidbody>();
            ball.useGravity = false;
            chaz = JobKit.Chaz(s, new Vector3(0, 2f, 6.3f));
            SphereCollider playerBig = Make("PlayerCollisionBig", s).AddComponent<SphereCollider>();
            playerBig.enabled = false;
            Add<BeetleBall>(ballGO, "chazBeetle", chaz, "beetleBallCenter", ballGO.transform, "beetleBallRB", ball, "startOff", false);
            Add<HRBeetleBallLogic>(ballGO, "chazBeetle", chaz, "turnOnSound", RootScene.Speaker(Make("TurnOn", s), "TurnOn", 1f), "playerCollisionBig", playerBig,
                "ballSounds", RootScene.Speaker(Make("Rolling", s), "Rolling", 1f), "ballTransform", ballGO.transform);
        });
        StartIn("VVR_BEETLEBALL");
        Transform big = GameObject.Find("PlayerCollisionBig").transform;
        Assert.Equal(EagerMaster.instance.mainCamera.transform.position, big.position);
        Assert.True(big.GetComponent<Collider>().enabled);
        Vector3 lean = (chaz.head.transform.position - ball.position).normalized, v = ball.velocity;
        Assert.Equal(ball.position + lean * 2.125f, chaz.groundOrigin);
        Assert.Equal(lean, chaz.groundUp);
        EngineHost.Frame();
        Vector3 push = (ball.velocity - v) / Time.fixedDeltaTime;
        Assert.Equal(lean.x * 100f, push.x, 2);
        Assert.Equal(0f, push.y, 2);
        Assert.Equal(lean.z * 100f, push.z, 2);
    }

    // The dial-up cords: a cord carried on the leash into a socket is dropped and plugged in (it sinks into the
    // socket); the first starts the music, and with every socket plugged the headset appears with the success sound.
    [Fact]
    public void PluggingEveryCordBringsTheHeadset()
    {
        GameObject[] cords = new GameObject[2];
        VVR_STAMPER_23_PLUGS level = null;
        GameObject headset = null;
        Level("VVR_LVL_DIALUP", scene =>
        {
            Transform s = scene.transform;
            headset = Make("Headset", s, new Vector3(0, 0, 2));
            headset.SetActive(false);
            GameObject succ = Make("Success", s);
            succ.AddComponent<AudioSource>().clip = Clip("Success", 1f);
            level = Add<VVR_STAMPER_23_PLUGS>(scene.gameObject, "music", RootScene.Speaker(Make("Music", s), "Music", 5f), "headset", headset,
                "successSound", succ.GetComponent<AudioSource>());
            DialUpPlugs[] sockets = new DialUpPlugs[2];
            for (int i = 0; i < 2; i++)
            {
                float x = i == 0 ? -1f : 1f;
                GameObject socket = Make("Socket" + i, s, new Vector3(x, 0.5f, 3f));
                BoxCollider box = socket.AddComponent<BoxCollider>();
                box.size = Vector3.one * 0.4f;
                box.isTrigger = true;
                ParticleSystem sparks = Make("Sparks", socket.transform).AddComponent<ParticleSystem>();
                sparks.playOnAwake = false;
                sockets[i] = Add<DialUpPlugs>(socket, "plugSound", Clip("Plug", 0.5f), "plugParticles", sparks, "levelScript", level);

                // The cord's plug hangs on a loose spring from the wall, its collider on a child.
                cords[i] = Make("Cord" + i, s, new Vector3(x, 1.5f, 2.6f));
                Rigidbody rb = cords[i].AddComponent<Rigidbody>();
                rb.useGravity = false;
                SpringJoint spring = cords[i].AddComponent<SpringJoint>();
                spring.spring = 0.5f;
                spring.maxDistance = 3f;
                GameObject tip = Make("Tip", cords[i].transform);
                RootScene.Visual(tip);
                tip.AddComponent<BoxCollider>().size = Vector3.one * 0.15f;
                cords[i].AddComponent<ObjectBase>();
                cords[i].transform.rotation = Quaternion.LookRotation(Vector3.down);
            }
            Set(level, "plugs", sockets);
        });
        StartIn("VVR_LVL_DIALUP");
        GvrAudioSource music = Get<GvrAudioSource>(level, "music");
        for (int i = 0; i < 2; i++)
        {
            Vector3 socket = GameObject.Find("Socket" + i).transform.position;
            Grab(cords[i]);
            Props.Turn(socket);
            Assert.True(EngineHost.Until(() => cords[i].GetComponent<Rigidbody>().isKinematic, 3f));
            Assert.False(Manipulator.instance.isGrabbing());
            Assert.True(GameObject.Find("Socket" + i).GetComponentInChildren<ParticleSystem>().isPlaying);
            Assert.True(music.isPlaying);
            Assert.Equal((i + 1) / 2f, music.volume);
            Assert.True(EngineHost.Until(() => cords[i].transform.position.y <= 0.6f, 2f));
        }
        Assert.True(headset.activeSelf);
        Assert.True(Get<AudioSource>(level, "successSound").isPlaying);
    }
}
