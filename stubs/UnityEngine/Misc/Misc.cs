// Stand-in for the engine's ShaderVariantCollection, Gizmos, GUILayout and Resources: editor drawing and asset
// housekeeping that do nothing here.
namespace UnityEngine
{
    public sealed class ShaderVariantCollection : Object
    {
        public void WarmUp() { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class GUILayout
    {
        /// <summary>
        /// Always returns false here, whereas in Unity it returns true on the frame the button is
        /// clicked.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
    }
    public sealed class GUILayoutOption { }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Completed(); }
    }
}
