// Stand-in for the engine's Renderer, MeshRenderer, LineRenderer and TrailRenderer: state only (materials,
// property blocks, line positions and widths kept; nothing is drawn). Renderer.material gives the renderer its own
// copy of the shared material on first use, as the engine does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool on = true;
        Material[] mats = new Material[0];
        ValueTable block = new ValueTable();

        public bool enabled
        {
            get { return on; }
            set { if (on == value) return; on = value; Engine.Refresh(this); }
        }
        internal override bool IsSwitchedOn { get { return on; } }

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; }
        }
        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = value == null ? new Material[0] : (Material[])value.Clone(); } }

        Material Own(int i)
        {
            int id = GetInstanceID();
            Material m = mats[i];
            if (m == null) m = new Material((Shader)null);
            else if (m.ownerRendererId == id) return m;
            else m = new Material(m) { name = m.name + " (Instance)" };
            m.ownerRendererId = id;
            return mats[i] = m;
        }
        public Material material
        {
            get { if (mats.Length == 0) mats = new Material[1]; return Own(0); }
            set { sharedMaterial = value; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < mats.Length; i++) Own(i); return (Material[])mats.Clone(); }
            set { sharedMaterials = value; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) block.Clear(); else block.CopyFrom(properties.values);
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.values.CopyFrom(block); }

        // World-space box around what the renderer draws: the mesh's bounds through the transform.
        public Bounds bounds { get { return WorldBounds(); } }
        internal virtual Bounds WorldBounds()
        {
            MeshFilter f = GetComponent<MeshFilter>();
            Mesh m = f == null ? null : f.sharedMesh;
            if (m == null) return new Bounds(transform.position, Vector3.zero);
            return Transformed(m.bounds, transform.localToWorldMatrix);
        }

        internal static Bounds Transformed(Bounds b, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center), e = b.extents, ext = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float sum = 0f;
                for (int j = 0; j < 3; j++) sum += Math.Abs(m[i, j]) * e[j];
                ext[i] = sum;
            }
            return new Bounds(c, ext * 2f);
        }
        internal static Bounds Around(IList<Vector3> points)
        {
            Vector3 min = points[0], max = points[0];
            foreach (Vector3 p in points)
            {
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        List<Vector3> points = new List<Vector3> { Vector3.zero, new Vector3(0, 0, 1) };
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get { return points.Count; }
            set
            {
                int n = Math.Max(0, value);
                while (points.Count > n) points.RemoveAt(points.Count - 1);
                while (points.Count < n) points.Add(Vector3.zero);
            }
        }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Count) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            points[index] = position;
        }
        public Vector3 GetPosition(int index) { return index >= 0 && index < points.Count ? points[index] : Vector3.zero; }
        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < points.Count; i++) points[i] = positions[i];
        }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }

        internal override Bounds WorldBounds()
        {
            if (points.Count == 0) return new Bounds(transform.position, Vector3.zero);
            List<Vector3> world = points;
            if (!useWorldSpace) world = points.ConvertAll(p => transform.TransformPoint(p));
            // Only the points are boxed, so the box has no thickness from startWidth or endWidth.
            // Unity's line bounds also take in the drawn width.
            return Around(world);
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
    }
}
