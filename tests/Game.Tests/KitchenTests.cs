using System.Linq;
using UnityEngine;
using Xunit;
using static SceneKit;
using static TutorialScenes;

public class KitchenTests : TutorialWorld
{
    KitchenRoom k;

    ObjectToast ahead, beside;
    Kitchen.KitchenStates from = Kitchen.KitchenStates.StartSequence;

    public KitchenTests()
    {
        Level("VVR_LVL_JOBKITCHEN", scene =>
        {
            k = BuildKitchen(scene, from: from);
            if (from != Kitchen.KitchenStates.SpawnVacuum) return;
            ahead = Toast("ToastAhead", scene.transform, new Vector3(0, 0, 1.6f));
            beside = Toast("ToastBeside", scene.transform, new Vector3(0.5f, 0, 0.6f));
        });
        Level("VVR_LVL__BACKSTAGE", scene => BackstageWorld.BuildBackstage(scene));
    }

    Kitchen.KitchenStates State { get { return Get<Kitchen.KitchenStates>(k.kitchen, "kitchenState"); } }

    // The pointer follows the slice until the leash ray is on toast, then the player grabs it and holds it to the
    // butter, where it sticks.
    void ToastOnButter(GameObject slice)
    {
        Wait(() =>
        {
            PointAt(slice.transform.position);
            return Manipulator.instance.hitObjectBase is ObjectToast;
        }, 2f);
        Click();
        Assert.True(Manipulator.instance.isGrabbing());
        PointAt(k.butter.transform.position);
        Wait(() => !Manipulator.instance.isGrabbing(), 3f);
    }

    // The whole first job from the kitchen's headset: the fridge door is torn off, the butter set on the table, a
    // toasted slice from the tutorial toaster stuck on it and counted, the toaster swarm and the fire toaster run,
    // the hand vacuum is torn from its spawn, and sucking up the butter's eat trigger takes the butter into the
    // vacuum; the kitchen merges into the backstage on its globe. The tutorial is saved as finished.
    [Fact]
    public void KitchenRunsFromTheFridgeToTheBackstage()
    {
        StartIn("VVR_LVL_JOBKITCHEN");
        Assert.Equal(TutorialLevelSequence.TutorialStates.Finished, PersistentDataManager.GetSavedTutorialState());
        Wait(() => Saying(k.butterVoice) == "aHeyOverHereAttentionGrabbers0", 5f);
        Grab(k.door.gameObject);
        PointAt(k.door.transform.position + Vector3.left);
        Wait(() => k.door.playerOpened, 5f);
        Assert.Null(k.door.GetComponent<FixedJoint>());
        Click();

        Wait(() => Saying(k.butterVoice) == "aPickMeUp", 10f);
        Grab(k.butter.gameObject);
        PointAt(k.placeTarget.position);
        EngineHost.Seconds(2f);
        Click();
        Wait(() => State == Kitchen.KitchenStates.ToasterTutorial, 20f);
        Assert.Equal(k.placeTarget.position, k.butter.transform.position);
        Assert.True(k.butter.ungrabbable && k.butter.sticky);

        ObjectToaster t = k.tutorialToaster;
        Wait(() => t.toast == ObjectToaster.Toast.Toasted && t.startedToasting, 40f);
        Press(t);
        ToastOnButter(t.toastLeft);
        Wait(() => Saying(k.butterVoice) == "bFeedbackPerfect0", 2f);
        Assert.Equal(new[] { 0, 1, 0 }, k.kitchen.toastCount);
        EngineHost.Seconds(1.1f);
        Assert.Equal("x  01", k.scoreboard.countToasted.text);

        Wait(() => State == Kitchen.KitchenStates.ToasterStop, 90f);
        Assert.True(k.toasters.All(x => x.gameObject.activeSelf));
        // Pitch and volume compound by 1.1 on each soliloquy line from index 14 on: 14 to 17 of 18 lines.
        Assert.Equal(Mathf.Pow(1.1f, 4), Get<GvrAudioSource>(k.kitchen, "radioMusicSource").pitch, 3);
        Wait(() => k.vacuum.gameObject.activeInHierarchy, 30f);
        Assert.Equal(ObjectToaster.Toast.Burning, k.fireToaster.toast);
        Assert.False(k.fireToaster.hasntEjected);

        EngineHost.Seconds(0.5f);
        Grab(k.vacuum.gameObject);
        PointAt(k.vacuum.transform.position + Vector3.right * 0.3f);
        Wait(() => k.kitchen.busterJoint == null, 5f);
        Wait(() => State == Kitchen.KitchenStates.VacuumDestruction, 30f);
        Assert.False(EagerScenes.SceneIsLoaded("VVR_LVL_LOGIN"));
        Assert.True(k.vacuum.highPower);
        PointAt(k.eatTrigger.transform.position);
        EngineHost.Seconds(2f);
        GvrController.TouchPos = new Vector2(0.5f, 0.9f);
        GvrController.IsTouching = true;
        EngineHost.Frame();
        GvrController.ClickButton = true;
        Wait(() => k.eatTrigger == null, 5f);
        GvrController.ClickButton = false;
        GvrController.IsTouching = false;
        Wait(() => ActiveScene == "VVR_LVL__BACKSTAGE", 10f);
        Assert.True(k.butter == null);
        Assert.False(k.kitchen.enabled);
        Assert.Equal(Backstage.instance.transform, k.kitchen.transform.parent);
        Assert.Equal(new[] { "VVR_LVL__BACKSTAGE" }, EagerScenes.instance.sceneSequence);
        NewRun();
        Assert.Equal(TutorialLevelSequence.TutorialStates.Finished, PersistentDataManager.GetSavedTutorialState());
        Assert.Equal("VVR_LVL__BACKSTAGE", PersistentDataManager.GetLastLoadedScene());
    }

    // The tutorial toaster's slices are judged as they toasted when stuck on the butter: raw ones get the underdone
    // line and count in the scoreboard's first column, burning ones the burnt line and the third column, and ones
    // left to smoke until they launch themselves (SOS) the burnt line but no count. Only perfect toast ends the
    // lesson; after any other the toaster reloads.
    [Theory]
    [InlineData(ObjectToaster.Toast.Uncooked, "bFeedbackUnderdone0", 0)]
    [InlineData(ObjectToaster.Toast.Burning, "bFeedbackBurnt0", 2)]
    [InlineData(ObjectToaster.Toast.SOS, "bFeedbackBurnt0", -1)]
    public void TutorialToastIsJudgedAsItToasted(ObjectToaster.Toast state, string line, int column)
    {
        from = Kitchen.KitchenStates.ToasterTutorial;
        StartIn("VVR_LVL_JOBKITCHEN");
        ObjectToaster t = k.tutorialToaster;
        Wait(() => t.toast == state && (t.startedToasting || state == ObjectToaster.Toast.SOS), 90f);
        if (state != ObjectToaster.Toast.SOS) Press(t);
        ToastOnButter(t.toastLeft);
        Wait(() => Saying(k.butterVoice) == line, 2f);
        EngineHost.Seconds(1.1f);
        int[] counts = new int[3];
        if (column >= 0) counts[column] = 1;
        Assert.Equal(counts, k.kitchen.toastCount);
        Assert.Equal(new[] { "x  0" + counts[0], "x  0" + counts[1], "x  0" + counts[2] },
            new[] { k.scoreboard.countUncooked.text, k.scoreboard.countToasted.text, k.scoreboard.countBurnt.text });
        Wait(() => t.toast == ObjectToaster.Toast.Uncooked && t.startedToasting, 10f);
        Assert.Equal(Kitchen.KitchenStates.ToasterTutorial, State);
    }

    // The hand vacuum pulls only what lies within its field of range ahead of the nozzle (its tooltip: suction
    // only where the direction to the edible is at least _suctionForceMaxFieldOfRange): toast ahead is drawn in,
    // toast beside and behind the nozzle stays where it lies.
    [Fact]
    public void HandVacuumPullsOnlyWithinItsFieldOfRange()
    {
        from = Kitchen.KitchenStates.SpawnVacuum;
        StartIn("VVR_LVL_JOBKITCHEN");
        Wait(() => k.vacuum.gameObject.activeInHierarchy, 5f);
        EngineHost.Seconds(0.5f);
        Grab(k.vacuum.gameObject);
        PointAt(new Vector3(0, 0, 1f));
        EngineHost.Seconds(4f);
        Vector3 a0 = ahead.transform.position, b0 = beside.transform.position;
        Assert.Contains(beside.GetComponent<VVRConsumable>(), k.vacuum.vacConsumer._nearbyEdibles);
        GvrController.ClickButton = true;
        EngineHost.Seconds(0.5f);
        GvrController.ClickButton = false;
        Assert.True(ahead == null || Vector3.Distance(a0, ahead.transform.position) > 0.1f);
        Assert.True(Vector3.Distance(b0, beside.transform.position) < 0.01f);
    }
}
