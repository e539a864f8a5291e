// Plain stand-in for Unity's ParticleSystem: Play/Stop state (a non-looping system plays for duration + start lifetime), emitted particles that live for the start lifetime, collision events the host reports, and module structs that read and write through to the system; nothing is simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Events carry no data in this stub. Unity's ParticleCollisionEvent holds the intersection
    /// point, normal, velocity and collider of each hit.
    /// </summary>
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public struct ParticleCollisionEvent { }

    public static class ParticlePhysicsExtensions
    {
        // The collisions the host reported for this system against go (StandIn.ParticleCollision), while its message runs.
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            if (ps != null && ps.collisionTarget == go) collisionEvents.Add(new ParticleCollisionEvent());
            return collisionEvents.Count;
        }
    }

    public static partial class StandIn
    {
        /// <summary>A particle of ps hits other (the simulation is the host's part): OnParticleCollision(other) is sent to
        /// ps's GameObject, as the engine does, and GetCollisionEvents reports that collision while it runs.</summary>
        public static void ParticleCollision(ParticleSystem ps, GameObject other)
        {
            ps.collisionTarget = other;
            ps.gameObject.SendMessage("OnParticleCollision", other, SendMessageOptions.DontRequireReceiver);
            ps.collisionTarget = null;
        }
    }

    public class ParticleSystem : Component
    {
        float duration = 5f, startLifetime = 5f;
        bool loop = true;
        int maxParticles = 1000;
        [NonSerialized] bool playing;
        [NonSerialized] float playTime;
        [NonSerialized] readonly List<Particle> particles = new List<Particle>();
        [NonSerialized] internal GameObject collisionTarget;

        [Serializable]
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { constantMax = constant; }
            public float constantMax { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value.constantMax; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
        }

        public struct EmitParams
        {
            internal bool positionSet;
            Vector3 pos;
            public Vector3 position { get => pos; set { pos = value; positionSet = true; } }
            public Vector3 rotation3D { get; set; }
            public Vector3 velocity { get; set; }
        }

        public struct Particle
        {
            internal float birth, lifetime;
            public Vector3 position { get; set; }
            /// <summary>
            /// Always 1 in this stub, whatever the particle or system. Unity computes a particle's
            /// current size from its start size and the size modules.
            /// </summary>
            public float GetCurrentSize(ParticleSystem system) => 1f;
        }

        public MainModule main => new MainModule(this);

        public bool isPlaying => playing && (loop || Time.time - playTime < duration + startLifetime);

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Family(withChildren)) { ps.playing = true; ps.playTime = Time.time; }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.particles.Clear();
            }
        }

        IEnumerable<ParticleSystem> Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Emit(int count) => Emit(new EmitParams(), count);
        public void Emit(EmitParams emitParams, int count)
        {
            Expire();
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
                particles.Add(new Particle
                {
                    birth = Time.time, lifetime = startLifetime,
                    position = emitParams.positionSet ? emitParams.position : transform.position,
                });
        }

        public int particleCount { get { Expire(); return particles.Count; } }

        public int GetParticles(Particle[] particles)
        {
            Expire();
            int n = Math.Min(particles.Length, this.particles.Count);
            this.particles.CopyTo(0, particles, 0, n);
            return n;
        }

        void Expire() => particles.RemoveAll(p => Time.time - p.birth >= p.lifetime);
    }
}
