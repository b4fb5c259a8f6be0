using System;
using UnityEngine;

namespace HomingRound
{
    /// <summary>
    /// Exhaust plumes for a bullet with HomingProjectile on it. A small burst comes out of the
    /// side thrusters while it is turning. A steady stream comes out of the rear, against the
    /// direction the round is flying, the whole time there is a target. Both are tiny and fast.
    ///
    /// How it works: it reads the thrust values and the exhaust direction off the thrust source.
    /// It emits single puffs at the tail and throws them out for a fraction of a second. Each
    /// puff carries most of the round's own velocity, so it pours out of the nozzle instead of
    /// being left behind as a streak. A point light at the rear booster lights up the
    /// surroundings while the booster runs, and a looping booster sound plays with it.
    ///
    /// Attach this to the same object as HomingProjectile. If no thrust source is found,
    /// nothing is emitted.
    /// </summary>
    public class BoosterEffect : MonoBehaviour
    {
        [Header("Side thrusters (turning only)")]
        [Tooltip("Emissive yellow-white material for the side puffs")]
        public Material ExhaustMaterial;

        [Header("Rear booster (on while locked on)")]
        [Tooltip("Emissive orange material for the rear jet. If empty, the side material is used")]
        public Material MainExhaustMaterial;

        [Tooltip("Where the thrust values come from. If empty, it is looked up on this object and its parents")]
        public MonoBehaviour ThrustSourceBehaviour;

        [Tooltip("Where the exhaust leaves the round, metres behind its centre")]
        public float TailOffset = 0.008f;

        [Tooltip("Puffs per second at full thrust")]
        public float MaxEmitRate = 500f;
        [Tooltip("How long a puff lives (seconds). Keep it tiny")]
        public float ParticleLifetime = 0.07f;
        public float MinSize = 0.008f;
        public float MaxSize = 0.018f;
        [Tooltip("Speed the puffs leave the round at, relative to it (m/s)")]
        public float ExhaustSpeed = 7f;
        [Tooltip("How much of the round's velocity the puffs take with them (0 to 1). Higher = shorter trail")]
        [Range(0.9f, 1f)]
        public float VelocityCompensation = 0.99f;
        [Tooltip("How far the puffs fan out (0 = a straight jet)")]
        public float Spread = 0.3f;

        [Tooltip("Where the rear jet leaves the round, metres behind its centre")]
        public float MainTailOffset = 0.008f;
        [Tooltip("Puffs per second")]
        public float MainEmitRate = 600f;
        public float MainParticleLifetime = 0.09f;
        public float MainMinSize = 0.01f;
        public float MainMaxSize = 0.024f;
        [Tooltip("Speed the rear jet leaves the round at, relative to it, straight backwards (m/s)")]
        public float MainExhaustSpeed = 16f;
        [Tooltip("How far the rear jet fans out (0 = a straight jet)")]
        public float MainSpread = 0.12f;

        [Header("Sound")]
        [Tooltip("Looping booster sound. If empty, a quiet rocket hiss is generated in code")]
        public AudioClip BoosterSound;
        [Tooltip("Loudness while the booster is on (0 to 1). Keep it low, the round is fast and there can be many of them")]
        [Range(0f, 1f)]
        public float BoosterVolume = 0.12f;
        [Tooltip("Extra loudness (fraction of BoosterVolume) while the side thrusters fire as well")]
        [Range(0f, 1f)]
        public float SideThrusterVolumeBoost = 0.3f;
        [Tooltip("Full volume closer than this (m)")]
        public float SoundMinDistance = 1.5f;
        [Tooltip("Silent further than this (m)")]
        public float SoundMaxDistance = 25f;
        [Tooltip("Seconds to fade the sound in or out, so it does not click")]
        public float SoundFadeTime = 0.05f;
        [Tooltip("How strong the Doppler pitch shift is (0 = none, 1 = realistic). The round is about as fast as sound, so expect a big pitch drop as it passes")]
        [Range(0f, 5f)]
        public float SoundDopplerLevel = 1f;

        [Header("Light")]
        [Tooltip("Colour of the light the booster gives off")]
        public Color LightColor = new Color(1f, 0.6f, 0.22f, 1f);
        [Tooltip("Brightness while the booster is on")]
        public float LightIntensity = 3f;
        [Tooltip("How far the light reaches (m). Big enough to light the walls of a corridor")]
        public float LightRange = 14f;
        [Tooltip("How much the light flickers, like a firework (0 = steady, 1 = wild)")]
        [Range(0f, 1f)]
        public float LightFlicker = 0.25f;
        [Tooltip("Seconds to fade the light in or out")]
        public float LightFadeTime = 0.04f;

        private IThrustSource m_source;
        private ParticleSystem m_sideParticles;
        private ParticleSystem m_mainParticles;
        private AudioSource m_audio;
        private Light m_light;
        private float m_lightLevel;

        // Emission is by rate and frame time, which would emit zero particles on the frames
        // it is too few - so the remainder is carried over.
        private float m_sideCarry;
        private float m_mainCarry;

        private static AudioClip s_generatedClip;

        /// <summary>
        /// The `as` cast leaves m_source null when the assigned behaviour does not implement
        /// IThrustSource, so the search below runs as if nothing had been assigned.
        /// </summary>
        private void Awake()
        {
            if (ThrustSourceBehaviour != null)
                m_source = ThrustSourceBehaviour as IThrustSource;

            if (m_source == null)
            {
                // Inactive components count as well (true). The first IThrustSource found wins.
                foreach (MonoBehaviour behaviour in GetComponentsInParent<MonoBehaviour>(true))
                {
                    IThrustSource candidate = behaviour as IThrustSource;
                    if (candidate != null)
                    {
                        m_source = candidate;
                        break;
                    }
                }
            }

            // Awake runs before the first OnEnable, so the systems, sound and light already exist
            // when OnEnable resets them.
            BuildParticles();
        }

        private void OnEnable()
        {
            // A reused round must not start with a fraction of a puff left over from its last
            // flight.
            m_sideCarry = 0f;
            m_mainCarry = 0f;
            if (m_sideParticles != null)
            {
                // The systems simulate in world space, so puffs from an earlier flight would
                // otherwise stay hanging where that flight ended.
                m_sideParticles.Clear(true);
                m_sideParticles.Play(true);
            }

            if (m_mainParticles != null)
            {
                m_mainParticles.Clear(true);
                m_mainParticles.Play(true);
            }

            if (m_audio != null)
            {
                // Silent and stopped, so the first active frame fades in from zero instead of
                // carrying on a loop from before.
                m_audio.Stop();
                m_audio.volume = 0f;
            }

            m_lightLevel = 0f;
            if (m_light != null)
                m_light.enabled = false;
        }

        private void OnDisable()
        {
            if (m_audio != null)
                m_audio.Stop();
        }

        private void BuildParticles()
        {
            // One particle system per thruster. All puffs are emitted by script; the systems
            // have no emission of their own and only draw the puffs that are alive.
            m_sideParticles = CreateParticleSystem("TurnExhaust", ExhaustMaterial, ParticleLifetime, MaxSize);

            Material rearMaterial = MainExhaustMaterial != null ? MainExhaustMaterial : ExhaustMaterial;
            m_mainParticles = CreateParticleSystem("MainExhaust", rearMaterial, MainParticleLifetime, MainMaxSize);

            // The booster sound is attached to the rear one - it is the booster itself.
            m_audio = m_mainParticles.gameObject.AddComponent<AudioSource>();
            m_audio.clip = BoosterSound != null ? BoosterSound : GetGeneratedClip();
            m_audio.loop = true;
            m_audio.playOnAwake = false;
            m_audio.volume = 0f;
            m_audio.spatialBlend = 1f;
            // Doppler, rolloff and distances are read only here. Changing those fields after Awake
            // has no effect on this source.
            m_audio.dopplerLevel = SoundDopplerLevel;
            m_audio.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
            // Linear rolloff reaches zero at maxDistance, which makes SoundMaxDistance a hard
            // limit of 25 m.
            m_audio.rolloffMode = AudioRolloffMode.Linear;
            m_audio.minDistance = SoundMinDistance;
            m_audio.maxDistance = SoundMaxDistance;

            // The light that makes the rear booster shine on the floor, walls and ceiling
            // around it, the way a tracer or a firework flash would.
            m_light = m_mainParticles.gameObject.AddComponent<Light>();
            m_light.type = LightType.Point;
            m_light.color = LightColor;
            m_light.range = LightRange;
            m_light.intensity = 0f;
            m_light.shadows = LightShadows.None;
            m_light.enabled = false;
        }

        private ParticleSystem CreateParticleSystem(string objectName, Material material, float lifetime, float startSize)
        {
            // Its own child object, so the round's own local axis convention is left alone -
            // the systems run in world space.
            GameObject particleObject = new GameObject(objectName);
            // worldPositionStays false puts the child at the round's centre with no local offset.
            particleObject.transform.SetParent(transform, false);

            ParticleSystem system = particleObject.AddComponent<ParticleSystem>();
            // Stopped and cleared while being set up, then started again at the end.
            system.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = system.main;
            main.playOnAwake = true;
            main.loop = true;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.gravityModifier = 0f;
            main.startLifetime = lifetime;
            main.startSize = startSize;
            // This is well above what is alive at the defaults: about 600/s × 0.09 s ≈ 54 rear
            // puffs, and 500/s × 0.07 s = 35 side puffs.
            main.maxParticles = 256;

            ParticleSystem.EmissionModule emission = system.emission;
            // With emission off, Emit() in LateUpdate is the only way puffs appear.
            emission.enabled = false;

            ParticleSystem.ShapeModule shape = system.shape;
            // The shape is off because every puff's position comes from EmitParams.
            shape.enabled = false;

            // Shrink to nothing over their short life, so a puff dies as a point instead of popping.
            ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = system.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // The multiplier over life is 1 at birth, 0.8 at 35% of life and 0 at death.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(
                1f,
                new AnimationCurve(
                    new Keyframe(0f, 1f),
                    new Keyframe(0.35f, 0.8f),
                    new Keyframe(1f, 0f)
                )
            );

            ParticleSystemRenderer renderer = particleObject.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            // With no material, the renderer's material is left as it was.
            if (material != null)
                renderer.sharedMaterial = material;

            system.Play();
            return system;
        }

        private void LateUpdate()
        {
            // Without a thrust source there are no puffs, and the sound and light are never
            // switched on.
            if (m_source == null)
                return;

            float rear = m_source.MainThrust01;
            float side = m_source.Thrust01;
            // Thrust below 0.02 counts as off, and that also clears the emission carry below.
            bool rearOn = rear >= 0.02f;
            bool sideOn = side >= 0.02f;

            // The round's own flight: puffs take most of it, so they stay where thrust is
            // applied instead of being left strung out behind it.
            Vector3 flightVelocity = m_source.Velocity;
            // The threshold 0.01 is squared, so it means under 0.1 m/s. That is too slow for a
            // direction, so the object's forward axis is used instead.
            Vector3 flightDir = flightVelocity.sqrMagnitude > 0.01f
                ? flightVelocity.normalized
                : transform.forward;

            // Rear booster first - it is the main plume.
            if (rearOn && m_mainParticles != null)
            {
                // Example: full rear thrust at 90 fps gives 600 × 0.0111 ≈ 6.67, so 6 puffs are
                // emitted and 0.67 is carried to the next frame.
                int toEmit = TakeWholePuffs(ref m_mainCarry, MainEmitRate * rear);
                if (toEmit > 0)
                {
                    // The offset is measured along the flight direction, not along the object's
                    // own axis.
                    Vector3 rearTailPosition = transform.position - flightDir * MainTailOffset;
                    for (int i = 0; i < toEmit; i++)
                    {
                        // Straight back out of the round, a little cone at most.
                        Vector3 direction = (-flightDir + UnityEngine.Random.insideUnitSphere * MainSpread).normalized;
                        // This gives 11.2 to 16 m/s at the default MainExhaustSpeed.
                        Vector3 jetVelocity = direction * MainExhaustSpeed * UnityEngine.Random.Range(0.7f, 1f);
                        // Example: a round at 350 m/s keeps 346.5 m/s in each puff. The puff then
                        // drifts back about 3.5 + 16 m/s relative to the round, so over 0.09 s the
                        // trail is about 1.8 m.
                        Emit(m_mainParticles, rearTailPosition, flightVelocity * VelocityCompensation + jetVelocity, MainParticleLifetime, MainMinSize, MainMaxSize);
                    }
                }
            }
            else
            {
                // Cleared so the booster starting again does not release puffs owed from an
                // earlier burst.
                m_mainCarry = 0f;
            }

            // Side thrusters - empty while there is no turn.
            Vector3 dir = m_source.ExhaustDirection;
            // A zero direction means no turn has been recorded yet. The side puffs stay off even
            // while Thrust01 is above the threshold.
            if (sideOn && m_sideParticles != null && dir.sqrMagnitude >= 0.0001f)
            {
                int toEmit = TakeWholePuffs(ref m_sideCarry, MaxEmitRate * side);
                if (toEmit > 0)
                {
                    Vector3 tailPosition = transform.position - flightDir * TailOffset;
                    for (int i = 0; i < toEmit; i++)
                    {
                        // Straight out of the nozzle, a little fan at most - a jet, not a cloud.
                        Vector3 direction = dir - flightDir * 0.25f + UnityEngine.Random.insideUnitSphere * Spread;
                        // This gives 4.2 to 7 m/s at the default ExhaustSpeed.
                        Vector3 jetVelocity = direction.normalized * ExhaustSpeed * UnityEngine.Random.Range(0.6f, 1f);
                        Emit(m_sideParticles, tailPosition, flightVelocity * VelocityCompensation + jetVelocity, ParticleLifetime, MinSize, MaxSize);
                    }
                }
            }
            else
            {
                m_sideCarry = 0f;
            }

            // Either plume keeps the sound and light on. Side thrust only adds loudness while it
            // is above the threshold.
            UpdateSound(rearOn || sideOn, sideOn ? side : 0f);
            UpdateLight(rearOn || sideOn);
        }

        private void UpdateLight(bool anyActive)
        {
            if (m_light == null)
                return;

            // Faded, so it does not pop on and off beside the already-fading puffs.
            float target = anyActive ? 1f : 0f;
            // The 0.001 floor keeps a zero fade time from dividing by zero. At the default 0.04 s
            // and 90 fps, each step is about 0.28, so a full fade takes about 4 frames.
            float step = Time.deltaTime / Mathf.Max(LightFadeTime, 0.001f);
            m_lightLevel = Mathf.MoveTowards(m_lightLevel, target, step);

            // Fully faded out means the light is disabled, not just left on at zero intensity.
            if (m_lightLevel <= 0.001f)
            {
                m_light.enabled = false;
                return;
            }

            // A little flicker, like a firework.
            float flicker = 1f - (LightFlicker * UnityEngine.Random.Range(0f, 1f));

            m_light.enabled = true;
            // Colour and range are applied again every frame, so changes to LightColor and
            // LightRange show up while the round is flying.
            m_light.color = LightColor;
            m_light.range = LightRange;
            m_light.intensity = LightIntensity * m_lightLevel * flicker;
        }

        /// <summary>
        /// For a non-negative rate, carry stays in [0, 1) and the result is never negative.
        /// Example: 500/s × 0.5 thrust × 0.011 s = 2.75 gives 2 puffs now and 0.75 carried.
        /// </summary>
        private static int TakeWholePuffs(ref float carry, float perSecond)
        {
            carry += perSecond * Time.deltaTime;
            int whole = Mathf.FloorToInt(carry);
            carry -= whole;
            return whole;
        }

        private static void Emit(ParticleSystem system, Vector3 position, Vector3 velocity, float lifetime, float minSize, float maxSize)
        {
            ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
            emitParams.position = position;
            emitParams.velocity = velocity;
            // Lifetimes are spread over 70% to 100% of the set value, so puffs do not all vanish
            // on the same frame.
            emitParams.startLifetime = lifetime * UnityEngine.Random.Range(0.7f, 1f);
            emitParams.startSize = UnityEngine.Random.Range(minSize, maxSize);
            emitParams.startColor = Color.white;
            system.Emit(emitParams, 1);
        }

        private void UpdateSound(bool anyActive, float sideThrust)
        {
            if (m_audio == null || m_audio.clip == null)
                return;

            // The side thrusters add a little to the booster while they are firing, rather
            // than being a separate sound - one booster, slightly more effort against a turn.
            float target = anyActive ? BoosterVolume * (1f + (SideThrusterVolumeBoost * sideThrust)) : 0f;
            // The step is sized so a full swing from silence to the loudest target takes
            // SoundFadeTime. The 0.01 floor keeps the fade moving when BoosterVolume is 0.
            float max = Mathf.Max(BoosterVolume, 0.01f) * (1f + SideThrusterVolumeBoost);
            float step = Time.deltaTime * max / Mathf.Max(SoundFadeTime, 0.001f);
            m_audio.volume = Mathf.MoveTowards(m_audio.volume, target, step);

            // Playback starts while the volume may still be zero, so the fade-in is heard. It
            // stops only after the fade-out reaches near silence.
            if (anyActive)
            {
                if (!m_audio.isPlaying)
                    m_audio.Play();
            }
            else if (m_audio.isPlaying && m_audio.volume <= 0.0005f)
            {
                m_audio.Stop();
            }
        }

        /// <summary>A short, seamless loop of low filtered noise - a quiet rocket hiss.</summary>
        private static AudioClip GetGeneratedClip()
        {
            // One generated clip is shared by every round and built the first time it is needed.
            if (s_generatedClip != null)
                return s_generatedClip;

            const int sampleRate = 22050;
            const int length = sampleRate; // one second, loops cleanly

            // Low-pass random noise. Generated a tenth of a second longer than the clip and
            // then crossfaded over the overlap, so the loop point has no step in it.
            System.Random random = new System.Random(9317);
            // 22050 + 2205 = 24255 samples. The extra tenth of a second is used only by the
            // crossfade.
            int generate = length + (sampleRate / 10);
            float[] raw = new float[generate];

            float lp1 = 0f, lp2 = 0f, bodyLp2 = 0f, bodyLp1 = 0f;
            for (int i = 0; i < generate; i++)
            {
                float noise = (float)(random.NextDouble() * 2.0 - 1.0);

                // Two filters cascaded, then the difference of them - that is what takes
                // the top off, so it stops reading as static even at low volume.
                lp1 += (noise - lp1) * 0.45f;
                lp2 += (lp1 - lp2) * 0.04f;
                float dark = lp1 - lp2;

                // A touch of low-frequency energy, so it is a rush and not just a hiss.
                bodyLp1 += (noise - bodyLp1) * 0.05f;
                bodyLp2 += (bodyLp1 - bodyLp2) * 0.05f;
                float body = bodyLp2 * 9f;

                raw[i] = dark * 0.9f + body * 0.8f;
            }

            float[] samples = new float[length];
            // Only the first second is kept. The overlap samples are read only by the crossfade
            // below.
            for (int i = 0; i < length; i++)
                samples[i] = raw[i];

            // Equal-power crossfade over the overlap: the start is blended with the samples
            // that follow the end, so level and spectrum are continuous at the seam.
            int fade = sampleRate / 10;
            // At i = 0 the sample is raw[length], which directly follows raw[length - 1], the
            // clip's last sample, so the wrap continues the same noise. The square-root weights
            // keep the summed power at 1.
            for (int i = 0; i < fade; i++)
            {
                float t = i / (float)fade;
                samples[i] = raw[i] * Mathf.Sqrt(t) + raw[length + i] * Mathf.Sqrt(1f - t);
            }

            // A little level movement, so it flutters instead of droning.
            float peak = 0.0001f;
            for (int i = 0; i < length; i++)
            {
                // 31 Hz over exactly one second is 31 whole cycles, so the flutter also lines up
                // at the loop point. The level moves between 0.82 and 1.18.
                float breathe = 1f + 0.18f * Mathf.Sin(2f * Mathf.PI * 31f * i / sampleRate);
                samples[i] *= breathe;
                float absValue = Mathf.Abs(samples[i]);
                if (absValue > peak) peak = absValue;
            }

            // The peak is scaled to 0.9, so the loop never clips.
            float scale = 0.9f / peak;
            for (int i = 0; i < length; i++)
                samples[i] *= scale;

            // This is a mono clip, 22050 samples at 22050 Hz, not streamed.
            AudioClip clip = AudioClip.Create("HomingBoosterLoop", length, 1, sampleRate, false);
            clip.SetData(samples, 0);
            s_generatedClip = clip;
            return clip;
        }
    }
}
