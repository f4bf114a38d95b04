// Stand-in for the Unity engine: Input (touches, the mouse mirroring finger 0, keys) fed by the host one frame at a time.
using System;
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        A = 97,
        C = 99,
        G = 103,
        R = 114,
        S = 115,
        U = 117,
        X = 120,
        Z = 122
    }

    public struct Touch
    {
        public int fingerId;
        public TouchPhase phase;
        public Vector2 position;
        public Vector2 deltaPosition;
        public int tapCount;
    }

    public static class Input
    {
        // What one frame holds: the touches, a key pressed in it, text typed in it.
        class Frame
        {
            public readonly List<Touch> touches = new List<Touch>();
            public KeyCode key;
            public string text;
        }

        const int GestureSteps = 8;

        static readonly Queue<Frame> queue = new Queue<Frame>();
        static Frame current = new Frame();
        static Vector2 mouse;
        static string typed;

        // Host-facing: true while injected frames wait to be played.
        public static bool HasPendingInput { get { return queue.Count > 0; } }

        // Host-facing: x, y are GUI coordinates (top-left origin). Three frames: Began, Stationary, then Ended at the same point.
        public static void InjectTap(float x, float y)
        {
            Gesture(1, t => new[] { new Vector2(x, y) });
        }

        // Began at the start, Moved in even steps, Ended at the end.
        public static void InjectDrag(float x1, float y1, float x2, float y2)
        {
            Gesture(GestureSteps, t => new[] { new Vector2(x1 + (x2 - x1) * t, y1 + (y2 - y1) * t) });
        }

        // Two fingers on a horizontal line through the centre, moving from startDist apart to endDist apart.
        public static void InjectPinch(float centerX, float centerY, float startDist, float endDist)
        {
            Gesture(GestureSteps, t =>
            {
                float h = (startDist + (endDist - startDist) * t) / 2f;
                return new[] { new Vector2(centerX - h, centerY), new Vector2(centerX + h, centerY) };
            });
        }

        // Two fingers dist apart turning about the centre by degrees (clockwise on screen for positive degrees).
        public static void InjectRotate(float centerX, float centerY, float dist, float degrees)
        {
            Gesture(GestureSteps, t =>
            {
                float a = degrees * t * Mathf.Deg2Rad;
                Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * (dist / 2f);
                return new[] { new Vector2(centerX, centerY) - d, new Vector2(centerX, centerY) + d };
            });
        }

        // One frame in which the key goes down (GetKeyDown and GetKey true).
        public static void InjectKey(KeyCode key)
        {
            queue.Enqueue(new Frame { key = key });
        }

        // One frame in which the text is typed (a focused text field takes it).
        public static void InjectText(string text)
        {
            queue.Enqueue(new Frame { text = text });
        }

        // Finger points (GUI coordinates) at t = 0..1: Began at t = 0, Moved at t = i/steps for i = 1..steps,
        // Ended where the fingers last were; steps 0 gives a tap (Began, Ended).
        static void Gesture(int steps, Func<float, Vector2[]> at)
        {
            Vector2[] last = null;
            for (int i = 0; i <= steps + 1; i++)
            {
                bool ended = i == steps + 1;
                Vector2[] points = at(steps == 0 ? 0f : Math.Min(i, steps) / (float)steps);
                Frame f = new Frame();
                for (int k = 0; k < points.Length; k++)
                {
                    Vector2 p = new Vector2(points[k].x, Engine.ScreenHeight - points[k].y);
                    Vector2 delta = i == 0 || ended ? Vector2.zero : p - last[k];
                    TouchPhase phase = i == 0 ? TouchPhase.Began
                        : (ended ? TouchPhase.Ended : (delta == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved));
                    f.touches.Add(new Touch { fingerId = k, phase = phase, position = p, deltaPosition = delta, tapCount = 1 });
                    points[k] = p;
                }
                last = points;
                queue.Enqueue(f);
            }
        }

        // Engine: called first in every frame; plays the next injected frame, or none.
        internal static void BeginFrame()
        {
            current = queue.Count > 0 ? queue.Dequeue() : new Frame();
            typed = current.text;
            Touch t;
            if (Finger0(out t))
            {
                mouse = t.position;
            }
        }

        internal static void Reset()
        {
            queue.Clear();
            current = new Frame();
            mouse = Vector2.zero;
            typed = null;
        }

        static bool Finger0(out Touch touch)
        {
            foreach (Touch t in current.touches)
            {
                if (t.fingerId == 0)
                {
                    touch = t;
                    return true;
                }
            }
            touch = new Touch();
            return false;
        }

        static Vector2? Finger0Gui(Func<TouchPhase, bool> when)
        {
            Touch t;
            if (Finger0(out t) && when(t.phase))
            {
                return new Vector2(t.position.x, Engine.ScreenHeight - t.position.y);
            }
            return null;
        }

        // For the GUI, in GUI coordinates: where the pointer went down, came up, or is held in this frame.
        internal static Vector2? GuiPressPoint { get { return Finger0Gui(p => p == TouchPhase.Began); } }
        internal static Vector2? GuiReleasePoint { get { return Finger0Gui(p => p == TouchPhase.Ended); } }
        internal static Vector2? GuiHeldPoint { get { return Finger0Gui(p => p != TouchPhase.Ended && p != TouchPhase.Canceled); } }

        // The text typed in this frame, handed out once.
        internal static string TakeTypedText()
        {
            string s = typed;
            typed = null;
            return s;
        }

        public static Touch[] touches { get { return current.touches.ToArray(); } }
        public static int touchCount { get { return current.touches.Count; } }

        public static Touch GetTouch(int index)
        {
            return current.touches[index];
        }

        // Unity screen coordinates of finger 0 (kept after it lifts), as Unity reports the mouse on phones.
        public static Vector3 mousePosition { get { return new Vector3(mouse.x, mouse.y, 0f); } }

        public static bool GetMouseButtonDown(int button)
        {
            Touch t;
            return button == 0 && Finger0(out t) && t.phase == TouchPhase.Began;
        }

        public static bool GetMouseButton(int button)
        {
            Touch t;
            return button == 0 && Finger0(out t) && t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return key != KeyCode.None && current.key == key;
        }

        public static bool GetKey(KeyCode key)
        {
            return GetKeyDown(key);
        }

        // "Mouse X"/"Mouse Y": finger 0's movement times Unity's default mouse sensitivity 0.1; other axes rest at 0.
        public static float GetAxis(string axisName)
        {
            Touch t;
            if (!Finger0(out t))
            {
                return 0f;
            }
            return axisName == "Mouse X" ? t.deltaPosition.x * 0.1f : (axisName == "Mouse Y" ? t.deltaPosition.y * 0.1f : 0f);
        }

        // The phone lies still.
        public static Vector3 acceleration { get { return Vector3.zero; } }
    }
}
