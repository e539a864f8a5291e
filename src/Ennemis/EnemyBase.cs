using UnityEngine;
using UnityEngine.AI;
using System.Collections;

namespace Ennemis
{
    /// <summary>
    /// Classe de base abstraite pour tous les ennemis.
    /// Gère la santé, les dégâts et la désactivation du système d'animation.
    /// </summary>
    public abstract class EnemyBase : MonoBehaviour, IDamageable
    {
        [SerializeField] protected InfectedCadaverData enemyData;
        
        [SerializeField] private Transform skeletonRoot;
        [SerializeField] private Transform leftHand;
        [SerializeField] private Transform rightHand;
        [SerializeField] private Transform body;
        [SerializeField] private Transform rightArm;
        [SerializeField] private Transform leftArm;
        [SerializeField] private Transform head;
        [SerializeField] private Transform leftLeg;
        [SerializeField] private Transform rightLeg;
        [SerializeField] private CapsuleCollider mainCollider;
        
        [SerializeField] private AudioSource audioSource;

        // Hash pour l'optimisation des animations
        private static readonly int SpeedHash = Animator.StringToHash("Speed");
        private static readonly int IsAttackingHash = Animator.StringToHash("IsAttacking");
        
        [SerializeField]
        private Animator animator;

        [SerializeField] private Transform shlong;
        protected float currentHealth;
        protected bool isStunned;             // Accessible par les classes dérivées
        protected float stunEndTime;          // Accessible par les classes dérivées
        protected bool isAlreadyDead;         // Accessible par les classes dérivées
        private bool registeredInCameraDetection;

        // Cache
        protected NavMeshAgent cachedNavMeshAgent;

        // Coroutines
        private Coroutine stunCoroutine;
        private Coroutine attackResetCoroutine;
        private float stunnedSpeed;

        /// <summary>
        /// Override cette méthode pour fournir la vie max spécifique au type d'ennemi
        /// </summary>
        protected virtual float GetMaxHealth()
        {
            // Without data the enemy gets 100 health.
            return enemyData ? enemyData.health : 100f;
        }

        /// <summary>
        /// Override cette méthode pour fournir la durée de stun spécifique au type d'ennemi
        /// </summary>
        protected virtual float GetStunDuration()
        {
            // A 0.5 s base stun applies when there is no data. Zero or less disables stuns in
            // ApplyStun.
            return enemyData ? enemyData.stunDuration : 0.5f;
        }

        protected virtual void Awake()
        {
            // This virtual is called from base Awake. An override must not depend on fields a
            // derived Awake sets after calling base.Awake.
            currentHealth = GetMaxHealth();
            cachedNavMeshAgent = GetComponent<NavMeshAgent>();

            // Récupérer l'Animator si pas assigné
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }

            // Bones are made kinematic here so the animator drives them until death.
            InitializeRagdoll();
            // If the player is not there yet, Update retries registration every frame while the
            // enemy is alive.
            TryFindPlayer();
        }

        private void TryFindPlayer()
        {
            // Equivalent temporaire de FindGameObjectWithTag("Player")
            // jusqu'au refonte du système Game Manager
            if (GameManager.Instance.playerController != null)
            {
                // The player must carry a CameraDetection component. The flag below ensures the
                // enemy is added only once.
                GameManager.Instance.playerController
                    .GetComponent<CameraDetection>()
                    .allEnemy.Add(this);

                registeredInCameraDetection = true;
            }
        }

        protected virtual void Update()
        {
            // Dead enemies stop retrying registration and skip OnAliveUpdate.
            if (!IsAlive()) return;
            if (!registeredInCameraDetection)
            {
                TryFindPlayer();
            }
            OnAliveUpdate();
        }

        public void LateUpdate()
        {
            if (shlong != null)
            {
                shlong.localScale=Vector3.zero;
            }
        }

        /// <summary>
        /// Override cette méthode pour la logique qui doit être exécutée quand l'ennemi est vivant
        /// </summary>
        protected virtual void OnAliveUpdate()
        {
        }

        public virtual void TakeDamage(float damage)
        {
            currentHealth -= damage;

            // Override this method in derived classes for specific damage reactions
            OnDamageTaken(damage);

            // This runs before the death check, so the killing blow also starts a stun, which Die
            // then cancels.
            ApplyStun(damage);

            if (currentHealth <= 0f)
            {
                // Health keeps dropping on hits after death; this flag makes Die run only once.
                if (!isAlreadyDead)
                {
                    isAlreadyDead = true;
                    Die();
                }
            }
        }

        protected virtual void ApplyStun(float damage)
        {
            float baseStunDuration = GetStunDuration();

            // Pas de stun si duration = 0, ni sur le cadavre (les coups sur le ragdoll continuent d'arriver)
            if (baseStunDuration <= 0f || isAlreadyDead)
                return;

            // Calculer un multiplicateur basé sur la vie actuelle
            // Plus l'ennemi est proche de la mort, plus le stun est long (effet dramatique)
            float healthPercent = Mathf.Clamp01(currentHealth / GetMaxHealth());
            // Example: base 0.5 s, 25 of 100 health gives 1.75x, and 30 damage gives 1.5x, so the
            // stun lasts 0.5 × 1.75 × 1.5 ≈ 1.31 s. Damage 5 is floored at 0.5x and damage 60
            // capped at 2x. Health at or below zero reaches the 2x health cap.
            float healthStunMultiplier = 1f + (1f - healthPercent); // 1x à 2x selon la vie

            // Multiplicateur basé sur les dégâts reçus (plus de dégâts = plus de stun)
            float damageMultiplier = Mathf.Clamp(damage / 20f, 0.5f, 2f); // 0.5x à 2x selon les dégâts

            // Durée de stun finale
            float finalStunDuration = baseStunDuration * healthStunMultiplier * damageMultiplier;

            // Si déjà stunné, arrêter l'ancien stun
            if (stunCoroutine != null)
            {
                // A restart replaces the timer without calling OnStunStart again, so speed is
                // halved once per unbroken stun, however many hits land.
                StopCoroutine(stunCoroutine);
            }
            else
            {
                // Premier stun, appeler OnStunStart
                OnStunStart();
            }

            // Lancer la coroutine de stun
            stunCoroutine = StartCoroutine(StunCoroutine(finalStunDuration));
        }

        /// <summary>
        /// Coroutine gérant la durée du stun
        /// </summary>
        private IEnumerator StunCoroutine(float duration)
        {
            isStunned = true;
            // Time.time and WaitForSeconds both use scaled time, so stunEndTime matches when the
            // coroutine resumes.
            stunEndTime = Time.time + duration;

            yield return new WaitForSeconds(duration);

            isStunned = false;
            // Cleared before OnStunEnd so that the next hit counts as a fresh stun and calls
            // OnStunStart.
            stunCoroutine = null;

            OnStunEnd();
        }

        /// <summary>
        /// Appelé au début du stun. Override pour ajouter des comportements.
        /// </summary>
        protected virtual void OnStunStart()
        {
            // Ralentir le mouvement de l'agent
            if (cachedNavMeshAgent != null && cachedNavMeshAgent.isActiveAndEnabled)
            {
                // OnStunEnd divides by the same factor, e.g. 3.5 → 1.75 → 3.5, unless a state set
                // its own speed meanwhile. An override that changes one must change the other.
                cachedNavMeshAgent.speed *= 0.5f;
                stunnedSpeed = cachedNavMeshAgent.speed;
            }
            
        }

        /// <summary>
        /// Appelé à la fin du stun. Override pour ajouter des comportements.
        /// </summary>
        protected virtual void OnStunEnd()
        {
            // Restaurer le mouvement de l'agent
            if (cachedNavMeshAgent != null && cachedNavMeshAgent.isActiveAndEnabled && cachedNavMeshAgent.speed == stunnedSpeed)
            {
                cachedNavMeshAgent.speed /= 0.5f;
            }
        }

        protected virtual void OnDamageTaken(float damage)
        {
        }

        protected void InitializeRagdoll()
        {
            // Désactiver tous les Rigidbody du squelette
            Rigidbody[] skeletonRigidbodies = GetSkeletonRigidbodies();
            foreach (Rigidbody rb in skeletonRigidbodies)
            {
                rb.isKinematic = true;

                // Désactiver les colliders SEULEMENT s'ils n'ont PAS de BodyPartHealth
                // Les colliders avec BodyPartHealth doivent rester actifs pour détecter les hits
                if (rb.GetComponent<BodyPartHealth>() == null)
                {
                    // Their layer exclusion is set now so they are ready when EnableRagdoll turns
                    // them on.
                    Collider[] colliders = rb.GetComponents<Collider>();
                    foreach (Collider col in colliders)
                    {
                        col.enabled = false;
                        col.excludeLayers = LayerMask.GetMask("Player", "Enemy");
                    }
                }

                // Exclure les layers Player et Enemy pour la physique
                rb.excludeLayers = LayerMask.GetMask("Player", "Enemy");
            }
        }

        /// <summary>
        /// mainCollider must be assigned; it is used without a null check at the end.
        /// </summary>
        protected void EnableRagdoll()
        {
            // Désactiver l'animation
            if (animator != null)
            {
                // The animator is turned off before the bones stop being kinematic; otherwise it
                // would keep posing them over the physics.
                animator.enabled = false;
            }

            // Désactiver le NavMeshAgent
            if (cachedNavMeshAgent != null && cachedNavMeshAgent.isActiveAndEnabled)
            {
                // The agent is disabled so it stops moving the root while the ragdoll falls.
                cachedNavMeshAgent.isStopped = true;
                cachedNavMeshAgent.enabled = false;
            }

            // Activer le ragdoll
            Rigidbody[] skeletonRigidbodies = GetSkeletonRigidbodies();
            foreach (Rigidbody rb in skeletonRigidbodies)
            {
                rb.isKinematic = false;

                Collider[] colliders = rb.GetComponents<Collider>();
                foreach (Collider col in colliders)
                {
                    col.enabled = true;
                    col.excludeLayers = LayerMask.GetMask("Player", "Enemy");
                }

                rb.excludeLayers = LayerMask.GetMask("Player", "Enemy");
            }

            // Désactiver le collider principal
            mainCollider.enabled = false;
        }

        private Rigidbody[] GetSkeletonRigidbodies()
        {
            if (skeletonRoot != null)
                return skeletonRoot.GetComponentsInChildren<Rigidbody>();
            // Without skeletonRoot, every Rigidbody under this object counts as a bone.
            return GetComponentsInChildren<Rigidbody>();
        }

        protected virtual void Die()
        {
            // Déclencher l'effet de sang à la mort
            if (BloodFXManager.Instance != null)
            {
                // Centre du corps (hauteur du torse)
                Vector3 bloodPosition = transform.position + Vector3.up * 0.8f;
                BloodFXManager.Instance.SpawnDeathBlood(bloodPosition);
            }

            // Spawner 5-20 orbes d'XP à la mort
            if (XPManager.Instance != null)
            {
                // Integer Random.Range excludes its maximum, so this spawns 5 to 20 orbs.
                int xpCount = Random.Range(5, 21);
                for (int i = 0; i < xpCount; i++)
                {
                    XPManager.Instance.SpawnXP(transform.position + Vector3.up * 0.5f);
                }
            }

            // Arrêter le stun en cours
            if (stunCoroutine != null)
            {
                // Stopped before the ragdoll starts so that OnStunEnd never runs on the disabled
                // agent.
                StopCoroutine(stunCoroutine);
                stunCoroutine = null;
            }
            isStunned = false;

            // Activer le ragdoll
            EnableRagdoll();

            // Appeler le comportement spécifique de mort
            OnDeath();


            // Informer le spawner qu'un ennemi est mort
            if (Spawner.Instance != null)
            {
                Spawner.Instance.RegisterKill();
            }

            // Ne pas détruire l'objet - le ragdoll doit rester visible
            // La gestion du cleanup se fait dans les classes dérivées si nécessaire
        }

        /// <summary>
        /// Override cette méthode pour ajouter un comportement spécifique à la mort
        /// </summary>
        protected virtual void OnDeath()
        {
        }

        /// <summary>
        /// Vérifie si l'ennemi est stunné.
        /// </summary>
        public bool IsStunned()
        {
            return isStunned;
        }

        /// <summary>
        /// Retourne le temps restant de stun.
        /// </summary>
        public float GetRemainingStunTime()
        {
            if (!isStunned) return 0f;
            // Clamped so that a query made after the end time, but before the coroutine resumes,
            // reads 0.
            return Mathf.Max(0f, stunEndTime - Time.time);
        }

        // Getters publics pour BodyPartHealth
        public float GetCurrentHealth() => currentHealth;
        /// <summary>
        /// Based on health alone, not on isAlreadyDead.
        /// </summary>
        public bool IsAlive() => currentHealth > 0f;
        public InfectedCadaverData GetEnemyData() => enemyData;

        // Getters pour les parties du corps - exposer les transforms du ragdoll
        // Note: On retourne des Transform au lieu de Rigidbody pour permettre d'attacher des composants custom
        public Transform GetLeftHand() => leftHand;
        public Transform GetRightHand() => rightHand;
        public Transform GetHead() => head;
        public Transform GetBody() => body;

        public Transform GetRightArmTransform() => rightArm;
        public Transform GetLeftArmTransform() => leftArm;
        public Transform GetLeftLeg() => leftLeg;
        public Transform GetRightLeg() => rightLeg;

        // Vérifie si l'ennemi est déjà mort
        public bool IsAlreadyDead() => isAlreadyDead;

        // Méthodes d'animation
        /// <summary>
        /// Obtient l'AudioSource utilisée par cet ennemi.
        /// </summary>
        protected AudioSource GetAudioSource()
        {
            return audioSource;
        }

        /// <summary>
        /// Met à jour la vitesse de l'animator
        /// </summary>
        /// <param name="speed">La vitesse actuelle de l'ennemi</param>
        protected void UpdateAnimatorSpeed(float speed)
        {
            if (animator != null)
            {
                animator.SetFloat(SpeedHash, speed);
            }
        }

        public void UpdateAnimatorAttack(bool isAttacking)
        {
            if (animator != null)
            {
                animator.SetBool(IsAttackingHash, isAttacking);
                // Every call, even with false, schedules a reset to false 0.9 s later, in place of the
                // one still pending.
                if (attackResetCoroutine != null)
                    StopCoroutine(attackResetCoroutine);
                attackResetCoroutine = StartCoroutine(ResetAttackAnimation());
            }
        }

        IEnumerator ResetAttackAnimation()
        {
            yield return new WaitForSeconds(0.9f);
            if (animator != null)
            {
                animator.SetBool(IsAttackingHash, false);
            }
        }
    }
}
