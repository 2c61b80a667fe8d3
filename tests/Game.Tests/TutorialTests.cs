using System.Linq;
using UnityEngine;
using Xunit;
using static SceneKit;
using static TutorialScenes;

public class TutorialTests : TutorialWorld
{
    Login login;

    public TutorialTests()
    {
        Level("VVR_LVL_LOGIN", scene => login = BuildLogin(scene));
    }

    TutorialLevelSequence.TutorialStates State { get { return Get<TutorialLevelSequence.TutorialStates>(login.sequence, "tutorialState"); } }

    // Chaz holds the object out of his open hatch, ready to be taken.
    bool Presented(GameObject o) { return login.chaz.isPresenting && o.activeInHierarchy && o.GetComponent<Collider>().enabled; }

    static bool CanGrab { get { return Manipulator.instance.userCanGrab; } }

    static readonly string[] demoScenes = { "VVR_LVL_TURBINE", "VVR_LVL_UNDERWATER", "VVR_LVL_GARDEN_VIGNETTE", "VVR_LVL_RADIO", "VVR_LVL_PHONEBOOTH", "VVR_LVL_RADIOBAIT" };

    static TutorialLevelSequence.TutorialStates Saved { get { return PersistentDataManager.GetSavedTutorialState(); } }

    // Waits out the intro until the choices may be grabbed, then grabs the choice (or what is taken instead); a
    // choice is held until the coffee table shows and it may be let go.
    void Choose(ObjectBase choice, GameObject instead = null)
    {
        Wait(() => choice.gameObject.activeInHierarchy, 60f);
        Wait(() => CanGrab, 15f);
        Grab(instead ?? choice.gameObject);
        if (instead == null) Wait(() => login.table.activeInHierarchy && Manipulator.instance.userCanDrop, 10f);
    }

    // Holds what the player has over the spot for two seconds, then lets go.
    static void LetGoAt(Vector3 spot)
    {
        PointAt(spot);
        EngineHost.Seconds(2f);
        Click();
    }

    // A new save runs every stage in order: the intro names the player BEE, the chosen shoe is saved and watered on
    // the coffee table, a teleport ends the move lesson, Chaz's access point and the box headsets lead through the
    // four demo scenes, the hacked headset is lazered and the demo scenes dropped, and graduation hands over the
    // kitchen headset. The state is saved at each stage.
    [Fact]
    public void NewSaveRunsTheTutorialStagesInOrderToTheKitchen()
    {
        StartGame();
        Assert.Equal(demoScenes, demoScenes.Where(EagerScenes.SceneIsLoaded));
        Choose(login.shoe);
        LetGoAt(login.table.transform.position);
        Wait(() => login.can.gameObject.activeInHierarchy && CanGrab, 20f);
        Grab(login.can.gameObject);
        PointAt(login.shoe.transform.position);
        Wait(() => State == TutorialLevelSequence.TutorialStates.Move, 40f);
        Assert.Equal("BEE", login.employeeNumber.GetComponent<TextMesh>().text);
        Assert.Equal(TutorialLevelSequence.AestheticObjects.Shoe, PersistentDataManager.GetAestheticObject());
        Assert.True(login.shoe.isSatisfied);
        Assert.Equal(TutorialLevelSequence.TutorialStates.Move, Saved);

        Wait(() => login.teleportTarget.activeSelf, 20f);
        PointAt(new Vector3(0, -1.5f, 3f));
        GvrController.AppButton = true;
        EngineHost.Seconds(0.6f);
        GvrController.AppButton = false;
        Wait(() => State == TutorialLevelSequence.TutorialStates.Headset, 20f);
        Assert.True(EagerMaster.instance.player.transform.position.z > 1f);
        Assert.Equal(TutorialLevelSequence.TutorialStates.Headset, Saved);

        Wait(() => Presented(login.headsets[0]), 20f);
        for (int i = 0; i < 4; i++)
        {
            Headset h = login.headsets[i].GetComponent<Headset>();
            Wait(() => h.sceneName == demoScenes[i] && h.isActivated && h.gameObject.activeInHierarchy, 10f);
            PutOnByHand(h);
            TakeOffByHand();
        }
        Wait(() => State == TutorialLevelSequence.TutorialStates.Graduation, 30f);
        Assert.False(login.hacked.gameObject.activeSelf);
        Assert.NotNull(GameObject.Find("LazerAshPile"));
        Assert.DoesNotContain(demoScenes, EagerScenes.SceneIsLoaded);
        Assert.Equal(TutorialLevelSequence.TutorialStates.Graduation, Saved);

        Wait(() => Presented(login.kitchenHeadset), 30f);
        Assert.True(EagerScenes.SceneIsLoaded("VVR_LVL_JOBKITCHEN"));
        PutOnByHand(login.kitchenHeadset.GetComponent<Headset>());
        Assert.Equal(new[] { "VVR_LVL_LOGIN", "VVR_LVL_JOBKITCHEN" }, EagerScenes.instance.sceneSequence);
        NewRun();
        Assert.Equal("VVR_LVL_JOBKITCHEN", PersistentDataManager.GetLastLoadedScene());
        Assert.Equal(TutorialLevelSequence.TutorialStates.Graduation, Saved);
        Assert.Equal(TutorialLevelSequence.AestheticObjects.Shoe, PersistentDataManager.GetAestheticObject());
    }

    // A choice dropped off the play area falls into the catcher beyond the wall: it is put back on the coffee table
    // and Chaz scolds; the lesson goes on with the supplies.
    [Fact]
    public void ChoiceDroppedOffThePlayAreaComesBackAndChazScolds()
    {
        StartGame();
        Choose(login.shoe);
        LetGoAt(new Vector3(-3f, -0.3f, 0.5f));
        Wait(() => login.chaz.chazSpeak.mAudioSource.clip == login.content.dialogue.gRespectTrainingMaterials.clip, 1f);
        Assert.True(Vector3.Distance(login.table.transform.position, login.shoe.transform.position) < 0.01f);
        Assert.True(login.dome.objectHasRespawned && login.sensor.DidPlayerPutObjectOnCoffeeTable());
        Wait(() => login.can.gameObject.activeInHierarchy, 10f);
    }

    // The choice is saved as the aesthetic object at once, and brings its own diagram and supply: the plant gets the
    // fish diagram and the fish food, the fish the plant diagram and the watering can (as the shoe does).
    [Theory]
    [InlineData(TutorialLevelSequence.AestheticObjects.Plant)]
    [InlineData(TutorialLevelSequence.AestheticObjects.Fish)]
    public void ChoiceIsSavedAndBringsItsSupply(TutorialLevelSequence.AestheticObjects choice)
    {
        StartGame();
        bool plant = choice == TutorialLevelSequence.AestheticObjects.Plant;
        ObjectBase chosen = plant ? login.plant : login.fish;
        Choose(chosen);
        Assert.Equal(choice, PersistentDataManager.GetAestheticObject());
        Assert.Equal(new[] { chosen }, new[] { login.shoe, login.fish, login.plant }.Where(o => o.gameObject.activeSelf));
        Assert.Equal(plant, login.fishDiagram.activeSelf);
        Assert.Equal(!plant, login.plantDiagram.activeSelf);
        LetGoAt(login.table.transform.position);
        Wait(() => login.fishFood.gameObject.activeSelf || login.can.gameObject.activeSelf, 10f);
        Assert.Equal(plant, login.fishFood.gameObject.activeSelf);
        Assert.Equal(!plant, login.can.gameObject.activeSelf);
    }

    // A save part way through resumes at its stage: at Move the demo scenes are queued and the headset stays on
    // until the Headset stage; at Graduation the demo scenes are not loaded, the kitchen is, removal is allowed
    // at once, and Chaz holds out the kitchen headset.
    [Theory]
    [InlineData(TutorialLevelSequence.TutorialStates.Move)]
    [InlineData(TutorialLevelSequence.TutorialStates.Graduation)]
    public void SavedStageResumesThere(TutorialLevelSequence.TutorialStates saved)
    {
        PersistentDataManager.OverwriteTutorialState(saved);
        StartGame();
        bool graduation = saved == TutorialLevelSequence.TutorialStates.Graduation;
        Wait(() => graduation ? Presented(login.kitchenHeadset) : login.teleportTarget.activeSelf, 20f);
        Assert.Equal(saved, State);
        Assert.Equal(graduation, HeadsetRemovalUIManager.instance.canRemove);
        Assert.Equal(graduation ? new string[0] : demoScenes, demoScenes.Where(EagerScenes.SceneIsLoaded));
        Assert.Equal(graduation, EagerScenes.SceneIsLoaded("VVR_LVL_JOBKITCHEN"));
        Assert.False(login.shoe.gameObject.activeSelf);
    }

    // Squeezing Chaz's leg instead of choosing: he is flattered, and 4.5 s after that line ends (about 5.5 s into a
    // one-second line) he asks to be let go.
    [Fact]
    public void HeldChazAsksToBeLetGoAfterTheFlatteredLine()
    {
        login = null;
        Level("VVR_LVL_LOGIN", scene =>
        {
            login = BuildLogin(scene);
            login.content.dialogue.gChazFlattered = Line("gChazFlattered", 1f);
        });
        StartGame();
        Choose(login.shoe, login.chaz.leftHip.gameObject);
        float grabbed = Time.time;
        Wait(() => Saying(login.chaz.chazSpeak) == "gChazFlattered", 1f);
        Wait(() => !login.chaz.chazSpeak.isPlaying, 3f);
        float ended = Time.time;
        Wait(() => Saying(login.chaz.chazSpeak) == "gChazLetGo", 10f);
        Assert.Equal(4.5f, Time.time - ended, 1);
        Assert.Equal(5.5f, Time.time - grabbed, 0);
        Assert.Equal(TutorialLevelSequence.TutorialStates.Grab, State);
    }

    // Taking the kitchen headset off early brings the player back to Chaz, who takes the headset to hand it over
    // again. The tutorial marks itself finished in memory without saving, but the kitchen saved Finished when it
    // was first shown, so the save agrees, and a relaunch lands back in the kitchen with the login level under it.
    [Fact]
    public void LeavingTheKitchenEarlyReturnsToChazWithFinishedSaved()
    {
        Level("VVR_LVL_JOBKITCHEN", scene => BuildKitchen(scene));
        Level("VVR_LVL__BACKSTAGE", scene => BackstageWorld.BuildBackstage(scene));
        PersistentDataManager.OverwriteTutorialState(TutorialLevelSequence.TutorialStates.Graduation);
        StartGame();
        Wait(() => Presented(login.kitchenHeadset), 30f);
        PutOnByHand(login.kitchenHeadset.GetComponent<Headset>());
        Assert.Equal(TutorialLevelSequence.TutorialStates.Finished, Saved);
        Assert.Equal(TutorialLevelSequence.TutorialStates.Graduation, State);
        EngineHost.Seconds(1f);
        TakeOffByHand();
        Wait(() => Saying(login.chaz.chazSpeak) == "eUserExitedButter1", 1f);
        Wait(() => State == TutorialLevelSequence.TutorialStates.Finished, 6f);
        Wait(() => login.chaz.isPresenting, 10f);
        Assert.Equal(TutorialLevelSequence.TutorialStates.Finished, Saved);

        NewRun();
        Level("VVR_LVL_LOGIN", scene => login = BuildLogin(scene));
        Level("VVR_LVL_JOBKITCHEN", scene => BuildKitchen(scene));
        StartGame();
        Assert.Equal(new[] { "VVR_LVL_LOGIN", "VVR_LVL_JOBKITCHEN" }, EagerScenes.instance.sceneSequence);
        Assert.Equal("VVR_LVL_JOBKITCHEN", ActiveScene);
    }
}
