// The start: blank placeholder art and the GUI layouts (GUIPositions) that Unity's prefabs would carry.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
    public static class Art
    {
        /// <summary>A blank placeholder texture named after what it stands for.</summary>
        public static Texture2D Texture(string name, int w = 64, int h = 64)
        {
            var t = new Texture2D(w, h);
            t.name = name;
            return t;
        }

        public static AudioClip Clip(string name)
        {
            var c = new AudioClip();
            c.name = name;
            return c;
        }

        /// <summary>Gives every unset list field an empty list, as Unity's serializer does, and every unset art field of a component (textures, clips, fonts, styles, skins) a blank placeholder,
        /// as the prefab's assigned assets would be; arrays of them get the given length.</summary>
        public static void Fill(Component c, int arrayLength = 8)
        {
            for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(c);
                    var ft = f.FieldType;
                    if (ft.IsArray && v == null)
                    {
                        var et = ft.GetElementType();
                        if (Make(et, f.Name) == null) continue;
                        var a = Array.CreateInstance(et, arrayLength);
                        for (int i = 0; i < arrayLength; i++) a.SetValue(Make(et, f.Name + i), i);
                        f.SetValue(c, a);
                    }
                    else if (v == null && ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                        f.SetValue(c, Activator.CreateInstance(ft));
                    else if (v == null || (v is UnityEngine.Object o && !o))
                    {
                        var made = Make(ft, f.Name);
                        if (made != null) f.SetValue(c, made);
                    }
                }
            }
        }

        static object Make(Type t, string name)
        {
            if (t == typeof(Texture) || t == typeof(Texture2D)) return Texture(name);
            if (t == typeof(AudioClip)) return Clip(name);
            if (t == typeof(Font)) { var f = new Font(); f.name = name; return f; }
            if (t == typeof(GUIStyle)) { var s = new GUIStyle(); s.name = name; return s; }
            if (t == typeof(GUISkin)) { var s = new GUISkin(); s.name = name; return s; }
            if (t == typeof(Material)) { var m = new Material(); m.name = name; return m; }
            return null;
        }

        /// <summary>A layout: one GUIPosition per member of the enum that indexes it, named after the member and laid out
        /// plainly in columns, of the kind its name tells (button, label, image, text field).</summary>
        public static GameObject Layout(Type ids, string name)
        {
            var go = Engine.Prefab(name);
            var g = go.AddComponent<GUIPositions>();
            var names = Enum.GetNames(ids);
            g.m_Positions = new GUIPosition[names.Length];
            g.m_NativeResolution = new Vector2(Engine.ScreenWidth, Engine.ScreenHeight);
            g.m_Scale = Vector2.one;
            for (int i = 0; i < names.Length; i++)
            {
                var p = new GUIPosition();
                p.type = Kind(names[i]);
                p.text = p.type == GameUtil.ControlType.TextField || p.type == GameUtil.ControlType.PasswordTextField ? string.Empty : names[i]; // fields start empty
                p.style = string.Empty;
                p.x = 20 + (i / 12) * 330;
                p.y = 20 + (i % 12) * 60;
                p.width = 300;
                p.height = 50;
                p.scaleCentered = false;
                p.Name = names[i];
                g.m_Positions[i] = p;
            }
            return go;
        }

        static GameUtil.ControlType Kind(string n)
        {
            string l = n.ToLowerInvariant();
            if (l.Contains("input") && l.Contains("password")) return GameUtil.ControlType.PasswordTextField;
            if (l.Contains("input")) return GameUtil.ControlType.TextField;
            if (l.StartsWith("label") || l.StartsWith("text") || l.StartsWith("title")) return GameUtil.ControlType.Label;
            if (l.Contains("background") || l.StartsWith("frame") || l.StartsWith("image") || l.StartsWith("icon")) return GameUtil.ControlType.Image;
            return GameUtil.ControlType.Button;
        }
    }
}
