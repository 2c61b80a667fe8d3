// Dialogue playback (VVRDialogueSource, DialoguePlaybackInstance, NPCDialogueClip and the segments) and the
// characters whose mouths follow the loudness of their voice.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;

// What the talking scenes hold: voices with real sample data, and a Chaz as his scenes build him.
public static class TalkKit
{
    // A clip of a steady tone, so a loudness meter reads about amplitude / sqrt(2) while it plays.
    public static AudioClip Voice(string name, float seconds, float amplitude = 0.5f)
    {
        const int rate = 8000;
        AudioClip clip = AudioClip.Create(name, (int)(seconds * rate), 1, rate, false);
        float[] data = new float[clip.samples];
        for (int i = 0; i < data.Length; i++) data[i] = amplitude * Mathf.Sin(i * 0.3f);
        clip.SetData(data, 0);
        return clip;
    }

    public static NPCDialogueClip Line(string name, float seconds, float pre = 0f, float post = 0f)
    {
        return new NPCDialogueClip { clip = Voice(name, seconds), prePadding = pre, postPadding = post };
    }

    // A speaker with its dialogue source and loudness meter.
    public static VVRDialogueSource Talker(GameObject go)
    {
        RootScene.Speaker(go);
        VVRDialogueSource source = Add<VVRDialogueSource>(go);
        Add<AudioSourceLoudness>(go);
        return source;
    }

    // Chaz: the body (head) on its spring with his voice, the feet under the root positioner, the eye and the mouth.
    public static ChazController Chaz(Transform parent, Vector3 position)
    {
        GameObject chaz = Make("Chaz", parent, position);
        GameObject head = Make("Head", chaz.transform, new Vector3(0, 1f, 0));
        head.AddComponent<Rigidbody>().isKinematic = true;
        head.AddComponent<SphereCollider>().radius = 0.3f;
        head.AddComponent<SpringJoint>();
        VVRDialogueSource voice = Talker(head);
        GameObject root = Make("RootPositioner", chaz.transform);
        root.AddComponent<Rigidbody>().isKinematic = true;
        Transform left = Foot("FootL", root.transform, -0.2f), right = Foot("FootR", root.transform, 0.2f);
        Add<RootPositioner>(root, "pos1", left, "pos2", right);
        GameObject eye = Make("Eye", head.transform, new Vector3(0, 0, 0.3f));
        GameObject pupil = Make("Pupil", eye.transform);
        GameObject mouth = Make("Mouth", head.transform, new Vector3(0, -0.2f, 0.3f));
        Add<ChazTalk>(mouth, "asl", head.GetComponent<AudioSourceLoudness>(), "mouth", mouth.transform);
        GameObject hips = Make("Hips", head.transform);
        hips.AddComponent<Rigidbody>().isKinematic = true;
        HingeJoint leftHip = hips.AddComponent<HingeJoint>(), rightHip = hips.AddComponent<HingeJoint>();
        return Add<ChazController>(chaz, "head", head, "eyeGlowGO", Make("EyeGlow", eye.transform), "rootPositioner", root.GetComponent<RootPositioner>(),
            "chazSpeak", voice, "leftHip", leftHip, "rightHip", rightHip, "chazEye", eye.transform, "chazPupil", pupil.transform,
            "eyeCenter", eye.transform, "mouth", mouth.transform, "eyeColorMat", RootScene.Mat("ChazEye"), "glowColorMat", RootScene.Mat("ChazGlow"),
            "chazCameraRotate", Add<RotateObject>(Make("ChazCamera", head.transform)), "stepCurve", RootScene.Rise(),
            "servoLoop", RootScene.Loop(chaz.transform, "Servo"), "eyeDefault", Color.white);
    }

    static Transform Foot(string name, Transform parent, float x)
    {
        GameObject foot = Make(name, parent, new Vector3(x, 0, 0));
        foot.AddComponent<Rigidbody>().isKinematic = true;
        return foot.transform;
    }
}

// Runs a check every frame, as a scene's own script would.
public class FrameWatch : MonoBehaviour
{
    public System.Action tick;
    void Update() { if (tick != null) tick(); }
}

public class DialogueTests : World
{
    static DialoguePlaybackProgress? Head(VVRDialogueSource s)
    {
        List<DialoguePlaybackInstance> q = s.GetClipQueue();
        return q.Count > 0 ? q[0].playbackProgress : (DialoguePlaybackProgress?)null;
    }

    // The garden vignette: a second after the scene opens Chaz says his line through its padding, his mouth
    // opening only while the sample sounds; ten seconds after it ends he says the next one.
    [Fact]
    public void ChazSaysHisLineThroughItsPaddingWithHisMouthFollowingTheVoice()
    {
        NPCDialogueClip mono = TalkKit.Line("QuickMono", 1.5f, 0.5f, 0.5f), timeToGo = TalkKit.Line("TimeToGo", 1f);
        ChazController chaz = null;
        var phases = new List<(DialoguePlaybackProgress p, float t)>();
        float start = -1f, openWhileSilent = 0f, openWhileSpeaking = 0f, end = -1f;
        Vector3 closed = Vector3.zero;
        Level("VVR_LVL_GARDEN_VIGNETTE", scene =>
        {
            chaz = TalkKit.Chaz(scene.transform, new Vector3(0, 0, 2f));
            Add<GardenVignetteScript>(scene.gameObject, "chazControl", chaz, "chazDialogueSource", chaz.chazSpeak,
                "chazQuickMono", mono, "timeToGo", timeToGo);
            // Watches the voice and the mouth every frame from the scene's activation on.
            closed = chaz.mouth.localScale;
            Add<FrameWatch>(scene.gameObject).tick = () =>
            {
                if (start < 0) start = Time.time;
                DialoguePlaybackProgress? p = Head(chaz.chazSpeak);
                if (p.HasValue && (phases.Count == 0 || phases[phases.Count - 1].p != p.Value)) phases.Add((p.Value, Time.time - start));
                if (phases.Count > 0 && !p.HasValue && end < 0) end = Time.time - start;
                float open = chaz.mouth.localScale.y - closed.y;
                if (chaz.chazSpeak.mAudioSource.isPlaying) openWhileSpeaking = Mathf.Max(openWhileSpeaking, open);
                else if (p == DialoguePlaybackProgress.prePadding) openWhileSilent = Mathf.Max(openWhileSilent, open);
            };
        });
        StartIn("VVR_LVL_GARDEN_VIGNETTE");
        VVRDialogueSource voice = chaz.chazSpeak;
        Assert.True(EngineHost.Until(() => end > 0 && chaz.mouth.localScale == closed, 6f));
        Assert.Equal(new[] { DialoguePlaybackProgress.prePadding, DialoguePlaybackProgress.playingSample, DialoguePlaybackProgress.postPadding },
            phases.ConvertAll(x => x.p));
        // Queued a second in; the sample after its 0.5 s of padding, for its 1.5 s, then 0.5 s of padding.
        Assert.InRange(phases[0].t, 1f, 1.12f);
        Assert.Equal(0.5f, phases[1].t - phases[0].t, 0.04f);
        Assert.Equal(1.5f, phases[2].t - phases[1].t, 0.04f);
        Assert.Equal(0.5f, end - phases[2].t, 0.04f);
        Assert.Equal(0f, openWhileSilent);
        Assert.Equal(closed.y * 0.25f, openWhileSpeaking, 3);
        Assert.True(EngineHost.Until(() => voice.mAudioSource.clip == timeToGo.clip && voice.mAudioSource.isPlaying, 12f));
        Assert.Equal(10f, Time.time - start - end, 0.1f);
    }

    // Each character in its scene, its voice sounding from the scene's start (2 s of a steady tone): what it
    // moves away from rest while the voice is loud goes back to rest once the voice stops.
    [Theory]
    [InlineData("VVR_LVL_JOBKITCHEN", "Butter")]
    [InlineData("VVR_LVL_JOBSUNSET", "Boat")]
    [InlineData("VVR_ARCHIVE_WHALE", "Whale")]
    [InlineData("VVR_LVL_JOBTUMBLEWEED_ONE", "Tumbleweed")]
    [InlineData("VVR_ARCHIVE_HERNANDEZ", "C4")]
    [InlineData("VVR_BACKSTAGE_ELEVATOR", "Elevator")]
    [InlineData("VVR_LVL_RADIO", "Radio")]
    [InlineData("VVR_ARCHIVE_ELIZA", "Eliza")]
    public void CharacterMovesWithItsVoiceAndRestsWhenItStops(string sceneName, string who)
    {
        System.Func<float> away = null;
        GvrAudioSource voice = null;
        Level(sceneName, scene =>
        {
            GameObject go = Make(who, scene.transform, new Vector3(0, 1f, 2f));
            voice = RootScene.Speaker(go);
            voice.clip = TalkKit.Voice(who, 2f);
            voice.playOnAwake = true;
            AudioSourceLoudness asl = Add<AudioSourceLoudness>(go);
            Transform part = Make("Part", go.transform).transform;
            switch (who)
            {
                case "Butter":
                    Add<ButterTalk>(go, "asl", asl, "mouth", Make("Mouth", go.transform), "body", Make("Body", go.transform), "pool", part.gameObject);
                    away = () => part.localScale.x - 1f;
                    break;
                case "Boat":
                    Add<BoatTalk>(go, "asl", asl, "mouth", part);
                    away = () => (part.localEulerAngles.z + 210f) % 360f - 180f;
                    break;
                case "Whale":
                    ParticleSystem speak = part.gameObject.AddComponent<ParticleSystem>();
                    Add<WhaleTalk>(go, "asl", asl, "particles", true, "speakParticles", speak, "secondaryParticles", Make("Secondary", go.transform).AddComponent<ParticleSystem>());
                    away = () => speak.emission.rate.constant;
                    break;
                case "Tumbleweed":
                    Add<TumbleweedTalk>(go, "asl", asl, "mouth", part, "particleSystem", part.gameObject.AddComponent<ParticleSystem>(), "particleEmitThreshold", 1f);
                    away = () => part.localScale.x - 1f;
                    break;
                case "C4":
                    Add<C4Talker>(go, "talkerAudioSource", voice);
                    away = () => Mathf.Abs(go.transform.localScale.y - 1f);
                    break;
                case "Elevator":
                    VVR_Point light = Add<VVR_Point>(go);
                    Add<ElevatorTalker>(go);
                    away = () => light.intensity - 0.7f;
                    break;
                case "Radio":
                    VVR_Point radioLight = Add<VVR_Point>(Make("Light", go.transform), "intensity", 2f);
                    Add<RadioTalker>(go, "sourceMeter", asl, "littleGlow", part, "vvrLight", radioLight);
                    away = () => radioLight.intensity - 0.5f;
                    break;
                case "Eliza":
                    RootScene.Visual(go, "ElizaMouth");
                    Add<ElizaMouth>(go, "Loudness", asl, "LoudnessMultiplier", 2f, "LoudnessCurve", RootScene.Rise());
                    away = () => go.GetComponent<Renderer>().material.GetFloat("_Volume");
                    break;
            }
        });
        StartIn(sceneName);
        float most = 0f;
        Assert.True(EngineHost.Until(() => { most = Mathf.Max(most, away()); return !voice.isPlaying; }, 3f));
        Assert.True(most > 0.1f, who + " moved " + most);
        EngineHost.Seconds(3f);
        Assert.Equal(0f, away(), 2);
    }

    // A speaker in a level, for the lines its scene's manager would play.
    VVRDialogueSource Speaker()
    {
        VVRDialogueSource source = null;
        Level("VVR_LVL_BASIC", scene => source = TalkKit.Talker(Make("Speaker", scene.transform, new Vector3(0, 1f, 2f))));
        StartIn("VVR_LVL_BASIC");
        return source;
    }

    // A 4 s line with 0.5 s of padding each side, cut into some time after it was queued: its Interruptability
    // (the padding's in the padding) decides. A line cut in its first 30 % starts over after the interruption,
    // one cut later goes on where it stopped, past 80 % it is not cut; a cut in the padding leaves the sample
    // whole: the line plays from its start after one in the padding before, and not again after one after it.
    [Theory]
    [InlineData(Interruptability.uninterruptable, 1.5f, -1f)]
    [InlineData(Interruptability.None, 1.5f, -1f)]
    [InlineData(Interruptability.limitedInterruptions, 1.5f, 0f)]
    [InlineData(Interruptability.unlimitedInterruptions, 2.5f, 2f)]
    [InlineData(Interruptability.unlimitedInterruptions, 4f, -1f)]
    [InlineData(Interruptability.uninterruptable, 0.3f, 0f)]
    [InlineData(Interruptability.uninterruptable, 4.75f, float.PositiveInfinity)]
    public void InterruptionFollowsTheLinesInterruptability(Interruptability kind, float cutAt, float resumesAt)
    {
        VVRDialogueSource source = Speaker();
        NPCDialogueClip line = TalkKit.Line("Line", 4f, 0.5f, 0.5f), cut = TalkKit.Line("Cut", 0.5f);
        line.mInterruptability = kind;
        DialoguePlaybackInstance playing = source.PlayClip(line);
        EngineHost.Seconds(cutAt);
        DialoguePlaybackInstance interruption = source.InterruptWithClip(cut);
        Assert.Equal(resumesAt >= 0f, interruption != null);
        if (interruption == null)
        {
            Assert.Single(source.GetClipQueue());
            return;
        }
        Assert.True(EngineHost.Until(() => source.mAudioSource.clip == cut.clip, 0.1f));
        float heard = -1f;
        Assert.True(EngineHost.Until(() =>
        {
            if (heard < 0f && source.mAudioSource.clip == line.clip && source.mAudioSource.isPlaying) heard = source.mAudioSource.time;
            return !source.isPlaying;
        }, 6f));
        Assert.Equal(resumesAt, heard < 0f ? float.PositiveInfinity : heard, 1);
    }

    // A line that takes limited interruptions takes one; an unlimited one takes the next as well.
    [Theory]
    [InlineData(Interruptability.limitedInterruptions, false)]
    [InlineData(Interruptability.unlimitedInterruptions, true)]
    public void SecondInterruptionNeedsUnlimitedInterruptions(Interruptability kind, bool takesSecond)
    {
        VVRDialogueSource source = Speaker();
        NPCDialogueClip line = TalkKit.Line("Line", 4f), cut = TalkKit.Line("Cut", 0.5f);
        line.mInterruptability = kind;
        DialoguePlaybackInstance playing = source.PlayClip(line);
        EngineHost.Seconds(1.5f);
        Assert.NotNull(source.InterruptWithClip(cut));
        Assert.True(EngineHost.Until(() => source.GetClipQueue()[0] == playing && source.mAudioSource.isPlaying, 1f));
        EngineHost.Seconds(0.3f);
        Assert.Equal(takesSecond, source.InterruptWithClip(cut) != null);
    }

    // A line cut into segments at 1, 2 and 3 s: while it plays the current segment steps from each to the
    // next at those times, the last one from 2 s to the end.
    [Fact]
    public void SegmentedLineStepsThroughEverySegment()
    {
        VVRDialogueSource source = Speaker();
        DialogueScriptableObject memo = DialogueScriptableObject.CreateDialogueScriptableObject(new List<float> { 1f, 2f, 3f }, 3f, TalkKit.Voice("Memo", 3f));
        source.PlayClip(memo.dialogueClip);
        var starts = new List<float>();
        Assert.True(EngineHost.Until(() =>
        {
            DialogueSegment seg = source.GetCurrentDialogueSegment();
            if (seg != null && (starts.Count == 0 || starts[starts.Count - 1] != seg.startTime)) starts.Add(seg.startTime);
            return !source.isPlaying;
        }, 4f));
        Assert.Equal(new[] { 0f, 1f, 2f }, starts);
    }

    // A line in two 4 s segments, each cut into: in its first second the line goes back to the segment's start,
    // before its last two seconds it stops where it is, and in those last two the interruption waits for the
    // segment's end.
    [Theory]
    [InlineData(0.5f, true, 0f)]
    [InlineData(1.5f, true, 1.5f)]
    [InlineData(3f, false, 4f)]
    public void SegmentDecidesWhereAnInterruptedLineGoesOn(float cutAt, bool cutsNow, float resumesAt)
    {
        VVRDialogueSource source = Speaker();
        DialogueScriptableObject memo = DialogueScriptableObject.CreateDialogueScriptableObject(new List<float> { 4f, 8f }, 8f, TalkKit.Voice("Memo", 8f));
        memo.dialogueClip.mInterruptability = Interruptability.unlimitedInterruptions;
        NPCDialogueClip cut = TalkKit.Line("Cut", 0.5f);
        source.PlayClip(memo.dialogueClip);
        Assert.True(EngineHost.Until(() => source.mAudioSource.time >= cutAt, cutAt + 0.5f));
        Assert.Equal(cutsNow, source.InterruptWithClip(cut) != null);
        float cutHeardAt = Time.time, heard = -1f;
        Assert.True(EngineHost.Until(() => source.mAudioSource.clip == cut.clip, 2f));
        Assert.Equal(cutsNow ? 0f : 4f - cutAt, Time.time - cutHeardAt, 1);
        Assert.True(EngineHost.Until(() =>
        {
            if (source.mAudioSource.clip == memo.dialogueClip.clip && source.mAudioSource.isPlaying) heard = source.mAudioSource.time;
            return heard >= 0f;
        }, 2f));
        Assert.Equal(resumesAt, heard, 1);
    }

    // Reminders ticked each frame by the scene's manager: the first at 1 s; the count stops while it is said
    // and goes on once it has finished, so the second (due at 2 s) comes 1 s after the first ends.
    [Fact]
    public void HurryUpsWaitForTheReminderBeforeToFinish()
    {
        VVRDialogueSource source = Speaker();
        var hurry = new HurryUpDialogueUnit();
        var ups = new List<HurryUpDialogueUnit.HurryUpDialogue>();
        foreach (float t in new[] { 1f, 2f })
        {
            var up = new HurryUpDialogueUnit.HurryUpDialogue { time = t };
            Set(up, "clip", TalkKit.Line("HurryUp" + t, 1.5f));
            ups.Add(up);
        }
        Set(hurry, "hurryUps", ups);
        float start = Time.time;
        var heard = new List<float>();
        EagerScenes.instance.activeScene.gameObject.AddComponent<FrameWatch>().tick = () =>
        {
            hurry.Tick(Time.deltaTime, source);
            if (source.mAudioSource.isPlaying && source.mAudioSource.time == 0f) heard.Add(Time.time - start);
        };
        EngineHost.Seconds(5f);
        Assert.Equal(2, heard.Count);
        Assert.Equal(1f, heard[0], 0.05f);
        Assert.Equal(3.5f, heard[1], 0.1f);
    }

    // A feedback group hands out its lines in order; once they run out it starts over or keeps the last.
    [Theory]
    [InlineData(FeedbackDialogueGroup.FeedbackExhaustedBehavior.restartList, "a b a b")]
    [InlineData(FeedbackDialogueGroup.FeedbackExhaustedBehavior.stayOnLastLine, "a b b b")]
    public void FeedbackLinesRunOutAsTheGroupSays(FeedbackDialogueGroup.FeedbackExhaustedBehavior behavior, string said)
    {
        var group = new FeedbackDialogueGroup { feedbackDialogue = new List<AudioClip> { TalkKit.Voice("a", 1f), TalkKit.Voice("b", 1f) }, mFeedbackExhaustedBehavior = behavior };
        var names = new List<string>();
        for (int i = 0; i < 4; i++) names.Add(group.FireFeedbackClip().name);
        Assert.Equal(said, string.Join(" ", names));
    }
}
