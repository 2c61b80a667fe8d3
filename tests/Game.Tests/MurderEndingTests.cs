// The murder ending (VVR_ENDING_MURDER): a real-time 52:47 countdown in a dark room, kept in the save across quits,
// whose zero digits can be vacuumed; then the porthole opens, the player goes outside to Chaz's tea party (scones,
// sugar) and the headset comes off.
using System;
using UnityEngine;
using Xunit;
using static SceneKit;

public class MurderEndingTests : BackstageWorld
{
    const string Murder = "VVR_ENDING_MURDER";
    const float FloorY = -1.6f;
    HRMurder murder;
    FakeNestingDoll clock;
    GameObject darkRoom, frontPanel, pupil, countdown, sugar;
    ObjectBase[] scones;
    NPCDialogueClip[] lines;
    TextMesh reboot, text2;

    public MurderEndingTests()
    {
        PersistentDataManager.ReplaceAllSaveData(new VVR_SAVEDATA { hasAdminAccess = true, hasVacuum = true });
        Level(Murder, Build);
    }

    // Quits and launches the game again on the same save, started in the ending.
    void Relaunch()
    {
        NewRun();
        Level(Murder, Build);
        StartIn(Murder);
    }

    static VVRConsumable[] Digits(string name, int count, Transform parent, float x)
    {
        VVRConsumable[] digits = new VVRConsumable[count];
        for (int i = 0; i < count; i++)
        {
            GameObject d = Prop(name + i, parent, new Vector3(x, 0, 0), 0.2f);
            digits[i] = Add<VVRConsumable>(d, "totalVacuumValue", 2f, "unconsumable", true);
        }
        return digits;
    }

    static ObjectTrigger Area(string name, Transform parent, Vector3 pos, float depth)
    {
        ObjectTrigger t = JobKit.Trigger(name, parent, pos, 1f);
        t.GetComponent<BoxCollider>().size = new Vector3(20f, 10f, depth);
        t.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        return t;
    }

    static GvrAudioSource Sound(Transform parent, string name, float seconds = 1f) { return RootScene.Speaker(Make(name, parent), name, seconds); }

    // The dark room around the player with the countdown a little ahead and the porthole's panel; outside, over the
    // floor past the porthole, Chaz with the scones, the sugar and his buddy.
    void Build(EagerScene scene)
    {
        Transform s = scene.transform;
        Props.Floor(s, new Vector3(0, FloorY - 0.5f, 2f), new Vector3(20, 1, 20));
        darkRoom = Make("DarkRoom", s);
        GameObject fakeDarkRoom = Make("FakeDarkRoom", s);
        fakeDarkRoom.SetActive(false);
        frontPanel = Make("FrontPanel", darkRoom.transform, new Vector3(0, 0, 3));
        pupil = Make("Porthole", darkRoom.transform, new Vector3(0, 0, 3.1f));
        GameObject fakeHole = Make("FakeHole", fakeDarkRoom.transform, new Vector3(0, 0, -3));
        reboot = Make("Reboot", s, new Vector3(0, 0.5f, 2)).AddComponent<TextMesh>();
        reboot.text = "REBOOTING ACTIVITUDE CORE";
        text2 = Make("Deadline", s, new Vector3(0, 0.3f, 2)).AddComponent<TextMesh>();
        text2.text = "SHUTDOWN IN";
        RootScene.Visual(text2.gameObject);
        Add<VVRConsumable>(text2.gameObject, "totalVacuumValue", 2f, "unconsumable", true);

        countdown = Make("Countdown", s, new Vector3(0, 0, 0.4f));
        GameObject clockGO = Make("Clock", countdown.transform);
        clock = Add<FakeNestingDoll>(clockGO, "minuteTens", Digits("MinuteTens", 6, clockGO.transform, 0f),
            "minuteOnes", Digits("MinuteOnes", 10, clockGO.transform, 0.4f), "secondTens", Digits("SecondTens", 6, clockGO.transform, 1f),
            "secondOnes", Digits("SecondOnes", 10, clockGO.transform, 1.3f), "colon", Digits("Colon", 1, clockGO.transform, 0.7f)[0]);

        ChazController chaz = JobKit.Chaz(s, new Vector3(0, -1.6f, 7f));
        VVRDialogueSource voice = Talker(Make("ChazVoice", chaz.head.transform));
        lines = Lines("TeaParty", 5);
        GameObject sconePlate = Make("Scones", s, new Vector3(-0.5f, -0.8f, 6f));
        scones = new ObjectBase[2];
        for (int i = 0; i < 2; i++)
        {
            scones[i] = Prop("Scone" + i, sconePlate.transform, new Vector3(0.3f * i, 0, 0), 0.15f, true).AddComponent<ObjectBase>();
            scones[i].ungrabbable = true;
        }
        sugar = Prop("Sugar", s, new Vector3(0.5f, -0.8f, 6f), 0.1f, true);
        ObjectBase sugarCube = sugar.AddComponent<ObjectBase>();
        sugarCube.ungrabbable = true;
        ObjectBase buddy = Prop("Buddy", s, new Vector3(1.5f, -0.8f, 6f), 0.3f, true).AddComponent<ObjectBase>();
        ElizaEnvironmentProperties outsideLook = Add<ElizaEnvironmentProperties>(Make("OutsideLook", s));
        GameObject envGO = Make("Environment", s);
        GVR.Gfx.EnvironmentProperties main = Add<GVR.Gfx.EnvironmentProperties>(envGO);
        scene.mEnvironmentProperties = main;
        murder = Add<HRMurder>(scene.gameObject, "holeOpen", RootScene.Rise(), "holeClose", RootScene.Rise(), "chazDialogue", voice, "chazController", chaz,
            "darkRoom", darkRoom, "pupil", pupil, "frontPanel", frontPanel, "fakeDarkRoom", fakeDarkRoom, "fakeHole", fakeHole,
            "startupSound", Sound(s, "Startup"), "pupilOpenSound", Sound(s, "PupilOpen"), "rebootSound", Sound(s, "Reboot"), "textSequence1", reboot, "textSequence2", text2,
            "countdownText", countdown, "teaTrigger", Area("TeaTrigger", s, new Vector3(0, 0, 7f), 6f), "chazSource", voice,
            "sugar", sugarCube, "scone", sconePlate, "buddy", buddy,
            "envSwitcher", Add<ElevatorEnvironments>(envGO, "environments", new[] { outsideLook }, "mainEnvironment", main), "toSwitch", outsideLook,
            "outsideTrigger", Area("OutsideTrigger", s, new Vector3(0, 0, 6f), 8f), "outsideMusic", Sound(s, "OutsideMusic", 10f),
            "endDialogue", lines);
    }

    // The digits the clock shows, as a string like the murder scene's "0:mm:ss".
    string Shown()
    {
        string d(VVRConsumable[] a) { for (int i = 0; i < a.Length; i++) if (a[i].gameObject.activeInHierarchy) return i.ToString(); return "_"; }
        return "0:" + d(clock.minuteTens) + d(clock.minuteOnes) + ":" + d(clock.secondTens) + d(clock.secondOnes);
    }

    static TimeSpan Left() { return PersistentDataManager.GetGetEndGameTimerStart() - DateTime.Now; }

    // The player goes out through the porthole and up to Chaz's table (two teleports).
    void GoOutToTheTable()
    {
        HRTests.TeleportAhead();
        Assert.Equal(HRMurderState.outside, Get<HRMurderState>(murder, "currentState"));
        Assert.False(darkRoom.activeSelf);
        HRTests.TeleportAhead();
    }

    // First visit: the reboot text types out, then the countdown shows 52:47 to go, saved. The player quits and comes
    // back after the deadline (the saved deadline moved back by the time away): no reboot text, the clock has run
    // out and the porthole opens. Outside at the table, Chaz offers scones (one taken: his scone line), then the
    // sugar; taking it ends the ending: the headset comes off onto the admin scenes below.
    [Fact]
    public void CountdownKeepsRealTimeAcrossQuitsThenThePortholeOpensOnTheTeaParty()
    {
        StartIn(Murder);
        Assert.False(countdown.activeSelf);
        Assert.True(EngineHost.Until(() => countdown.activeSelf, 20f));
        EngineHost.Frame();
        Assert.StartsWith("0:52:4", Shown());
        Assert.Equal(murder.timeString, Shown());
        Assert.InRange(Left().TotalSeconds, 52 * 60 + 40, 52 * 60 + 47);

        PersistentDataManager.OverwriteEndGameTimerStart(PersistentDataManager.GetGetEndGameTimerStart() - new TimeSpan(0, 52, 48));
        Relaunch();
        Assert.True(EngineHost.Until(() => !frontPanel.activeSelf, 5f));
        Assert.False(reboot.gameObject.activeSelf);
        Assert.Equal("0:00:00", murder.timeString);
        Assert.True(EngineHost.Until(() => pupil.transform.localScale == new Vector3(18, 18, 1), 6f));

        GoOutToTheTable();
        VVRDialogueSource chaz = Get<VVRDialogueSource>(murder, "chazDialogue");
        Assert.True(EngineHost.Until(() => Saying(chaz) == "TeaParty1", 3f));
        Assert.True(EngineHost.Until(() => !scones[0].ungrabbable, 5f));
        EngineHost.Seconds(1f);
        Grab(scones[0].gameObject);
        Assert.True(EngineHost.Until(() => Saying(chaz) == "TeaParty2", 5f));
        Assert.True(EngineHost.Until(() => !sugar.GetComponent<ObjectBase>().ungrabbable, 10f));
        Click();
        Assert.False(Manipulator.instance.isGrabbing());
        Aim(sugar);
        Click();
        Assert.True(EngineHost.Until(() => ActiveScene != Murder, 3f));
        Assert.True(murder.murderSceneComplete);
        Assert.StartsWith("VVR_UNDERHUB_", ActiveScene);
    }

    // Back with under ten minutes to go, the countdown carries on from the saved deadline at once (no reboot text).
    // Only its leading zero can be vacuumed: it vanishes, and the time left is the same.
    [Fact]
    public void OnlyTheClocksLeadingZeroCanBeVacuumedAway()
    {
        PersistentDataManager.OverwriteEndGameTimerStart(DateTime.Now.AddMinutes(9).AddSeconds(30));
        StartIn(Murder);
        EngineHost.Frame();
        Assert.True(countdown.activeSelf);
        Assert.StartsWith("0:09:", Shown());
        Assert.False(clock.minuteTens[0].unconsumable);
        Assert.True(clock.minuteOnes[9].unconsumable);
        DateTime deadline = murder.timeToEnd;

        SwitchToVacuum();
        Assert.True(SuckAt(clock.minuteTens[0].transform.position, () => clock.minuteTens[0].currentVacuumValueCapped == 0f));
        EngineHost.Frame();
        Assert.StartsWith("0:_9:", Shown());
        Assert.Equal(deadline, murder.timeToEnd);
        Assert.StartsWith("0:09:", murder.timeString);
    }

    // At the tea party a player who takes nothing gets no scone line, and after the sugar has waited its 13 seconds
    // the headset comes off anyway.
    [Fact]
    public void TeaPartyEndsWithoutTheSconeLineWhenNothingIsTaken()
    {
        PersistentDataManager.OverwriteEndGameTimerStart(DateTime.Now.AddSeconds(-1));
        StartIn(Murder);
        Assert.True(EngineHost.Until(() => pupil.transform.localScale == new Vector3(18, 18, 1), 10f));
        GoOutToTheTable();
        VVRDialogueSource chaz = Get<VVRDialogueSource>(murder, "chazDialogue");
        bool sconeLine = false;
        Assert.True(EngineHost.Until(() => (sconeLine |= Saying(chaz) == "TeaParty2") || !sugar.GetComponent<ObjectBase>().ungrabbable, 20f));
        float offered = Time.time;
        Assert.True(EngineHost.Until(() => ActiveScene != Murder, 20f));
        Assert.False(sconeLine);
        Assert.InRange(Time.time - offered, 13f, 14.5f);
    }

    // The nesting dolls (props of no known level, stood in the basic level): the player vacuums the outer doll and
    // the next one, hidden until then, comes in as it goes (the slow kind once half is gone, the fast kind at once,
    // growing to full size by the time a third is gone); once the outer is eaten the next is the one to vacuum and
    // the chime sounds.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void NextNestingDollGrowsInAsTheOuterIsVacuumed(bool fast)
    {
        GameObject[] dolls = new GameObject[3];
        GvrAudioSource chime = null;
        Level(Props.Basic, scene =>
        {
            GameObject set = Make("Dolls", scene.transform, new Vector3(0, 0, 0.4f));
            for (int i = 0; i < 3; i++)
            {
                dolls[i] = Prop("Doll" + i, set.transform, Vector3.zero, 0.2f - 0.05f * i);
                dolls[i].transform.localScale = Vector3.one * (1f - 0.25f * i);
                Add<VVRConsumable>(dolls[i], "totalVacuumValue", 40f);
            }
            chime = RootScene.Speaker(Make("Chime", set.transform), "Chime", 0.5f);
            if (fast) Add<NestingDollFast>(set, "dollList", new System.Collections.Generic.List<GameObject>(dolls), "eatChime", chime);
            else Add<NestingDoll>(set, "dollList", new System.Collections.Generic.List<GameObject>(dolls), "eatChime", chime);
        });
        StartIn(Props.Basic);
        VVRConsumable outer = dolls[0].GetComponent<VVRConsumable>(), next = dolls[1].GetComponent<VVRConsumable>();
        Assert.True(next.unconsumable == !fast);
        Assert.False(dolls[1].activeSelf);

        // What the player sees of the next doll each frame while the outer one goes: its share left, the next shown, its size.
        var seen = new System.Collections.Generic.List<(float left, bool shown, float size)>();
        SwitchToVacuum();
        Assert.True(SuckAt(dolls[0].transform.position, () =>
        {
            seen.Add((outer.currentVacuumValueCapped / outer.totalVacuumValue, dolls[1].activeSelf, dolls[1].transform.localScale.x / 0.75f));
            return dolls[0] == null;
        }));
        if (fast)
        {
            // Shown as soon as eating starts, growing from nothing to full size over the first third eaten.
            Assert.All(seen.FindAll(f => f.left < 0.96f), f => Assert.True(f.shown));
            Assert.Contains(seen, f => f.size > 0.05f && f.size < 0.5f && f.left > 0.8f);
            Assert.All(seen.FindAll(f => f.left < 0.63f), f => Assert.Equal(1f, f.size, 3));
        }
        else
        {
            // Hidden until half is eaten, then in at once and full size.
            Assert.All(seen.FindAll(f => f.left > 0.5f), f => Assert.False(f.shown));
            Assert.All(seen.FindAll(f => f.left < 0.44f), f => Assert.Equal(1f, f.size, 3));
        }
        EngineHost.Frames(2);
        Assert.True(chime.isPlaying);
        Assert.False(next.unconsumable);
        Assert.Equal(0.75f, dolls[1].transform.localScale.x, 3);
    }

    // Vacuuming the dolls one after another down to the last one and that one too: the set ends empty and the chime,
    // heard for each doll, does not go on sounding higher and higher afterwards.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LastNestingDollCanBeVacuumedToo(bool fast)
    {
        GameObject[] dolls = new GameObject[2];
        GvrAudioSource chime = null;
        Level(Props.Basic, scene =>
        {
            GameObject set = Make("Dolls", scene.transform, new Vector3(0, 0, 0.4f));
            for (int i = 0; i < 2; i++)
            {
                dolls[i] = Prop("Doll" + i, set.transform, Vector3.zero, 0.2f - 0.05f * i);
                Add<VVRConsumable>(dolls[i], "totalVacuumValue", 10f);
            }
            chime = RootScene.Speaker(Make("Chime", set.transform), "Chime", 0.5f);
            if (fast) Add<NestingDollFast>(set, "dollList", new System.Collections.Generic.List<GameObject>(dolls), "eatChime", chime);
            else Add<NestingDoll>(set, "dollList", new System.Collections.Generic.List<GameObject>(dolls), "eatChime", chime);
        });
        StartIn(Props.Basic);
        SwitchToVacuum();
        foreach (GameObject doll in dolls)
        {
            GameObject d = doll;
            Assert.True(SuckAt(d.transform.position, () => d == null));
        }
        EngineHost.Frames(2);
        float pitch = chime.pitch;
        EngineHost.Seconds(1f);
        Assert.Equal(pitch, chime.pitch);
        Assert.Empty(fast ? GameObject.Find("Dolls").GetComponent<NestingDollFast>().dollList : GameObject.Find("Dolls").GetComponent<NestingDoll>().dollList);
    }
}
