/*
 * Acts as the scene-wide hub through which enemy packs share what they know about a target and
 * take turns attacking it, keyed by the target's Transform. Packs register themselves, report
 * which target they chase and where they last saw it, and then query the hub for encirclement
 * slots, regroup points when fleeing, and permission to rush or attack. Rushes are serialized per
 * target: one current rusher plus a FIFO queue. Melee attacks are limited per target by a
 * simultaneous count and a minimum spacing in time. CanAttack, NotifyAttackStart and
 * NotifyAttackEnd must be called as a set so the attacker count stays balanced.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Ennemis
{
    public class PackCoordinator : MonoBehaviour
    {
        /// <summary>
        /// Every pack known to the hub; destroyed packs stay here until GetAllPacks prunes them.
        /// </summary>
        private List<PackAIController> registeredPacks = new List<PackAIController>();
        
        /// <summary>
        /// Per target, the packs that declared they are chasing it; the encirclement and targeting
        /// counts read this list.
        /// </summary>
        private Dictionary<Transform, List<PackAIController>> playerTargetedPacks = new Dictionary<Transform, List<PackAIController>>();
        
        /// <summary>
        /// Per target, the Time.time of the last attack start, used by CanAttack to space out
        /// attacks.
        /// </summary>
        private Dictionary<Transform, float> lastAttackTimeByTarget = new Dictionary<Transform, float>();
        private Dictionary<Transform, int> currentAttackersCount = new Dictionary<Transform, int>();
        
        /// <summary>
        /// Per target, packs waiting for their rush turn, in arrival order; the active rusher is
        /// held separately in currentRusher.
        /// </summary>
        private Dictionary<Transform, Queue<PackAIController>> rushQueue = new Dictionary<Transform, Queue<PackAIController>>();
        private Dictionary<Transform, PackAIController> currentRusher = new Dictionary<Transform, PackAIController>();

        /// <summary>
        /// Last shared sighting of each target and when it was reported, so packs that cannot see
        /// the target can still head for it.
        /// </summary>
        private Dictionary<Transform, Vector3> lastKnownPlayerPositions = new Dictionary<Transform, Vector3>();
        private Dictionary<Transform, float> playerLastSeenTime = new Dictionary<Transform, float>();

        /// <summary>
        /// Per alerting pack, when it last alerted allies; AlertNearbyPacks ignores repeat alerts
        /// from the same pack within ALERT_COOLDOWN seconds.
        /// </summary>
        private Dictionary<PackAIController, float> lastAlertTime = new Dictionary<PackAIController, float>();
        private const float ALERT_COOLDOWN = 2f;

        /// <summary>
        /// Per target, when it last left a QTE; CanEnterQTE blocks re-entry for QTE_REENTRY_TIMEOUT
        /// seconds.
        /// </summary>
        private Dictionary<Transform, float> lastQTEExitTime = new Dictionary<Transform, float>();
        private const float QTE_REENTRY_TIMEOUT = 2f;

        [HideInInspector]
        public bool canFlee = true;

        private List<InfectedCadaverController> allInfected;

        public static PackCoordinator Instance { get; private set; }

        public static float CalculerDistance(Transform a, Transform b)
        {
            return Vector3.Distance(a.position, b.position);
        }

        /// <summary>
        /// The first instance becomes the singleton; any later one destroys its whole GameObject,
        /// not just this component.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            // Snapshot of the infected found when the scene starts; objects spawned later are not
            // added to this list.
            allInfected = new List<InfectedCadaverController>(FindObjectsOfType<InfectedCadaverController>());

            // Fleeing is switched off whenever a Spawner singleton exists in the scene.
            if (Spawner.Instance!=null)
            {
                canFlee = false;
            }
        }

        /// <summary>
        /// Duplicate registrations are ignored, so each pack appears at most once.
        /// </summary>
        public void RegisterPack(PackAIController pack)
        {
            if (!registeredPacks.Contains(pack))
            {
                registeredPacks.Add(pack);
            }
        }

        /// <summary>
        /// Removes the pack from every per-target structure so no list, queue or rush slot keeps a
        /// reference to it.
        /// </summary>
        public void UnregisterPack(PackAIController pack)
        {
            registeredPacks.Remove(pack);
            lastAlertTime.Remove(pack);
            
            // Iterating over a copy of the keys lets the dictionaries be reassigned or have
            // entries removed inside the loop without breaking enumeration.
            foreach (var playerTransform in new List<Transform>(playerTargetedPacks.Keys))
            {
                playerTargetedPacks[playerTransform].Remove(pack);
            }
            
            foreach (var playerTransform in new List<Transform>(rushQueue.Keys))
            {
                if (rushQueue[playerTransform].Contains(pack))
                {
                    // Queue has no way to remove an arbitrary element, so the queue is rebuilt
                    // from a list; the relative order of the remaining packs is kept.
                    var queueList = new List<PackAIController>(rushQueue[playerTransform]);
                    queueList.Remove(pack);
                    rushQueue[playerTransform] = new Queue<PackAIController>(queueList);
                }
            }
            
            foreach (var playerTransform in new List<Transform>(currentRusher.Keys))
            {
                if (currentRusher[playerTransform] == pack)
                {
                    // The target's slot is left empty and the next queued pack is not promoted
                    // here; promotion only happens in NotifyRushComplete or in the next
                    // RequestRushAttack.
                    currentRusher.Remove(playerTransform);
                }
            }
        }

        public List<PackAIController> GetAllPacks()
        {
            // Walks backwards so RemoveAt does not skip the entry that shifts into the freed
            // index; Unity's null check also catches destroyed packs.
            for (int i = registeredPacks.Count - 1; i >= 0; i--)
            {
                if (registeredPacks[i] == null)
                {
                    registeredPacks.RemoveAt(i);
                }
            }
            // Returns the internal list itself, so callers see later registrations and must not
            // modify it.
            return registeredPacks;
        }

        public void SharePlayerPosition(Transform player, Vector3 position)
        {
            if (player == null) return;
            lastKnownPlayerPositions[player] = position;
            playerLastSeenTime[player] = Time.time;
        }

        public Vector3? GetLastKnownPlayerPosition(Transform player)
        {
            if (player != null && lastKnownPlayerPositions.ContainsKey(player))
            {
                return lastKnownPlayerPositions[player];
            }
            return null;
        }

        /// <summary>
        /// The check is inclusive: with the default 5 s, a sighting reported at t=10 still counts
        /// at t=15.
        /// </summary>
        public bool HasRecentPlayerSighting(Transform player, float maxAge = 5f)
        {
            if (player == null) return false;
            
            if (playerLastSeenTime.ContainsKey(player))
            {
                return (Time.time - playerLastSeenTime[player]) <= maxAge;
            }
            
            return false;
        }

        public void NotifyTargetingPlayer(PackAIController pack, Transform player)
        {
            // The list for a target is created on the first notification; repeated notifications
            // from the same pack add it only once.
            if (!playerTargetedPacks.ContainsKey(player))
            {
                playerTargetedPacks[player] = new List<PackAIController>();
            }

            if (!playerTargetedPacks[player].Contains(pack))
            {
                playerTargetedPacks[player].Add(pack);
            }
        }

        public void NotifyStoppedTargeting(PackAIController pack, Transform player)
        {
            if (player != null && playerTargetedPacks.ContainsKey(player))
            {
                playerTargetedPacks[player].Remove(pack);
            }
        }

        /// <summary>
        /// Distance is measured from fromPosition, not from the target, and compared in squared
        /// form to avoid a square root. Destroyed members are skipped but stay in the list.
        /// </summary>
        public List<PackAIController> GetPackMembersTargeting(Transform player, Vector3 fromPosition, float radius)
        {
            List<PackAIController> nearbyMembers = new List<PackAIController>();
            float sqrRadius = radius * radius;

            if (player != null && playerTargetedPacks.TryGetValue(player, out var packList))
            {
                for (int i = 0; i < packList.Count; i++)
                {
                    PackAIController member = packList[i];
                    if (member == null) continue;

                    float sqrDistance = (member.transform.position - fromPosition).sqrMagnitude;
                    if (sqrDistance <= sqrRadius)
                    {
                        nearbyMembers.Add(member);
                    }
                }
            }

            return nearbyMembers;
        }

        /// <summary>
        /// Counts only packs actively engaging (Chase, Encirclement or Attack). Destroyed entries
        /// are pruned from the shared list while counting, which is why the loop runs backwards.
        /// </summary>
        public int GetPackCountTargeting(Transform player)
        {
            if (player == null || !playerTargetedPacks.TryGetValue(player, out var packList))
            {
                return 0;
            }

            int activeCount = 0;
            
            for (int i = packList.Count - 1; i >= 0; i--)
            {
                PackAIController pack = packList[i];
                if (pack == null)
                {
                    packList.RemoveAt(i);
                    continue;
                }

                PackStateType state = pack.GetCurrentStateType();
                if (state == PackStateType.Chase || state == PackStateType.Encirclement || state == PackStateType.Attack)
                {
                    activeCount++;
                }
            }

            return activeCount;
        }

        /// <summary>
        /// Returns the closest other non-fleeing pack within maxSearchRadius, or null; distances
        /// stay squared, so nearestDistance holds a squared value.
        /// </summary>
        public PackAIController FindNearestAllyForRegroup(PackAIController fleeingPack, float maxSearchRadius)
        {
            if (fleeingPack == null) return null;

            PackAIController nearest = null;
            float nearestDistance = float.MaxValue;
            float sqrRadius = maxSearchRadius * maxSearchRadius;

            for (int i = 0; i < registeredPacks.Count; i++)
            {
                PackAIController otherPack = registeredPacks[i];
                if (otherPack == null || otherPack == fleeingPack) continue;

                PackStateType otherState = otherPack.GetCurrentStateType();
                if (otherState == PackStateType.Flee) continue;

                float sqrDistance = (fleeingPack.transform.position - otherPack.transform.position).sqrMagnitude;
                
                if (sqrDistance <= sqrRadius && sqrDistance < nearestDistance)
                {
                    nearestDistance = sqrDistance;
                    nearest = otherPack;
                }
            }

            return nearest;
        }

        /// <summary>
        /// Gathers non-fleeing allies within maxSearchRadius, groups them into clusters whose links
        /// are no longer than packDetectionRadius, and returns the center of the best-scoring
        /// cluster. If no cluster is large enough it falls back to the nearest ally's position, and
        /// it returns null when no ally is in range.
        /// </summary>
        public Vector3? FindRegroupPosition(PackAIController fleeingPack, float maxSearchRadius, int minGroupSize)
        {
            if (fleeingPack == null) return null;

            PackAIData data = fleeingPack.GetPackData();
            if (data == null) return null;

            List<PackAIController> candidateAllies = new List<PackAIController>();
            float sqrSearchRadius = maxSearchRadius * maxSearchRadius;

            for (int i = 0; i < registeredPacks.Count; i++)
            {
                PackAIController otherPack = registeredPacks[i];
                if (otherPack == null || otherPack == fleeingPack) continue;

                PackStateType otherState = otherPack.GetCurrentStateType();
                if (otherState == PackStateType.Flee) continue;

                float sqrDistance = (fleeingPack.transform.position - otherPack.transform.position).sqrMagnitude;
                if (sqrDistance <= sqrSearchRadius)
                {
                    candidateAllies.Add(otherPack);
                }
            }

            if (candidateAllies.Count == 0)
                return null;

            var groups = FindAllyClusters(candidateAllies, data.packDetectionRadius);

            List<PackAIController> bestGroup = null;
            float bestScore = float.MaxValue;

            for (int i = 0; i < groups.Count; i++)
            {
                List<PackAIController> group = groups[i];
                // The fleeing pack is not among the candidates, so a cluster needs only
                // minGroupSize minus one allies: with minGroupSize 3, two allies qualify.
                if (group.Count < minGroupSize - 1) continue;

                Vector3 groupCenter = GetClusterCenter(group);
                // Lower is better, and each member is worth 5 units of distance. A cluster of 3 at
                // 20 m scores 20 − 15 = 5, while a single ally at 8 m scores 8 − 5 = 3, so the
                // lone, closer ally wins.
                float score = Vector3.Distance(fleeingPack.transform.position, groupCenter) - (group.Count * 5f);

                if (score < bestScore)
                {
                    bestScore = score;
                    bestGroup = group;
                }
            }

            if (bestGroup != null)
            {
                return GetClusterCenter(bestGroup);
            }

            PackAIController nearestAlly = FindNearestAllyForRegroup(fleeingPack, maxSearchRadius);
            if (nearestAlly != null)
            {
                return nearestAlly.transform.position;
            }

            return null;
        }

        /// <summary>
        /// Breadth-first flood fill: two allies end up in the same cluster when they are linked by
        /// a chain of steps no longer than clusterRadius, even if the two ends are far apart. Each
        /// ally belongs to exactly one cluster, and the cost grows with the square of the ally
        /// count.
        /// </summary>
        private List<List<PackAIController>> FindAllyClusters(List<PackAIController> allies, float clusterRadius)
        {
            List<List<PackAIController>> clusters = new List<List<PackAIController>>();
            HashSet<PackAIController> processed = new HashSet<PackAIController>();

            foreach (var ally in allies)
            {
                if (processed.Contains(ally)) continue;

                List<PackAIController> cluster = new List<PackAIController> { ally };
                processed.Add(ally);
                
                Queue<PackAIController> toProcess = new Queue<PackAIController>();
                toProcess.Enqueue(ally);

                while (toProcess.Count > 0)
                {
                    var current = toProcess.Dequeue();
                    
                    foreach (var other in allies)
                    {
                        if (processed.Contains(other)) continue;
                        
                        float dist = Vector3.Distance(current.transform.position, other.transform.position);
                        if (dist <= clusterRadius)
                        {
                            cluster.Add(other);
                            processed.Add(other);
                            toProcess.Enqueue(other);
                        }
                    }
                }

                clusters.Add(cluster);
            }

            return clusters;
        }

        /// <summary>
        /// Returns the average position of the members; an empty or null list yields Vector3.zero.
        /// </summary>
        private Vector3 GetClusterCenter(List<PackAIController> cluster)
        {
            if (cluster == null || cluster.Count == 0)
                return Vector3.zero;

            Vector3 sum = Vector3.zero;
            foreach (var member in cluster)
            {
                if (member != null)
                    sum += member.transform.position;
            }
            return sum / cluster.Count;
        }

        /// <summary>
        /// The cooldown timestamp is written before the scan, so it starts even when no ally is in
        /// range. Every other pack within alertRadius is alerted, whatever its current state.
        /// </summary>
        public void AlertNearbyPacks(PackAIController alertingPack, Transform player, float alertRadius)
        {
            if (alertingPack == null || player == null) return;

            if (lastAlertTime.TryGetValue(alertingPack, out float lastTime))
            {
                if (Time.time - lastTime < ALERT_COOLDOWN)
                {
                    return;
                }
            }

            lastAlertTime[alertingPack] = Time.time;

            float sqrAlertRadius = alertRadius * alertRadius;

            for (int i = 0; i < registeredPacks.Count; i++)
            {
                PackAIController otherPack = registeredPacks[i];
                if (otherPack == null || otherPack == alertingPack) continue;

                float sqrDistance = (alertingPack.transform.position - otherPack.transform.position).sqrMagnitude;
                
                if (sqrDistance <= sqrAlertRadius)
                {
                    otherPack.OnAlertedByAlly(player);
                }
            }
        }

        /// <summary>
        /// Unlike alerts, assist requests have no cooldown and reach only packs that are patrolling
        /// or chasing; packs that are encircling, attacking or fleeing are left alone.
        /// </summary>
        public void RequestPackAssist(PackAIController requestingPack, Transform player, float assistRadius)
        {
            if (requestingPack == null || player == null) return;

            float sqrAssistRadius = assistRadius * assistRadius;

            for (int i = 0; i < registeredPacks.Count; i++)
            {
                PackAIController otherPack = registeredPacks[i];
                if (otherPack == null || otherPack == requestingPack) continue;

                PackStateType otherState = otherPack.GetCurrentStateType();
                if (otherState != PackStateType.Patrol && otherState != PackStateType.Chase)
                {
                    continue;
                }

                float sqrDistance = (requestingPack.transform.position - otherPack.transform.position).sqrMagnitude;
                
                if (sqrDistance <= sqrAssistRadius)
                {
                    otherPack.OnAssistRequested(player);
                }
            }
        }

        public int CountPacksNearPosition(Vector3 position, float radius, PackAIController excludePack = null)
        {
            int count = 0;
            float sqrRadius = radius * radius;

            for (int i = 0; i < registeredPacks.Count; i++)
            {
                PackAIController pack = registeredPacks[i];
                if (pack == null || pack == excludePack) continue;

                float sqrDistance = (pack.transform.position - position).sqrMagnitude;
                if (sqrDistance <= sqrRadius)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Assigns the pack a slot on a circle of the given radius around the target. The slot is
        /// ordered by the pack's position in the target's list, counting only members within
        /// packDetectionRadius of this pack. The whole ring turns over time at
        /// encirclementRotationSpeed degrees per unit of the time argument.
        /// </summary>
        public Vector3 GetEncirclementPosition(PackAIController pack, Transform player, float radius, float time)
        {
            if (player == null) return pack.transform.position;

            PackAIData data = pack.GetPackData();
            if (data == null) return pack.transform.position;

            float sqrScanRadius = data.packDetectionRadius * data.packDetectionRadius;

            int myIndex = 0;

            int total = 0;
            bool foundSelf = false;

            if (playerTargetedPacks.TryGetValue(player, out var targetedPacks))
            {
                for (int i = 0; i < targetedPacks.Count; i++)
                {
                    PackAIController member = targetedPacks[i];
                    if (member == null) continue;

                    float sqrDistance =
                        (member.transform.position - pack.transform.position).sqrMagnitude;

                    if (sqrDistance > sqrScanRadius) continue;

                    if (member == pack)
                    {
                        foundSelf = true;
                    }

                    // myIndex counts the in-range members listed before this pack; the pack itself
                    // and the ones after it only increase total.
                    if (!foundSelf)
                        myIndex++;

                    total++;
                }
            }

            if (total == 0)
            {
                return pack.transform.position;
            }

            // A pack missing from the list would otherwise get index total, one slot past the
            // ring, so it takes slot 0 instead.
            if (!foundSelf)
            {
                myIndex = 0;
            }

            int safeTotal = Mathf.Max(1, total);
            float angleStep = 360f / safeTotal;

            // With 4 packs in range, angleStep is 90°; the pack at index 2 sits at 180° plus the
            // rotation, on the far side of the target along −Z when time is 0.
            float angle =
                (myIndex * angleStep)
                + (time * data.encirclementRotationSpeed);

            // Rotating Vector3.forward about the Y axis keeps the offset horizontal, so the slot
            // lies at the target's height.
            Vector3 offset =
                Quaternion.Euler(0f, angle, 0f)
                * Vector3.forward
                * radius;

            return player.position + offset;
        }

        /// <summary>
        /// The first requester, or any requester while the slot is empty, becomes the rusher and
        /// gets true. Others are queued once and get false until NotifyRushComplete promotes them.
        /// </summary>
        public bool RequestRushAttack(PackAIController pack, Transform player)
        {
            if (player == null || pack == null) return false;

            if (!rushQueue.ContainsKey(player))
            {
                rushQueue[player] = new Queue<PackAIController>();
            }

            // A null entry is how NotifyRushComplete marks the slot as free when the queue had no
            // one waiting.
            if (!currentRusher.ContainsKey(player) || currentRusher[player] == null)
            {
                currentRusher[player] = pack;
                return true;
            }

            if (currentRusher[player] == pack)
            {
                return true;
            }

            if (!rushQueue[player].Contains(pack))
            {
                rushQueue[player].Enqueue(pack);
            }

            return false;
        }

        public bool IsCurrentRusher(PackAIController pack, Transform player)
        {
            if (player == null || pack == null) return false;
            return currentRusher.ContainsKey(player) && currentRusher[player] == pack;
        }

        /// <summary>
        /// Only the current rusher can release the slot. Queued entries that are destroyed are
        /// dequeued and discarded until a live pack is found; if none remains, the slot stays null.
        /// </summary>
        public void NotifyRushComplete(PackAIController pack, Transform player)
        {
            if (player == null) return;

            if (currentRusher.ContainsKey(player) && currentRusher[player] == pack)
            {
                currentRusher[player] = null;

                if (rushQueue.ContainsKey(player) && rushQueue[player].Count > 0)
                {
                    while (rushQueue[player].Count > 0)
                    {
                        PackAIController next = rushQueue[player].Dequeue();
                        if (next != null)
                        {
                            currentRusher[player] = next;
                            break;
                        }
                    }
                }
            }
        }

        public PackAIController GetCurrentRusher(Transform player)
        {
            if (player != null && currentRusher.ContainsKey(player))
            {
                return currentRusher[player];
            }
            return null;
        }

        /// <summary>
        /// Returns 0 for the active rusher, 1 and up for the queue order, and −1 when the pack is
        /// neither.
        /// </summary>
        public int GetRushQueuePosition(PackAIController pack, Transform player)
        {
            if (player == null || pack == null) return -1;
            
            if (currentRusher.ContainsKey(player) && currentRusher[player] == pack)
            {
                return 0;
            }

            if (rushQueue.ContainsKey(player))
            {
                int position = 1;
                foreach (var queuedPack in rushQueue[player])
                {
                    if (queuedPack == pack)
                    {
                        return position;
                    }
                    position++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Read-only check: it does not reserve a slot, so the caller must call NotifyAttackStart
        /// when the attack actually begins.
        /// </summary>
        public bool CanAttack(PackAIController pack, Transform player, int maxSimultaneous, float interval)
        {
            if (player == null) return false;

            // Initialize
            if (!lastAttackTimeByTarget.ContainsKey(player))
            {
                // Seeding with −interval makes Time.time − (−interval) at least interval, which
                // always passes the spacing check below.
                lastAttackTimeByTarget[player] = -interval; // Allow immediate first attack
            }

            if (!currentAttackersCount.ContainsKey(player))
            {
                currentAttackersCount[player] = 0;
            }

            // Check count
            if (currentAttackersCount[player] >= maxSimultaneous)
            {
                return false;
            }

            // Check Time
            if (Time.time - lastAttackTimeByTarget[player] < (interval / Mathf.Max(1, maxSimultaneous)))
            {
                 return false; 
            }

            return true;
        }

        /// <summary>
        /// Raises the active attacker count and resets the spacing timer; each call should be
        /// paired with one NotifyAttackEnd.
        /// </summary>
        public void NotifyAttackStart(PackAIController pack, Transform player)
        {
             if (player == null) return;

             if (!currentAttackersCount.ContainsKey(player))
             {
                 currentAttackersCount[player] = 0;
             }

             currentAttackersCount[player]++;
             lastAttackTimeByTarget[player] = Time.time;
        }

        public void NotifyAttackEnd(PackAIController pack, Transform player)
        {
            if (player == null) return;
            if (currentAttackersCount.ContainsKey(player))
            {
                // Clamped at zero so an extra end notification cannot make the count negative.
                currentAttackersCount[player] = Mathf.Max(0, currentAttackersCount[player] - 1);
            }
        }

        public bool CanEnterQTE(Transform player)
        {
            if (player == null) return false;

            // A target that has never left a QTE may enter one at once.
            if (!lastQTEExitTime.ContainsKey(player))
            {
                return true;
            }

            float timeSinceExit = Time.time - lastQTEExitTime[player];
            return timeSinceExit >= QTE_REENTRY_TIMEOUT;
        }

        public void NotifyQTEExit(Transform player)
        {
            if (player == null) return;
            lastQTEExitTime[player] = Time.time;
        }

        /// <summary>
        /// Example: exit at t=10 and now t=11.5 gives 2 − 1.5 = 0.5 s; the result never goes below
        /// 0.
        /// </summary>
        public float GetQTEReentryTimeRemaining(Transform player)
        {
            if (player == null) return 0f;
            
            if (lastQTEExitTime.ContainsKey(player))
            {
                float timeSinceExit = Time.time - lastQTEExitTime[player];
                float timeRemaining = QTE_REENTRY_TIMEOUT - timeSinceExit;
                return Mathf.Max(0f, timeRemaining);
            }
            
            return 0f;
        }

        /// <summary>
        /// Melee counts as unarmed. A non-zero second value from GetWeaponType counts as armed
        /// without any ammo check. Otherwise only a pistol or rifle with ammo above zero counts;
        /// every other weapon type returns false.
        /// </summary>
        public bool IsPlayerArmedWithAmmo()
        {
            if (WeaponInventory.Instance == null)
                return false;

            Tuple<WeaponType, int> weaponInfo = WeaponInventory.Instance.GetWeaponType();
            WeaponType weaponType = weaponInfo.Item1;
            int weaponIndex = weaponInfo.Item2;

            if (weaponType == WeaponType.Melee)
                return false;

            if (weaponIndex > 0)
                return true;

            if (weaponType == WeaponType.Pistol || weaponType == WeaponType.Rifle)
            {
                int ammo = WeaponInventory.Instance.GetCurrentAmmo(weaponType);
                return ammo > 0;
            }

            return false;
        }

        private void OnDestroy()
        {
            // Only the registered singleton clears Instance, so destroying a duplicate does not
            // unset the live hub.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
