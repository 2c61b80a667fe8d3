// Stand-in helper for the engine's named property storage (material, property block, shader-global and animator
// values): values kept by name in lists, so that the stand-in's Instantiate copies them along with their owner.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    internal sealed class ValueTable
    {
        List<string> keys = new List<string>();
        List<object> values = new List<object>();

        public void Set(string key, object value)
        {
            int i = keys.IndexOf(key);
            if (i < 0) { keys.Add(key); values.Add(value); } else values[i] = value;
        }
        public bool TryGet(string key, out object value)
        {
            int i = keys.IndexOf(key);
            value = i < 0 ? null : values[i];
            return i >= 0;
        }
        public T Get<T>(string key, T fallback)
        {
            object v;
            return TryGet(key, out v) && v is T ? (T)v : fallback;
        }
        public void Clear() { keys.Clear(); values.Clear(); }
        public void CopyFrom(ValueTable other) { keys = new List<string>(other.keys); values = new List<object>(other.values); }
    }
}
