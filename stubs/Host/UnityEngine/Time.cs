// Stand-in for UnityEngine.Time: a clock the start program moves forward one frame at a time.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => deltaTime;
        public static float time { get; private set; }
        public static float unscaledTime => time;
        public static float realtimeSinceStartup => time;
        public static void Advance(float dt) { deltaTime = dt; time += dt; }
    }
}
