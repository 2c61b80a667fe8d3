// The backstage (VVR_LVL__BACKSTAGE): set up from the saved state, the swarm's escalation to a capture, the info desk.
using System.Linq;
using UnityEngine;
using Xunit;
using static BackstageWorld;
using static SceneKit;

public class BackstageTests : BackstageWorld
{
    Backstage backstage;

    void BuildStage()
    {
        HubBelow();
        Level("VVR_LVL__BACKSTAGE", scene => backstage = BuildBackstage(scene));
        Level("VVR_LVL_JAIL", scene => BuildJail(scene));
    }

    // On the first visit the swarm idles for 20 s, then searches, finds the player within 5 units and chases; a
    // boid flies into the player's face with its straps out and, as the headset it is, puts the player in the jail.
    // Meanwhile the stage's props move: the couriers ride, the girder drops, the piston bobs.
    [Fact]
    public void SwarmSearchesThenChasesAndItsHugPutsThePlayerInJail()
    {
        BuildStage();
        StartIn("VVR_LVL__BACKSTAGE");
        BoidController swarm = backstage.mainSwarmController;
        Transform courier = Get<BackstageCourier[]>(backstage, "couriers").First(c => c.gameObject.activeSelf).transform, girder = GameObject.Find("Girder").transform, piston = GameObject.Find("Piston").transform;
        float courierY = courier.position.y, girderY = girder.localPosition.y;
        Assert.True(GameObject.Find("IntroSet").activeSelf);
        Assert.False(EagerScenes.SceneIsLoaded("VVR_BACKSTAGE_ELEVATOR"));

        EngineHost.Seconds(18f);
        Assert.Equal(3, swarm.boidList.Count);
        Assert.All(swarm.boidList, b => Assert.Equal(ObjectBoid.behaviorMode.ambient, b.currentBehavior));
        Assert.True(EngineHost.Until(() => swarm.boidList.Any(b => b.currentAction == ObjectBoid.actionMode.hugging), 15f));
        ObjectBoid hugger = swarm.boidList.First(b => b.currentAction == ObjectBoid.actionMode.hugging);
        Assert.True(hugger.Straps.GetComponent<MeshRenderer>().enabled);
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL_JAIL", 10f));

        Assert.Equal(new[] { "VVR_LVL__HUB", "VVR_LVL__BACKSTAGE", "VVR_LVL_JAIL" }, EagerScenes.instance.sceneSequence);
        Assert.NotEqual(courierY, courier.position.y);
        Assert.True(girder.localPosition.y < girderY);
        Assert.NotEqual(0f, piston.localPosition.y);
    }

    // Later visits (job intrusion) flag the hub's job and preload the elevator; the random globes' monitors show
    // distinct stand-in AIs (each its own model) and operators, offline ones hand their wrecks to the swarm. With
    // the info desk unlocked the archive loads and the desk's stapler rings until picked up; its message is saved as heard.
    [Fact]
    public void JobIntrusionFillsTheMonitorsPreloadsTheElevatorAndTheInfoDeskStaplerRings()
    {
        BuildStage();
        PersistentDataManager.ReplaceAllSaveData(new VVR_SAVEDATA { backstageState = Backstage.BackstageStates.JobIntrusion, hasInfoDesk = true,
            hubState = VVR_HUB.HubStates.HubGiveJobs, jobState = VVR_HUB.JobStates.GardenNight });
        StartIn("VVR_LVL__BACKSTAGE");
        Assert.True(GameObject.Find("JobIntrusionSet").activeSelf);
        Assert.Null(GameObject.Find("IntroSet"));
        Assert.True(VVR_HUB.instance.hasStartedJob && VVR_HUB.instance.wasInBackstage);
        Assert.True(EngineHost.Until(() => EagerScenes.SceneIsLoaded("VVR_BACKSTAGE_ELEVATOR") && EagerScenes.SceneIsLoaded("VVR_ARCHIVE"), 5f));

        string[] fakes = GetStatic<string[]>(typeof(BackstageJobDisplay), "fakeAINames");
        BackstageJobDisplay[] displays = Get<BackstageJobDisplay[]>(backstage, "jobDisplays");
        var inUse = displays.Where(d => d.GetComponentsInChildren<TextMesh>()[0].text != "-").ToList();
        Assert.Equal(displays.Length - inUse.Count, backstage.mainSwarmController.constructLists.Count(l => l.Label == "OfflineGlobe"));
        Assert.Equal(inUse.Count, inUse.Select(d => d.GetComponentsInChildren<TextMesh>()[0].text).Distinct().Count());
        Assert.Equal(inUse.Count, inUse.Select(d => d.GetComponentsInChildren<TextMesh>()[1].text).Distinct().Count());
        Assert.All(inUse, d => Assert.Equal("FakeAI" + System.Array.IndexOf(fakes, d.GetComponentsInChildren<TextMesh>()[0].text),
            d.transform.Find("AIDisplay").GetChild(0).name));

        GameObject stapler = GameObject.Find("Stapler");
        Assert.True(GameObject.Find("InfoBooth").activeSelf);
        Assert.True(EngineHost.Until(() => GameObject.Find("PhoneRing").GetComponent<GvrAudioSource>().isPlaying, 2f));
        Grab(stapler);
        Assert.True(EngineHost.Until(() => PersistentDataManager.GetInfoMessageHeard(), 5f));
    }
}
