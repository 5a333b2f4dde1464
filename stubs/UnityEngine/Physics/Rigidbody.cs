// Stand-in for the Unity engine: Rigidbody (a body moved by the physics step) and Collision (what
// OnCollisionEnter receives). Headless; no drawing.
namespace UnityEngine
{
    /// <summary>A body that falls with Physics.gravity, keeps its velocity, and stops against colliders.
    /// The physics step (PhysicsWorld) integrates it; nothing moves while Time.deltaTime is 0.</summary>
    public class Rigidbody : Component
    {
        float _mass = 1f;
        Vector3 pendingAcceleration, pendingAngular;

        public float mass { get => _mass; set => _mass = value > 1e-7f ? value : 1e-7f; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 linearVelocity { get; set; }
        /// <summary>Radians per second about each world axis.</summary>
        public Vector3 angularVelocity { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        /// <summary>Force and Acceleration act over the next step; Impulse and VelocityChange at once.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Impulse: linearVelocity += force * (1f / _mass); break;
                case ForceMode.VelocityChange: linearVelocity += force; break;
                case ForceMode.Acceleration: pendingAcceleration += force; break;
                default: pendingAcceleration += force * (1f / _mass); break;
            }
        }

        /// <summary>As AddForce, about the axes; the body's inertia is taken as its mass.</summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Impulse: angularVelocity += torque * (1f / _mass); break;
                case ForceMode.VelocityChange: angularVelocity += torque; break;
                case ForceMode.Acceleration: pendingAngular += torque; break;
                default: pendingAngular += torque * (1f / _mass); break;
            }
        }

        internal override void OnEngineAwake() => PhysicsWorld.Register(this);
        internal override void OnEngineDestroy() => PhysicsWorld.Unregister(this);

        internal Vector3 TakePendingAcceleration() { Vector3 a = pendingAcceleration; pendingAcceleration = new Vector3(0f, 0f, 0f); return a; }
        internal Vector3 TakePendingAngularAcceleration() { Vector3 a = pendingAngular; pendingAngular = new Vector3(0f, 0f, 0f); return a; }
        internal void ClearPending() { TakePendingAcceleration(); TakePendingAngularAcceleration(); }
    }

    /// <summary>Sent with OnCollisionEnter: the other side of the contact.</summary>
    public class Collision
    {
        internal Collision(Collider other, Rigidbody otherBody, Vector3 relativeVelocity)
        {
            collider = other;
            rigidbody = otherBody;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
        public Vector3 relativeVelocity { get; }
    }
}
