/*
 * Checks the exhaust effects of a fired homing round: a rear plume named MainExhaust, which also
 * carries the light and the looping sound, and a side plume named TurnExhaust. The tests step
 * whole frames. At 90 frames a second and 350 m/s, a round covers about 3.9 m a frame, and that
 * sets how many frames leave it short of or past a target. The later tests build the round by
 * hand, so they can leave out its thrust source or point ThrustSourceBehaviour at the wrong
 * behaviour.
 */
using System;
using System.Linq;
using FistVR;
using HomingRound.Example;
using UnityEngine;
using Xunit;

namespace HomingRound.Tests
{
    public class BoosterEffectTests : RangeTest
    {
        [Fact]
        public void ARearJetWhileLockedAndSidePuffsOnlyWhileTurning()
        {
            // The hostile is about 90 m out, or about 23 frames of flight, so after the 15 frames
            // run here the round is still locked on.
            GameObject round = FireWithHostileAt(new Vector3(10f, 0f, 90f));
            ParticleSystem rear = FiringRange.Plume(round, "MainExhaust");
            ParticleSystem side = FiringRange.Plume(round, "TurnExhaust");

            Frames(1);
            Assert.True(rear.particleCount > 0);
            Assert.True(side.particleCount > 0);

            // The turn's thrust has faded and its puffs have died; the round is still locked.
            Frames(14);
            Assert.Equal(1f, round.GetComponent<HomingProjectile>().MainThrust01);
            Assert.True(rear.particleCount > 0);
            Assert.Equal(0, side.particleCount);
        }

        [Fact]
        public void RearPuffsComeAtMainEmitRateWithTheFractionCarried()
        {
            GameObject round = FireWithHostileAt(new Vector3(3f, 0f, 60f));
            // None die, so the count is all that was emitted.
            round.GetComponent<BoosterEffect>().MainParticleLifetime = 10f;

            // Nine frames at 1/90 s make 0.1 s, and each frame's share is 6.67 puffs; only keeping
            // the 0.67 left over from frame to frame adds up to 60.
            Frames(9);
            // 600 a second for 0.1 s is 60; dropping each frame's fraction would give 54.
            Assert.InRange(FiringRange.Plume(round, "MainExhaust").particleCount, 59, 60);
        }

        // Built by hand and inactive, as a prefab is, so fields can be set before Awake runs.
        private static GameObject UnfiredRound()
        {
            // The hostile gives the round something to lock on to, so missing puffs can only come
            // from a missing thrust source.
            FiringRange.SpawnSosig("Hostile", 1, new Vector3(3f, 0f, 40f));
            GameObject round = new GameObject("Round");
            round.SetActive(false);
            round.transform.position = Muzzle;
            round.AddComponent<BallisticProjectile>().m_velocity = Ahead * FiringRange.MuzzleSpeed;
            return round;
        }

        [Fact]
        public void NothingIsEmittedWithoutAThrustSource()
        {
            GameObject round = UnfiredRound();
            // No HomingProjectile is added, so the effect has no thrust source to find.
            round.AddComponent<BoosterEffect>();
            round.SetActive(true);

            Frames(5);
            ParticleSystem rear = FiringRange.Plume(round, "MainExhaust");
            Assert.Equal(0, rear.particleCount);
            Assert.Equal(0, FiringRange.Plume(round, "TurnExhaust").particleCount);
            Assert.False(rear.GetComponent<Light>().enabled);
        }

        [Fact]
        public void AThrustSourceBehaviourThatIsNotOneFallsBackToTheSearch()
        {
            GameObject round = UnfiredRound();
            round.AddComponent<HomingProjectile>();
            // BallisticProjectile is given as the source although it gives no thrust; puffs
            // appearing shows that the effect found the HomingProjectile added just before.
            round.AddComponent<BoosterEffect>().ThrustSourceBehaviour = round.GetComponent<BallisticProjectile>();
            round.SetActive(true);

            Frames(1);
            Assert.True(FiringRange.Plume(round, "MainExhaust").particleCount > 0);
        }

        [Fact]
        public void TheLightFadesInWhileTheBoosterRunsThenGoesOff()
        {
            GameObject round = FireWithHostileAt(new Vector3(3f, 0f, 40f));
            BoosterEffect booster = round.GetComponent<BoosterEffect>();
            Light light = FiringRange.Plume(round, "MainExhaust").GetComponent<Light>();

            Frames(1); // one frame of a 0.04 s fade
            Assert.True(light.enabled);
            // One 1/90 s frame of the 0.04 s fade is about 0.28 of full, which is inside the 0.3
            // bound.
            Assert.InRange(light.intensity, 0.01f, booster.LightIntensity * 0.3f);
            Frames(4);
            // After five frames, or 0.056 s, the fade is done, and only the flicker pulls the
            // intensity below full.
            Assert.InRange(light.intensity, booster.LightIntensity * (1f - booster.LightFlicker), booster.LightIntensity);

            Frames(15); // past the target, then faded out
            // At about 3.9 m a frame, the 40 m target is passed by about frame 11 of the 20 run so
            // far.
            Assert.Null(round.GetComponent<HomingProjectile>().CurrentTarget);
            Assert.False(light.enabled);
        }

        [Fact]
        public void TheSoundFadesInIsLouderWhileTurningThenStops()
        {
            // Far enough off the line that the side thrusters fire at full.
            GameObject round = FireWithHostileAt(new Vector3(20f, 0f, 40f));
            BoosterEffect booster = round.GetComponent<BoosterEffect>();
            AudioSource sound = FiringRange.Plume(round, "MainExhaust").GetComponent<AudioSource>();

            Frames(1);
            Assert.True(sound.isPlaying && sound.loop && sound.spatialBlend == 1f);
            // The first frame is still early in the fade-in, so the volume is well under half.
            Assert.InRange(sound.volume, 0.001f, booster.BoosterVolume * 0.5f);
            float loudest = 0f;
            for (int frame = 0; frame < 6; frame++)
            {
                Frames(1);
                loudest = Math.Max(loudest, sound.volume);
            }
            // The peak over these six frames rises above BoosterVolume, so turning adds to the
            // base volume.
            Assert.True(loudest > booster.BoosterVolume);

            Frames(20); // past the target, then faded out
            // Once it has faded out, the source is stopped as well as silent.
            Assert.False(sound.isPlaying);
            Assert.Equal(0f, sound.volume);
        }

        [Fact]
        public void TheGeneratedHissIsOneSecondOfMonoPeakingAt09()
        {
            AudioClip clip = FiringRange.Plume(Fire(), "MainExhaust").GetComponent<AudioSource>().clip;
            // 22050 mono samples at 22050 Hz last one second.
            Assert.Equal((1, 22050, 22050), (clip.channels, clip.frequency, clip.samples));
            float[] samples = new float[clip.samples];
            clip.GetData(samples, 0);
            // The largest absolute sample is compared to four decimal places.
            Assert.Equal(0.9f, samples.Max(Math.Abs), 4);
        }
    }
}
