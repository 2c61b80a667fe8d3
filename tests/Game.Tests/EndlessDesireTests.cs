// The endless desire job (VVR_LVL_JOBENDLESSDESIRE): the kitchen again, varied by the saved loop counter; vacuuming
// the butter counts one more loop and goes backstage.
using System.Linq;
using UnityEngine;
using Xunit;
using static BackstageWorld;
using static SceneKit;

public class EndlessDesireTests : BackstageWorld
{
    VVR_JobEndlessDesire job;
    GameObject butter, toastProp, carrotProp, kitchenLights;
    GameObject[] otherLights = new GameObject[2], clutter = new GameObject[3];
    Transform[] spots = new Transform[2];
    VVRConsumable eatTrigger;

    // The loop kitchen: the butter, a toast and a carrot by it (hidden), two other lightings (off), props to scatter.
    void BuildKitchen()
    {
        JobLevel("VVR_LVL_JOBENDLESSDESIRE", scene =>
        {
            Transform root = scene.transform;
            kitchenLights = scene.mEnvironmentProperties.gameObject;
            butter = Butter(root, out eatTrigger);
            (toastProp = Prop("ButterToast", root, new Vector3(0.3f, 0f, 0.9f))).SetActive(false);
            (carrotProp = Prop("ButterCarrot", root, new Vector3(-0.3f, 0f, 0.9f))).SetActive(false);
            GVR.Gfx.EnvironmentProperties[] envs = new GVR.Gfx.EnvironmentProperties[2];
            MaterialUpdateController[] mats = new MaterialUpdateController[2];
            for (int i = 0; i < 2; i++)
            {
                otherLights[i] = Make("OtherLights" + i, root);
                envs[i] = Add<GVR.Gfx.EnvironmentProperties>(otherLights[i]);
                mats[i] = Add<MaterialUpdateController>(otherLights[i]);
                otherLights[i].SetActive(false);
                spots[i] = Make("Spot" + i, root, new Vector3(i * 2f - 1f, 0f, 3f)).transform;
            }
            for (int i = 0; i < 3; i++) clutter[i] = Prop("Clutter" + i, root, new Vector3(2f, 0f, 2f + i));
            EndlessDesireSequenceScriptableObject content = ScriptableObject.CreateInstance<EndlessDesireSequenceScriptableObject>();
            content.dialogue = new EndlessDesireDialogue { FirstIntros = Lines("FirstIntro", 2), StaminaIntros = Lines("StaminaIntro", 1),
                StaminaUpdate = Lines("StaminaUpdate", 2), VacuumReaction = Lines("VacuumReaction", 1), Yells = Lines("Yell", 2) };
            content.waitBeforeFirstLine = 0.2f;
            job = Add<VVR_JobEndlessDesire>(root.gameObject, "tweakables", content, "butter", butter, "kitchenToasters", new ObjectToaster[0],
                "butterDialogueSource", butter.GetComponent<VVRDialogueSource>(), "kitchenEnviroProperties", scene.mEnvironmentProperties,
                "kitchenMaterialProperties", scene.defaultMaterialProperties, "otherEnviroProperties", envs, "otherMaterialProperties", mats,
                "UI", Make("UI", root), "butterEatTrigger", eatTrigger, "invincibles", new VVRConsumable[0],
                "butterToast", toastProp, "butterCarrot", carrotProp, "randObj", clutter, "randTrans", spots);
        });
    }

    // On the second loop the carrot shows and the butter says its second first line; the vacuum comes out, the butter
    // reacts, its eat trigger and then itself are sucked up: a third loop is saved and the kitchen merges backstage.
    [Fact]
    public void VacuumingTheButterCountsALoopAndGoesBackstage()
    {
        BuildKitchen();
        StartJob("VVR_LVL_JOBENDLESSDESIRE", VVR_HUB.JobStates.LOOP, s => s.kitchenLoopCounter = 1);
        VVRDialogueSource talk = butter.GetComponent<VVRDialogueSource>();
        Assert.True(carrotProp.activeSelf);
        Assert.True(EngineHost.Until(() => Saying(talk) == "FirstIntro1", 5f));

        SwitchToVacuum();
        Assert.True(EngineHost.Until(() => Saying(talk) == "VacuumReaction0", 2f));
        Assert.True(SuckAt(eatTrigger.transform.position, () => eatTrigger == null));
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__BACKSTAGE", 10f));

        Assert.True(butter == null);
        Assert.Equal(2, PersistentDataManager.GetKitchenLoopCounter());
        Assert.Equal(Backstage.instance.transform, job.transform.parent);
        BackstageJobDisplay monitor = Get<BackstageJobDisplay[]>(Backstage.instance, "jobDisplays")[Backstage.instance.jobLoadIndex];
        Assert.Equal("Butter", monitor.GetComponentsInChildren<TextMesh>()[0].text);
    }

    // The first loop shows the toast; from the third the props are scattered and another lighting becomes the
    // scene's, and the lines move on to the stamina intros, then to random stamina updates.
    [Theory]
    [InlineData(0, "FirstIntro0")]
    [InlineData(2, "StaminaIntro0")]
    [InlineData(5, "StaminaUpdate")]
    public void LoopCounterPicksTheKitchenAndTheButtersLine(int loops, string line)
    {
        BuildKitchen();
        StartJob("VVR_LVL_JOBENDLESSDESIRE", VVR_HUB.JobStates.LOOP, s => s.kitchenLoopCounter = loops);
        VVRDialogueSource talk = butter.GetComponent<VVRDialogueSource>();
        Assert.True(EngineHost.Until(() => Saying(talk) != null && Saying(talk).StartsWith(line), 5f));
        Assert.Equal(loops == 0, toastProp.activeSelf);
        Assert.Equal(loops == 0, kitchenLights.activeSelf);
        Assert.Equal(loops == 0 ? 0 : 1, otherLights.Count(l => l.activeSelf));
        if (loops > 0)
        {
            Assert.Equal(otherLights.First(l => l.activeSelf), EagerScenes.instance.activeScene.mEnvironmentProperties.gameObject);
            Assert.Contains(clutter, c => spots.Any(s => s.position == c.transform.position));
        }
    }
}
