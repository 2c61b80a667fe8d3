// Stand-in for the engine's Input: key state that the host sets between frames (EngineHost.SetKey).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow
    }

    public static class Input
    {
        static readonly Dictionary<KeyCode, bool> held = new Dictionary<KeyCode, bool>();
        static readonly Dictionary<KeyCode, int> changedFrame = new Dictionary<KeyCode, int>();

        internal static void Reset() { held.Clear(); changedFrame.Clear(); }
        internal static void Set(KeyCode key, bool down)
        {
            if (GetKey(key) == down) return;
            held[key] = down;
            changedFrame[key] = Time.InputFrame;
        }
        static bool ChangedNow(KeyCode key)
        {
            int f;
            return changedFrame.TryGetValue(key, out f) && f == Time.frameCount;
        }

        public static bool GetKey(KeyCode key) { bool b; return held.TryGetValue(key, out b) && b; }
        public static bool GetKeyDown(KeyCode key) { return GetKey(key) && ChangedNow(key); }
        public static bool GetKeyUp(KeyCode key) { return !GetKey(key) && ChangedNow(key); }
        /// <summary>
        /// Only keys passed to Set are checked, so a mouse press never counts here; the engine's
        /// anyKeyDown is also true in the frame a mouse button goes down.
        /// </summary>
        public static bool anyKeyDown { get { foreach (KeyCode k in held.Keys) if (GetKeyDown(k)) return true; return false; } }
    }
}
