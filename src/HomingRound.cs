using System.Collections.Generic;
using System.Reflection;
using FistVR;
using UnityEngine;

namespace HomingRound
{
    /// <summary>
    /// Cheap target registry for flexible homing lock-on.
    ///
    /// This registry caches the live sosig/meater lists a few times per second
    /// (FindObjectsOfType on those two types only), and the steering loop then filters that tiny
    /// list per-projectile with pure vector math: cone, range, distance and an optional
    /// line-of-sight raycast.
    /// </summary>
    public static class HomingTargetRegistry
    {
        private static readonly List<Sosig> s_sosigs = new List<Sosig>();
        private static readonly List<AutoMeater> s_meaters = new List<AutoMeater>();
        /// <summary>
        /// The -100 start and the frame check below make the very first call always scan, whatever
        /// Time.time reads.
        /// </summary>
        private static float s_lastRefresh = -100f;
        private static int s_lastFrame = -1;
        /// <summary>
        /// Shared by every line-of-sight check, so at most 48 hits are seen per ray and any beyond
        /// that are ignored.
        /// </summary>
        private static readonly RaycastHit[] s_hitBuffer = new RaycastHit[48];
        /// <summary>
        /// A rescan at most every 0.25 s, so about four FindObjectsOfType passes a second no matter
        /// how many projectiles ask.
        /// </summary>
        private const float RefreshInterval = 0.25f;

        private static FieldInfo s_meaterState;
        private static bool s_meaterStateResolved;
        private const int MeaterDead = 4;
        private const int SosigDead = 3;

        // Body-part values matched through SosigLink.BodyPart.
        private const int PartHead = 0;
        private const int PartTorso = 1;

        private static void Refresh()
        {
            if (Time.time - s_lastRefresh < RefreshInterval && s_lastFrame >= 0)
            {
                return;
            }
            s_lastRefresh = Time.time;
            s_lastFrame = Time.frameCount;
            // Between refreshes the lists may hold objects destroyed since the scan; readers
            // null-check each entry, which Unity's == treats as null once destroyed.
            s_sosigs.Clear();
            s_meaters.Clear();
            s_sosigs.AddRange(UnityEngine.Object.FindObjectsOfType<Sosig>());
            s_meaters.AddRange(UnityEngine.Object.FindObjectsOfType<AutoMeater>());
        }

        private static bool IsMeaterAlive(AutoMeater meater)
        {
            // The reflection lookup runs once; a failed lookup is remembered too, so it is never
            // retried.
            if (!s_meaterStateResolved)
            {
                s_meaterStateResolved = true;
                s_meaterState = typeof(AutoMeater).GetField(
                    "m_state",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            // Without the field there is no way to read death, so every meater counts as alive.
            if (s_meaterState == null) return true;
            object state = s_meaterState.GetValue(meater);
            // The enum state is compared by its integer value against MeaterDead.
            return state == null || (int)state != MeaterDead;
        }

        /// <summary>Head link for an aim-at-head preference, torso link where the sosig has one,
        /// falling back to any link so a sosig with no recognisable parts is never unhomable.</summary>
        private static Transform GetSosigAimPoint(Sosig sosig, bool aimAtHead)
        {
            if (sosig.Links == null || sosig.Links.Count == 0)
            {
                return null;
            }
            int wanted = aimAtHead ? PartHead : PartTorso;
            for (int i = 0; i < sosig.Links.Count; i++)
            {
                SosigLink link = sosig.Links[i];
                if (link != null && (int)link.BodyPart == wanted)
                {
                    return link.transform;
                }
            }
            // Fallback to the first non-null link, so a sosig without the wanted part can still be
            // homed on.
            for (int i = 0; i < sosig.Links.Count; i++)
            {
                if (sosig.Links[i] != null)
                {
                    return sosig.Links[i].transform;
                }
            }
            return null;
        }

        /// <summary>True if an aim point is still alive and hostile since it was handed to a
        /// projectile.</summary>
        public static bool IsStillValid(Transform aimPoint, int sourceIFF)
        {
            if (aimPoint == null || !aimPoint.gameObject.activeInHierarchy)
            {
                return false;
            }
            SosigLink link = aimPoint.GetComponent<SosigLink>();
            if (link != null)
            {
                if (link.S == null) return false;
                if (link.S.BodyState == Sosig.SosigBodyState.Dead) return false;
                if (link.S.GetIFF() == sourceIFF) return false;
                return true;
            }
            // Searched from the parent chain because the aim point may be the TerminalHitZone
            // child rather than the meater root.
            AutoMeater meater = aimPoint.GetComponentInParent<AutoMeater>();
            if (meater != null)
            {
                return IsMeaterAlive(meater);
            }
            return false;
        }

        /// <summary>Best target inside the cone, or null. Score favours angle over distance, with a
        /// mild distance term so a closer target wins between equally-aimed candidates.</summary>
        public static Transform FindBest(
            Vector3 origin,
            Vector3 forward,
            float range,
            float coneAngleDeg,
            int sourceIFF,
            bool aimAtHead,
            bool requireLineOfSight)
        {
            Refresh();
            Transform best = null;
            float bestScore = float.MaxValue;
            float rangeSqr = range * range;

            for (int i = 0; i < s_sosigs.Count; i++)
            {
                Sosig s = s_sosigs[i];
                if (s == null) continue;
                if (s.BodyState == Sosig.SosigBodyState.Dead) continue;
                if (s.GetIFF() == sourceIFF) continue;
                Transform p = GetSosigAimPoint(s, aimAtHead);
                Score(p, origin, forward, rangeSqr, coneAngleDeg, requireLineOfSight, ref best, ref bestScore);
            }
            for (int i = 0; i < s_meaters.Count; i++)
            {
                AutoMeater m = s_meaters[i];
                if (m == null) continue;
                if (!IsMeaterAlive(m)) continue;
                Transform p = m.TerminalHitZone != null ? m.TerminalHitZone.transform : m.transform;
                Score(p, origin, forward, rangeSqr, coneAngleDeg, requireLineOfSight, ref best, ref bestScore);
            }
            return best;
        }

        private const float LineOfSightIgnoreNear = 1.0f;

        /// <summary>Shoot-through check: a straight ray to the centre of the target.</summary>
        private static bool HasLineOfSight(Vector3 origin, Transform point)
        {
            Vector3 toTarget = point.position - origin;
            float dist = toTarget.magnitude;
            // Under 0.5 m away, the target is treated as visible without casting.
            if (dist < 0.5f)
            {
                return true;
            }
            Vector3 dir = toTarget / dist;
            // QueryTriggerInteraction.Ignore so trigger volumes in the path do not read as
            // blockers. Hits closer than LineOfSightIgnoreNear are skipped, as is anything that
            // is the target itself or one of its own parts.
            int hits = Physics.RaycastNonAlloc(origin, dir, s_hitBuffer, dist, -1, QueryTriggerInteraction.Ignore);
            // RaycastNonAlloc returns hits in no set order, so every hit is checked instead of
            // stopping at the nearest.
            for (int i = 0; i < hits; i++)
            {
                Collider col = s_hitBuffer[i].collider;
                if (col == null) continue;
                if (s_hitBuffer[i].distance < LineOfSightIgnoreNear) continue;
                Transform t = col.transform;
                // Any collider under the target's root is part of the target and cannot block it.
                if (t.IsChildOf(point.root)) continue;
                // Sosig limb colliders sit on link transforms; GetComponentInParent catches them.
                if (t.GetComponentInParent<SosigLink>() != null) continue;
                if (t.GetComponentInParent<AutoMeater>() != null) continue;
                if (t.GetComponentInParent<FVRPhysicalObject>() != null) continue;
                // Rigidbodies under 2 mass units do not count as cover.
                if (col.attachedRigidbody != null && col.attachedRigidbody.mass < 2f) continue;
                return false;
            }
            return true;
        }

        private static void Score(
            Transform point,
            Vector3 origin,
            Vector3 forward,
            float rangeSqr,
            float coneAngleDeg,
            bool requireLineOfSight,
            ref Transform best,
            ref float bestScore)
        {
            if (point == null) return;
            Vector3 toTarget = point.position - origin;
            float distSqr = toTarget.sqrMagnitude;
            // Targets beyond range or within 0.2 m (0.04 = 0.2²) of the origin are skipped.
            if (distSqr > rangeSqr || distSqr < 0.04f) return;
            float angle = Vector3.Angle(forward, toTarget);
            if (angle > coneAngleDeg) return;
            // One degree weighs as much as 100 m of distance: 4° at 100 m scores 50 and beats 5°
            // at 40 m, which scores 54.
            float score = angle * 10f + Mathf.Sqrt(distSqr) * 0.1f;
            if (score >= bestScore) return;
            // The raycast runs only after the cheaper score test, so line of sight is checked just
            // for candidates that would win.
            if (requireLineOfSight && !HasLineOfSight(origin, point)) return;
            bestScore = score;
            best = point;
        }
    }

    /// <summary>
    /// Read-only view a homing policy needs from whatever is driving the motor.
    /// </summary>
    public interface IThrustSource
    {
        /// <summary>Main/sustained thrust as 0..1 of its calibrated full value.</summary>
        float MainThrust01 { get; }

        /// <summary>Overall thrust 0..1, including any boost/launch stage still burning.</summary>
        float Thrust01 { get; }

        /// <summary>World-space direction the motor pushes the projectile.</summary>
        Vector3 ExhaustDirection { get; }

        Vector3 Velocity { get; }
    }
}
