/*
 * Lets a pack sense the player and nearby sounds. Sight requires the player to be within a
 * distance, then inside a horizontal view cone, and optionally visible along a raycast. Hearing
 * scans the scene's playing 3D audio sources and picks the loudest after a linear falloff with
 * distance. The player is always read from GameManager's player controller, so only that one
 * player can be seen.
 */
using UnityEngine;
using System;

namespace Ennemis
{
    public class PackDetection : IAIDetection
    {
        private Transform ownerTransform;
        private PackAIData data;

        public PackDetection(Transform owner, PackAIData packData)
        {
            this.ownerTransform = owner;
            this.data = packData;
        }

        /// <summary>
        /// The distance test is strict (&lt;), while the cone test is inclusive and uses half of
        /// detectionAngle on each side: 90° allows up to 45° left or right.
        /// </summary>
        public Transform DetectPlayer()
        {
            var player = GameManager.Instance.playerController.transform;

            if (Vector3.Distance(ownerTransform.position, player.position) < data.detectionDistance)
            {
                Vector3 dir = (player.position - ownerTransform.position).normalized;
                // Both vectors are flattened to the horizontal plane, so a height difference alone
                // never pushes the player out of the cone.
                Vector3 flatForward = new Vector3(ownerTransform.forward.x, 0, ownerTransform.forward.z).normalized;
                Vector3 flatDirection = new Vector3(dir.x, 0, dir.z).normalized;
                
                if (Vector3.Angle(flatForward, flatDirection) <= data.detectionAngle / 2f)
                {
                    if (data.useRaycastCheck)
                    {
                        if (Physics.Raycast(ownerTransform.position, dir, out RaycastHit hit, data.detectionDistance))
                        {
                            // The hit counts when it is the player, one of its children, or one of
                            // its parents, so a hit on the player's own collider or rig still
                            // confirms sight.
                            if (hit.transform == player || hit.transform.IsChildOf(player) || player.IsChildOf(hit.transform))
                            {
                                return player;
                            }
                        }
                    }
                    else
                    {
                        return player;
                    }
                }
            }

            return null;
        }

        private Transform GetPlayerTransform(Transform t)
        {
            for (Transform x = t; x != null; x = x.parent)
            {
                if (x.CompareTag("Player"))
                {
                    return x;
                }
            }
            return null;
        }

        public bool IsPlayerInFleeRange(Transform player)
        {
            if (player == null) return false;
            float distance = Vector3.Distance(ownerTransform.position, player.position);
            // The flee range is 1.5 times the sight range: a detectionDistance of 10 gives 15,
            // inclusive.
            return distance <= data.detectionDistance * 1.5f;
        }

        public float GetDistanceToPlayer(Transform player)
        {
            // A missing player reports float.MaxValue, so any range comparison treats it as out of
            // reach.
            if (player == null) return float.MaxValue;
            return Vector3.Distance(ownerTransform.position, player.position);
        }

        public Vector3? DetectSound()
        {
            // Searches the scene for every active AudioSource on each call.
            AudioSource[] allAudioSources = UnityEngine.Object.FindObjectsOfType<AudioSource>();

            AudioSource bestSoundSource = null;
            float bestSoundVolume = 0f;
            float bestSoundDistance = float.MaxValue;

            foreach (AudioSource source in allAudioSources)
            {
                if (!source.isPlaying)
                {
                    continue;
                }

                if (source.volume < data.minVolumeThreshold)
                {
                    continue;
                }

                // Purely 2D sources (spatialBlend 0) have no meaningful position and are ignored;
                // so are the pack's own sources and any source tagged Enemy.
                if (source.spatialBlend <= 0f)
                {
                    continue;
                }

                if (source.transform == ownerTransform || source.transform.IsChildOf(ownerTransform))
                {
                    continue;
                }

                if (source.transform.CompareTag("Enemy"))
                {
                    continue;
                }

                float distance = Vector3.Distance(ownerTransform.position, source.transform.position);

                if (distance <= data.soundDetectionRadius)
                {
                    // Loudness falls off linearly to zero at the radius: volume 0.8 at 5 m within
                    // a 20 m radius gives 0.8 × (1 − 0.25) = 0.6.
                    float effectiveLoudness = source.volume * (1f - (distance / data.soundDetectionRadius));

                    // On an approximate tie in loudness, the closer source wins.
                    if (effectiveLoudness > bestSoundVolume || 
                        (Mathf.Approximately(effectiveLoudness, bestSoundVolume) && distance < bestSoundDistance))
                    {
                        bestSoundVolume = effectiveLoudness;
                        bestSoundDistance = distance;
                        bestSoundSource = source;
                    }
                }
            }

            if (bestSoundSource != null)
            {
                return bestSoundSource.transform.position;
            }

            return null;
        }
    }
}
