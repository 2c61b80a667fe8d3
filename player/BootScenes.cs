// The boot scenes' objects, built in code as the scene files would hold them (scenes are not written here),
// registered with the engine stand-in by scene name.
using System.Reflection;
using UnityEngine;
using static SceneKit;

public static class BootScenes
{
    public const float LogoFadeTime = 1f;

    public static void Register()
    {
        EngineHost.RegisterScene("VVR_LOGO", BuildLogo);
        EngineHost.RegisterScene("VVR_ROOT", RootScene.Build);
        foreach (string level in EagerScenes.sceneNames)
        {
            string name = level;
            EngineHost.RegisterScene(name, () => Level(name));
        }
    }

    // Scenes the saved progress can stand on: a level saves itself as the last scene when activated.
    static readonly string[] checkpoints = { "VVR_LVL_JOBKITCHEN", EagerScenes.backstageLevel };

    // A level scene's objects: its root object with its EagerScene; a level's own objects go under it. The underhub scenes
    // are the admin's.
    public static EagerScene Level(string sceneName)
    {
        // Every level holds a loader, so that a level started on its own brings in VVR_ROOT.
        Add<EagerMasterLoader>(Make("Loader", Make("EagerMasterLoader").transform));
        GameObject root = Make(sceneName);
        EagerScene scene = Add<EagerScene>(root, "sceneName", sceneName, "playerPos", Vector3.zero,
            "isCheckpoint", System.Array.IndexOf(checkpoints, sceneName) >= 0, "adminScene", sceneName.StartsWith("VVR_UNDERHUB_"));
        return scene;
    }

    // The first scene: the camera, the fade quad in front of it, and the two logos.
    static void BuildLogo()
    {
        GameObject camera = Make("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        GameObject fade = Make("Fade", camera.transform, new Vector3(0, 0, 0.5f));
        MeshRenderer fadeRenderer = fade.AddComponent<MeshRenderer>();
        fadeRenderer.sharedMaterial = new Material(Shader.Find("Fade"));
        fade.SetActive(false);
        GameObject logos = Make("Logos");
        GameObject gameLogo = Make("GameLogo", logos.transform);
        GameObject studioLogo = Make("StudioLogo", logos.transform);
        studioLogo.SetActive(false);
        VVR_LOGO logo = Add<VVR_LOGO>(Make("Logo"), "fadeTime", LogoFadeTime, "fadeImage", fadeRenderer,
            "shaderCollection1", new ShaderVariantCollection(), "logoTransform", logos.transform, "vvrLogo", gameLogo);
        // The other logo field holds the studio logo.
        foreach (FieldInfo f in typeof(VVR_LOGO).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            if (f.FieldType == typeof(GameObject) && f.Name != "vvrLogo") f.SetValue(logo, studioLogo);
    }
}
