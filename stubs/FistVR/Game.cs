// Stand-in for the game (FistVR), not its code: the few game types HomingRound reads, written
// from its callers, so the project's code runs without the game.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    /// <summary>A fired bullet: a straight flight at m_velocity, with no gravity, drag or hits.</summary>
    public class BallisticProjectile : MonoBehaviour
    {
        public Vector3 m_velocity;
        public Vector3 m_forward;
        public int Source_IFF;

        private void Update()
        {
            transform.position += m_velocity * Time.deltaTime;
        }
    }

    /// <summary>A walking enemy (or friend), made of links.</summary>
    public class Sosig : MonoBehaviour
    {
        public enum SosigBodyState
        {
            Standing,
            Stunned,
            Fallen,
            Dead,
        }

        public List<SosigLink> Links = new List<SosigLink>();
        public SosigBodyState BodyState;
        public int IFF;

        public int GetIFF()
        {
            return IFF;
        }
    }

    /// <summary>One body part of a sosig.</summary>
    public class SosigLink : MonoBehaviour
    {
        public enum Part
        {
            Head,
            Torso,
        }

        public Sosig S;
        public Part BodyPart;
    }

    /// <summary>A turret. m_state is read by name.</summary>
    public class AutoMeater : MonoBehaviour
    {
        public enum MeaterState
        {
            Idle,
            Searching,
            Shooting,
            Broken,
            Dead,
        }

        public MeaterState m_state;
        public Transform TerminalHitZone;
    }

    /// <summary>Anything the player can pick up.</summary>
    public class FVRPhysicalObject : MonoBehaviour
    {
    }
}
