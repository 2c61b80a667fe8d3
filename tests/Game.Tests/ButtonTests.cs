using UnityEngine;
using Xunit;
using static SceneKit;

public class ButtonTests : World
{
    // The controller twisted about its own forward axis (clockwise for a positive angle, as the player sees it).
    static void Twist(float clockwiseDegrees)
    {
        GvrController.Orientation = GvrController.Orientation * Quaternion.AngleAxis(-clockwiseDegrees, Vector3.forward);
        EngineHost.Frames(3);
    }

    // A click on a button fires its listeners once, however long the click is held; in a toggle group a click turns
    // one toggle on and the others off, and clicking the one that is on leaves it on.
    [Fact]
    public void ClickFiresTheButtonOnceAndTheGroupKeepsOneToggleOn()
    {
        ObjectButton bell = null;
        ObjectToggle[] toggles = new ObjectToggle[3];
        ObjectToggleGroup group = null;
        Level(Props.Basic, scene =>
        {
            bell = RootScene.Button("Bell", scene.transform, new Vector3(0, 0, 2f));
            for (int i = 0; i < 3; i++)
            {
                toggles[i] = RootScene.Toggle("Toggle" + i, scene.transform);
                toggles[i].transform.localPosition = new Vector3(i - 1f, -1f, 2f);
            }
            group = Add<ObjectToggleGroup>(scene.gameObject, "groupToggles", toggles);
        });
        StartIn(Props.Basic);
        int rings = 0;
        bell.onClickEvent.AddListener(() => rings++);

        Aim(bell.gameObject);
        Assert.Equal(Manipulator.grabbableStatus.button, Manipulator.instance.currentGrabbableStatus);
        GvrController.ClickButton = true;
        EngineHost.Frame();
        Assert.True(bell.hasBeenPressed);
        Assert.True(Manipulator.instance.buttonPressSFX.GetComponent<GvrAudioSource>().isPlaying);
        EngineHost.Seconds(1f);
        GvrController.ClickButton = false;
        EngineHost.Frame();
        Assert.Equal(1, rings);
        Assert.False(bell.hasBeenPressed);
        Assert.False(Manipulator.instance.isGrabbing());
        Click();
        Assert.Equal(2, rings);

        Press(toggles[0]);
        Press(toggles[2]);
        Assert.Same(toggles[2], group.currentToggled);
        Assert.Equal(new[] { false, false, true }, System.Array.ConvertAll(toggles, t => t.toggleState));
        Press(toggles[2]);
        Assert.Equal(new[] { false, false, true }, System.Array.ConvertAll(toggles, t => t.toggleState));
    }

    // A rotary switch over a 90-degree arc with three options: each clockwise wrist twist of a bit more than the 45
    // degrees between options (while held) reports the next option, lights its label and turns the handle's spring
    // to that label; past the last option it stays put. Given an option in the scene, it starts on that one.
    [Theory]
    [InlineData(-1)]
    [InlineData(1)]
    public void RotarySwitchReportsTheOptionTwistedTo(int given)
    {
        EnumSwitchObject knob = null;
        Transform panel = null;
        Level(Props.Basic, scene =>
        {
            panel = Make("SwitchPanel", scene.transform, new Vector3(0, 0, 2f)).transform;
            TextMesh prototype = Make("LabelPrototype", panel).AddComponent<TextMesh>();
            GameObject handle = Props.Box("Handle", panel, Vector3.zero, 0.3f);
            HingeJoint hinge = handle.AddComponent<HingeJoint>();
            hinge.axis = Vector3.forward;
            hinge.useSpring = true;
            knob = Add<EnumSwitchObject>(handle, "startAngle", 45f, "endAngle", 135f, "options", new[] { "A", "B", "C" },
                "labelPrototype", prototype, "switchJoint", hinge, "currentIndex", given);
        });
        StartIn(Props.Basic);
        int changes = 0;
        knob.onSelectionChanged += () => changes++;
        int start = Mathf.Max(given, 0);
        Assert.Equal(start, knob.currentIndex);
        Assert.Equal(Color.red, panel.Find("Option " + start + ": " + "ABC"[start]).GetComponent<TextMesh>().color);
        Assert.Equal(45f - 45f * start, knob.GetComponent<HingeJoint>().spring.targetPosition, 3);
        Grab(knob.gameObject);
        float[] handleAt = { 0f, -45f };
        for (int step = start + 1; step <= 3; step++)
        {
            Twist(50f);
            int expected = Mathf.Min(step, 2);
            Assert.Equal(expected, knob.currentIndex);
            Assert.Equal(Color.red, panel.Find("Option " + expected + ": " + "ABC"[expected]).GetComponent<TextMesh>().color);
            if (step <= 2) Assert.Equal(handleAt[step - 1], knob.GetComponent<HingeJoint>().spring.targetPosition, 3);
        }
        Assert.Equal(2 - start, changes);
        Assert.Equal(Color.white, panel.Find("Option 0: A").GetComponent<TextMesh>().color);
    }

    // A vertical power lever: pulling up from idle turns it on; a pull down moves it one notch (to idle) and, held on
    // past the half-second pause between notches, the next (to off).
    [Fact]
    public void PowerLeverMovesOneNotchPerPull()
    {
        ObjectPowerSwitch lever = null;
        Level(Props.Basic, scene =>
        {
            GameObject go = Props.Box("Lever", scene.transform, new Vector3(0, 0, 2f), 0.3f);
            HingeJoint hinge = go.AddComponent<HingeJoint>();
            hinge.useSpring = true;
            RootScene.Speaker(go, "Clunk", 0.2f);
            lever = go.AddComponent<ObjectPowerSwitch>();
        });
        StartIn(Props.Basic);
        Assert.Equal(ObjectPowerSwitch.leverState.idle, lever.currentLeverState);
        Grab(lever.gameObject);
        Props.Turn(new Vector3(0, 3f, 2f), 20);
        Assert.Equal(ObjectPowerSwitch.leverState.on, lever.currentLeverState);
        Assert.Equal(-90f, lever.hinge.spring.targetPosition);
        Props.Turn(new Vector3(0, -3f, 2f), 20);
        Assert.Equal(ObjectPowerSwitch.leverState.idle, lever.currentLeverState);
        Assert.Equal(0f, lever.hinge.spring.targetPosition);
        EngineHost.Seconds(0.5f);
        Assert.Equal(ObjectPowerSwitch.leverState.off, lever.currentLeverState);
        Assert.Equal(90f, lever.hinge.spring.targetPosition);
    }

    // A dial with settings every 45 degrees, held locked at its setting: pulling its knob round breaks the lock;
    // let go past halfway to the next setting it springs on to that setting, short of halfway back to its own, and
    // locks there.
    [Theory]
    [InlineData(60f, 30f, 1)]
    [InlineData(15f, 6f, 0)]
    public void DialSpringsToTheNearestSettingAndLocks(float pulledToward, float letGoPast, int setting)
    {
        DialController dial = null;
        GameObject knob = null;
        Level(Props.Basic, scene =>
        {
            GameObject body = Make("Dial", Make("DialMount", scene.transform, new Vector3(0, 0, 2f)).transform);
            Rigidbody rb = body.AddComponent<Rigidbody>();
            rb.useGravity = false;
            rb.mass = 10f;
            rb.angularDrag = 1f;
            knob = Make("Knob", body.transform, new Vector3(0.3f, 0, 0));
            knob.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            HingeJoint hinge = body.AddComponent<HingeJoint>();
            hinge.axis = Vector3.forward;
            hinge.useSpring = true;
            hinge.useLimits = true;
            body.AddComponent<ObjectBase>();
            dial = Add<DialController>(body, "numSettings", 3, "angleIncrement", 45f);
        });
        StartIn(Props.Basic);
        Assert.NotNull(dial.GetComponent<FixedJoint>());
        PointAt(knob.transform.position);
        Assert.True(EngineHost.Until(() => Manipulator.instance.currentGrabbableStatus == Manipulator.grabbableStatus.grabbable, 2f));
        Click();
        HingeJoint hj = dial.GetComponent<HingeJoint>();
        System.Action<float, float> pull = (toward, past) =>
        {
            float a = toward * Mathf.Deg2Rad;
            PointAt(new Vector3(0.3f * Mathf.Cos(a), 0.3f * Mathf.Sin(a), 2f));
            GvrController.Gyro = new Vector3(3f, 0, 0);
            Assert.True(EngineHost.Until(() => hj.angle > past, 5f));
        };
        pull(60f, 5f);
        Assert.Null(dial.GetComponent<FixedJoint>());
        pull(pulledToward, letGoPast);
        GvrController.Gyro = Vector3.zero;
        Click();
        Assert.True(EngineHost.Until(() => dial.GetComponent<FixedJoint>() != null, 10f));
        Assert.Equal(setting * 45f, hj.angle, 0);
        Assert.Equal(setting * 45f, hj.spring.targetPosition);
    }
}
