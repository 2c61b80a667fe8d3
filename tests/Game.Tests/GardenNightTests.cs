// The night garden job (VVR_LVL_JOBGARDEN_NIGHT): sweeping the dirt, which grows back; vacuuming Sprinkles ends it.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static BackstageWorld;
using static RootScene;
using static SceneKit;

public class GardenNightTests : BackstageWorld
{
    JobGardenNight job;
    GameObject sprinkles, broom;
    List<GameObject> dirt = new List<GameObject>();

    // The greenhouse at night: Sprinkles crying by the door, the broom leaning ahead, one dirt pile beside it and
    // three more down the path, all the same size; the player arrives inside the greenhouse's trigger.
    void BuildGarden()
    {
        JobLevel("VVR_LVL_JOBGARDEN_NIGHT", scene =>
        {
            scene.backstageSpawnPos = 2;
            Transform root = scene.transform;
            sprinkles = Prop("Sprinkles", root, new Vector3(-0.3f, 0f, 0.35f), 0.1f, true);
            VVRDialogueSource voice = Talker(sprinkles);
            Add<VVRConsumable>(sprinkles, "totalVacuumValue", 2f, "destroyOnConsume", true);
            Add<ObjectPinwheel>(sprinkles, "rotator", On<RotateObject>("Wheel", sprinkles.transform), "asl", Add<AudioSourceLoudness>(sprinkles));
            GameObject inside = Make("Greenhouse", root, new Vector3(0f, 0f, 1f));
            Trigger(inside, 1.5f);
            broom = Prop("Broom", root, new Vector3(0f, -0.5f, 1.5f), 0.3f, true);
            On<ParticleSystem>("SoilSweep", broom.transform);
            Add<ObjectBroom>(broom, "broomSweeping", Clip("Sweeping"));
            Vector3[] spots = { new Vector3(0.3f, -0.5f, 1.5f), new Vector3(2f, -0.5f, 3f), new Vector3(-2f, -0.5f, 3f), new Vector3(0f, -0.5f, 4f) };
            foreach (Vector3 spot in spots)
            {
                GameObject pile = Make("Dirt", root, spot);
                pile.tag = "Dirt";
                pile.transform.localScale = new Vector3(0.5f, 0.2f, 0.5f);
                Visual(pile);
                pile.AddComponent<BoxCollider>().isTrigger = true;
                dirt.Add(pile);
            }
            GardenNightScriptableObject content = ScriptableObject.CreateInstance<GardenNightScriptableObject>();
            content.dialogue = Dialogue<GardenNightDialogue>();
            job = Add<JobGardenNight>(root.gameObject, "gardenScriptable", content, "sprinklesDialogue", voice,
                "sprinklesAudioSource", voice.GetComponent<GvrAudioSource>(), "sprinkles", sprinkles.GetComponent<ObjectPinwheel>(),
                "playerTrigger", Add<ObjectTrigger>(inside), "broom", broom.GetComponent<ObjectBroom>(), "dirtPiles", dirt);
        });
    }

    // Swings the held broom back and forth through the first pile for the given number of strokes.
    static void Sweep(int strokes)
    {
        for (int i = 0; i < strokes; i++)
        {
            PointAt(new Vector3(i % 2 == 0 ? 0.8f : -0.2f, -0.5f, 1.5f));
            EngineHost.Frames(8);
        }
    }

    // The player takes the broom and sweeps one pile away; Sprinkles mocks the work and the dirt grows back to
    // its size, past sweeping now; then the vacuum takes Sprinkles, and the greenhouse merges into the backstage.
    [Fact]
    public void SweptDirtGrowsBackThenVacuumingSprinklesGoesBackstage()
    {
        BuildGarden();
        StartJob("VVR_LVL_JOBGARDEN_NIGHT", VVR_HUB.JobStates.GardenNight);
        VVRDialogueSource voice = sprinkles.GetComponent<VVRDialogueSource>();
        Grab(broom);
        Assert.True(EngineHost.Until(() => Saying(voice) == "sStartSweeping", 5f));
        Sweep(60);
        Assert.True(EngineHost.Until(() => Saying(voice) == "dDirtDirtDirt", 5f));
        Assert.All(dirt, pile => Assert.True(pile.activeSelf && pile.transform.localScale == new Vector3(0.5f, 0.2f, 0.5f)));
        Sweep(20);
        Assert.Equal(new Vector3(0.5f, 0.2f, 0.5f), dirt[0].transform.localScale);

        Click();
        SwitchToVacuum();
        Assert.True(SuckAt(sprinkles.transform.position, () => sprinkles == null));
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__BACKSTAGE", 10f));
        Assert.Equal(globeSpots[2], job.transform.position);
        Assert.Equal("Sprinkletooth", GameObject.Find("JobDisplay2").GetComponentsInChildren<TextMesh>()[0].text);
    }
}
