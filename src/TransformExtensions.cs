/*
 * Sets a layer on a transform's GameObject and, recursively, on every descendant.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static void SetLayer(this Transform trans, int layer)
    {
        trans.gameObject.layer = layer;
        foreach (Transform child in trans)
        {
            child.SetLayer(layer);
        }
    }
}
