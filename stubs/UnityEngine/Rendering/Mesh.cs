// Stand-in for the engine's Mesh and MeshFilter: mesh data and bounds as state (nothing is drawn). MeshFilter.mesh
// gives the filter its own copy of the shared mesh on first use, as the engine does.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        int[] tris = new int[0];
        Bounds meshBounds;
        internal int ownerFilterId;

        // A primitive's mesh (named after its PrimitiveType, as GameObject.CreatePrimitive makes it) gets the
        // primitive's bounds.
        public override string name
        {
            get { return base.name; }
            set
            {
                base.name = value;
                if (verts.Length > 0) return;
                switch (value)
                {
                    case "Sphere": case "Cube": meshBounds = new Bounds(Vector3.zero, Vector3.one); break;
                    case "Capsule": case "Cylinder": meshBounds = new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f)); break;
                    case "Plane": meshBounds = new Bounds(Vector3.zero, new Vector3(10f, 0f, 10f)); break;
                    case "Quad": meshBounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)); break;
                }
            }
        }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        public Vector3[] vertices { get { return Copy(verts); } set { verts = Copy(value); } }
        public Vector3[] normals { get { return Copy(norms); } set { norms = Copy(value); } }
        public Vector2[] uv { get { return Copy(uvs); } set { uvs = Copy(value); } }
        public Color[] colors { get { return Copy(cols); } set { cols = Copy(value); } }
        // Assigning triangles recalculates the bounds, as in the engine.
        public int[] triangles { get { return Copy(tris); } set { tris = Copy(value); RecalculateBounds(); } }
        public int vertexCount { get { return verts.Length; } }
        public Bounds bounds { get { return meshBounds; } set { meshBounds = value; } }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { meshBounds = new Bounds(); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            meshBounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Area-weighted face normals summed per vertex.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                // A triangle with an index past the vertex array is skipped, because the triangles
                // setter checks no indices. Unity instead rejects, with an error, any triangles
                // that reference missing vertices.
                if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                Vector3 f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        internal Mesh CopyFor(int filterId)
        {
            Mesh m = new Mesh();
            m.verts = Copy(verts); m.norms = Copy(norms); m.uvs = Copy(uvs); m.cols = Copy(cols); m.tris = Copy(tris);
            m.meshBounds = meshBounds;
            m.name = name + " Instance";
            m.ownerFilterId = filterId;
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        public Mesh sharedMesh { get { return shared; } set { shared = value; } }
        public Mesh mesh
        {
            get
            {
                if (shared != null && shared.ownerFilterId != GetInstanceID()) shared = shared.CopyFor(GetInstanceID());
                return shared;
            }
            set { shared = value; }
        }
    }
}
