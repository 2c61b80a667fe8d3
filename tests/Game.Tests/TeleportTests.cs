using UnityEngine;
using Xunit;
using static SceneKit;

public class TeleportTests : World
{
    const float FloorY = -1.6f;

    static void Ground(EagerScene scene)
    {
        Props.Floor(scene.transform, new Vector3(0, FloorY - 0.5f, 0), new Vector3(40, 1, 40));
    }

    static void HoldAppButton(float seconds)
    {
        GvrController.AppButton = true;
        EngineHost.Seconds(seconds);
    }

    static void ReleaseAndGlide()
    {
        GvrController.AppButton = false;
        EngineHost.Frame();
        Assert.True(EngineHost.Until(() => !Teleporter.instance.isLerpingToPosition, 5f));
        EngineHost.Frames(2);
    }

    // Holding the app button shows the dashed arc and the landing marker on the floor ahead; letting go glides the
    // player there, and the finish event reports the glide.
    [Fact]
    public void HeldAppButtonShowsTheLandingAndReleaseGlidesThere()
    {
        Level(Props.Basic, Ground);
        StartIn(Props.Basic);
        Vector3 finished = Vector3.zero;
        Teleporter.OnFinishTeleportEventHandler onFinish = (from, to) => finished = to;
        Teleporter.OnFinishTeleportEvent += onFinish;
        try
        {
            PointAt(new Vector3(0, FloorY, 4f));
            HoldAppButton(0.5f);
            GameObject marker = Teleporter.instance.teleportIndicator;
            Assert.True(marker.activeSelf);
            Assert.Equal(Color.cyan, marker.GetComponent<Renderer>().sharedMaterial.color);
            Vector3 landing = marker.transform.position;
            Assert.Equal(FloorY, landing.y, 3);
            Assert.InRange(landing.z, 1f, 4f);
            Transform dashes = GameObject.Find("DashParent").transform;
            Assert.True(dashes.gameObject.activeSelf && dashes.childCount > 5);
            Assert.False(CursorReticle.instance.gameObject.activeSelf);

            ReleaseAndGlide();
            Vector3 at = EagerMaster.instance.player.transform.position;
            Assert.True(Vector3.Distance(landing, at) < 0.01f);
            Assert.Equal(landing, finished);
            Assert.False(dashes.gameObject.activeSelf);
            Assert.True(CursorReticle.instance.gameObject.activeSelf);
        }
        finally { Teleporter.OnFinishTeleportEvent -= onFinish; }
    }

    // Landings the teleporter refuses leave the player where they stand: a surface off the Teleport layer, one too
    // steep, one without headroom above, a ray aimed at the sky, and a tap shorter than the minimum hold.
    [Theory]
    [InlineData("notTeleportLayer")]
    [InlineData("steep")]
    [InlineData("noHeadroom")]
    [InlineData("skyward")]
    [InlineData("tap")]
    public void RefusedLandingLeavesThePlayerInPlace(string why)
    {
        Level(Props.Basic, scene =>
        {
            GameObject floor = Props.Floor(scene.transform, new Vector3(0, FloorY - 0.5f, 0), new Vector3(40, 1, 40));
            if (why == "notTeleportLayer") floor.layer = 0;
            if (why == "steep")
                Props.Floor(scene.transform, new Vector3(0, FloorY + 0.3f, 1.7f), new Vector3(2, 0.1f, 2)).transform.rotation = Quaternion.Euler(-70f, 0, 0);
            // A pole beside the arc, inside the headroom sphere over the landing point.
            if (why == "noHeadroom") Make("Pole", scene.transform, new Vector3(0.3f, FloorY + 1.5f, 1.7f)).AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.4f, 0.4f);
        });
        StartIn(Props.Basic);
        PointAt(why == "skyward" ? new Vector3(0, 10f, 0.5f) : new Vector3(0, FloorY, 4f));
        HoldAppButton(why == "tap" ? 0.1f : 0.5f);
        if (why != "skyward" && why != "tap")
            Assert.Equal(Color.red, Teleporter.instance.teleportIndicator.GetComponent<Renderer>().sharedMaterial.color);
        GvrController.AppButton = false;
        EngineHost.Seconds(1f);
        Assert.Equal(Vector3.zero, EagerMaster.instance.player.transform.position);
        Assert.False(Teleporter.instance.teleportIndicator.activeSelf);
    }

    // Teleporting while the leash holds something: in grab mode a far object is pulled in to 1 unit and the cursor comes
    // back when the glide ends (the leash is held, so nothing else shows it); in vacuum mode the cursor stays hidden.
    [Theory]
    [InlineData(Manipulator.manipulatorMode.grab)]
    [InlineData(Manipulator.manipulatorMode.vacuum)]
    public void GlideWhileHoldingShowsTheCursorOnlyInGrabMode(Manipulator.manipulatorMode mode)
    {
        GameObject crate = null;
        Level(Props.Basic, scene =>
        {
            Ground(scene);
            crate = Props.Box("Crate", scene.transform, new Vector3(0, 0, 3f));
            crate.AddComponent<ObjectBase>();
        });
        if (mode == Manipulator.manipulatorMode.vacuum) PersistentDataManager.OverwriteHasVaccum(true);
        StartIn(Props.Basic);
        if (mode == Manipulator.manipulatorMode.grab) Grab(crate);
        else Swipe(new Vector2(0.1f, 0.5f), new Vector2(0.9f, 0.5f));
        EngineHost.Seconds(1f);
        Assert.Equal(mode, Manipulator.instance.currentManipulatorMode);
        PointAt(new Vector3(0, FloorY, 4f));
        HoldAppButton(0.5f);
        if (mode == Manipulator.manipulatorMode.grab) Assert.True(Manipulator.instance.grabTargetDistance <= 1.01f);
        ReleaseAndGlide();
        Assert.NotEqual(Vector3.zero, EagerMaster.instance.player.transform.position);
        Assert.True(Manipulator.instance.isGrabbing());
        Assert.Equal(mode == Manipulator.manipulatorMode.grab, CursorReticle.instance.gameObject.activeSelf);
    }

    // Gliding with a crate on the leash and nothing around it: the crate, in no geometry but its own, stays on the
    // 1-unit leash rather than being pulled in to 0.2 as if it were inside a wall.
    [Fact]
    public void GlideKeepsAHeldCrateInTheOpenOnItsLeash()
    {
        GameObject crate = null;
        Level(Props.Basic, scene =>
        {
            Ground(scene);
            crate = Props.Box("Crate", scene.transform, new Vector3(0, 0, 3f));
            crate.AddComponent<ObjectBase>();
        });
        StartIn(Props.Basic);
        Grab(crate);
        PointAt(new Vector3(0, FloorY, 4f));
        HoldAppButton(0.5f);
        ReleaseAndGlide();
        Assert.True(Manipulator.instance.grabTargetDistance > 0.5f);
    }
}
