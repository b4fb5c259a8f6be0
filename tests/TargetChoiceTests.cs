/*
 * Checks HomingTargetRegistry.FindBest on its own, without firing a round: which sosig or
 * AutoMeater it picks from Muzzle along Ahead, and which transform it returns as the point to aim
 * at. Best fixes a 90-degree limit off the line and 0 as the IFF whose sosigs are passed over, and
 * lets each test change the range, head aiming and the line-of-sight check. Off places targets at
 * set angles and distances, Box places blockers, and the assertions check which transform comes
 * back, or that none does.
 */
using FistVR;
using HomingRound.Example;
using UnityEngine;
using Xunit;

namespace HomingRound.Tests
{
    public class TargetChoiceTests : RangeTest
    {
        private static Transform Best(bool aimAtHead = false, bool lineOfSight = true, float range = 100f)
        {
            return HomingTargetRegistry.FindBest(Muzzle, Ahead, range, 90f, 0, aimAtHead, lineOfSight);
        }

        // Where a sosig stands to have its torso that many degrees off the line of fire, that far away.
        private static Vector3 Off(float degrees, float distance)
        {
            float radians = degrees * Mathf.Deg2Rad;
            // For example, Off(4, 100) gives about (6.98, 0, 99.76).
            return new Vector3(Mathf.Sin(radians) * distance, 0f, (float)System.Math.Cos(radians) * distance);
        }

        private static BoxCollider Box(string name, Vector3 position, Vector3 size)
        {
            BoxCollider box = new GameObject(name).AddComponent<BoxCollider>();
            box.transform.position = position;
            box.size = size;
            return box;
        }

        [Fact]
        public void ARoundLocksOntoTheHostileAndPassesOverTheNearerFriendly()
        {
            Sosig hostile = FiringRange.SpawnSosig("Hostile", 1, new Vector3(3f, 0f, 40f));
            // The friendly is nearer and closer to the line, so it would win if IFF were ignored.
            FiringRange.SpawnSosig("Friendly", 0, new Vector3(0.5f, 0f, 20f));
            HomingProjectile homing = Fire().GetComponent<HomingProjectile>();

            Frames(1);
            Assert.Same(hostile.Links[1].transform, homing.CurrentTarget);
        }

        [Fact]
        public void FriendlyDeadFarAndOffConeTargetsArePassedOver()
        {
            FiringRange.SpawnSosig("Friendly", 0, new Vector3(0f, 0f, 20f));
            FiringRange.SpawnSosig("Dead", 1, new Vector3(0f, 0f, 30f)).BodyState = Sosig.SosigBodyState.Dead;
            AutoMeater meater = new GameObject("Dead meater").AddComponent<AutoMeater>();
            meater.transform.position = new Vector3(0f, 1.2f, 40f);
            meater.m_state = AutoMeater.MeaterState.Dead;
            FiringRange.SpawnSosig("Far", 1, new Vector3(0f, 0f, 101f));
            FiringRange.SpawnSosig("Beside", 1, new Vector3(-20f, 0f, -1f)); // 93 degrees off

            // Each of the five fails one rule: IFF, a dead body, a dead meater, range or angle.
            Assert.Null(Best());
        }

        [Fact]
        public void TheSmallerAngleBeatsTheNearerTarget()
        {
            // 4 degrees at 100 m scores 50; 5 degrees at 40 m scores 54.
            Sosig far = FiringRange.SpawnSosig("Far", 1, Off(4f, 100f));
            FiringRange.SpawnSosig("Near", 1, Off(5f, 40f));

            Assert.Same(far.Links[1].transform, Best(range: 150f));
        }

        [Fact]
        public void TheAimPointIsTheWantedLinkElseTheFirstAndAMeatersHitZoneElseItself()
        {
            Sosig sosig = FiringRange.SpawnSosig("Hostile", 1, new Vector3(0f, 0f, 30f));
            Transform head = sosig.Links[0].transform;
            Assert.Same(head, Best(aimAtHead: true));
            Assert.Same(sosig.Links[1].transform, Best(aimAtHead: false));
            // With the torso link gone, the first link, the head, is used even though the head was
            // not asked for.
            sosig.Links.RemoveAt(1);
            Assert.Same(head, Best(aimAtHead: false));

            // The sosig is deactivated so it no longer competes with the meater.
            sosig.gameObject.SetActive(false);
            AutoMeater meater = new GameObject("Meater").AddComponent<AutoMeater>();
            meater.transform.position = new Vector3(0f, 1.2f, 30f);
            Engine.RunFrame(0.3f); // past the registry's rescan
            Assert.Same(meater.transform, Best());
            Transform hitZone = new GameObject("Hit zone").transform;
            hitZone.position = new Vector3(0f, 1.5f, 30f);
            hitZone.SetParent(meater.transform, true);
            // No frame runs between setting the hit zone and the query, so the hit zone is read
            // when FindBest is called, not at a rescan.
            meater.TerminalHitZone = hitZone;
            Assert.Same(hitZone, Best());
        }

        [Fact]
        public void AHeavyWallHidesATargetButLightBodiesItsOwnCollidersAndNearHitsDoNot()
        {
            Sosig sosig = FiringRange.SpawnSosig("Hostile", 1, new Vector3(0f, 0f, 30f));
            Transform torso = sosig.Links[1].transform;
            BoxCollider wall = Box("Wall", new Vector3(0f, 1.2f, 15f), new Vector3(4f, 4f, 0.5f));
            Assert.Null(Best());
            Assert.Same(torso, Best(lineOfSight: false));

            // The same wall with a 1.5 mass Rigidbody no longer hides the target.
            wall.gameObject.AddComponent<Rigidbody>().mass = 1.5f;
            Assert.Same(torso, Best());

            wall.gameObject.SetActive(false);
            // A box round the whole sosig, on its root rather than on a link.
            BoxCollider body = sosig.gameObject.AddComponent<BoxCollider>();
            body.center = new Vector3(0f, 1f, 0f);
            body.size = new Vector3(1f, 2f, 1f);
            // A collider on the target's own root does not count as a blocker.
            Assert.Same(torso, Best());

            Box("Near", new Vector3(0f, 1.2f, 0.9f), new Vector3(4f, 4f, 0.1f)); // met at 0.85 m
            Assert.Same(torso, Best());
        }
    }
}
