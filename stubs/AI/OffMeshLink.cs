// Plain stand-in for Unity's off-mesh links (UnityEngine AI module): the link component's settings and the link data an agent reports.
namespace UnityEngine.AI
{
    public sealed class OffMeshLink : Behaviour
    {
        public Transform startTransform { get; set; }
        public Transform endTransform { get; set; }
        public float costOverride { get; set; } = -1f;
        public bool biDirectional { get; set; } = true;
        public int area { get; set; }
        public bool autoUpdatePositions { get; set; }
        public bool activated { get; set; } = true;
    }

    public struct OffMeshLinkData
    {
        internal OffMeshLinkData(Vector3 start, Vector3 end) { startPos = start; endPos = end; }
        public Vector3 startPos { get; }
        public Vector3 endPos { get; }
    }
}
