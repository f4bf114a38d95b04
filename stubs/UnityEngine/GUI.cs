// Stand-in for the Unity engine: GUI, the immediate-mode controls, recorded as the screen and answering injected taps.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only StretchToFill is defined here; Unity's ScaleMode also has ScaleAndCrop and ScaleToFit.
    /// </summary>
    public enum ScaleMode
    {
        StretchToFill = 0,
    }

    public static class GUI
    {
        // An open BeginGroup/BeginScrollView: origin of its contents and its clip, both before GUI.matrix.
        struct Clip
        {
            public Vector2 Origin;
            public Rect Area;
        }

        static readonly List<Clip> s_Clips = new List<Clip>();
        static List<GuiRecord> s_Frame = new List<GuiRecord>();
        static GUISkin s_Skin, s_DefaultSkin;
        static Vector2? s_Press;     // GUI point where the current tap was pressed
        static Rect? s_Focus;        // screen rect of the focused text field
        static readonly HashSet<Rect> s_Armed = new HashSet<Rect>(); // controls drawn under the press (Unity's hot control)
        static bool s_Used, s_FocusTaken;

        public static List<GuiRecord> LastFrame = new List<GuiRecord>();
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }

        internal static int CurrentDepth => depth;

        public static GUISkin skin
        {
            get
            {
                if (s_Skin == null)
                    s_Skin = DefaultSkin;
                return s_Skin;
            }
            set { s_Skin = value; }
        }

        static GUISkin DefaultSkin
        {
            get
            {
                if (s_DefaultSkin == null)
                    s_DefaultSkin = new GUISkin { name = "GameSkin" };
                return s_DefaultSkin;
            }
        }

        internal static void BeginFrame()
        {
            s_Frame = new List<GuiRecord>();
            s_Used = s_FocusTaken = false;
            if (Input.GuiPressPoint != null)
                s_Press = Input.GuiPressPoint;
            // Each OnGUI runs once a frame as a Repaint, and controls answer taps within that
            // pass; Unity also calls OnGUI for Layout, mouse and keyboard events.
            Event.current = new Event { type = EventType.Repaint };
            GUILayout.BeginFrame();
        }

        internal static void BeginBehaviour()
        {
            matrix = Matrix4x4.identity;
            color = Color.white;
            enabled = true;
            depth = 0;
            s_Skin = null;
            s_Clips.Clear();
            GUILayout.BeginBehaviour();
        }

        internal static void EndFrame()
        {
            LastFrame = s_Frame;
            if (Input.GuiReleasePoint != null)
            {
                s_Press = null;
                s_Armed.Clear();
                if (!s_FocusTaken)
                    s_Focus = null;
            }
            Event.current = null;
        }

        internal static void Reset()
        {
            LastFrame = new List<GuiRecord>();
            s_Press = null;
            s_Armed.Clear();
            s_Focus = null;
            s_Skin = s_DefaultSkin = null;
            GUIStyle.none = new GUIStyle();
            BeginBehaviour();
        }

        // Group offsets of the innermost open group/scroll view (GUIClip.Unclip in Unity).
        internal static Vector2 Unclip(Vector2 p)
        {
            if (s_Clips.Count == 0)
                return p;
            Vector2 o = s_Clips[s_Clips.Count - 1].Origin;
            return new Vector2(p.x + o.x, p.y + o.y);
        }

        // Screen rect of a control: group/scroll offsets, clipped, then GUI.matrix (bounding box of the corners).
        // Null when a group or scroll view clips it away entirely.
        static Rect? Place(Rect r)
        {
            Vector2 o = Unclip(Vector2.zero);
            r = new Rect(r.x + o.x, r.y + o.y, r.width, r.height);
            if (s_Clips.Count > 0)
            {
                Rect c = s_Clips[s_Clips.Count - 1].Area;
                if (r.x >= c.xMax || r.xMax <= c.x || r.y >= c.yMax || r.yMax <= c.y)
                    return null;
                r = Intersect(r, c);
            }
            Vector3 a = matrix.MultiplyPoint(new Vector3(r.x, r.y, 0));
            Vector3 b = matrix.MultiplyPoint(new Vector3(r.xMax, r.y, 0));
            Vector3 d = matrix.MultiplyPoint(new Vector3(r.x, r.yMax, 0));
            Vector3 e = matrix.MultiplyPoint(new Vector3(r.xMax, r.yMax, 0));
            float x0 = Math.Min(Math.Min(a.x, b.x), Math.Min(d.x, e.x)), x1 = Math.Max(Math.Max(a.x, b.x), Math.Max(d.x, e.x));
            float y0 = Math.Min(Math.Min(a.y, b.y), Math.Min(d.y, e.y)), y1 = Math.Max(Math.Max(a.y, b.y), Math.Max(d.y, e.y));
            return new Rect(x0, y0, x1 - x0, y1 - y0);
        }

        static Rect Intersect(Rect r, Rect c)
        {
            float x0 = Math.Max(r.x, c.x), y0 = Math.Max(r.y, c.y);
            return new Rect(x0, y0, Math.Max(0, Math.Min(r.xMax, c.xMax) - x0), Math.Max(0, Math.Min(r.yMax, c.yMax) - y0));
        }

        static GuiRecord Record(string kind, Rect? screen, string text, Texture image)
        {
            if (screen == null)
                return new GuiRecord();
            var g = new GuiRecord { Kind = kind, Text = text, Texture = image != null ? image.name : null, Rect = screen.Value, Depth = depth };
            s_Frame.Add(g);
            return g;
        }

        // A tap pressed and released inside the screen rect, not yet taken by an earlier control of this pass; the
        // control must have been drawn there when the tap was pressed.
        static bool Click(Rect? screen)
        {
            Vector2? up = Input.GuiReleasePoint;
            if (screen != null && Input.GuiPressPoint != null && screen.Value.Contains(Input.GuiPressPoint.Value))
                s_Armed.Add(screen.Value);
            if (screen == null || !enabled || s_Used || s_Press == null || up == null || !s_Armed.Contains(screen.Value))
                return false;
            if (!screen.Value.Contains(s_Press.Value) || !screen.Value.Contains(up.Value))
                return false;
            s_Used = true;
            return true;
        }

        static bool Button(Rect position, string text, Texture image, GUIStyle style)
        {
            Rect? s = Place(position);
            bool hit = Click(s);
            Record("Button", s, text, image).Hit = hit;
            return hit;
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            // The style argument is ignored here, as with Label and Box, since nothing is rendered
            // and only a record is kept; in Unity the style sets how the control looks.
            return Button(position, text, null, style);
        }

        public static bool Button(Rect position, Texture image, GUIStyle style)
        {
            return Button(position, null, image, style);
        }

        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            Rect? s = Place(position);
            bool hit = Click(s);
            if (hit)
                value = !value;
            GuiRecord g = Record("Toggle", s, content.text, content.image);
            g.Hit = hit;
            g.Value = value ? 1 : 0;
            return value;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            Rect? s = Place(position);
            Vector2? p = Input.GuiReleasePoint ?? Input.GuiHeldPoint ?? Input.GuiPressPoint;
            bool hit = s != null && enabled && !s_Used && p != null && s.Value.width > 0 && s.Value.Contains(p.Value);
            if (hit)
            {
                value = leftValue + (rightValue - leftValue) * Mathf.Clamp01((p.Value.x - s.Value.x) / s.Value.width);
                s_Used = Input.GuiReleasePoint != null;
            }
            GuiRecord g = Record("Slider", s, null, null);
            g.Hit = hit;
            g.Value = value;
            return value;
        }

        static string Field(string kind, Rect position, string text, char? mask)
        {
            Rect? s = Place(position);
            if (Click(s))
            {
                s_Focus = s;
                s_FocusTaken = true;
            }
            bool focused = enabled && s != null && s == s_Focus;
            if (focused)
                text += Input.TakeTypedText();
            string shown = mask == null || text == null ? text : new string(mask.Value, text.Length);
            Record(kind, s, shown, null).Hit = focused;
            return text;
        }

        public static string TextField(Rect position, string text, GUIStyle style)
        {
            return Field("TextField", position, text, null);
        }

        public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style)
        {
            return Field("PasswordField", position, password, maskChar);
        }

        public static void Label(Rect position, string text)
        {
            Record("Label", Place(position), text, null);
        }

        public static void Label(Rect position, Texture image)
        {
            Record("Label", Place(position), null, image);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Record("Label", Place(position), text, null);
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            Record("Label", Place(position), content.text, content.image);
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            Record("Box", Place(position), text, null);
        }

        public static void Box(Rect position, Texture image, GUIStyle style)
        {
            Record("Box", Place(position), null, image);
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            Record("Box", Place(position), content.text, content.image);
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            DrawTexture(position, image, ScaleMode.StretchToFill);
        }

        /// <summary>
        /// scaleMode is ignored and the record holds the whole rect; Unity fits the image inside
        /// the rect according to the mode.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
            if (image == null)
            {
                Debug.LogWarning("null texture passed to GUI.DrawTexture");
                return;
            }
            Record("Texture", Place(position), null, image);
        }

        static void Push(Rect area, Vector2 origin)
        {
            Vector2 o = Unclip(Vector2.zero);
            var c = new Clip { Origin = new Vector2(origin.x + o.x, origin.y + o.y), Area = new Rect(area.x + o.x, area.y + o.y, area.width, area.height) };
            if (s_Clips.Count > 0)
                c.Area = Intersect(c.Area, s_Clips[s_Clips.Count - 1].Area);
            s_Clips.Add(c);
        }

        static void Pop()
        {
            if (s_Clips.Count > 0)
                s_Clips.RemoveAt(s_Clips.Count - 1);
        }

        public static void BeginGroup(Rect position)
        {
            Push(position, new Vector2(position.x, position.y));
        }

        public static void EndGroup()
        {
            Pop();
        }

        // The scroll position is clamped to the content; the contents are drawn at position - scroll - viewRect origin.
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0, Math.Max(viewRect.width - position.width, 0));
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0, Math.Max(viewRect.height - position.height, 0));
            Push(position, new Vector2(position.x - scrollPosition.x - viewRect.x, position.y - scrollPosition.y - viewRect.y));
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            Pop();
        }
    }
}
