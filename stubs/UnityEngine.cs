/*
 * Stand-in for the Unity engine: only the members that the plugin, the game's stand-in and the
 * stand-in mods call. GUILayout is a text stand-in, not a renderer: on a Repaint event each thing it
 * draws becomes one line of Drawn, and the controls that take input are numbered in drawing order,
 * so that the game's stand-in can act on control N through the event it hands in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public static readonly Vector2 zero = new Vector2(0f, 0f);

        public Vector2(float x, float y)
        {
            this.x = x; this.y = y;
        }
    }

    public enum KeyCode
    {
        None, Escape,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum EventType { MouseUp, MouseDrag, KeyDown, Repaint, Layout, Used }

    public class Event
    {
        public static Event current;
        public EventType type;
        public KeyCode keyCode;
        public Vector2 delta;
        // Stand-in only: the numbered control this event acts on, the text or value it gives, and
        // how many controls have been drawn during it so far.
        public int control = -1;
        public string input;
        internal int drawn;

        public void Use()
        {
            type = EventType.Used;
        }
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static bool visible;
        public static CursorLockMode lockState;
    }

    public static class Screen
    {
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        public static int Clamp(int value, int min, int max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }
    }

    public class Texture2D
    {
        public static readonly Texture2D whiteTexture = new Texture2D();
    }

    public class MonoBehaviour
    {
    }

    public class GUILayoutOption
    {
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static int depth;
        public static Color color = new Color(1f, 1f, 1f, 1f);
        // The window being drawn, which DragWindow moves.
        internal static Rect window;

        public static void DragWindow(Rect position)
        {
            Event e = Event.current;
            if (e.type != EventType.MouseDrag) return;
            window.x += e.delta.x;
            window.y += e.delta.y;
            e.Use();
        }
    }

    public static class GUILayout
    {
        // Lines drawn on Repaint events; the game's stand-in clears and prints them.
        public static readonly List<string> Drawn = new List<string>();

        private static void Draw(string line)
        {
            if (Event.current.type == EventType.Repaint) Drawn.Add(line);
        }

        // Numbers the next control, draws it and tells whether the current event acts on it.
        private static bool Control(string line)
        {
            Event e = Event.current;
            int n = e.drawn++;
            Draw("  [" + n + "] " + line);
            return e.control == n;
        }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            Draw("== " + text + " ==  at " + screenRect.x.ToString(CultureInfo.InvariantCulture) +
                ", " + screenRect.y.ToString(CultureInfo.InvariantCulture));
            GUI.window = screenRect;
            func(id);
            return GUI.window;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(string style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void EndScrollView() { }
        public static void Space(float pixels) { }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            return scrollPosition;
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return Control("button: " + text);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return Control((value ? "[x] " : "[ ] ") + text) ? !value : value;
        }

        public static bool Toggle(bool value, string text, string style, params GUILayoutOption[] options)
        {
            return Toggle(value, text, options);
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            // A click alone leaves the text as it is.
            string given = Control("text: " + text) ? Event.current.input : null;
            return given ?? text;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            if (!Control("slider: " + value.ToString(CultureInfo.InvariantCulture) + "  (" +
                leftValue.ToString(CultureInfo.InvariantCulture) + " to " +
                rightValue.ToString(CultureInfo.InvariantCulture) + ")") || Event.current.input == null) return value;
            return Mathf.Clamp(float.Parse(Event.current.input, CultureInfo.InvariantCulture), leftValue, rightValue);
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            Draw("  " + text);
        }

        public static void Box(Texture2D image, params GUILayoutOption[] options)
        {
            Draw("  swatch " + GUI.color);
        }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption();
        }
    }
}
