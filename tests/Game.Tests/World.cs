// Each test is a fresh run of the program: an empty engine, the game's static state as at launch, its own save
// folder, and the player's scene builders registered. Helpers start the game as the player does and act through
// the controller.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class World : IDisposable
{
    // One save folder for the test process (the game reads the folder once, at launch); emptied for each test.
    protected static readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
    static Dictionary<FieldInfo, object> launchStatics;

    protected World()
    {
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        Directory.CreateDirectory(dataPath);
        NewRun();
    }

    // Quits and launches the program again: the save folder stays, everything in memory starts over, the game's
    // static fields back at their values at launch.
    protected void NewRun()
    {
        EngineHost.Reset();
        EngineHost.LogToConsole = Environment.GetEnvironmentVariable("GAME_TEST_LOG") == "1";
        EngineHost.PersistentDataPath = dataPath;
        if (launchStatics == null)
        {
            launchStatics = new Dictionary<FieldInfo, object>();
            foreach (Type t in typeof(EagerScenes).Assembly.GetTypes())
            {
                if (t.ContainsGenericParameters) continue;
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly) launchStatics[f] = Copy(f.GetValue(null));
            }
        }
        else
            foreach (KeyValuePair<FieldInfo, object> e in launchStatics) e.Key.SetValue(null, Copy(e.Value));
        BootScenes.Register();
    }

    static object Copy(object v)
    {
        if (v is Array) return ((Array)v).Clone();
        if (v is ICollection && !(v is Array)) return Activator.CreateInstance(v.GetType(), v);
        return v;
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }

    protected string SaveFile { get { return Path.Combine(dataPath, "playerInfo.dat"); } }

    // Registers the level's scene with objects built as its scene holds them, under the level's root.
    protected void Level(string sceneName, Action<EagerScene> build)
    {
        EngineHost.RegisterScene(sceneName, () => build(BootScenes.Level(sceneName)));
    }

    // Launches the game on its save, without the logo: VVR_ROOT's preload menu, then the player points at the
    // start button and clicks; returns once the saved top scene is active and the player has control.
    protected void StartGame()
    {
        EngineHost.Boot("VVR_ROOT");
        PressStart();
    }

    // The player waits for the menu to fade in, points at the button and clicks it.
    protected static void PressStart()
    {
        EngineHost.Seconds(1f);
        Assert.True(EngineHost.Until(() => Manipulator.instance != null && Manipulator.instance.currentGrabbableStatus == Manipulator.grabbableStatus.button, 5f));
        Click();
        Assert.True(EngineHost.Until(() => EagerScenes.instance.activeScene != null && !EagerMaster.instance.manipulatorDisabled, 30f));
    }

    // A save whose last scene is the given one, then the game started on it.
    protected void StartIn(string sceneName)
    {
        PersistentDataManager.OverwriteLastLoadedScene(sceneName);
        StartGame();
        Assert.Equal(sceneName, EagerScenes.instance.activeScene.sceneName);
    }

    protected static string ActiveScene { get { return EagerScenes.instance.activeScene.sceneName; } }

    // ---- the controller, as the player's input sets it ----

    protected static void Click()
    {
        GvrController.ClickButton = true;
        EngineHost.Frame();
        GvrController.ClickButton = false;
        EngineHost.Frame();
    }

    // Aims the controller so that the leash ray from the head passes through the point.
    protected static void PointAt(Vector3 worldPoint)
    {
        Transform player = EagerMaster.instance.player.transform;
        Vector3 from = EagerMaster.instance.mainCamera.transform.position;
        Quaternion q = Quaternion.Inverse(player.rotation) * Quaternion.LookRotation(worldPoint - from);
        GvrController.Orientation = q;
        GvrArmModel.Instance.pointerRotation = q;
        GvrArmModel.Instance.wristRotation = q;
    }

    // Points at the object and waits until the leash ray is on it (the cursor shows its status).
    protected static void Aim(GameObject target)
    {
        PointAt(target.transform.position);
        Assert.True(EngineHost.Until(() => Manipulator.instance.hitObjectBase != null && Manipulator.instance.hitObjectBase.gameObject == target, 2f));
    }

    // Points at the object, clicks, and waits until the leash holds it.
    protected static void Grab(GameObject target)
    {
        Aim(target);
        Assert.Equal(Manipulator.grabbableStatus.grabbable, Manipulator.instance.currentGrabbableStatus);
        Click();
        Assert.True(Manipulator.instance.isGrabbing());
    }

    // Points at a button and clicks it.
    protected static void Press(Component button)
    {
        Aim(button.gameObject);
        Assert.Equal(Manipulator.grabbableStatus.button, Manipulator.instance.currentGrabbableStatus);
        Click();
    }

    // The player grabs the headset with the leash (unless it hangs on it already) and reels it in with swipes down
    // the touchpad until it goes on and its scene shows.
    protected static void PutOnByHand(Headset h)
    {
        string scene = h.sceneName;
        Assert.True(EngineHost.Until(() => EagerScenes.SceneIsLoaded(scene), 10f));
        if (EagerMaster.instance.leashGrabbed == null || EagerMaster.instance.leashGrabbed.gameObject != h.gameObject) Grab(h.gameObject);
        for (int i = 0; i < 20 && !EagerHeadsetManager.instance.isAddingHeadset; i++)
            Swipe(new Vector2(0.5f, 0.1f), new Vector2(0.5f, 0.9f));
        Assert.True(EngineHost.Until(() => !EagerHeadsetManager.instance.isAddingHeadset && ActiveScene == scene, 10f));
    }

    // A headset for the scene half a unit before the eyes, sent to the face through the game's own call, as a boid's
    // hug or Chaz's access point does.
    protected static void PutOnAtFace(string scene)
    {
        Assert.True(EngineHost.Until(() => EagerScenes.SceneIsLoaded(scene), 10f));
        Headset h = EagerScenes.instance.CreateNewHeadset(scene);
        h.transform.position = Camera.main.transform.position + Camera.main.transform.forward * 0.5f;
        h.gameObject.SetActive(true);
        h.StartAddingHeadset();
        Assert.True(EngineHost.Until(() => !EagerHeadsetManager.instance.isAddingHeadset && ActiveScene == scene, 5f));
    }

    // Holds the click with the thumb on the touchpad's lower half (suck) or upper half (blow), as the player works
    // the vacuum, then lets go.
    protected static void HoldVacuum(bool suck, float seconds)
    {
        GvrController.TouchPos = new Vector2(0.5f, suck ? 0.8f : 0.2f);
        GvrController.IsTouching = true;
        EngineHost.Frames(3);
        GvrController.ClickButton = true;
        EngineHost.Seconds(seconds);
        GvrController.ClickButton = false;
        GvrController.IsTouching = false;
        EngineHost.Frames(3);
    }

    // A finger swipe on the touchpad from one point to another over a few frames, then lifted.
    protected static void Swipe(Vector2 from, Vector2 to, int frames = 5)
    {
        GvrController.TouchPos = from;
        GvrController.IsTouching = true;
        EngineHost.Frame();
        for (int i = 1; i <= frames; i++)
        {
            GvrController.TouchPos = Vector2.Lerp(from, to, i / (float)frames);
            EngineHost.Frame();
        }
        GvrController.IsTouching = false;
        EngineHost.Frame();
    }
}
