/*
 * Stand-in for the engine's immediate-mode GUI and input: each label, button and box drawn
 * becomes a line of text in GUILayout.Lines, controls on one horizontal row share a line, and a
 * style's background texture shows as its colour. A button returns true when the current event
 * is the player's click on its text.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Color
    {
        public static readonly Color white = new Color(1f, 1f, 1f);

        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>
        /// Gives hex such as #FFFFFF, where Unity's Color.ToString gives RGBA with four fractional
        /// components.
        /// </summary>
        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", (int)(r * 255), (int)(g * 255), (int)(b * 255));
        }
    }

    /// <summary>
    /// A one-colour texture: SetPixel changes the pending colour and Apply uploads it.
    /// </summary>
    public class Texture2D
    {
        private Color _pending;

        public Texture2D(int width, int height)
        {
        }

        internal Color uploaded { get; private set; }

        public void SetPixel(int x, int y, Color color)
        {
            _pending = color;
        }

        public void Apply()
        {
            uploaded = _pending;
        }
    }

    public class RectOffset
    {
        public RectOffset(int left, int right, int top, int bottom)
        {
        }
    }

    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleCenter
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public GUIStyleState focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState();
        public GUIStyleState onHover = new GUIStyleState();
        public GUIStyleState onActive = new GUIStyleState();
        public GUIStyleState onFocused = new GUIStyleState();
        public RectOffset padding;
        public RectOffset border;
        public RectOffset margin;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;

        public GUIStyle()
        {
        }

        /// <summary>
        /// Copies the other style's looks; the copy's states can then change on their own.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            normal.background = other.normal.background;
            normal.textColor = other.normal.textColor;
            padding = other.padding;
            border = other.border;
            margin = other.margin;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
        }
    }

    public class GUISkin
    {
        public GUIStyle window = new GUIStyle();
        public GUIStyle box = new GUIStyle();
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin = new GUISkin();
        public static Color color;
        public static Color backgroundColor;
        public static Color contentColor;

        /// <summary>
        /// Empty in this stub, so the window never moves; Unity lets the player drag the window by
        /// this area.
        /// </summary>
        public static void DragWindow(Rect position)
        {
        }
    }

    public class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        /// <summary>
        /// The text of what has been drawn, one line per control or horizontal row; the host
        /// clears it before the pass it wants to show.
        /// </summary>
        public static readonly List<string> Lines = new List<string>();

        private static int _rows;
        private static string _row;

        /// <summary>
        /// The title is not drawn and the rect comes back unchanged, where Unity lays the window
        /// out to fit its contents.
        /// </summary>
        public static Rect Window(int id, Rect rect, GUI.WindowFunction func, string text, GUIStyle style)
        {
            func(id);
            return rect;
        }

        public static void BeginVertical(GUIStyle style = null)
        {
        }

        public static void EndVertical()
        {
        }

        public static void BeginHorizontal(GUIStyle style = null)
        {
            if (_rows++ == 0)
                _row = null;
        }

        public static void EndHorizontal()
        {
            if (--_rows == 0 && _row != null)
                Lines.Add(_row);
        }

        public static Vector2 BeginScrollView(Vector2 position, bool horizontal, bool vertical, params GUILayoutOption[] options)
        {
            return position;
        }

        public static void EndScrollView()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Draw(text, style);
        }

        public static void Box(string text, params GUILayoutOption[] options)
        {
            Draw(text == "" ? "----" : text, null);
        }

        /// <summary>
        /// Fires on a mouse-down whose clicked text matches, while Unity's button fires on release
        /// of the mouse inside its rectangle.
        /// </summary>
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Draw("[" + text + "]", style);
            Event e = Event.current;
            if (e == null || e.type != EventType.MouseDown || e.clicked != text)
                return false;
            e.Use();
            return true;
        }

        private static void Draw(string text, GUIStyle style)
        {
            if (style != null && style.normal.background != null)
                text += "{" + style.normal.background.uploaded + "}";
            if (_rows == 0)
                Lines.Add(text);
            else
                _row = _row == null ? text : _row + "  " + text;
        }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption ExpandWidth(bool expand)
        {
            return new GUILayoutOption();
        }
    }

    public enum EventType
    {
        KeyDown,
        MouseDown,
        Repaint,
        Used
    }

    /// <summary>
    /// The event that OnGUI is handling: a key press, a click on the button whose text is
    /// clicked, or a repaint.
    /// </summary>
    public class Event
    {
        public static Event current;

        public EventType type;
        public KeyCode keyCode;
        public string clicked;

        public void Use()
        {
            type = EventType.Used;
        }
    }

    public enum KeyCode
    {
        None,
        Escape,
        F1,
        F2,
        F3,
        F4,
        F5,
        F6,
        F7,
        F8,
        F9,
        F10,
        F11,
        F12
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible;
    }
}
