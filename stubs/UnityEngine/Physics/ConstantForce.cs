// Stand-in for the engine's ConstantForce: a force and torque added to its object's rigidbody every physics step.
namespace UnityEngine
{
    [RequireComponent(typeof(Rigidbody))]
    public class ConstantForce : Behaviour
    {
        public Vector3 force { get; set; }
        public Vector3 relativeForce { get; set; }
        public Vector3 torque { get; set; }

        internal override void EngineEnable() { Physics.constantForces.Add(this); }
        internal override void EngineDisable() { Physics.constantForces.Remove(this); }

        internal void Apply()
        {
            Rigidbody rb = owner.GetComponent<Rigidbody>();
            if (rb == null || !rb.Dynamic) return;
            rb.AddForce(force + rb.transform.rotation * relativeForce, ForceMode.Force);
            rb.AddTorque(torque, ForceMode.Force);
        }
    }
}
