/*
 * Checks how HomingProjectile steers a fired BallisticProjectile: when it locks on, how it turns,
 * that it keeps its speed, when it drops a target and what it resets on reactivation. Each test
 * places sosigs, fires from Muzzle along Ahead and steps whole frames, then reads CurrentTarget,
 * the thrust values and the projectile's velocity. With InstantTurn left on, one frame is enough
 * to point the round at its target. The last test turns InstantTurn off to see TurnRate cap the
 * turn.
 */
using FistVR;
using HomingRound.Example;
using UnityEngine;
using Xunit;

namespace HomingRound.Tests
{
    public class HomingProjectileTests : RangeTest
    {
        [Fact]
        public void ARoundFiredPastAHostileTurnsOntoItAndReachesItAtFullSpeed()
        {
            Sosig hostile = FiringRange.SpawnSosig("Hostile", 1, new Vector3(3f, 0f, 40f));
            GameObject round = Fire();
            HomingProjectile homing = round.GetComponent<HomingProjectile>();
            BallisticProjectile projectile = round.GetComponent<BallisticProjectile>();
            // Links[1] is the torso, which the round aims at unless it is told to aim at the head.
            Transform torso = hostile.Links[1].transform;

            Frames(1);
            Assert.Same(torso, homing.CurrentTarget);
            Assert.Equal(1f, homing.MainThrust01);
            Assert.True(homing.Thrust01 > 0f);
            // It turned toward +x, so the exhaust blows out toward -x.
            Assert.True(homing.ExhaustDirection.x < -0.99f);
            Vector3 heading = projectile.m_velocity.normalized;
            // With instant turning, the velocity, the projectile's m_forward and the transform's
            // forward all point at the torso after one frame.
            Assert.True(Vector3.Angle(heading, torso.position - round.transform.position) < 0.1f);
            Assert.True(Vector3.Angle(heading, projectile.m_forward) < 0.1f);
            Assert.True(Vector3.Angle(heading, round.transform.forward) < 0.1f);

            float closest = float.MaxValue;
            for (int frame = 0; frame < 20; frame++)
            {
                Frames(1);
                closest = System.Math.Min(closest, (torso.position - round.transform.position).magnitude);
                // Turning changes only the direction, so the speed stays at 350 m/s in every
                // frame.
                Assert.InRange(projectile.m_velocity.magnitude, 349.9f, 350.1f);
            }
            // Twenty frames cover about 78 m, well past the 40 m target, so the closest approach
            // falls inside the loop.
            Assert.InRange(closest, 0f, Reach);

            // Past it, with nothing ahead, it flies on as a normal bullet.
            Assert.Null(homing.CurrentTarget);
            Assert.Equal(0f, homing.MainThrust01);
            Vector3 velocity = projectile.m_velocity;
            Frames(3);
            // Exact equality shows that nothing changes the velocity once the round has no target.
            Assert.Equal(velocity, projectile.m_velocity);
        }

        [Fact]
        public void ARoundHandedOutAgainStartsFresh()
        {
            GameObject round = FireWithHostileAt(new Vector3(3f, 0f, 40f));
            HomingProjectile homing = round.GetComponent<HomingProjectile>();
            ParticleSystem rear = FiringRange.Plume(round, "MainExhaust");
            Frames(5);
            Assert.NotNull(homing.CurrentTarget);
            Assert.True(rear.particleCount > 0);

            // Deactivating and reactivating in place is how a round is handed out again, and every
            // value and effect must then be back at rest.
            round.SetActive(false);
            round.transform.position = Muzzle;
            round.SetActive(true);

            Assert.Null(homing.CurrentTarget);
            Assert.Equal(0f, homing.MainThrust01);
            Assert.Equal(0f, homing.Thrust01);
            Assert.Equal(Vector3.zero, homing.ExhaustDirection);
            Assert.Equal(Vector3.zero, homing.Velocity);
            Assert.Equal(0, rear.particleCount);
            Assert.False(rear.GetComponent<Light>().enabled);
            AudioSource sound = rear.GetComponent<AudioSource>();
            Assert.False(sound.isPlaying);
            Assert.Equal(0f, sound.volume);
        }

        [Theory]
        [InlineData("dies")]
        [InlineData("turns friendly")]
        [InlineData("is passed")]
        public void ATargetThatIsLostIsDroppedAndTheNextOneFound(string how)
        {
            // First is nearer and almost on the line, so it is locked first, and Next is the one
            // left to find.
            Sosig first = FiringRange.SpawnSosig("First", 1, new Vector3(1f, 0f, 20f));
            Sosig next = FiringRange.SpawnSosig("Next", 1, new Vector3(-6f, 0f, 60f));
            HomingProjectile homing = Fire().GetComponent<HomingProjectile>();
            Frames(1);
            Assert.Same(first.Links[1].transform, homing.CurrentTarget);

            if (how == "dies")
                first.BodyState = Sosig.SosigBodyState.Dead;
            if (how == "turns friendly")
                first.IFF = 0;
            // A target that dies or turns is dropped on the next frame; one that is flown past,
            // once it is behind.
            int allowed = how == "is passed" ? 20 : 1;
            // The loop stops as soon as the target changes; First, 20 m out, is passed in about
            // six frames.
            for (int frame = 0; frame < allowed && homing.CurrentTarget == first.Links[1].transform; frame++)
                Frames(1);
            Assert.Same(next.Links[1].transform, homing.CurrentTarget);
        }

        [Fact]
        public void NoSteeringBeforeHomingStartDistance()
        {
            GameObject round = FireWithHostileAt(new Vector3(3f, 0f, 40f));
            HomingProjectile homing = round.GetComponent<HomingProjectile>();
            // This is set after firing but before any frame runs, so it holds from the first step.
            homing.HomingStartDistance = 10f;

            Frames(2); // 7.8 m
            // An exact muzzle velocity shows that no steering has happened yet.
            Assert.Equal(Ahead * FiringRange.MuzzleSpeed, round.GetComponent<BallisticProjectile>().m_velocity);
            Assert.Equal(0f, homing.MainThrust01);
            Frames(1); // 11.7 m
            Assert.NotNull(homing.CurrentTarget);
        }

        [Fact]
        public void WithInstantTurnOffOneFrameTurnsAtMostTurnRate()
        {
            GameObject round = FireWithHostileAt(new Vector3(20f, 0f, 20f));
            HomingProjectile homing = round.GetComponent<HomingProjectile>();
            homing.InstantTurn = false;
            homing.TurnRate = 90f;

            Frames(1);
            // 90 degrees a second at 90 frames a second, toward a target about 45 degrees off.
            Assert.InRange(Vector3.Angle(Ahead, round.GetComponent<BallisticProjectile>().m_velocity), 0.95f, 1.05f);
        }
    }
}
