// Plain stand-in for Unity's NavMesh queries (UnityEngine AI module) on a flat world that is walkable everywhere: a sampled point is the point itself; there is no baked triangulation.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public struct NavMeshTriangulation
    {
        public Vector3[] vertices;
        public int[] indices;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        public static NavMeshTriangulation CalculateTriangulation() =>
            new NavMeshTriangulation { vertices = new Vector3[0], indices = new int[0] };
    }
}
