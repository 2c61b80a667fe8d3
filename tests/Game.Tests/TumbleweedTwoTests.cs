// The second tumbleweed job (VVR_LVL_JOBTUMBLEWEED_TWO): three tumblers on the speeding belt, the derailer and the
// falling moon, then the backstage; the vacuum instead earns the bad review.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static BackstageWorld;
using static RootScene;
using static SceneKit;

public class TumbleweedTwoTests : BackstageWorld
{
    JobTumbleweedTwo job;
    GameObject tumbleweed, pete, lilPete, leafblower, derailerGO;
    Rigidbody moon, derailPiece;
    ConveyorLooper conveyor;
    TumbleweedTalk mouth;

    // A tumbler with its voice; with no contact solver in the stand-in the belt can't carry it, so it floats in place.
    GameObject Tumbler(string name, Transform root, Vector3 pos)
    {
        GameObject t = Prop(name, root, pos, 0.3f);
        Body(t);
        Talker(t);
        Add<VVRConsumable>(t, "totalVacuumValue", 2f, "destroyOnConsume", true);
        return t;
    }

    static JobReviewScriptableObject Review(string client)
    {
        JobReviewScriptableObject r = ScriptableObject.CreateInstance<JobReviewScriptableObject>();
        r.mReview = new JobReview { clientName = client };
        return r;
    }

    // The desert: the belt (12 links, 7 units ahead back to 1) with Mr. Weed near and the Petes further on, the leaf
    // blower, boards, moon, the derailer (off) and a rail piece at the far end; the player starts in the trigger.
    void BuildDesert()
    {
        JobLevel("VVR_LVL_JOBTUMBLEWEED_TWO", scene =>
        {
            scene.backstageSpawnPos = 3;
            Transform root = scene.transform;
            GameObject belt = Make("Conveyor", root, new Vector3(0f, 0.5f, 0f));
            List<ConveyorLink> links = new List<ConveyorLink>();
            for (int i = 0; i < 12; i++)
            {
                GameObject link = Make("Link" + i, belt.transform);
                Body(link);
                Make("Flat", link.transform, new Vector3(0f, 0.1f, 0f)).AddComponent<BoxCollider>().size = new Vector3(1f, 0.05f, 0.5f);
                links.Add(Add<ConveyorLink>(link));
            }
            Speaker(belt);
            Add<AudioLoop>(belt, "loop", new AudioClipSettings { clip = Clip("Belt", 2f) });
            Add<AudioEvent>(belt, "alwaysPlay", new[] { new AudioClipSettings { clip = Clip("Motor", 1f) } });
            conveyor = Add<ConveyorLooper>(belt, "start", Make("BeltStart", root, new Vector3(0f, 0.5f, 7f)).transform,
                "end", Make("BeltEnd", root, new Vector3(0f, 0.5f, 1f)).transform, "linkList", links);
            tumbleweed = Tumbler("MrWeed", root, new Vector3(0f, 0.9f, 1.2f));
            mouth = Add<TumbleweedTalk>(Make("Mouth", tumbleweed.transform), "asl", Add<AudioSourceLoudness>(tumbleweed), "particleEmitThreshold", 0.5f,
                "particleSystem", On<ParticleSystem>("Dust", tumbleweed.transform));
            pete = Tumbler("Pete", root, new Vector3(-1f, 0.9f, 5f));
            lilPete = Tumbler("LilPete", root, new Vector3(1f, 0.9f, 5f));
            GameObject pedestal = Make("Pedestal", root, new Vector3(0.5f, -0.3f, 1f));
            Add<SpawnScale>(pedestal);
            leafblower = Prop("LeafBlower", root, new Vector3(0.5f, 0f, 1f));
            Body(leafblower);
            Add<ObjectBase>(leafblower);
            GameObject moonGO = Prop("Moon", root, new Vector3(0f, 20f, 30f), 3f), rail = Prop("Rail", root, new Vector3(0f, 0.5f, 8f), 0.5f);
            moon = Body(moonGO);
            derailPiece = Body(rail);
            derailerGO = Make("Derailer", root, new Vector3(0f, 0.5f, 7f));
            Trigger(derailerGO, 1f);
            Add<Derailer>(derailerGO);
            derailerGO.SetActive(false);
            TumbleweedTwoScriptableObject content = ScriptableObject.CreateInstance<TumbleweedTwoScriptableObject>();
            content.dialogue = Dialogue<TumbleweedTwoDialogue>();
            content.dialogue.intro = Voiced("intro", 0.5f);
            content.dialogue.whistles = new List<NPCDialogueClip>(Lines("whistle", 2));
            content.dialogue.mrWeedRespawn = new List<NPCDialogueClip>(Lines("mrWeedRespawn", 2));
            content.dialogue.lilPeetRespawn = new List<NPCDialogueClip>(Lines("lilPeetRespawn", 2));
            content.tumbleSectionOne = content.tumbleSectionTwo = content.tumbleSectionThree = 5.5f;
            GameObject start = Make("StartTrigger", root);
            Trigger(start, 1f);
            job = Add<JobTumbleweedTwo>(root.gameObject, "tumbleTwoContent", content, "startTrigger", Add<ObjectTrigger>(start),
                "tumbleweed", tumbleweed, "pete", pete, "lilPete", lilPete, "derailColliders", new List<Collider> { rail.GetComponent<Collider>() },
                "derailRB", new List<Rigidbody> { derailPiece }, "derailMesh", new List<MeshRenderer> { rail.GetComponent<MeshRenderer>() },
                "derailer", derailerGO.GetComponent<Derailer>(), "moon", moon, "moonSparks", On<ParticleSystem>("Sparks", moonGO.transform),
                "moonSparkSound", Sfx(moonGO.transform, "MoonSparks"), "respawnPoint", new Vector3(0f, 1.5f, 6f), "conveyor", conveyor,
                "leafblower", leafblower, "pedestal", pedestal, "scoreText", On<TextMesh>("Score", root), "fallText", On<TextMesh>("Falls", root),
                "timeText", On<TextMesh>("Time", root), "goodReview", Review("Good"), "badReview", Review("Bad"));
        });
    }

    static string SavedReview()
    {
        SerializableDictionary<int, JobReview> reviews = PersistentDataManager.GetJobReviews();
        int i = JobReviewUtility.JobStateToReviewIndex(VVR_HUB.JobStates.Tumbleweed2);
        return reviews.ContainsKey(i) ? reviews[i].clientName : null;
    }

    // The tumblers wake and talk (Mr. Weed's mouth opening with his voice), the belt speeds up to 8, the derailer
    // throws links off, the rail and the moon fall, Lil' Pete groans, the good review is saved, and it's backstage.
    [Fact]
    public void TumblersRideUntilTheDerailerAndTheMoonFallsBackstage()
    {
        BuildDesert();
        StartJob("VVR_LVL_JOBTUMBLEWEED_TWO", VVR_HUB.JobStates.Tumbleweed2);
        Assert.True(EngineHost.Until(() => !tumbleweed.GetComponent<Rigidbody>().isKinematic, 1f));
        Assert.True(EngineHost.Until(() => mouth.transform.localScale.x > 1.01f, 2f));
        Assert.True(EngineHost.Until(() => conveyor.speed == 8f, 30f));
        Assert.True(EngineHost.Until(() => derailerGO.activeSelf, 10f));
        Assert.True(EngineHost.Until(() => Saying(lilPete.GetComponent<VVRDialogueSource>()) == "groan", 5f));
        Assert.True(moon.velocity.y < 0f && derailPiece.useGravity);
        Assert.Contains(conveyor.linkList, l => l.broken);
        Assert.False(leafblower.activeSelf);
        Assert.Equal("Good", SavedReview());
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__BACKSTAGE", 5f));
        Assert.Equal("Tumbleweed", GameObject.Find("JobDisplay3").GetComponentsInChildren<TextMesh>()[0].text);
    }

    // The vacuum's first click saves the bad review; once Mr. Weed is sucked up it's backstage, the links teleport ground.
    [Fact]
    public void VacuumingATumblerGivesTheBadReviewAndGoesBackstage()
    {
        BuildDesert();
        StartJob("VVR_LVL_JOBTUMBLEWEED_TWO", VVR_HUB.JobStates.Tumbleweed2);
        Assert.True(EngineHost.Until(() => !tumbleweed.GetComponent<Rigidbody>().isKinematic, 1f));
        SwitchToVacuum();
        VVRDialogueSource weed = tumbleweed.GetComponent<VVRDialogueSource>();
        Assert.True(SuckAt(tumbleweed.transform.position, () => tumbleweed == null));
        Assert.Equal("Bad", SavedReview());
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__BACKSTAGE", 5f));
        Assert.All(conveyor.linkList, l => Assert.Equal(LayerMask.NameToLayer("Teleport"), l.gameObject.layer));
    }

    // A tumbler knocked below the ground says its respawn line, is put back and tossed up a second later, and counted.
    [Fact]
    public void KnockedOffTumblerRespawnsWithItsLineAndCountsAFall()
    {
        BuildDesert();
        StartJob("VVR_LVL_JOBTUMBLEWEED_TWO", VVR_HUB.JobStates.Tumbleweed2);
        Assert.True(EngineHost.Until(() => !lilPete.GetComponent<Rigidbody>().isKinematic, 1f));
        lilPete.transform.position = new Vector3(1f, -1f, 5f);
        Assert.True(EngineHost.Until(() => Saying(lilPete.GetComponent<VVRDialogueSource>()) == "lilPeetRespawn0", 1f));
        Assert.True(EngineHost.Until(() => job.falls == 1, 2f));
        Assert.Equal("1", job.fallText.text);
        Assert.Equal(new Vector3(1.5f, 1.5f, 6f), lilPete.transform.position);
        EngineHost.Frames(2);
        Assert.True(lilPete.GetComponent<Rigidbody>().velocity.y > 0f);
    }
}
