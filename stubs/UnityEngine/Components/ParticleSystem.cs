// Stand-in for Unity's ParticleSystem (UnityEngine): module settings and play state are stored; no
// particle is made. As in Unity, a module is a handle: setting a value on it sets the system's.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local,
        World,
        Custom
    }

    // As in Unity, a particle system comes with its renderer.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        private bool emissionEnabled = true;
        private bool velocityOverLifetimeEnabled;
        private ParticleSystemSimulationSpace simulationSpace;
        private Transform customSimulationSpace;
        private MinMaxGradient startColor = Color.white;

        /// <summary>From Play until Stop.</summary>
        public bool isPlaying { get; private set; }

        public EmissionModule emission { get { return new EmissionModule(this); } }
        public MainModule main { get { return new MainModule(this); } }
        public VelocityOverLifetimeModule velocityOverLifetime { get { return new VelocityOverLifetimeModule(this); } }

        /// <summary>Plays this system and the systems under it, as Unity's Play() does.</summary>
        public void Play()
        {
            foreach (var system in GetComponentsInChildren<ParticleSystem>(true))
                system.isPlaying = true;
        }

        /// <summary>Stops this system and the systems under it, as Unity's Stop() does.</summary>
        public void Stop()
        {
            foreach (var system in GetComponentsInChildren<ParticleSystem>(true))
                system.isPlaying = false;
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal VelocityOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.velocityOverLifetimeEnabled; }
                set { system.velocityOverLifetimeEnabled = value; }
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get { return system.simulationSpace; }
                set { system.simulationSpace = value; }
            }

            public Transform customSimulationSpace
            {
                get { return system.customSimulationSpace; }
                set { system.customSimulationSpace = value; }
            }

            public MinMaxGradient startColor
            {
                get { return system.startColor; }
                set { system.startColor = value; }
            }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            private Color m_Color;

            public MinMaxGradient(Color color)
            {
                m_Color = color;
            }

            public Color color { get { return m_Color; } set { m_Color = value; } }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }
    }
}
