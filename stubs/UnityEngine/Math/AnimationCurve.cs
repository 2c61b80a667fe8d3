// Stand-in for the engine's AnimationCurve (UnityEngine.AnimationCurve): keyframed curve evaluated by cubic Hermite interpolation, clamped outside its keys.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve() { keys = new Keyframe[0]; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        // Keys need not be sorted: finds the last key at or before time and the first key after it.
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            int lo = -1, hi = -1, first = 0, last = 0;
            for (int i = 0; i < keys.Length; i++)
            {
                float t = keys[i].time;
                if (t < keys[first].time) first = i;
                if (t >= keys[last].time) last = i;
                if (t <= time && (lo < 0 || t >= keys[lo].time)) lo = i;
                if (t > time && (hi < 0 || t < keys[hi].time)) hi = i;
            }
            // Outside its keys this curve always holds the end key's value; the engine's curve
            // follows its preWrapMode and postWrapMode instead, and this stub has neither.
            if (lo < 0) return keys[first].value;
            if (hi < 0) return keys[last].value;
            Keyframe k0 = keys[lo], k1 = keys[hi];
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float dt = k1.time - k0.time;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
                 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
        }
    }
}
