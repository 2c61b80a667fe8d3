// The host's side of the engine stand-in: what the engine player (the start program) and the tests do in place of
// the real player — register scene builders, boot the first scene, run frames, set input and the data folder.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        // Clears every object, scene, coroutine and timer, and starts time again from zero.
        public static void Reset()
        {
            Engine.Clear();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Random.InitState(0);
            Physics.ResetWorld();
            GvrController.ResetState();
            StandInState.Reset();
        }

        public static bool LogToConsole { get { return Application.logToConsole; } set { Application.logToConsole = value; } }
        public static string PersistentDataPath { get { return Application.persistentDataPath; } set { Application.persistentDataPath = value; } }
        public static bool QuitRequested { get { return Application.isQuitting; } }

        // A builder makes the scene's objects with `new GameObject` and AddComponent, setting their fields as the
        // scene would; Awake and OnEnable come once it returns. The build order is the order of registration.
        public static void RegisterScene(string name, Action builder)
        {
            SceneManager.builders[name] = builder;
            if (!SceneManager.buildOrder.Contains(name)) SceneManager.buildOrder.Add(name);
        }

        // Loads the first scene at once, as the player does at launch.
        public static Scene Boot(string sceneName) { return SceneManager.Build(sceneName, LoadSceneMode.Single); }

        // Makes objects into the active scene with Awake and OnEnable held until the builder returns.
        public static void Build(Action builder)
        {
            Engine.BeginDefer();
            try { builder(); }
            finally { Engine.EndDefer(); }
        }

        public static void Frame()
        {
            Time.inFrame = true;
            try { Engine.Frame(); }
            finally { Time.inFrame = false; }
        }
        public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }
        public static void Seconds(float seconds)
        {
            int frames = (int)Math.Round(seconds / Time.frameStep);
            for (int i = 0; i < frames && !Application.isQuitting; i++) Frame();
        }
        // Runs frames until the condition holds; false when it didn't within the (unscaled) time given.
        public static bool Until(Func<bool> condition, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end - 1e-5f || Application.isQuitting) return false;
                Frame();
            }
            return true;
        }

        public static void SetKey(KeyCode key, bool down) { Input.Set(key, down); }
    }
}
