// Stand-in for the engine's Time: one fixed step per frame, so runs repeat exactly.
namespace UnityEngine
{
    public static class Time
    {
        public const float frameStep = 1f / 60f;
        static float scale = 1f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get { return frameStep * scale; } }
        public static float unscaledDeltaTime { get { return frameStep; } }
        public static float fixedDeltaTime { get { return frameStep; } set { } }
        public static float fixedTime { get { return time; } }
        public static float timeScale { get { return scale; } set { scale = value; } }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time; } }
        public static int frameCount { get; private set; }
        internal static bool inFrame;

        internal static void Reset() { time = 0; unscaledTime = 0; frameCount = 0; scale = 1f; inFrame = false; }
        internal static void BeginFrame()
        {
            frameCount++;
            time += deltaTime;
            unscaledTime += frameStep;
        }
        // The frame in which a state set by the host now is first seen.
        internal static int InputFrame { get { return inFrame ? frameCount : frameCount + 1; } }
    }
}
