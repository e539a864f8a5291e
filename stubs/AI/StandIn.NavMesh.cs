// The host's handle on the stand-in NavMesh (UnityEngine AI module): bakes the walkable faces as a scene's NavMesh bake would.
namespace UnityEngine
{
    public static partial class StandIn
    {
        /// <summary>Bakes the NavMesh from the top faces of the enabled static colliders (no Rigidbody, no trigger) now in the world.
        /// Until then, and once their colliders are gone, the NavMesh is a flat world walkable everywhere.</summary>
        public static void BakeNavMesh() => AI.NavMesh.Bake();
    }
}
