using FistVR;
using System;
using System.Reflection;
using UnityEngine;

namespace HomingRound
{
    /// <summary>
    /// Steering for a bullet, with no engine on it - it turns a flying round into a homing one
    /// on its own, and BoosterEffect (on the same object) draws the plumes that fly with it.
    ///
    /// While there is no target the round flies as a normal projectile. Once the round has
    /// flown HomingStartDistance and a target is found, this turns the BallisticProjectile's
    /// velocity toward it every frame, keeping its speed.
    /// </summary>
    [RequireComponent(typeof(BallisticProjectile))]
    public class HomingProjectile : MonoBehaviour, IThrustSource
    {
        // IThrustSource, read by BoosterEffect.
        public float MainThrust01 { get; private set; } // the rear booster: on while there is a target

        // The side thrusters: how hard it is turning right now, 0 to 1, decaying over a short
        // fade so a one-frame snap still shows for a moment instead of popping.
        public float Thrust01 { get; private set; }

        // The direction the exhaust blows - the outward way across the turn - recorded for
        // BoosterEffect, which puts the puffs out of the round in that direction. Direction
        // only, no magnitude: the plume's own speed is set on that script.
        public Vector3 ExhaustDirection { get; private set; }

        /// <summary>
        /// Only updated while the speed is at least 1 m/s. Below that the last value stays until
        /// OnEnable clears it.
        /// </summary>
        public Vector3 Velocity { get; private set; } // metres per second, recorded each frame in Update()

        /// <summary>The target currently being steered toward, or null while there is none.</summary>
        public Transform CurrentTarget
        {
            get { return m_target; }
        }

        private BallisticProjectile m_projectile;
        private Transform m_target;
        private Vector3 m_spawnPos;
        private Vector3 m_startPos;
        private bool m_started; // set on the first moving frame, once m_startPos is known
        private bool m_searchedFromMuzzle;
        private float m_retargetTimer;
        /// <summary>
        /// Static, so the field lookup is shared by every round for the life of the process.
        /// </summary>
        private static bool s_resolved;
        private static FieldInfo s_velocityField;
        private static FieldInfo s_forwardField;

        // --- Tuning ---------------------------------------------------------------------

        /// <summary>How far away a target can be picked up (metres).</summary>
        [Header("Seeking")]
        [Tooltip("How far away a target can be picked up (metres)")]
        public float SeekRange = 100f;

        /// <summary>Half-angle of the search cone around the round's heading (degrees). 90 = everything in the 180 degrees in front of it.</summary>
        [Tooltip("Half-angle of the search cone around the round's heading (degrees). 90 = everything in the 180 degrees in front of it")]
        public float AcquireConeAngle = 90f;

        /// <summary>Distance flown before the round looks for a target, so it does not steer inside the gun (metres). 0.3 = 30 cm.</summary>
        [Tooltip("Distance flown before the round looks for a target, so it does not steer inside the gun (metres). 0.3 = 30 cm")]
        public float HomingStartDistance = 0.3f;

        /// <summary>The moment a target is found, point straight at it and keep pointing at it. Turn this off to use TurnRate instead.</summary>
        [Tooltip("The moment a target is found, point straight at it and keep pointing at it. Turn this off to use TurnRate instead")]
        public bool InstantTurn = true;

        /// <summary>Only used when InstantTurn is off. How sharply the round can turn (degrees per second).</summary>
        [Tooltip("Only used when InstantTurn is off. How sharply the round can turn (degrees per second)")]
        public float TurnRate = 1800f;

        /// <summary>How often the round looks for a target while it has none (seconds). 0 = every frame. At 350 m/s even 0.05 s is 17 m of flight, which is why it was missing targets before.</summary>
        [Tooltip("How often the round looks for a target while it has none (seconds). 0 = every frame. At 350 m/s even 0.05 s is 17 m of flight, which is why it was missing targets before")]
        public float RetargetInterval = 0f;

        /// <summary>Target is dropped when it is more than this many degrees away from the heading (it was passed).</summary>
        [Tooltip("Target is dropped when it is more than this many degrees away from the heading (it was passed)")]
        public float LoseTargetAngle = 100f;

        /// <summary>Only lock onto targets that are not behind walls.</summary>
        [Tooltip("Only lock onto targets that are not behind walls")]
        public bool RequireLineOfSight = true;

        /// <summary>Aim for the head instead of the torso.</summary>
        [Tooltip("Aim for the head instead of the torso")]
        public bool AimAtHead = false;

        // --- Side thrusters (visual only) ------------------------------------------------

        /// <summary>Turning rate (degrees per second) that counts as "side thrusters at full power".</summary>
        [Header("Side thrusters")]
        [Tooltip("Turning rate (degrees per second) that counts as 'side thrusters at full power'")]
        public float SideThrustFullRate = 1800f;

        /// <summary>How long the side puffs keep going after a turn (seconds), so a one-frame snap is still visible.</summary>
        [Tooltip("How long the side puffs keep going after a turn (seconds), so a one-frame snap is still visible")]
        public float SideThrustFadeTime = 0.12f;

        private void Awake()
        {
            m_projectile = GetComponent<BallisticProjectile>();
            ResolveFields();
        }

        private void OnEnable()
        {
            // A pool can hand the same round back out; fresh visuals, and a fresh decision
            // about which way the round is going.
            m_spawnPos = transform.position;
            m_started = false;
            m_searchedFromMuzzle = false;
            m_target = null;
            m_retargetTimer = 0f;
            MainThrust01 = 0f;
            Thrust01 = 0f;
            ExhaustDirection = Vector3.zero;
            Velocity = Vector3.zero;
        }

        private static void ResolveFields()
        {
            if (s_resolved)
                return;
            // Set before the lookups, so a field that is not found is never looked up again.
            s_resolved = true;

            // Looked up once for all rounds: the velocity and forward axis are instance
            // fields on BallisticProjectile that are reached by name.
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            Type projectileType = typeof(BallisticProjectile);
            s_velocityField = projectileType.GetField("m_velocity", flags);
            s_forwardField = projectileType.GetField("m_forward", flags);
        }

        private void Update()
        {
            // Without the velocity field no round is ever steered, and the thrust values stay at
            // the zeros set in OnEnable.
            if (m_projectile == null || s_velocityField == null)
                return;

            Vector3 velocity = (Vector3)s_velocityField.GetValue(m_projectile);
            float speed = velocity.magnitude;
            // Below 1 m/s the round counts as stopped.
            if (speed < 1f)
            {
                // At rest, or already landed - nothing to steer, and nothing to draw.
                MainThrust01 = 0f;
                Thrust01 = 0f;
                return;
            }
            // Recorded, so BoosterEffect reads this frame's velocity.
            Velocity = velocity;

            float dt = Time.deltaTime;

            // The first moving frame fixes where the flight is measured from: the spawn
            // position, unless the round is already 20 m or more away from it, in which case
            // its current position.
            if (!m_started)
            {
                m_started = true;
                // 400 is 20 squared, so the distance is compared without a square root.
                m_startPos = (transform.position - m_spawnPos).sqrMagnitude >= 400f
                    ? transform.position
                    : m_spawnPos;
            }

            // Decays on its own from whatever the last turn left.
            Thrust01 = Mathf.Max(0f, Thrust01 - (dt / Mathf.Max(SideThrustFadeTime, 0.001f)));

            // Inside the gun and just past it there is no target yet, so the round keeps the
            // straight line the weapon fired.
            float distFromStartSqr = (transform.position - m_startPos).sqrMagnitude;
            if (distFromStartSqr < HomingStartDistance * HomingStartDistance)
            {
                MainThrust01 = 0f;
                // Thrust01 keeps fading here, and ExhaustDirection keeps its last value.
                return;
            }

            Vector3 heading = velocity / speed;

            // Lose track of a target that has been passed, has died, or left the IFF group.
            if (m_target != null)
            {
                bool keep = HomingTargetRegistry.IsStillValid(m_target, m_projectile.Source_IFF);
                // This is wider than the 90 degree search cone. A target is dropped only once the
                // round is well past it.
                if (keep && Vector3.Angle(heading, m_target.position - transform.position) > LoseTargetAngle)
                    keep = false;
                if (!keep)
                    m_target = null;
            }

            if (m_target == null)
            {
                m_retargetTimer -= dt;
                // With RetargetInterval at 0, the timer is at or below zero every frame, so a
                // round without a target searches every frame. The timer is not reset on a hit, so
                // losing a target leads to an immediate search.
                if (m_retargetTimer <= 0f)
                {
                    m_retargetTimer = RetargetInterval;
                    // The first search is made from the HomingStartDistance mark along the
                    // heading; every later one from the round's real position.
                    Vector3 searchOrigin = transform.position;
                    if (!m_searchedFromMuzzle)
                    {
                        m_searchedFromMuzzle = true;
                        // This is the point on the heading at the HomingStartDistance mark, not
                        // the round's real position. At 350 m/s and 90 fps the round moves about
                        // 3.9 m per frame.
                        searchOrigin = m_startPos + heading * HomingStartDistance;
                    }
                    m_target = HomingTargetRegistry.FindBest(
                        searchOrigin, heading, SeekRange, AcquireConeAngle,
                        m_projectile.Source_IFF, AimAtHead, RequireLineOfSight);
                }
            }

            if (m_target == null)
            {
                // No target: a normal bullet.
                MainThrust01 = 0f;
                return;
            }

            // Boost while under control.
            MainThrust01 = 1f;

            // --- Steering ---
            // Where the round is sent: straight at the target.
            Vector3 toTarget = (m_target.position - transform.position).normalized;
            Vector3 newDirection;
            if (InstantTurn)
            {
                // "The moment it finds a target it points at it and keeps pointing at it":
                // full authority, no ramp - a bullet this fast has nothing to be smoothed against.
                newDirection = toTarget;
            }
            else
            {
                // Example: 1800 degrees per second at 90 fps allows at most 20 degrees per frame.
                // A magnitude delta of 0 keeps the direction at unit length.
                float maxTurnRad = TurnRate * Mathf.Deg2Rad * dt;
                newDirection = Vector3.RotateTowards(heading, toTarget, maxTurnRad, 0f);
            }

            // How hard this frame's steering had to work, for the side thrusters: only the
            // direction actually turned counts, so a round already pointed at its target reads 0.
            float thisTurnDeg = Vector3.Angle(heading, newDirection);
            if (thisTurnDeg * Mathf.Deg2Rad < 0.00001f)
                return; // Nothing to do this frame: it is already on the mark.
            // Example: a 10 degree turn in one frame at 90 fps is 900 degrees per second, which is
            // 0.5 of the 1800 full rate.
            float turnRateDeg = thisTurnDeg / Mathf.Max(dt, 0.0001f);
            float turnStrength = Mathf.Clamp01(turnRateDeg / Mathf.Max(SideThrustFullRate, 1f));
            // Kept (never knocked back down) so the fade above handles the decay, and a new
            // turn frame starts from wherever the fade had got to.
            if (turnStrength > Thrust01)
                Thrust01 = turnStrength;

            // Blown out across the round, opposite to its turn (the part along the heading
            // removed, then flipped), recorded for BoosterEffect.
            Vector3 turnVector = newDirection - heading;
            // The part along the heading is removed, so the exhaust points straight across the
            // flight.
            turnVector -= heading * Vector3.Dot(turnVector, heading);
            // When there is no sideways part, for example a turn of exactly 180 degrees, the
            // previous ExhaustDirection is kept.
            if (turnVector.sqrMagnitude > 0.000000000001f)
                ExhaustDirection = -turnVector.normalized;

            // Overwrite the velocity along the new direction, keeping the speed, and the
            // forward axis with it.
            s_velocityField.SetValue(m_projectile, newDirection * speed);
            if (s_forwardField != null)
                s_forwardField.SetValue(m_projectile, newDirection);

            // The rotation follows the new direction, so the object's forward axis matches the
            // flight that BoosterEffect falls back on.
            transform.rotation = Quaternion.LookRotation(newDirection);
        }
    }
}
