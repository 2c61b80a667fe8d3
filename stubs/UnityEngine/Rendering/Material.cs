// Stand-in for the engine's Shader, Material and MaterialPropertyBlock: state only (property values and keywords
// are kept and can be read back; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> names = new List<string>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly ValueTable globals = new ValueTable();
        static readonly List<string> globalKeywords = new List<string>();

        Shader(string name) { this.name = name; }
        Shader() { }

        /// <summary>
        /// Any non-null name gives a shader, made on the first request and reused for later calls
        /// with that name. Unity's Shader.Find returns null for a shader it cannot find, so here a
        /// caller sees null only for a null name.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            if (!found.TryGetValue(name, out s) || s == null) found[name] = s = new Shader(name);
            return s;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id)) { id = names.Count + 1; ids[name] = id; names.Add(name); }
            return id;
        }
        internal static string NameOf(int id) { return id >= 1 && id <= names.Count ? names[id - 1] : "#" + id; }

        public static void SetGlobalFloat(string name, float value) { globals.Set(name, value); }
        public static void SetGlobalFloat(int nameID, float value) { SetGlobalFloat(NameOf(nameID), value); }
        public static float GetGlobalFloat(string name) { return globals.Get(name, 0f); }
        public static float GetGlobalFloat(int nameID) { return GetGlobalFloat(NameOf(nameID)); }
        public static void SetGlobalVector(string name, Vector4 value) { globals.Set(name, value); }
        public static void SetGlobalVector(int nameID, Vector4 value) { SetGlobalVector(NameOf(nameID), value); }
        public static Vector4 GetGlobalVector(string name) { return globals.Get(name, Vector4.zero); }
        public static Vector4 GetGlobalVector(int nameID) { return GetGlobalVector(NameOf(nameID)); }
        public static void SetGlobalColor(string name, Color value) { globals.Set(name, (Vector4)value); }
        public static void SetGlobalColor(int nameID, Color value) { SetGlobalColor(NameOf(nameID), value); }
        public static Color GetGlobalColor(string name) { return globals.Get(name, Vector4.zero); }
        public static Color GetGlobalColor(int nameID) { return GetGlobalColor(NameOf(nameID)); }
        public static void SetGlobalTexture(string name, Texture value) { globals.Set(name, value); }
        public static void SetGlobalTexture(int nameID, Texture value) { SetGlobalTexture(NameOf(nameID), value); }
        public static Texture GetGlobalTexture(string name) { return globals.Get<Texture>(name, null); }
        public static Texture GetGlobalTexture(int nameID) { return GetGlobalTexture(NameOf(nameID)); }

        public static void EnableKeyword(string keyword) { if (!globalKeywords.Contains(keyword)) globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { globalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return globalKeywords.Contains(keyword); }

        internal static void ResetGlobals() { globals.Clear(); globalKeywords.Clear(); }
    }

    public class Material : Object
    {
        Shader shaderRef;
        ValueTable values = new ValueTable();
        List<string> keywords = new List<string>();
        internal int ownerRendererId;

        public Material(Shader shader) { shaderRef = shader; name = shader == null ? "" : shader.name; }
        public Material(Material source)
        {
            shaderRef = source.shaderRef;
            name = source.name;
            values.CopyFrom(source.values);
            keywords = new List<string>(source.keywords);
        }
        Material() { }

        public Shader shader { get { return shaderRef; } set { shaderRef = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetFloat(string name, float value) { values.Set(name, value); }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.NameOf(nameID), value); }
        public float GetFloat(string name) { return values.Get(name, 0f); }
        public float GetFloat(int nameID) { return GetFloat(Shader.NameOf(nameID)); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetColor(string name, Color value) { values.Set(name, (Vector4)value); }
        public void SetColor(int nameID, Color value) { SetColor(Shader.NameOf(nameID), value); }
        public Color GetColor(string name) { return values.Get(name, name == "_Color" ? (Vector4)Color.white : Vector4.zero); }
        public Color GetColor(int nameID) { return GetColor(Shader.NameOf(nameID)); }
        public void SetVector(string name, Vector4 value) { values.Set(name, value); }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.NameOf(nameID), value); }
        public Vector4 GetVector(string name) { return values.Get(name, Vector4.zero); }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.NameOf(nameID)); }
        public void SetTexture(string name, Texture value) { values.Set(name, value); }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.NameOf(nameID), value); }
        public Texture GetTexture(string name) { return values.Get<Texture>(name, null); }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.NameOf(nameID)); }

        public void EnableKeyword(string keyword) { if (!keywords.Contains(keyword)) keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal ValueTable values = new ValueTable();

        public void Clear() { values.Clear(); }
        public void SetFloat(string name, float value) { values.Set(name, value); }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.NameOf(nameID), value); }
        public float GetFloat(string name) { return values.Get(name, 0f); }
        public float GetFloat(int nameID) { return GetFloat(Shader.NameOf(nameID)); }
        public void SetColor(string name, Color value) { values.Set(name, (Vector4)value); }
        public void SetColor(int nameID, Color value) { SetColor(Shader.NameOf(nameID), value); }
        public void SetVector(string name, Vector4 value) { values.Set(name, value); }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.NameOf(nameID), value); }
        public Vector4 GetVector(string name) { return values.Get(name, Vector4.zero); }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.NameOf(nameID)); }
    }
}
