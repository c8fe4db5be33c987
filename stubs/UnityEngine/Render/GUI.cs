// Stand-in for the legacy GUI: GUIElement, GUITexture, GUIText, GUI, GUIStyle, GUIStyleState, GUISkin, GUISettings (Unity engine, absent here).
using System;

namespace UnityEngine
{
    // Legacy screen-space element placed by its transform: position x/y are viewport fractions, scale x/y fractions of the screen.
    public abstract class GUIElement : Behaviour
    {
        public bool HitTest(Vector3 screenPosition) { return GetScreenRect().Contains(new Vector2(screenPosition.x, screenPosition.y)); }

        public Rect GetScreenRect() { return ScreenRect(new Rect(0f, 0f, Screen.width, Screen.height)); }

        internal abstract Rect ScreenRect(Rect screen);
    }

    // Draws nothing; its screen rect is computed as Unity's: the scaled box centred on the position, plus pixelInset.
    public sealed class GUITexture : GUIElement
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Color m_Color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        [SerializeField] private Rect m_PixelInset;
        [SerializeField] private RectOffset m_Border = new RectOffset();

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public Rect pixelInset { get { return m_PixelInset; } set { m_PixelInset = value; } }
        public RectOffset border { get { return m_Border; } set { m_Border = value; } }

        internal override Rect ScreenRect(Rect screen)
        {
            Vector3 p = transform.position, s = transform.lossyScale;
            float x1 = screen.x + (p.x - s.x * 0.5f) * screen.width + m_PixelInset.x;
            float y1 = screen.y + (p.y - s.y * 0.5f) * screen.height + m_PixelInset.y;
            float x2 = screen.x + (p.x + s.x * 0.5f) * screen.width + m_PixelInset.x + m_PixelInset.width;
            float y2 = screen.y + (p.y + s.y * 0.5f) * screen.height + m_PixelInset.y + m_PixelInset.height;
            return Rect.MinMaxRect(Mathf.Min(x1, x2), Mathf.Min(y1, y2), Mathf.Max(x1, x2), Mathf.Max(y1, y2));
        }
    }

    // Draws nothing. Font metrics are absent: the screen rect hangs down-right from the anchor point (upper left),
    // each character taken as half the font size wide and each line as one font size high (size 0 = 16).
    public sealed class GUIText : GUIElement
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private Vector2 m_PixelOffset;
        [SerializeField] private int m_FontSize;
        [SerializeField] private Color m_Color = Color.white;

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Vector2 pixelOffset { get { return m_PixelOffset; } set { m_PixelOffset = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }

        internal override Rect ScreenRect(Rect screen)
        {
            Vector3 p = transform.position;
            float size = m_FontSize > 0 ? m_FontSize : 16f;
            string[] lines = m_Text.Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            float w = longest * size * 0.5f, h = lines.Length * size;
            float x = screen.x + p.x * screen.width + m_PixelOffset.x;
            float top = screen.y + p.y * screen.height + m_PixelOffset.y;
            return new Rect(x, top - h, w, h);
        }
    }

    [Serializable]
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    [Serializable]
    public class GUIStyle
    {
        [SerializeField] private GUIStyleState m_Normal = new GUIStyleState();
        [SerializeField] private int m_FontSize;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            m_Normal = new GUIStyleState { textColor = other.m_Normal.textColor };
            m_FontSize = other.m_FontSize;
        }

        public GUIStyleState normal { get { return m_Normal; } set { m_Normal = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
    }

    public sealed class GUISettings
    {
        public Color cursorColor { get; set; } = Color.white;
    }

    public sealed class GUISkin : ScriptableObject
    {
        private readonly GUISettings m_Settings = new GUISettings();
        public GUISettings settings { get { return m_Settings; } }
    }

    // Immediate-mode GUI: the engine calls OnGUI once a frame, after LateUpdate; nothing is drawn. A finger or the mouse let
    // go in the frame is a click (GUI coordinates, y down from the top): the first enabled Button or TextField drawn under it
    // takes it, as Unity's hot control does. The TextField clicked last has the keyboard: it takes the frame's typed text
    // (Input.inputString, '\b' deleting a character) until a click lands elsewhere.
    public static class GUI
    {
        private static GUISkin s_Skin;
        private static Vector2? s_Click;
        private static Rect? s_Focus;
        static GUI() { Engine.OnReset += () => { s_Skin = null; color = Color.white; s_Click = null; s_Focus = null; }; }

        public static Color color { get; set; } = Color.white;

        public static GUISkin skin
        {
            get { if (s_Skin == null) s_Skin = ScriptableObject.CreateInstance<GUISkin>(); return s_Skin; }
            set { s_Skin = value; }
        }

        internal static void BeginFrame()
        {
            s_Click = null;
            Vector2 p = Input.mousePosition;
            bool up = Input.GetMouseButtonUp(0);
            foreach (Touch t in Input.touches)
                if (t.phase == TouchPhase.Ended) { p = t.position; up = true; break; }
            if (!up) return;
            s_Click = new Vector2(p.x, Screen.height - p.y);
            s_Focus = null;
        }

        // Takes the frame's click if it lands in position
        private static bool Clicked(Rect position)
        {
            if (s_Click == null || !position.Contains(s_Click.Value)) return false;
            s_Click = null;
            return true;
        }

        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, Texture image, GUIStyle style) { }
        public static bool Button(Rect position, string text, GUIStyle style) { return Clicked(position); }

        public static string TextField(Rect position, string text, GUIStyle style)
        {
            if (Clicked(position)) s_Focus = position;
            if (!s_Focus.Equals(position)) return text;
            foreach (char c in Input.inputString)
                text = c == '\b' ? text.Substring(0, Math.Max(0, text.Length - 1)) : text + c;
            return text;
        }
    }
}
