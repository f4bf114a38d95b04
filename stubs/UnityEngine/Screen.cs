// Stand-in for the Unity engine: Screen, the size of the phone's screen the host plays.
using UnityEngine.Hosting;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return Engine.ScreenWidth; } }
        public static int height { get { return Engine.ScreenHeight; } }
    }
}
