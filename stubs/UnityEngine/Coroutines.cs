// Stand-in for the engine's coroutines and yield instructions: yield null, WaitForSeconds (game time),
// WaitForFixedUpdate, WaitForEndOfFrame, a Coroutine or nested IEnumerator (waited for), CustomYieldInstruction
// and AsyncOperation. A coroutine stops when its owner is deactivated or destroyed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal Coroutines.Runner runner;
        internal Coroutine(Coroutines.Runner r) { runner = r; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    internal static class Coroutines
    {
        internal enum Phase { Fixed, Update, EndOfFrame }

        internal sealed class Runner
        {
            public MonoBehaviour owner;
            public IEnumerator root;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object waitFor;
            public int waitFrame;
            public float resumeTime;
            public bool done;
        }

        static readonly List<Runner> runners = new List<Runner>();

        internal static void Clear() { runners.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner == null ? "null" : owner.name) + "' is inactive!");
                return null;
            }
            Runner r = new Runner { owner = owner, root = routine };
            r.stack.Push(routine);
            runners.Add(r);
            Coroutine handle = new Coroutine(r);
            Step(r);
            return handle;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Runner r in runners.ToArray()) if (r.owner == owner && r.root == routine) Finish(r);
        }
        internal static void Stop(MonoBehaviour owner, Coroutine c)
        {
            if (c != null && c.runner.owner == owner) Finish(c.runner);
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Runner r in runners.ToArray()) if (ReferenceEquals(r.owner, owner)) Finish(r);
        }

        static void Finish(Runner r) { r.done = true; r.stack.Clear(); runners.Remove(r); }

        // Runs the coroutine until it yields something to wait for, or ends.
        static void Step(Runner r)
        {
            r.waitFor = null;
            while (!r.done && r.stack.Count > 0)
            {
                IEnumerator top = r.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(r);
                    return;
                }
                if (r.done) return;
                if (!moved)
                {
                    r.stack.Pop();
                    continue;
                }
                object cur = top.Current;
                IEnumerator nested = cur as IEnumerator;
                if (nested != null) { r.stack.Push(nested); continue; }
                r.waitFor = cur;
                r.waitFrame = Time.frameCount;
                WaitForSeconds w = cur as WaitForSeconds;
                if (w != null) r.resumeTime = Time.time + w.seconds;
                return;
            }
            Finish(r);
        }

        static bool Ready(Runner r, Phase phase)
        {
            object w = r.waitFor;
            if (w is WaitForFixedUpdate) return phase == Phase.Fixed;
            if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame;
            if (phase != Phase.Update) return false;
            if (w is WaitForSeconds) return Time.time >= r.resumeTime - 1e-5f && Time.frameCount > r.waitFrame;
            Coroutine c = w as Coroutine;
            if (c != null) return c.runner.done;
            AsyncOperation op = w as AsyncOperation;
            if (op != null) return op.isDone;
            return Time.frameCount > r.waitFrame;
        }

        internal static void Resume(Phase phase)
        {
            foreach (Runner r in runners.ToArray())
            {
                if (r.done) continue;
                if (r.owner == null) { Finish(r); continue; }
                if (Ready(r, phase)) Step(r);
            }
        }
    }
}
