/*
 * Plays one AudioSource both as a looping walk or run sound and as an occasional one-shot idle
 * clip picked at random. The caller passes the wanted movement state to Update each frame.
 * UpdateMoveSound swaps the loop when the state changes or no loop is flagged. UpdateIdleSound
 * then counts frame time and, after a random delay, stops the loop and plays an idle clip. Once
 * that clip's length has passed, it restarts the loop for the latest state and draws the next
 * delay. Both counters use Time.deltaTime, so Update is meant to run once per frame.
 */
using UnityEngine;

namespace Ennemis
{
    /// <summary>
    /// Contrôleur de sons des ennemis.
    /// Gère les sons en mouvement (idle, walk, run) et les sons d'idle aléatoires.
    /// </summary>
    public class EnemySoundController
    {
        public enum MoveState { Idle, Walk, Run }

        private AudioSource audioSource;
        private AudioClip[] idleClips;
        private AudioClip walkClip;
        private AudioClip runClip;

        private MoveState currentMoveState = MoveState.Idle;
        /// <summary>
        /// Set only when this controller starts a loop. While it is false, UpdateMoveSound checks
        /// again every frame even if the state has not changed.
        /// </summary>
        private bool isLoopPlaying = false;
        private float idleTimer = 0f;
        private float nextIdleTime;
        private float minIdleInterval;
        private float maxIdleInterval;
        private bool isPlayingIdle = false;
        /// <summary>
        /// The end of an idle is measured by summing frame time against the clip length, not by
        /// asking the AudioSource.
        /// </summary>
        private float idleSoundDuration = 0f;
        private float idleElapsed = 0f;

        public bool IsPlayingIdle => isPlayingIdle;

        public EnemySoundController(
            AudioSource source, 
            AudioClip[] idles, 
            AudioClip walk, 
            AudioClip run,
            float minInterval = 4f, 
            float maxInterval = 10f)
        {
            audioSource = source;
            idleClips = idles;
            walkClip = walk;
            runClip = run;
            minIdleInterval = minInterval;
            maxIdleInterval = maxInterval;
            ScheduleNextIdle();
        }

        /// <summary>
        /// Appelé chaque frame pour mettre à jour les sons.
        /// </summary>
        /// <param name="desiredState">L'état de mouvement souhaité (Idle, Walk, Run)</param>
        public void Update(MoveState desiredState)
        {
            UpdateMoveSound(desiredState);
            UpdateIdleSound();
        }

        #region Move Sounds

        private void UpdateMoveSound(MoveState desiredState)
        {
            // After an idle ends in the Idle state, isLoopPlaying stays false, so this block runs
            // every frame but leaves at the null-clip branch.
            if (desiredState != currentMoveState || !isLoopPlaying)
            {
                // The state is stored before the idle check below, so a change made while an idle
                // plays is still used by ResumeMovementLoop afterward.
                currentMoveState = desiredState;
                AudioClip targetClip = GetClipForState(desiredState);

                if (targetClip == null)
                {
                    // Idle = pas de son de mouvement
                    if (audioSource.isPlaying && !isPlayingIdle) audioSource.Stop();
                    isLoopPlaying = false;
                    return;
                }

                // Ne pas interrompre un idle en cours
                if (isPlayingIdle) return;

                // Leaves the same clip running when it is already playing, so the loop does not
                // restart from its start.
                if (audioSource.clip != targetClip || !audioSource.isPlaying)
                {
                    audioSource.loop = true;
                    audioSource.clip = targetClip;
                    audioSource.Play();
                    isLoopPlaying = true;
                }
            }
        }

        /// <summary>
        /// Idle maps to null, which callers read as no movement loop at all.
        /// </summary>
        private AudioClip GetClipForState(MoveState state)
        {
            switch (state)
            {
                case MoveState.Walk: return walkClip;
                case MoveState.Run: return runClip;
                default: return null;
            }
        }
        #endregion

        #region Idle Sounds

        private void UpdateIdleSound()
        {
            // With no idle clips, isPlayingIdle never becomes true and the movement loop is never
            // cut.
            if (idleClips == null || idleClips.Length == 0) return;

            if (isPlayingIdle)
            {
                // For example, a 2.3 s clip ends on the first frame where the summed deltaTime
                // reaches 2.3.
                idleElapsed += Time.deltaTime;
                if (idleElapsed >= idleSoundDuration)
                {
                    isPlayingIdle = false;
                    idleElapsed = 0f;
                    // Reprendre le son de mouvement en cours
                    ResumeMovementLoop();
                    ScheduleNextIdle();
                }
                return;
            }

            // The timer only runs between idles. It fires when it passes nextIdleTime, which is
            // drawn between 4 and 10 s by default.
            idleTimer += Time.deltaTime;
            if (idleTimer >= nextIdleTime)
            {
                PlayIdleSound();
            }
        }

        private void PlayIdleSound()
        {
            if (audioSource == null || idleClips == null || idleClips.Length == 0) return;

            // The int overload of Random.Range excludes its upper bound, so any index from 0 to
            // Length - 1 can be drawn.
            AudioClip idleClip = idleClips[Random.Range(0, idleClips.Length)];

            // Arrêter le loop de mouvement pour jouer le son d'idle par-dessus
            audioSource.loop = false;
            // The loop is stopped and flagged off, so the one-shot plays alone until
            // UpdateIdleSound resumes movement.
            audioSource.Stop();
            isLoopPlaying = false;

            audioSource.PlayOneShot(idleClip);
            isPlayingIdle = true;
            // This length is the target that idleElapsed counts up to.
            idleSoundDuration = idleClip.length;
            idleElapsed = 0f;
            idleTimer = 0f;
        }

        /// <summary>
        /// Reprend le son de mouvement en cours après la fin d'un idle.
        /// </summary>
        private void ResumeMovementLoop()
        {
            // Uses whatever state UpdateMoveSound last recorded during the idle. Idle returns null
            // here, so silence continues.
            AudioClip targetClip = GetClipForState(currentMoveState);
            if (targetClip == null) return;

            audioSource.loop = true;
            audioSource.clip = targetClip;
            audioSource.Play();
            isLoopPlaying = true;
        }

        private void ScheduleNextIdle()
        {
            idleTimer = 0f;
            // The delay is measured from the end of the last idle, because the timer is reset
            // here.
            nextIdleTime = Random.Range(minIdleInterval, maxIdleInterval);
        }

        #endregion

        #region Utility

        /// <summary>
        /// Arrête tous les sons de cet ennemi.
        /// </summary>
        public void StopAll()
        {
            // Both flags are cleared, so the next Update restarts the loop for its state and idle
            // counting resumes from the current idleTimer.
            if (audioSource != null) audioSource.Stop();
            isLoopPlaying = false;
            isPlayingIdle = false;
        }

        #endregion
    }
}
