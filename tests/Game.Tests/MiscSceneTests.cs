using UnityEngine;
using Xunit;
using static SceneKit;

// Scenes with code of their own and no story link: each runs from its scene's activation to what its code does.
// Which level held the words and the wind is not known; they stand in levels of the list with no code.
public class MiscSceneTests : World
{
    // The words hang one at a time where they grow in; pulling one off on the leash breaks its joint and the
    // next word of the sentence grows in, recolouring the ground and re-spawning the props around.
    [Fact]
    public void PullingAWordOffBringsTheNext()
    {
        WordsSceneManager words = null;
        Material ground = RootScene.Mat("Ground");
        Level("VVR_LVL_JACOBS_LADDER", scene =>
        {
            GameObject prop = Make("Prop", scene.transform);
            prop.SetActive(false);
            ObjectSpawner spawner = Add<ObjectSpawner>(Make("Spawner", scene.transform), "objects", new[] { prop }, "sampleNumber", 3);
            words = Add<WordsSceneManager>(Make("Words", scene.transform), "sentence1", "Where Do We", "spawnPoint", Make("SpawnPoint", scene.transform, new Vector3(0, 0, 2f)).transform,
                "groundMat", ground, "objSpawn", spawner);
        });
        StartIn("VVR_LVL_JACOBS_LADDER");
        GameObject first = GameObject.Find("where");
        Assert.True(EngineHost.Until(() => first.GetComponent<FixedJoint>() != null, 3f));
        GameObject[] propsBefore = (GameObject[])Get<ObjectSpawner>(words, "objSpawn").pointObjects.Clone();

        Grab(first);
        Swipe(new Vector2(0.5f, 0.8f), new Vector2(0.5f, 0.2f));
        Assert.True(EngineHost.Until(() => first.GetComponent<FixedJoint>() == null, 3f));
        Assert.True(EngineHost.Until(() => GameObject.Find("do") != null, 1f));
        Assert.Contains(first, words.deadWords);
        Assert.Equal(new Vector3(0, 0, 2f), GameObject.Find("do").transform.position);
        Assert.NotEqual(0f, ground.GetFloat("_Hue"));
        Assert.DoesNotContain(propsBefore[0], Get<ObjectSpawner>(words, "objSpawn").pointObjects);
    }

    // From the sixth word on a word takes its colour from one of the first four, and no extra text is left behind.
    [Fact]
    public void LateWordsLeaveNoExtraText()
    {
        WordsSceneManager words = null;
        Level("VVR_LVL_JACOBS_LADDER", scene =>
        {
            GameObject prop = Make("Prop", scene.transform);
            prop.SetActive(false);
            ObjectSpawner spawner = Add<ObjectSpawner>(Make("Spawner", scene.transform), "objects", new[] { prop }, "sampleNumber", 3);
            words = Add<WordsSceneManager>(Make("Words", scene.transform), "sentence1", "Where Do We Go From Here", "spawnPoint", Make("SpawnPoint", scene.transform, new Vector3(0, 0, 2f)).transform,
                "groundMat", RootScene.Mat("Ground"), "objSpawn", spawner);
        });
        StartIn("VVR_LVL_JACOBS_LADDER");
        foreach (string word in new[] { "where", "do", "we", "go", "from" })
        {
            GameObject hanging = null;
            Assert.True(EngineHost.Until(() => (hanging = GameObject.Find(word)) != null && hanging.GetComponent<FixedJoint>() != null, 3f));
            Object.DestroyImmediate(hanging.GetComponent<FixedJoint>());
        }
        Assert.True(EngineHost.Until(() => GameObject.Find("here") != null, 1f));
        EngineHost.Frame();
        Assert.Equal(6, Object.FindObjectsOfType<TextMesh>().Length);
    }

    // The propeller's spin sets the wind: calm settings when still, full gust settings at one turn a second.
    [Fact]
    public void PropellerSpinSetsTheWind()
    {
        Rigidbody propeller = null;
        WindWakerWindSpawner wind = null;
        Level("VVR_LVL_TURBINE", scene =>
        {
            wind = Make("Wind", scene.transform).AddComponent<WindWakerWindSpawner>();
            propeller = Make("Propeller", scene.transform).AddComponent<Rigidbody>();
            propeller.useGravity = false;
            propeller.angularDrag = 0f;
            propeller.gameObject.AddComponent<WindController>().myGenerator = wind;
        });
        StartIn("VVR_LVL_TURBINE");
        Assert.Equal(1f, wind._windSpeedMin);
        Assert.Equal(0.2f, wind._windVector.z, 4);
        propeller.angularVelocity = new Vector3(0, 0, 2f);
        EngineHost.Frame();
        Assert.Equal(5f, wind._windSpeedMin);
        Assert.Equal(25f, wind._windSpeedMax);
        Assert.Equal(0.01f, wind.spawnTimeRangeSecondsMin, 4);
        Assert.Equal(2.2f, wind._windVector.z, 4);
    }

    // The bait scene's swarm hovers at its height over whatever it follows.
    [Fact]
    public void BaitSwarmHoversOverItsTarget()
    {
        GameObject bait = null, swarm = null;
        Level("VVR_LVL_BAIT", scene =>
        {
            bait = Make("Bait", scene.transform, new Vector3(1, 0, 3));
            swarm = Make("Swarm", scene.transform);
            Add<BaitScene>(Make("BaitScene", scene.transform), "follow", bait, "swarm", swarm, "height", 2.5f);
        });
        StartIn("VVR_LVL_BAIT");
        bait.transform.position = new Vector3(-2, 1, 4);
        EngineHost.Frame();
        Assert.Equal(new Vector3(-2, 3.5f, 4), swarm.transform.position);
    }
}
