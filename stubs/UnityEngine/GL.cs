// Stand-in for the Unity engine: GL, low-level drawing; the stand-in has no screen buffer to draw into.
namespace UnityEngine
{
    public static class GL
    {
        // Nothing is drawn, so there is no buffer to clear.
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }

        // No graphics state is kept, so there is none to reset.
        public static void InvalidateState()
        {
        }
    }
}
