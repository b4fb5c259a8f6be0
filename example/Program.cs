using System;
using FistVR;
using UnityEngine;

namespace HomingRound.Example
{
    /// <summary>
    /// The host's part, done the way the game and the engine would do it: a small range with a
    /// hostile and a friendly sosig, one round fired down it, and the engine's frames run at 90 a
    /// second until the round reaches its target or a second has passed.
    /// </summary>
    public static class FiringRange
    {
        public const float FrameTime = 1f / 90f;
        public const float MuzzleSpeed = 350f;

        /// <summary>A sosig standing at position, with a head link and a torso link.</summary>
        public static Sosig SpawnSosig(string name, int iff, Vector3 position)
        {
            Sosig sosig = new GameObject(name).AddComponent<Sosig>();
            sosig.transform.position = position;
            sosig.IFF = iff;
            AddLink(sosig, SosigLink.Part.Head, new Vector3(0f, 1.6f, 0f));
            AddLink(sosig, SosigLink.Part.Torso, new Vector3(0f, 1.2f, 0f));
            return sosig;
        }

        private static void AddLink(Sosig sosig, SosigLink.Part part, Vector3 offset)
        {
            SosigLink link = new GameObject(sosig.gameObject.name + " " + part).AddComponent<SosigLink>();
            // Placed at its offset, then parented without moving, so the offset is kept.
            link.transform.position = offset;
            link.transform.SetParent(sosig.transform, false);
            link.S = sosig;
            link.BodyPart = part;
            sosig.Links.Add(link);
        }

        /// <summary>As the game's gun fires: the round is placed at the muzzle first, then gets
        /// its projectile, the homing and the plumes, each with its defaults.</summary>
        public static GameObject Fire(Vector3 muzzle, Vector3 barrel, int sourceIFF)
        {
            GameObject round = new GameObject("Round");
            round.transform.position = muzzle;
            round.transform.rotation = Quaternion.LookRotation(barrel);
            BallisticProjectile projectile = round.AddComponent<BallisticProjectile>();
            projectile.m_velocity = barrel.normalized * MuzzleSpeed;
            projectile.m_forward = barrel.normalized;
            projectile.Source_IFF = sourceIFF;
            round.AddComponent<HomingProjectile>();
            round.AddComponent<BoosterEffect>();
            return round;
        }

        /// <summary>The round's particle system of that name: MainExhaust or TurnExhaust.</summary>
        public static ParticleSystem Plume(GameObject round, string name)
        {
            foreach (ParticleSystem system in UnityEngine.Object.FindObjectsOfType<ParticleSystem>())
            {
                if (system.gameObject.name == name && system.transform.root == round.transform)
                    return system;
            }
            return null;
        }

        private static void Main()
        {
            SpawnSosig("Hostile", 1, new Vector3(3f, 0f, 40f));
            // Nearer the line of fire, but on the round's own side.
            SpawnSosig("Friendly", 0, new Vector3(0.5f, 0f, 20f));
            GameObject round = Fire(new Vector3(0f, 1.2f, 0f), new Vector3(0f, 0f, 1f), 0);

            HomingProjectile homing = round.GetComponent<HomingProjectile>();
            ParticleSystem mainExhaust = Plume(round, "MainExhaust");
            ParticleSystem turnExhaust = Plume(round, "TurnExhaust");
            Light light = mainExhaust.GetComponent<Light>();
            AudioSource sound = mainExhaust.GetComponent<AudioSource>();

            string homedOn = "nothing";
            float reach = MuzzleSpeed * FrameTime;
            float distance = float.PositiveInfinity;
            while (Time.time < 1f && distance > reach)
            {
                Engine.RunFrame(FrameTime);
                Transform target = homing.CurrentTarget;
                if (target != null)
                {
                    homedOn = target.gameObject.name;
                    distance = (target.position - round.transform.position).magnitude;
                }
                Console.WriteLine(
                    "t={0:F3}s pos={1} speed={2:F1} target={3} main={4:F2} side={5:F2} puffs rear={6} side={7} light={8} {9:F2} sound={10} {11:F3}",
                    Time.time, round.transform.position, homing.Velocity.magnitude,
                    target != null ? target.gameObject.name : "-", homing.MainThrust01, homing.Thrust01,
                    mainExhaust.particleCount, turnExhaust.particleCount,
                    light.enabled ? "on" : "off", light.intensity, sound.isPlaying ? "on" : "off", sound.volume);
            }
            Console.WriteLine("Homed on {0}; ended at {1}, {2:F2} m from it.", homedOn, round.transform.position, distance);
        }
    }
}
