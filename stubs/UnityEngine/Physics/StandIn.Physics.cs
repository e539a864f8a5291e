// Plain stand-in for Unity's physics step (UnityEngine physics module): integrates bodies, pushes them out of what they overlap and sends the collision and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class StandIn
    {
        static partial void PhysicsReset() => PhysicsWorld.Reset();
        static partial void PhysicsSimulate(float dt) => PhysicsWorld.Step(dt);
    }

    internal static class PhysicsWorld
    {
        // A body this close to a collider still touches it (a body resting on a floor keeps its contact).
        const float ContactMargin = 0.01f;

        sealed class PhysicsEntry
        {
            public Collider collider;
            public Rigidbody body;
            public bool dynamic;
            public PhysicsShape shape;
            public Bounds bounds;
            public void Refresh() { shape = collider.WorldShape(); bounds = shape.Bounds; }
        }

        sealed class PhysicsContact { public Collider a, b; public bool trigger; }

        static Dictionary<(int, int, bool), PhysicsContact> contacts = new Dictionary<(int, int, bool), PhysicsContact>();

        internal static void Reset()
        {
            Physics.gravity = Physics.defaultGravity;
            Physics.ignoredPairs.Clear();
            contacts.Clear();
        }

        internal static void Step(float dt)
        {
            var velocities = new Dictionary<Rigidbody, Vector3>(ReferenceEqualityComparer.Instance);
            foreach (Rigidbody rb in Object.FindAll<Rigidbody>(false).ToArray())
            {
                if (rb.pendingPosition.HasValue) { rb.transform.position = rb.pendingPosition.Value; rb.pendingPosition = null; }
                if (rb.isKinematic) { rb.pendingVelocity = rb.pendingAngular = Vector3.zero; continue; }
                Vector3 v = rb.linearVelocity + rb.pendingVelocity + (rb.useGravity ? Physics.gravity * dt : Vector3.zero);
                v = Freeze(v * Math.Max(0f, 1f - rb.linearDamping * dt), rb.constraints);
                // Angular velocity is only stored and damped in this stub: the step never turns
                // the transform, unlike Unity, which rotates the body.
                rb.angularVelocity = (rb.angularVelocity + rb.pendingAngular) * Math.Max(0f, 1f - rb.angularDamping * dt);
                rb.pendingVelocity = rb.pendingAngular = Vector3.zero;
                rb.linearVelocity = v;
                // Every body moves in one discrete jump whatever its collisionDetectionMode,
                // unlike Unity, whose continuous modes sweep the motion so that fast bodies do not
                // pass through thin colliders.
                rb.transform.position += v * dt;
                velocities[rb] = v;
            }

            var entries = new List<PhysicsEntry>();
            foreach (Collider c in Object.FindAll<Collider>(false).ToArray())
            {
                if (!c.enabled) continue;
                Rigidbody rb = c.attachedRigidbody;
                var e = new PhysicsEntry { collider = c, body = rb, dynamic = rb != null && !rb.isKinematic };
                e.Refresh();
                entries.Add(e);
            }

            // Push dynamic bodies out of what they overlap and cancel their velocity into it.
            for (int pass = 0; pass < 4; pass++)
            {
                bool moved = false;
                foreach (PhysicsEntry a in entries)
                {
                    if (!a.dynamic || a.collider.isTrigger) continue;
                    foreach (PhysicsEntry b in entries)
                    {
                        if (b == a || b.collider.isTrigger || !Near(a, b, 0f) || Ignored(a, b)) continue;
                        float depth = PhysicsShape.Contact(a.shape, b.shape, out Vector3 n);
                        if (depth <= 1e-5f) continue;
                        if (b.dynamic)
                        {
                            Push(a.body, n * (depth * 0.5f), n, entries);
                            Push(b.body, n * (-depth * 0.5f), -n, entries);
                        }
                        else Push(a.body, n * depth, n, entries);
                        moved = true;
                    }
                }
                if (!moved) break;
            }

            // Touching pairs (at least one dynamic body) and trigger overlaps (at least one body).
            var now = new Dictionary<(int, int, bool), PhysicsContact>();
            for (int i = 0; i < entries.Count; i++)
                for (int j = i + 1; j < entries.Count; j++)
                {
                    PhysicsEntry a = entries[i], b = entries[j];
                    bool trigger = a.collider.isTrigger || b.collider.isTrigger;
                    if (trigger ? a.body == null && b.body == null : !a.dynamic && !b.dynamic) continue;
                    if (!Near(a, b, ContactMargin) || Ignored(a, b)) continue;
                    float depth = PhysicsShape.Contact(a.shape, b.shape, out _);
                    if (trigger ? depth < 0f : depth <= -ContactMargin) continue;
                    (int x, int y) = Physics.PairKey(a.collider, b.collider);
                    now[(x, y, trigger)] = new PhysicsContact { a = a.collider, b = b.collider, trigger = trigger };
                }

            var previous = contacts;
            contacts = now;
            foreach (var pair in now)
            {
                string phase = previous.ContainsKey(pair.Key) ? "Stay" : "Enter";
                Notify(pair.Value, phase, velocities);
            }
            foreach (var pair in previous)
                if (!now.ContainsKey(pair.Key) && Active(pair.Value.a) && Active(pair.Value.b)) Notify(pair.Value, "Exit", velocities);
        }

        static Vector3 Freeze(Vector3 v, RigidbodyConstraints c) => new Vector3(
            (c & RigidbodyConstraints.FreezePositionX) != 0 ? 0f : v.x,
            (c & RigidbodyConstraints.FreezePositionY) != 0 ? 0f : v.y,
            (c & RigidbodyConstraints.FreezePositionZ) != 0 ? 0f : v.z);

        static void Push(Rigidbody rb, Vector3 delta, Vector3 normal, List<PhysicsEntry> entries)
        {
            rb.transform.position += Freeze(delta, rb.constraints);
            float into = Vector3.Dot(rb.linearVelocity, normal);
            // Only the velocity into the surface is removed, so contacts here have no friction and
            // no bounce, unlike Unity, which applies friction from the default physics material.
            if (into < 0f) rb.linearVelocity -= normal * into;
            foreach (PhysicsEntry e in entries) if (e.body == (object)rb) e.Refresh();
        }

        static bool Near(PhysicsEntry a, PhysicsEntry b, float margin)
        {
            Bounds grown = a.bounds;
            grown.Expand(2f * margin);
            return grown.Intersects(b.bounds);
        }

        // Same body, IgnoreCollision, excluded layers, or bodies joined without enableCollision.
        static bool Ignored(PhysicsEntry a, PhysicsEntry b)
        {
            if (a.body != null && a.body == b.body) return true;
            if (Physics.ignoredPairs.Contains(Physics.PairKey(a.collider, b.collider))) return true;
            int la = 1 << a.collider.gameObject.layer, lb = 1 << b.collider.gameObject.layer;
            if ((a.collider.excludeLayers & lb) != 0 || (b.collider.excludeLayers & la) != 0) return true;
            if (a.body != null && (a.body.excludeLayers & lb) != 0 || b.body != null && (b.body.excludeLayers & la) != 0) return true;
            return Joined(a.body, b.body) || Joined(b.body, a.body);
        }

        static bool Joined(Rigidbody x, Rigidbody y) =>
            x != null && y != null && x.GetComponents<Joint>().Any(j => !j.enableCollision && j.connectedBody == y);

        static bool Active(Collider c) => Object.Alive(c) && c.enabled && c.gameObject.activeInHierarchy;

        // Each side hears about the other, on the collider's GameObject and on its body's GameObject.
        static void Notify(PhysicsContact contact, string phase, Dictionary<Rigidbody, Vector3> velocities)
        {
            Send(contact.a, contact.b, phase, contact.trigger, velocities);
            Send(contact.b, contact.a, phase, contact.trigger, velocities);
        }

        static void Send(Collider self, Collider other, string phase, bool trigger, Dictionary<Rigidbody, Vector3> velocities)
        {
            if (!Active(self)) return;
            Rigidbody body = self.attachedRigidbody, otherBody = other.attachedRigidbody;
            object arg = other;
            if (!trigger)
            {
                Vector3 mine = body != null && velocities.TryGetValue(body, out Vector3 v1) ? v1 : Vector3.zero;
                Vector3 theirs = otherBody != null && velocities.TryGetValue(otherBody, out Vector3 v2) ? v2 : Vector3.zero;
                arg = new Collision { m_Collider = other, m_Body = otherBody, relativeVelocity = theirs - mine };
            }
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
            SendTo(self.gameObject, message, arg);
            if (body != null && body.gameObject != self.gameObject) SendTo(body.gameObject, message, arg);
        }

        static void SendTo(GameObject go, string message, object arg)
        {
            foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
                if (Object.Alive(b) && go.activeInHierarchy) PlayerLoop.CallMessage(b, message, arg);
        }
    }
}
