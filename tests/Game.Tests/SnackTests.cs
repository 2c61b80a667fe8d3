// The butter snack job (VVR_LVL_JOBSNACK): toast on the butter, its critiques, then the vacuum ends it backstage.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static BackstageWorld;
using static RootScene;
using static SceneKit;

public class SnackTests : BackstageWorld
{
    VVR_JobSnack snack;
    GameObject butter;
    VVRConsumable eatTrigger;
    ObjectToaster toaster;
    GameObject crumb;

    // The snack kitchen: the butter ahead, a toaster to its left that launches toward it, the toast manager, and
    // the butter's lines (one long critique).
    void BuildSnack(float critique = 10f)
    {
        JobLevel("VVR_LVL_JOBSNACK", scene =>
        {
            scene.backstageSpawnPos = 1;
            Transform root = scene.transform;
            Add<KitchenToastManager>(Make("ToastManager", root));
            butter = Butter(root, out eatTrigger);
            toaster = Toaster(root, new Vector3(-0.4f, 0f, 0.9f));
            crumb = Prop("Crumb", root, new Vector3(-0.3f, -0.1f, 0.3f), 0.1f);
            Add<VVRConsumable>(crumb, "totalVacuumValue", 1f, "destroyOnConsume", true);
            SnackSequenceScriptableObject content = ScriptableObject.CreateInstance<SnackSequenceScriptableObject>();
            content.dialogue = Dialogue<SnackDialogue>();
            content.dialogue.Critiques = new[] { Line("Critique", critique) };
            content.dialogue.Underdone = new FeedbackDialogueGroup { feedbackDialogue = new List<AudioClip> { Clip("Underdone", 0.2f) } };
            content.dialogue.VacuumMonologue = Lines("VacuumMonologue", 5);
            content.dialogue.Yells = Lines("Yell", 4);
            content.beat = 0.1f;
            content.waitBeforeFirstLine = 0.2f;
            snack = Add<VVR_JobSnack>(root.gameObject, "tweakables", content, "butter", butter, "kitchenToasters", new[] { toaster },
                "butterDialogueSource", butter.GetComponent<VVRDialogueSource>(), "UI", Make("UI", root), "butterEatTrigger", eatTrigger,
                "invincibles", new VVRConsumable[0]);
            Set(butter.GetComponent<ObjectButter>(), "snack", snack);
        });
    }

    // The player pops the toaster into the butter and hears the raw slices judged; after the monologue the vacuum
    // comes out, the eat trigger and then the butter are sucked up, and the kitchen merges backstage on its globe.
    [Fact]
    public void ToastOnTheButterThenTheVacuumTakesItBackstage()
    {
        BuildSnack();
        StartJob("VVR_LVL_JOBSNACK", VVR_HUB.JobStates.ButterSnack);
        VVRDialogueSource talk = butter.GetComponent<VVRDialogueSource>();

        PointAt(toaster.transform.position);
        Assert.True(EngineHost.Until(() => Manipulator.instance.currentGrabbableStatus == Manipulator.grabbableStatus.button, 10f));
        Click();
        Assert.True(EngineHost.Until(() => Saying(talk) == "Underdone", 3f));
        Assert.Equal(new[] { 2, 0, 0 }, snack.toastCount);

        Assert.True(EngineHost.Until(() => Saying(talk) == "VacuumMonologue4", 15f));
        SwitchToVacuum();
        Assert.True(EngineHost.Until(() => Saying(talk) == "ImReady", 5f));
        Assert.True(SuckAt(eatTrigger.transform.position, () => eatTrigger == null));
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__BACKSTAGE", 10f));

        Assert.True(butter == null);
        Assert.Equal(new[] { "VVR_LVL__HUB", "VVR_LVL__BACKSTAGE" }, EagerScenes.instance.sceneSequence);
        Assert.Equal(Backstage.instance.transform, snack.transform.parent);
        Assert.Equal(globeSpots[1], snack.transform.position);
        TextMesh[] monitor = GameObject.Find("JobDisplay1").GetComponentsInChildren<TextMesh>();
        Assert.Equal("Butter", monitor[0].text);
        Assert.Equal("ERROR", monitor[2].text);
    }

    // While the critiques run, the vacuum merely taken out is ignored; the first thing it takes in (a crumb)
    // cuts the butter off and starts its reaction.
    [Fact]
    public void DuringTheCritiquesOnlyAnIntakeStartsTheButtersReaction()
    {
        BuildSnack();
        StartJob("VVR_LVL_JOBSNACK", VVR_HUB.JobStates.ButterSnack);
        VVRDialogueSource talk = butter.GetComponent<VVRDialogueSource>();
        Assert.True(EngineHost.Until(() => Saying(talk) == "Critique", 5f));
        SwitchToVacuum();
        EngineHost.Seconds(1f);
        Assert.Equal("Critique", Saying(talk));
        Assert.True(SuckAt(crumb.transform.position, () => crumb == null));
        Assert.True(EngineHost.Until(() => Saying(talk) == "WhatsThis", 1f));
    }

    // After its monologue the butter waits for the vacuum, repeating the monologue's fifth line every 20 seconds.
    [Fact]
    public void ButterRepeatsItsFifthMonologueLineEveryTwentySeconds()
    {
        BuildSnack(critique: 0.2f);
        StartJob("VVR_LVL_JOBSNACK", VVR_HUB.JobStates.ButterSnack);
        VVRDialogueSource talk = butter.GetComponent<VVRDialogueSource>();
        Assert.True(EngineHost.Until(() => Saying(talk) == "VacuumMonologue4", 10f));
        Assert.True(EngineHost.Until(() => !talk.isPlaying, 1f));
        float said = Time.time;
        Assert.True(EngineHost.Until(() => talk.isPlaying, 25f));
        Assert.Equal("VacuumMonologue4", Saying(talk));
        Assert.Equal(20f, Time.time - said, 0);
    }
}
