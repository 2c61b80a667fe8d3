// Stand-in for the engine's player loop: the object registry, messages sent by reflection in the engine's order
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy), Invoke, and Destroy at the end
// of the frame. An exception in one message is logged and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static int deferDepth;
        static readonly List<Component> deferred = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();

        class InvokeEntry { public MonoBehaviour target; public string method; public float time; public float repeat; }
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

        internal static void Clear()
        {
            foreach (GameObject go in gameObjects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            gameObjects.Clear(); behaviours.Clear(); deferred.Clear(); destroyQueue.Clear(); invokes.Clear();
            deferDepth = 0;
            Coroutines.Clear();
        }

        internal static void Register(GameObject go) { gameObjects.Add(go); }

        internal static List<GameObject> LiveGameObjects()
        {
            gameObjects.RemoveAll(g => g.destroyed);
            return new List<GameObject>(gameObjects);
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static List<T> Collect<T>(GameObject go, bool children, bool parents, bool includeInactive)
        {
            List<T> result = new List<T>();
            if (children) CollectDown(go.transform, includeInactive, result);
            else if (parents)
            {
                for (Transform t = go.transform; t != null; t = t.parent)
                    if (includeInactive || t.gameObject.activeInHierarchy) AddMatches(t.gameObject, result);
            }
            else AddMatches(go, result);
            return result;
        }
        static void CollectDown<T>(Transform t, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            AddMatches(t.gameObject, result);
            foreach (Transform c in t.children.ToArray()) CollectDown(c, includeInactive, result);
        }
        static void AddMatches<T>(GameObject go, List<T> result)
        {
            foreach (Component c in go.components) if (!c.destroyed && c is T) result.Add((T)(object)c);
        }

        internal static void Subtree(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            foreach (Transform c in t.children) Subtree(c, into);
        }

        internal static void SetScene(GameObject go, SceneData scene)
        {
            List<GameObject> all = new List<GameObject>();
            Subtree(go.transform, all);
            foreach (GameObject g in all) g.sceneData = scene;
        }

        // ---- components and their Awake/OnEnable/OnDisable ----

        internal static Component AddComponentInternal(GameObject go, Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Cloner.FillDefaults(c);
            c.owner = go;
            go.components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) behaviours.Add(mb);
            if (deferDepth > 0) { c.pendingActivation = true; deferred.Add(c); }
            else Refresh(c);
            return c;
        }

        // Objects made inside a deferred block (a scene being built, a clone being made) get Awake and OnEnable only
        // when the block ends, once every object and reference in it is in place, as a scene load does.
        internal static void BeginDefer() { deferDepth++; }
        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            List<Component> list = new List<Component>(deferred);
            deferred.Clear();
            foreach (Component c in list) c.pendingActivation = false;
            // The engine's own components are in place before any script wakes, as in a scene load.
            foreach (Component c in list) if (!(c is MonoBehaviour)) Refresh(c);
            foreach (Component c in list) if (c is MonoBehaviour) Refresh(c);
        }

        // Brings a component's Awake/OnEnable/OnDisable in line with its object's state. Scripts get the messages;
        // the engine's own components get the internal hooks (an audio source's play-on-awake, say).
        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.pendingActivation || c.owner == null) return;
            MonoBehaviour mb = c as MonoBehaviour;
            bool active = c.owner.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                if (mb != null) Call(c, "Awake"); else c.EngineAwake();
                if (c.destroyed) return;
                active = c.owner.activeInHierarchy;
            }
            bool on = active && c.IsSwitchedOn && c.awoken;
            if (on && !c.enabledState)
            {
                c.enabledState = true;
                if (mb != null) Call(c, "OnEnable"); else c.EngineEnable();
            }
            else if (!on && c.enabledState)
            {
                c.enabledState = false;
                if (mb != null) Call(c, "OnDisable"); else c.EngineDisable();
            }
            if (!active && mb != null) Coroutines.StopAll(mb);
        }

        internal static void ChangeActivation(GameObject root, Action change)
        {
            List<GameObject> all = new List<GameObject>();
            Subtree(root.transform, all);
            bool[] before = new bool[all.Count];
            for (int i = 0; i < all.Count; i++) before[i] = all[i].activeInHierarchy;
            change();
            for (int i = 0; i < all.Count; i++)
                if (before[i] != all[i].activeInHierarchy)
                    foreach (Component c in all[i].components.ToArray()) Refresh(c);
        }

        // ---- messages ----

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!methodCache.TryGetValue(type, out byName)) methodCache[type] = byName = new Dictionary<string, MethodInfo>();
            MethodInfo found;
            if (byName.TryGetValue(name, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) { found = m; break; }
                if (found != null) break;
            }
            byName[name] = found;
            return found;
        }

        internal static bool HasMethod(Object target, string name) { return FindMethod(target.GetType(), name) != null; }

        internal static object CallMethod(Object target, string name, object arg, bool hasArg)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new object[] { hasArg ? arg : (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) };
            try
            {
                object result = m.Invoke(target, args);
                MonoBehaviour mb = target as MonoBehaviour;
                if (result is IEnumerator && mb != null) return mb.StartCoroutine((IEnumerator)result);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void Call(Object target, string name) { CallMethod(target, name, null, false); }
        internal static void Call(Object target, string name, object arg) { CallMethod(target, name, arg, true); }

        internal static void SendMessage(GameObject go, string name, object arg, bool hasArg)
        {
            // A name that no script on the object defines is silently skipped here; Unity's
            // SendMessage by default logs an error that the message has no receiver.
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) CallMethod(c, name, arg, hasArg);
        }

        // Physics messages (OnTriggerEnter, OnCollisionEnter, OnJointBreak...) reach every script on the object,
        // switched off or not, as in the engine.
        internal static void SendPhysicsMessage(GameObject go, string name, object arg)
        {
            if (go == null) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed && c.awoken) CallMethod(c, name, arg, true);
        }

        static MonoBehaviour[] Snapshot()
        {
            behaviours.RemoveAll(b => b.destroyed);
            return behaviours.ToArray();
        }

        internal static void RunStarts()
        {
            foreach (MonoBehaviour b in Snapshot())
                if (!b.destroyed && b.enabledState && !b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
        }

        internal static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Snapshot())
                if (!b.destroyed && b.enabledState && b.started && HasMethod(b, message)) Call(b, message);
        }

        internal static void BroadcastAll(string message)
        {
            foreach (MonoBehaviour b in Snapshot())
                if (!b.destroyed && b.awoken && HasMethod(b, message)) Call(b, message);
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => i.target == target && (method == null || i.method == method));
        }
        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invokes.Exists(i => i.target == target && i.method == method);
        }
        internal static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.ToArray())
            {
                if (i.target == null) { invokes.Remove(i); continue; }
                if (i.time > Time.time + 1e-5f) continue;
                if (i.repeat > 0) i.time += i.repeat; else invokes.Remove(i);
                Call(i.target, i.method);
            }
        }

        // ---- Destroy ----

        internal static void QueueDestroy(Object obj, float when)
        {
            if (obj.destroyQueued && when >= Time.time) return;
            obj.destroyQueued = true;
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, when));
        }

        internal static void ProcessDestroys()
        {
            foreach (KeyValuePair<Object, float> e in destroyQueue.ToArray())
            {
                if (e.Value > Time.time + 1e-5f) continue;
                destroyQueue.Remove(e);
                DestroyNow(e.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null) { DestroyGameObject(go); return; }
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed. Destroy the game object instead."); return; }
            Component c = obj as Component;
            if (c != null)
            {
                DisableForDestroy(c);
                EndComponent(c);
                c.owner.components.Remove(c);
                return;
            }
            obj.destroyed = true;
            if (obj is ScriptableObject) Call(obj, "OnDestroy");
        }

        static void DisableForDestroy(Component c)
        {
            if (!c.enabledState) return;
            c.enabledState = false;
            if (c is MonoBehaviour) Call(c, "OnDisable"); else c.EngineDisable();
        }
        static void EndComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Coroutines.StopAll(mb);
                CancelInvoke(mb, null);
                if (c.awoken && !c.destroyed) Call(c, "OnDestroy");
            }
            c.destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            Subtree(go.transform, all);
            foreach (GameObject g in all) foreach (Component c in g.components.ToArray()) DisableForDestroy(c);
            foreach (GameObject g in all) foreach (Component c in g.components.ToArray()) EndComponent(c);
            foreach (GameObject g in all) g.destroyed = true;
            go.transform.Detach();
        }

        // ---- the frame ----

        internal static void Frame()
        {
            Time.BeginFrame();
            SceneManager.ProcessLoads();
            RunStarts();
            if (Time.timeScale > 0f)
            {
                // Exactly one FixedUpdate and one physics step run per frame here, so
                // WaitForFixedUpdate also resumes once per frame; Unity runs as many fixed steps
                // as the elapsed game time calls for, which may be none or several.
                Broadcast("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Coroutines.Resume(Coroutines.Phase.Fixed);
            }
            RunStarts();
            Broadcast("Update");
            RunInvokes();
            Coroutines.Resume(Coroutines.Phase.Update);
            Broadcast("LateUpdate");
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            ProcessDestroys();
        }
    }
}
