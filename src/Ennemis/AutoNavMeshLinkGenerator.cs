using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

namespace Ennemis
{
    /// <summary>
    /// Automatically generates NavMeshLinks between adjacent edges.
    /// Analyzes the NavMesh and creates links between non-connected walkable areas.
    /// Attach this to any GameObject in the scene.
    /// </summary>
    public class AutoNavMeshLinkGenerator : MonoBehaviour
    {
        [Header("Generation Settings")]
        [Tooltip("Reference to the enemy data for link parameters")]
        public InfectedCadaverData enemyData;
        
        [Tooltip("Generate links on Start()")]
        public bool generateOnStart = true;
        
        [Tooltip("Area mask for NavMesh sampling")]
        public int navMeshAreaMask = NavMesh.AllAreas;
        
        [Tooltip("Layer mask for obstacles detection")]
        public LayerMask obstacleLayer = ~0;
        
        [Header("Scan Settings")]
        [Tooltip("Grid resolution for scanning")]
        public float scanResolution = 2f;
        
        [Tooltip("Bounds size for scanning (0 = entire scene)")]
        public Vector3 scanBounds = Vector3.zero;
        
        [Tooltip("Center of scan area")]
        public Vector3 scanCenter = Vector3.zero;
        
        [Header("Debug")]
        [Tooltip("Show debug gizmos")]
        public bool showDebugGizmos = true;
        
        [Tooltip("Color for generated links")]
        public Color linkColor = Color.green;
        
        // Cache for generated links
        private List<GameObject> generatedLinks = new List<GameObject>();

        private void Start()
        {
            // Automatic generation also requires autoGenerateLinks on the enemy data.
            // GenerateLinks can still be called directly.
            if (generateOnStart && enemyData != null && enemyData.autoGenerateLinks)
            {
                GenerateLinks();
            }
        }

        /// <summary>
        /// Main method to generate NavMeshLinks automatically
        /// </summary>
        public void GenerateLinks()
        {
            if (enemyData == null)
            {
                Debug.LogError("[AutoNavMeshLinkGenerator] No enemy data assigned!");
                return;
            }

            // Clear existing generated links
            ClearGeneratedLinks();

            Debug.Log("[AutoNavMeshLinkGenerator] Starting link generation...");

            int linksCreated = 0;
            
            // Get scan bounds
            Bounds bounds = GetScanBounds();
            
            // Scan grid pattern
            for (float x = bounds.min.x; x < bounds.max.x; x += scanResolution)
            {
                for (float z = bounds.min.z; z < bounds.max.z; z += scanResolution)
                {
                    Vector3 sampleStart = new Vector3(x, bounds.max.y, z);

                    // Sampling starts from the top of the bounds and accepts NavMesh up to 100
                    // units away, so lower floors are found only within that reach.
                    if (NavMesh.SamplePosition(sampleStart, out NavMeshHit hit, 100f, navMeshAreaMask))
                    {
                        // Scan in all directions for potential links
                        Vector3[] directions = new Vector3[]
                        {
                            Vector3.forward, Vector3.back, Vector3.left, Vector3.right,
                            Vector3.forward + Vector3.right, Vector3.forward + Vector3.left,
                            Vector3.back + Vector3.right, Vector3.back + Vector3.left
                        };

                        foreach (Vector3 dir in directions)
                        {
                            if (TryCreateLink(hit.position, dir))
                                linksCreated++;
                        }
                    }
                }
            }

            Debug.Log($"[AutoNavMeshLinkGenerator] Generated {linksCreated} NavMeshLinks");
        }

        /// <summary>
        /// Try to create a link from a starting position in a given direction
        /// </summary>
        private bool TryCreateLink(Vector3 startPosition, Vector3 direction)
        {
            // Normalize direction
            direction.Normalize();

            // Calculate what would be the edge/end position
            float maxDistance = enemyData.maxLinkDistance;
            Vector3 edgePosition = startPosition;
            bool foundEdge = false;

            // Find edge: step forward until we lose NavMesh connection
            for (float dist = 0.5f; dist <= maxDistance; dist += 0.5f)
            {
                Vector3 samplePosition = startPosition + direction * dist;
                
                if (!NavMesh.SamplePosition(samplePosition, out NavMeshHit hit, enemyData.edgeDetectionThreshold, navMeshAreaMask))
                {
                    // Found an edge - no more NavMesh beyond this point
                    foundEdge = true;
                    break;
                }
                edgePosition = hit.position;
            }

            if (!foundEdge)
                return false;

            // Now search for landing spot on the other side
            Vector3 otherSide = edgePosition + direction * (enemyData.edgeDetectionThreshold + 0.5f);
            
            // Try to find ground at various heights around
            for (float heightOffset = -enemyData.maxFallHeight; 
                 heightOffset <= enemyData.maxJumpHeight; 
                 heightOffset += 0.5f)
            {
                Vector3 targetSample = otherSide + Vector3.up * heightOffset;
                
                if (NavMesh.SamplePosition(targetSample, out NavMeshHit targetHit, 
                    enemyData.maxLinkDistance, navMeshAreaMask))
                {
                    // Found a valid landing - check if it's a good link
                    Vector3 linkEnd = targetHit.position;
                    
                    if (ValidateLink(edgePosition, linkEnd))
                    {
                        // Create the link
                        CreateNavMeshLink(edgePosition, linkEnd);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Validate a potential link between two points
        /// </summary>
        private bool ValidateLink(Vector3 start, Vector3 end)
        {
            // Check distance
            float horizontalDistance = Vector3.Distance(
                new Vector3(start.x, 0, start.z),
                new Vector3(end.x, 0, end.z)
            );

            float verticalDistance = end.y - start.y;

            // Check if distance is within limits
            if (horizontalDistance > enemyData.maxLinkDistance)
                return false;

            // Check jump height
            if (verticalDistance > enemyData.maxJumpHeight)
                return false;

            // Check fall height
            if (verticalDistance < -enemyData.maxFallHeight)
                return false;

            // Check minimum distance (avoid tiny links)
            if (horizontalDistance < 0.5f)
                return false;

            // Check for obstacles between points (simple raycast check)
            Vector3 direction = new Vector3(end.x - start.x, 0f, end.z - start.z).normalized;
            
            // The ray runs level, 0.5 units above the higher point, so that it hits neither floor
            // nor the step wall or ledge rim the jump clears.
            if (Physics.Raycast(new Vector3(start.x, Mathf.Max(start.y, end.y) + 0.5f, start.z), direction, horizontalDistance, obstacleLayer))
            {
                // Something is blocking the path
                return false;
            }

            // Check for existing links nearby
            foreach (var existingLink in generatedLinks)
            {
                if (existingLink == null) continue;
                
                OffMeshLink link = existingLink.GetComponent<OffMeshLink>();
                if (link != null && link.startTransform != null && link.endTransform != null)
                {
                    Vector3 existingStart = link.startTransform.position;
                    Vector3 existingEnd = link.endTransform.position;
                    
                    // Check if there's already a link in this area
                    if (Vector3.Distance(existingStart, start) < 1f &&
                        Vector3.Distance(existingEnd, end) < 1f)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Create an actual NavMeshLink GameObject
        /// </summary>
        private void CreateNavMeshLink(Vector3 start, Vector3 end)
        {
            // Create GameObject
            GameObject linkObj = new GameObject($"AutoNavMeshLink_{generatedLinks.Count}");
            linkObj.transform.position = start;
            linkObj.transform.SetParent(transform);

            // Add OffMeshLink component
            OffMeshLink link = linkObj.AddComponent<OffMeshLink>();

            // Create start and end transforms
            GameObject startObj = new GameObject("Start");
            startObj.transform.position = start;
            startObj.transform.SetParent(linkObj.transform);

            GameObject endObj = new GameObject("End");
            endObj.transform.position = end;
            endObj.transform.SetParent(linkObj.transform);

            // Configure link
            link.startTransform = startObj.transform;
            link.endTransform = endObj.transform;
            // A negative cost override leaves the cost to the link's area.
            link.costOverride = -1f;
            link.biDirectional = true;
            link.activated = true;
            // The start and end transforms are children of the link object, so the link follows
            // them if it is moved.
            link.autoUpdatePositions = true;

            // Set area
            link.area = 0; // Walkable area

            generatedLinks.Add(linkObj);
        }

        /// <summary>
        /// Clear all auto-generated links
        /// </summary>
        public void ClearGeneratedLinks()
        {
            foreach (var link in generatedLinks)
            {
                if (link != null)
                {
                    // Destroy cannot be used outside play mode, so DestroyImmediate is used there.
                    if (Application.isPlaying)
                        Destroy(link);
                    else
                        DestroyImmediate(link);
                }
            }
            generatedLinks.Clear();
        }

        /// <summary>
        /// Get the bounds for scanning
        /// </summary>
        private Bounds GetScanBounds()
        {
            // scanBounds is the full size, not half-extents. A zero size means the bounds come
            // from the baked NavMesh.
            if (scanBounds == Vector3.zero)
            {
                // Auto-detect bounds from NavMesh
                NavMeshTriangulation triangulation = NavMesh.CalculateTriangulation();
                
                if (triangulation.vertices.Length == 0)
                {
                    Debug.LogWarning("[AutoNavMeshLinkGenerator] No NavMesh found in scene!");
                    // With no NavMesh, the scan uses a 100-unit cube at the world origin.
                    return new Bounds(Vector3.zero, Vector3.one * 100f);
                }

                Bounds bounds = new Bounds(triangulation.vertices[0], Vector3.zero);
                
                foreach (Vector3 vertex in triangulation.vertices)
                {
                    bounds.Encapsulate(vertex);
                }

                // Expand bounds slightly
                bounds.Expand(10f);
                
                return bounds;
            }
            else
            {
                return new Bounds(scanCenter, scanBounds);
            }
        }

        private void OnDrawGizmos()
        {
            if (!showDebugGizmos)
                return;

            // Draw scan bounds
            Gizmos.color = Color.yellow;
            // The triangulation is recomputed on every gizmo redraw when scanBounds is zero.
            Bounds bounds = GetScanBounds();
            Gizmos.DrawWireCube(bounds.center, bounds.size);

            // Draw existing links
            if (generatedLinks != null)
            {
                Gizmos.color = linkColor;
                foreach (var link in generatedLinks)
                {
                    if (link == null) continue;

                    OffMeshLink offMeshLink = link.GetComponent<OffMeshLink>();
                    if (offMeshLink != null && offMeshLink.startTransform != null && offMeshLink.endTransform != null)
                    {
                        Vector3 start = offMeshLink.startTransform.position;
                        Vector3 end = offMeshLink.endTransform.position;
                        
                        // Draw link
                        Gizmos.DrawLine(start, end);
                        Gizmos.DrawWireSphere(start, 0.3f);
                        Gizmos.DrawWireSphere(end, 0.3f);
                        
                        // Draw direction arrow
                        Vector3 direction = (end - start).normalized;
                        Vector3 arrowPoint = end - direction * 0.5f;
                        Vector3 perpendicular = Vector3.Cross(Vector3.up, direction).normalized * 0.3f;
                        Gizmos.DrawLine(end, arrowPoint + perpendicular);
                        Gizmos.DrawLine(end, arrowPoint - perpendicular);
                    }
                }
            }
        }

        // Validate settings when modified in inspector
        private void OnValidate()
        {
            // A step of zero or below would never advance the scan loops. The floor of 0.5 also
            // caps the sample count.
            if (scanResolution < 0.5f)
                scanResolution = 0.5f;
        }
    }
}
