// Stand-in for the engine's joints: Joint, FixedJoint, HingeJoint (JointSpring, JointLimits), SpringJoint, ConfigurableJoint.
using System;

namespace UnityEngine
{
    public struct JointSpring { public float spring, damper, targetPosition; }
    public struct JointLimits { public float min, max, bounciness; }
    public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

    // A joint holds its body to the connected body (or to the world) without a solver: each step the dynamic side's
    // velocity is made to follow the other side (the velocity it loses, times its mass over the step, is the force the
    // joint bore, checked against breakForce and breakTorque) and its pose is put back where the joint holds it.
    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        Rigidbody connected;
        Vector3 anch = Vector3.zero, connAnch = Vector3.zero, ax = Vector3.right;
        bool auto = true, collide, preprocess = true;
        float bForce = float.PositiveInfinity, bTorque = float.PositiveInfinity;
        // The rotation of this body relative to the connected one (or the world) when the joint was set up.
        internal Quaternion restRel = Quaternion.identity;
        internal bool configured, broken;

        public Rigidbody connectedBody { get { return connected; } set { connected = value; Reconfigure(); } }
        public Vector3 anchor { get { return anch; } set { anch = value; Reconfigure(); } }
        public Vector3 connectedAnchor
        {
            get { if (!configured && auto) Configure(); return connAnch; }
            set { connAnch = value; }
        }
        public bool autoConfigureConnectedAnchor { get { return auto; } set { auto = value; if (value) Reconfigure(); } }
        public Vector3 axis { get { return ax; } set { ax = value; Reconfigure(); } }
        public float breakForce { get { return bForce; } set { bForce = value; } }
        public float breakTorque { get { return bTorque; } set { bTorque = value; } }
        public bool enableCollision { get { return collide; } set { collide = value; } }
        public bool enablePreprocessing { get { return preprocess; } set { preprocess = value; } }

        internal override void EngineEnable() { broken = false; Configure(); Physics.joints.Add(this); }
        internal override void EngineDisable() { Physics.joints.Remove(this); }

        void Reconfigure() { if (enabledState) Configure(); else configured = false; }

        // Takes the present relative pose as the joint's rest pose (the engine does this when a joint is made, its
        // bodies or anchors change, or its object is activated).
        internal void Configure()
        {
            if (owner == null) return;
            if (!ReferenceEquals(connected, null) && connected == null) connected = null;
            Transform t = transform;
            restRel = Quaternion.Inverse(connected != null ? connected.transform.rotation : Quaternion.identity) * t.rotation;
            if (auto)
            {
                Vector3 w = t.TransformPoint(anch);
                connAnch = connected != null ? connected.transform.InverseTransformPoint(w) : w;
            }
            configured = true;
        }

        // The two sides of a joint in a step: d is the dynamic body that is moved, r the one it follows (null: the world).
        internal struct Side
        {
            public Rigidbody d, r;
            public bool swapped;
            public Vector3 dLocal, rLocal;
            public Quaternion rel;
            public Vector3 RefAnchor() { return r == null ? rLocal : r.transform.TransformPoint(rLocal); }
            public Vector3 DAnchor() { return d.transform.TransformPoint(dLocal); }
            public Quaternion RefRot() { return r == null ? Quaternion.identity : r.transform.rotation; }
            public Vector3 RefW() { return r == null ? Vector3.zero : r.SeenAngularVelocity; }
            public Vector3 RefPointVel(Vector3 p) { return r == null ? Vector3.zero : r.PointVelocity(p); }
            public bool Share { get { return r != null && r.Dynamic; } }
        }

        internal bool Resolve(out Side s)
        {
            s = new Side();
            if (broken || destroyed || owner == null) return false;
            Rigidbody a = owner.GetComponent<Rigidbody>();
            if (a == null) return false;
            if (!ReferenceEquals(connected, null) && connected == null)
            {
                // The connected body is gone: the joint now holds to the world where it is.
                connected = null;
                bool was = auto; auto = true; Configure(); auto = was;
            }
            if (!configured) Configure();
            Rigidbody b = connected;
            if (a.Dynamic) { s.d = a; s.r = b; s.dLocal = anch; s.rLocal = connAnch; s.rel = restRel; }
            else if (b != null && b.Dynamic) { s.d = b; s.r = a; s.swapped = true; s.dLocal = connAnch; s.rLocal = anch; s.rel = Quaternion.Inverse(restRel); }
            else return false;
            return true;
        }

        // Velocity step. In the first pass the joint measures the force it bears and shares the change with a dynamic
        // connected body; in the second it only brings the moved body in line with the one it follows.
        internal virtual void SolveVelocity(ref Side s, bool first, float dt, ref float force, ref float torque) { }
        internal virtual void SolvePosition(ref Side s) { }

        // Sets the moved body's velocities to the targets; in the first pass, measures and splits by mass with a
        // dynamic connected body.
        internal static void Apply(ref Side s, Vector3 vT, Vector3 wT, bool first, float dt, ref float force, ref float torque)
        {
            Rigidbody d = s.d;
            if (!first) { d.SetVelocities(vT, wT); return; }
            Vector3 dv = vT - d.velocity, dw = wT - d.angularVelocity;
            float md = d.mass, f = s.Share ? s.r.mass / (md + s.r.mass) : 1f;
            d.SetVelocities(d.velocity + dv * f, d.angularVelocity + dw * f);
            if (s.Share)
            {
                float g = f * md / s.r.mass;
                s.r.SetVelocities(s.r.velocity - dv * g, s.r.angularVelocity - dw * g);
            }
            force += md * f * dv.magnitude / dt;
            torque += md * f * dw.magnitude / dt;
        }

        internal static void PlaceAnchor(ref Side s)
        {
            Transform t = s.d.transform;
            Vector3 off = s.RefAnchor() - s.DAnchor();
            if (off.sqrMagnitude > 0f) t.position += off;
        }
    }

    public class FixedJoint : Joint
    {
        internal override void SolveVelocity(ref Side s, bool first, float dt, ref float force, ref float torque)
        {
            Vector3 com = s.d.WorldCom();
            Apply(ref s, s.RefPointVel(com), s.RefW(), first, dt, ref force, ref torque);
        }
        internal override void SolvePosition(ref Side s)
        {
            s.d.transform.rotation = s.RefRot() * s.rel;
            PlaceAnchor(ref s);
        }
    }

    public class HingeJoint : Joint
    {
        JointSpring sp;
        JointLimits lim;
        bool useSp, useLim;
        public JointSpring spring { get { return sp; } set { sp = value; } }
        public bool useSpring { get { return useSp; } set { useSp = value; } }
        public JointLimits limits { get { return lim; } set { lim = value; } }
        public bool useLimits { get { return useLim; } set { useLim = value; } }

        // Degrees about the axis, turned from the rest pose (positive as Quaternion.AngleAxis turns about the axis).
        public float angle
        {
            get
            {
                if (owner == null) return 0f;
                if (!configured) Configure();
                return Twist() * Mathf.Rad2Deg;
            }
        }

        Quaternion ConnectedRot() { Rigidbody b = connectedBody; return b != null ? b.transform.rotation : Quaternion.identity; }
        Vector3 AxisInConnected() { return (restRel * axis).normalized; }

        float Twist()
        {
            Quaternion dq = Quaternion.Inverse(ConnectedRot()) * transform.rotation * Quaternion.Inverse(restRel);
            Vector3 a = AxisInConnected();
            float p = dq.x * a.x + dq.y * a.y + dq.z * a.z;
            float th = 2f * (float)Math.Atan2(p, dq.w);
            if (th > Mathf.PI) th -= 2f * Mathf.PI;
            if (th <= -Mathf.PI) th += 2f * Mathf.PI;
            return th;
        }

        internal override void SolveVelocity(ref Side s, bool first, float dt, ref float force, ref float torque)
        {
            Rigidbody d = s.d;
            Vector3 axisW = (transform.rotation * axis).normalized;
            Vector3 anchorW = s.DAnchor(), rv = d.WorldCom() - anchorW, wr = s.RefW(), vAnch = s.RefPointVel(anchorW);
            Vector3 wRel = d.angularVelocity - wr;
            // A push on the body that the anchor can't follow turns it about the anchor instead.
            if (first) wRel += Vector3.Cross(rv, d.velocity - (vAnch + Vector3.Cross(d.angularVelocity, rv)));
            Vector3 wT = wr + axisW * Vector3.Dot(wRel, axisW);
            Apply(ref s, vAnch + Vector3.Cross(wT, rv), wT, first, dt, ref force, ref torque);
            if (!first || (!useSp && !useLim)) return;

            // The spring (implicit, so any stiffness stays stable) and the limits act on the angle's rate.
            float sign = s.swapped ? -1f : 1f, th = Twist();
            float rate = sign * Vector3.Dot(d.angularVelocity - wr, axisW), rate0 = rate;
            float inertia = s.Share ? d.mass * s.r.mass / (d.mass + s.r.mass) : d.mass;
            if (useSp)
            {
                float k = sp.spring / inertia, c = sp.damper / inertia;
                rate = (rate + dt * k * (sp.targetPosition * Mathf.Deg2Rad - th)) / (1f + dt * c + dt * dt * k);
            }
            if (useLim)
            {
                float lo = lim.min * Mathf.Deg2Rad, hi = lim.max * Mathf.Deg2Rad;
                if (th + rate * dt > hi) rate = Math.Min(rate, (hi - th) / dt);
                if (th + rate * dt < lo) rate = Math.Max(rate, (lo - th) / dt);
            }
            Vector3 dW = axisW * (sign * (rate - rate0));
            float f = s.Share ? s.r.mass / (d.mass + s.r.mass) : 1f;
            d.SetVelocities(d.velocity + Vector3.Cross(dW * f, rv), d.angularVelocity + dW * f);
            if (s.Share) s.r.SetVelocities(s.r.velocity, s.r.angularVelocity - dW * (1f - f));
        }

        internal override void SolvePosition(ref Side s)
        {
            float th = Twist();
            if (useLim) th = Mathf.Clamp(th, lim.min * Mathf.Deg2Rad, lim.max * Mathf.Deg2Rad);
            Quaternion turn = Quaternion.AngleAxis(th * Mathf.Rad2Deg, AxisInConnected());
            if (!s.swapped) transform.rotation = ConnectedRot() * turn * restRel;
            else s.d.transform.rotation = transform.rotation * Quaternion.Inverse(restRel) * Quaternion.Inverse(turn);
            PlaceAnchor(ref s);
        }
    }

    public class SpringJoint : Joint
    {
        float k = 10f, c = 0.2f, minD, maxD;
        public float spring { get { return k; } set { k = value; } }
        public float damper { get { return c; } set { c = value; } }
        public float minDistance { get { return minD; } set { minD = value; } }
        public float maxDistance { get { return maxD; } set { maxD = value; } }

        // Pulls the anchors together once they are farther apart than maxDistance (apart when nearer than minDistance).
        internal override void SolveVelocity(ref Side s, bool first, float dt, ref float force, ref float torque)
        {
            if (!first) return;
            Rigidbody d = s.d;
            Vector3 pa = s.DAnchor(), pb = s.RefAnchor(), delta = pb - pa;
            float dist = delta.magnitude;
            if (dist < 1e-6f) return;
            float x = dist > maxD ? dist - maxD : dist < minD ? dist - minD : 0f;
            if (x == 0f) return;
            Vector3 dir = delta / dist, ra = pa - d.WorldCom();
            float kInv = (1f + Vector3.Cross(ra, dir).sqrMagnitude) / d.mass;
            if (s.Share) kInv += (1f + Vector3.Cross(pb - s.r.WorldCom(), dir).sqrMagnitude) / s.r.mass;
            Vector3 vd = d.velocity + Vector3.Cross(d.angularVelocity, ra);
            float rate = Vector3.Dot(vd - s.RefPointVel(pb), dir);
            float rate2 = (rate + dt * k * kInv * x) / (1f + dt * c * kInv + dt * dt * k * kInv);
            Vector3 j = dir * ((rate2 - rate) / kInv);
            d.SetVelocities(d.velocity + j / d.mass, d.angularVelocity + Vector3.Cross(ra, j) / d.mass);
            if (s.Share)
            {
                Rigidbody r = s.r;
                r.SetVelocities(r.velocity - j / r.mass, r.angularVelocity - Vector3.Cross(pb - r.WorldCom(), j) / r.mass);
            }
            force += j.magnitude / dt;
        }
    }

    // Locked (or limited) linear axes hold the anchors together along the joint's axes; all three angular axes
    // locked hold the rotation. Free axes are left alone.
    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;

        bool AngularLocked
        {
            get { return angularXMotion != ConfigurableJointMotion.Free && angularYMotion != ConfigurableJointMotion.Free && angularZMotion != ConfigurableJointMotion.Free; }
        }
        Vector3 LockedPart(Vector3 v)
        {
            Quaternion q = transform.rotation;
            Vector3 r = Vector3.zero;
            if (xMotion != ConfigurableJointMotion.Free) { Vector3 a = q * Vector3.right; r += a * Vector3.Dot(v, a); }
            if (yMotion != ConfigurableJointMotion.Free) { Vector3 a = q * Vector3.up; r += a * Vector3.Dot(v, a); }
            if (zMotion != ConfigurableJointMotion.Free) { Vector3 a = q * Vector3.forward; r += a * Vector3.Dot(v, a); }
            return r;
        }

        internal override void SolveVelocity(ref Side s, bool first, float dt, ref float force, ref float torque)
        {
            Rigidbody d = s.d;
            Vector3 wT = AngularLocked ? s.RefW() : d.angularVelocity;
            Vector3 anchorW = s.DAnchor(), com = d.WorldCom();
            Vector3 diff = d.velocity + Vector3.Cross(wT, anchorW - com) - s.RefPointVel(anchorW);
            Apply(ref s, d.velocity - LockedPart(diff), wT, first, dt, ref force, ref torque);
        }
        internal override void SolvePosition(ref Side s)
        {
            if (AngularLocked) s.d.transform.rotation = s.RefRot() * s.rel;
            Vector3 off = LockedPart(s.RefAnchor() - s.DAnchor());
            if (off.sqrMagnitude > 0f) s.d.transform.position += off;
        }
    }
}
