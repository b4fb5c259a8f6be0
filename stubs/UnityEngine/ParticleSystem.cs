// Stand-in for the engine (UnityEngine), not its code: a particle system that keeps its
// settings and the puffs emitted into it, and moves and ages them each frame. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
    }

    public enum ParticleSystemSimulationSpace
    {
        World = 1,
    }

    public enum ParticleSystemRenderMode
    {
        Billboard,
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }
    }

    public sealed class ParticleSystemRenderer : Component
    {
        public ParticleSystemRenderMode renderMode;
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
        public Material sharedMaterial;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        private sealed class Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float remainingLifetime;
            public float size;
        }

        private readonly List<Particle> m_particles = new List<Particle>();

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();

        public bool isPlaying { get; private set; }

        public int particleCount
        {
            get { return m_particles.Count; }
        }

        /// <summary>
        /// Play only sets isPlaying, unlike Unity, where a playing system emits on its own; in this
        /// stub puffs come only from Emit.
        /// </summary>
        public void Play(bool withChildren = true)
        {
            isPlaying = true;
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            isPlaying = false;
            Clear(withChildren);
        }

        public void Clear(bool withChildren = true)
        {
            m_particles.Clear();
        }

        /// <summary>Puffs beyond main.maxParticles are not emitted.</summary>
        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count && m_particles.Count < main.maxParticles; i++)
            {
                // Unlike Unity, where EmitParams fields that are left unset fall back to the main
                // module's values, each puff here takes its lifetime and size from emitParams as
                // given, so one left unset starts at zero; startColor is dropped.
                m_particles.Add(new Particle
                {
                    position = emitParams.position,
                    velocity = emitParams.velocity,
                    remainingLifetime = emitParams.startLifetime,
                    size = emitParams.startSize,
                });
            }
        }

        // Called by the frame loop, in world space, with no gravity.
        internal void Simulate(float deltaTime)
        {
            // Sizes never change, because this stub does not apply sizeOverLifetime, unlike Unity.
            m_particles.RemoveAll(p => (p.remainingLifetime -= deltaTime) <= 0f);
            foreach (Particle particle in m_particles)
                particle.position += particle.velocity * deltaTime;
        }

        public struct EmitParams
        {
            public Vector3 position;
            public Vector3 velocity;
            public float startLifetime;
            public float startSize;
            public Color startColor;
        }

        public struct MinMaxCurve
        {
            public float constant;
            public float curveMultiplier;
            public AnimationCurve curve;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
                curveMultiplier = 0f;
                curve = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                constant = 0f;
                curveMultiplier = multiplier;
                this.curve = curve;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public sealed class MainModule
        {
            public bool playOnAwake = true;
            public bool loop = true;
            public ParticleSystemSimulationSpace simulationSpace;
            public float gravityModifier;
            public MinMaxCurve startLifetime = 5f;
            public MinMaxCurve startSize = 1f;
            public int maxParticles = 1000;
        }

        public sealed class EmissionModule
        {
            public bool enabled = true;
        }

        public sealed class ShapeModule
        {
            public bool enabled = true;
        }

        public sealed class SizeOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve size = 1f;
        }
    }
}
