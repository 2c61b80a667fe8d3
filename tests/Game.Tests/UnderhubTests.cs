/*
 * Tests the Underhub scenes. Each test declares a scene with Level, builds its objects by hand,
 * and starts there with StartIn. It then drives the engine with EngineHost.Frame or
 * EngineHost.Seconds, using fake controller input or scene switches, and reads the results back
 * from components. The constructor replaces the save data first, so every test starts from a fresh
 * VVR_SAVEDATA where only hasAdminAccess is set.
 */
using System;
using System.Globalization;
using UnityEngine;
using Xunit;
using static SceneKit;

public class UnderhubTests : World
{
    public UnderhubTests()
    {
        // xUnit makes a new instance for each test, so this reset runs before every test and keeps
        // saves from one test out of the next.
        PersistentDataManager.ReplaceAllSaveData(new VVR_SAVEDATA { hasAdminAccess = true });
    }

    /// <summary>
    /// Returns the TextMesh rather than the GameObject, so callers can pass it straight in as a
    /// field value and later read its text.
    /// </summary>
    static TextMesh Text(string name, Transform parent) { return Make(name, parent).AddComponent<TextMesh>(); }

    // The fake phone's clock shows the real time and date as the phone would.
    [Fact]
    public void FakeDroidClockShowsTheTimeAndDate()
    {
        // Declared outside the builder lambda, which fills them in, so the assertions can read
        // them after StartIn.
        TextMesh clock = null, date = null;
        Level("VVR_UNDERHUB_03_FAKEDROID", scene =>
        {
            clock = Text("Clock", scene.transform);
            date = Text("Date", scene.transform);
            Add<DroidClockBehavior>(Make("Phone", scene.transform), "clock", clock, "date", date);
        });
        StartIn("VVR_UNDERHUB_03_FAKEDROID");
        // The expected strings come from this value. For example, at 14:05 on Tuesday 5 March,
        // "h:mm" gives "2:05" and the date line is "TUESDAY, MARCH 05", because "dd" pads the day
        // to two digits.
        DateTime now = DateTime.Now;
        EngineHost.Frame();
        Assert.Equal(now.ToString("h:mm", CultureInfo.InvariantCulture), clock.text);
        Assert.Equal(now.DayOfWeek.ToString().ToUpperInvariant() + ", " + CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(now.Month).ToUpperInvariant() + " " + now.ToString("dd"), date.text);
    }

    // The fake debug screen mirrors the controller: buttons, touch position and pointing.
    [Fact]
    public void FakeDebugMirrorsTheController()
    {
        FakeDebug screen = null;
        Level("VVR_UNDERHUB_04_FAKEDEBUG", scene =>
        {
            Transform t = scene.transform;
            screen = Add<FakeDebug>(Make("FakeDebug", t), "gyroX", Text("GyroX", t), "gyroY", Text("GyroY", t), "gyroZ", Text("GyroZ", t),
                "accelX", Text("AccelX", t), "accelY", Text("AccelY", t), "accelZ", Text("AccelZ", t),
                "gX", Make("GX", t), "gY", Make("GY", t), "gZ", Make("GZ", t), "accelController", Make("AccelController", t),
                "app", Text("App", t), "click", Text("ClickText", t), "touch", Text("Touch", t), "touchX", Text("TouchX", t), "touchY", Text("TouchY", t),
                "touchController", Make("TouchController", t), "headset", Make("HeadsetModel", t),
                "headsetX", Text("HeadsetX", t), "headsetY", Text("HeadsetY", t), "headsetZ", Text("HeadsetZ", t));
        });
        StartIn("VVR_UNDERHUB_04_FAKEDEBUG");
        // Only the app button is pressed, so the screen should show "1" for app and "0" for click.
        GvrController.AppButton = true;
        // The touch flags and acceleration set here are read on the next EngineHost.Frame. The
        // expected pad and accel positions below are the values FakeDebug maps them to.
        GvrController.TouchPos = new Vector2(0.75f, 0.25f);
        GvrController.IsTouching = true;
        GvrController.Accel = new Vector3(0, 9.8f + 4f, 0);
        EngineHost.Frame();
        Assert.Equal("1", Get<TextMesh>(screen, "app").text);
        Assert.Equal("0", Get<TextMesh>(screen, "click").text);
        Assert.Equal("1", Get<TextMesh>(screen, "touch").text);
        // Get reads the screen's fields by name, so these asserts see the same objects that were
        // wired in the builder.
        Vector3 pad = Get<GameObject>(screen, "touchController").transform.localPosition;
        Assert.Equal(0.5f, pad.x, 4);
        Assert.Equal(0.5f, pad.y, 4);
        Assert.Equal(0.2f, Get<GameObject>(screen, "accelController").transform.localPosition.y, 4);
    }

    // Props knocked about in the credits room ease back to where the room had them when it is entered again,
    // and a fixed joint that broke off is put back.
    [Fact]
    public void CreditsRoomPutsItsPropsBack()
    {
        Rigidbody chair = null, lamp = null;
        Level("VVR_UNDERHUB_06_TENDEROFFICE_CREDITS", scene =>
        {
            Transform t = scene.transform;
            // Gravity is off on both bodies, so only the test's own moves change their poses.
            chair = Make("Chair", t, new Vector3(1, 0, 2)).AddComponent<Rigidbody>();
            chair.useGravity = false;
            lamp = Make("Lamp", t, new Vector3(-1, 0, 2)).AddComponent<Rigidbody>();
            lamp.useGravity = false;
            // The lamp's joint gets a distinct break force so the last assert can tell that a
            // joint with the same setting was rebuilt.
            lamp.gameObject.AddComponent<FixedJoint>().breakForce = 20f;
            // The credits component is handed a working stylus through mStylus; the stylus object
            // is not in the list of bodies to reset.
            GameObject pen = Make("Stylus", t, new Vector3(0, 0, 1));
            pen.AddComponent<BoxCollider>();
            pen.AddComponent<Rigidbody>().isKinematic = true;
            pen.AddComponent<FixedJoint>();
            FreedrawSfx sfx = Add<FreedrawSfx>(pen);
            FreeDrawStylus stylus = Add<FreeDrawStylus>(pen, "mCursor", Make("Cursor", t).transform, "sfxModule", sfx);
            // The arrays run in parallel: index 0 is the chair and index 1 the lamp. The found
            // arrays are sized to match, and the reset takes 1 s along the given curve.
            Add<VVR_Underhub_06_TenderOffice_Credits>(scene.gameObject, "Rigidbodies", new[] { chair, lamp },
                "InitialObjectPositions", new[] { chair.position, lamp.position }, "InitialObjectRotations", new[] { Quaternion.identity, Quaternion.identity },
                "FixedJointTransforms", new[] { lamp.transform }, "foundObjectPositions", new Vector3[2], "foundObjectRotations", new Quaternion[2],
                "ResetObjectCurve", RootScene.Rise(), "ResetObjectDuration", 1f, "mStylus", stylus);
        });
        StartIn("VVR_UNDERHUB_06_TENDEROFFICE_CREDITS");
        EngineHost.Seconds(1.5f);
        // Knocks the chair to (4, 1, 6) and turns it 90°. Destroying the lamp's joint stands for
        // it breaking.
        chair.transform.position = new Vector3(4, 1, 6);
        chair.transform.rotation = Quaternion.Euler(0, 90, 0);
        UnityEngine.Object.DestroyImmediate(lamp.GetComponent<FixedJoint>());
        // Switching the active scene away and back counts as entering the credits room again.
        EagerScenes.instance.SetActiveScene(EagerScenes.StringToScene("VVR_UNDERHUB_03_FAKEDROID"));
        EagerScenes.instance.SetActiveScene(EagerScenes.StringToScene("VVR_UNDERHUB_06_TENDEROFFICE_CREDITS"));
        // Half a second into the 1 s reset the chair is kinematic while it eases back.
        EngineHost.Seconds(0.5f);
        Assert.True(chair.isKinematic);
        // After 1.5 s in all, the reset is done: the chair is back at (1, 0, 2) with no rotation,
        // and physics is handed back to it.
        EngineHost.Seconds(1f);
        Assert.Equal(new Vector3(1, 0, 2), chair.position);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, chair.rotation), 2);
        Assert.False(chair.isKinematic);
        Assert.Equal(20f, lamp.GetComponent<FixedJoint>().breakForce);
    }

    // A fixed joint that broke off is put back between the same two bodies: the lamp hangs on its desk again.
    [Fact]
    public void CreditsRoomJoinsABrokenJointToItsPartnerAgain()
    {
        Rigidbody desk = null, lamp = null;
        Level("VVR_UNDERHUB_06_TENDEROFFICE_CREDITS", scene =>
        {
            Transform t = scene.transform;
            desk = Make("Desk", t, new Vector3(1, 0, 2)).AddComponent<Rigidbody>();
            // The desk is kinematic, so the rejoined lamp stays put when it is hooked back onto
            // it.
            desk.isKinematic = true;
            lamp = Make("Lamp", t, new Vector3(1, 1, 2)).AddComponent<Rigidbody>();
            lamp.useGravity = false;
            lamp.gameObject.AddComponent<FixedJoint>().connectedBody = desk;
            GameObject pen = Make("Stylus", t, new Vector3(0, 0, 1));
            pen.AddComponent<BoxCollider>();
            pen.AddComponent<Rigidbody>().isKinematic = true;
            FreeDrawStylus stylus = Add<FreeDrawStylus>(pen, "mCursor", Make("Cursor", t).transform, "sfxModule", Add<FreedrawSfx>(pen));
            Add<VVR_Underhub_06_TenderOffice_Credits>(scene.gameObject, "Rigidbodies", new[] { lamp }, "InitialObjectPositions", new[] { lamp.position },
                "InitialObjectRotations", new[] { Quaternion.identity }, "FixedJointTransforms", new[] { lamp.transform },
                "foundObjectPositions", new Vector3[1], "foundObjectRotations", new Quaternion[1],
                "ResetObjectCurve", RootScene.Rise(), "ResetObjectDuration", 1f, "mStylus", stylus);
        });
        StartIn("VVR_UNDERHUB_06_TENDEROFFICE_CREDITS");
        EngineHost.Seconds(1.5f);
        UnityEngine.Object.DestroyImmediate(lamp.GetComponent<FixedJoint>());
        EagerScenes.instance.SetActiveScene(EagerScenes.StringToScene("VVR_UNDERHUB_03_FAKEDROID"));
        EagerScenes.instance.SetActiveScene(EagerScenes.StringToScene("VVR_UNDERHUB_06_TENDEROFFICE_CREDITS"));
        // 1.5 s covers the 1 s reset. Assert.Same checks that the new joint is tied to that same
        // desk body instance.
        EngineHost.Seconds(1.5f);
        Assert.Same(desk, lamp.GetComponent<FixedJoint>().connectedBody);
    }
}
