// Environments and materials: a scene's EnvironmentProperties pushed as shader globals when it is activated, its
// MaterialUpdateController's values, the vacuum variations of materials, blends between environments, and
// point lights that flicker.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;

public class EnvironmentTests : World
{
    static readonly Color Dusk = new Color(0.8f, 0.4f, 0.2f), Night = new Color(0.1f, 0.1f, 0.3f);

    // A scene's environment: fog, horizon and apex colours, scene light and one point light.
    static GVR.Gfx.EnvironmentProperties Environment(Transform parent, string name, Color horizon, float fogDistance, params VVR_Point[] lights)
    {
        GameObject go = Make(name, parent);
        return Add<GVR.Gfx.EnvironmentProperties>(go, "fullOpacityDistance", fogDistance, "nearHorizonColor", horizon * 0.5f, "farHorizonColor", horizon,
            "horizonColorPivotDistance", 5f, "horizonColorBlendLength", 2f, "nearApexColor", Color.white, "farApexColor", horizon,
            "apexFullOpacityDistance", 100f, "fogDensity", 0.25f, "sceneLightColor", horizon, "sceneShadowColor", Color.black,
            "pointLights", new List<VVR_Point>(lights));
    }

    static VVR_Point Light(Transform parent, Vector3 at, float intensity, float range)
    {
        return Add<VVR_Point>(Make("Light", parent, at), "intensity", intensity, "range", range);
    }

    static MaterialUpdateController Tint(GameObject go, Material m, Color tint)
    {
        return Add<MaterialUpdateController>(go, "materialsToUpdate", new List<MaterialUpdate> { new MaterialUpdate { sharedMaterial = m,
            property = new List<MaterialPropertyValue> { new MaterialPropertyValue { type = MaterialPropertyValue.PropertyType.Color, propID = "_Tint", color = tint } } } });
    }

    static Vector4 Global(string name) { return Shader.GetGlobalVector(name); }

    static void Near(Vector4 expected, Vector4 actual)
    {
        Vector4 d = expected - actual;
        Assert.True(Mathf.Abs(d.x) + Mathf.Abs(d.y) + Mathf.Abs(d.z) + Mathf.Abs(d.w) < 1e-4f, expected + " != " + actual);
    }

    // The hub at night and backstage at dusk, both built with the stone material; backstage holds two half-eaten
    // stones. Backstage opens (stacked on the hub): its fog, horizon and light are the shader globals and both
    // stones show one vacuum copy of the stone material. The player takes the headset off: the hub's values
    // are pushed, its stone tint reaching that same vacuum copy.
    [Fact]
    public void ActivatingASceneSetsItsEnvironmentAndMaterials()
    {
        Material stone = RootScene.Mat("Stone");
        var stones = new List<Renderer>();
        Level(EagerScenes.hubLevel, scene =>
        {
            scene.mEnvironmentProperties = Environment(scene.transform, "Night", Night, 30f);
            scene.defaultMaterialProperties = Tint(scene.gameObject, stone, Night);
        });
        Level(EagerScenes.backstageLevel, scene =>
        {
            RenderSettings.fog = true;
            scene.mEnvironmentProperties = Environment(scene.transform, "Dusk", Dusk, 9.9f, Light(scene.transform, new Vector3(1f, 2f, 3f), 2f, 4f));
            scene.defaultMaterialProperties = Tint(scene.gameObject, stone, Dusk);
            for (int i = 0; i < 2; i++)
            {
                GameObject go = Make("Stone" + i, scene.transform, new Vector3(i, 0, 3f));
                go.AddComponent<BoxCollider>();
                go.AddComponent<Rigidbody>().isKinematic = true;
                stones.Add(RootScene.Visual(go));
                stones[i].sharedMaterial = stone;
                Add<VVRConsumable>(go, "partialStartPercent", 0.5f);
            }
        });
        StartIn(EagerScenes.backstageLevel);
        Near(new Vector4(Dusk.r, Dusk.g, Dusk.b, 0.1f), Global("_FarHorizonColor"));
        Near(new Vector4(Dusk.r * 0.5f, Dusk.g * 0.5f, Dusk.b * 0.5f, 5f), Global("_NearHorizonColor"));
        Near(new Vector4(1f / 2.1f, 10f, 0.25f, 0f), Global("_FogParams"));
        Near((Vector4)Dusk, Global("_VVRLightColor"));
        Near(new Vector4(1f, 2f, 3f, 2f), Global("_VVR_Light0"));
        Near(new Vector4(1f / 16f, 1f, 1f, 1f), Global("_VVR_LightAtten"));
        Material vacuum = stones[0].sharedMaterial;
        Assert.Same(vacuum, stones[1].sharedMaterial);
        Assert.NotSame(stone, vacuum);
        Assert.True(vacuum.IsKeywordEnabled("VACUUM"));
        Assert.False(stone.IsKeywordEnabled("VACUUM"));
        Near((Vector4)Dusk, stone.GetVector("_Tint"));

        SoundTests.TakeOff();
        Assert.Equal(EagerScenes.hubLevel, ActiveScene);
        Near(new Vector4(Night.r, Night.g, Night.b, 1f / 30.1f), Global("_FarHorizonColor"));
        Near(Vector4.zero, Global("_VVR_Light0"));
        Near((Vector4)Night, stone.GetVector("_Tint"));
        Near((Vector4)Night, vacuum.GetVector("_Tint"));
        Assert.Same(vacuum, MaterialManager.GetMaterialVariation(stone, MaterialVariations.Vacuum));
    }

    static ElizaEnvironmentProperties Preset(Transform parent, string name, Color horizon, params VVR_Point[] lights)
    {
        return Add<ElizaEnvironmentProperties>(Make(name, parent), "farHorizonColor", horizon, "nearHorizonColor", horizon, "sceneLightColor", horizon,
            "fullOpacityDistanceMax", 20f, "pointLights", new List<VVR_Point>(lights));
    }

    // The boid terminal in the elevator's game room starts idle, blending the room to its idle preset over a
    // second; the player pulls its lever up: the room blends from there to the "on" preset, whose light
    // replaces the idle one and brightens with the blend.
    [Fact]
    public void LeverBlendsTheRoomToThePresetOfItsPower()
    {
        VVR_Point idleLight = null, onLight = null;
        ObjectPowerSwitch lever = null;
        Level("VVR_BACKSTAGE_ELEVATOR", scene =>
        {
            RenderSettings.fog = true;
            GVR.Gfx.EnvironmentProperties room = Environment(scene.transform, "Room", Color.black, 50f);
            scene.mEnvironmentProperties = room;
            idleLight = Light(scene.transform, Vector3.up, 1f, 5f);
            onLight = Light(scene.transform, Vector3.up * 2f, 4f, 5f);
            GameObject envs = Make("Environments", scene.transform);
            ElevatorEnvironments blender = Add<ElevatorEnvironments>(envs, "mainEnvironment", room);
            GameObject terminal = Make("BoidTerminal", scene.transform, new Vector3(0, 0, 2f));
            GameObject handle = Make("Lever", terminal.transform);
            handle.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.5f, 0.2f);
            handle.AddComponent<Rigidbody>().useGravity = false;
            handle.AddComponent<HingeJoint>();
            RootScene.Speaker(handle, "Switch");
            lever = Add<ObjectPowerSwitch>(handle);
            Add<BoidTerminal>(terminal, "powerLight", RootScene.Visual(Make("PowerLight", terminal.transform)),
                "powerSparks", Make("Sparks", terminal.transform).AddComponent<ParticleSystem>(), "lightOn", RootScene.Mat("On"),
                "lightOff", RootScene.Mat("Off"), "lightIdle", RootScene.Mat("Idle"), "switchSound", RootScene.Sfx(terminal.transform, "Switch"),
                "music", RootScene.Speaker(Make("Music", terminal.transform), "Music", 10f), "boidz", new List<BoidController>(),
                "spinner", Add<RotateObject>(Make("Spinner", terminal.transform)), "environmentController", blender,
                "onEnvironment", Preset(envs.transform, "On", Dusk, onLight), "idleEnvironment", Preset(envs.transform, "Idle", Night, idleLight),
                "offEnvironment", Preset(envs.transform, "Off", Color.black));
        });
        StartIn("VVR_BACKSTAGE_ELEVATOR");
        EngineHost.Seconds(1f);
        Near(new Vector4(Night.r, Night.g, Night.b, 1f / 20.1f), Global("_FarHorizonColor"));
        Near(new Vector4(0, 1f, 0, 1f), Global("_VVR_Light0"));

        Grab(lever.gameObject);
        PointAt(lever.transform.position + Vector3.up * 1.5f);
        Assert.True(EngineHost.Until(() => lever.currentLeverState == ObjectPowerSwitch.leverState.on, 2f));
        EngineHost.Seconds(0.5f);
        Vector4 half = Global("_FarHorizonColor");
        Assert.InRange(half.x, Night.r + 0.2f, Dusk.r - 0.2f);
        Assert.False(idleLight.gameObject.activeSelf);
        Assert.InRange(Global("_VVR_Light0").w, 1.5f, 2.5f);
        EngineHost.Seconds(0.6f);
        Near(new Vector4(Dusk.r, Dusk.g, Dusk.b, 1f / 20.1f), Global("_FarHorizonColor"));
        Near(new Vector4(0, 2f, 0, 4f), Global("_VVR_Light0"));
        Near((Vector4)Dusk, Global("_VVRLightColor"));
    }

    // A lit scene with a lost light first in its list, a light without falloff, a fire, and more lights than the
    // shader's four slots: the lost one is skipped, the next four fill the slots, and as the environment has
    // moving lights the fire's flicker (60 to 90 % of its strength) reaches the shader every frame.
    [Fact]
    public void FirstFourLightsReachTheShaderAndTheFireFlickersThere()
    {
        Level("VVR_LVL_JOBSUNSET", scene =>
        {
            VVR_Point plain = Light(scene.transform, Vector3.zero, 1f, 2f), fire = Light(scene.transform, Vector3.right, 5f, 2f);
            plain.noAttenuation = true;
            Add<FireFlicker>(fire.gameObject, "baseIntensity", 5f, "baseRange", 2f);
            VVR_Point lost = Light(scene.transform, Vector3.zero, 1f, 1f);
            Object.DestroyImmediate(lost.gameObject);
            scene.mEnvironmentProperties = Environment(scene.transform, "Sunset", Dusk, 10f, lost, plain, fire,
                Light(scene.transform, Vector3.up, 1f, 1f), Light(scene.transform, Vector3.up, 1f, 1f), Light(scene.transform, Vector3.forward, 7f, 1f));
            Set(scene.mEnvironmentProperties, "hasMovingLights", true);
        });
        StartIn("VVR_LVL_JOBSUNSET");
        Assert.Equal(5, EagerScenes.instance.activeScene.mEnvironmentProperties.pointLights.Count);
        Assert.Equal(0f, Global("_VVR_LightAtten").x);
        Assert.Equal(1f, Global("_VVR_Light3").w);
        var seen = new HashSet<float>();
        for (int i = 0; i < 30; i++)
        {
            EngineHost.Frame();
            float w = Global("_VVR_Light1").w;
            Assert.InRange(w, 3f, 4.5f);
            seen.Add(w);
        }
        Assert.True(seen.Count > 20);
    }

    // What the manager hands out for a material: itself for Static, the ghost material for Ghost, and for
    // Vacuum one copy with the VACUUM keyword made on first request (a material that has the keyword already is
    // its own vacuum variation; none at all means the default vacuum material's).
    [Theory]
    [InlineData("plain", MaterialVariations.Static, "same")]
    [InlineData("plain", MaterialVariations.Ghost, "ghost")]
    [InlineData("plain", MaterialVariations.Vacuum, "copy")]
    [InlineData("vacuum", MaterialVariations.Vacuum, "same")]
    [InlineData("none", MaterialVariations.Vacuum, "default copy")]
    public void MaterialVariationsAreMadeOnceAndShared(string material, MaterialVariations variation, string expected)
    {
        StartIn("VVR_LVL_BASIC");
        MaterialManager manager = Object.FindObjectOfType<MaterialManager>();
        Material m = material == "none" ? null : RootScene.Mat("Rock");
        if (material == "vacuum") m.EnableKeyword("VACUUM");
        Assert.False(MaterialManager.HasVacuumMaterial(m));
        Material got = MaterialManager.GetMaterialVariation(m, variation);
        Assert.Same(got, MaterialManager.GetMaterialVariation(m, variation));
        switch (expected)
        {
            case "same": Assert.Same(m, got); break;
            case "ghost": Assert.Same(manager.GhostedMat, got); break;
            case "copy":
            case "default copy":
                Assert.NotSame(m ?? manager.DefaultVacMat, got);
                Assert.True(got.IsKeywordEnabled("VACUUM"));
                Assert.Equal((m ?? manager.DefaultVacMat).name, got.name);
                break;
        }
        if (m != null) Assert.True(MaterialManager.HasVacuumMaterial(m));
    }
}
