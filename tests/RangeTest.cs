using System;
using HomingRound.Example;
using UnityEngine;
using Xunit;

// The engine stand-in is static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HomingRound.Tests
{
    /// <summary>
    /// Each test builds its own range with the example's host code. The range before it is
    /// switched off, and the clock is moved past the registry's 0.25 s rescan, so the registry
    /// sees only this test's range.
    /// </summary>
    public abstract class RangeTest : IDisposable
    {
        protected const float Reach = FiringRange.MuzzleSpeed * FiringRange.FrameTime; // one frame's flight
        protected static readonly Vector3 Muzzle = new Vector3(0f, 1.2f, 0f);
        protected static readonly Vector3 Ahead = new Vector3(0f, 0f, 1f);

        protected RangeTest()
        {
            Engine.RunFrame(0.3f);
        }

        public void Dispose()
        {
            foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                if (t.parent == null)
                    t.gameObject.SetActive(false);
            }
        }

        protected static GameObject Fire()
        {
            return FiringRange.Fire(Muzzle, Ahead, 0);
        }

        /// <summary>A hostile sosig standing there, and a round fired down the range.</summary>
        protected static GameObject FireWithHostileAt(Vector3 standing)
        {
            FiringRange.SpawnSosig("Hostile", 1, standing);
            return Fire();
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Engine.RunFrame(FiringRange.FrameTime);
        }
    }
}
