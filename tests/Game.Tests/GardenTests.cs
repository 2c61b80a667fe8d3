// The garden, VVR_LVL_JOBGARDEN: find Sprinkletooth, carry him to the planter, water the flowers, pot the special
// flower and set it down; it always dies and the job completes. Entered with the headset Chaz hands over in the hub.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;
using static JobKit;

public class GardenTests : JobWorld
{
    /// <summary>
    /// The JobGarden built on the level's root object; the tests read its non-public fields such as
    /// gardenState, specialFlower and sprinklesIsMoving through Get.
    /// </summary>
    JobGarden garden;
    ObjectPinwheel sprinkles;
    ObjectBase wrongObject;
    ObjectWaterCan can;
    /// <summary>
    /// The same list instance is handed to JobGarden as its flowers field, so the tests see the
    /// garden's own flower objects.
    /// </summary>
    List<GameObject> flowers;
    Pot pot;

    /// <summary>
    /// Builds the hub, registers the garden level's builder, then enters the job. The builder is
    /// registered before EnterJob so the level is built from it when the job loads it.
    /// </summary>
    void EnterGarden()
    {
        Hub();
        Level("VVR_LVL_JOBGARDEN", scene =>
        {
            Transform s = scene.transform;
            // Makes an inactive child, used for the smash effects, the petal parent, the special
            // bloom and the extra water spots.
            GameObject Off(string name) { GameObject g = Make(name, s); g.SetActive(false); return g; }
            sprinkles = Prop<ObjectPinwheel>("Sprinkletooth", s, new Vector3(0, -0.5f, 2.5f));
            Set(sprinkles, "rotator", Make("Pinwheel", sprinkles.transform).AddComponent<RotateObject>());
            Set(sprinkles, "asl", sprinkles.gameObject.AddComponent<AudioSourceLoudness>());
            // The only entry in seekingWrongObjects; the seek helper waits for Sprinkletooth to
            // move exactly onto this object's position.
            wrongObject = Prop<ObjectBase>("HangingBasket", s, new Vector3(1, -0.5f, 2), true);
            GameObject rustle = Make("Rustling", s);
            RootScene.Speaker(Make("RustleSound", rustle.transform));
            Make("RustleDust", rustle.transform).AddComponent<ParticleSystem>();
            // The planter trigger only counts Sprinkletooth through objectCheck, and it also
            // serves as sprinkleRestingTrigger and sprinklesRestingPosition.
            ObjectTrigger planter = Trigger("Planter", s, new Vector3(1.5f, -0.5f, 1.5f), 0.6f);
            planter.objectCheck = sprinkles.gameObject;
            can = Prop<ObjectWaterCan>("WateringCan", s, new Vector3(0.5f, 0.5f, 1f));
            MakeCan(can);
            RootScene.Speaker(can.gameObject);
            Add<AudioEvent>(can.gameObject, "alwaysPlay", new[] { new AudioClipSettings { clip = Clip("Boing", 0.2f) } });
            can.gameObject.AddComponent<LaunchBack>();
            // Two saplings 0.6 apart at the same height; the run waters both, and the second test
            // leaves flowers[1] for last.
            flowers = new List<GameObject> { Flower("Flower0", s, new Vector3(-0.3f, -1.2f, 1.5f)).gameObject, Flower("Flower1", s, new Vector3(0.3f, -1.2f, 1.5f)).gameObject };
            Rigidbody petal = Make("Petal", Off("Petals").transform).AddComponent<Rigidbody>();
            pot = Prop<Pot>("Pot", s, new Vector3(-1.2f, -1.2f, 1f), true);
            PickyPot picky = Prop<PickyPot>("PickyPot", s, new Vector3(-1, -0.8f, 1.2f), true);
            // Both pots get smash particles and an empty shard array, but only pot is listed in
            // breakablePots; picky is the unbreakablePot.
            foreach (Pot p in new[] { pot, picky }) { p.smashParticles = Off("Smash"); p.smashPieces = new ObjectShard[0]; }
            // A trigger box, 0.5 on each side, that forms the mouth the special flower is carried
            // into.
            BoxCollider mouth = pot.gameObject.AddComponent<BoxCollider>();
            mouth.isTrigger = true;
            mouth.size = Vector3.one * 0.5f;
            // Add takes name and value pairs for the component's fields. The three extra placing
            // triggers sit far out at (±9, 0, ±9), while failTrigger covers the whole garden with
            // size 10 around the origin.
            garden = Add<JobGarden>(scene.gameObject, "gardenScriptable", Content<GardenScriptableObject>(0.3f, 1), "sprinklesDialogue", Voice(sprinkles.gameObject),
                "sprinkles", sprinkles, "sprinklesGO", sprinkles.gameObject, "greenhouseTrigger", Trigger("Greenhouse", s, Vector3.zero, 3),
                "wateringTrigger", Trigger("Beds", s, new Vector3(0, -1, 1.5f), 3), "sprinkleRestingTrigger", planter,
                "placingTrigger", Trigger("Shelf", s, new Vector3(1, 0.5f, 1.5f), 0.6f), "failTrigger", Trigger("Garden", s, Vector3.zero, 10),
                "placingTriggerShed", Trigger("Shed", s, new Vector3(9, 0, 9), 1), "placingTriggerTableBack", Trigger("TableBack", s, new Vector3(-9, 0, 9), 1),
                "placingTriggerTableLeft", Trigger("TableLeft", s, new Vector3(-9, 0, -9), 1), "sprinklesClang", RootScene.Speaker(Make("Clang", s)),
                "seekingWrongObjects", new[] { wrongObject }, "bucket", Make("Bucket", s, new Vector3(-1, -0.5f, 2)),
                "outsidePosition", Make("Outside", s, new Vector3(0, -0.5f, 2.5f)).transform, "sprinklesRustlingEffects", rustle,
                "shedDoor", Prop<ObjectBase>("ShedDoor", s, new Vector3(9, 0, 9), true), "wateringCan", can, "sprinklesRestingPosition", planter.transform,
                "specialFlowerChild", Off("SpecialBloom"), "flowers", flowers, "sprinkleWaterTrigger", Flower("SprinklesSpot", s, new Vector3(0, -5, -5)).gameObject,
                "additionalSprinkleWaterTriggers", new List<GameObject> { Off("Spot1"), Off("Spot2") }, "specialFlowerPetals", new List<Rigidbody> { petal },
                "normalFlowerPetals", new List<GameObject> { Make("NormalPetal", s) }, "breakablePots", new List<Pot> { pot }, "unbreakablePot", picky);
        });
        EnterJob(VVR_HUB.JobStates.Garden, "VVR_LVL_JOBGARDEN");
    }

    /// <summary>
    /// Shared by the garden level and the tipping theory. The spout sits 0.15 ahead of the can, and
    /// objectMask ~0 sets every layer bit.
    /// </summary>
    static void MakeCan(ObjectWaterCan c)
    {
        c.spout = Make("Spout", c.transform, new Vector3(0, 0, 0.15f)).transform;
        c.objectMask = ~0;
        c.sparkles = Make("Sparkles", c.transform).AddComponent<ParticleSystem>();
    }

    // A flower bed sapling: it grows as it is watered, and once grown it can be potted.
    static ObjectPlant Flower(string name, Transform parent, Vector3 pos)
    {
        GameObject go = Make(name, parent, pos);
        RootScene.Visual(go);
        go.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        // With gravity off, the sapling stays where it is placed.
        go.AddComponent<Rigidbody>().useGravity = false;
        go.layer = LayerMask.NameToLayer("Grabbable");
        ObjectPlant plant = Add<ObjectPlant>(go, "dirt", Make("Dirt", go.transform).AddComponent<ParticleSystem>(), "sapling", Make("Sapling", go.transform),
            "pop", Clip("Pop", 0.2f));
        // Starts disabled; the second test shows that watering removes ObjectPlant and the same
        // object's ObjectPottable becomes specialFlower.
        go.AddComponent<ObjectPottable>().enabled = false;
        return plant;
    }

    // The seek and the carry: the player grabs a wrong hiding spot, hovers over Sprinkletooth in the bucket, then swings
    // him about and puts him in the planter; then takes the watering can that appears.
    void FindSprinklesAndTakeTheCan()
    {
        // This is an exact position match, so it waits, up to 30 seconds, until Sprinkletooth has
        // hidden at the wrong spot.
        Assert.True(EngineHost.Until(() => sprinkles.transform.position == wrongObject.transform.position, 30f));
        EngineHost.Seconds(2f);
        Take(wrongObject.gameObject);
        EngineHost.Seconds(2f);
        Click();
        // After the click on the wrong spot, waits for him to regain full scale and stop moving
        // before pointing at him.
        Assert.True(EngineHost.Until(() => sprinkles.transform.localScale == Vector3.one && !Get<bool>(garden, "sprinklesIsMoving"), 20f));
        PointAt(sprinkles.transform.position);
        Assert.True(EngineHost.Until(() => garden.hasHoveredOver, 2f));
        Assert.True(EngineHost.Until(() => sprinkles.transform.position == Get<Transform>(garden, "outsidePosition").position, 20f));
        Take(sprinkles.gameObject);
        Assert.True(sprinkles.isGrabbed);
        // Swings the pointer round a unit circle centred at (0, -0.5, 2.5), turning 0.12 radians
        // per frame, so about 52 frames make one turn. The loop stops once his speed reaches 5, or
        // after 600 frames.
        for (int i = 0; i < 600 && sprinkles.rbVelMag < 5; i++)
        {
            PointAt(new Vector3(Mathf.Cos(i * 0.12f), Mathf.Sin(i * 0.12f) - 0.5f, 2.5f));
            EngineHost.Frame();
        }
        // Holding over the planter for 3 seconds must end with him let go, and the can then
        // appearing within 5 seconds.
        Hold(Get<ObjectTrigger>(garden, "sprinkleRestingTrigger").transform.position, 3f);
        Assert.False(sprinkles.isGrabbed);
        Assert.True(EngineHost.Until(() => can.gameObject.activeInHierarchy, 5f));
        Take(can.gameObject);
        Assert.True(can.isGrabbed);
    }

    [Fact]
    public void FindSprinklesWaterTheFlowersAndPotTheSpecialOneCompletesTheJob()
    {
        EnterGarden();
        FindSprinklesAndTakeTheCan();
        // Each sapling gets 4 seconds under the pointer. The loop walks a copy because the list is
        // the garden's own.
        foreach (GameObject f in flowers.ToArray()) Hold(f.transform.position, 4f);
        ObjectPottable special = Get<ObjectPottable>(garden, "specialFlower");
        Hold(new Vector3(1.5f, 0, 1), 1f);
        Click();
        Take(special.gameObject);
        Assert.True(special.isGrabbed);
        // Carrying the special flower into the pot's mouth trigger must leave it potted.
        Carry(special.transform.position, pot.transform.position);
        Assert.True(special.isPotted);
        Take(special.gameObject);
        // Setting it on the shelf trigger ends the job: the hub loads, and the saved job state
        // moves on to Sunset.
        Hold(Get<ObjectTrigger>(garden, "placingTrigger").transform.position, 3f);
        Assert.True(EngineHost.Until(() => ActiveScene == "VVR_LVL__HUB", 30f));
        Assert.True(EngineHost.Until(() => PersistentDataManager.GetJobState() == VVR_HUB.JobStates.Sunset, 10f));
    }

    // With one flower left unwatered the garden keeps waiting: that flower becomes the special one only once it is
    // watered.
    [Fact]
    public void TheLastFlowerBecomesTheSpecialOneOnlyOnceItIsWatered()
    {
        EnterGarden();
        FindSprinklesAndTakeTheCan();
        GameObject last = flowers[1];
        Hold(flowers[0].transform.position, 4f);
        // Pointing off to the side, away from both saplings, for 5 seconds must not advance the
        // garden past Watering.
        Hold(new Vector3(1.5f, 0.5f, 1), 5f);
        Assert.Equal(JobGarden.GardenStates.Watering, Get<JobGarden.GardenStates>(garden, "gardenState"));
        Hold(last.transform.position, 4f);
        // Watering a grown sapling removes its ObjectPlant component.
        Assert.Null(last.GetComponent<ObjectPlant>());
        Assert.Equal(JobGarden.GardenStates.Potting, Get<JobGarden.GardenStates>(garden, "gardenState"));
        Assert.Same(last.GetComponent<ObjectPottable>(), Get<ObjectPottable>(garden, "specialFlower"));
    }

    // The watering can pours only while its spout points more than about 24 degrees below the horizontal: a sapling
    // in front of it grows when the can is tipped 30 degrees down, not 15.
    [Theory]
    [InlineData(15f, false)]
    [InlineData(30f, true)]
    public void TheCanWatersOnlyWhenTippedFarEnoughDown(float degreesDown, bool waters)
    {
        ObjectPlant plant = null;
        // Forward turned down about the right axis, at 2 units. For 30 degrees this gives (0, -1,
        // 1.73); for 15 degrees it gives (0, -0.52, 1.93).
        Vector3 at = Quaternion.AngleAxis(degreesDown, Vector3.right) * Vector3.forward * 2f;
        Level("VVR_LVL_BASIC", scene =>
        {
            // The can starts one unit ahead, with the sapling further out along the tipped ray.
            MakeCan(Prop<ObjectWaterCan>("WateringCan", scene.transform, Vector3.forward));
            plant = Flower("Sapling", scene.transform, at);
        });
        StartIn("VVR_LVL_BASIC");
        Take(EagerScenes.instance.activeScene.GetComponentInChildren<ObjectWaterCan>().gameObject);
        Hold(at, 8f);
        // A watered sapling loses its ObjectPlant, so the destroyed component compares equal to
        // null only when the can poured.
        Assert.Equal(waters, plant == null);
    }
}
