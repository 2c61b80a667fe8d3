// Stand-in for the engine's Physics: gravity, queries, ignored pairs, and the plain step (no solver) that moves bodies, holds joints and sends trigger, collision and joint-break messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;
        static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);
        static Vector3 g = defaultGravity;
        static bool hitTriggers = true;
        public static Vector3 gravity { get { return g; } set { g = value; } }
        public static bool queriesHitTriggers { get { return hitTriggers; } set { hitTriggers = value; } }

        // Enabled colliders, bodies, joints and constant forces on active objects (kept by their enable hooks).
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        internal static readonly List<Joint> joints = new List<Joint>();
        internal static readonly List<ConstantForce> constantForces = new List<ConstantForce>();
        static readonly HashSet<long> ignored = new HashSet<long>();
        static int step;

        internal static void ResetWorld()
        {
            colliders.Clear(); bodies.Clear(); joints.Clear(); constantForces.Clear(); ignored.Clear();
            triggerPairs.Clear(); collisionPairs.Clear(); jointPairs.Clear(); events.Clear();
            Xf.Clear();
            g = defaultGravity; hitTriggers = true; step = 0;
        }

        static long Key(Object a, Object b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            if (x > y) { int t = x; x = y; y = t; }
            return ((long)x << 32) | (uint)y;
        }

        // ---- ignored pairs (forgotten when either collider is switched off or deactivated, as in the engine) ----

        public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null) return;
            // Only colliders switched on in active objects take an ignore, as in the engine.
            if (ignore && !(collider1.enabledState && collider2.enabledState)) return;
            if (ignore) ignored.Add(Key(collider1, collider2)); else ignored.Remove(Key(collider1, collider2));
        }
        internal static void ForgetIgnores(Collider c)
        {
            if (ignored.Count == 0) return;
            int id = c.GetInstanceID();
            ignored.RemoveWhere(k => (int)(k >> 32) == id || (int)(k & 0xffffffffL) == id);
        }

        // ---- bodies ----

        internal static Rigidbody BodyOf(Collider c)
        {
            for (Transform t = c.transform; !ReferenceEquals(t, null); t = t.parent)
                foreach (Component comp in t.gameObject.components)
                {
                    Rigidbody rb = comp as Rigidbody;
                    if (rb != null) return rb;
                }
            return null;
        }

        // The volume-weighted centre of the body's solid colliders, in the body's space (found once a step).
        internal static Vector3 AutoCenterOfMass(Rigidbody rb)
        {
            if (rb.autoComStep == step || rb.owner == null) return rb.autoCom;
            Vector3 sum = Vector3.zero;
            float vol = 0f;
            AddColliders(rb, rb.transform, ref sum, ref vol);
            Transform t = rb.transform;
            rb.autoCom = vol > 0f ? Quaternion.Inverse(t.rotation) * (sum / vol - t.position) : Vector3.zero;
            rb.autoComStep = step;
            return rb.autoCom;
        }
        static void AddColliders(Rigidbody rb, Transform t, ref Vector3 sum, ref float vol)
        {
            foreach (Component comp in t.gameObject.components) if (comp is Rigidbody && comp != rb) return;
            foreach (Component comp in t.gameObject.components)
            {
                Collider c = comp as Collider;
                if (c == null || !c.enabledState || c.isTrigger) continue;
                Shape s = c.WorldShape();
                float v = Math.Max(s.Volume, 1e-9f);
                sum += s.c * v; vol += v;
            }
            foreach (Transform child in t.children) AddColliders(rb, child, ref sum, ref vol);
        }

        // ---- queries ----

        static bool HitsTriggers(QueryTriggerInteraction q) { return q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && hitTriggers); }
        static bool Eligible(Collider c, int mask, QueryTriggerInteraction q)
        {
            return c.enabledState && !c.destroyed && ((1 << c.owner.layer) & mask) != 0 && (!c.isTrigger || HitsTriggers(q));
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }
        // The nearest hit along the ray.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            float len = direction.magnitude;
            if (len < 1e-9f || !(maxDistance >= 0f)) return false;
            Vector3 d = direction / len;
            bool found = false;
            float best = maxDistance;
            foreach (Collider c in colliders)
            {
                if (!Eligible(c, layerMask, queryTriggerInteraction)) continue;
                float dist; Vector3 n;
                if (Geo.Ray(c.WorldShape(), origin, d, best, out dist, out n) && (!found || dist < best))
                {
                    best = dist; found = true;
                    hitInfo = new RaycastHit(c, origin + d * dist, n, dist);
                }
            }
            return found;
        }

        // Sweeps report every collider they touch, in no particular order; one the shape overlaps at the start has
        // distance 0, point zero and the normal against the sweep, as in the engine.
        static int Sweep(Vector3 p0, Vector3 p1, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, RaycastHit[] results, List<RaycastHit> list)
        {
            float len = direction.magnitude;
            if (len < 1e-9f || !(maxDistance >= 0f)) return 0;
            Vector3 d = direction / len;
            int count = 0;
            foreach (Collider c in colliders)
            {
                if (results != null && count >= results.Length) break;
                if (!Eligible(c, layerMask, q)) continue;
                float dist; Vector3 point, n; bool initial;
                if (!Geo.Sweep(p0, p1, radius, d, maxDistance, c.WorldShape(), out dist, out point, out n, out initial)) continue;
                RaycastHit hit = initial ? new RaycastHit(c, Vector3.zero, -d, 0f) : new RaycastHit(c, point, n, dist);
                if (results != null) results[count] = hit; else list.Add(hit);
                count++;
            }
            return count;
        }

        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Sweep(ray.origin, ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction, results, null);
        }

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> list = new List<RaycastHit>();
            Sweep(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction, null, list);
            return list.ToArray();
        }

        static bool Touches(Collider c, Vector3 p, float radius)
        {
            Shape s = c.WorldShape();
            if (p.x < s.min.x - radius || p.x > s.max.x + radius || p.y < s.min.y - radius || p.y > s.max.y + radius || p.z < s.min.z - radius || p.z > s.max.z + radius) return false;
            return Geo.PointDistance(s, p) <= radius;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in colliders)
                if (Eligible(c, layerMask, queryTriggerInteraction) && Touches(c, position, radius)) list.Add(c);
            return list.ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int count = 0;
            foreach (Collider c in colliders)
            {
                if (count >= results.Length) break;
                if (Eligible(c, layerMask, queryTriggerInteraction) && Touches(c, position, radius)) results[count++] = c;
            }
            return count;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach (Collider c in colliders)
                if (Eligible(c, layerMask, queryTriggerInteraction) && Touches(c, position, radius)) return true;
            return false;
        }

        // ---- the step ----

        static readonly List<Joint> jointOrder = new List<Joint>();
        static readonly List<float> jointForce = new List<float>(), jointTorque = new List<float>();
        static readonly List<Joint> brokenJoints = new List<Joint>();
        static readonly List<float> brokenForces = new List<float>();

        internal static void Simulate(float dt)
        {
            if (dt <= 0f) return;
            step++;
            if (step % 600 == 0) Xf.Purge();
            bodies.RemoveAll(b => b.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            joints.RemoveAll(j => j.destroyed);
            constantForces.RemoveAll(f => f.destroyed);

            // Pending moves, then each kinematic body's velocity from its motion since the last step.
            foreach (Rigidbody rb in bodies)
            {
                Transform t = rb.transform;
                if (rb.hasMoveRot) { t.rotation = rb.moveRot; rb.hasMoveRot = false; }
                if (rb.hasMovePos) { t.position = rb.movePos; rb.hasMovePos = false; }
                if (rb.Dynamic) continue;
                rb.dv = rb.dw = Vector3.zero;
                if (!rb.hasPrev) { rb.kinV = rb.kinW = Vector3.zero; continue; }
                rb.kinV = (t.position - rb.prevPos) / dt;
                float angle; Vector3 axis;
                (t.rotation * Quaternion.Inverse(rb.prevRot)).ToAngleAxis(out angle, out axis);
                if (angle > 180f) angle -= 360f;
                rb.kinW = axis * (angle * Mathf.Deg2Rad / dt);
            }

            foreach (ConstantForce cf in constantForces.ToArray()) cf.Apply();

            // Gravity, forces, drag and the speed limit.
            foreach (Rigidbody rb in bodies)
            {
                if (!rb.Dynamic) continue;
                AutoCenterOfMass(rb);
                Vector3 v = rb.velocity + rb.dv, w = rb.angularVelocity + rb.dw;
                if (rb.useGravity) v += g * dt;
                rb.dv = rb.dw = Vector3.zero;
                v *= Math.Max(0f, 1f - rb.drag * dt);
                w *= Math.Max(0f, 1f - rb.angularDrag * dt);
                float wm = w.magnitude;
                if (wm > rb.maxAngularVelocity) w *= rb.maxAngularVelocity / wm;
                rb.SetVelocities(v, w);
                Freeze(rb);
            }

            SolveJoints(dt);

            foreach (Rigidbody rb in bodies) if (rb.Dynamic) Integrate(rb, dt);

            for (int i = jointOrder.Count - 1; i >= 0; i--)
            {
                Joint j = jointOrder[i];
                Joint.Side s;
                if (j.Resolve(out s)) j.SolvePosition(ref s);
            }

            foreach (Rigidbody rb in bodies)
            {
                rb.prevPos = rb.transform.position; rb.prevRot = rb.transform.rotation; rb.hasPrev = true;
            }

            for (int i = 0; i < brokenJoints.Count; i++)
            {
                Joint j = brokenJoints[i];
                if (j.owner != null && !j.owner.destroyed) Engine.SendPhysicsMessage(j.owner, "OnJointBreak", brokenForces[i]);
                Object.Destroy(j);
            }
            brokenJoints.Clear(); brokenForces.Clear();

            // Contacts only sends messages and never changes a velocity or position, so in this
            // stub dynamic bodies go on through one another and through static colliders, unlike
            // Unity, whose solver pushes touching bodies apart.
            Contacts();
        }

        static void Freeze(Rigidbody rb)
        {
            RigidbodyConstraints f = rb.constraints;
            if (f == RigidbodyConstraints.None) return;
            Vector3 v = rb.velocity, w = rb.angularVelocity;
            if ((f & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((f & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((f & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            if ((f & RigidbodyConstraints.FreezeRotation) != 0)
            {
                Quaternion q = rb.transform.rotation;
                Vector3 l = Quaternion.Inverse(q) * w;
                if ((f & RigidbodyConstraints.FreezeRotationX) != 0) l.x = 0f;
                if ((f & RigidbodyConstraints.FreezeRotationY) != 0) l.y = 0f;
                if ((f & RigidbodyConstraints.FreezeRotationZ) != 0) l.z = 0f;
                w = q * l;
            }
            rb.SetVelocities(v, w);
        }

        // The body turns about its centre of mass.
        static void Integrate(Rigidbody rb, float dt)
        {
            Freeze(rb);
            Vector3 v = rb.velocity, w = rb.angularVelocity;
            float wm = w.magnitude;
            if (v.sqrMagnitude == 0f && wm == 0f) return;
            Transform t = rb.transform;
            Vector3 com = rb.centerOfMass;
            Quaternion rot = t.rotation;
            Vector3 comW = t.position + rot * com + v * dt;
            if (wm > 0f)
            {
                rot = Quaternion.AngleAxis(wm * dt * Mathf.Rad2Deg, w / wm) * rot;
                t.rotation = rot;
            }
            t.position = comW - rot * com;
        }

        // Joints between two dynamic bodies go first, so what they pass on reaches the joints that hold to the world.
        static void SolveJoints(float dt)
        {
            jointOrder.Clear();
            foreach (Joint j in joints) { Rigidbody b = j.connectedBody; if (b != null && b.Dynamic) jointOrder.Add(j); }
            foreach (Joint j in joints) { Rigidbody b = j.connectedBody; if (!(b != null && b.Dynamic)) jointOrder.Add(j); }
            foreach (Joint j in jointOrder)
            {
                Joint.Side s;
                if (!j.Resolve(out s)) continue;
                Vector3 dv = s.d.velocity, dw = s.d.angularVelocity, rv = Vector3.zero, rw = Vector3.zero;
                if (s.r != null) { rv = s.r.velocity; rw = s.r.angularVelocity; }
                float force = 0f, torque = 0f;
                j.SolveVelocity(ref s, true, dt, ref force, ref torque);
                bool forceBreak = force > j.breakForce;
                if (forceBreak || torque > j.breakTorque)
                {
                    // A broken joint held nothing this step.
                    s.d.SetVelocities(dv, dw);
                    if (s.r != null) s.r.SetVelocities(rv, rw);
                    j.broken = true;
                    brokenJoints.Add(j); brokenForces.Add(forceBreak ? force : torque);
                }
            }
            for (int i = jointOrder.Count - 1; i >= 0; i--)
            {
                Joint j = jointOrder[i];
                Joint.Side s;
                float f = 0f, t = 0f;
                if (j.Resolve(out s)) { j.SolveVelocity(ref s, false, dt, ref f, ref t); Freeze(s.d); }
            }
        }

        // ---- contacts ----

        struct Item { public Collider c; public Rigidbody b; public Shape s; }
        sealed class PairState { public Collider a, b; public int stamp; }
        struct Ev { public int kind; public bool trigger; public Collider a, b; public Vector3 point, normal; }
        const int Enter = 0, Stay = 1, Exit = 2;

        static Item[] items = new Item[64];
        static float[] keys = new float[64];
        static int[] order = new int[64];
        static readonly Dictionary<long, PairState> triggerPairs = new Dictionary<long, PairState>(), collisionPairs = new Dictionary<long, PairState>();
        static readonly HashSet<long> jointPairs = new HashSet<long>();
        static readonly List<Ev> events = new List<Ev>();
        static readonly List<long> stale = new List<long>();

        // Pairs need a rigidbody on at least one side (kinematic counts); collisions need a dynamic one. Colliders of
        // one body, ignored pairs and (for collisions) bodies joined without enableCollision don't meet.
        static void Contacts()
        {
            int n = colliders.Count;
            if (items.Length < n) { int size = Math.Max(n, items.Length * 2); items = new Item[size]; keys = new float[size]; order = new int[size]; }
            int m = 0;
            foreach (Collider c in colliders)
            {
                if (!c.enabledState || c.destroyed) continue;
                Rigidbody b = BodyOf(c);
                if (b != null && !b.detectCollisions) continue;
                items[m].c = c; items[m].b = b; items[m].s = c.WorldShape();
                keys[m] = items[m].s.min.x; order[m] = m; m++;
            }
            Array.Sort(keys, order, 0, m);

            jointPairs.Clear();
            foreach (Joint j in joints)
            {
                Rigidbody b = j.connectedBody;
                if (j.broken || j.enableCollision || b == null || j.owner == null) continue;
                Rigidbody a = j.owner.GetComponent<Rigidbody>();
                if (a != null) jointPairs.Add(Key(a, b));
            }

            events.Clear();
            for (int oi = 0; oi < m; oi++)
            {
                int i = order[oi];
                for (int oj = oi + 1; oj < m; oj++)
                {
                    int k = order[oj];
                    if (items[k].s.min.x > items[i].s.max.x) break;
                    if (!Geo.AabbOverlap(items[i].s, items[k].s)) continue;
                    Rigidbody bi = items[i].b, bk = items[k].b;
                    if (bi == null && bk == null) continue;
                    if (bi != null && ReferenceEquals(bi, bk)) continue;
                    Collider ci = items[i].c, ck = items[k].c;
                    long key = Key(ci, ck);
                    if (ignored.Count > 0 && ignored.Contains(key)) continue;
                    bool trigger = ci.isTrigger || ck.isTrigger;
                    if (!trigger)
                    {
                        if (!(bi != null && !bi.isKinematic) && !(bk != null && !bk.isKinematic)) continue;
                        if (bi != null && bk != null && jointPairs.Count > 0 && jointPairs.Contains(Key(bi, bk))) continue;
                    }
                    Vector3 point, normal;
                    if (!Geo.Overlap(items[i].s, items[k].s, out point, out normal)) continue;
                    Dictionary<long, PairState> pairs = trigger ? triggerPairs : collisionPairs;
                    PairState ps;
                    int kind = Stay;
                    if (!pairs.TryGetValue(key, out ps)) { pairs[key] = ps = new PairState { a = ci, b = ck }; kind = Enter; }
                    ps.stamp = step;
                    events.Add(new Ev { kind = kind, trigger = trigger, a = ci, b = ck, point = point, normal = normal });
                }
            }
            EndPairs(triggerPairs, true);
            EndPairs(collisionPairs, false);

            foreach (Ev e in events.ToArray())
            {
                string name = (e.trigger ? "OnTrigger" : "OnCollision") + (e.kind == Enter ? "Enter" : e.kind == Stay ? "Stay" : "Exit");
                if (e.trigger)
                {
                    Collider first = e.b.isTrigger && !e.a.isTrigger ? e.b : e.a, second = first == e.a ? e.b : e.a;
                    Send(first, name, second); Send(second, name, first);
                }
                else
                {
                    Send(e.a, name, MakeCollision(e.a, e.b, e.point, e.normal, e.kind == Exit));
                    Send(e.b, name, MakeCollision(e.b, e.a, e.point, -e.normal, e.kind == Exit));
                }
            }
            events.Clear();
        }

        // Pairs that stopped touching get Exit, unless a collider was switched off, deactivated or destroyed (the
        // engine sends nothing then).
        static void EndPairs(Dictionary<long, PairState> pairs, bool trigger)
        {
            stale.Clear();
            foreach (KeyValuePair<long, PairState> kv in pairs) if (kv.Value.stamp != step) stale.Add(kv.Key);
            foreach (long key in stale)
            {
                PairState ps = pairs[key];
                pairs.Remove(key);
                if (ps.a.enabledState && !ps.a.destroyed && ps.b.enabledState && !ps.b.destroyed)
                    events.Add(new Ev { kind = Exit, trigger = trigger, a = ps.a, b = ps.b, point = Vector3.zero, normal = Vector3.up });
            }
        }

        // A message goes to the collider's object and to its rigidbody's object where that is another one (not to an object
        // that an earlier message of the step deactivated or destroyed).
        static void Send(Collider self, string name, object arg)
        {
            GameObject go = self.owner;
            if (go == null || !go.activeInHierarchy) return;
            Rigidbody rb = BodyOf(self);
            Engine.SendPhysicsMessage(go, name, arg);
            if (rb != null && rb.owner != null && !ReferenceEquals(rb.owner, go) && rb.owner.activeInHierarchy) Engine.SendPhysicsMessage(rb.owner, name, arg);
        }

        static Collision MakeCollision(Collider self, Collider other, Vector3 point, Vector3 normal, bool exit)
        {
            Rigidbody sb = BodyOf(self), ob = BodyOf(other);
            Vector3 vs = sb != null ? sb.PointVelocity(point) : Vector3.zero, vo = ob != null ? ob.PointVelocity(point) : Vector3.zero;
            Collision c = new Collision { m_Collider = other, m_Rigidbody = ob, m_RelativeVelocity = vo - vs };
            // Each collision here carries exactly one contact point, unlike Unity, which can
            // report several contacts for one touching pair, such as a box resting flat on a
            // plane.
            if (!exit) c.m_Contacts = new[] { new ContactPoint { m_Point = point, m_Normal = normal, m_This = self, m_Other = other } };
            return c;
        }
    }
}
