// Stand-in for the engine's UnityEngine.VR VRSettings and InputTracking: settings and recenter requests as state.
namespace UnityEngine.VR
{
    public static class VRSettings
    {
        // Host-settable; the engine takes them from the headset.
        public static int eyeTextureWidth { get; set; } = 1280;
        public static int eyeTextureHeight { get; set; } = 1440;
        internal static void Reset() { eyeTextureWidth = 1280; eyeTextureHeight = 1440; }
    }

    public static class InputTracking
    {
        // Host-facing: how many times the game has asked to recenter the headset's tracking.
        public static int RecenterCount { get; private set; }
        public static void Recenter() { RecenterCount++; }
        internal static void Reset() { RecenterCount = 0; }
    }
}
