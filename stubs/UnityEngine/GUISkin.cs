// Stand-in for the Unity engine: GUISkin, a named set of GUIStyles.
using System;

namespace UnityEngine
{
    public class GUISkin : Object
    {
        public GUIStyle button = new GUIStyle { name = "button" };
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle[] customStyles = new GUIStyle[0];

        // By name, ignoring case, over the named styles and customStyles; an unknown name gets a default style of
        // that name, kept in customStyles so later look-ups return the same one.
        public GUIStyle GetStyle(string styleName)
        {
            foreach (GUIStyle s in new[] { button, label, box })
                if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
                    return s;
            foreach (GUIStyle s in customStyles)
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
                    return s;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            var style = new GUIStyle { name = styleName };
            Array.Resize(ref customStyles, customStyles.Length + 1);
            customStyles[customStyles.Length - 1] = style;
            return style;
        }
    }
}
