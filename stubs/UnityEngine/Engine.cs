// Stand-in for the engine (UnityEngine), not its code: the clock and the frame loop that the
// engine runs. Only the example and the tests call Engine.RunFrame; the game never does.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            time += delta;
            frameCount++;
        }
    }

    public static class Engine
    {
        /// <summary>One frame: the clock moves on, every live behaviour gets its Update, then its
        /// LateUpdate, then the particles move and age.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            Send(behaviours, "Update");
            Send(behaviours, "LateUpdate");
            foreach (ParticleSystem system in Object.FindObjectsOfType<ParticleSystem>())
                system.Simulate(deltaTime);
        }

        private static void Send(MonoBehaviour[] behaviours, string message)
        {
            // Checked again for each one, since an earlier one may have switched it off.
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                    behaviour.Send(message);
            }
        }
    }
}
