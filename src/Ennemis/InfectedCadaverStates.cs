using UnityEngine;
using UnityEngine.AI;

namespace Ennemis
{
    // ==================== PATROL STATE ====================
    public class PatrolState : IAIState
    {
        /// <summary>
        /// Walks between random NavMesh points around the spawn position and pauses at each, while
        /// sweeping the vision cone.
        /// </summary>
        private StateManager stateManager;
        private Transform ownerTransform;
        private InfectedCadaverData data;
        private ProximityDetection detection;
        private IAIDetection senses;
        private DirectAssaultMovement movement;
        
        private Vector3 spawnPosition;
        private float waitTimer;
        private float currentWaitTime;
        private bool isWaiting;
        
        // Head turn variables
        private float currentHeadAngle; // Current rotation angle
        private float targetHeadAngle; // Target angle to reach
        private float headTurnPauseTimer;
        private bool isPausingHeadTurn;
        
        public PatrolState(StateManager manager, Transform owner, InfectedCadaverData enemyData, 
                          IAIDetection detect, DirectAssaultMovement move)
        {
            stateManager = manager;
            ownerTransform = owner;
            data = enemyData;
            // Stays null if detection is another IAIDetection type, and the head sweep is then
            // skipped; sight and hearing go through senses.
            detection = detect as ProximityDetection; // Need ProximityDetection for vision rotation
            senses = detect;
            movement = move;
            // Captured at construction, which is where the enemy stood during Awake. Every patrol
            // point is picked around it.
            spawnPosition = owner.position;
            
            // Initialize head turn
            currentHeadAngle = 0f;
            targetHeadAngle = data.maxHeadTurnAngle;
            headTurnPauseTimer = 0f;
            isPausingHeadTurn = false;
        }
        
        public void EnterState()
        {
            movement.SetSpeed(data.patrolSpeed);
            GenerateNewPatrolPoint();
            
            // Reset head turn
            currentHeadAngle = 0f;
            targetHeadAngle = data.maxHeadTurnAngle;
            isPausingHeadTurn = false;
        }
        
        /// <summary>
        /// The order sets the priority: a running jump blocks everything, sight beats sound, and
        /// patrol logic runs only when neither fires.
        /// </summary>
        public void UpdateState()
        {
            // PRIORITÉ 1: Si NavMesh jump est en cours, ne rien faire d'autre !
            // (sinon override en boucle)
            if (movement.IsJumping())
            {
                return; // Laisser l'agent terminer son mouvement de saut
            }
            
            // Update head rotation ONLY if vision rotation is enabled
            if (data.enableHeadTurn && detection != null)
            {
                UpdateHeadTurn();
                // The offset is applied before DetectPlayer, so this frame's sight check already
                // uses the new head angle.
                detection.SetVisionRotationOffset(currentHeadAngle);
            }
            
            // Détection du joueur (priorité 2)
            Transform target = senses.DetectPlayer();
            if (target != null)
            {
                ChaseState chaseState = stateManager.GetChaseState();
                chaseState.SetTarget(target);
                stateManager.ChangeState(chaseState);
                return;
            }
            
            // Détection de sons (priorité 3)
            Vector3? soundPosition = senses.DetectSound();
            if (soundPosition != null)
            {
                InvestigateState investigateState = stateManager.GetInvestigateState();
                investigateState.SetInvestigationPoint(soundPosition.Value);
                stateManager.ChangeState(investigateState);
                return;
            }
            
            // Logique de patrouille
            if (isWaiting)
            {
                // waitTimer does two jobs: pause time while waiting, and time since the last point
                // while walking. GenerateNewPatrolPoint resets it for both.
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
                    // Drawn once per arrival, so each pause gets its own length.
                    currentWaitTime = Random.Range(data.minWaitTime, data.maxWaitTime);
                }
                else
                {
                    // Sécurité: Si bloqué pendant 10s sans NavMesh (ex: island isolée)
                    waitTimer += Time.deltaTime;
                    // Walking 10 s without arriving picks a fresh point, whether the agent is
                    // stuck or only slow.
                    if (waitTimer >= 10f)
                    {
                        GenerateNewPatrolPoint();
                    }
                }
            }
        }
        
        /// <summary>
        /// Back-and-forth sweep that starts toward +max. At 60 degrees and 30 per second: 0 to 60
        /// in 2 s, pause, 60 to −60 in 4 s, pause, and so on.
        /// </summary>
        private void UpdateHeadTurn()
        {
            // Check if we should pause
            if (isPausingHeadTurn)
            {
                headTurnPauseTimer += Time.deltaTime;
                if (headTurnPauseTimer >= data.headTurnPauseTime)
                {
                    // Resume and switch direction
                    isPausingHeadTurn = false;
                    headTurnPauseTimer = 0f;
                    
                    // Switch target direction
                    if (Mathf.Approximately(targetHeadAngle, data.maxHeadTurnAngle))
                    {
                        targetHeadAngle = -data.maxHeadTurnAngle; // Turn left
                    }
                    else
                    {
                        targetHeadAngle = data.maxHeadTurnAngle; // Turn right
                    }
                }
            }
            else
            {
                // Smoothly rotate towards target
                float step = data.headTurnSpeed * Time.deltaTime;
                currentHeadAngle = Mathf.MoveTowards(currentHeadAngle, targetHeadAngle, step);
                
                // Check if reached target
                if (Mathf.Approximately(currentHeadAngle, targetHeadAngle))
                {
                    isPausingHeadTurn = true;
                    headTurnPauseTimer = 0f;
                }
            }
        }
        
        public void ExitState()
        {
            isWaiting = false;
            // Reset vision rotation when exiting patrol
            if (detection != null)
            {
                // Only the detection offset is reset here. The head angle itself is reset on the
                // next EnterState.
                detection.SetVisionRotationOffset(0f);
            }
        }
        
        /// <summary>
        /// This also restarts the 10 s walk timeout, through waitTimer.
        /// </summary>
        private void GenerateNewPatrolPoint()
        {
            // S'assurer que l'agent est arrêté avant de bouger
            movement.Stop();
            
            waitTimer = 0f;
            
            Vector3 randomPoint = movement.GetRandomPointOnNavMesh(spawnPosition, data.patrolRadius);
            movement.SetDestination(randomPoint);
        }
    }
    
    // ==================== CHASE STATE ====================
    public class ChaseState : IAIState
    {
        private StateManager stateManager;
        private Transform ownerTransform;
        private Transform targetTransform;
        private InfectedCadaverData data;
        private ProximityDetection detection;
        private IAIDetection senses;
        private DirectAssaultMovement movement;
        private MeleeAttack attack;
        private float losePlayerTimer;
        private Vector3 lastKnownPlayerPosition;
        
        public ChaseState(StateManager manager, Transform owner, InfectedCadaverData enemyData, 
                         IAIDetection detect, DirectAssaultMovement move, MeleeAttack meleeAttack)
        {
            stateManager = manager;
            ownerTransform = owner;
            data = enemyData;
            detection = detect as ProximityDetection; // Need ProximityDetection for vision rotation
            senses = detect;
            movement = move;
            attack = meleeAttack;
        }
        
        /// <summary>
        /// Also hands the target to MeleeAttack. Call it before switching to this state so the
        /// range checks have a target.
        /// </summary>
        public void SetTarget(Transform target)
        {
            targetTransform = target;
            // Popu la cible dans MeleeAttack, utilisé pour attaquer le joueur
            attack.SetTarget(target);
            lastKnownPlayerPosition = target.position;
        }
        
        public void EnterState()
        {
            movement.SetSpeed(data.chaseSpeed);
            losePlayerTimer = 0f;
            
            // Reset vision rotation when chasing (face forward)
            if (detection != null)
            {
                detection.SetVisionRotationOffset(0f);
            }
        }
        
        /// <summary>
        /// While a jump runs, sight and timers still update, but destinations are not overwritten
        /// and no attack starts.
        /// </summary>
        public void UpdateState()
        {
            // PRIORITÉ 1: Empêcher override si jump en cours
            bool isJumping = movement.IsJumping();
            
            // A destroyed target also compares equal to null, which sends the enemy back to
            // patrol.
            if (targetTransform == null)
            {
                stateManager.ChangeState(stateManager.GetPatrolState());
                return;
            }
            
            // Vérifier si le joueur est toujours visible
            Transform visibleTarget = senses.DetectPlayer();
            
            if (visibleTarget != null)
            {
                // Joueur visible
                losePlayerTimer = 0f;
                lastKnownPlayerPosition = targetTransform.position;
                
                if (!isJumping)
                {
                    movement.SetDestination(targetTransform.position);
                    
                    // Vérifier si peut attaquer
                    if (attack.IsInAttackRange())
                    {
                        stateManager.ChangeState(stateManager.GetAttackState());
                        return;
                    }
                }
            }
            else
            {
                // Joueur perdu - continuer vers dernière position connue
                losePlayerTimer += Time.deltaTime;
                
                // With losePlayerTime 3: for 3 s it keeps following the live player position, then
                // heads for the last stored one, and gives up within 1 m of it or at 9 s.
                if (losePlayerTimer >= data.losePlayerTime)
                {
                    // Après le délai, vérifier si encore près du lastKnownPosition
                    if (losePlayerTimer >= data.losePlayerTime * 3f || 
                        Vector3.Distance(ownerTransform.position, lastKnownPlayerPosition) < 1f)
                    {
                        // Perdu le joueur - retourner en patrouille
                        stateManager.ChangeState(stateManager.GetPatrolState());
                        return;
                    }
                    // Continuer vers la dernière position connue
                    if (!isJumping)
                    {
                        movement.SetDestination(lastKnownPlayerPosition);
                    }
                }
                else
                {
                    // Continuer la poursuite quelques secondes
                    if (!isJumping)
                    {
                        // Before the delay runs out, the target's real position is still used even
                        // though it is not seen.
                        lastKnownPlayerPosition = targetTransform.position;
                        movement.SetDestination(targetTransform.position);
                    }
                }
            }
        }
        
        public void ExitState()
        {
            losePlayerTimer = 0f;
        }
    }
    
    // ==================== ATTACK STATE ====================
    public class AttackState : IAIState
    {
        /// <summary>
        /// Stands and strikes while in range. Sight is not rechecked, so range alone keeps the
        /// enemy in this state, and the cooldown inside TryAttack limits the hits.
        /// </summary>
        private StateManager stateManager;
        private Transform ownerTransform;
        private InfectedCadaverData data;
        private DirectAssaultMovement movement;
        private MeleeAttack attack;
        private EnemySoundController soundController;
        
        public AttackState(StateManager manager, Transform owner, InfectedCadaverData enemyData, 
                          DirectAssaultMovement move, MeleeAttack meleeAttack, EnemySoundController sounds = null)
        {
            stateManager = manager;
            ownerTransform = owner;
            data = enemyData;
            movement = move;
            attack = meleeAttack;
            soundController = sounds;
        }
        
        public void EnterState()
        {
            // Stops on entry so the agent does not keep pushing into the target.
            movement.Stop();
        }
        
        public void UpdateState()
        {
            // PRIORITÉ 1: Empêcher override si jump actif
            if (movement.IsJumping())
            {
                return; // Ne rien faire, laisser le jump terminer
            }
            
            // Si on n'est plus en range et qu'on n'est pas encore dans la "poursuite collée", revenir en chase
            bool stick = attack.IsInPostAttackStick(data.postAttackStickDuration);
            if (!attack.IsInAttackRange() && !stick)
            {
                stateManager.ChangeState(stateManager.GetChaseState());
                return;
            }
            
            // Bloquer l'attaque pendant les sons de respiration
            if (soundController != null && soundController.IsPlayingIdle)
            {
                // Returns before Stop or follow, so during an idle sound the agent keeps whatever
                // movement it already had.
                return; // Attendre que le son termine avant d'attaquer
            }
            
            // Tenter l'attaque
            attack.TryAttack();
            
            // Si on est dans la fenêtre collée, continuer de suivre la cible à vitesse de chase
            if (stick)
            {
                // Destination and speed are refreshed on every frame of the window.
                Transform target = attack.GetTarget();
                if (target != null)
                {
                    movement.SetDestination(target.position);
                    movement.SetSpeed(data.chaseSpeed);
                }
            }
            else
            {
                // Outside the window it stands still. Once it is out of range, the next frame
                // switches back to chase.
                movement.Stop();
            }
        }
        
        public void ExitState()
        {
        }
    }
    
    // ==================== INVESTIGATE STATE ====================
    /// <summary>
    /// État d'investigation déclenché par des sons
    /// </summary>
    public class InvestigateState : IAIState
    {
        /// <summary>
        /// Walks to a heard position, turns around for a while, then returns to patrol. Only sight
        /// is checked here, so new sounds do not redirect it.
        /// </summary>
        private StateManager stateManager;
        private Transform ownerTransform;
        private InfectedCadaverData data;
        private ProximityDetection detection;
        private IAIDetection senses;
        private DirectAssaultMovement movement;
        
        private Vector3 investigationPoint;
        private float investigationTimer;
        private float lookAroundTimer;
        private bool hasReachedPoint;
        private float lookRotation;
        
        public InvestigateState(StateManager manager, Transform owner, InfectedCadaverData enemyData, 
                               IAIDetection detect, DirectAssaultMovement move)
        {
            stateManager = manager;
            ownerTransform = owner;
            data = enemyData;
            detection = detect as ProximityDetection;
            senses = detect;
            movement = move;
        }
        
        public void SetInvestigationPoint(Vector3 point)
        {
            // Must be set before the switch, because EnterState sends the agent here.
            investigationPoint = point;
        }
        
        public void EnterState()
        {
            movement.SetSpeed(data.investigateSpeed);
            investigationTimer = 0f;
            lookAroundTimer = 0f;
            hasReachedPoint = false;
            lookRotation = 0f;
            
            // Aller vers le point du son
            movement.SetDestination(investigationPoint);
            
            // Reset vision rotation
            if (detection != null)
            {
                detection.SetVisionRotationOffset(0f);
            }
        }
        
        public void UpdateState()
        {
            // Empêcher override si jump en cours
            if (movement.IsJumping())
            {
                return;
            }
            
            // Counts from entry, travel included. With 5 s in total and 2 s of looking, more than
            // 3 s of travel cuts the look-around short.
            investigationTimer += Time.deltaTime;
            
            // Priorité 1: Détecter le joueur pendant l'investigation
            Transform target = senses.DetectPlayer();
            if (target != null)
            {
                // Joueur détecté !
                ChaseState chaseState = stateManager.GetChaseState();
                chaseState.SetTarget(target);
                stateManager.ChangeState(chaseState);
                return;
            }
            
            // Priorité 2: Aller vers le point d'investigation
            if (!hasReachedPoint)
            {
                // The 2 m fallback ends travel near the point even when the agent does not report
                // arrival.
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
                // The target is an absolute world yaw that starts at 0 and grows 90 degrees per
                // second. The Slerp trails behind it, so the body turns gradually.
                lookRotation += Time.deltaTime * 90f; // Rotation lente
                Quaternion targetRotation = Quaternion.Euler(0, lookRotation, 0);
                ownerTransform.rotation = Quaternion.Slerp(ownerTransform.rotation, targetRotation, Time.deltaTime * 2f);
                
                // Fin de l'investigation
                if (lookAroundTimer >= data.lookAroundTime)
                {
                    stateManager.ChangeState(stateManager.GetPatrolState());
                    return;
                }
            }
            
            // Timeout général
            if (investigationTimer >= data.investigationTime)
            {
                stateManager.ChangeState(stateManager.GetPatrolState());
                return;
            }
        }
        
        public void ExitState()
        {
            // Also reset in EnterState, so every entry starts fresh.
            investigationTimer = 0f;
            lookAroundTimer = 0f;
            hasReachedPoint = false;
        }
    }
}
