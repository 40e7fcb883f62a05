// Stand-in for Unity's ParticleSystem: particles come from the host (Emit) and move by their velocity each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct Particle
        {
            /// <summary>
            /// Only position and velocity are kept, unlike Unity's Particle, which also carries
            /// lifetime, size, color, rotation and more.
            /// </summary>
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }

        // Like Unity's modules: a handle on the system, so setting a property writes through.
        public struct MainModule
        {
            readonly ParticleSystem ps;

            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public MinMaxGradient startColor { get { return ps.startColor; } set { ps.startColor = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return ps.simulationSpace; } set { ps.simulationSpace = value; } }
            public Transform customSimulationSpace { get { return ps.customSimulationSpace; } set { ps.customSimulationSpace = value; } }
        }

        [SerializeField] private MinMaxGradient startColor = new MinMaxGradient(new Color(1f, 1f, 1f, 1f));
        [SerializeField] private ParticleSystemSimulationSpace simulationSpace;
        [SerializeField] private Transform customSimulationSpace;
        [NonSerialized] private readonly List<Particle> particles = new List<Particle>();

        public MainModule main { get { return new MainModule(this); } }
        public int particleCount { get { return particles.Count; } }

        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles.Clear();
            for (int i = 0; i < Math.Min(size, buffer.Length); i++)
            {
                particles.Add(buffer[i]);
            }
        }

        // Host feed: new particles at the system's origin (its world position in World space), at rest.
        public void Emit(int count)
        {
            var p = new Particle { position = simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : new Vector3(0f, 0f, 0f) };
            for (int i = 0; i < count; i++)
            {
                particles.Add(p);
            }
        }

        /// <summary>
        /// Particles here have no lifetime and never expire, unlike Unity, where each particle is
        /// removed once its remaining lifetime reaches zero; velocity alone moves them, with no
        /// gravity or other modules.
        /// </summary>
        internal override void EngineTick()
        {
            for (int i = 0; i < particles.Count; i++)
            {
                var p = particles[i];
                p.position += p.velocity * Time.deltaTime;
                particles[i] = p;
            }
        }
    }
}
