/*
 * Builds OffMeshLinks across height steps of the baked NavMesh, in edit mode as well as play mode.
 * GenerateLinks first removes earlier output, then takes the NavMesh triangulation and finds its
 * border edges, meaning edges used by a single triangle. It samples points along those edges. From
 * each point it probes outward in several directions and distances for NavMesh above (jump up) or
 * below (drop down) within the height limits. A candidate is kept only if two raycasts against
 * obstacleMask are clear and there is no NavMesh just ahead of the start. The candidates collect
 * in generatedLinks and are deduplicated by endpoint distance. Each one then becomes a child
 * GameObject carrying an OffMeshLink, under a container named GeneratedNavMeshLinks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace NavMeshTools
{
    /// <summary>
    /// Générateur automatique d'OffMeshLinks pour NavMesh.
    /// Crée des liens de saut et de descente dynamiquement entre les rebords du NavMesh.
    /// </summary>
    [ExecuteAlways]
    public class NavMeshLinkGenerator : MonoBehaviour
    {
        /// <summary>
        /// heightDifference is stored as a positive amount: the rise for JumpUp and the fall for
        /// DropDown. It later becomes the link's cost override.
        /// </summary>
        [System.Serializable]
        public struct GeneratedLink
        {
            public Vector3 startPosition;
            public Vector3 endPosition;
            public LinkType linkType;
            public float heightDifference;
        }

        public enum LinkType
        {
            JumpUp,     // Saut vers le haut
            DropDown    // Descente
        }

        [Header("Paramètres de Détection")]
        [Tooltip("Distance maximale horizontale pour détecter un lien potentiel")]
        [SerializeField] private float maxHorizontalDistance = 5f;
        
        [Tooltip("Hauteur maximale pour un saut vers le haut")]
        [SerializeField] private float maxJumpUpHeight = 3f;
        
        [Tooltip("Hauteur maximale pour une descente")]
        [SerializeField] private float maxDropDownHeight = 6f;
        
        [Tooltip("Hauteur minimale pour créer un lien (évite les micro-liens)")]
        [SerializeField] private float minHeightDifference = 0.5f;
        
        [Header("Paramètres de Scan")]
        [Tooltip("Espacement entre les points de scan sur les bords du NavMesh")]
        [SerializeField] private float edgeSampleSpacing = 1f;
        
        [Tooltip("Distance pour détecter si un point est sur un bord du NavMesh")]
        [SerializeField] private float edgeDetectionRadius = 0.5f;
        
        [Tooltip("Nombre de directions à scanner autour de chaque point de bord")]
        [SerializeField] private int scanDirections = 8;
        
        [Tooltip("LayerMask pour les obstacles")]
        [SerializeField] private LayerMask obstacleMask = -1;

        [Header("Debug")]
        [Tooltip("Afficher les Gizmos de debug")]
        [SerializeField] private bool showDebugGizmos = true;
        
        [Tooltip("Couleur des liens de saut")]
        [SerializeField] private Color jumpLinkColor = Color.green;
        
        [Tooltip("Couleur des liens de descente")]
        [SerializeField] private Color dropLinkColor = Color.yellow;

        [Tooltip("Area type pour les liens de saut")]
        [SerializeField] private int jumpAreaType = 0;
        
        [Tooltip("Area type pour les liens de descente")]
        [SerializeField] private int dropAreaType = 0;
        
        [Tooltip("Générer des liens bidirectionnels pour les sauts")]
        [SerializeField] private bool bidirectionalJumps = false;

        /// <summary>
        /// FilterDuplicateLinks replaces this list with a new one, so a reference taken before
        /// generation does not see the filtered result.
        /// </summary>
        private List<GeneratedLink> generatedLinks = new List<GeneratedLink>();
        /// <summary>
        /// Not serialized, so it is lost on reload. This is why ClearGeneratedLinks also looks up
        /// the container by name.
        /// </summary>
        private Transform linksContainer;

        #region Public Methods

        /// <summary>
        /// Génère tous les liens automatiquement
        /// </summary>
        [ContextMenu("Générer les OffMeshLinks")]
        public void GenerateLinks()
        {
            // Clearing first makes each run replace earlier links rather than add to them.
            ClearGeneratedLinks();
            
            NavMeshTriangulation navMeshData = NavMesh.CalculateTriangulation();
            
            // An empty triangulation means no NavMesh is baked. Earlier links are already removed
            // at this point.
            if (navMeshData.vertices.Length == 0)
            {
                Debug.LogWarning("[NavMeshLinkGenerator] Aucun NavMesh trouvé. Veuillez d'abord bake le NavMesh.");
                return;
            }

            // Extraire les bords du NavMesh
            List<Vector3> edgePoints = FindNavMeshEdgePoints(navMeshData);
            
            Debug.Log($"[NavMeshLinkGenerator] {edgePoints.Count} points de bord trouvés.");

            // Scanner chaque point de bord
            foreach (Vector3 edgePoint in edgePoints)
            {
                // Each point can add candidates for every direction and distance pair. With the
                // defaults (8 directions, distances 1 to 5 in 0.5 steps) that is up to 8 × 9 × 2 =
                // 144 candidates before filtering.
                ScanForPotentialLinks(edgePoint);
            }

            // Filtrer et optimiser les liens
            FilterDuplicateLinks();
            
            // Créer les OffMeshLinks
            CreateOffMeshLinkObjects();
            
            Debug.Log($"[NavMeshLinkGenerator] {generatedLinks.Count} liens générés ({CountLinksByType(LinkType.JumpUp)} sauts, {CountLinksByType(LinkType.DropDown)} descentes).");
        }

        /// <summary>
        /// Supprime tous les liens générés
        /// </summary>
        [ContextMenu("Supprimer les OffMeshLinks")]
        public void ClearGeneratedLinks()
        {
            generatedLinks.Clear();
            
            if (linksContainer != null)
            {
                // Destroy is deferred and only allowed in play mode, so edit mode needs
                // DestroyImmediate.
                if (Application.isPlaying)
                    Destroy(linksContainer.gameObject);
                else
                    DestroyImmediate(linksContainer.gameObject);
            }
            
            // Chercher aussi les containers orphelins
            Transform orphanContainer = transform.Find("GeneratedNavMeshLinks");
            // Catches a container left from an earlier session whose linksContainer reference has
            // been lost.
            if (orphanContainer != null)
            {
                if (Application.isPlaying)
                    Destroy(orphanContainer.gameObject);
                else
                    DestroyImmediate(orphanContainer.gameObject);
            }
        }

        #endregion

        #region Detection

        private List<Vector3> FindNavMeshEdgePoints(NavMeshTriangulation triangulation)
        {
            // edgePoints keeps the exact sample positions, while uniquePoints holds their
            // 0.1-rounded keys used only for dedup.
            List<Vector3> edgePoints = new List<Vector3>();
            HashSet<Vector3> uniquePoints = new HashSet<Vector3>();
            
            // Créer un dictionnaire pour suivre les arêtes
            Dictionary<(Vector3, Vector3), int> edgeCount = new Dictionary<(Vector3, Vector3), int>();
            
            // Parcourir tous les triangles pour trouver les arêtes
            for (int i = 0; i < triangulation.indices.Length; i += 3)
            {
                // indices come in groups of three, one group per triangle.
                Vector3 v1 = triangulation.vertices[triangulation.indices[i]];
                Vector3 v2 = triangulation.vertices[triangulation.indices[i + 1]];
                Vector3 v3 = triangulation.vertices[triangulation.indices[i + 2]];
                
                // Ajouter chaque arête
                AddEdge(edgeCount, v1, v2);
                AddEdge(edgeCount, v2, v3);
                AddEdge(edgeCount, v3, v1);
            }
            
            // Les arêtes avec count == 1 sont sur le bord
            foreach (var kvp in edgeCount)
            {
                // An edge shared by two triangles reaches a count of 2 and is inside the mesh. A
                // count of 1 marks the mesh border.
                if (kvp.Value == 1)
                {
                    Vector3 start = kvp.Key.Item1;
                    Vector3 end = kvp.Key.Item2;
                    
                    // Sampler des points le long de cette arête
                    float distance = Vector3.Distance(start, end);
                    // For example, a 2.3 long edge with spacing 1 gives ceil(2.3) = 3 samples at t
                    // = 0, 1/3, 2/3 and 1, so both ends are included. The Max keeps at least those
                    // two ends even for a zero-length edge.
                    int samples = Mathf.Max(1, Mathf.CeilToInt(distance / edgeSampleSpacing));
                    
                    for (int i = 0; i <= samples; i++)
                    {
                        float t = samples > 0 ? (float)i / samples : 0;
                        Vector3 samplePoint = Vector3.Lerp(start, end, t);
                        
                        // Arrondir pour éviter les doublons
                        Vector3 roundedPoint = RoundVector(samplePoint, 0.1f);
                        
                        if (!uniquePoints.Contains(roundedPoint))
                        {
                            uniquePoints.Add(roundedPoint);
                            edgePoints.Add(samplePoint);
                        }
                    }
                }
            }
            
            return edgePoints;
        }

        private void AddEdge(Dictionary<(Vector3, Vector3), int> edgeCount, Vector3 a, Vector3 b)
        {
            // Normaliser l'ordre pour que (a,b) == (b,a)
            var edge = a.GetHashCode() < b.GetHashCode() ? (a, b) : (b, a);
            
            if (edgeCount.ContainsKey(edge))
                edgeCount[edge]++;
            else
                edgeCount[edge] = 1;
        }

        private Vector3 RoundVector(Vector3 v, float precision)
        {
            return new Vector3(
                Mathf.Round(v.x / precision) * precision,
                Mathf.Round(v.y / precision) * precision,
                Mathf.Round(v.z / precision) * precision
            );
        }

        private void ScanForPotentialLinks(Vector3 edgePoint)
        {
            // Scanner dans plusieurs directions pour trouver les dénivelés
            for (int dir = 0; dir < scanDirections; dir++)
            {
                // Eight directions give 45° steps from 0 to 315, each being forward rotated about
                // the vertical axis.
                float angle = (360f / scanDirections) * dir;
                Vector3 direction = Quaternion.Euler(0, angle, 0) * Vector3.forward;
                
                // Scanner à différentes distances
                for (float distance = 1f; distance <= maxHorizontalDistance; distance += 0.5f)
                {
                    Vector3 scanPointHorizontal = edgePoint + direction * distance;
                    
                    // Tester pour saut vers le haut
                    CheckForJumpLink(edgePoint, scanPointHorizontal, direction);
                    
                    // Tester pour descente
                    CheckForDropLink(edgePoint, scanPointHorizontal, direction);
                }
            }
        }

        private void CheckForJumpLink(Vector3 startPoint, Vector3 scanPoint, Vector3 direction)
        {
            // Chercher un point plus haut sur le NavMesh
            for (float height = minHeightDifference; height <= maxJumpUpHeight; height += 0.5f)
            {
                Vector3 elevatedPoint = scanPoint + Vector3.up * height;
                
                NavMeshHit hit;
                // The NavMesh point can lie above or below the probe within edgeDetectionRadius,
                // so the real rise is measured from hit rather than from height.
                if (NavMesh.SamplePosition(elevatedPoint, out hit, edgeDetectionRadius, NavMesh.AllAreas))
                {
                    Vector3 endPoint = hit.position;
                    float actualHeight = endPoint.y - startPoint.y;
                    
                    // Vérifier la hauteur
                    if (actualHeight >= minHeightDifference && actualHeight <= maxJumpUpHeight)
                    {
                        // Vérifier que le chemin est libre
                        if (!IsPathBlocked(startPoint, endPoint))
                        {
                            NavMeshHit frontHit;
                            // Vérifier qu'il y a du vide devant le point de départ
                            if (!NavMesh.SamplePosition(startPoint + direction * 0.5f, out frontHit, 0.3f, NavMesh.AllAreas))
                            {
                                generatedLinks.Add(new GeneratedLink
                                {
                                    startPosition = startPoint,
                                    endPosition = endPoint,
                                    linkType = LinkType.JumpUp,
                                    heightDifference = actualHeight
                                });
                                return; // Un seul lien par direction
                            }
                        }
                    }
                }
            }
        }

        private void CheckForDropLink(Vector3 startPoint, Vector3 scanPoint, Vector3 direction)
        {
            // Chercher un point plus bas sur le NavMesh
            for (float depth = minHeightDifference; depth <= maxDropDownHeight; depth += 0.5f)
            {
                // Same search as the jump check, going down: the defaults try depths 0.5 to 6 in
                // twelve steps.
                Vector3 loweredPoint = scanPoint - Vector3.up * depth;
                
                NavMeshHit hit;
                if (NavMesh.SamplePosition(loweredPoint, out hit, edgeDetectionRadius, NavMesh.AllAreas))
                {
                    Vector3 endPoint = hit.position;
                    // Start minus end, so a lower landing gives a positive drop, matching the
                    // range check.
                    float actualHeight = startPoint.y - endPoint.y;
                    
                    // Vérifier la hauteur
                    if (actualHeight >= minHeightDifference && actualHeight <= maxDropDownHeight)
                    {
                        // Vérifier que le chemin est libre
                        if (!IsPathBlocked(startPoint, endPoint))
                        {
                            // Vérifier que c'est un vrai bord (vide devant)
                            NavMeshHit frontHit;
                            if (!NavMesh.SamplePosition(startPoint + direction * 0.5f, out frontHit, 0.3f, NavMesh.AllAreas))
                            {
                                generatedLinks.Add(new GeneratedLink
                                {
                                    startPosition = startPoint,
                                    endPosition = endPoint,
                                    linkType = LinkType.DropDown,
                                    heightDifference = actualHeight
                                });
                                return; // Un seul lien par direction
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Two tests: a level ray above the higher end, and a downward ray through a raised
        /// midpoint. A hit on obstacleMask in either one blocks the link.
        /// </summary>
        private bool IsPathBlocked(Vector3 start, Vector3 end)
        {
            // Only the horizontal part is used, so the level ray covers the horizontal gap between
            // the two points.
            Vector3 direction = end - start;
            direction.y = 0f;
            float distance = direction.magnitude;
            
            // Raycast à mi-hauteur du personnage
            Vector3 rayStart = new Vector3(start.x, Mathf.Max(start.y, end.y) + 0.5f, start.z);
            
            // The ray runs level, 0.5 above the higher of the two points, as the jump clears the
            // step wall or ledge rim between them; a straight ray would cut through it.
            if (Physics.Raycast(rayStart, direction.normalized, distance, obstacleMask))
            {
                return true;
            }
            
            // Vérifier une trajectoire en arc (simplifiée)
            Vector3 midPoint = (start + end) / 2f;
            midPoint.y = Mathf.Max(start.y, end.y) + 1f;
            
            RaycastHit arcHit;
            // The ray starts 1 above the higher end and is long enough to reach 1 below the lower
            // end. A hit counts only strictly between the two heights with a 0.1 margin. For
            // example, with start y = 0 and end y = 2, a hit at 1.2 blocks, while a hit at 2.0
            // (the top of the step) or at 0.05 does not.
            if (Physics.Raycast(midPoint, Vector3.down, out arcHit, Mathf.Abs(start.y - end.y) + 2f, obstacleMask))
            {
                if (arcHit.point.y > Mathf.Min(start.y, end.y) + 0.1f && 
                    arcHit.point.y < Mathf.Max(start.y, end.y) - 0.1f)
                {
                    return true;
                }
            }
            
            return false;
        }

        private void FilterDuplicateLinks()
        {
            List<GeneratedLink> filteredLinks = new List<GeneratedLink>();
            // Endpoints closer than half the sample spacing (0.5 by default) count as the same.
            // The first link seen is the one kept.
            float threshold = edgeSampleSpacing * 0.5f;
            
            foreach (var link in generatedLinks)
            {
                bool isDuplicate = false;
                
                foreach (var existingLink in filteredLinks)
                {
                    float startDist = Vector3.Distance(link.startPosition, existingLink.startPosition);
                    float endDist = Vector3.Distance(link.endPosition, existingLink.endPosition);
                    
                    if (startDist < threshold && endDist < threshold)
                    {
                        isDuplicate = true;
                        break;
                    }
                    
                    // Vérifier aussi les liens inverses
                    startDist = Vector3.Distance(link.startPosition, existingLink.endPosition);
                    endDist = Vector3.Distance(link.endPosition, existingLink.startPosition);
                    
                    // A link matching another one reversed is also dropped, whatever their types.
                    // For example, a drop from A to B discards a later jump from B to A.
                    if (startDist < threshold && endDist < threshold)
                    {
                        isDuplicate = true;
                        break;
                    }
                }
                
                if (!isDuplicate)
                {
                    filteredLinks.Add(link);
                }
            }
            
            // Each link is compared with every kept link, so cost grows with the square of the
            // candidate count.
            generatedLinks = filteredLinks;
        }

        #endregion

        #region OffMeshLink Creation

        private void CreateOffMeshLinkObjects()
        {
            // Créer le conteneur
            GameObject containerObj = new GameObject("GeneratedNavMeshLinks");
            // Parenting under this object under that exact name lets ClearGeneratedLinks find it
            // by name later.
            containerObj.transform.SetParent(transform);
            containerObj.transform.localPosition = Vector3.zero;
            linksContainer = containerObj.transform;
            
            int linkIndex = 0;
            foreach (var link in generatedLinks)
            {
                CreateOffMeshLink(link, linkIndex++);
            }
        }

        private void CreateOffMeshLink(GeneratedLink link, int index)
        {
            // The index follows the filtered list order and counts both types together, so jump
            // and drop numbers share one sequence.
            string linkName = link.linkType == LinkType.JumpUp ? $"JumpLink_{index}" : $"DropLink_{index}";
            
            GameObject linkObject = new GameObject(linkName);
            linkObject.transform.SetParent(linksContainer);
            // The Start and End children are placed at the world positions of the link ends, and
            // the link uses them as its endpoints.
            linkObject.transform.position = link.startPosition;
            
            // Créer deux points (start et end)
            GameObject startPoint = new GameObject("Start");
            startPoint.transform.SetParent(linkObject.transform);
            startPoint.transform.position = link.startPosition;
            
            GameObject endPoint = new GameObject("End");
            endPoint.transform.SetParent(linkObject.transform);
            endPoint.transform.position = link.endPosition;
            
            // Ajouter le composant OffMeshLink
            OffMeshLink offMeshLink = linkObject.AddComponent<OffMeshLink>();
            offMeshLink.startTransform = startPoint.transform;
            offMeshLink.endTransform = endPoint.transform;
            // The cost equals the height step, so a 2.5 drop costs 2.5 to cross.
            offMeshLink.costOverride = link.heightDifference;
            // Drops are always one-way. Jumps are two-way only when bidirectionalJumps is set.
            offMeshLink.biDirectional = link.linkType == LinkType.JumpUp ? bidirectionalJumps : false;
            offMeshLink.area = link.linkType == LinkType.JumpUp ? jumpAreaType : dropAreaType;
            // The endpoints stay fixed where they were created, even if the Start and End objects
            // move later.
            offMeshLink.autoUpdatePositions = false;
            offMeshLink.activated = true;
        }

        private int CountLinksByType(LinkType type)
        {
            int count = 0;
            foreach (var link in generatedLinks)
            {
                if (link.linkType == type) count++;
            }
            return count;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the live list, which is the filtered set after GenerateLinks has run.
        /// </summary>
        public List<GeneratedLink> GeneratedLinks => generatedLinks;
        /// <summary>
        /// Changing these setters affects only the next GenerateLinks run. Links already built keep
        /// their shape.
        /// </summary>
        public float MaxHorizontalDistance { get => maxHorizontalDistance; set => maxHorizontalDistance = value; }
        public float MaxJumpUpHeight { get => maxJumpUpHeight; set => maxJumpUpHeight = value; }
        public float MaxDropDownHeight { get => maxDropDownHeight; set => maxDropDownHeight = value; }
        public float MinHeightDifference { get => minHeightDifference; set => minHeightDifference = value; }
        public float EdgeSampleSpacing { get => edgeSampleSpacing; set => edgeSampleSpacing = value; }
        public bool ShowDebugGizmos { get => showDebugGizmos; set => showDebugGizmos = value; }

        #endregion
    }
}
