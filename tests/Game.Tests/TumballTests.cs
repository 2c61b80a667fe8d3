// The infinite tumball underhub scene (VVR_UNDERHUB_07_INFINITETUMBALL): tumbleweed football against the AI with
// the leaf blower, three gates around the player, three minutes or three points.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;

public class TumballTests : World
{
    const string Tumball = "VVR_UNDERHUB_07_INFINITETUMBALL";
    InfiniteTumballSceneBehavior game;
    TumballOpponentAI ai;

    public TumballTests()
    {
        PersistentDataManager.ReplaceAllSaveData(new VVR_SAVEDATA { hasAdminAccess = true });
        Level(Tumball, Build);
    }

    static Collider Weed(string name, Transform parent, Vector3 pos)
    {
        GameObject go = Make(name, parent, pos);
        RootScene.Visual(go);
        go.AddComponent<SphereCollider>().radius = 0.3f;
        Rigidbody rb = go.AddComponent<Rigidbody>();
        // The stand-in has no ground to roll on, so the tumbleweeds float at the height they are put.
        rb.useGravity = false;
        rb.drag = 1f;
        Add<VVRConsumable>(go, "totalVacuumValue", 10f, "unconsumable", true);
        return go.GetComponent<Collider>();
    }

    void Build(EagerScene scene)
    {
        Transform s = scene.transform;
        GameObject props = Make("Props", s);
        Make("Stump", props.transform, new Vector3(2, 0, 2));
        TumballGate[] gates = new TumballGate[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject g = Make("Gate" + i, s);
            BoxCollider box = g.AddComponent<BoxCollider>();
            box.size = new Vector3(2f, 2f, 0.4f);
            box.isTrigger = true;
            gates[i] = Add<TumballGate>(g, "scene", null, "PlayerIndicatorColor", Color.green, "OpponentIndicatorColor", Color.red, "IndicatorGlowWhite", 0.5f,
                "PlayerIndicator", RootScene.Visual(Make("PlayerLight", g.transform)), "PlayerIndicatorGlowCard", RootScene.Visual(Make("PlayerGlow", g.transform)),
                "OpponentIndicator", RootScene.Visual(Make("OpponentLight", g.transform)), "OpponentIndicatorGlowCard", RootScene.Visual(Make("OpponentGlow", g.transform)));
        }
        ElizaEnvironmentProperties[] presets = new ElizaEnvironmentProperties[4];
        for (int i = 0; i < 4; i++) presets[i] = Add<ElizaEnvironmentProperties>(Make("Preset" + i, s), "fullOpacityDistanceMax", 10f * (i + 1));
        GameObject envGO = Make("Environment", s);
        GVR.Gfx.EnvironmentProperties main = Add<GVR.Gfx.EnvironmentProperties>(envGO);
        scene.mEnvironmentProperties = main;
        ElevatorEnvironments env = Add<ElevatorEnvironments>(envGO, "environments", presets, "mainEnvironment", main);

        // The leaf blower lies a unit ahead: its nozzle in front, its reach a trigger sphere on the Vacuum layer.
        GameObject blower = Make("LeafBlower", s, new Vector3(0, 0, 1.5f));
        RootScene.Visual(blower);
        blower.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.5f);
        blower.AddComponent<Rigidbody>().useGravity = false;
        RootScene.Speaker(blower, "BlowerHum", 2f);
        // The leash holds the blower turned about, so its nozzle is at its back.
        GameObject nozzle = Make("Nozzle", blower.transform, new Vector3(0, 0, -0.3f));
        nozzle.transform.localRotation = Quaternion.Euler(0, 180, 0);
        GameObject reach = Make("Reach", blower.transform);
        reach.layer = LayerMask.NameToLayer("Vacuum");
        SphereCollider reachTrigger = reach.AddComponent<SphereCollider>();
        reachTrigger.radius = 3f;
        reachTrigger.isTrigger = true;
        Add<VVRConsumer>(blower, "mouthTransform", nozzle.transform, "_nearFoodTrigger", reachTrigger);
        ParticleSystem puff = Make("Puff", blower.transform).AddComponent<ParticleSystem>(), dust = Make("Dust", s).AddComponent<ParticleSystem>();
        puff.playOnAwake = dust.playOnAwake = false;
        ObjectLeafBlower leafBlower = Add<ObjectLeafBlower>(blower, "_suctionForceDistanceCurve", RootScene.Fall(), "particleOut", puff, "dustCloud", dust,
            "ParticleFadeOutDist", 3f, "ParticleDistanceCurve", RootScene.Rise(), "ParticleAlphaDistanceCurve", RootScene.Rise());

        GameObject aiGO = Make("OpponentBlower", s);
        ParticleSystem aiPuff = aiGO.AddComponent<ParticleSystem>();
        aiPuff.playOnAwake = false;
        VVRDialogueSource aiVoice = JobKit.Voice(Make("OpponentVoice", s));
        game = Add<InfiniteTumballSceneBehavior>(scene.gameObject, "resetObjectTemplate", props, "Gates", gates,
            "PlayerTumbleweed", Weed("PlayerWeed", s, new Vector3(0, 0, 3)), "OpponentTumbleweed", Weed("OpponentWeed", s, new Vector3(1, 0, -2)),
            "GateTriangleSideLength", 6f, "GateScale", 1f,
            "MessageTextMesh", Make("Message", s).AddComponent<TextMesh>(), "ScoreTextMesh", Make("Score", s).AddComponent<TextMesh>(),
            "LeafBlowerLight", Make("BlowerLight", s, new Vector3(0, 3, 0)).AddComponent<Light>(), "LeafBlower", leafBlower, "ScoreEnvironment", env,
            "GateAnimationCurve", AnimationCurve.EaseInOut(0f, -2.5f, 1f, 0f), "GateAnimationDuration", 1f, "BlowbackThreshold", 8f);
        foreach (TumballGate g in gates) g.scene = game;
        ai = Add<TumballOpponentAI>(aiGO, "OffenseBalance", 1f, "MinTimeBetweenMoves", 3f, "MaxTimeBetweenMoves", 5f, "scene", game,
            "MinAimTweakDegrees", 0f, "MaxAimTweakDegrees", 5f, "RotationMult", 10f, "BlowForceRamp", RootScene.Fall(), "BlowForceDuration", 1f,
            "RotationScript", Make("Fan", aiGO.transform).AddComponent<RotateObject>(), "PositionRamp", RootScene.Rise(), "particles", aiPuff,
            "DialogSource", aiVoice, "DialogClips", new[] { JobKit.Line("Taunt0", 3f), JobKit.Line("Taunt1", 3f), JobKit.Line("Taunt2", 3f) });
    }

    // The player's tumbleweed comes down at the spot (the stand-in has no ground to land on), the player turns the
    // held blower on it and blows for a second.
    void Shoot(Vector3 spot)
    {
        Rigidbody weed = game.PlayerTumbleweed.attachedRigidbody;
        Assert.True(EngineHost.Until(() => !Get<bool>(game, "blowingPlayerBack"), 3f));
        weed.position = weed.transform.position = spot;
        weed.velocity = Vector3.zero;
        Props.Turn(spot);
        GvrController.ClickButton = true;
        EngineHost.Seconds(1f);
        GvrController.ClickButton = false;
        EngineHost.Frame();
    }

    static readonly Vector3 beforeGate0 = new Vector3(2f, 0f, 1.15f), beforeGate1 = new Vector3(-2f, 0f, 1.15f);

    // The scene stands on a copy of itself (taking the headset off lands in the game again); taking the leaf blower
    // starts a round behind the risen gates; blowing the tumbleweed out through a gate scores for the player, and
    // the AI's blower scores for the opponent.
    [Fact]
    public void GrabbingTheBlowerStartsARoundAndBlowingTheWeedThroughAGateScores()
    {
        StartIn(Tumball);
        List<string> stack = EagerScenes.instance.sceneSequence;
        Assert.Equal(new[] { Tumball, Tumball }, stack.GetRange(stack.Count - 2, 2));
        Assert.Equal("", game.ScoreTextMesh.text);
        Grab(game.LeafBlower.gameObject);
        Assert.True(game.gameOn);
        Assert.Equal("ROUND\nBEGINS!", game.MessageTextMesh.text);
        Assert.Equal("0 - 0", game.ScoreTextMesh.text);
        Shoot(beforeGate0);
        Assert.Equal(0f, game.Gates[0].transform.position.y, 3);
        Assert.Equal("1 - 0", game.ScoreTextMesh.text);
        Assert.Equal("PLAYER\nSCORES!", game.MessageTextMesh.text);
        Assert.Same(game.Gates[0], game.lastPlayerGate);

        // The opponent's tumbleweed comes down inside the far gate; the AI blows it through, taunting.
        Rigidbody theirs = game.OpponentTumbleweed.attachedRigidbody;
        Assert.True(EngineHost.Until(() => !Get<bool>(game, "blowingOpponentBack"), 3f));
        theirs.position = theirs.transform.position = new Vector3(0, 0, -2.6f);
        theirs.velocity = Vector3.zero;
        Assert.True(EngineHost.Until(() => game.ScoreTextMesh.text == "1 - 1", 10f));
        Assert.Equal("OPPONENT\nSCORES!", game.MessageTextMesh.text);
        Assert.Same(game.Gates[2], game.lastOpponentGate);
        Assert.True(ai.DialogSource.mAudioSource.isPlaying);
    }

    // Both tumbleweeds inside one gate, the player's first: the opponent's coming in does not lose the player's
    // crossing, which still scores.
    [Fact]
    public void PlayerWeedCrossingAGateScoresAfterTheOpponentsWeedEntersIt()
    {
        StartIn(Tumball);
        Grab(game.LeafBlower.gameObject);
        Assert.True(EngineHost.Until(() => !Get<bool>(game, "blowingPlayerBack") && !Get<bool>(game, "blowingOpponentBack"), 3f));
        EngineHost.Seconds(1f);
        Transform gate = game.Gates[0].transform;
        void Put(Collider weed, Vector3 local)
        {
            Rigidbody rb = weed.attachedRigidbody;
            rb.position = rb.transform.position = gate.TransformPoint(local);
            rb.velocity = Vector3.zero;
            EngineHost.Frame();
        }
        Put(game.PlayerTumbleweed, new Vector3(-0.5f, 0f, -0.1f));
        Put(game.OpponentTumbleweed, new Vector3(0.5f, 0f, -0.1f));
        Put(game.PlayerTumbleweed, new Vector3(-0.5f, 0f, 0.1f));
        Assert.Equal("1 - 0", game.ScoreTextMesh.text);
        Assert.Same(game.Gates[0], game.lastPlayerGate);
    }

    // A gate scores only if it is not the one the side last scored through; the third point wins the round: the
    // blower is dropped, the gates sink, the forest dims.
    [Fact]
    public void ThirdPointThroughAnotherGateWinsTheRound()
    {
        StartIn(Tumball);
        Grab(game.LeafBlower.gameObject);
        Shoot(beforeGate0);
        Shoot(beforeGate0);
        Assert.Equal("1 - 0", game.ScoreTextMesh.text);
        Shoot(beforeGate1);
        Assert.Equal("2 - 0", game.ScoreTextMesh.text);
        Shoot(beforeGate0);
        Assert.Equal("3 - 0", game.ScoreTextMesh.text);
        Assert.Equal("PLAYER\nWINS!", game.MessageTextMesh.text);
        Assert.False(game.gameOn);
        Assert.False(Manipulator.instance.isGrabbing());
        EngineHost.Seconds(1f);
        Assert.Equal(-2.5f, game.Gates[1].transform.position.y, 3);
    }

    // Taking the headset off lands the player in the game again, fresh (the props a new copy of the scene's), and
    // another copy of the game goes to the bottom of the stack, so the player never runs out of headsets to take off.
    [Fact]
    public void TakingTheHeadsetOffLandsInTheGameAgainWithItsPropsReset()
    {
        StartIn(Tumball);
        List<string> stack = EagerScenes.instance.sceneSequence;
        int depth = stack.Count;
        Transform stump = GameObject.Find("Stump").transform;
        stump.position = new Vector3(5, 0, 5);
        JobKit.TakeOff();
        Assert.Equal(Tumball, ActiveScene);
        Assert.NotNull(EagerScenes.instance.lastHeadsetRemoved);
        Assert.True(EngineHost.Until(() => stack.Count == depth && stack[0] == Tumball, 2f));
        Assert.True(stump == null);
        Assert.Equal(new Vector3(2, 0, 2), GameObject.Find("Stump").transform.position);
    }

    // No goal in three minutes: a tie gives a minute of sudden death, and when that runs out too the round ends in a
    // draw.
    [Fact]
    public void TiedRoundGoesToSuddenDeathThenEndsInADraw()
    {
        StartIn(Tumball);
        Grab(game.LeafBlower.gameObject);
        EngineHost.Seconds(181f);
        Assert.True(game.gameOn);
        Assert.True(Get<bool>(game, "isOvertime"));
        EngineHost.Seconds(60f);
        Assert.False(game.gameOn);
        Assert.Equal("DRAW", game.MessageTextMesh.text);
        Assert.Equal("0 - 0", game.ScoreTextMesh.text);
    }

    // Bailing a round with a swipe drops the blower; taking it up again, the grab's click does not blow (the 0.4 s
    // safety holds again) and its hum, looping as the scene holds it, sounds again.
    [Fact]
    public void RegrabbedBlowerHumsAgainAndItsGrabClickDoesNotBlow()
    {
        StartIn(Tumball);
        GvrAudioSource hum = game.LeafBlower.GetComponent<GvrAudioSource>();
        hum.loop = true;
        hum.Play();
        Grab(game.LeafBlower.gameObject);
        EngineHost.Seconds(1f);
        Swipe(new Vector2(0.1f, 0.5f), new Vector2(0.9f, 0.5f));
        Assert.True(EngineHost.Until(() => !game.gameOn, 2f));
        Assert.False(hum.isPlaying);
        Swipe(new Vector2(0.9f, 0.5f), new Vector2(0.1f, 0.5f));
        Assert.True(EngineHost.Until(() => Manipulator.instance.currentManipulatorMode == Manipulator.manipulatorMode.grab, 2f));
        EngineHost.Seconds(1f);
        Grab(game.LeafBlower.gameObject);
        Assert.False(game.LeafBlower.IsBlowing);
        Assert.True(hum.isPlaying);
    }
}
