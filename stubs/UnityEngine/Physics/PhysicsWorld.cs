// Stand-in for the physics engine's fixed step: wheels, rigidbody integration, contact resolution and the collision/trigger messages.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        /// <summary>
        /// Four relaxation passes, fixed here; Unity's solver takes its iteration counts from
        /// settings rather than from a constant.
        /// </summary>
        private const int Iterations = 4;

        private class Contact
        {
            public Collider A, B;              // A belongs to a moving body
            public Vector3 Point, Normal;      // the normal points from B towards A
            public float Separation;
            public Vector3 Impulse;            // impulse given to A
            public Vector3 RelativeVelocity;   // A's velocity minus B's, before the contact
        }

        private static Dictionary<(int, int), Contact> contacts = new Dictionary<(int, int), Contact>();
        private static Dictionary<(int, int), (Collider, Collider)> triggers = new Dictionary<(int, int), (Collider, Collider)>();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Initialize()
        {
            Physics.ResetSettings();
            contacts.Clear();
            triggers.Clear();
            EngineRuntime.PhysicsStep += Step;
        }

        internal static List<Collider> ActiveColliders()
        {
            var list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if (c.IsActive) list.Add(c);
            return list;
        }

        internal static void Step(float dt)
        {
            if (dt <= 0f) return;
            List<Collider> colliders = ActiveColliders();
            var bodies = new Rigidbody[colliders.Count];
            var wheelCounts = new Dictionary<Rigidbody, int>();
            for (int i = 0; i < colliders.Count; i++)
            {
                Rigidbody body = colliders[i].attachedRigidbody;
                bodies[i] = body != null && body.gameObject.activeInHierarchy ? body : null;
                if (bodies[i] != null && colliders[i] is WheelCollider)
                    wheelCounts[bodies[i]] = wheelCounts.TryGetValue(bodies[i], out int n) ? n + 1 : 1;
            }

            // Wheels push their bodies before the bodies move.
            for (int i = 0; i < colliders.Count; i++)
                if (colliders[i] is WheelCollider wheel)
                    wheel.Simulate(dt, bodies[i] != null && !bodies[i].isKinematic ? bodies[i] : null, bodies[i] != null ? wheelCounts[bodies[i]] : 1);

            // Bodies move in discrete steps and collisionDetectionMode is never consulted, so
            // nothing sweeps fast bodies against tunnelling as Unity's continuous modes do.
            foreach (Rigidbody body in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
                if (body.gameObject.activeInHierarchy) body.Integrate(dt);

            var touching = new Dictionary<(int, int), Contact>();
            for (int k = 0; k < Iterations; k++) Resolve(colliders, bodies, touching);

            Dictionary<(int, int), Contact> previous = contacts;
            contacts = touching;
            // Only Enter and Exit are sent; OnCollisionStay is never sent here, while Unity sends
            // it every step a pair keeps touching.
            foreach (var pair in touching)
                if (!previous.ContainsKey(pair.Key)) SendCollision(pair.Value, "OnCollisionEnter", true);
            foreach (var pair in previous)
                if (!touching.ContainsKey(pair.Key) && pair.Value.A.IsActive && pair.Value.B.IsActive) SendCollision(pair.Value, "OnCollisionExit", false);

            UpdateTriggers(colliders, bodies);
        }

        // Moving bodies are pushed out of what they overlap and lose the velocity that goes into it (no bounce, plain friction).
        private static void Resolve(List<Collider> colliders, Rigidbody[] bodies, Dictionary<(int, int), Contact> touching)
        {
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider ca = colliders[i];
                Rigidbody ra = bodies[i];
                if (ra == null || ra.isKinematic || ca.isTrigger || !ca.HasShape) continue;
                for (int j = 0; j < colliders.Count; j++)
                {
                    Collider cb = colliders[j];
                    Rigidbody rb = bodies[j];
                    if (j == i || cb.isTrigger || !cb.HasShape || rb == ra) continue;
                    bool bMoves = rb != null && !rb.isKinematic;
                    if (bMoves && j < i) continue;
                    if (!Physics.CanCollide(ca, cb)) continue;

                    ca.TryGetShape(out PhysicsShape sa);
                    cb.TryGetShape(out PhysicsShape sb);
                    float margin = MathF.Max(ca.contactOffset, cb.contactOffset);
                    sa.GetAabb(out Vector3 min, out Vector3 max);
                    Vector3 m = new Vector3(margin, margin, margin);
                    if (!Physics.AabbOverlap(min - m, max + m, sb)) continue;
                    float depth = PhysicsShape.Penetration(sa, sb, out Vector3 normal, out Vector3 point);
                    if (depth < -margin) continue;

                    Vector3 va = ra.linearVelocity, vb = rb != null ? rb.linearVelocity : Vector3.zero;
                    var key = Physics.PairKey(ca, cb);
                    if (!touching.TryGetValue(key, out Contact contact))
                    {
                        contact = new Contact { A = ca, B = cb, Point = point, Normal = normal, Separation = -depth, RelativeVelocity = va - vb };
                        touching[key] = contact;
                    }

                    float wa = 1f / ra.mass, wb = bMoves ? 1f / rb.mass : 0f, w = wa + wb;
                    if (depth > 0f)
                    {
                        ra.transform.position += normal * (depth * wa / w);
                        if (bMoves) rb.transform.position -= normal * (depth * wb / w);
                    }

                    // Only linear velocity changes: contacts give no torque and no bounce here,
                    // while Unity's solver turns bodies at off-centre contacts and applies the
                    // materials' bounciness.
                    Vector3 rel = va - vb;
                    float vn = Vector3.Dot(rel, normal);
                    if (vn >= 0f) continue;
                    float jn = -vn / w;
                    Vector3 tangent = rel - normal * vn;
                    float vt = tangent.magnitude;
                    Vector3 impulse = normal * jn;
                    if (vt > 1e-6f) impulse -= tangent * (MathF.Min(vt / w, Friction(ca, cb) * jn) / vt);
                    ra.linearVelocity = va + impulse * wa;
                    if (bMoves) rb.linearVelocity = vb - impulse * wb;
                    contact.Impulse += impulse;
                }
            }
        }

        /// <summary>
        /// Averages dynamic friction only, using 0.6 for a collider with no material; the
        /// materials' static friction and combine modes, which Unity uses, are ignored.
        /// </summary>
        private static float Friction(Collider a, Collider b)
        {
            float fa = a.sharedMaterial != null ? a.sharedMaterial.dynamicFriction : 0.6f;
            float fb = b.sharedMaterial != null ? b.sharedMaterial.dynamicFriction : 0.6f;
            return (fa + fb) * 0.5f;
        }

        private static void SendCollision(Contact c, string message, bool withContacts)
        {
            var none = new ContactPoint[0];
            var forA = new Collision(c.B, withContacts ? new[] { new ContactPoint(c.Point, c.Normal, c.Separation, c.Impulse, c.A, c.B) } : none,
                withContacts ? c.Impulse : Vector3.zero, c.RelativeVelocity);
            var forB = new Collision(c.A, withContacts ? new[] { new ContactPoint(c.Point, -c.Normal, c.Separation, -c.Impulse, c.B, c.A) } : none,
                withContacts ? -c.Impulse : Vector3.zero, -c.RelativeVelocity);
            Deliver(c.A, message, forA);
            Deliver(c.B, message, forB);
        }

        // Triggers report overlaps with any collider when at least one side has a rigidbody (kinematic ones too).
        private static void UpdateTriggers(List<Collider> colliders, Rigidbody[] bodies)
        {
            var overlapping = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider ct = colliders[i];
                if (!ct.isTrigger || !ct.HasShape) continue;
                for (int j = 0; j < colliders.Count; j++)
                {
                    Collider co = colliders[j];
                    if (j == i || !co.HasShape || (co.isTrigger && j < i)) continue;
                    if ((bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j]) continue;
                    if (!Physics.CanCollide(ct, co)) continue;
                    ct.TryGetShape(out PhysicsShape st);
                    co.TryGetShape(out PhysicsShape so);
                    st.GetAabb(out Vector3 min, out Vector3 max);
                    if (!Physics.AabbOverlap(min, max, so) || PhysicsShape.Penetration(st, so, out _, out _) < 0f) continue;
                    overlapping[Physics.PairKey(ct, co)] = (ct, co);
                }
            }

            Dictionary<(int, int), (Collider, Collider)> previous = triggers;
            triggers = overlapping;
            // OnTriggerStay is never sent here, unlike Unity, which sends it each step a pair
            // stays overlapping.
            foreach (var pair in overlapping)
            {
                if (previous.ContainsKey(pair.Key)) continue;
                Deliver(pair.Value.Item1, "OnTriggerEnter", pair.Value.Item2);
                Deliver(pair.Value.Item2, "OnTriggerEnter", pair.Value.Item1);
            }
            foreach (var pair in previous)
            {
                if (overlapping.ContainsKey(pair.Key) || !pair.Value.Item1.IsActive || !pair.Value.Item2.IsActive) continue;
                Deliver(pair.Value.Item1, "OnTriggerExit", pair.Value.Item2);
                Deliver(pair.Value.Item2, "OnTriggerExit", pair.Value.Item1);
            }
        }

        // The message goes to the collider's object and, when it differs, to the object of its rigidbody.
        private static void Deliver(Collider self, string message, object argument)
        {
            if (self == null) return;
            GameObject go = self.gameObject;
            Rigidbody body = self.attachedRigidbody;
            go.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != go) body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
        }
    }
}
