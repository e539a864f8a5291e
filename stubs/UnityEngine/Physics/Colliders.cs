// Plain stand-in for Unity's colliders (UnityEngine physics module): box, sphere, capsule and mesh (its mesh bounds) as world shapes, with their settings.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicsMaterial material { get; set; }
        public LayerMask excludeLayers { get; set; }
        public Bounds bounds => WorldShape().Bounds;

        // The Rigidbody on this GameObject or its nearest parent.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        public Vector3 ClosestPoint(Vector3 position) => WorldShape().ClosestPoint(position);

        internal virtual PhysicsShape WorldShape() => PhysicsShape.Capsule(transform.position, transform.position, 0f);

        internal static PhysicsShape CapsuleShape(Transform t, Vector3 center, float radius, float height, int direction)
        {
            Vector3 s = t.lossyScale;
            s = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            float along = direction == 0 ? s.x : direction == 2 ? s.z : s.y;
            float across = direction == 0 ? Math.Max(s.y, s.z) : direction == 2 ? Math.Max(s.x, s.y) : Math.Max(s.x, s.z);
            float r = radius * across, reach = Math.Max(0f, height * along * 0.5f - r);
            Vector3 axis = t.rotation * (direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up);
            Vector3 c = t.TransformPoint(center);
            return PhysicsShape.Capsule(c - axis * reach, c + axis * reach, r);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override PhysicsShape WorldShape() => PhysicsShape.Box(transform.TransformPoint(center), transform.rotation, Vector3.Scale(size, transform.lossyScale) * 0.5f);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override PhysicsShape WorldShape()
        {
            Vector3 s = transform.lossyScale, c = transform.TransformPoint(center);
            return PhysicsShape.Capsule(c, c, radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override PhysicsShape WorldShape() => CapsuleShape(transform, center, radius, height, direction);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        /// <summary>
        /// Every mesh is treated as its bounds box here, whether or not it is convex, so casts,
        /// overlaps and ClosestPoint all see a box. Unity instead collides with the mesh's own
        /// triangles, or with their convex hull when convex is set.
        /// </summary>
        internal override PhysicsShape WorldShape()
        {
            Bounds b = sharedMesh != null ? sharedMesh.bounds : default;
            return PhysicsShape.Box(transform.TransformPoint(b.center), transform.rotation, Vector3.Scale(b.extents, transform.lossyScale));
        }
    }

    // The engine's default capsule (radius 0.5, height 2, upright).
    public class CharacterController : Collider
    {
        internal override PhysicsShape WorldShape() => CapsuleShape(transform, Vector3.zero, 0.5f, 2f, 1);
    }

    public enum PhysicsMaterialCombine { Average, Minimum, Multiply, Maximum }

    public class PhysicsMaterial : Object
    {
        public PhysicsMaterial(string name) { this.name = name; }

        public float bounciness { get; set; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public PhysicsMaterialCombine bounceCombine { get; set; }
        public PhysicsMaterialCombine frictionCombine { get; set; }
    }
}
