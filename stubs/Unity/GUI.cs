// Stand-in for the Unity engine: the immediate-mode GUI. Nothing is rendered; the texts drawn in
// the last repaint are kept with their rects so the host can print the screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, Repaint = 7, ScrollWheel = 6, Used = 12 }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type;
        public int button;
        public Vector2 mousePosition;
        public Vector2 delta;
        public Event(EventType type) { this.type = type; }
        public void Use() { type = EventType.Used; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset border = new RectOffset(0, 0, 0, 0);
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public RectOffset margin = new RectOffset(0, 0, 0, 0);
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public bool richText;
        public TextClipping clipping;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            border = other.border; padding = other.padding; margin = other.margin;
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping;
        }

        float Size => fontSize > 0 ? fontSize : 13;
        // A plain font: each character is about 0.55 of the size wide, each line 1.2 of it tall.
        public Vector2 CalcSize(GUIContent c) => new Vector2((c.text ?? "").Length * Size * 0.55f, Size * 1.2f);
        public float CalcHeight(GUIContent c, float width)
        {
            float w = CalcSize(c).x;
            return Mathf.Max(1, Mathf.CeilToInt(w / Mathf.Max(1f, width))) * Size * 1.2f;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle { fontSize = 13 };
    }

    public static class GUI
    {
        /// <summary>What a label says and where, as drawn in the last repaint.</summary>
        public sealed class Drawn
        {
            public Rect Rect;
            public string Text;
            public override string ToString() => Rect + " " + Text;
        }

        internal static readonly List<Drawn> drawn = new List<Drawn>();
        public static IReadOnlyList<Drawn> Screen => drawn;

        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        public static GUISkin skin { get; set; } = new GUISkin();

        static void Keep(Rect r, string text)
        {
            if (Event.current != null && Event.current.type == EventType.Repaint && !string.IsNullOrEmpty(text) && color.a > 0.05f)
                drawn.Add(new Drawn { Rect = r, Text = text });
        }

        /// <summary>
        /// Only the text and rect are kept and the style is ignored, whereas Unity lays the text
        /// out using the style's alignment, padding and clipping.
        /// </summary>
        public static void Label(Rect r, string text, GUIStyle style) { Keep(r, text); }
        public static void Box(Rect r, string text, GUIStyle style) { Keep(r, text); }
        public static void DrawTexture(Rect r, Texture image) { }
        public static void DrawTexture(Rect r, Texture image, ScaleMode mode, bool alphaBlend) { }
        public static void DrawTextureWithTexCoords(Rect r, Texture image, Rect texCoords) { }
    }
}
