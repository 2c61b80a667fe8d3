// Stand-in for the engine's LayerMask and the project's layer names (the engine's built-in layers, then the
// game's own from 8 up, in the order the scripts name them).
namespace UnityEngine
{
    [System.Serializable]
    public struct LayerMask
    {
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Grabbable", "Held", "Vacuum", "Vacuumed", "Teleport", "DontTeleportThrough", "FaceHugger", "UniqueCollision"
        };

        int mask;
        public int value { get { return mask; } set { mask = value; } }
        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int i) { return new LayerMask { mask = i }; }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < names.Length; i++) if (names[i] == layerName && layerName != "") return i;
            return -1;
        }
        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] : ""; }
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }
}
