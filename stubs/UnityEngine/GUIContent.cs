// Stand-in for the Unity engine: GUIContent, the text and image of a control.
namespace UnityEngine
{
    public class GUIContent
    {
        public static GUIContent none = new GUIContent();

        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
    }
}
