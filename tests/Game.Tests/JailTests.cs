// The jail (VVR_LVL_JAIL): each capture counts in the save, Chaz scolds by the count, then every headset comes off.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static BackstageWorld;

public class JailTests : BackstageWorld
{
    // Captured from the backstage (the capture is a headset that goes on, as a boid's hug does): the jail raises
    // the saved count and Chaz gives the scolding for it (from the thirteenth on, one of four at random); the
    // first visit after the kitchen (hub intro not done) is his welcome and counts nothing but sets the backstage
    // to its job-intrusion state; after Hernandez he speaks of him and the count stays. Then every headset comes
    // off, down to the hub.
    [Theory]
    [InlineData(0, true, false, "umBee", 1)]
    [InlineData(2, true, false, "aFish", 3)]
    [InlineData(11, true, false, "capture12", 12)]
    [InlineData(12, true, false, "capture4 capture6 capture10 capture11", 13)]
    [InlineData(0, false, false, "helloAgain", 0)]
    [InlineData(3, true, true, "iMeanBig", 3)]
    public void CaptureIsCountedScoldedForThenAllHeadsetsComeOff(int caught, bool hubIntroDone, bool postHernandez, string scolding, int caughtAfter)
    {
        HubBelow();
        Level("VVR_LVL__BACKSTAGE", scene => BuildBackstage(scene));
        VVR_Jail jail = null;
        Level("VVR_LVL_JAIL", scene => jail = BuildJail(scene));
        PersistentDataManager.ReplaceAllSaveData(new VVR_SAVEDATA { backstageCaughtCounter = caught, aestheticObject = TutorialLevelSequence.AestheticObjects.Fish,
            hubState = hubIntroDone ? VVR_HUB.HubStates.HubGiveJobs : VVR_HUB.HubStates.Intro,
            jobState = hubIntroDone ? VVR_HUB.JobStates.GardenNight : VVR_HUB.JobStates.Garden });
        StartIn("VVR_LVL__BACKSTAGE");
        jail.postHernandez = postHernandez;
        PutOn("VVR_LVL_JAIL");

        HashSet<string> said = new HashSet<string>();
        VVRDialogueSource chaz = jail.GetComponentInChildren<VVRDialogueSource>();
        Assert.True(EngineHost.Until(() => { said.Add(Saying(chaz) ?? ""); return ActiveScene == "VVR_LVL__HUB"; }, 30f));
        Assert.Contains(scolding.Split(' '), line => said.Contains(line));
        Assert.Equal(caughtAfter, PersistentDataManager.GetBackstageCaughtCounter());
        Assert.Equal(new[] { "VVR_LVL__HUB" }, EagerScenes.instance.sceneSequence);
        Assert.Equal(hubIntroDone, VVR_HUB.instance.wasInJail);
        Assert.Equal(postHernandez, VVR_HUB.instance.postHernandez);
        if (!hubIntroDone) Assert.Equal(Backstage.BackstageStates.JobIntrusion, PersistentDataManager.GetBackstageState());
        if (postHernandez) Assert.Equal(VVR_Hernandez.HernandezLevelState.done, PersistentDataManager.GetHernandezState());
    }
}
