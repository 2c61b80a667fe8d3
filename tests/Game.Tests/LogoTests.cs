using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LogoTests : World
{
    // The logo scene holds VVR_ROOT's load at 0.9 while the fades run, swaps the logos behind the full fade,
    // and lets VVR_ROOT in only once the last fade has ended.
    [Fact]
    public void LogoHoldsRootUntilTheFadesEnd()
    {
        EngineHost.Boot("VVR_LOGO");
        VVR_LOGO logo = Object.FindObjectOfType<VVR_LOGO>();
        Material fade = SceneKit.Get<Renderer>(logo, "fadeImage").sharedMaterial;
        EngineHost.Seconds(5.5f);
        AsyncOperation load = SceneKit.Get<AsyncOperation>(logo, "rootLoadOperation");
        Assert.Equal(0.9f, load.progress, 3);
        Assert.False(load.isDone);
        Assert.Equal("VVR_LOGO", SceneManager.GetActiveScene().name);
        Assert.True(GameObject.Find("StudioLogo").activeSelf);
        Assert.False(GameObject.Find("Logos").transform.Find("GameLogo").gameObject.activeSelf);
        Assert.True(EngineHost.Until(() => load.isDone, 2f));
        Assert.Equal(1f, fade.GetFloat("_Alpha"));
        Assert.Equal("VVR_ROOT", SceneManager.GetActiveScene().name);
        Assert.True(Time.time > 6f);
    }
}
