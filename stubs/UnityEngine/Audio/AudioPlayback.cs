// Stand-in for the engine's audio playback as AudioSource and GvrAudioSource share it: a play position that runs
// in game time (Time.time) at |pitch| speed, computed when asked; no sound output.
using System;

namespace UnityEngine
{
    [Serializable]
    internal sealed class AudioPlayback
    {
        public AudioClip clip;
        public float volume = 1f, pitchValue = 1f;
        public bool loop, mute, playOnAwake = true;
        bool playing, paused;
        float anchorTime, anchorPos, pendingPos, oneShotEnd = -1f, oneShotLeft;

        static float Now { get { return Time.time; } }
        float Speed { get { return Math.Abs(pitchValue); } }
        float Length { get { return clip == null ? 0f : clip.length; } }

        // Brings the state up to the present: a clip that has run to its end without loop stops.
        void Settle()
        {
            if (!playing || paused) return;
            if (clip == null) { playing = false; return; }
            if (!loop && RawPos() >= Length) { playing = false; anchorPos = 0f; pendingPos = 0f; }
        }
        float RawPos() { return anchorPos + Math.Max(0f, Now - anchorTime) * Speed; }

        public bool isPlaying
        {
            get
            {
                Settle();
                bool shot = oneShotEnd >= 0f && !paused && Now < oneShotEnd;
                return (playing && !paused) || shot;
            }
        }

        public float time
        {
            get
            {
                Settle();
                if (!playing) return pendingPos;
                float p = paused ? anchorPos : RawPos();
                float len = Length;
                if (loop && len > 0f) p %= len;
                return Math.Min(p, len);
            }
            set
            {
                float p = Math.Max(0f, Math.Min(value, Length));
                Settle();
                if (playing) { anchorPos = p; anchorTime = Math.Max(Now, anchorTime); }
                else pendingPos = p;
            }
        }

        public int timeSamples
        {
            get { return clip == null ? 0 : (int)(time * clip.frequency); }
            set { if (clip != null) time = (float)value / clip.frequency; }
        }

        public float pitch
        {
            get { return pitchValue; }
            set { Rebase(); pitchValue = value; }
        }

        public void SetClip(AudioClip c)
        {
            if (ReferenceEquals(c, clip)) return;
            Stop();
            clip = c;
        }

        // Moves the anchor to now so that a change of speed applies from now on.
        void Rebase()
        {
            Settle();
            if (!playing || paused) return;
            float now = Now;
            if (now > anchorTime) { anchorPos = RawPos(); anchorTime = now; }
            if (loop && Length > 0f) anchorPos %= Length;
        }

        public void Play(float delay)
        {
            if (clip == null) return;
            // Play on a paused clip goes on from where it stands, as UnPause does.
            if (!(playing && paused)) anchorPos = pendingPos;
            playing = true; paused = false;
            pendingPos = 0f;
            anchorTime = Now + Math.Max(0f, delay);
        }

        public void PlayOneShot(AudioClip shot)
        {
            if (shot == null) return;
            float end = Now + (Speed > 0f ? shot.length / Speed : float.PositiveInfinity);
            if (paused) { oneShotLeft = Math.Max(oneShotLeft, end - Now); return; }
            oneShotEnd = Math.Max(oneShotEnd, end);
        }

        public void Stop()
        {
            playing = false; paused = false;
            anchorPos = 0f; pendingPos = 0f;
            oneShotEnd = -1f; oneShotLeft = 0f;
        }

        public void Pause()
        {
            if (paused) return;
            Settle();
            if (playing) { anchorPos = RawPos(); anchorTime = Now; }
            oneShotLeft = oneShotEnd > Now ? oneShotEnd - Now : 0f;
            oneShotEnd = -1f;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            anchorTime = Now;
            if (oneShotLeft > 0f) oneShotEnd = Now + oneShotLeft;
            oneShotLeft = 0f;
        }

        // A cloned source (its playback copied from the original's) starts silent: the copy knows it is not its owner's.
        int ownerId;
        internal AudioPlayback Of(Object owner)
        {
            int id = owner.GetInstanceID();
            if (ownerId != id) { ownerId = id; Stop(); }
            return this;
        }
    }
}
