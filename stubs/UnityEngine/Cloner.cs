// Stand-in for the engine's serializer as Instantiate and object loading use it: which fields a script keeps
// (public or [SerializeField], of a serializable type), the values a loaded object gets where the scene holds none
// (empty strings, arrays and lists, new serializable class instances; object references stay null), and clones
// whose references into the original point into the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        static bool IsEngineType(Type t) { return t.Assembly == engineAssembly; }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsValueType && IsEngineType(t)) return true;
            if (t.IsAbstract || t.IsInterface || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (IsSerializableType(f.FieldType)) yield return f;
                }
        }

        // The engine's own components keep all their state (declared below Component and Behaviour).
        static IEnumerable<FieldInfo> EngineFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields)) if (!f.IsLiteral && !f.IsInitOnly) yield return f;
        }

        // Gives a newly made script what loading it from a scene gives: no null strings, arrays, lists or
        // serializable class instances.
        internal static void FillDefaults(object target) { FillDefaults(target, 0); }
        static void FillDefaults(object target, int depth)
        {
            // This stub stops filling defaults more than 7 levels deep, while Unity's serializer
            // goes up to a depth of 10.
            if (depth > 7 || target == null || IsEngineType(target.GetType())) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object v = f.GetValue(target);
                if (v != null) { if (!(v is Object) && !f.FieldType.IsValueType && !(v is string)) FillInside(v, depth); continue; }
                object made = DefaultFor(f.FieldType, depth);
                if (made != null) f.SetValue(target, made);
            }
        }
        static void FillInside(object v, int depth)
        {
            if (v is IList) { foreach (object e in (IList)v) if (e != null && !(e is Object) && !e.GetType().IsValueType && !(e is string)) FillDefaults(e, depth + 1); }
            else FillDefaults(v, depth + 1);
        }
        static object DefaultFor(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (typeof(Object).IsAssignableFrom(t)) return null;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType) return Activator.CreateInstance(t);
            object o = New(t);
            if (o != null) FillDefaults(o, depth + 1);
            return o;
        }
        static object New(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go == null && comp == null)
            {
                Object copy = (Object)New(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject source = go ?? comp.gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            Engine.BeginDefer();
            GameObject clone;
            try
            {
                clone = CloneHierarchy(source, map);
                foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
                clone.name = source.name + "(Clone)";
                Transform t = clone.transform;
                if (parent != null)
                {
                    t.SetParent(parent, false);
                    if (worldSpace && position == null) { t.position = source.transform.position; t.rotation = source.transform.rotation; }
                }
                if (position != null) { t.position = position.Value; t.rotation = rotation.Value; }
            }
            finally { Engine.EndDefer(); }
            return go != null ? (Object)clone : map[comp];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(source.name);
            map[source] = g;
            map[source.transform] = g.transform;
            g.tag = source.tag; g.layer = source.layer;
            if (!source.activeSelf) g.SetActive(false);
            Transform st = source.transform, gt = g.transform;
            gt.localPosition = st.localPosition; gt.localRotation = st.localRotation; gt.localScale = st.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = Engine.AddComponentInternal(g, c.GetType());
                map[c] = copy;
                Behaviour b = c as Behaviour;
                if (b != null && !b.enabled) ((Behaviour)copy).enabled = false;
            }
            foreach (Transform child in st.children)
            {
                GameObject cc = CloneHierarchy(child.gameObject, map);
                cc.transform.SetParent(gt, false);
                cc.transform.localPosition = child.localPosition; cc.transform.localRotation = child.localRotation; cc.transform.localScale = child.localScale;
            }
            return g;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            bool engine = IsEngineType(from.GetType());
            foreach (FieldInfo f in engine ? EngineFields(from.GetType()) : SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, engine, 0));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, bool engine, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            Object o = v as Object;
            if (o != null) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            Type t = v.GetType();
            if (t.IsArray)
            {
                Array src = (Array)v;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), map, engine, depth + 1), i);
                return dst;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList dst = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) dst.Add(CopyValue(e, map, engine, depth + 1));
                return dst;
            }
            if (t.IsValueType || depth > 7 || !IsSerializableType(t)) return v;
            object copy = New(t);
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
