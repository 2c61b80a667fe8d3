// What a scene file would hold, written in code: objects with their components, and fields set as the
// inspector sets them (private [SerializeField] fields too).
using System;
using System.Reflection;
using UnityEngine;

public static class SceneKit
{
    /// <summary>
    /// Without a parent the object starts at the scene root; with one, worldPositionStays false
    /// keeps the default local position, rotation and scale, so it lands at the parent's origin.
    /// </summary>
    public static GameObject Make(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static GameObject Make(string name, Transform parent, Vector3 localPosition)
    {
        GameObject go = Make(name, parent);
        // Set after parenting, so the position is relative to the parent, or a world position when
        // there is none.
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>
    /// fieldsAndValues alternates names and values, e.g. ("radius", 0.1f); each name must be a
    /// string and needs a value after it.
    /// </summary>
    public static T Add<T>(GameObject go, params object[] fieldsAndValues) where T : Component
    {
        // An existing component of type T is reused, so a second Add sets fields on it instead of
        // adding another.
        T c = go.GetComponent<T>() ?? go.AddComponent<T>();
        for (int i = 0; i < fieldsAndValues.Length; i += 2) Set(c, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
        return c;
    }

    public static FieldInfo Field(Type type, string field)
    {
        // Walks up the base types with DeclaredOnly, because a private field declared on a base
        // class is not returned when asking the derived type.
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        // A misspelled or absent name throws MissingFieldException with the type and field,
        // stopping the build.
        throw new MissingFieldException(type.Name, field);
    }

    public static void Set(object target, string field, object value)
    {
        FieldInfo f = Field(target.GetType(), field);
        // Static fields are written with a null target; a value of the wrong type makes SetValue
        // throw.
        f.SetValue(f.IsStatic ? null : target, value);
    }

    public static T Get<T>(object target, string field)
    {
        FieldInfo f = Field(target.GetType(), field);
        return (T)f.GetValue(f.IsStatic ? null : target);
    }

    public static void SetStatic(Type type, string field, object value) { Field(type, field).SetValue(null, value); }
    public static T GetStatic<T>(Type type, string field) { return (T)Field(type, field).GetValue(null); }

    // A blank placeholder clip for missing art, with the length the game's timing needs.
    public static AudioClip Clip(string name, float seconds = 1f)
    {
        // Mono at 1000 samples a second, so samples equal milliseconds: 0.25 s gives 250; Max
        // keeps at least one sample, e.g. for 0 s.
        return AudioClip.Create(name, Mathf.Max(1, (int)(seconds * 1000)), 1, 1000, false);
    }
}
