/*
 * Extension helpers for Unity types. GetCopyOf uses reflection to copy writable properties and
 * fields declared on the exact runtime type from one component onto another. The AddComponent
 * overload adds a new T to a GameObject and then fills it through GetCopyOf.
 */
using System;
using System.Reflection;
using UnityEngine;

public static class ExtensionMethods
{
    public static void ResetTransformation(this Transform trans)
    {
        trans.position = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = new Vector3(1, 1, 1);
    }
    public static void AddTorqueAtPosition(this Rigidbody rb, Vector3 force, Vector3 position)
    {
        rb.AddTorque(force);
        rb.AddForceAtPosition(force, position);
    }
    public static T GetCopyOf<T>(this Component comp, T other) where T : Component
    {
        Type type = comp.GetType();
        // On a mismatch it returns null, so the AddComponent overload then returns null although
        // the component was already added.
        if (type != other.GetType()) return null; // type mis-match
        // DeclaredOnly limits copying to members of this exact type; inherited members keep their
        // values.
        BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Default | BindingFlags.DeclaredOnly;
        PropertyInfo[] pinfos = type.GetProperties(flags);
        foreach (var pinfo in pinfos)
        {
            if (pinfo.CanWrite)
            {
                try
                {
                    pinfo.SetValue(comp, pinfo.GetValue(other, null), null);
                }
                catch { } // In case of NotImplementedException being thrown. For some reason specifying that exception didn't seem to catch it, so I didn't catch anything specific.
            }
        }
        FieldInfo[] finfos = type.GetFields(flags);
        foreach (var finfo in finfos)
        {
            // Field copies run outside any try block, unlike the property copies above.
            finfo.SetValue(comp, finfo.GetValue(other));
        }
        return comp as T;
    }

    public static T AddComponent<T>(this GameObject go, T toAdd) where T : Component
    {
        T newComp = go.AddComponent<T>().GetCopyOf<T>(toAdd);
        return newComp;
    }
}
