// Stand-in for the engine's RenderSettings: the scene's render settings as state.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Material skybox { get; set; }
        internal static void Reset() { fog = false; skybox = null; }
    }
}
