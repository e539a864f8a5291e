/*
 * Records which body part types an enemy has lost and raises OnPartLost the first time each type
 * is reported. BodyPartHealth components on a dismembered part call NotifyPartLost through this
 * tracker, found as a parent component; the Has queries read the same set, so every type counts as
 * present until reported.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ennemis
{
    /// <summary>
    /// Suit l'etat d'amputation d'un ennemi et informe les systemes de gameplay.
    /// </summary>
    public class DismembermentTracker : MonoBehaviour
    {
        public event Action<BodyPartType> OnPartLost;

        private readonly HashSet<BodyPartType> lostParts = new HashSet<BodyPartType>();

        public void NotifyPartLost(BodyPartType partType)
        {
            // A repeated type stops here before the event and log, so two parts sharing a type
            // (such as two Other parts) notify listeners only once.
            if (lostParts.Contains(partType))
            {
                return;
            }

            lostParts.Add(partType);
            // The set is updated before invoking, so handlers calling HasPart already see this
            // part as lost.
            OnPartLost?.Invoke(partType);

            Debug.Log($"[Dismemberment] {gameObject.name} lost: {partType}");
        }

        public bool HasPart(BodyPartType partType)
        {
            return !lostParts.Contains(partType);
        }

        public bool HasHead()
        {
            return HasPart(BodyPartType.Head);
        }

        public bool HasLeftArm()
        {
            return HasPart(BodyPartType.LeftArm);
        }

        public bool HasRightArm()
        {
            return HasPart(BodyPartType.RightArm);
        }

        public bool HasLeftLeg()
        {
            return HasPart(BodyPartType.LeftLeg);
        }

        public bool HasRightLeg()
        {
            return HasPart(BodyPartType.RightLeg);
        }

        public bool HasTorso()
        {
            return HasPart(BodyPartType.Torso);
        }

        public bool HasBothArms()
        {
            return HasLeftArm() && HasRightArm();
        }

        public bool HasBothLegs()
        {
            return HasLeftLeg() && HasRightLeg();
        }

        /// <summary>
        /// Hands out the live set, not a copy, so later losses appear in a collection a caller
        /// already holds.
        /// </summary>
        public IReadOnlyCollection<BodyPartType> GetLostParts()
        {
            return lostParts;
        }
    }
}
