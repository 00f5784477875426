// Stand-in for UnityEngine's Physics class: settings, the layer collision matrix and analytic queries against the enabled colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private const float Infinity = float.PositiveInfinity;

        private static readonly int[] ignoredLayers = new int[32];
        private static readonly HashSet<(int, int)> ignoredPairs = new HashSet<(int, int)>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool autoSyncTransforms { get; set; }
        public static float defaultContactOffset { get; set; } = 0.01f;

        internal static void ResetSettings()
        {
            gravity = new Vector3(0f, -9.81f, 0f);
            queriesHitTriggers = true;
            autoSyncTransforms = false;
            defaultContactOffset = 0.01f;
            Array.Clear(ignoredLayers);
            ignoredPairs.Clear();
        }

        // Colliders read their Transform at every query and step, so there is nothing to push.
        public static void SyncTransforms() { }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignoredLayers[layer1] |= 1 << layer2; ignoredLayers[layer2] |= 1 << layer1; }
            else { ignoredLayers[layer1] &= ~(1 << layer2); ignoredLayers[layer2] &= ~(1 << layer1); }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (ignoredLayers[layer1] & (1 << layer2)) != 0;

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            var key = PairKey(collider1, collider2);
            if (ignore) ignoredPairs.Add(key); else ignoredPairs.Remove(key);
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => ignoredPairs.Contains(PairKey(collider1, collider2));

        internal static bool CanCollide(Collider a, Collider b) =>
            !GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) && !GetIgnoreCollision(a, b);

        internal static (int, int) PairKey(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        // ---- Raycasts ----

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(PointShape(origin), direction, maxDistance, layerMask, queryTriggerInteraction, true, out _);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(PointShape(origin), direction, maxDistance, layerMask, queryTriggerInteraction, true, out hitInfo);

        public static bool Raycast(Ray ray, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(PointShape(ray.origin), ray.direction, maxDistance, layerMask, queryTriggerInteraction, true, out _);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(PointShape(ray.origin), ray.direction, maxDistance, layerMask, queryTriggerInteraction, true, out hitInfo);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(PointShape(ray.origin), ray.direction, maxDistance, layerMask, queryTriggerInteraction, true, true).ToArray();

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(PointShape(origin), direction, maxDistance, layerMask, queryTriggerInteraction, true, true).ToArray();

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(PointShape(ray.origin), ray.direction, maxDistance, layerMask, queryTriggerInteraction, true, true), results);

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(PointShape(origin), direction, maxDistance, layerMask, queryTriggerInteraction, true, true), results);

        // ---- Sphere casts ----

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Sphere(origin, radius), direction, maxDistance, layerMask, queryTriggerInteraction, false, out hitInfo);

        public static bool SphereCast(Ray ray, float radius, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Sphere(ray.origin, radius), ray.direction, maxDistance, layerMask, queryTriggerInteraction, false, out _);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Sphere(ray.origin, radius), ray.direction, maxDistance, layerMask, queryTriggerInteraction, false, out hitInfo);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(Sphere(origin, radius), direction, maxDistance, layerMask, queryTriggerInteraction, false, true).ToArray();

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(Sphere(ray.origin, radius), ray.direction, maxDistance, layerMask, queryTriggerInteraction, false, true).ToArray();

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(Sphere(origin, radius), direction, maxDistance, layerMask, queryTriggerInteraction, false, true), results);

        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(Sphere(ray.origin, radius), ray.direction, maxDistance, layerMask, queryTriggerInteraction, false, true), results);

        // ---- Capsule casts ----

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(PhysicsShape.Capsule(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction, false, out _);

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(PhysicsShape.Capsule(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction, false, out hitInfo);

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(PhysicsShape.Capsule(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction, false, true).ToArray();

        public static int CapsuleCastNonAlloc(Vector3 point1, Vector3 point2, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(PhysicsShape.Capsule(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction, false, true), results);

        // ---- Overlaps ----

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Sphere(position, radius), layerMask, queryTriggerInteraction).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Overlap(Sphere(position, radius), layerMask, queryTriggerInteraction), results);

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(PhysicsShape.Capsule(point0, point1, radius), layerMask, queryTriggerInteraction).ToArray();

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Overlap(PhysicsShape.Capsule(point0, point1, radius), layerMask, queryTriggerInteraction), results);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(PhysicsShape.Box(center, orientation, halfExtents), layerMask, queryTriggerInteraction).ToArray();

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results) => OverlapBoxNonAlloc(center, halfExtents, results, Quaternion.identity);

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Overlap(PhysicsShape.Box(center, orientation, halfExtents), layerMask, queryTriggerInteraction), results);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(Sphere(position, radius), layerMask, queryTriggerInteraction).Count > 0;

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(PhysicsShape.Capsule(start, end, radius), layerMask, queryTriggerInteraction).Count > 0;

        public static bool CheckBox(Vector3 center, Vector3 halfExtents) => CheckBox(center, halfExtents, Quaternion.identity);

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(PhysicsShape.Box(center, orientation, halfExtents), layerMask, queryTriggerInteraction).Count > 0;

        // ---- Pairs ----

        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (!colliderA.TryGetShape(positionA, rotationA, out PhysicsShape a) || !colliderB.TryGetShape(positionB, rotationB, out PhysicsShape b)) return false;
            float depth = PhysicsShape.Penetration(a, b, out Vector3 normal, out _);
            if (depth <= 0f) return false;
            direction = normal;
            distance = depth;
            return true;
        }

        public static Vector3 ClosestPoint(Vector3 point, Collider collider, Vector3 position, Quaternion rotation) =>
            collider.TryGetShape(position, rotation, out PhysicsShape s) ? s.ClosestPoint(point) : point;

        // ---- Query core ----

        private static PhysicsShape PointShape(Vector3 origin) => PhysicsShape.Capsule(origin, origin, 0f);
        private static PhysicsShape Sphere(Vector3 center, float radius) => PhysicsShape.Capsule(center, center, radius);

        private static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if (((1 << c.gameObject.layer) & layerMask) == 0) return false;
            return !c.isTrigger || q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        }

        private static bool First(PhysicsShape shape, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool isRay, out RaycastHit hit)
        {
            List<RaycastHit> hits = Cast(shape, direction, maxDistance, layerMask, q, isRay, false);
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        // Sweeps the shape against every enabled collider. Rays never report a collider they start in; the other
        // casts report one with distance 0 and the normal against the direction when all hits are asked for.
        private static List<RaycastHit> Cast(PhysicsShape shape, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool isRay, bool all)
        {
            return Cast(shape, direction, maxDistance, c => Accepts(c, layerMask, q), isRay, all);
        }

        internal static List<RaycastHit> Cast(PhysicsShape shape, Vector3 direction, float maxDistance, Func<Collider, bool> filter, bool isRay, bool all)
        {
            var hits = new List<RaycastHit>();
            float length = direction.magnitude;
            if (length < 1e-7f || maxDistance < 0f) return hits;
            Vector3 dir = direction / length;
            shape.GetAabb(out Vector3 min, out Vector3 max);
            bool bounded = maxDistance < 1e6f;
            if (bounded)
            {
                Vector3 end = dir * maxDistance;
                min = Vector3.Min(min, min + end);
                max = Vector3.Max(max, max + end);
            }
            foreach (Collider c in PhysicsWorld.ActiveColliders())
            {
                if (!filter(c) || !c.TryGetShape(out PhysicsShape s)) continue;
                if (bounded && !AabbOverlap(min, max, s)) continue;
                if (!PhysicsShape.Sweep(shape, dir, maxDistance, s, out float distance, out Vector3 normal, out Vector3 point, out bool inside)) continue;
                if (inside)
                {
                    if (isRay || !all) continue;
                    distance = 0f;
                    point = Vector3.zero;
                    normal = -dir;
                }
                hits.Add(new RaycastHit { m_Collider = c, point = point, normal = normal, distance = distance });
            }
            // This stub sorts every result by distance, so an All query returns nearest first and
            // a NonAlloc array that is too small keeps the nearest hits. Unity gives no fixed
            // order for either.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static List<Collider> Overlap(PhysicsShape shape, int layerMask, QueryTriggerInteraction q)
        {
            var found = new List<Collider>();
            shape.GetAabb(out Vector3 min, out Vector3 max);
            foreach (Collider c in PhysicsWorld.ActiveColliders())
            {
                if (!Accepts(c, layerMask, q) || !c.TryGetShape(out PhysicsShape s) || !AabbOverlap(min, max, s)) continue;
                if (PhysicsShape.Penetration(shape, s, out _, out _) >= 0f) found.Add(c);
            }
            return found;
        }

        internal static bool AabbOverlap(Vector3 min, Vector3 max, in PhysicsShape s)
        {
            s.GetAabb(out Vector3 lo, out Vector3 hi);
            return min.x <= hi.x && max.x >= lo.x && min.y <= hi.y && max.y >= lo.y && min.z <= hi.z && max.z >= lo.z;
        }

        private static int Fill<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }
    }
}
