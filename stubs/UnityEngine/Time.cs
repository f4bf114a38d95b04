// Stand-in for the Unity engine: Time, driven by the fixed frame time of the loop (not the wall clock).
using UnityEngine.Hosting;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get { return Engine.inFixed ? fixedDeltaTime : Engine.FrameTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get { return (float)Engine.time; } }
        public static float realtimeSinceStartup { get { return (float)Engine.time; } }
        public static float timeSinceLevelLoad { get { return (float)(Engine.time - Engine.levelLoadTime); } }
        public static int frameCount { get { return Engine.frameCount; } }
    }
}
