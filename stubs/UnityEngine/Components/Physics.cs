// Stand-in for Unity's physics (UnityEngine): bodies and colliders store their settings; there is
// no simulation and no collision detection, so no collision message is sent by the engine. A
// raycast tests the ray against the world bounds of the enabled box colliders on active objects
// (the only kind the project has) in its layer mask and distance, and reports the nearest hit. A
// force changes a body's velocity as one physics step would; nothing then moves the body.
// Collision and ContactPoint can be built by a test that sends collision messages.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate
    }

    public class PhysicMaterial : Object
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public PhysicMaterial material { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        private Vector2[] m_Points = new Vector2[0];

        /// <summary>A copy, as in Unity.</summary>
        public Vector2[] points
        {
            get { return (Vector2[])m_Points.Clone(); }
            set { m_Points = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;

        public bool isKinematic { get; set; }

        public bool detectCollisions { get; set; } = true;

        public float sleepThreshold { get; set; } = 0.005f;

        public RigidbodyInterpolation interpolation { get; set; }

        public RigidbodyConstraints constraints { get; set; }

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        /// <summary>The body's place is its transform's: setting it moves the transform.</summary>
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>Moves the body at once: there is no later physics step to do it.</summary>
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        /// <summary>A sleeping body keeps still.</summary>
        public void Sleep()
        {
            velocity = Vector3.zero;
            angularVelocity = Vector3.zero;
        }

        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        /// <summary>
        /// The velocity change of one physics step: force over mass times the fixed step (Force),
        /// force times the step (Acceleration), force over mass (Impulse) or the force itself
        /// (VelocityChange). A kinematic body takes no force.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic)
                return;
            float scale;
            switch (mode)
            {
                case ForceMode.Force: scale = Time.fixedDeltaTime / mass; break;
                case ForceMode.Acceleration: scale = Time.fixedDeltaTime; break;
                case ForceMode.Impulse: scale = 1f / mass; break;
                default: scale = 1f; break;
            }
            velocity = velocity + force * scale;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position)
        {
            AddForce(force, ForceMode.Force);
        }

        /// <summary>Only the push through the centre of mass is kept; with no shape, there is no spin.</summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
        }
    }

    public struct ContactPoint
    {
        /// <summary>Stand-in only: a contact as the engine would report it.</summary>
        public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
        {
            this.point = point;
            this.normal = normal;
            this.thisCollider = thisCollider;
            this.otherCollider = otherCollider;
        }

        public Vector3 point { get; private set; }
        public Vector3 normal { get; private set; }
        public Collider thisCollider { get; private set; }
        public Collider otherCollider { get; private set; }
    }

    public class Collision
    {
        public Collision()
        {
            contacts = new ContactPoint[0];
        }

        /// <summary>Stand-in only: a collision as the engine would report it.</summary>
        public Collision(ContactPoint[] contacts, Vector3 impulse)
        {
            this.contacts = contacts ?? new ContactPoint[0];
            this.impulse = impulse;
        }

        public ContactPoint[] contacts { get; private set; }
        public Vector3 impulse { get; private set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; private set; }
    }

    public class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>Nothing collides here, so there is nothing to ignore.</summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity, ~0);
        }

        /// <summary>The nearest enabled box collider of an active object in layerMask that the ray enters within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                float distance;
                if (box.enabled && (layerMask & (1 << box.gameObject.layer)) != 0 && Enters(ray, WorldBounds(box), out distance)
                    && distance <= maxDistance && (hitInfo.collider == null || distance < hitInfo.distance))
                    hitInfo = new RaycastHit { collider = box, distance = distance, point = ray.GetPoint(distance) };
            }
            return hitInfo.collider != null;
        }

        /// <summary>The world bounds of the collider: the axis-aligned box around its eight corners.</summary>
        static Bounds WorldBounds(BoxCollider box)
        {
            float[] min = { float.MaxValue, float.MaxValue, float.MaxValue }, max = { float.MinValue, float.MinValue, float.MinValue };
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = box.center + Vector3.Scale(box.size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                Vector3 world = box.transform.TransformPoint(corner);
                float[] w = { world.x, world.y, world.z };
                for (int axis = 0; axis < 3; axis++)
                {
                    min[axis] = Math.Min(min[axis], w[axis]);
                    max[axis] = Math.Max(max[axis], w[axis]);
                }
            }
            Vector3 low = new Vector3(min[0], min[1], min[2]), high = new Vector3(max[0], max[1], max[2]);
            return new Bounds((low + high) * 0.5f, high - low);
        }

        /// <summary>How far along the ray it enters the bounds (0 if it starts inside), by the slab method.</summary>
        static bool Enters(Ray ray, Bounds bounds, out float distance)
        {
            float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z }, direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] min = { bounds.min.x, bounds.min.y, bounds.min.z }, max = { bounds.max.x, bounds.max.y, bounds.max.z };
            float near = 0f, far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                if (direction[axis] == 0f)
                {
                    if (origin[axis] < min[axis] || origin[axis] > max[axis]) far = float.NegativeInfinity;
                    continue;
                }
                float t1 = (min[axis] - origin[axis]) / direction[axis], t2 = (max[axis] - origin[axis]) / direction[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far;
        }
    }

    public class Physics2D
    {
        public static RaycastHit2D GetRayIntersection(Ray ray)
        {
            return new RaycastHit2D();
        }
    }
}
