// Stand-in for the engine's ParticleSystem: state only. It knows whether it plays (a non-looping system stops once
// its duration and its particles' lifetime have passed, in game time) and keeps its settings; no particles are
// simulated. Modules are structs that write through to their system, as in the engine.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            float value;
            public MinMaxCurve(float constant) { value = constant; }
            public float constant { get { return value; } set { this.value = value; } }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem s) { system = s; }
            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
            public MinMaxCurve rate { get { return system.emissionRate; } set { system.emissionRate = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem s) { system = s; }
            public float radius { get { return system.shapeRadius; } set { system.shapeRadius = value; } }
        }

        internal bool emissionEnabled = true;
        internal MinMaxCurve emissionRate = 10f;
        internal float shapeRadius = 1f;
        bool playing, paused;
        float playStart;

        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; } = true;
        public float duration { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;
        public float startSpeed { get; set; } = 5f;
        public float startLifetime { get; set; } = 5f;
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        // Host-facing: particles emitted by Emit since the system was last cleared.
        public int EmittedCount { get; private set; }

        // A clone (its state copied from the original's) starts stopped: the copied owner id is not its own.
        int stateOwner;
        void Settle()
        {
            if (stateOwner != GetInstanceID()) { stateOwner = GetInstanceID(); playing = paused = false; EmittedCount = 0; }
            if (playing && !paused && !loop && Time.time - playStart >= duration + startLifetime) playing = false;
        }
        public bool isPlaying { get { Settle(); return playing && !paused; } }
        public bool isPaused { get { Settle(); return paused; } }
        public bool isStopped { get { Settle(); return !playing && !paused; } }

        ParticleSystem[] Targets(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }
        public void Play() { Play(true); }
        public void Play(bool withChildren) { foreach (ParticleSystem p in Targets(withChildren)) p.PlaySelf(); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (ParticleSystem p in Targets(withChildren)) { p.playing = false; p.paused = false; } }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (ParticleSystem p in Targets(withChildren)) p.PauseSelf(); }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (ParticleSystem p in Targets(withChildren)) p.EmittedCount = 0; }
        /// <summary>
        /// Only the count grows, and a negative count adds nothing. No particle is created, unlike
        /// Unity's Emit, which creates that many particles.
        /// </summary>
        public void Emit(int count) { Settle(); EmittedCount += Math.Max(0, count); }

        void PlaySelf()
        {
            Settle();
            if (paused) { playStart = Time.time - pausedAt; paused = false; playing = true; return; }
            if (playing) return;
            playing = true;
            playStart = Time.time;
        }
        float pausedAt;
        void PauseSelf()
        {
            Settle();
            if (!playing || paused) return;
            paused = true;
            pausedAt = Time.time - playStart;
        }

        internal override void EngineEnable() { if (playOnAwake) PlaySelf(); }
        internal override void EngineDisable() { playing = false; paused = false; }
    }
}
