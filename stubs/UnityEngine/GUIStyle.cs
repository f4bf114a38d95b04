// Stand-in for the Unity engine: GUIStyle, GUIStyleState, RectOffset, TextAnchor and FontStyle (style data only, no rendering).
namespace UnityEngine
{
    /// <summary>
    /// Style data for GUI controls with no rendering: the GUIStyle copy constructor gives the copy
    /// its own GUIStyleState and RectOffset, and a string converts to a style through
    /// GUI.skin.GetStyle.
    /// </summary>
    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    public enum FontStyle
    {
        Normal, Bold, Italic, BoldAndItalic
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public static GUIStyle none { get; internal set; } = new GUIStyle();

        public string name = "";
        public GUIStyleState normal = new GUIStyleState();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public float fixedWidth { get; set; }
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            fixedWidth = other.fixedWidth;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
        }

        public static implicit operator GUIStyle(string str)
        {
            return GUI.skin.GetStyle(str);
        }
    }
}
