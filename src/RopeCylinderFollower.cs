using UnityEngine;

public class RopeCylinderFollower : MonoBehaviour
{
    [Header("Rope Ends")]
    [SerializeField] private Transform top;
    [SerializeField] private Transform bottom;

    /// <summary>
    /// Runs after Update, so both ends have already moved this frame.
    /// </summary>
    private void LateUpdate()
    {
        if (top == null || bottom == null)
            return;

        Vector3 start = top.position;
        Vector3 end = bottom.position;

        Vector3 dir = end - start;
        float len = dir.magnitude;
        // Skips a near-zero length so the direction is never normalized from a zero vector.
        if (len < 0.001f)
            return;

        // Position au centre
        Vector3 center = (start + end) * 0.5f;
        transform.position = center;

        // Orientation alignée sur la corde (axe Y du cylindre)
        transform.up = dir.normalized;

        // Scale
        Vector3 s = transform.localScale;
        // Example: ends 4 units apart give a Y scale of 2.
        s.y = len * 0.5f; // *0.5 parce que Unity Cylinder a une hauteur de 2 par défaut
        transform.localScale = s;
    }
}
