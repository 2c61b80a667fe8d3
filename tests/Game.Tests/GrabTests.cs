using UnityEngine;
using Xunit;
using static SceneKit;

// The test level for grabbing, the vacuum and buttons: a floor the player can teleport onto and objects built as
// the level's scene holds them.
public static class Props
{
    public const string Basic = "VVR_LVL_BASIC";

    public static GameObject Floor(Transform parent, Vector3 center, Vector3 size)
    {
        GameObject floor = Make("Floor", parent, center);
        floor.AddComponent<BoxCollider>().size = size;
        floor.layer = LayerMask.NameToLayer("Teleport");
        return floor;
    }

    public static GameObject Box(string name, Transform parent, Vector3 position, float size = 0.4f)
    {
        GameObject go = Make(name, parent, position);
        RootScene.Visual(go);
        go.AddComponent<BoxCollider>().size = Vector3.one * size;
        // The stand-in has no contact solver, so a prop rests by floating.
        go.AddComponent<Rigidbody>().useGravity = false;
        return go;
    }

    public static bool CursorShows(Color c)
    {
        Color shown = CursorReticle.instance.stateRenderer.material.GetColor("_Color");
        return Mathf.Abs(shown.r - c.r) + Mathf.Abs(shown.g - c.g) + Mathf.Abs(shown.b - c.b) < 0.05f;
    }

    // The controller turned to point at a world point, as a wrist turn reports it (the gyro shows the turn).
    public static void Turn(Vector3 worldPoint, int frames = 30)
    {
        Transform player = EagerMaster.instance.player.transform;
        Quaternion q = Quaternion.Inverse(player.rotation) * Quaternion.LookRotation(worldPoint - EagerMaster.instance.mainCamera.transform.position);
        GvrController.Orientation = q;
        GvrArmModel.Instance.pointerRotation = q;
        GvrArmModel.Instance.wristRotation = q;
        GvrController.Gyro = new Vector3(3f, 0, 0);
        EngineHost.Frames(frames);
        GvrController.Gyro = Vector3.zero;
    }
}

public class GrabTests : World
{
    static GameObject Crate(Transform parent, Vector3 position)
    {
        GameObject crate = Props.Box("Crate", parent, position);
        crate.AddComponent<ObjectBase>();
        return crate;
    }

    // The cursor turns the grab colour over the crate; a click holds it on the leash (Held layer, the line ending on
    // it); a swipe down the pad reels it in; turning the wrist carries it; a click mid-swing lets it fly on.
    [Fact]
    public void PointedCrateIsHeldReeledInCarriedAndThrown()
    {
        GameObject crate = null;
        Level(Props.Basic, scene => crate = Crate(scene.transform, new Vector3(0, 0, 3f)));
        StartIn(Props.Basic);
        Aim(crate);
        EngineHost.Frames(30);
        Assert.Equal(Manipulator.grabbableStatus.grabbable, Manipulator.instance.currentGrabbableStatus);
        Assert.True(Props.CursorShows(Color.green));
        Click();
        Assert.Same(crate, EagerMaster.instance.leashGrabbed.gameObject);
        Assert.Equal("Held", LayerMask.LayerToName(crate.layer));
        Bezier leash = Manipulator.instance.grabBezier;
        Assert.True(leash.lineTip.activeSelf);
        Assert.True(Vector3.Distance(leash.line.GetPosition(30), crate.transform.position) < 0.3f);

        Swipe(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.6f));
        EngineHost.Seconds(1f);
        Assert.InRange(Manipulator.instance.grabTargetDistance, 1.5f, 2.6f);
        Assert.InRange(crate.transform.position.z, 1.5f, 2.7f);

        Props.Turn(new Vector3(2, 0, 2));
        Assert.True(crate.transform.position.x > 1.2f);

        Props.Turn(new Vector3(-2, 0, 2), 5);
        Click();
        Assert.False(Manipulator.instance.isGrabbing());
        Assert.Equal("Default", LayerMask.LayerToName(crate.layer));
        Assert.False(leash.lineTip.activeSelf);
        EngineHost.Seconds(1f);
        Assert.True(crate.transform.position.x < -5f);
    }

    // A consumed (vacuumed) object between the player and the crate does not stop the leash ray.
    [Fact]
    public void LeashRayPassesThroughVacuumedObjects()
    {
        GameObject crate = null, ghost = null;
        Level(Props.Basic, scene =>
        {
            crate = Crate(scene.transform, new Vector3(0, 0, 3f));
            ghost = Crate(scene.transform, new Vector3(0, 0, 1.5f));
            Add<VVRConsumable>(ghost, "totalVacuumValue", 10f, "currentObjectState", VVRConsumable.objectState.fullyConsumedStatic);
        });
        StartIn(Props.Basic);
        Assert.Equal("Vacuumed", LayerMask.LayerToName(ghost.layer));
        Grab(crate);
        Assert.Same(crate, EagerMaster.instance.leashGrabbed.gameObject);
    }

    // What the leash can't take: an ungrabbable object shows neutral and a click only plays the fail sound; an
    // object past the scene's reach is not hit at all (the cursor shows air) and a click does nothing.
    [Theory]
    [InlineData(false, Manipulator.grabbableStatus.neutral, true)]
    [InlineData(true, Manipulator.grabbableStatus.noHit, false)]
    public void ClickOnWhatTheLeashCannotTakeHoldsNothing(bool farAway, Manipulator.grabbableStatus status, bool failSound)
    {
        GameObject crate = null;
        Level(Props.Basic, scene =>
        {
            crate = Crate(scene.transform, new Vector3(0, 0, farAway ? 4f : 3f));
            crate.GetComponent<ObjectBase>().ungrabbable = !farAway;
            scene.sceneMaxGrabDistance = 3.5f;
        });
        StartIn(Props.Basic);
        PointAt(crate.transform.position);
        EngineHost.Frames(30);
        Assert.Equal(status, Manipulator.instance.currentGrabbableStatus);
        Color shown = farAway ? Color.white : Color.grey;
        Assert.True(Props.CursorShows(shown));
        GvrController.ClickButton = true;
        EngineHost.Frame();
        Assert.Equal(failSound, Manipulator.instance.grabFailSFX.GetComponent<GvrAudioSource>().isPlaying);
        GvrController.ClickButton = false;
        EngineHost.Frame();
        Assert.False(Manipulator.instance.isGrabbing());
    }

    // The generic kinds change their object while it is held, as each one's code says.
    [Theory]
    [InlineData("kinematic")]
    [InlineData("breakJoint")]
    [InlineData("fixedJoint")]
    [InlineData("planet")]
    [InlineData("reflector")]
    [InlineData("headsetLOD")]
    public void HeldKindsChangeTheirObject(string kind)
    {
        GameObject thing = null, other = null;
        Level(Props.Basic, scene =>
        {
            thing = Props.Box("Thing", scene.transform, new Vector3(0, 0, 3f));
            Rigidbody rb = thing.GetComponent<Rigidbody>();
            switch (kind)
            {
                case "kinematic": rb.isKinematic = true; thing.AddComponent<ObjectKinematic>(); break;
                case "breakJoint": thing.AddComponent<FixedJoint>(); thing.AddComponent<ObjectBreakJoint>(); break;
                case "fixedJoint":
                    thing.AddComponent<FixedJoint>().breakForce = 5f;
                    Add<ObjectFixedJoint>(thing, "jointSnap", Clip("Snap"));
                    break;
                case "planet": rb.drag = 2f; thing.AddComponent<ObjectPlanet>(); break;
                case "reflector":
                    other = Props.Box("Mirror", scene.transform, new Vector3(3f, 0, 0));
                    ObjectReflector a = thing.AddComponent<ObjectReflector>(), b = other.AddComponent<ObjectReflector>();
                    a.reflectObject = b;
                    b.reflectObject = a;
                    break;
                case "headsetLOD":
                    other = Make("EyeGlow", thing.transform);
                    Add<ObjectHeadsetLOD>(thing, "highLODHeadset", new Mesh { name = "High" }, "lowLODHeadset", new Mesh { name = "Low" },
                        "hFilter", thing.GetComponent<MeshFilter>(), "eyeGlow", other);
                    break;
            }
        });
        StartIn(Props.Basic);
        Rigidbody body = thing.GetComponent<Rigidbody>();
        if (kind == "headsetLOD") Assert.False(other.activeSelf);
        Grab(thing);
        Swipe(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.6f));
        EngineHost.Seconds(1f);
        switch (kind)
        {
            case "kinematic": Assert.False(body.isKinematic); Assert.True(thing.transform.position.z < 2.8f); break;
            case "breakJoint": Assert.Null(thing.GetComponent<FixedJoint>()); Assert.True(thing.transform.position.z < 2.8f); break;
            case "fixedJoint": Assert.Null(thing.GetComponent<FixedJoint>()); Assert.True(thing.GetComponent<ObjectBase>().isSatisfied); break;
            case "planet": Assert.Equal(0.5f, body.drag); break;
            case "reflector":
                Assert.True(other.GetComponent<Rigidbody>().isKinematic);
                Assert.Equal(thing.transform.localPosition, other.transform.localPosition);
                break;
            case "headsetLOD": Assert.True(other.activeSelf); Assert.StartsWith("High", thing.GetComponent<MeshFilter>().sharedMesh.name); break;
        }
        Click();
        if (kind == "planet") Assert.Equal(2f, body.drag);
        if (kind == "headsetLOD") Assert.False(other.activeSelf);
    }
}
