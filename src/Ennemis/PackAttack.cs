/*
 * Handles one pack enemy's melee hits and QTE grabs on the player. TryAttack checks that the
 * player is alive, not already in a QTE, within attackRange and off cooldown, and asks the
 * PackCoordinator, when one exists, for a slot before PerformAttack deals damage. LaunchQTE and
 * StopQTE start and end the player's grab sequence, moving the owning controller onto the player
 * and then back onto the NavMesh. LaunchAttackQTE adds a reaction check whose result either raises
 * the dodge count or deals QTE damage. SetTarget must be called first, since the methods that
 * touch the player return early or false while none is set.
 */
using System;
using UnityEngine;
using Unity.VisualScripting;

namespace Ennemis
{
    public class PackAttack : IAIAttack
    {
        private Transform ownerTransform;
        private Transform playerTransform;
        private PackAIData data;
        private float lastAttackTime;
        private bool isAttacking;
        private PackAIController controller;
        private int successfulDodgesCount;

        private qtemanager qtemanager;

        /// <summary>
        /// Starting lastAttackTime at minus the cooldown makes the cooldown test pass at once. With
        /// a 1.2 s cooldown, -1.2 + 1.2 = 0, so any Time.time of 0 or more allows the first hit.
        /// </summary>
        public PackAttack(Transform owner, PackAIData packData, PackAIController packController)
        {
            ownerTransform = owner;
            data = packData;
            lastAttackTime = -data.attackCooldown;
            isAttacking = false;
            controller = packController;
        }

        public void SetTarget(Transform target)
        {
            playerTransform = target;
        }

        /// <summary>
        /// The checks run in this order: no target, dead player, player already in a QTE, then the
        /// coordinator's re-entry cooldown. Any of them returns false without starting anything. It
        /// also returns false when the player root has no PlayerController. Components are read
        /// from the target's root, so the target may be a child of the player object.
        /// </summary>
        public bool LaunchQTE()
        {
            if (playerTransform == null) return false;
            PlayerHealth health = playerTransform.root.GetComponent<PlayerHealth>();
            if (health != null && health.IsDead) return false;

            var playerController = playerTransform.root.GetComponent<PlayerController>();

            // Check if player is already in a QTE
            if (playerController != null && playerController.IsInQTE())
            {
                Debug.Log($"Cannot enter QTE: player is already in a QTE.");
                return false;
            }

            // Check pack coordinator cooldown
            if (PackCoordinator.Instance != null && !PackCoordinator.Instance.CanEnterQTE(playerTransform))
            {
                float remainingTime = PackCoordinator.Instance.GetQTEReentryTimeRemaining(playerTransform);
                Debug.Log($"Cannot enter QTE yet. Wait {remainingTime:F1} more seconds.");
                return false;
            }

            if (playerController != null)
            {
                Debug.Log("LaunchQTE");
                // The QTE starts from the enemy's position before PositionOnPlayer moves it onto
                // the player.
                playerController.StartQTE(ownerTransform.position);

                // Position the enemy on the player
                controller.PositionOnPlayer(playerTransform);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Undoes LaunchQTE. It ends the player's QTE, puts the agent back through ResumeFromQTE,
        /// and notifies the coordinator for its cooldown. Nothing happens without a
        /// PlayerController on the target's root.
        /// </summary>
        public bool StopQTE()
        {
            if (playerTransform == null) return false;
            var playerController = playerTransform.root.GetComponent<PlayerController>();
            if (playerController != null)
            {
                playerController.StopQTE();

                // Remettre l'ennemi sur le NavMesh
                controller.ResumeFromQTE();

                // Notify pack coordinator QTE ended for cooldown
                if (PackCoordinator.Instance != null)
                {
                    PackCoordinator.Instance.NotifyQTEExit(playerTransform);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Lance un QTE de réaction : si le joueur échoue avant le timer,
        /// il prend des dégâts QTE.
        /// </summary>
        public void LaunchAttackQTE()
        {
            if (playerTransform == null) return;
            PlayerHealth health = playerTransform.root.GetComponent<PlayerHealth>();
            if (health != null && health.IsDead) return;

            var playerController = playerTransform.root.GetComponent<PlayerController>();
            if (playerController != null)
            {
                var head = controller.GetHead();

                // Random.Range with int bounds excludes the maximum, so attackType is 0 or 1.
                int attackType = UnityEngine.Random.Range(0, 2);
                // A new qtemanager component is added to the target for each reaction QTE. Its
                // completion event is subscribed before startReaction runs.
                qtemanager = playerTransform.AddComponent<qtemanager>();
                qtemanager.OnQTEComplete += OnQTEReactionComplete;
                qtemanager.startReaction(data.QTEReactionTime, playerController, data.QTEui, head, attackType);
            }
        }

        /// <summary>
        /// A success only raises the dodge count, which is read through GetSuccessfulDodgesCount
        /// and cleared by ResetDodgesCount. A failure deals QTEdamage at once.
        /// </summary>
        private void OnQTEReactionComplete(bool success)
        {
            if (success)
            {
                successfulDodgesCount++;
                Debug.Log($"QTE Dodge Success! Count: {successfulDodgesCount}/{data.QTEattackNumber}");
            }
            else
            {
                Debug.Log("QTE Dodge Failed! Performing QTE damage attack!");
                PerformQTEDamage();
            }
        }

        private void PerformQTEDamage()
        {
            if (playerTransform == null) return;

            if (playerTransform.root.GetComponent<PlayerController>() != null)
            {
                playerTransform.root.GetComponent<PlayerHealth>().TakeDamage(data.QTEdamage);
                Debug.Log($"{ownerTransform.name} hit player during QTE for {data.QTEdamage} damage!");
            }
        }

        public int GetSuccessfulDodgesCount() => successfulDodgesCount;

        public void ResetDodgesCount() => successfulDodgesCount = 0;

        /// <summary>
        /// Returns true after a hit, and also while the player is in a QTE, in which case no hit is
        /// dealt and the cooldown is not restarted. Returns false when the target is missing or
        /// dead, out of range, on cooldown, or refused by the coordinator.
        /// </summary>
        public bool TryAttack()
        {
            if (playerTransform == null)
                return false;

            PlayerHealth health = playerTransform.root.GetComponent<PlayerHealth>();
            if (health != null && health.IsDead) return false;

            // Vérifier si le joueur est en QTE
            var playerController = playerTransform.root.GetComponent<PlayerController>();
            if (playerController != null && playerController.IsInQTE())
            {
                // Ne pas attaquer si le joueur est en QTE
                return true;
            }

            float distance = Vector3.Distance(ownerTransform.position, playerTransform.position);

            // With the defaults, a target at 1.9 units struck 1.3 s after the last hit passes both
            // range 2 and cooldown 1.2. At 2.1 units, nothing happens.
            if (distance <= data.attackRange && Time.time >= lastAttackTime + data.attackCooldown)
            {
                // Check pack coordination before attacking
                if (PackCoordinator.Instance != null)
                {
                    if (PackCoordinator.Instance.CanAttack(controller, playerTransform,
                        data.maxSimultaneousAttackers, data.coordinatedAttackInterval))
                    {
                        PerformAttack();
                        // The cooldown restarts only when a hit is dealt. A coordinator refusal
                        // leaves it unchanged, so the next call can try again.
                        lastAttackTime = Time.time;
                        return true;
                    }
                }
                else
                {
                    // No pack coordinator, attack freely
                    PerformAttack();
                    lastAttackTime = Time.time;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Damage is dealt between the coordinator's start and end notices, all within this single
        /// call.
        /// </summary>
        private void PerformAttack()
        {
            if (playerTransform == null) return;

            isAttacking = true;

            // Déclencher l'animation d'attaque
            if (controller != null)
            {
                controller.UpdateAnimatorAttack(true);
            }

            // Notify pack coordinator
            if (PackCoordinator.Instance != null)
            {
                PackCoordinator.Instance.NotifyAttackStart(controller, playerTransform);
            }

            playerTransform.root.GetComponent<PlayerHealth>().TakeDamage(data.attackDamage);

            // Notify pack coordinator
            if (PackCoordinator.Instance != null)
            {
                PackCoordinator.Instance.NotifyAttackEnd(controller, playerTransform);
            }

            isAttacking = false;
        }

        public bool IsInAttackRange()
        {
            if (playerTransform == null) return false;

            float distance = Vector3.Distance(ownerTransform.position, playerTransform.position);
            return distance <= data.attackRange;
        }

        public bool IsAttacking()
        {
            return isAttacking;
        }

        public float LastAttackTime => lastAttackTime;

        // Vérifie si l'ennemi doit rester collé au joueur après une attaque
        public bool IsInPostAttackStick(float duration)
        {
            // With lastAttackTime 10 and duration 0.4, Time.time 10.3 gives true and 10.5 gives
            // false. Before any hit, with the defaults, 0 - (-1.2) = 1.2 is not below 0.4, so the
            // result is false.
            return Time.time - lastAttackTime < duration;
        }
    }
}
