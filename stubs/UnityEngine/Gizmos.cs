// Stand-in for the Unity engine: Gizmos, editor-only scene drawing; the player draws none of it.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        // Gizmos show only in the editor's scene view, so a player build draws nothing.
        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
