// Stand-in helper: resets the static state this part of the engine stand-in keeps (shader globals, RenderSettings,
// VRSettings, InputTracking recenters), for the host's reset between runs.
namespace UnityEngine
{
    internal static class StandInState
    {
        internal static void Reset()
        {
            Shader.ResetGlobals();
            RenderSettings.Reset();
            VR.VRSettings.Reset();
            VR.InputTracking.Reset();
        }
    }
}
