/*
 * Implements the pack enemy as six IAIState classes run one at a time by PackStateManager: patrol,
 * chase, attack, flee, investigate and encirclement. They sense through PackDetection and move
 * through the shared PackMovement. When PackCoordinator.Instance exists, they publish the player's
 * position and query how many packs target it. Those counts, and whether the player is armed,
 * choose between chasing, fleeing to regroup and encircling. A transition sets the next state's
 * target where it has one, calls ChangeState, then returns, so the exited state does no more work
 * that frame.
 */
using UnityEngine;

namespace Ennemis
{
    /// <summary>
    /// Patrol state for Pack enemy - wander around spawn point, look for players
    /// </summary>
    public class PackPatrolState : IAIState
    {
        private PackStateManager stateManager;
        private Transform ownerTransform;
        private PackAIData data;
        private PackDetection detection;
        private PackMovement movement;
        private PackAIController controller;
        
        /// <summary>
        /// Taken from the owner's position when this state is constructed, once, so patrol wanders
        /// around where the enemy stood at creation.
        /// </summary>
        private Vector3 spawnPosition;
        /// <summary>
        /// Times the pause at a reached point while waiting, and the walk itself otherwise; arrival
        /// and GenerateNewPatrolPoint reset it.
        /// </summary>
        private float waitTimer;
        private float currentWaitTime;
        private bool isWaiting;
        
        // Reduced detection check frequency
        private float detectionCheckTimer;
        /// <summary>
        /// Player and sound checks run once per second; the first runs a full second after
        /// entering, because EnterState zeroes the timer.
        /// </summary>
        private const float DETECTION_CHECK_INTERVAL = 1f;
        
        public PackPatrolState(PackStateManager manager, Transform owner, PackAIData packData,
                              PackDetection detect, PackMovement move, PackAIController packController)
        {
            stateManager = manager;
            ownerTransform = owner;
            data = packData;
            detection = detect;
            movement = move;
            controller = packController;
            spawnPosition = owner.position;
        }
        
        public void EnterState()
        {
            movement.SetSpeed(data.patrolSpeed);
            detectionCheckTimer = 0f;
            GenerateNewPatrolPoint();
        }
        
        public void UpdateState()
        {
            // Check for players less frequently to avoid jitter
            detectionCheckTimer += Time.deltaTime;
            // A seen player takes precedence over a heard sound; both transitions return at once,
            // so no patrol movement is issued after the exit.
            if (detectionCheckTimer >= DETECTION_CHECK_INTERVAL)
            {
                detectionCheckTimer = 0f;
                
                Transform playerTransform = detection.DetectPlayer();
                if (playerTransform != null)
                {
                    if (PackCoordinator.Instance != null)
                    {
                        // Other packs within packDetectionRadius are alerted before this one
                        // switches to chase.
                        PackCoordinator.Instance.AlertNearbyPacks(controller, playerTransform, data.packDetectionRadius);
                        PackCoordinator.Instance.SharePlayerPosition(playerTransform, playerTransform.position);
                    }
                    
                    controller.SetLastKnownPlayer(playerTransform);
                    
                    PackChaseState chaseState = stateManager.GetChaseState();
                    chaseState.SetTarget(playerTransform);
                    stateManager.ChangeState(chaseState);
                    return;
                }

                // Also check sounds
                var soundPosition = detection.DetectSound();
                if (soundPosition.HasValue)
                {
                    PackInvestigateState investigateState = stateManager.GetInvestigateState();
                    investigateState.SetInvestigationPoint(soundPosition.Value);
                    stateManager.ChangeState(investigateState);
                    return;
                }
            }
            
            // Handle patrol behavior - stay close to spawn
            if (isWaiting)
            {
                waitTimer += Time.deltaTime;
                if (waitTimer >= currentWaitTime)
                {
                    isWaiting = false;
                    GenerateNewPatrolPoint();
                }
            }
            else
            {
                if (movement.IsAtDestination())
                {
                    isWaiting = true;
                    waitTimer = 0f;
                    movement.Stop();
                    // A new pause length between minWaitTime and maxWaitTime is drawn each time a
                    // point is reached.
                    currentWaitTime = Random.Range(data.minWaitTime, data.maxWaitTime);
                }
                else
                {
                    waitTimer += Time.deltaTime;
                    // Walking 10 s without arriving, for example toward an unreachable point,
                    // picks a fresh point.
                    if (waitTimer >= 10f)
                    {
                        GenerateNewPatrolPoint();
                    }
                }
            }
        }
        
        public void ExitState()
        {
            isWaiting = false;
        }
        
        /// <summary>
        /// Stops first, then samples within patrolRadius of the spawn; if sampling fails, the spawn
        /// point itself becomes the destination.
        /// </summary>
        private void GenerateNewPatrolPoint()
        {
            movement.Stop();
            
            waitTimer = 0f;
            Vector3 randomPoint = movement.GetRandomPointOnNavMesh(spawnPosition, data.patrolRadius);
            movement.SetDestination(randomPoint);
        }
    }

    /// <summary>
    /// Chase state for Pack enemy - pursue player
    /// </summary>
    public class PackChaseState : IAIState
    {
        private PackStateManager stateManager;
        private Transform ownerTransform;
        private Transform targetTransform;
        private PackAIData data;
        private PackDetection detection;
        private PackMovement movement;
        private PackAttack attack;
        private PackAIController controller;
        
        private float losePlayerTimer;
        /// <summary>
        /// Follows the target's live position during the first losePlayerTime seconds unseen, then
        /// freezes; that frozen value is where the pack searches.
        /// </summary>
        private Vector3 lastKnownPlayerPosition;
        
        // Reduced state check frequency
        private float stateCheckTimer;
        /// <summary>
        /// Coordinator decisions are taken about three times a second instead of every frame.
        /// </summary>
        private const float STATE_CHECK_INTERVAL = 0.3f;
        
        public PackChaseState(PackStateManager manager, Transform owner, PackAIData packData,
                             PackDetection detect, PackMovement move, PackAttack packAttack, 
                             PackAIController packController)
        {
            stateManager = manager;
            ownerTransform = owner;
            data = packData;
            detection = detect;
            movement = move;
            attack = packAttack;
            controller = packController;
        }
        
        public void SetTarget(Transform target)
        {
            targetTransform = target;
            attack.SetTarget(target);
            if (target != null)
            {
                lastKnownPlayerPosition = target.position;
                controller.SetLastKnownPlayer(target);
            }
        }
        
        public void EnterState()
        {
            movement.SetSpeed(data.chaseSpeed);
            losePlayerTimer = 0f;
            stateCheckTimer = 0f;
            
            if (PackCoordinator.Instance != null && targetTransform != null)
            {
                PackCoordinator.Instance.NotifyTargetingPlayer(controller, targetTransform);
                PackCoordinator.Instance.SharePlayerPosition(targetTransform, targetTransform.position);
            }
        }
        
        public void UpdateState()
        {
            // A destroyed or unset target sends the pack back to patrol without notifying the
            // coordinator.
            if (targetTransform == null)
            {
                stateManager.ChangeState(stateManager.GetPatrolState());
                return;
            }

            // Periodic coordination checks (reduced frequency)
            stateCheckTimer += Time.deltaTime;
            if (stateCheckTimer >= STATE_CHECK_INTERVAL)
            {
                stateCheckTimer = 0f;
                
                if (PackCoordinator.Instance != null)
                {
                    PackCoordinator.Instance.SharePlayerPosition(targetTransform, targetTransform.position);
                    
                    bool hasAmmoLoaded = PackCoordinator.Instance.IsPlayerArmedWithAmmo();
                    int packCount = PackCoordinator.Instance.GetPackCountTargeting(targetTransform);
                    
                    Debug.Log($"[PackChase] armed={hasAmmoLoaded} packCount={packCount} minPack={data.minPackSizeForEncirclement}");
                    
                    // With minPackSizeForEncirclement 3: armed player and 2 packs targeting → flee
                    // if the coordinator allows it; armed and 3 or more → encircle; unarmed and 3
                    // or more → encircle. When fleeing is not allowed, the armed case with too few
                    // packs falls through to the recount below, and keeps chasing unless the
                    // recount reaches the minimum.
                    if (hasAmmoLoaded)
                    {
                        if (packCount < data.minPackSizeForEncirclement)
                        {
                            if (PackCoordinator.Instance.canFlee)
                            {
                                PackFleeState fleeState = stateManager.GetFleeState();
                                fleeState.SetTarget(targetTransform);
                                stateManager.ChangeState(fleeState);
                                return;
                            }
                        }
                        else
                        {
                            PackEncirclementState encirclementState = stateManager.GetEncirclementState();
                            encirclementState.SetTarget(targetTransform);
                            stateManager.ChangeState(encirclementState);
                            return;
                        }
                    }
                    
                    if (PackCoordinator.Instance.GetPackCountTargeting(targetTransform) >= data.minPackSizeForEncirclement)
                    {
                        PackEncirclementState encirclementState = stateManager.GetEncirclementState();
                        encirclementState.SetTarget(targetTransform);
                        stateManager.ChangeState(encirclementState);
                        return;
                    }
                }
            }
            
            // Any detected player counts as seen, but the pack always moves toward its own
            // targetTransform.
            Transform playerTransform = detection.DetectPlayer();
            
            if (playerTransform != null)
            {
                losePlayerTimer = 0f;
                lastKnownPlayerPosition = targetTransform.position;
                movement.SetDestination(targetTransform.position);
                
                // Attack range is only checked while the player is seen.
                if (attack.IsInAttackRange())
                {
                    stateManager.ChangeState(stateManager.GetAttackState());
                    return;
                }
            }
            else
            {
                losePlayerTimer += Time.deltaTime;
                
                // Example with losePlayerTime 2: from 0 to 2 s unseen, the pack follows the live
                // position. From 2 to 6 s, it heads for the position frozen at 2 s. At 6 s, or on
                // coming within 1 unit of that spot, it tells the coordinator and patrols.
                if (losePlayerTimer >= data.losePlayerTime)
                {
                    float giveUpTime = data.losePlayerTime * 3f;
                    bool arrivedAtLastKnown = Vector3.Distance(ownerTransform.position, lastKnownPlayerPosition) < 1f;
                    
                    if (losePlayerTimer >= giveUpTime || arrivedAtLastKnown)
                    {
                        if (PackCoordinator.Instance != null)
                        {
                            PackCoordinator.Instance.NotifyStoppedTargeting(controller, targetTransform);
                        }
                        stateManager.ChangeState(stateManager.GetPatrolState());
                        return;
                    }
                    else
                    {
                        movement.SetDestination(lastKnownPlayerPosition);
                    }
                }
                else
                {
                    lastKnownPlayerPosition = targetTransform.position;
                    movement.SetDestination(targetTransform.position);
                }
            }
        }
        
        public void ExitState()
        {
            // Only the lose timer resets; target and last known position stay until the next
            // SetTarget overwrites them.
            losePlayerTimer = 0f;
        }
    }

    /// <summary>
    /// Attack state for Pack enemy - stop and attack
    /// </summary>
    public class PackAttackState : IAIState
    {
        private PackStateManager stateManager;
        private Transform ownerTransform;
        private PackAIData data;
        private PackMovement movement;
        private PackAttack attack;
        private PackAIController controller;
        private EnemySoundController soundController;
        
        public PackAttackState(PackStateManager manager, Transform owner, PackAIData packData,
                              PackMovement move, PackAttack packAttack, PackAIController packController,
                              EnemySoundController sounds = null)
        {
            stateManager = manager;
            ownerTransform = owner;
            data = packData;
            movement = move;
            attack = packAttack;
            controller = packController;
            soundController = sounds;
        }
        
        public void EnterState()
        {
            // The agent is halted on entry; UpdateState keeps it halted except during the
            // post-attack stick.
            movement.Stop();
        }
        
        public void UpdateState()
        {
            // For postAttackStickDuration after an attack, the pack keeps pressing the player even
            // out of range instead of dropping back to chase.
            bool inPostAttackStick = attack.IsInPostAttackStick(data.postAttackStickDuration);

            if (!attack.IsInAttackRange() && !inPostAttackStick)
            {
                stateManager.ChangeState(stateManager.GetChaseState());
                return;
            }
            
            // Called every frame while in range or sticking; whether a hit lands is decided inside
            // PackAttack.
            attack.TryAttack();
            
            if (inPostAttackStick)
            {
                // Follows the transform stored on the controller, which chase's SetTarget sets
                // alongside the attack target.
                Transform stillTargetTransform = controller.GetLastKnownPlayer();
                if (stillTargetTransform != null)
                {
                    movement.SetDestination(stillTargetTransform.position);
                    movement.SetSpeed(data.chaseSpeed);
                }
            }
            else
            {
                // Stop is reissued every frame outside the stick, cancelling any destination set
                // during it.
                movement.Stop();
            }
        }
        
        public void ExitState()
        {
        }
    }

    /// <summary>
    /// Flee state for Pack enemy - return to pack
    /// </summary>
    public class PackFleeState : IAIState
    {
        private PackStateManager stateManager;
        private Transform ownerTransform;
        private Transform targetTransform;
        private PackAIData data;
        private PackDetection detection;
        private PackMovement movement;
        private PackAIController controller;
        
        private float fleeTimer;
        /// <summary>
        /// Absolute Time.time of the next re-plan; EnterState sets it to zero, so the first update
        /// re-plans at once.
        /// </summary>
        private float nextRecalculation;
        /// <summary>
        /// At most one of these is set: finding a position clears the ally, and reaching the
        /// position clears the position.
        /// </summary>
        private Vector3? regroupPosition = null;
        private PackAIController regroupTarget = null;
        private bool hasReachedAllies = false;
        
        public PackFleeState(PackStateManager manager, Transform owner, PackAIData packData,
                            PackDetection detect, PackMovement move, PackAIController packController)
        {
            stateManager = manager;
            ownerTransform = owner;
            data = packData;
            detection = detect;
            movement = move;
            controller = packController;
        }
        
        public void SetTarget(Transform target)
        {
            targetTransform = target;
        }
        
        public void EnterState()
        {
            movement.SetSpeed(data.fleeSpeed);
            fleeTimer = 0f;
            nextRecalculation = 0f;
            hasReachedAllies = false;
            
            FindRegroupTarget();
        }
        
        private void FindRegroupTarget()
        {
            if (PackCoordinator.Instance == null)
                return;
            
            // The search radius is three times packDetectionRadius; with 10, the coordinator looks
            // 30 units out for a regroup position, then for the nearest ally.
            regroupPosition = PackCoordinator.Instance.FindRegroupPosition(controller, data.packDetectionRadius * 3f, data.minPackSizeForEncirclement);
            
            if (regroupPosition != null)
            {
                // A position replaces the ally followed so far, which may itself have started fleeing.
                regroupTarget = null;
                movement.SetDestination(regroupPosition.Value);
                return;
            }
            
            regroupTarget = PackCoordinator.Instance.FindNearestAllyForRegroup(controller, data.packDetectionRadius * 3f);
            
            if (regroupTarget != null)
            {
                movement.SetDestination(regroupTarget.transform.position);
                return;
            }
            
            // With no position and no ally, the pack just runs fleeDistance away from the player;
            // with a null target, nothing new is set and the agent keeps its last destination.
            if (targetTransform != null)
            {
                movement.FleeFrom(targetTransform.position, data.fleeDistance);
            }
        }
        
        public void UpdateState()
        {
            fleeTimer += Time.deltaTime;
            
            // Re-plans once a second. An ally that is itself fleeing is dropped for a fresh
            // search; otherwise the ally's current position or the fixed point is re-sent. With
            // neither, a new search runs.
            if (Time.time >= nextRecalculation)
            {
                nextRecalculation = Time.time + 1f;
                
                if (regroupTarget != null)
                {
                    if (regroupTarget.GetCurrentStateName() == "Flee")
                    {
                        FindRegroupTarget();
                    }
                    else
                    {
                        movement.SetDestination(regroupTarget.transform.position);
                    }
                }
                else if (regroupPosition != null)
                {
                    movement.SetDestination(regroupPosition.Value);
                }
                else
                {
                    FindRegroupTarget();
                }
            }
            
            // Reaching allies allows the group-attack check before minFleeTime has passed;
            // otherwise that check waits for minFleeTime.
            CheckIfReachedAllies();

            if (hasReachedAllies || fleeTimer >= data.minFleeTime)
            {
                CheckForGroupAttack();
                // CheckForGroupAttack may already have switched to encirclement, so the flee
                // checks below must not run on an exited state.
                if (stateManager.GetCurrentState() != this)
                    return;
            }
            
            // An unarmed player ends the flight at once, even before regrouping.
            if (PackCoordinator.Instance != null && !PackCoordinator.Instance.IsPlayerArmedWithAmmo() && targetTransform != null)
            {
                PackChaseState chaseState = stateManager.GetChaseState();
                chaseState.SetTarget(targetTransform);
                stateManager.ChangeState(chaseState);
                return;
            }
            
            // Only a pack with nothing left to regroup with, and at least safeDistance from the
            // player, returns to patrol; since reaching a regroup point clears it, that pack can
            // patrol once far enough away.
            if (regroupTarget == null && regroupPosition == null && detection.GetDistanceToPlayer(targetTransform) >= data.safeDistance)
            {
                stateManager.ChangeState(stateManager.GetPatrolState());
                return;
            }
        }
        
        /// <summary>
        /// Check if the pack has reached the regroup target
        /// </summary>
        private void CheckIfReachedAllies()
        {
            if (hasReachedAllies)
                return;
            
            // Half the detection radius: with packDetectionRadius 10, the pack counts as regrouped
            // within 5 units.
            float regroupDistance = data.packDetectionRadius * 0.5f;
            
            if (regroupTarget != null)
            {
                float distanceToAlly = Vector3.Distance(ownerTransform.position, regroupTarget.transform.position);
                
                if (distanceToAlly <= regroupDistance)
                {
                    hasReachedAllies = true;
                    // Only the ally branch notifies anyone; reaching a position notifies no one.
                    regroupTarget.OnAllyRegrouped(controller, targetTransform);
                }
            }
            else if (regroupPosition != null)
            {
                float distanceToPosition = Vector3.Distance(ownerTransform.position, regroupPosition.Value);
                
                if (distanceToPosition <= regroupDistance)
                {
                    hasReachedAllies = true;
                    // With the point cleared, the next re-plan searches again and may get a new
                    // point.
                    regroupPosition = null;
                }
            }
        }
        
        /// <summary>
        /// Check if enough pack members are gathered to attack
        /// </summary>
        private void CheckForGroupAttack()
        {
            if (PackCoordinator.Instance == null || targetTransform == null)
                return;
            
            int nearbyCount = PackCoordinator.Instance.CountPacksNearPosition(
                ownerTransform.position, 
                data.packDetectionRadius, 
                controller);
            
            // Adding 1 counts this pack itself, so with 2 nearby packs and a minimum of 3 the
            // group attacks.
            int totalGroupSize = nearbyCount + 1;
            
            if (totalGroupSize >= data.minPackSizeForEncirclement)
            {
                // Registers as targeting before switching, so encirclement's own count of packs
                // targeting the player includes this pack, and calls nearby packs to help.
                PackCoordinator.Instance.NotifyTargetingPlayer(controller, targetTransform);
                PackCoordinator.Instance.RequestPackAssist(controller, targetTransform, data.packDetectionRadius);
                
                PackEncirclementState encirclementState = stateManager.GetEncirclementState();
                encirclementState.SetTarget(targetTransform);
                stateManager.ChangeState(encirclementState);
            }
        }
        
        public void ExitState()
        {
            fleeTimer = 0f;
            regroupPosition = null;
            regroupTarget = null;
            hasReachedAllies = false;
        }
    }
    /// <summary>
    /// Investigate state for Pack enemy - walk to a heard sound, look around, then patrol again
    /// </summary>
    public class PackInvestigateState : IAIState
    {
        private PackStateManager stateManager;
        private Transform ownerTransform;
        private PackAIData data;
        private PackDetection detection;
        private PackMovement movement;
        private PackAIController controller;

        private Vector3 investigationPoint;
        private float investigationTimer;
        private float lookAroundTimer;
        private bool hasReachedPoint;
        /// <summary>
        /// Yaw in degrees that keeps growing while looking around, starting from the owner's facing
        /// on entry.
        /// </summary>
        private float lookRotation;

        public PackInvestigateState(PackStateManager manager, Transform owner, PackAIData packData,
                                    PackDetection detect, PackMovement move, PackAIController packController)
        {
            stateManager = manager;
            ownerTransform = owner;
            data = packData;
            detection = detect;
            movement = move;
            controller = packController;
        }

        public void SetInvestigationPoint(Vector3 point)
        {
            // Doit etre donne avant le changement d'etat : EnterState y envoie l'agent.
            investigationPoint = point;
        }

        public void EnterState()
        {
            movement.SetSpeed(data.investigateSpeed);
            investigationTimer = 0f;
            lookAroundTimer = 0f;
            hasReachedPoint = false;
            lookRotation = ownerTransform.eulerAngles.y;

            // Aller vers le point du son
            movement.SetDestination(investigationPoint);
        }

        public void UpdateState()
        {
            // Compte depuis l'entree, trajet compris
            investigationTimer += Time.deltaTime;

            // Priorite 1: le joueur vu pendant l'investigation, passage en chasse comme en patrouille
            Transform playerTransform = detection.DetectPlayer();
            // Here the player check runs every frame, unlike patrol's once-per-second check.
            if (playerTransform != null)
            {
                if (PackCoordinator.Instance != null)
                {
                    PackCoordinator.Instance.AlertNearbyPacks(controller, playerTransform, data.packDetectionRadius);
                    PackCoordinator.Instance.SharePlayerPosition(playerTransform, playerTransform.position);
                }

                controller.SetLastKnownPlayer(playerTransform);

                PackChaseState chaseState = stateManager.GetChaseState();
                chaseState.SetTarget(playerTransform);
                stateManager.ChangeState(chaseState);
                return;
            }

            // Priorite 2: aller vers le point d'investigation
            if (!hasReachedPoint)
            {
                // Arrival is whichever comes first: the agent reports arrival, or the owner is
                // within 2 units of the raw sound point, even if SetDestination snapped the
                // destination elsewhere.
                if (movement.IsAtDestination() ||
                    Vector3.Distance(ownerTransform.position, investigationPoint) < 2f)
                {
                    hasReachedPoint = true;
                    movement.Stop();
                    lookAroundTimer = 0f;
                }
            }
            else
            {
                // Regarder autour
                lookAroundTimer += Time.deltaTime;
                // The target yaw advances 90 degrees a second, and the body follows it through a
                // Slerp at twice the frame time; with lookAroundTime 4, the target sweeps a full
                // turn.
                lookRotation += Time.deltaTime * 90f;
                Quaternion targetRotation = Quaternion.Euler(0, lookRotation, 0);
                ownerTransform.rotation = Quaternion.Slerp(ownerTransform.rotation, targetRotation, Time.deltaTime * 2f);

                // Fin de l'investigation
                if (lookAroundTimer >= data.lookAroundTime)
                {
                    stateManager.ChangeState(stateManager.GetPatrolState());
                    return;
                }
            }

            // Timeout general
            if (investigationTimer >= data.investigationTime)
            {
                // If investigationTime is shorter than the travel time plus lookAroundTime, this
                // cuts the search short; both endings return to patrol.
                stateManager.ChangeState(stateManager.GetPatrolState());
                return;
            }
        }

        public void ExitState()
        {
            investigationTimer = 0f;
            lookAroundTimer = 0f;
            hasReachedPoint = false;
        }
    }

    /// <summary>
    /// Encirclement state for Pack enemy - hold a place on the circle around the player, facing
    /// it, and take turns rushing in. A rush grabs the player into the QTE one time in chanceQTE,
    /// otherwise it is a plain hit; the pack then returns to its place.
    /// </summary>
    public class PackEncirclementState : IAIState
    {
        /// <summary>
        /// Circling holds a place on the ring, Rushing runs at the player, Grabbing drives the QTE
        /// and Returning walks back to the ring.
        /// </summary>
        private enum Phase { Circling, Rushing, Grabbing, Returning }

        private PackStateManager stateManager;
        private Transform targetTransform;
        private PackAIData data;
        private PackDetection detection;
        private PackMovement movement;
        private PackAttack attack;
        private PackAIController controller;

        private Phase phase;
        /// <summary>
        /// Circling time since entry or since the last return; no rush is requested before
        /// encirclementAttackDelay.
        /// </summary>
        private float attackDelayTimer;
        private float losePlayerTimer;
        private float returnTimer;
        /// <summary>
        /// Counts down to the next QTE reaction; it is zero when a grab starts, so the first
        /// reaction fires on the next update.
        /// </summary>
        private float reactionTimer;
        private int reactionsLaunched;
        /// <summary>
        /// Limits the QTE roll to once per rush, although the in-range check runs every frame.
        /// </summary>
        private bool qteRolled;

        public PackEncirclementState(PackStateManager manager, Transform owner, PackAIData packData,
                                     PackDetection detect, PackMovement move, PackAttack packAttack,
                                     PackAIController packController, EnemySoundController sounds = null)
        {
            stateManager = manager;
            data = packData;
            detection = detect;
            movement = move;
            attack = packAttack;
            controller = packController;
        }

        public void SetTarget(Transform target)
        {
            targetTransform = target;
            attack.SetTarget(target);
            if (target != null)
            {
                controller.SetLastKnownPlayer(target);
            }
        }

        public void EnterState()
        {
            // Phase resets on every entry, so a re-entering pack starts by circling; qteRolled and
            // the QTE counters are set only when their phase begins.
            movement.SetSpeed(data.encirclementMoveSpeed);
            phase = Phase.Circling;
            attackDelayTimer = 0f;
            losePlayerTimer = 0f;
        }

        public void UpdateState()
        {
            // Without a target or a coordinator there is no ring to hold, so the pack chases
            // again.
            if (targetTransform == null || PackCoordinator.Instance == null)
            {
                BackToChase();
                return;
            }

            // Pendant le QTE le joueur est au sol sans collisions : la vue et le nombre ne comptent pas.
            if (phase == Phase.Grabbing)
            {
                UpdateGrab();
                return;
            }

            // Cible perdue de vue trop longtemps : comme la chasse, vers sa derniere position connue puis
            // abandon a losePlayerTime x 3 ; pas assez de packs dans le cercle : retour en chasse
            if (detection.DetectPlayer() != null)
            {
                losePlayerTimer = 0f;
                PackCoordinator.Instance.SharePlayerPosition(targetTransform, targetTransform.position);
            }
            else
            {
                losePlayerTimer += Time.deltaTime;
            }

            // Example with losePlayerTime 2: after 2 s unseen, the pack walks to the coordinator's
            // last known position, which also ends movement's encirclement mode; after 6 s it
            // gives up and patrols. These checks come before the phase switch, so a rush or return
            // pauses while the player is unseen.
            if (losePlayerTimer >= data.losePlayerTime * 3f)
            {
                PackCoordinator.Instance.NotifyStoppedTargeting(controller, targetTransform);
                stateManager.ChangeState(stateManager.GetPatrolState());
                return;
            }
            if (losePlayerTimer >= data.losePlayerTime)
            {
                movement.SetDestination(PackCoordinator.Instance.GetLastKnownPlayerPosition(targetTransform).Value);
                return;
            }

            // Fewer packs targeting the player than the minimum ends the encirclement for this
            // pack.
            if (PackCoordinator.Instance.GetPackCountTargeting(targetTransform) < data.minPackSizeForEncirclement)
            {
                BackToChase();
                return;
            }

            // Grabbing is handled above and has no case here.
            switch (phase)
            {
                case Phase.Circling:
                    UpdateCircling();
                    break;
                case Phase.Rushing:
                    UpdateRush();
                    break;
                case Phase.Returning:
                    UpdateReturn();
                    break;
            }
        }

        private void UpdateCircling()
        {
            // Time.time is passed in, and the place is requested again every frame.
            Vector3 place = PackCoordinator.Instance.GetEncirclementPosition(controller, targetTransform, data.encirclementRadius, Time.time);
            movement.MoveToEncirclementPosition(place);
            movement.SmoothLookAt(targetTransform.position);

            attackDelayTimer += Time.deltaTime;
            if (attackDelayTimer < data.encirclementAttackDelay || !IsAtPlace())
                return;

            // Personne ne fonce tant que le cercle n'est pas forme
            float ringReach = data.encirclementRadius + data.minDistanceBetweenMembers;
            // ringReach adds member spacing to the radius; radius 6 and spacing 2 count members
            // within 8 units of the player.
            if (PackCoordinator.Instance.GetPackMembersTargeting(targetTransform, targetTransform.position, ringReach).Count < data.minPackSizeForEncirclement)
                return;

            // Chacun son tour : hors de la file, on demande ; le premier de la file fonce
            if (PackCoordinator.Instance.GetRushQueuePosition(controller, targetTransform) == -1)
            {
                // -1 means not queued; joining only then keeps this pack's turn instead of
                // re-queuing every frame.
                PackCoordinator.Instance.RequestRushAttack(controller, targetTransform);
            }

            if (PackCoordinator.Instance.IsCurrentRusher(controller, targetTransform))
            {
                // Leaving encirclement mode lets SetDestination steer the agent straight at the
                // player at rushSpeed.
                phase = Phase.Rushing;
                qteRolled = false;
                movement.ExitEncirclementMode();
                movement.SetSpeed(data.rushSpeed);
            }
        }

        private void UpdateRush()
        {
            // Re-targeted every frame so the rush tracks a moving player.
            movement.SetDestination(targetTransform.position);
            movement.SmoothLookAt(targetTransform.position);

            if (!attack.IsInAttackRange())
                return;

            // Une chance sur chanceQTE que la ruee plaque le joueur au sol
            if (!qteRolled)
            {
                qteRolled = true;
                // With ints, Random.Range excludes the upper bound, so values run from 0 to
                // chanceQTE-1 and 0 comes up once in chanceQTE: with 4, a 25% chance. LaunchQTE
                // runs only on a hit roll; if it returns false, the rush falls through to a plain
                // attack.
                if (Random.Range(0, data.chanceQTE) == 0 && attack.LaunchQTE())
                {
                    phase = Phase.Grabbing;
                    attack.ResetDodgesCount();
                    reactionsLaunched = 0;
                    reactionTimer = 0f;
                    return;
                }
            }

            // Sinon un coup, quand le coordinateur le permet, puis le retour
            if (attack.TryAttack())
            {
                // Until TryAttack reports a hit, the pack keeps closing in on later frames without
                // rolling again.
                StartReturn();
            }
        }

        private void UpdateGrab()
        {
            // Example with QTETimeBetweenReaction 1.5, QTEattackNumber 3 and no loop: reactions
            // launch at 0, 1.5 and 3 s; at 4.5 s three have launched and the grab ends.
            reactionTimer -= Time.deltaTime;
            if (reactionTimer > 0f)
                return;
            reactionTimer = data.QTETimeBetweenReaction;

            // Looked up on the player's root each tick; a missing PlayerHealth is treated as
            // alive.
            PlayerHealth health = targetTransform.root.GetComponent<PlayerHealth>();
            // En boucle, les reactions continuent jusqu'a QTEattackNumber esquives ; sinon QTEattackNumber reactions
            bool done = data.QTEloop
                ? attack.GetSuccessfulDodgesCount() >= data.QTEattackNumber
                : reactionsLaunched >= data.QTEattackNumber;

            if (done || (health != null && health.IsDead))
            {
                // The QTE stops and dodges are cleared before the return, so the next grab counts
                // from zero.
                attack.StopQTE();
                attack.ResetDodgesCount();
                StartReturn();
                return;
            }

            attack.LaunchAttackQTE();
            reactionsLaunched++;
        }

        private void StartReturn()
        {
            // Frees the rusher slot for the next pack in the queue, then halts for returnDelay.
            PackCoordinator.Instance.NotifyRushComplete(controller, targetTransform);
            phase = Phase.Returning;
            returnTimer = 0f;
            movement.Stop();
        }

        private void UpdateReturn()
        {
            returnTimer += Time.deltaTime;
            if (returnTimer < data.returnDelay)
                return;

            // After the delay, the pack heads back at returnSpeed toward its place, requested
            // again every frame.
            movement.SetSpeed(data.returnSpeed);
            Vector3 place = PackCoordinator.Instance.GetEncirclementPosition(controller, targetTransform, data.encirclementRadius, Time.time);
            movement.MoveToEncirclementPosition(place);

            if (IsAtPlace())
            {
                // Back on the ring, the attack delay starts over, so the pack waits
                // encirclementAttackDelay again before its next turn.
                phase = Phase.Circling;
                attackDelayTimer = 0f;
                movement.SetSpeed(data.encirclementMoveSpeed);
            }
        }

        // L'agent s'arrete a sa distance d'arret (0.8 x attackRange) d'une place qui tourne, a hauteur du joueur.
        private bool IsAtPlace()
        {
            // Example with attackRange 2 and minDistanceBetweenMembers 1.5: the pack is in place
            // within 3.5 units. In encirclement mode, HasPath only means a place was recorded, and
            // the distance is straight-line to it.
            return movement.HasPath() && movement.GetDistanceToDestination() <= data.attackRange + data.minDistanceBetweenMembers;
        }

        /// <summary>
        /// Sets the same target on chase before switching, so chase's EnterState can report it to
        /// the coordinator.
        /// </summary>
        private void BackToChase()
        {
            PackChaseState chaseState = stateManager.GetChaseState();
            chaseState.SetTarget(targetTransform);
            stateManager.ChangeState(chaseState);
        }

        public void ExitState()
        {
            if (phase == Phase.Grabbing)
            {
                // A grab cut short by any transition is stopped here so the QTE does not outlive
                // the state.
                attack.StopQTE();
            }

            // Rend sa place de rusher pour que le suivant puisse foncer
            if (PackCoordinator.Instance != null && PackCoordinator.Instance.GetCurrentRusher(targetTransform) == controller)
            {
                PackCoordinator.Instance.NotifyRushComplete(controller, targetTransform);
            }

            if (movement.IsEncircling())
            {
                // Leaves movement in normal mode for the next state; phase returns to Circling so
                // a later ExitState does not stop a QTE that is no longer running.
                movement.ExitEncirclementMode();
            }
            phase = Phase.Circling;
        }
    }
}
