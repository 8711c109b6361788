// Stand-in for the Unity engine, which is not on this machine and is not rebuilt here. It holds
// only what the mod calls, with the engine's plain maths, plus a host side (EngineHost and the
// members marked "Host side") that runs frames, passes input and shows what the GUI drew. It
// renders nothing: IMGUI calls are recorded in draw order, and layout only hands back rects of the
// asked size.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Holds only these keys, numbered from zero, unlike Unity's KeyCode, whose values follow key
    /// codes (B is 98 there).
    /// </summary>
    public enum KeyCode
    {
        B,
        Alpha0,
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        Alpha5,
        Alpha6,
        Alpha7,
        Alpha8,
        Alpha9,
        LeftControl,
        RightControl,
        LeftAlt,
        RightAlt,
    }

    public enum EventType
    {
        MouseDown,
        MouseUp,
        MouseDrag,
        ScrollWheel,
        Repaint,
        ContextClick,
        Used,
    }

    public enum TextureFormat { ARGB32 }

    public enum TextureWrapMode { Clamp }

    public enum FilterMode { Bilinear }

    public enum FontStyle { Normal, Bold }

    public enum TextAnchor { UpperLeft, MiddleLeft }

    /// <summary>
    /// Nothing in this stub reads the order: behaviours run in the order they were added, whereas
    /// Unity sorts scripts by this value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrderAttribute : Attribute
    {
        public DefaultExecutionOrderAttribute(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => default;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public float height { get; set; }

        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        }
    }

    public sealed class RectOffset
    {
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;

        public static bool Approximately(float a, float b)
        {
            return Abs(b - a) < Max(1E-06f * Max(Abs(a), Abs(b)), float.Epsilon * 8f);
        }
    }

    public static class Screen
    {
        // Host side: the host may set the screen size.
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Time
    {
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Input
    {
        private static Vector2 s_scrollDelta;

        // Host side: what is held and pressed down in the next frame. Keys pressed down and the
        // scroll last one frame; held keys and buttons stay until the host changes them.
        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> DownKeys = new HashSet<KeyCode>();
        public static readonly HashSet<int> HeldMouseButtons = new HashSet<int>();

        /// <summary>Host side: true when ResetInputAxes was called in the last frame.</summary>
        public static bool AxesWereReset { get; private set; }

        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta
        {
            get => AxesWereReset ? Vector2.zero : s_scrollDelta;
            set => s_scrollDelta = value;
        }

        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);

        public static bool GetKeyDown(KeyCode key) => DownKeys.Contains(key);

        public static bool GetMouseButton(int button) => !AxesWereReset && HeldMouseButtons.Contains(button);

        public static void ResetInputAxes()
        {
            AxesWereReset = true;
        }

        internal static void BeginFrame()
        {
            AxesWereReset = false;
        }

        internal static void EndFrame()
        {
            DownKeys.Clear();
            s_scrollDelta = Vector2.zero;
        }
    }

    public class Object
    {
        /// <summary>
        /// Removes the behaviours at once and calls no OnDestroy, unlike Unity, which delays
        /// destruction until after the current Update loop and then calls OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (Component component in gameObject.Components)
                {
                    EngineHost.Behaviours.Remove(component);
                }
            }
            else if (obj is Component component)
            {
                EngineHost.Behaviours.Remove(component);
            }
            else if (obj is Texture2D)
            {
                EngineHost.LiveTextures--;
            }
        }

        /// <summary>
        /// Does nothing here; in Unity it keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public string name { get; }

        /// <summary>Creates the component and calls its Awake at once, as the engine does.</summary>
        public T AddComponent<T>() where T : Component
        {
            // Only Awake is called here. Unity also calls OnEnable and later Start, which this
            // host never calls, since frames invoke only Update, LateUpdate and OnGUI.
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            Components.Add(component);
            if (component is MonoBehaviour)
            {
                EngineHost.Behaviours.Add(component);
            }

            EngineHost.Invoke(component, "Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public sealed class Texture2D : Object
    {
        private readonly Color[] m_pixels;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.ARGB32, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
            EngineHost.LiveTextures++;
        }

        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }

        public void SetPixel(int x, int y, Color color) => m_pixels[y * width + x] = color;

        /// <summary>
        /// Coordinates outside the texture either throw or read another row here, unlike Unity,
        /// which clamps or repeats them according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => m_pixels[y * width + x];

        /// <summary>
        /// Does nothing here, whereas Unity uploads the pixels to the GPU. GetPixel reads set
        /// pixels at once either way.
        /// </summary>
        public void Apply()
        {
        }
    }

    public sealed class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();

        public string text { get; set; } = "";
    }

    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle()
        {
        }

        /// <summary>The copy gets states of its own, with the same backgrounds and text colours.</summary>
        public GUIStyle(GUIStyle other)
        {
            normal = Copy(other.normal);
            hover = Copy(other.hover);
            active = Copy(other.active);
            focused = Copy(other.focused);
            onNormal = Copy(other.onNormal);
            onHover = Copy(other.onHover);
            onActive = Copy(other.onActive);
            padding = other.padding;
            border = other.border;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
        }

        public static GUIStyle none { get; } = new GUIStyle();

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public RectOffset border { get; set; } = new RectOffset(0, 0, 0, 0);
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }

        private static GUIStyleState Copy(GUIStyleState state)
        {
            return new GUIStyleState { background = state.background, textColor = state.textColor };
        }
    }

    public sealed class GUISettings
    {
        public Color selectionColor { get; set; }
        public Color cursorColor { get; set; }
    }

    public sealed class GUISkin
    {
        public GUIStyle box { get; } = new GUIStyle();
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle button { get; } = new GUIStyle();
        public GUIStyle textField { get; } = new GUIStyle();
        public GUISettings settings { get; } = new GUISettings();
    }

    public sealed class GUILayoutOption
    {
    }

    public sealed class Event
    {
        public Event(EventType type, Vector2 mousePosition)
        {
            this.type = type;
            rawType = type;
            this.mousePosition = mousePosition;
        }

        public static Event current { get; set; }

        public EventType type { get; set; }
        public EventType rawType { get; }
        public Vector2 mousePosition { get; set; }

        public void Use()
        {
            type = EventType.Used;
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static bool enabled { get; set; } = true;

        public static GUISkin skin { get; } = new GUISkin();

        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            return EngineHost.AddWindow(id, clientRect, func, style);
        }

        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            return EngineHost.AddWindow(id, clientRect, func, style);
        }

        public static void BringWindowToFront(int windowID)
        {
        }

        /// <summary>A drag that begins with a MouseDown inside the rect moves the window while it goes on.</summary>
        public static void DragWindow(Rect position)
        {
            Event e = Event.current;
            if (e.type == EventType.MouseDown && position.Contains(e.mousePosition))
            {
                EngineHost.DragWindowId = EngineHost.CurrentWindowId;
                EngineHost.DragLastMouse = GUIUtility.GUIToScreenPoint(e.mousePosition);
                e.Use();
            }
            else if (e.type == EventType.MouseDrag && EngineHost.DragWindowId == EngineHost.CurrentWindowId)
            {
                Vector2 mouse = GUIUtility.GUIToScreenPoint(e.mousePosition);
                EngineHost.MoveWindow(EngineHost.CurrentWindowId, mouse - EngineHost.DragLastMouse);
                EngineHost.DragLastMouse = mouse;
                e.Use();
            }
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style) => EngineHost.Record("Box", content.text);

        public static void Label(Rect position, string text, GUIStyle style) => EngineHost.Record("Label", text);

        public static void DrawTexture(Rect position, Texture2D image) => EngineHost.Record("Texture", "", texture: image);

        /// <summary>
        /// Returns true only when EngineHost.Act named this control's index. Mouse events never
        /// press it, unlike a Unity button, which is pressed by a click inside position.
        /// </summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => EngineHost.Record("Button", content.text).Acted;

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            GuiControl control = EngineHost.Record("Slider", "", value);
            // A value set through Act comes back as given, even outside leftValue to rightValue,
            // where Unity keeps a slider's result within that range.
            return control.Acted ? control.Value : value;
        }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption();

        public static GUILayoutOption Height(float height) => new GUILayoutOption();

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginArea(Rect screenRect, GUIStyle style)
        {
        }

        public static void EndArea()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options)
        {
            // Returns the position unchanged, as no scrolling is simulated; in Unity it returns
            // the position after user scrolling.
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => EngineHost.Record("Label", text);

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => EngineHost.Record("Button", text).Acted;

        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GuiControl control = EngineHost.Record("TextField", text);
            return control.Acted ? control.Text : text;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            GuiControl control = EngineHost.Record("Slider", "", value);
            return control.Acted ? control.Value : value;
        }

        public static int Toolbar(int selected, string[] texts, GUIStyle style, params GUILayoutOption[] options)
        {
            GuiControl control = EngineHost.Record("Toolbar", string.Join(" | ", texts), selected);
            return control.Acted ? (int)control.Value : selected;
        }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => new Rect(0f, 0f, width, height);
    }

    public static class GUIUtility
    {
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) => guiPoint + EngineHost.CurrentWindowOrigin;
    }

    /// <summary>Host side: one GUI control call of the last pass, in draw order.</summary>
    public sealed class GuiControl
    {
        internal GuiControl(string kind, string text, float value, bool enabled, int windowId, Texture2D texture)
        {
            Kind = kind;
            Text = text;
            Value = value;
            Enabled = enabled;
            WindowId = windowId;
            Texture = texture;
        }

        public string Kind { get; }
        public string Text { get; internal set; }
        public float Value { get; internal set; }
        public bool Enabled { get; }
        public int WindowId { get; }
        public Texture2D Texture { get; }
        internal bool Acted { get; set; }
    }

    /// <summary>Host side: a window drawn in the last pass.</summary>
    public sealed class GuiWindow
    {
        internal GuiWindow(int id, Rect rect, GUI.WindowFunction function, GUIStyle style)
        {
            Id = id;
            Rect = rect;
            Function = function;
            Style = style;
        }

        public int Id { get; }
        public Rect Rect { get; }
        public GUIStyle Style { get; }
        internal GUI.WindowFunction Function { get; }
    }

    /// <summary>
    /// Host side: runs frames as the engine does. A frame calls Update, then LateUpdate, then OnGUI
    /// of every live MonoBehaviour. As in the engine, window functions run after OnGUI for a
    /// Repaint, and before it, on the windows of the last pass, for a mouse event.
    /// </summary>
    public static class EngineHost
    {
        internal static readonly List<Component> Behaviours = new List<Component>();
        private static readonly Dictionary<int, Vector2> s_windowMoves = new Dictionary<int, Vector2>();
        private static List<GuiControl> s_controls = new List<GuiControl>();
        private static List<GuiWindow> s_windows = new List<GuiWindow>();
        private static int s_actIndex = -1;
        private static string s_actText;
        private static float s_actValue;

        internal static int CurrentWindowId { get; private set; }
        internal static Vector2 CurrentWindowOrigin { get; private set; }
        internal static int DragWindowId { get; set; }
        internal static Vector2 DragLastMouse { get; set; }

        public static IReadOnlyList<GuiControl> Controls => s_controls;
        public static IReadOnlyList<GuiWindow> Windows => s_windows;

        /// <summary>Textures created and not yet destroyed.</summary>
        public static int LiveTextures { get; internal set; }

        /// <summary>In the next pass, control number index (of the last pass) is clicked, typed or set.</summary>
        public static void Act(int index, string text = null, float value = 0f)
        {
            s_actIndex = index;
            s_actText = text;
            s_actValue = value;
        }

        /// <summary>Runs one frame. Without a GUI event, the frame's event is a Repaint at the mouse.</summary>
        public static void RunFrame(float deltaTime, Event guiEvent = null)
        {
            Time.unscaledDeltaTime = deltaTime;
            Input.BeginFrame();
            CallAll("Update");
            CallAll("LateUpdate");

            Event e = guiEvent ?? new Event(EventType.Repaint, new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
            Event.current = e;
            List<GuiWindow> lastWindows = s_windows;
            s_controls = new List<GuiControl>();
            s_windows = new List<GuiWindow>();
            if (e.rawType != EventType.Repaint)
            {
                RunWindows(lastWindows);
            }

            CallAll("OnGUI");
            if (e.rawType == EventType.Repaint)
            {
                RunWindows(s_windows);
            }

            if (e.rawType == EventType.MouseUp)
            {
                DragWindowId = 0;
            }

            s_actIndex = -1;
            Input.EndFrame();
        }

        internal static void Invoke(object target, string methodName)
        {
            MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(target, null);
        }

        internal static GuiControl Record(string kind, string text, float value = 0f, Texture2D texture = null)
        {
            var control = new GuiControl(kind, text ?? "", value, GUI.enabled, CurrentWindowId, texture);
            if (s_controls.Count == s_actIndex && GUI.enabled)
            {
                control.Acted = true;
                control.Text = s_actText ?? control.Text;
                control.Value = s_actValue;
            }

            s_controls.Add(control);
            return control;
        }

        internal static Rect AddWindow(int id, Rect rect, GUI.WindowFunction function, GUIStyle style)
        {
            if (s_windowMoves.TryGetValue(id, out Vector2 move))
            {
                rect.x += move.x;
                rect.y += move.y;
                s_windowMoves.Remove(id);
            }

            s_windows.Add(new GuiWindow(id, rect, function, style));
            return rect;
        }

        internal static void MoveWindow(int id, Vector2 delta)
        {
            s_windowMoves.TryGetValue(id, out Vector2 move);
            s_windowMoves[id] = move + delta;
        }

        private static void CallAll(string methodName)
        {
            foreach (Component behaviour in Behaviours.ToArray())
            {
                if (Behaviours.Contains(behaviour))
                {
                    Invoke(behaviour, methodName);
                }
            }
        }

        private static void RunWindows(List<GuiWindow> windows)
        {
            Event e = Event.current;
            Vector2 screenMouse = e.mousePosition;
            foreach (GuiWindow window in windows.ToArray())
            {
                // A destroyed behaviour's windows get no more calls.
                if (window.Function.Target is Component owner && !Behaviours.Contains(owner))
                {
                    continue;
                }

                CurrentWindowId = window.Id;
                CurrentWindowOrigin = new Vector2(window.Rect.x, window.Rect.y);
                e.mousePosition = screenMouse - CurrentWindowOrigin;
                window.Function(window.Id);
            }

            e.mousePosition = screenMouse;
            CurrentWindowId = 0;
            CurrentWindowOrigin = Vector2.zero;
        }
    }
}
