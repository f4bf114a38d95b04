// Stand-in for the Unity engine: GUILayout, a plain stacking layout (rows top to bottom, horizontal groups left to right).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        // An open layout group: its area, direction, space used along it and the largest extent across it.
        class Group
        {
            public Rect Area;
            public bool Horizontal;
            public float Used, Across;
        }

        static readonly List<Group> s_Groups = new List<Group>();
        static readonly List<float> s_ContentHeights = new List<float>();   // layout scroll views in call order, last pass
        static int s_ScrollIndex;

        internal static void BeginFrame()
        {
            s_ScrollIndex = 0;
        }

        internal static void BeginBehaviour()
        {
            s_Groups.Clear();
            s_Groups.Add(new Group { Area = new Rect(0, 0, Screen.width, Screen.height) });
        }

        static Group Top => s_Groups[s_Groups.Count - 1];

        // What is left of the current group's area.
        static Rect Remaining()
        {
            Group g = Top;
            Rect a = g.Area;
            return g.Horizontal ? new Rect(a.x + g.Used, a.y, Math.Max(0, a.width - g.Used), a.height)
                : new Rect(a.x, a.y + g.Used, a.width, Math.Max(0, a.height - g.Used));
        }

        static void Advance(Group g, float along, float across)
        {
            g.Used += along;
            g.Across = Math.Max(g.Across, across);
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            s_Groups.Add(new Group { Area = Remaining(), Horizontal = true });
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
            s_Groups.Add(new Group { Area = Remaining() });
        }

        static void End()
        {
            Group c = Top;
            s_Groups.RemoveAt(s_Groups.Count - 1);
            Group p = Top;
            if (c.Horizontal == p.Horizontal)
                Advance(p, c.Used, c.Across);
            else
                Advance(p, c.Across, c.Used);
        }

        public static void EndHorizontal()
        {
            End();
        }

        public static void EndVertical()
        {
            End();
        }

        public static void Space(float pixels)
        {
            Top.Used += pixels;
        }

        // Fills the rest of the current group; the content is clamped to its height in the last pass.
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
        {
            Rect r = Remaining();
            Advance(Top, Top.Horizontal ? r.width : r.height, Top.Horizontal ? r.height : r.width);
            int i = s_ScrollIndex++;
            float content = i < s_ContentHeights.Count ? s_ContentHeights[i] : 0;
            scrollPosition = GUI.BeginScrollView(r, scrollPosition, new Rect(0, 0, r.width, content));
            s_Groups.Add(new Group { Area = new Rect(0, 0, r.width, float.MaxValue) });
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            float used = Top.Used;
            s_Groups.RemoveAt(s_Groups.Count - 1);
            int i = s_ScrollIndex - 1;
            while (s_ContentHeights.Count <= i)
                s_ContentHeights.Add(0);
            s_ContentHeights[i] = used;
            GUI.EndScrollView();
        }

        // Size of the text: ~0.6 * fontSize per character, lines of 1.2 * fontSize, wrapped to the width when wordWrap.
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            float size = style.fontSize > 0 ? style.fontSize : 14;
            Rect a = Remaining();
            float width = (text ?? "").Length * size * 0.6f;
            float lines = 1;
            if (!Top.Horizontal && style.wordWrap && a.width > 0)
                lines = Math.Max(1, (float)Math.Ceiling(width / a.width));
            float height = lines * size * 1.2f;
            Rect r = Top.Horizontal ? new Rect(a.x, a.y, width, height) : new Rect(a.x, a.y, a.width, height);
            Advance(Top, Top.Horizontal ? width : height, Top.Horizontal ? height : a.width);
            GUI.Label(r, text, style);
        }
    }
}
