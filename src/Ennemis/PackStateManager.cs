/*
 * Owns the six pack states and runs whichever is current. They are built once, and all share the
 * same owner, data, detection, movement and controller objects. States switch by calling
 * ChangeState with an instance from the getters, so each state exists once and keeps its fields
 * between visits. Update must be called each frame for the current state to run.
 */
using UnityEngine;
 
 namespace Ennemis
 {
     /// <summary>
     /// Manages states for the Pack enemy
     /// </summary>
     public class PackStateManager
     {
         private IAIState currentState;

         private PackPatrolState patrolState;
         private PackChaseState chaseState;
         private PackAttackState attackState;
         private PackFleeState fleeState;
         private PackEncirclementState encirclementState;
         private PackInvestigateState investigateState;

         /// <summary>
         /// Tracks which state the pack is currently in
         /// </summary>
         public PackStateType CurrentStateType { get; private set; }
         
         public PackStateManager(Transform owner, PackAIData data, PackDetection detection, 
                                 PackMovement movement, PackAttack attack, PackAIController controller,
                                 EnemySoundController soundController = null)
         {
             // Create states
             patrolState = new PackPatrolState(this, owner, data, detection, movement, controller);
             chaseState = new PackChaseState(this, owner, data, detection, movement, attack, controller);
             attackState = new PackAttackState(this, owner, data, movement, attack, controller, soundController);
             fleeState = new PackFleeState(this, owner, data, detection, movement, controller);
             encirclementState = new PackEncirclementState(this, owner, data, detection, movement, attack, controller, soundController);
             investigateState = new PackInvestigateState(this, owner, data, detection, movement, controller);

             // Set initial state
             currentState = patrolState;
             // The first state is entered inside the constructor, so every component passed in
             // must already be usable at construction.
             currentState.EnterState();
         }
        
        public void Update()
        {
            currentState?.UpdateState();
        }

         /// <summary>
         /// The old state exits before the new one is stored, and CurrentStateType is updated
         /// before EnterState, so code reached from EnterState already sees the new type. Changing
         /// to the current state exits and re-enters it; null exits the old state, sets None and
         /// leaves Update idle.
         /// </summary>
         public void ChangeState(IAIState newState)
         {
             currentState?.ExitState();
             currentState = newState;

             // Update state type tracking
             if (newState is PackPatrolState) CurrentStateType = PackStateType.Patrol;
             else if (newState is PackChaseState) CurrentStateType = PackStateType.Chase;
             else if (newState is PackAttackState) CurrentStateType = PackStateType.Attack;
             else if (newState is PackFleeState) CurrentStateType = PackStateType.Flee;
             else if (newState is PackEncirclementState) CurrentStateType = PackStateType.Encirclement;
             else if (newState is PackInvestigateState) CurrentStateType = PackStateType.Investigate;
             else CurrentStateType = PackStateType.None;

             currentState?.EnterState();
         }

         /// <summary>
         /// These return the shared instances; callers set targets on them before passing them to
         /// ChangeState, because EnterState reads those targets.
         /// </summary>
         public PackPatrolState GetPatrolState() => patrolState;
         public PackChaseState GetChaseState() => chaseState;
         public PackAttackState GetAttackState() => attackState;
         public PackFleeState GetFleeState() => fleeState;
         public PackEncirclementState GetEncirclementState() => encirclementState;
        public PackInvestigateState GetInvestigateState() => investigateState;

        public IAIState GetCurrentState() => currentState;
    }
}
