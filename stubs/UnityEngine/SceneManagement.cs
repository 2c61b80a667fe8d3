// Stand-in for the engine's SceneManager, Scene and AsyncOperation. Scenes are not written here: the host registers
// a builder per scene name (EngineHost.RegisterScene) that makes the scene's objects; a scene with no builder loads
// empty. Loads happen at the start of the next frame; an async load's progress stops at 0.9 while
// allowSceneActivation is false, and, as in the engine, holds back the loads queued after it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal float progressValue;
        internal bool done;
        bool allow = true;
        public bool isDone { get { return done; } }
        public float progress { get { return progressValue; } }
        /// <summary>
        /// Stored but never read: loads here finish in the order they were asked for, unlike Unity,
        /// where priority decides the order in which queued async operations run.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get { return allow; } set { allow = value; } }
        internal static AsyncOperation Completed() { return new AsyncOperation { progressValue = 1f, done = true }; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        static int nextHandle;
        public readonly int handle = ++nextHandle;
        public string name;
        public bool loaded = true;
    }

    public struct Scene
    {
        readonly SceneData data;
        internal Scene(SceneData d) { data = d; }
        internal SceneData Data { get { return data; } }
        public string name { get { return data == null ? null : data.name; } }
        public string path { get { return data == null ? "" : "Assets/Scenes/" + data.name + ".unity"; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
        public int buildIndex { get { return data == null ? -1 : SceneManager.BuildIndex(data.name); } }
        public int handle { get { return data == null ? 0 : data.handle; } }
        /// <summary>
        /// A scene still waiting in the load queue counts as invalid here, because its loaded flag
        /// is false, unlike Unity, where such a scene is valid though not yet loaded.
        /// </summary>
        public bool IsValid() { return data != null && data.loaded; }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            if (data == null) return roots.ToArray();
            foreach (GameObject go in Engine.LiveGameObjects())
                if (go.sceneData == data && go.transform.parent == null) roots.Add(go);
            return roots.ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
        public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
        public override bool Equals(object o) { return o is Scene && ((Scene)o).data == data; }
        public override int GetHashCode() { return data == null ? 0 : data.handle; }
    }

    public static class SceneManager
    {
        class PendingLoad { public SceneData scene; public LoadSceneMode mode; public AsyncOperation op; }

        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<string> buildOrder = new List<string>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<PendingLoad> pending = new List<PendingLoad>();
        static SceneData active, building, dontDestroy;

        public static int sceneCount { get { return scenes.FindAll(s => s.loaded).Count; } }

        internal static void Reset()
        {
            builders.Clear(); buildOrder.Clear(); scenes.Clear(); pending.Clear();
            dontDestroy = new SceneData { name = "DontDestroyOnLoad" };
            active = new SceneData { name = "Untitled" };
            scenes.Add(active);
            building = null;
        }

        internal static int BuildIndex(string name) { return buildOrder.IndexOf(name); }
        internal static SceneData SceneForNewObjects() { return building ?? active; }
        internal static void MoveToDontDestroy(GameObject root) { Engine.SetScene(root, dontDestroy); }

        public static Scene GetActiveScene() { return new Scene(active); }
        public static Scene GetSceneAt(int index) { return new Scene(scenes[index]); }
        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData s in scenes) if (s.name == name && s.loaded) return new Scene(s);
            foreach (SceneData s in scenes) if (s.name == name) return new Scene(s);
            return new Scene(null);
        }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) return false;
            active = scene.Data;
            return true;
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null || !scene.IsValid()) throw new ArgumentException("Gameobject is not a root in a scene, or the scene is not loaded");
            Engine.SetScene(go, scene.Data);
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            pending.Insert(0, new PendingLoad { scene = Loading(sceneName), mode = mode });
        }
        // A scene being loaded is already known by name, not yet loaded.
        static SceneData Loading(string name)
        {
            SceneData s = new SceneData { name = name, loaded = false };
            scenes.Add(s);
            return s;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            PendingLoad p = new PendingLoad { scene = Loading(sceneName), mode = mode, op = new AsyncOperation() };
            pending.Add(p);
            return p.op;
        }

        public static bool UnloadScene(Scene scene)
        {
            if (!scene.IsValid()) return false;
            Unload(scene.Data);
            return true;
        }
        /// <summary>
        /// Unloads at once, within this call, and then returns an operation that is already
        /// finished, unlike Unity, which unloads over later frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene) { UnloadScene(scene); return AsyncOperation.Completed(); }

        static void Unload(SceneData s)
        {
            foreach (GameObject go in Engine.LiveGameObjects())
                if (go.sceneData == s && go.transform.parent == null) Engine.DestroyNow(go);
            s.loaded = false;
            scenes.Remove(s);
            if (active == s) active = scenes.Find(x => x.loaded);
        }

        // Runs at the start of each frame: a plain load completes now; an async one advances its progress and
        // completes once at 0.9 with activation allowed. Loads finish in the order they were asked for.
        internal static void ProcessLoads()
        {
            foreach (PendingLoad q in pending)
                if (q.op != null && q.op.progressValue < 0.9f) q.op.progressValue = Mathf.Min(0.9f, q.op.progressValue + 0.3f);
            while (pending.Count > 0)
            {
                PendingLoad p = pending[0];
                if (p.op != null && (p.op.progressValue < 0.9f || !p.op.allowSceneActivation)) return;
                pending.RemoveAt(0);
                Build(p.scene, p.mode);
                if (p.op != null) { p.op.progressValue = 1f; p.op.done = true; }
            }
        }

        internal static Scene Build(string name, LoadSceneMode mode) { return Build(Loading(name), mode); }
        static Scene Build(SceneData scene, LoadSceneMode mode)
        {
            string name = scene.name;
            if (mode == LoadSceneMode.Single)
                foreach (SceneData s in scenes.ToArray()) if (s != scene && s.loaded) Unload(s);
            scene.loaded = true;
            if (mode == LoadSceneMode.Single || active == null) active = scene;
            Action builder;
            SceneData outer = building;
            building = scene;
            Engine.BeginDefer();
            try
            {
                if (builders.TryGetValue(name, out builder)) builder();
                else Debug.Log("Scene '" + name + "' has no builder: loaded empty");
            }
            finally
            {
                building = outer;
                Engine.EndDefer();
            }
            return new Scene(scene);
        }
    }
}
