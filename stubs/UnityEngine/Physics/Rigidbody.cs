// Stand-in for the engine's Rigidbody (with ForceMode and RigidbodyConstraints): a body moved by velocity, forces and gravity.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        float m = 1f, linDrag, angDrag = 0.05f, maxAngVel = 7f;
        bool gravity = true, kinematic, detect = true;
        Vector3 v, w, com;
        bool comSet;
        RigidbodyConstraints freeze;

        // Step state: velocity changes waiting for the next step, a pending move, the pose at the last step end
        // (a kinematic body's velocity is its motion since then), and the centre of mass found from the colliders.
        internal Vector3 dv, dw, movePos, kinV, kinW, autoCom, prevPos;
        internal Quaternion moveRot, prevRot;
        internal bool hasMovePos, hasMoveRot, hasPrev;
        internal int autoComStep = -1;

        public float mass { get { return m; } set { m = Mathf.Max(value, 1e-7f); } }
        public float drag { get { return linDrag; } set { linDrag = Mathf.Max(0f, value); } }
        public float angularDrag { get { return angDrag; } set { angDrag = Mathf.Max(0f, value); } }
        public float maxAngularVelocity { get { return maxAngVel; } set { maxAngVel = Mathf.Max(0f, value); } }
        public bool useGravity { get { return gravity; } set { gravity = value; } }
        public bool isKinematic { get { return kinematic; } set { kinematic = value; } }
        public bool detectCollisions { get { return detect; } set { detect = value; } }
        public Vector3 velocity { get { return v; } set { v = value; } }
        public Vector3 angularVelocity { get { return w; } set { w = value; } }
        public RigidbodyConstraints constraints { get { return freeze; } set { freeze = value; } }

        // Local to the body's position and rotation; found from the (non-trigger) colliders unless set.
        public Vector3 centerOfMass
        {
            get { return comSet ? com : Physics.AutoCenterOfMass(this); }
            set { com = value; comSet = true; }
        }
        internal Vector3 WorldCom() { Transform t = transform; return t.position + t.rotation * centerOfMass; }
        internal bool Dynamic { get { return !kinematic && enabledState && !destroyed; } }
        // The velocity other bodies see: a kinematic body's is its motion over the last step.
        internal Vector3 SeenVelocity { get { return Dynamic ? v : enabledState ? kinV : Vector3.zero; } }
        internal Vector3 SeenAngularVelocity { get { return Dynamic ? w : enabledState ? kinW : Vector3.zero; } }
        internal Vector3 PointVelocity(Vector3 p) { return SeenVelocity + Vector3.Cross(SeenAngularVelocity, p - WorldCom()); }
        internal void SetVelocities(Vector3 lin, Vector3 ang) { v = lin; w = ang; }
        internal bool ComSet { get { return comSet; } }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public void MovePosition(Vector3 position) { movePos = position; hasMovePos = true; }
        public void MoveRotation(Quaternion rot) { moveRot = rot; hasMoveRot = true; }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode) { if (!kinematic) dv += Change(force, mode); }
        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        public void AddTorque(Vector3 torque, ForceMode mode) { if (!kinematic) dw += Change(torque, mode); }
        public void AddTorque(float x, float y, float z) { AddTorque(new Vector3(x, y, z), ForceMode.Force); }
        public void AddTorque(float x, float y, float z, ForceMode mode) { AddTorque(new Vector3(x, y, z), mode); }
        public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForceAtPosition(force, position, ForceMode.Force); }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            if (kinematic) return;
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - WorldCom(), force), mode);
        }
        // Pushes away from position, fading linearly to nothing at radius (a radius of 0 pushes at full force anywhere).
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            if (kinematic) return;
            Vector3 d = WorldCom() - explosionPosition;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float f = explosionRadius > 0f ? explosionForce * (1f - dist / explosionRadius) : explosionForce;
            AddForce((dist > 1e-6f ? d / dist : Vector3.up) * f, ForceMode.Force);
        }

        // Torque acts on a unit inertia scaled by the mass, so it changes the angular velocity as a force does the velocity.
        Vector3 Change(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                case ForceMode.Impulse: return f / m;
                case ForceMode.VelocityChange: return f;
                default: return f * (Time.fixedDeltaTime / m);
            }
        }

        internal override void EngineEnable() { hasPrev = false; dv = dw = Vector3.zero; hasMovePos = hasMoveRot = false; Physics.bodies.Add(this); }
        internal override void EngineDisable() { Physics.bodies.Remove(this); }
    }
}
