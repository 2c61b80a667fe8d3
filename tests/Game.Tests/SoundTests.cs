// The sound pools of VVR_ROOT: impacts played on pooled emitters by what an object is made of, boid sounds and
// the layered boid music; and one-shot and self-destructing sounds.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;

public class SoundTests : World
{
    // A material as the scenes give it to their props: ObjectSoundType names only `none` in the code, the scenes
    // held the values themselves; 1 picks ImpactSoundPool.audioEvents[1] ("Impact1" in VVR_ROOT). "Wood" is
    // only this test's name for it.
    const ObjectSoundType Wood = (ObjectSoundType)1;

    static ObjectBase Prop(Transform parent, string name, Vector3 position, ObjectSoundType sound)
    {
        GameObject go = Make(name, parent, position);
        go.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        go.AddComponent<Rigidbody>();
        return Add<ObjectBase>(go, "soundType", sound, "volumeMultiplier", 0.05f);
    }

    // A level with a floor and the given props standing over it; the watch runs every frame from its start.
    Dictionary<string, ObjectBase> PropsOverFloor(System.Action watch, params (string name, Vector3 at, ObjectSoundType sound)[] props)
    {
        var made = new Dictionary<string, ObjectBase>();
        Level("VVR_LVL_BASIC", scene =>
        {
            GameObject floor = Make("Floor", scene.transform, new Vector3(0, -1.5f, 0));
            floor.AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);
            foreach (var p in props) made[p.name] = Prop(scene.transform, p.name, p.at, p.sound);
            if (watch != null) Add<FrameWatch>(scene.gameObject).tick = watch;
        });
        return made;
    }

    static AudioEvent Impact(int type) { return Get<AudioEvent[]>(ImpactSoundPool.instance, "audioEvents")[type]; }

    static List<ImpactSoundEmitter> Sounding()
    {
        var list = new List<ImpactSoundEmitter>();
        foreach (ImpactSoundEmitter e in ImpactSoundPool.instance.GetComponentsInChildren<ImpactSoundEmitter>())
            if (e.GetComponent<GvrAudioSource>().isPlaying) list.Add(e);
        return list;
    }

    // A wooden crate falls 1.5 m to the floor when the level opens: one pooled emitter goes to where it hit and
    // plays the wood impact at 0.7 of the volume of the hit (its speed times the crate's volume multiplier),
    // then goes back to the pool.
    [Fact]
    public void FallingCrateSoundsItsMaterialOnAPooledEmitter()
    {
        Dictionary<string, ObjectBase> props = null;
        float speed = 0f, volume = -1f, hitAt = 0f, freedAt = 0f;
        ImpactSoundEmitter emitter = null;
        props = PropsOverFloor(() =>
        {
            ObjectBase crate = props["Crate"];
            if (emitter != null)
            {
                if (freedAt == 0f && !emitter.gameObject.activeSelf) freedAt = Time.time;
                return;
            }
            speed = Mathf.Max(speed, -crate.rb.velocity.y);
            List<ImpactSoundEmitter> sounding = Sounding();
            if (sounding.Count == 0) return;
            emitter = Assert.Single(sounding);
            volume = Impact(1).randVolume;
            hitAt = Time.time;
        }, ("Crate", new Vector3(0, 0.6f, 2f), Wood));
        StartIn("VVR_LVL_BASIC");
        Assert.NotNull(emitter);
        Assert.Equal(props["Crate"], emitter.GetAttachedObject());
        Assert.Equal(-0.9f, emitter.transform.position.y, 1);
        Assert.Equal(Mathf.Sqrt(2f * 9.81f * 1.5f), speed, 0);
        Assert.Equal(0.7f * 0.05f * speed, volume, 2);
        Assert.True(EngineHost.Until(() => freedAt > 0f, 1f));
        Assert.Equal(0.5f, freedAt - hitAt, 1);
    }

    // A floating crate swung on the leash into a wall (hard enough for full volume): the emitter kept for the held
    // object plays its impact at 1.7 of the hit's volume (1.3 when let go just before it hits) and stays with it;
    // once the next object is let go it goes back to the pool.
    [Theory]
    [InlineData(false, 1.7f)]
    [InlineData(true, 1.3f)]
    public void HeldObjectSoundsOnTheEmitterKeptForIt(bool letGoBeforeTheHit, float factor)
    {
        Dictionary<string, ObjectBase> props = null;
        Level("VVR_LVL_BASIC", scene =>
        {
            GameObject wall = Make("Wall", scene.transform, new Vector3(1.5f, 0, 2f));
            wall.AddComponent<BoxCollider>().size = new Vector3(1f, 3f, 3f);
            props = new Dictionary<string, ObjectBase> { ["Crate"] = Prop(scene.transform, "Crate", new Vector3(0, 0, 2f), Wood),
                ["Ball"] = Prop(scene.transform, "Ball", new Vector3(-1f, 0, 2f), Wood) };
            foreach (ObjectBase p in props.Values)
            {
                p.GetComponent<Rigidbody>().useGravity = false;
                p.volumeMultiplier = 1f;
            }
        });
        StartIn("VVR_LVL_BASIC");
        ObjectBase crate = props["Crate"];
        Grab(crate.gameObject);
        ImpactSoundEmitter kept = ImpactSoundPool.instance.GetGrabbedEmitter();
        Assert.Equal(crate, kept.GetAttachedObject());
        GvrAudioSource keptSource = kept.GetComponent<GvrAudioSource>();
        PointAt(new Vector3(3f, 0, 2f));
        Assert.True(EngineHost.Until(() =>
        {
            if (letGoBeforeTheHit && Manipulator.instance.isGrabbing() && crate.transform.position.x > 0.3f) Click();
            return keptSource.isPlaying;
        }, 3f));
        Assert.Equal(!letGoBeforeTheHit, Manipulator.instance.isGrabbing());
        Assert.Equal(factor, Impact(1).randVolume, 3);
        Assert.Single(Sounding());
        EngineHost.Seconds(1f);
        Assert.True(kept.gameObject.activeSelf);
        if (!letGoBeforeTheHit) Click();
        Grab(props["Ball"].gameObject);
        Click();
        Assert.False(kept.gameObject.activeSelf);
        Assert.Null(kept.GetAttachedObject());
    }

    // What is made of nothing makes no sound; more hits at once than the pool holds get a new emitter.
    [Theory]
    [InlineData(ObjectSoundType.none, 1, 0)]
    [InlineData(Wood, 12, 12)]
    public void ImpactsNeedAMaterialAndGrowThePoolWhenItRunsOut(ObjectSoundType sound, int crates, int sounding)
    {
        var falling = new List<(string, Vector3, ObjectSoundType)>();
        for (int i = 0; i < crates; i++) falling.Add(("Crate" + i, new Vector3(i * 0.5f - 3f, 0f, 4f), sound));
        int most = 0;
        PropsOverFloor(() => most = Mathf.Max(most, Sounding().Count), falling.ToArray());
        StartIn("VVR_LVL_BASIC");
        EngineHost.Seconds(1f);
        Assert.Equal(sounding, most);
        Assert.Equal(System.Math.Max(9, sounding), ImpactSoundPool.instance.GetComponentsInChildren<ImpactSoundEmitter>(true).Length);
    }

    // The player points the controller up at the head, holds the button and pulls the wrist down: the headset
    // comes off and the level below comes back.
    internal static void TakeOff()
    {
        GvrArmModel.Instance.wristRotation = GvrArmModel.Instance.pointerRotation = Quaternion.Euler(-80, 0, 0);
        EngineHost.Frame();
        GvrController.ClickButton = true;
        for (int a = 0; a <= 45; a += 5)
        {
            GvrArmModel.Instance.wristRotation = GvrArmModel.Instance.pointerRotation = Quaternion.Euler(-80 + a, 0, 0);
            EngineHost.Frame();
        }
        GvrController.ClickButton = false;
        EngineHost.Frame();
    }

    // Boids placed in the backstage level (as its swarm is) with a timer that sets them searching: while the
    // level is shown one boid's flying loop plays; once they search, the three music layers start together,
    // only the first heard, and wanted again while fading out they play on; a boid's one-shot goes back to the pool
    // once played; when the player takes the headset off, every boid sound stops.
    [Fact]
    public void BoidSoundsAndMusicStartAndStopWithTheBoids()
    {
        Level(EagerScenes.backstageLevel, scene =>
        {
            GameObject swarm = Make("Swarm", scene.transform, new Vector3(0, 3f, 15f));
            BoidController controller = Add<BoidController>(swarm, "toDeconstruct", new List<VVRConsumable>(), "toConstruct", new List<VVRConsumable>(),
                "spawnCount", 3, "boidList", new List<ObjectBoid>());
            for (int i = 0; i < 3; i++)
            {
                GameObject boid = Make("Boid" + i, swarm.transform, new Vector3(i - 1f, 0, 0));
                boid.AddComponent<SphereCollider>().radius = 0.2f;
                boid.AddComponent<Rigidbody>().useGravity = false;
                controller.boidList.Add(Add<ObjectBoid>(boid, "controller", controller));
            }
            Add<AggroTimer>(swarm, "aggroSwarm", controller, "searchTimer", 3f, "chaseTimer", 1000f, "failsafeTimer", 1000f);
        });
        StartIn(EagerScenes.backstageLevel);
        BoidSoundPool pool = BoidSoundPool.instance;
        List<BoidSoundEmitter> music = pool.musicEmitter;
        AudioLoop[] layers = Get<AudioLoop[]>(pool, "boidMusic");
        BoidSoundEmitter flying = Assert.Single(pool.GetComponentsInChildren<BoidSoundEmitter>(), e => !music.Contains(e));
        Assert.Equal(Get<AudioLoop>(pool, "boidFlying").loop.clip, flying.mAudioSource.clip);
        Assert.True(flying.mAudioSource.isPlaying);
        Assert.Contains(flying.GetAttachedObject(), pool.boidControllers[0].boidList);

        Assert.False(music[0].isPlaying);
        Assert.True(EngineHost.Until(() => music[0].isPlaying, 2f));
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(layers[i].loop.clip, music[i].mAudioSource.clip);
            Assert.True(music[i].mAudioSource.isPlaying);
            Assert.Equal(i == 0 ? layers[0].loop.volume : 0f, music[i].mAudioSource.volume);
        }
        for (int i = 0; i < 3; i++) music[i].StopSound(1f);
        pool.PlayBoidSound(BoidSoundType.music, pool.boidControllers[0].boidList[0]);
        EngineHost.Seconds(1.5f);
        Assert.True(music[0].mAudioSource.isPlaying && music[0].mAudioSource.volume == layers[0].loop.volume);
        var sounding = new HashSet<BoidSoundEmitter>(pool.GetComponentsInChildren<BoidSoundEmitter>());
        pool.PlayBoidSound(BoidSoundType.on, pool.boidControllers[0].boidList[0]);
        BoidSoundEmitter on = Assert.Single(pool.GetComponentsInChildren<BoidSoundEmitter>(), e => !sounding.Contains(e));
        EngineHost.Seconds(Get<AudioEvent>(pool, "boidOn").alwaysPlay[0].clip.length + 0.5f);
        Assert.False(on.gameObject.activeSelf);

        TakeOff();
        Assert.Equal(EagerScenes.hubLevel, ActiveScene);
        EngineHost.Seconds(1f);
        Assert.Empty(pool.GetComponentsInChildren<BoidSoundEmitter>());
    }

    // A pitch-bent one-shot (as the kitchen pops its toasters in) plays its clip at that pitch, so a 1 s clip at
    // pitch 2 lasts half a second, then takes its object away.
    [Fact]
    public void PitchBentSoundRemovesItselfOnceItHasPlayed()
    {
        StartIn("VVR_LVL_BASIC");
        SelfDestructingAudioSource pop = new GameObject().AddComponent<SelfDestructingAudioSource>();
        pop.PlayPitchBendedClip(Clip("Pop", 1f), new Vector3(0, 0, 2f), 0.2f, 2f);
        AudioSource source = pop.GetComponent<AudioSource>();
        Assert.Equal((0.2f, 2f), (source.volume, source.pitch));
        EngineHost.Seconds(0.45f);
        Assert.True(source.isPlaying);
        EngineHost.Seconds(0.1f);
        Assert.True(pop == null);
    }

    // A sound with a choice of clips never picks the same one twice in a row, and the length it reports is that
    // of the longest clip it started.
    [Fact]
    public void RandomClipNeverRepeatsAndTheLongestClipGivesTheLength()
    {
        StartIn("VVR_LVL_BASIC");
        GameObject go = new GameObject("Clatter");
        RootScene.Speaker(go);
        AudioEvent clatter = Add<AudioEvent>(go, "alwaysPlay", new[] { new AudioClipSettings { clip = Clip("Base", 0.3f) } },
            "randomPlay", new[] { new AudioClipSettings { clip = Clip("A", 0.2f) }, new AudioClipSettings { clip = Clip("B", 0.5f) } });
        var lengths = new List<float>();
        for (int i = 0; i < 8; i++) lengths.Add(clatter.Play());
        for (int i = 1; i < 8; i++) Assert.NotEqual(lengths[i - 1], lengths[i]);
        Assert.All(lengths, l => Assert.Contains(l, new[] { 0.3f, 0.5f }));
    }
}
