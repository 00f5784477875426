// Stand-in for UnityEngine's Collider and its Box, Sphere and Capsule shapes (oriented solids placed by their Transform, no engine).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private PhysicsMaterial m_Material;
        [SerializeField] private float m_ContactOffset = 0.01f;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public PhysicsMaterial sharedMaterial { get => m_Material; set => m_Material = value; }
        public float contactOffset { get => m_ContactOffset; set => m_ContactOffset = value; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public Bounds bounds => TryGetShape(out PhysicsShape s) ? s.GetBounds() : new Bounds(transform.position, Vector3.zero);

        public Vector3 ClosestPoint(Vector3 position) => TryGetShape(out PhysicsShape s) ? s.ClosestPoint(position) : position;

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!TryGetShape(out PhysicsShape s)) return false;
            PhysicsShape origin = PhysicsShape.Capsule(ray.origin, ray.origin, 0f);
            if (!PhysicsShape.Sweep(origin, ray.direction.normalized, maxDistance, s, out float distance, out Vector3 normal, out Vector3 point, out bool inside) || inside)
                return false;
            hitInfo = new RaycastHit { m_Collider = this, point = point, normal = normal, distance = distance };
            return true;
        }

        // This collider's solid in world space, at its transform's pose (false for colliders that are not solids).
        internal bool TryGetShape(out PhysicsShape shape) => TryGetShape(transform.position, transform.rotation, out shape);

        internal bool TryGetShape(Vector3 position, Quaternion rotation, out PhysicsShape shape)
        {
            shape = BuildShape(position, rotation, transform.lossyScale);
            return HasShape;
        }

        internal virtual bool HasShape => false;

        internal virtual PhysicsShape BuildShape(Vector3 position, Quaternion rotation, Vector3 scale) => default;

        internal bool IsActive => this != null && m_Enabled && gameObject.activeInHierarchy;

        internal static Vector3 AbsScale(Vector3 s) => new Vector3(MathF.Abs(s.x), MathF.Abs(s.y), MathF.Abs(s.z));
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        internal override bool HasShape => true;

        internal override PhysicsShape BuildShape(Vector3 position, Quaternion rotation, Vector3 scale) =>
            PhysicsShape.Box(position + rotation * Vector3.Scale(m_Center, scale), rotation, AbsScale(Vector3.Scale(m_Size, scale)) * 0.5f);
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }

        internal override bool HasShape => true;

        internal override PhysicsShape BuildShape(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Vector3 c = position + rotation * Vector3.Scale(m_Center, scale);
            Vector3 s = AbsScale(scale);
            return PhysicsShape.Capsule(c, c, m_Radius * MathF.Max(s.x, MathF.Max(s.y, s.z)));
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public int direction { get => m_Direction; set => m_Direction = value; }

        internal override bool HasShape => true;

        internal override PhysicsShape BuildShape(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Vector3 c = position + rotation * Vector3.Scale(m_Center, scale);
            Vector3 s = AbsScale(scale);
            int d = Mathf.Clamp(m_Direction, 0, 2);
            Vector3 axis = d == 0 ? Vector3.right : d == 1 ? Vector3.up : Vector3.forward;
            float r = m_Radius * MathF.Max(s[(d + 1) % 3], s[(d + 2) % 3]);
            float half = MathF.Max(m_Height * s[d] * 0.5f - r, 0f);
            Vector3 offset = rotation * axis * half;
            return PhysicsShape.Capsule(c - offset, c + offset, r);
        }
    }
}
