using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;

public class VacuumTests : World
{
    const string Elsewhere = "VVR_LVL_JACOBS_LADDER";

    // A mug the level's scene holds, in the level's consumable list (saved by its syncer) and in a group.
    static VVRConsumable Mug(EagerScene scene, float value, VVRConsumable.objectState state = VVRConsumable.objectState.wholeStatic)
    {
        GameObject go = Props.Box("Mug", scene.transform, new Vector3(0, 0, 0.9f), 0.3f);
        VVRConsumable mug = Add<VVRConsumable>(go, "totalVacuumValue", value, "currentObjectState", state);
        scene.mConsumableSyncer = Add<ConsumableSaveSyncer>(scene.gameObject, "mEagerScene", scene, "mConsumables", new List<VVRConsumable> { mug });
        Add<ConsumableGroup>(scene.gameObject, "mConsumables", new[] { mug });
        return mug;
    }

    // Swipes across the pad to swap the leash for the vacuum (the nozzle ahead of the controller, where it points).
    static void SwitchToVacuum(Vector3 toward)
    {
        PointAt(toward);
        EngineHost.Seconds(0.5f);
        Swipe(new Vector2(0.1f, 0.5f), new Vector2(0.9f, 0.5f));
        EngineHost.Seconds(1f);
        Assert.Equal(Manipulator.manipulatorMode.vacuum, Manipulator.instance.currentManipulatorMode);
    }

    // Holds the pad clicked at its bottom half (suck) or top half (blow) for a while, then lets go.
    static void Press(bool suck, float seconds)
    {
        HoldVacuum(suck, seconds);
        EngineHost.Seconds(0.5f);
    }

    static bool Playing(AudioEvent e) { return e.GetComponent<GvrAudioSource>().isPlaying; }

    // The vacuum: the label names the mug near the nozzle; sucking moves its 20 TB into the tank (the mug becomes a
    // ghost on the Vacuumed layer, its PlayOnConsume sound plays, its group reads 0); blowing pays the 20 TB back and
    // rebuilds it; a swipe back puts the leash in hand.
    [Fact]
    public void SuckingMovesTheMugIntoTheTankAndBlowingRebuildsIt()
    {
        VVRConsumable mug = null;
        ConsumableGroup group = null;
        AudioEvent slurp = null;
        Level(Props.Basic, scene =>
        {
            mug = Mug(scene, 20f);
            group = scene.GetComponent<ConsumableGroup>();
            slurp = RootScene.Sfx(mug.transform, "Slurp", 30f);
            Add<PlayOnConsume>(mug.gameObject, "toPlay", slurp);
        });
        PersistentDataManager.OverwriteHasVaccum(true);
        StartIn(Props.Basic);
        SwitchToVacuum(mug.transform.position);
        Assert.True(Manipulator.instance.blackHoleGO.activeSelf);
        Assert.False(CursorReticle.instance.gameObject.activeSelf);
        VacLabel label = VacLabelManager.instance.label;
        Assert.Same(mug, label.consumable);
        Assert.Equal("20/20 TB", label.labelText.text);
        Assert.Equal(1f, group.GetConsumableCompletionPercentage(false));

        Press(true, 1.5f);
        Assert.Equal(0f, mug.currentVacuumValueCapped);
        Assert.Equal("Vacuumed", LayerMask.LayerToName(mug.gameObject.layer));
        Assert.Equal(20f, EagerMaster.instance.vacuumFill, 3);
        Assert.True(EngineHost.Until(() => Manipulator.instance.fillText.text == "20.0 TB", 3f));
        Assert.True(Playing(slurp));
        Assert.Equal(0f, group.GetConsumableCompletionPercentage(false));
        Assert.Equal("0/20 TB", label.labelText.text);

        Press(false, 1.5f);
        Assert.Equal(20f, mug.currentVacuumValueCapped);
        Assert.Equal(VVRConsumable.objectState.wholeShaking, mug.currentObjectState);
        Assert.Equal("Default", LayerMask.LayerToName(mug.gameObject.layer));
        Assert.Equal(0f, EagerMaster.instance.vacuumFill);
        Assert.Equal(1f, group.GetConsumableCompletionPercentage(false));

        Swipe(new Vector2(0.9f, 0.5f), new Vector2(0.1f, 0.5f));
        EngineHost.Seconds(0.5f);
        Assert.Equal(Manipulator.manipulatorMode.grab, Manipulator.instance.currentManipulatorMode);
        Assert.False(Manipulator.instance.blackHoleGO.activeSelf);
        Assert.True(CursorReticle.instance.gameObject.activeSelf);
        Assert.Equal(VVRConsumable.objectState.wholeStatic, mug.currentObjectState);
    }

    // The tank never reads below zero: blowing at an eaten mug that needs more than the tank holds is refused (the
    // label and the controller say INSUFFICIENT, the tank keeps its 5 TB), and the debug drain key stops at 0.
    [Fact]
    public void TankNeverGoesBelowZero()
    {
        VVRConsumable mug = null;
        Level(Props.Basic, scene => mug = Mug(scene, 20f, VVRConsumable.objectState.fullyConsumedStatic));
        PersistentDataManager.OverwriteHasVaccum(true);
        PersistentDataManager.OverwriteVacuumValue(5f);
        StartIn(Props.Basic);
        Assert.Equal(5f, EagerMaster.instance.vacuumFill);
        SwitchToVacuum(mug.transform.position);
        Assert.Equal("0/20 TB", VacLabelManager.instance.label.labelText.text);

        GvrController.TouchPos = new Vector2(0.5f, 0.2f);
        GvrController.IsTouching = true;
        EngineHost.Frame();
        GvrController.ClickButton = true;
        EngineHost.Frames(3);
        Assert.Equal("INSUFFICIENT", VacLabelManager.instance.label.labelText.text);
        Assert.Equal("INSUFFICIENT", Manipulator.instance.fillText.text);
        Assert.True(Playing(EagerSounds.instance.UI_Wrong));
        EngineHost.Seconds(1f);
        GvrController.ClickButton = false;
        GvrController.IsTouching = false;
        EngineHost.Seconds(0.5f);
        Assert.Equal(0f, mug.currentVacuumValueCapped);
        Assert.Equal(5f, EagerMaster.instance.vacuumFill);

        EngineHost.SetKey(KeyCode.Alpha2, true);
        EngineHost.Frame();
        EngineHost.SetKey(KeyCode.Alpha2, false);
        EngineHost.Frame();
        Assert.Equal(0f, EagerMaster.instance.vacuumFill);
    }

    // A mug in the basic scene, the vacuum in hand there, and the other scene loaded to leave for.
    VVRConsumable MugWithElsewhereLoaded()
    {
        VVRConsumable mug = null;
        Level(Props.Basic, scene => mug = Mug(scene, 20f));
        PersistentDataManager.OverwriteHasVaccum(true);
        StartIn(Props.Basic);
        EagerScenes.instance.LoadQueue(Elsewhere);
        Assert.True(EngineHost.Until(() => EagerScenes.SceneIsLoaded(Elsewhere), 10f));
        SwitchToVacuum(mug.transform.position);
        return mug;
    }

    // A suck cut off by leaving the scene (the mug hidden with it) does not hold the mug: back in the scene, the
    // vacuum eats it.
    [Fact]
    public void MugLeftMidSuckCanStillBeEatenOnComingBack()
    {
        VVRConsumable mug = MugWithElsewhereLoaded();
        HoldVacuum(true, 0.2f);
        Assert.True(mug.dontStartNewTransfer);
        EagerScenes.instance.GoToScene(Elsewhere, true);
        EngineHost.Seconds(0.5f);
        EagerScenes.instance.GoToScene(Props.Basic, false);
        EngineHost.Seconds(0.5f);
        Assert.Equal(Props.Basic, ActiveScene);
        Assert.Equal(20f, mug.currentVacuumValueCapped);

        PointAt(mug.transform.position);
        Press(true, 1.5f);
        Assert.Equal(0f, mug.currentVacuumValueCapped);
    }

    // An eaten mug stays eaten: its scene saves it when the player leaves for another scene, it is still a ghost on
    // coming back, and after quitting and starting again in that scene it is loaded eaten.
    [Fact]
    public void EatenMugStaysEatenAfterLeavingAndComingBack()
    {
        VVRConsumable mug = MugWithElsewhereLoaded();
        Press(true, 1.5f);
        Assert.Equal(0f, mug.currentVacuumValueCapped);

        EagerScenes.instance.GoToScene(Elsewhere, true);
        EngineHost.Seconds(0.5f);
        Assert.Equal(Elsewhere, ActiveScene);
        ConsumableSaveData saved = PersistentDataManager.GetLevelConsumableData(Props.Basic)[0];
        Assert.Equal(0f, saved.fillPercent);

        EagerScenes.instance.GoToScene(Props.Basic, false);
        EngineHost.Seconds(0.5f);
        Assert.Equal(Props.Basic, ActiveScene);
        Assert.Equal("Vacuumed", LayerMask.LayerToName(mug.gameObject.layer));

        NewRun();
        Level(Props.Basic, scene => mug = Mug(scene, 20f));
        StartIn(Props.Basic);
        Assert.Equal(VVRConsumable.objectState.fullyConsumedStatic, mug.currentObjectState);
        Assert.Equal(0f, mug.currentVacuumValueCapped);
        Assert.False(mug.GetComponent<Renderer>().enabled);
        Assert.Equal("Vacuumed", LayerMask.LayerToName(mug.gameObject.layer));
    }
}
