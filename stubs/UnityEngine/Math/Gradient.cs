// Stand-in for the engine's Gradient (UnityEngine.Gradient): color and alpha keys blended linearly over time; no keys gives white.
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];

        /// <summary>
        /// This always blends between keys; Unity's Gradient also has a Fixed mode, which this stub
        /// lacks.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (colorKeys != null && colorKeys.Length > 0)
            {
                int lo = -1, hi = -1;
                for (int i = 0; i < colorKeys.Length; i++)
                {
                    float t = colorKeys[i].time;
                    if (t <= time && (lo < 0 || t >= colorKeys[lo].time)) lo = i;
                    if (t > time && (hi < 0 || t < colorKeys[hi].time)) hi = i;
                }
                if (lo < 0) c = colorKeys[hi].color;
                else if (hi < 0) c = colorKeys[lo].color;
                else c = Color.Lerp(colorKeys[lo].color, colorKeys[hi].color, (time - colorKeys[lo].time) / (colorKeys[hi].time - colorKeys[lo].time));
            }
            c.a = 1f;
            if (alphaKeys != null && alphaKeys.Length > 0)
            {
                int lo = -1, hi = -1;
                for (int i = 0; i < alphaKeys.Length; i++)
                {
                    float t = alphaKeys[i].time;
                    if (t <= time && (lo < 0 || t >= alphaKeys[lo].time)) lo = i;
                    if (t > time && (hi < 0 || t < alphaKeys[hi].time)) hi = i;
                }
                if (lo < 0) c.a = alphaKeys[hi].alpha;
                else if (hi < 0) c.a = alphaKeys[lo].alpha;
                else c.a = Mathf.Lerp(alphaKeys[lo].alpha, alphaKeys[hi].alpha, (time - alphaKeys[lo].time) / (alphaKeys[hi].time - alphaKeys[lo].time));
            }
            return c;
        }
    }
}
