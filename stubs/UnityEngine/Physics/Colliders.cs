// Stand-in for the engine's Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider and PhysicMaterial.
namespace UnityEngine
{
    public class Collider : Component
    {
        bool on = true;
        bool trigger;
        PhysicMaterial sharedMat, instanceMat;

        public bool enabled { get { return on; } set { if (on == value) return; on = value; Engine.Refresh(this); } }
        internal override bool IsSwitchedOn { get { return on; } }
        internal override void EngineEnable() { Physics.colliders.Add(this); }
        internal override void EngineDisable() { Physics.colliders.Remove(this); Physics.ForgetIgnores(this); }

        public bool isTrigger { get { return trigger; } set { trigger = value; } }
        public Rigidbody attachedRigidbody { get { return owner == null ? null : Physics.BodyOf(this); } }

        public PhysicMaterial sharedMaterial { get { return sharedMat; } set { sharedMat = value; instanceMat = null; } }
        public PhysicMaterial material
        {
            get
            {
                if (instanceMat == null)
                {
                    instanceMat = sharedMat != null ? Instantiate(sharedMat) : new PhysicMaterial();
                    sharedMat = instanceMat;
                }
                return instanceMat;
            }
            set { sharedMat = instanceMat = value; }
        }

        // The world bounding box; empty when the collider is off or its object inactive, as in the engine.
        public Bounds bounds
        {
            get
            {
                if (!enabledState) return new Bounds(Vector3.zero, Vector3.zero);
                Shape s = WorldShape();
                return new Bounds((s.min + s.max) * 0.5f, s.max - s.min);
            }
        }

        public Vector3 ClosestPoint(Vector3 position) { return Geo.ClosestPoint(WorldShape(), position); }
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            return Geo.Max(b.min, Geo.Min(b.max, position));
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!enabledState || destroyed) return false;
            float dist; Vector3 normal;
            if (!Geo.Ray(WorldShape(), ray.origin, ray.direction, maxDistance, out dist, out normal)) return false;
            hitInfo = new RaycastHit(this, ray.origin + ray.direction * dist, normal, dist);
            return true;
        }

        // The world shape, rebuilt when the transform (or a parent) or the collider's settings change.
        Shape cached;
        int cachedVer = -1;
        internal void Changed() { cachedVer = -1; }
        internal virtual bool Cacheable { get { return true; } }
        internal Shape WorldShape()
        {
            Xf x = Xf.Of(transform);
            if (x.ver == cachedVer && Cacheable) return cached;
            cached = Build(x); cachedVer = x.ver;
            return cached;
        }

        // A plain collider (as RequireComponent(typeof(Collider)) makes one) is a unit box.
        internal virtual Shape Build(Xf x) { return BoxShape(x, Vector3.zero, Vector3.one); }

        internal static Shape BoxShape(Xf x, Vector3 center, Vector3 size)
        {
            float lx = x.c0.magnitude, ly = x.c1.magnitude, lz = x.c2.magnitude;
            return Shape.Box(x.Point(center), Dir(x.c0, lx, Vector3.right), Dir(x.c1, ly, Vector3.up), Dir(x.c2, lz, Vector3.forward),
                new Vector3(Mathf.Abs(size.x) * lx, Mathf.Abs(size.y) * ly, Mathf.Abs(size.z) * lz) * 0.5f);
        }
        internal static Vector3 Dir(Vector3 column, float length, Vector3 fallback) { return length > 1e-9f ? column / length : fallback; }

        // Fits a newly added collider to its object's mesh, as adding one in the engine does.
        internal bool fitted;
        internal override void EngineAwake()
        {
            if (fitted) return;
            fitted = true;
            MeshFilter mf = owner.GetComponent<MeshFilter>();
            Mesh m = mf != null ? mf.sharedMesh : null;
            if (m != null && m.bounds.size.sqrMagnitude > 0f) Fit(m.bounds);
        }
        internal virtual void Fit(Bounds b) { }
    }

    public class BoxCollider : Collider
    {
        Vector3 c = Vector3.zero, s = Vector3.one;
        public Vector3 center { get { return c; } set { c = value; fitted = true; Changed(); } }
        public Vector3 size { get { return s; } set { s = value; fitted = true; Changed(); } }
        internal override Shape Build(Xf x) { return BoxShape(x, c, s); }
        internal override void Fit(Bounds b) { c = b.center; s = b.size; Changed(); }
    }

    public class SphereCollider : Collider
    {
        Vector3 c = Vector3.zero;
        float r = 0.5f;
        public Vector3 center { get { return c; } set { c = value; fitted = true; Changed(); } }
        public float radius { get { return r; } set { r = value; fitted = true; Changed(); } }
        internal override Shape Build(Xf x)
        {
            float scale = Mathf.Max(x.c0.magnitude, Mathf.Max(x.c1.magnitude, x.c2.magnitude));
            Vector3 p = x.Point(c);
            return Shape.Capsule(p, p, Mathf.Abs(r) * scale);
        }
        internal override void Fit(Bounds b)
        {
            Changed();
            c = b.center;
            r = Mathf.Max(b.extents.x, Mathf.Max(b.extents.y, b.extents.z));
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 c = Vector3.zero;
        float r = 0.5f, h = 2f;
        int dir = 1;
        public Vector3 center { get { return c; } set { c = value; fitted = true; Changed(); } }
        public float radius { get { return r; } set { r = value; fitted = true; Changed(); } }
        public float height { get { return h; } set { h = value; fitted = true; Changed(); } }
        public int direction { get { return dir; } set { dir = value; fitted = true; Changed(); } }
        internal override Shape Build(Xf x)
        {
            Vector3 col = dir == 0 ? x.c0 : dir == 2 ? x.c2 : x.c1;
            float l0 = x.c0.magnitude, l1 = x.c1.magnitude, l2 = x.c2.magnitude;
            float along = dir == 0 ? l0 : dir == 2 ? l2 : l1;
            float across = dir == 0 ? Mathf.Max(l1, l2) : dir == 2 ? Mathf.Max(l0, l1) : Mathf.Max(l0, l2);
            float radius = Mathf.Abs(r) * across, half = Mathf.Max(0f, Mathf.Abs(h) * along * 0.5f - radius);
            Vector3 p = x.Point(c), axis = Dir(col, along, Vector3.up);
            return Shape.Capsule(p - axis * half, p + axis * half, radius);
        }
        internal override void Fit(Bounds b)
        {
            Vector3 e = b.extents;
            Changed();
            dir = e.x >= e.y && e.x >= e.z ? 0 : e.y >= e.z ? 1 : 2;
            c = b.center;
            h = e[dir] * 2f;
            r = dir == 0 ? Mathf.Max(e.y, e.z) : dir == 1 ? Mathf.Max(e.x, e.z) : Mathf.Max(e.x, e.y);
        }
    }

    // A mesh collider is the box of its mesh's bounds (a unit box without a mesh).
    public class MeshCollider : Collider
    {
        Mesh mesh;
        bool isConvex;
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; fitted = true; Changed(); } }
        public bool convex { get { return isConvex; } set { isConvex = value; } }
        internal override bool Cacheable { get { return false; } }
        /// <summary>
        /// Collisions here test only the box of the mesh's bounds, and convex is stored but never
        /// read, whereas Unity tests against the mesh's triangles, or its convex hull when convex
        /// is set.
        /// </summary>
        internal override Shape Build(Xf x)
        {
            return mesh != null ? BoxShape(x, mesh.bounds.center, mesh.bounds.size) : BoxShape(x, Vector3.zero, Vector3.one);
        }
        internal override void EngineAwake()
        {
            if (fitted) return;
            fitted = true;
            MeshFilter mf = owner.GetComponent<MeshFilter>();
            if (mf != null) mesh = mf.sharedMesh;
        }
    }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f, staticFriction = 0.6f, bounciness;
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }
}
