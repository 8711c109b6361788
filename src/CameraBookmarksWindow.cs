/*
 * Keeps a list of named camera pose slots for the UI camera, lets the player save, fly to and tour
 * them by hotkey or through an IMGUI window, and stores them as line-based text profiles on disk.
 * Create builds one persistent component. Update reads the hotkeys and advances any flight by
 * writing an interpolated pose into the resolved UiCameraState each frame. OnGUI draws the main
 * window, a small column of numbered Go buttons and a style overlay. Flights, tours and window
 * visibility share m_slots and flags such as m_isMoving, m_isTourRunning and
 * m_restoreWindowAfterFlight, and saving, clearing, adding or removing a slot each rewrite the
 * current profile file at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using Mafi;
using Mafi.Core.UiState;

namespace MyFirstMod;

/// <summary>
/// Camera shortcut tools for the Captain of Industry camera system.
///
/// Keys:
/// - Ctrl+B: toggle window
/// - Ctrl+1..0: save current pose to slot 1..10
/// - Alt+1..0: move to slot 1..10
/// </summary>
[DefaultExecutionOrder(-32000)]
public sealed class CameraBookmarksWindow : MonoBehaviour
{
    /// <summary>
    /// InitSlots builds exactly this many slots from s_defaultNames, so that array must hold at
    /// least this many entries.
    /// </summary>
    private const int DefaultSlotCount = 5;
    /// <summary>
    /// Caps both the Add button and the slot indices accepted from a profile file, so a file line
    /// with index 50 or more is skipped.
    /// </summary>
    private const int MaxSlotCount = 50;
    /// <summary>
    /// IMGUI tells windows apart by id, so the main and mini window ids must differ from each
    /// other.
    /// </summary>
    private const int WindowId = 438231;
    private const int MiniWindowId = 438232;
    /// <summary>
    /// A flight time of zero still animates over this many seconds, because StartCameraMove swaps a
    /// zero setting for this value.
    /// </summary>
    private const float InstantFlightSeconds = 0.1f;
    private const float MaxFlightSeconds = 60f;
    /// <summary>
    /// The flight slider snaps to multiples of this step, so 7.13 s becomes 7.25 s.
    /// </summary>
    private const float FlightDurationStepSeconds = 0.25f;
    private const float MiniWindowWidth = 96f;
    private const float MiniWindowMinHeight = 128f;
    private const float MiniWindowHeaderHeight = 24f;
    /// <summary>
    /// Height the mini window needs besides its slot rows: header, padding and margins.
    /// UpdateMiniWindowSize adds one MiniSlotRowHeight per slot to it.
    /// </summary>
    private const float MiniWindowBaseHeight = 58f;
    private const float MiniSlotRowHeight = 34f;
    /// <summary>
    /// Bounds used by the resize handle and by ClampMainWindowToScreen, which also lowers the
    /// maximums to the screen size.
    /// </summary>
    private const float MinWindowWidth = 560f;
    private const float MinWindowHeight = 420f;
    private const float MaxWindowWidth = 1100f;
    private const float MaxWindowHeight = 900f;
    private const float DefaultWindowOpacity = 0.97f;
    private const float DefaultCornerRadius = 6f;

    /// <summary>
    /// Quick-key order decides the slot: Alpha1 is slot index 0 and Alpha0 is index 9, so only the
    /// first ten slots get hotkeys.
    /// </summary>
    private static readonly KeyCode[] s_quickSlotKeys =
    {
        KeyCode.Alpha1,
        KeyCode.Alpha2,
        KeyCode.Alpha3,
        KeyCode.Alpha4,
        KeyCode.Alpha5,
        KeyCode.Alpha6,
        KeyCode.Alpha7,
        KeyCode.Alpha8,
        KeyCode.Alpha9,
        KeyCode.Alpha0,
    };
    /// <summary>
    /// Names of the default slots, taken in order by InitSlots and used again whenever a profile is
    /// loaded.
    /// </summary>
    private static readonly string[] s_defaultNames =
    {
        "Mine",
        "Base",
        "Oil",
        "Shipyard",
        "Slot 5",
    };
    /// <summary>
    /// The toolbar index picked from these labels is stored in m_easingMode, and ApplyEasing reads
    /// it as 0 linear, 2 cosine, anything else smoothstep.
    /// </summary>
    private static readonly string[] s_easingLabels = { "Linear", "Smooth", "Cinematic" };
    /// <summary>
    /// Indexed by m_themeVariantIndex, like the outer arrays of both palettes below, so all three
    /// must keep the same length and order.
    /// </summary>
    private static readonly string[] s_themeVariantLabels = { "Orange", "Green", "Blue", "Steel", "Red" };
    /// <summary>
    /// Each inner array holds, in order, the window surface, the panel surface and the accent
    /// colour that EnsureStyles reads as entries 0, 1 and 2.
    /// </summary>
    private static readonly Color[][] s_darkThemeVariants =
    {
        new[] // Orange / COI dark metal
        {
            new Color(0.07f, 0.09f, 0.09f, 1.000f),
            new Color(0.13f, 0.17f, 0.17f, 1.000f),
            new Color(0.88f, 0.48f, 0.22f, 1.000f),
        },
        new[] // Green terminal
        {
            new Color(0.06f, 0.10f, 0.08f, 1.000f),
            new Color(0.12f, 0.18f, 0.15f, 1.000f),
            new Color(0.34f, 0.72f, 0.43f, 1.000f),
        },
        new[] // Blue alert
        {
            new Color(0.06f, 0.08f, 0.12f, 1.000f),
            new Color(0.11f, 0.15f, 0.22f, 1.000f),
            new Color(0.34f, 0.58f, 0.92f, 1.000f),
        },
        new[] // Steel
        {
            new Color(0.08f, 0.09f, 0.10f, 1.000f),
            new Color(0.16f, 0.18f, 0.19f, 1.000f),
            new Color(0.70f, 0.76f, 0.72f, 1.000f),
        },
        new[] // Red
        {
            new Color(0.12f, 0.07f, 0.07f, 1.000f),
            new Color(0.20f, 0.12f, 0.12f, 1.000f),
            new Color(0.88f, 0.30f, 0.28f, 1.000f),
        },
    };
    private static readonly Color[][] s_dayThemeVariants =
    {
        new[] // White flight checklist
        {
            new Color(0.90f, 0.85f, 0.74f, 1.000f),
            new Color(0.74f, 0.66f, 0.51f, 1.000f),
            new Color(0.58f, 0.33f, 0.14f, 1.000f),
        },
        new[] // Green status board
        {
            new Color(0.82f, 0.88f, 0.78f, 1.000f),
            new Color(0.62f, 0.72f, 0.57f, 1.000f),
            new Color(0.22f, 0.50f, 0.28f, 1.000f),
        },
        new[] // Blue map scan
        {
            new Color(0.78f, 0.84f, 0.91f, 1.000f),
            new Color(0.56f, 0.65f, 0.78f, 1.000f),
            new Color(0.20f, 0.38f, 0.66f, 1.000f),
        },
        new[] // Steel blueprint
        {
            new Color(0.84f, 0.84f, 0.80f, 1.000f),
            new Color(0.62f, 0.64f, 0.61f, 1.000f),
            new Color(0.38f, 0.43f, 0.40f, 1.000f),
        },
        new[] // Red caution
        {
            new Color(0.91f, 0.80f, 0.78f, 1.000f),
            new Color(0.76f, 0.57f, 0.55f, 1.000f),
            new Color(0.62f, 0.20f, 0.18f, 1.000f),
        },
    };
    /// <summary>
    /// Reflection looks these fields up once by name; GetField returns null when no such field
    /// exists, and ApplyBookmark then skips that write through the null-conditional call.
    /// </summary>
    private static readonly FieldInfo s_pivotPositionField = typeof(UiCameraState).GetField(
        "<PivotPosition>k__BackingField",
        BindingFlags.Instance | BindingFlags.NonPublic);
    private static readonly FieldInfo s_pivotHeightField = typeof(UiCameraState).GetField(
        "<PivotHeight>k__BackingField",
        BindingFlags.Instance | BindingFlags.NonPublic);
    private static readonly FieldInfo s_orbitRadiusField = typeof(UiCameraState).GetField(
        "<OrbitRadius>k__BackingField",
        BindingFlags.Instance | BindingFlags.NonPublic);
    private static readonly FieldInfo s_yawAngleField = typeof(UiCameraState).GetField(
        "<YawAngle>k__BackingField",
        BindingFlags.Instance | BindingFlags.NonPublic);
    private static readonly FieldInfo s_pitchAngleField = typeof(UiCameraState).GetField(
        "<PitchAngle>k__BackingField",
        BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// The one live component; Create, Destroy and Awake keep at most one instance alive through
    /// it.
    /// </summary>
    private static CameraBookmarksWindow s_instance;

    /// <summary>
    /// A list of mutable structs: an element read from it is a copy, so any edit must be stored
    /// back with m_slots[index] = slot.
    /// </summary>
    private readonly List<SlotData> m_slots = new List<SlotData>();
    /// <summary>
    /// Supplied by Create and used only by TryResolveCameraState; it stays null until Create has
    /// run.
    /// </summary>
    private DependencyResolver m_resolver;
    private UiCameraState m_cameraState;

    private bool m_isVisible;
    /// <summary>
    /// Gates the mini window, which only appears after the main window has been toggled or closed
    /// at least once.
    /// </summary>
    private bool m_wasMainWindowOpened;
    private bool m_isDayTheme;
    private bool m_showStyleSettings;
    private bool m_showMiniButtons = true;
    private bool m_autoHideOnFlight = true;
    /// <summary>
    /// Set when a flight or tour hides the main window, so the end of the flight, the end of the
    /// tour or a cancel can show it again.
    /// </summary>
    private bool m_restoreWindowAfterFlight;
    private int m_themeVariantIndex;
    private int m_easingMode = 1;
    private float m_windowOpacity = DefaultWindowOpacity;
    private float m_cornerRadius = DefaultCornerRadius;
    /// <summary>
    /// Zero means "Instant" in the UI; StartCameraMove still animates that case over
    /// InstantFlightSeconds.
    /// </summary>
    private float m_flightDurationSeconds;
    private Vector2 m_scrollPosition;
    private Vector2 m_miniScrollPosition;
    private bool m_isResizingWindow;
    /// <summary>
    /// Add and Remove clicks only set these pending values; ApplyPendingSlotActions changes m_slots
    /// after the window has drawn.
    /// </summary>
    private bool m_pendingAddEmptySlot;
    /// <summary>
    /// Screen-space mouse position and window size at the moment a resize began; each drag adds the
    /// mouse delta to this size.
    /// </summary>
    private Vector2 m_resizeStartMouse;
    private Vector2 m_resizeStartSize;
    private string m_profileName = "default";
    private string m_importExportPath = "";
    private string m_status = "Ctrl+B: open/close, Ctrl+1..0 save, Alt+1..0 go";
    private Rect m_windowRect = new Rect(220f, 80f, 780f, 660f);
    private Rect m_miniRect = new Rect(12f, 210f, MiniWindowWidth, 260f);

    private bool m_isMoving;
    private bool m_isTourRunning;
    private bool m_loopTour;
    private int m_pendingRemoveSlotIndex = -1;
    /// <summary>
    /// Index of the next slot the tour will check, or -1 when no tour is running.
    /// </summary>
    private int m_tourNextIndex = -1;
    private float m_moveDuration;
    private float m_moveElapsed;
    /// <summary>
    /// Endpoints of the current flight: the pose when the flight began and the slot's pose it flies
    /// to.
    /// </summary>
    private CameraBookmark m_startBookmark;
    private CameraBookmark m_targetBookmark;

    private GUIStyle m_windowStyle;
    private GUIStyle m_panelFrameStyle;
    private GUIStyle m_panelStyle;
    private GUIStyle m_dimStyle;
    private GUIStyle m_titleStyle;
    private GUIStyle m_labelStyle;
    private GUIStyle m_buttonStyle;
    private GUIStyle m_smallButtonStyle;
    private GUIStyle m_statusStyle;
    private GUIStyle m_textFieldStyle;
    private GUIStyle m_toolbarStyle;
    private Texture2D m_tickTexture;
    private Texture2D m_tickActiveTexture;
    private Texture2D[] m_themeVariantTextures;
    /// <summary>
    /// Every texture made by MakeTexture and MakeRoundedTexture is listed here so ResetStyles can
    /// destroy the whole set before a rebuild.
    /// </summary>
    private readonly List<Texture2D> m_styleTextures = new List<Texture2D>();

    public static void Create(DependencyResolver resolver)
    {
        // A second call keeps the existing instance, swaps in the new resolver and tries to
        // resolve again; a camera state already cached is kept, since TryResolveCameraState
        // returns early once it has one.
        if (s_instance != null)
        {
            s_instance.m_resolver = resolver;
            s_instance.TryResolveCameraState();
            return;
        }

        var go = new GameObject("EasyCamera.CameraBookmarksWindow");
        // The host object survives scene loads, so slots and window state persist until Destroy is
        // called.
        DontDestroyOnLoad(go);
        // Unity runs Awake inside AddComponent on an active object, so Awake has already set
        // s_instance and loaded the profile before the resolver is assigned here.
        s_instance = go.AddComponent<CameraBookmarksWindow>();
        s_instance.m_resolver = resolver;
        s_instance.TryResolveCameraState();
    }

    public static void Destroy()
    {
        if (s_instance == null)
        {
            return;
        }

        GameObject go = s_instance.gameObject;
        // Unity destroys the object at the end of the frame, so the static is cleared first to let
        // a Create in the same frame build a fresh instance.
        s_instance = null;
        Destroy(go);
    }

    private void Awake()
    {
        // Any further copy of the component removes its own object and leaves the existing
        // instance in place.
        if (s_instance != null && s_instance != this)
        {
            Destroy(gameObject);
            return;
        }

        s_instance = this;
        InitSlots();
        // Default import/export target is a single file in the storage folder, which
        // TryValidateImportExportPath accepts because it lies under that folder.
        m_importExportPath = Path.Combine(GetStorageDirectory(), "EasyCamera-profile.txt");
        LoadProfile();
    }

    private void Update()
    {
        // Runs before the hotkeys so that clicks or scrolls over the mod's windows are cleared
        // from Input before other scripts read them; the class's very early execution order
        // supports this.
        ResetMouseInputWhenOverModUi();

        if (IsCtrlPressed() && Input.GetKeyDown(KeyCode.B))
        {
            // While a flight runs, Ctrl+B cancels it instead of toggling the window, and the early
            // return skips the slot keys and the movement step for this frame.
            if (m_isMoving)
            {
                CancelCameraMove();
                return;
            }
            else
            {
                bool wasVisible = m_isVisible;
                m_isVisible = !m_isVisible;
                // One of the two values is true after any toggle, so every Ctrl+B toggle marks the
                // window as having been used and lets the mini window appear.
                if (m_isVisible || wasVisible)
                {
                    m_wasMainWindowOpened = true;
                }
            }
        }

        // The loop stops at whichever is shorter, the ten quick keys or the slot list, so a key
        // whose slot does not exist does nothing. Ctrl is tested first, so Ctrl+Alt+digit saves
        // rather than flies.
        for (int i = 0; i < s_quickSlotKeys.Length && i < m_slots.Count; i++)
        {
            KeyCode key = s_quickSlotKeys[i];
            if (IsCtrlPressed() && Input.GetKeyDown(key))
            {
                SaveCurrentCamera(i);
            }
            else if (IsAltPressed() && Input.GetKeyDown(key))
            {
                GoToBookmark(i, fromTour: false);
            }
        }

        // Called every frame; it returns at once when no flight is active.
        UpdateCameraMovement();
    }

    private void LateUpdate()
    {
        ResetMouseInputWhenOverModUi();
    }

    private bool CanShowMiniWindow()
    {
        // Each condition must hold: the option is on, the main window is closed, it has been used
        // once, no flight or tour is under way when auto-hide is on, the camera state can be
        // resolved and at least one slot holds a pose.
        return m_showMiniButtons
            && !m_isVisible
            && m_wasMainWindowOpened
            && (!m_autoHideOnFlight || (!m_isMoving && !m_isTourRunning))
            && TryResolveCameraState()
            && HasAnySavedBookmark();
    }

    private void OnGUI()
    {
        // Styles are built lazily here because GUI.skin can only be read inside OnGUI.
        EnsureStyles();

        if (m_isVisible)
        {
            // Input axes are cleared before the window draws, so its own controls still get the
            // event while the game's camera input for this frame is emptied.
            BlockMouseInputInside(m_windowRect);
            // ModalWindow keeps other IMGUI windows from taking input while the main window is
            // open.
            m_windowRect = GUI.ModalWindow(WindowId, m_windowRect, DrawWindow, GUIContent.none, m_windowStyle);
            ClampMainWindowToScreen();
            GUI.BringWindowToFront(WindowId);
            // After the window has drawn, any mouse event still inside it is marked Used so later
            // OnGUI handlers ignore it.
            ConsumeMouseInside(m_windowRect);
            // Slot list changes run only after the window has drawn, so the number of rows stays
            // the same within each IMGUI layout and repaint pass.
            ApplyPendingSlotActions();
        }

        if (CanShowMiniWindow())
        {
            UpdateMiniWindowSize();
            BlockMouseInputInside(m_miniRect);
            m_miniRect = GUI.Window(MiniWindowId, m_miniRect, DrawMiniWindow, GUIContent.none, m_windowStyle);
            ClampMiniWindowToScreen();
            ConsumeMouseInside(m_miniRect);
        }
    }

    private void DrawWindow(int windowId)
    {
        GUILayout.BeginVertical();
        GUILayout.BeginHorizontal();
        GUILayout.Label("EasyCamera", m_titleStyle);
        GUILayout.FlexibleSpace();
        if (GUILayout.Button("Style", m_smallButtonStyle, GUILayout.Width(62f), GUILayout.Height(26f)))
        {
            m_showStyleSettings = !m_showStyleSettings;
        }
        if (GUILayout.Button("X", m_smallButtonStyle, GUILayout.Width(28f), GUILayout.Height(24f)))
        {
            m_wasMainWindowOpened = true;
            m_isVisible = false;
        }
        GUILayout.EndHorizontal();
        GUILayout.Label("Ctrl+B open/cancel | Ctrl+1..0 Save | Alt+1..0 Go", m_statusStyle, GUILayout.Height(18f));
        GUILayout.Space(6f);

        // With the style overlay open, every control in the scroll view is drawn disabled so
        // clicks reach only the overlay, which is drawn after GUI.enabled is restored.
        bool previousEnabled = GUI.enabled;
        if (m_showStyleSettings)
        {
            GUI.enabled = false;
        }

        // Passing GUIStyle.none for both scrollbars hides them, so the content scrolls only by
        // wheel or drag.
        m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition, false, false, GUIStyle.none, GUIStyle.none);
        DrawProfileRow();
        GUILayout.Space(4f);
        DrawImportExportRow();
        GUILayout.Space(8f);
        DrawFlightSettings();
        GUILayout.Space(10f);
        DrawActionsRow();
        GUILayout.Space(10f);

        for (int i = 0; i < m_slots.Count; i++)
        {
            DrawSlotRow(i);
        }

        GUILayout.Space(4f);
        DrawAddSlotButton();
        GUILayout.Space(8f);
        GUILayout.Label(m_status, m_statusStyle);

        GUILayout.EndScrollView();
        GUI.enabled = previousEnabled;
        GUILayout.EndVertical();

        if (m_showStyleSettings)
        {
            DrawDimOverlay();
            DrawStyleSettingsPanel();
        }

        DrawResizeHandle();
        // The whole top strip, 34 px tall, drags the window. The 10000 width covers
        // any resize.
        GUI.DragWindow(new Rect(0f, 0f, 10000f, 34f));
    }

    private void DrawMiniWindow(int windowId)
    {
        GUILayout.BeginVertical();
        GUILayout.Label("EC drag", m_statusStyle, GUILayout.Width(70f), GUILayout.Height(MiniWindowHeaderHeight));

        // The scroll area gets the window height minus the fixed parts, but never less than 40 px.
        // With five slots the window is 58 + 5 × 34 = 228 px, leaving 170 px of scroll area.
        float scrollHeight = Mathf.Max(40f, m_miniRect.height - MiniWindowBaseHeight);
        m_miniScrollPosition = GUILayout.BeginScrollView(
            m_miniScrollPosition,
            false,
            false,
            GUIStyle.none,
            GUIStyle.none,
            GUILayout.Width(70f),
            GUILayout.Height(scrollHeight));

        for (int i = 0; i < m_slots.Count; i++)
        {
            SlotData slot = m_slots[i];
            // Empty slots show a disabled button; GUI.enabled is reset to true after each button
            // rather than to its earlier value.
            GUI.enabled = slot.Bookmark.HasValue;
            if (GUILayout.Button($"{i + 1}", m_smallButtonStyle, GUILayout.Width(62f), GUILayout.Height(30f)))
            {
                GoToBookmark(i, fromTour: false);
            }
            GUI.enabled = true;
        }
        GUILayout.EndScrollView();

        GUILayout.EndVertical();
        // Only the header strip drags the mini window; it is set up last so the buttons above take
        // their clicks first.
        GUI.DragWindow(new Rect(0f, 0f, m_miniRect.width, MiniWindowHeaderHeight));
    }

    private void DrawDimOverlay()
    {
        // Covers the whole window in window-local coordinates, from 0,0 to the window size.
        GUI.Box(new Rect(0f, 0f, m_windowRect.width, m_windowRect.height), GUIContent.none, m_dimStyle);
    }

    private void DrawStyleSettingsPanel()
    {
        // The panel is 580 px wide when room allows and otherwise 36 px narrower than the window;
        // at the minimum width of 560 it is 524 px, centred by halving the spare width.
        float panelWidth = Mathf.Min(580f, m_windowRect.width - 36f);
        Rect frame = new Rect((m_windowRect.width - panelWidth) * 0.5f, 50f, panelWidth, 104f);
        GUI.Box(frame, GUIContent.none, m_panelFrameStyle);
        // Inset 2 px inside the accent frame, so the frame shows as a thin outline around the
        // panel.
        Rect panelRect = new Rect(frame.x + 2f, frame.y + 2f, frame.width - 4f, frame.height - 4f);

        GUILayout.BeginArea(panelRect, m_panelStyle);
            GUILayout.BeginHorizontal();
            GUILayout.Label("Style", m_titleStyle, GUILayout.Width(58f), GUILayout.Height(24f));
            if (GUILayout.Button(m_isDayTheme ? "Night" : "Day", m_smallButtonStyle, GUILayout.Width(70f), GUILayout.Height(24f)))
            {
                m_isDayTheme = !m_isDayTheme;
                // A theme change nulls every style and rebuilds it at once, so the controls still
                // to be drawn in this pass get the new look.
                ResetStyles();
                EnsureStyles();
            }
            DrawThemeVariantButtons();
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("X", m_smallButtonStyle, GUILayout.Width(28f), GUILayout.Height(24f)))
            {
                m_showStyleSettings = false;
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Opacity", m_statusStyle, GUILayout.Width(54f), GUILayout.Height(24f));
            float opacity = GUILayout.HorizontalSlider(m_windowOpacity, 0.35f, 1.0f, GUILayout.Width(105f));
            // Rounding to hundredths means slider jitter smaller than one percent does not trigger
            // a full rebuild of all style textures; the check below rebuilds only when the rounded
            // value really changed.
            opacity = Mathf.Round(opacity * 100f) / 100f;
            if (!Mathf.Approximately(opacity, m_windowOpacity))
            {
                m_windowOpacity = opacity;
                ResetStyles();
                EnsureStyles();
            }
            GUILayout.Label($"{m_windowOpacity * 100f:0}%", m_statusStyle, GUILayout.Width(38f), GUILayout.Height(24f));
            GUILayout.Label("Round", m_statusStyle, GUILayout.Width(42f), GUILayout.Height(24f));
            // The radius snaps to whole numbers between 0 and 14 before comparing, for the same
            // reason as the opacity.
            float radius = Mathf.Round(GUILayout.HorizontalSlider(m_cornerRadius, 0f, 14f, GUILayout.Width(86f)));
            if (!Mathf.Approximately(radius, m_cornerRadius))
            {
                m_cornerRadius = radius;
                ResetStyles();
                EnsureStyles();
            }
            GUILayout.Label(m_cornerRadius.ToString("0", CultureInfo.InvariantCulture), m_statusStyle, GUILayout.Width(22f), GUILayout.Height(24f));
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Reset all", m_smallButtonStyle, GUILayout.Width(104f), GUILayout.Height(24f)))
            {
                ResetAllUiSettings();
            }
            GUILayout.EndHorizontal();

            GUILayout.Label(s_themeVariantLabels[m_themeVariantIndex] + " / " + (m_isDayTheme ? "Day" : "Night"), m_statusStyle, GUILayout.Height(16f));
        GUILayout.EndArea();
    }

    private void DrawThemeVariantButtons()
    {
        // The swatch textures are made by EnsureStyles; while they are null no swatches are drawn.
        if (m_themeVariantTextures == null)
        {
            return;
        }

        for (int i = 0; i < s_themeVariantLabels.Length; i++)
        {
            // Reserves a 22 px square in the layout; the texture, the selection star and an
            // invisible button are then drawn on that same rect.
            Rect swatch = GUILayoutUtility.GetRect(22f, 22f, GUILayout.Width(22f), GUILayout.Height(22f));
            GUI.DrawTexture(swatch, m_themeVariantTextures[i]);
            if (i == m_themeVariantIndex)
            {
                GUI.Label(new Rect(swatch.x + 6f, swatch.y - 3f, 14f, 14f), "*", m_titleStyle);
            }

            // A button with GUIStyle.none draws nothing and only detects the click over the
            // swatch.
            if (GUI.Button(swatch, GUIContent.none, GUIStyle.none))
            {
                m_themeVariantIndex = i;
                ResetStyles();
                EnsureStyles();
            }

            GUILayout.Space(4f);
        }
    }

    private void ResetAllUiSettings()
    {
        // Any flight or tour is stopped by clearing its flags directly, so the window flags below
        // decide visibility.
        m_isMoving = false;
        m_isTourRunning = false;
        m_tourNextIndex = -1;
        m_restoreWindowAfterFlight = false;
        m_isDayTheme = false;
        m_themeVariantIndex = 0;
        m_windowOpacity = DefaultWindowOpacity;
        m_cornerRadius = DefaultCornerRadius;
        m_showStyleSettings = false;
        m_showMiniButtons = true;
        m_autoHideOnFlight = true;
        m_loopTour = false;
        m_easingMode = 1;
        m_flightDurationSeconds = 0f;
        m_profileName = "default";
        m_importExportPath = Path.Combine(GetStorageDirectory(), "EasyCamera-profile.txt");
        m_windowRect = new Rect(220f, 80f, 780f, 660f);
        m_miniRect = new Rect(12f, 210f, MiniWindowWidth, 260f);
        m_scrollPosition = Vector2.zero;
        m_miniScrollPosition = Vector2.zero;
        m_wasMainWindowOpened = true;
        // The slots go back to the five empty defaults, and SaveProfile writes them to the
        // "default" profile file, replacing what that file held.
        InitSlots();
        SaveProfile();
        ResetStyles();
        EnsureStyles();
        m_status = "All settings reset to default.";
    }

    private void DrawResizeHandle()
    {
        // A 22 px handle placed 4 px in from the bottom-right corner of the window, in
        // window-local coordinates.
        Rect handleRect = new Rect(m_windowRect.width - 26f, m_windowRect.height - 26f, 22f, 22f);
        GUI.Label(handleRect, "///", m_statusStyle);

        Event e = Event.current;
        if (e.type == EventType.MouseDown && handleRect.Contains(e.mousePosition))
        {
            m_isResizingWindow = true;
            // The mouse is taken in screen coordinates because window-local coordinates shift as
            // the window grows; the drag delta must stay relative to a fixed origin.
            m_resizeStartMouse = GUIUtility.GUIToScreenPoint(e.mousePosition);
            m_resizeStartSize = new Vector2(m_windowRect.width, m_windowRect.height);
            e.Use();
        }

        if (m_isResizingWindow && e.type == EventType.MouseDrag)
        {
            Vector2 mousePos = GUIUtility.GUIToScreenPoint(e.mousePosition);
            Vector2 delta = mousePos - m_resizeStartMouse;
            // New size is start size plus mouse delta, clamped. Starting at 780 wide and dragging
            // 400 px right gives 1180, which is clamped to 1100.
            m_windowRect.width = Mathf.Clamp(m_resizeStartSize.x + delta.x, MinWindowWidth, MaxWindowWidth);
            m_windowRect.height = Mathf.Clamp(m_resizeStartSize.y + delta.y, MinWindowHeight, MaxWindowHeight);
            e.Use();
        }

        // Any mouse-up seen here ends the resize, wherever the pointer is.
        if (e.type == EventType.MouseUp)
        {
            m_isResizingWindow = false;
        }
    }

    private void DrawProfileRow()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Profile", m_labelStyle, GUILayout.Width(92f), GUILayout.Height(28f));
        // Editing the name only changes which file Load and Save use next; nothing is read or
        // written until a button is pressed.
        m_profileName = GUILayout.TextField(m_profileName, m_textFieldStyle, GUILayout.Width(180f), GUILayout.Height(28f));
        if (GUILayout.Button("Load", m_smallButtonStyle, GUILayout.Width(68f), GUILayout.Height(28f)))
        {
            LoadProfile();
        }
        if (GUILayout.Button("Save", m_smallButtonStyle, GUILayout.Width(68f), GUILayout.Height(28f)))
        {
            SaveProfile();
        }
        GUILayout.Space(12f);
        GUILayout.Label("Use one profile per save game.", m_statusStyle, GUILayout.Width(260f), GUILayout.Height(28f));
        GUILayout.EndHorizontal();
    }

    private void DrawFlightSettings()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("Flight time", m_labelStyle, GUILayout.Width(92f));
        DrawFlightTimeSlider();
        GUILayout.Label(GetFlightTimeLabel(), m_statusStyle, GUILayout.Width(70f));
        GUILayout.Space(18f);
        GUILayout.Label("Easing", m_labelStyle, GUILayout.Width(48f));
        // The toolbar returns the clicked index, which is the easing mode ApplyEasing reads.
        m_easingMode = GUILayout.Toolbar(m_easingMode, s_easingLabels, m_toolbarStyle, GUILayout.Width(260f), GUILayout.Height(28f));
        GUILayout.EndHorizontal();
    }

    private void DrawActionsRow()
    {
        bool previousEnabled = GUI.enabled;
        GUILayout.BeginHorizontal();
        if (GUILayout.Button(m_autoHideOnFlight ? "Auto-hide: ON" : "Auto-hide: OFF", m_buttonStyle, GUILayout.Width(130f), GUILayout.Height(30f)))
        {
            m_autoHideOnFlight = !m_autoHideOnFlight;
        }
        if (GUILayout.Button(m_showMiniButtons ? "Mini Go: ON" : "Mini Go: OFF", m_buttonStyle, GUILayout.Width(120f), GUILayout.Height(30f)))
        {
            m_showMiniButtons = !m_showMiniButtons;
        }
        if (GUILayout.Button(m_loopTour ? "Loop: ON" : "Loop: OFF", m_buttonStyle, GUILayout.Width(100f), GUILayout.Height(30f)))
        {
            m_loopTour = !m_loopTour;
        }
        if (GUILayout.Button("Start tour", m_buttonStyle, GUILayout.Width(110f), GUILayout.Height(30f)))
        {
            StartTour();
        }
        // The cancel button is enabled only during a flight, and only if the surrounding area is
        // enabled too.
        GUI.enabled = previousEnabled && m_isMoving;
        if (GUILayout.Button("Cancel flight (Ctrl+B)", m_buttonStyle, GUILayout.Width(170f), GUILayout.Height(30f)))
        {
            CancelCameraMove();
        }
        GUI.enabled = previousEnabled;
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    private void DrawImportExportRow()
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label("File", m_labelStyle, GUILayout.Width(92f), GUILayout.Height(28f));
        // The typed path is only checked when Export or Import is pressed.
        m_importExportPath = GUILayout.TextField(m_importExportPath, m_textFieldStyle, GUILayout.Width(420f), GUILayout.Height(28f));
        if (GUILayout.Button("Export", m_smallButtonStyle, GUILayout.Width(76f), GUILayout.Height(28f)))
        {
            ExportProfile();
        }
        if (GUILayout.Button("Import", m_smallButtonStyle, GUILayout.Width(76f), GUILayout.Height(28f)))
        {
            ImportProfile();
        }
        GUILayout.EndHorizontal();
    }

    private void DrawFlightTimeSlider()
    {
        Rect sliderRect = GUILayoutUtility.GetRect(260f, 26f, GUILayout.Width(260f), GUILayout.Height(26f));
        // The slider is drawn 18 px high at the top of the 26 px rect, leaving the lower part for
        // the tick marks.
        Rect sliderControlRect = new Rect(sliderRect.x, sliderRect.y + 3f, sliderRect.width, 18f);

        float nextValue = GUI.HorizontalSlider(sliderControlRect, m_flightDurationSeconds, 0f, MaxFlightSeconds);
        // The value is snapped each frame, so the slider only ever rests on quarter-second steps.
        m_flightDurationSeconds = RoundFlightDuration(nextValue);

        const int tickCount = 12;
        // Thirteen ticks mark every 5 s from 0 to 60; even ticks, every 10 s, are taller. Ticks at
        // or below the current time use the accent texture, so 12.5 s lights the ticks for 0, 5
        // and 10.
        for (int i = 0; i <= tickCount; i++)
        {
            float t = i / (float)tickCount;
            float x = sliderRect.x + sliderRect.width * t;
            float tickHeight = i % 2 == 0 ? 8f : 5f;
            float tickSeconds = MaxFlightSeconds * t;
            Texture2D tickTexture = tickSeconds <= m_flightDurationSeconds ? m_tickActiveTexture : m_tickTexture;
            GUI.DrawTexture(new Rect(x - 1f, sliderRect.y + 20f, 2f, tickHeight), tickTexture);
        }
    }

    private string GetFlightTimeLabel()
    {
        if (m_flightDurationSeconds <= 0f)
        {
            // Zero shows as "Instant", 60 as "1 min", and other values drop trailing zeros, so
            // 12.5 shows as "12.5s" and 0.25 as "0.25s".
            return "Instant";
        }

        if (Mathf.Approximately(m_flightDurationSeconds, MaxFlightSeconds))
        {
            return "1 min";
        }

        return $"{m_flightDurationSeconds.ToString("0.##", CultureInfo.InvariantCulture)}s";
    }

    private static float RoundFlightDuration(float durationSeconds)
    {
        // Divides by the step, rounds and scales back. With 7.13: 7.13 / 0.25 = 28.52, rounded to
        // 29, times 0.25 gives 7.25. The clamp keeps the result within 0–60.
        float rounded = Mathf.Round(durationSeconds / FlightDurationStepSeconds) * FlightDurationStepSeconds;
        return Mathf.Clamp(rounded, 0f, MaxFlightSeconds);
    }

    private void DrawSlotRow(int index)
    {
        bool previousEnabled = GUI.enabled;
        SlotData slot = m_slots[index];
        string poseText = slot.Bookmark.HasValue ? $"#{index + 1}" : $"#{index + 1} empty";

        GUILayout.BeginHorizontal();
        GUILayout.Label(poseText, m_labelStyle, GUILayout.Width(62f), GUILayout.Height(30f));
        // The row reads a copy of the slot, so a changed name is stored back into the list; name
        // edits are not written to the profile file until a later save.
        string nextName = GUILayout.TextField(slot.Name, m_textFieldStyle, GUILayout.Width(160f), GUILayout.Height(30f));
        if (nextName != slot.Name)
        {
            slot.Name = nextName;
            m_slots[index] = slot;
        }
        if (GUILayout.Button("Save", m_buttonStyle, GUILayout.Width(92f), GUILayout.Height(30f)))
        {
            SaveCurrentCamera(index);
            // SaveCurrentCamera replaced the list entry, so the copy is read again so that Go and
            // Clear are enabled in this same pass.
            slot = m_slots[index];
        }
        GUI.enabled = previousEnabled && slot.Bookmark.HasValue;
        if (GUILayout.Button("Go", m_buttonStyle, GUILayout.Width(92f), GUILayout.Height(30f)))
        {
            GoToBookmark(index, fromTour: false);
        }
        if (GUILayout.Button("Clear", m_buttonStyle, GUILayout.Width(82f), GUILayout.Height(30f)))
        {
            DeleteBookmark(index);
        }
        // Remove is disabled on the last slot, and a click only records the index so the list is
        // changed after drawing.
        GUI.enabled = previousEnabled && m_slots.Count > 1;
        if (GUILayout.Button("Remove", m_buttonStyle, GUILayout.Width(88f), GUILayout.Height(30f)))
        {
            m_pendingRemoveSlotIndex = index;
        }
        GUI.enabled = previousEnabled;
        GUILayout.EndHorizontal();
        GUILayout.Space(4f);
    }

    private void DrawAddSlotButton()
    {
        bool previousEnabled = GUI.enabled;
        GUI.enabled = previousEnabled && m_slots.Count < MaxSlotCount;
        GUILayout.BeginHorizontal();
        GUILayout.Space(62f);
        if (GUILayout.Button("+ Add empty slot", m_buttonStyle, GUILayout.Width(170f), GUILayout.Height(30f)))
        {
            m_pendingAddEmptySlot = true;
        }
        GUILayout.Label($"{m_slots.Count}/{MaxSlotCount}", m_statusStyle, GUILayout.Width(70f), GUILayout.Height(30f));
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUI.enabled = previousEnabled;
    }

    private void ApplyPendingSlotActions()
    {
        // A removal wins over an add in the same pass and cancels that add.
        if (m_pendingRemoveSlotIndex >= 0)
        {
            RemoveSlot(m_pendingRemoveSlotIndex);
            m_pendingRemoveSlotIndex = -1;
            m_pendingAddEmptySlot = false;
            return;
        }

        if (m_pendingAddEmptySlot)
        {
            AddEmptySlot();
            m_pendingAddEmptySlot = false;
        }
    }

    private void RemoveSlot(int index)
    {
        if (index < 0 || index >= m_slots.Count)
        {
            return;
        }

        if (m_slots.Count <= 1)
        {
            m_status = "At least one slot is required.";
            return;
        }

        string removedName = m_slots[index].Name;
        // Later slots shift down one place, which moves them to other quick keys and, after the
        // save, to other indices in the file.
        m_slots.RemoveAt(index);
        SaveProfile();
        m_status = $"{removedName} slot removed.";
    }

    private void AddEmptySlot()
    {
        if (m_slots.Count >= MaxSlotCount)
        {
            m_status = $"Slot limit reached ({MaxSlotCount}).";
            return;
        }

        // The name follows the new count, so it can repeat an existing name; slot names are never
        // required to be unique.
        string name = $"Slot {m_slots.Count + 1}";
        m_slots.Add(new SlotData(name, default));
        SaveProfile();
        m_status = $"{name} added empty.";
    }

    /// <summary>
    /// Callers pass an index already within m_slots; the camera must be resolvable first because
    /// FromState reads it.
    /// </summary>
    private void SaveCurrentCamera(int index)
    {
        if (!TryResolveCameraState())
        {
            m_status = "Camera state not found yet.";
            return;
        }

        SlotData slot = m_slots[index];
        slot.Bookmark = CameraBookmark.FromState(m_cameraState);
        m_slots[index] = slot;
        SaveProfile();
        m_status = $"{slot.Name} saved.";
    }

    private void GoToBookmark(int index, bool fromTour)
    {
        if (!TryResolveCameraState())
        {
            m_status = "Camera state not found yet.";
            return;
        }

        SlotData slot = m_slots[index];
        if (!slot.Bookmark.HasValue)
        {
            m_status = $"{slot.Name} is empty.";
            return;
        }

        // A manual Go passes fromTour false, and StartCameraMove then clears m_isTourRunning, so
        // pressing Go during a tour ends the tour.
        StartCameraMove(slot.Bookmark, fromTour);
        m_status = $"Moving to {slot.Name}.";
    }

    private void DeleteBookmark(int index)
    {
        SlotData slot = m_slots[index];
        // The default bookmark has HasValue false and all raw values zero, which is what marks a
        // slot as empty.
        slot.Bookmark = default;
        m_slots[index] = slot;
        SaveProfile();
        m_status = $"{slot.Name} deleted.";
    }

    private void StartCameraMove(CameraBookmark bookmark, bool fromTour)
    {
        m_isMoving = false;
        // A zero setting still animates over 0.1 s, so every move, including "Instant", goes
        // through UpdateCameraMovement.
        m_moveDuration = m_flightDurationSeconds <= 0f ? InstantFlightSeconds : m_flightDurationSeconds;
        m_isTourRunning = fromTour;
        if (m_moveDuration <= 0f)
        {
            ApplyBookmark(bookmark);
            m_status = "Camera moved instantly.";
            ContinueTourIfNeeded();
            return;
        }

        // The start is read from the live camera, so starting a new flight mid-flight begins from
        // the pose reached so far.
        m_startBookmark = CameraBookmark.FromState(m_cameraState);
        m_targetBookmark = bookmark;
        m_moveElapsed = 0f;
        m_isMoving = true;
        // The window hides only if it was open, and the restore flag remembers to bring it back.
        if (m_autoHideOnFlight && m_isVisible)
        {
            m_isVisible = false;
            m_restoreWindowAfterFlight = true;
        }
    }

    private void UpdateCameraMovement()
    {
        if (!m_isMoving)
        {
            return;
        }

        // If the camera state is gone, the flight stops where it is and the window is not
        // restored.
        if (!TryResolveCameraState())
        {
            m_isMoving = false;
            m_status = "Camera state not found.";
            return;
        }

        // Unscaled time makes the flight speed independent of game speed and pause. With a 2 s
        // flight and 0.5 s elapsed, rawT is 0.25 and smoothstep gives 0.25² × (3 − 0.5) = 0.15625.
        m_moveElapsed += Time.unscaledDeltaTime;
        float rawT = Mathf.Clamp01(m_moveElapsed / m_moveDuration);
        float easedT = ApplyEasing(rawT);
        ApplyBookmark(CameraBookmark.Lerp(m_startBookmark, m_targetBookmark, easedT));

        if (rawT >= 1f)
        {
            m_isMoving = false;
            // The exact target is applied at the end so rounding in the interpolation leaves no
            // drift in the final pose.
            ApplyBookmark(m_targetBookmark);
            m_status = "Camera move complete.";
            // This may start the next tour leg, which sets m_isMoving again; the window is
            // restored only once no tour is running.
            ContinueTourIfNeeded();
            if (!m_isTourRunning && m_restoreWindowAfterFlight)
            {
                m_isVisible = true;
                m_restoreWindowAfterFlight = false;
            }
        }
    }

    private void StartTour()
    {
        if (!TryResolveCameraState())
        {
            m_status = "Camera state not found yet.";
            return;
        }

        int savedCount = CountSavedBookmarks();
        // A tour needs two slots with poses, so the message tells an empty list apart from a
        // single saved slot.
        if (savedCount < 2)
        {
            m_status = savedCount == 0 ? "Tour needs saved slots." : "Tour needs at least 2 saved slots.";
            return;
        }

        // The tour starts its scan at slot 0; ContinueTourIfNeeded finds the first saved slot from
        // there and starts the first flight.
        m_tourNextIndex = 0;
        m_isTourRunning = true;
        if (m_autoHideOnFlight && m_isVisible)
        {
            m_isVisible = false;
            m_restoreWindowAfterFlight = true;
        }
        ContinueTourIfNeeded();
    }

    private void ContinueTourIfNeeded()
    {
        if (!m_isTourRunning)
        {
            return;
        }

        // With looping on, slots cleared during the tour can leave fewer than two poses, and the
        // tour stops rather than cycling on one.
        if (m_loopTour && CountSavedBookmarks() < 2)
        {
            CompleteTour("Camera tour stopped: needs at least 2 saved slots.");
            return;
        }

        // Checks at most one full pass of slots, so an all-empty list cannot loop forever. With
        // poses in slots 0 and 3 of five, after arriving at 3 it skips 4, wraps to 0 when looping
        // and flies there; without looping it completes.
        int checkedSlots = 0;
        while (checkedSlots < m_slots.Count)
        {
            if (m_tourNextIndex < 0 || m_tourNextIndex >= m_slots.Count)
            {
                if (!m_loopTour)
                {
                    CompleteTour("Camera tour complete.");
                    return;
                }

                m_tourNextIndex = 0;
            }

            int index = m_tourNextIndex;
            // The index is advanced before the flight starts, so the next call resumes at the slot
            // after this one.
            m_tourNextIndex++;
            checkedSlots++;

            SlotData slot = m_slots[index];
            if (slot.Bookmark.HasValue)
            {
                GoToBookmark(index, fromTour: true);
                return;
            }
        }

        CompleteTour("Camera tour complete.");
    }

    private void CompleteTour(string status)
    {
        m_isTourRunning = false;
        // Clearing the index and the flag means a later ContinueTourIfNeeded returns at once.
        m_tourNextIndex = -1;
        if (m_restoreWindowAfterFlight)
        {
            m_isVisible = true;
            m_restoreWindowAfterFlight = false;
        }
        m_status = status;
    }

    private bool HasAnySavedBookmark()
    {
        return CountSavedBookmarks() > 0;
    }

    private int CountSavedBookmarks()
    {
        int count = 0;
        for (int i = 0; i < m_slots.Count; i++)
        {
            SlotData slot = m_slots[i];
            if (slot.Bookmark.HasValue)
            {
                count++;
            }
        }

        return count;
    }

    private void CancelCameraMove()
    {
        // With neither a flight nor a tour active there is nothing to cancel, so status and window
        // stay as they are.
        if (!m_isMoving && !m_isTourRunning)
        {
            return;
        }

        // The camera keeps the last pose applied, so a cancelled flight stays part-way along its
        // path.
        m_isMoving = false;
        m_isTourRunning = false;
        m_tourNextIndex = -1;
        if (m_restoreWindowAfterFlight)
        {
            m_isVisible = true;
            m_restoreWindowAfterFlight = false;
        }
        m_status = "Camera move canceled.";
    }

    private float ApplyEasing(float t)
    {
        switch (m_easingMode)
        {
            case 0:
                return t;
            case 2:
                // Cosine ease: t = 0.25 gives 0.5 − cos(π/4) × 0.5 ≈ 0.146, and 0 and 1 map to 0
                // and 1.
                return 0.5f - (Mathf.Cos(t * Mathf.PI) * 0.5f);
            default:
                // Smoothstep is also the fallback for any mode other than 0 and 2. At t = 0.5 it
                // gives 0.25 × 2 = 0.5.
                return t * t * (3f - 2f * t);
        }
    }

    /// <summary>
    /// Pairs a display name with a bookmark; a default Bookmark means the slot holds no pose.
    /// </summary>
    private struct SlotData
    {
        public string Name;
        public CameraBookmark Bookmark;

        public SlotData(string name, CameraBookmark bookmark)
        {
            Name = name;
            Bookmark = bookmark;
        }
    }

    /// <summary>
    /// Stores a camera pose as the raw integers of its fixed-point values, so it can be written to
    /// a file as plain integers and rebuilt exactly by ApplyBookmark. HasValue tells an empty slot
    /// from a pose whose values are all zero.
    /// </summary>
    private readonly struct CameraBookmark
    {
        public CameraBookmark(bool hasValue, int pivotXRaw, int pivotYRaw, int pivotHeightRaw, int orbitRadiusRaw, int yawAngleRaw, int pitchAngleRaw)
        {
            HasValue = hasValue;
            PivotXRaw = pivotXRaw;
            PivotYRaw = pivotYRaw;
            PivotHeightRaw = pivotHeightRaw;
            OrbitRadiusRaw = orbitRadiusRaw;
            YawAngleRaw = yawAngleRaw;
            PitchAngleRaw = pitchAngleRaw;
        }

        public bool HasValue { get; }
        public int PivotXRaw { get; }
        public int PivotYRaw { get; }
        public int PivotHeightRaw { get; }
        public int OrbitRadiusRaw { get; }
        public int YawAngleRaw { get; }
        public int PitchAngleRaw { get; }

        public static CameraBookmark FromState(UiCameraState state)
        {
            // Reads the pose once and takes the raw value of each fixed-point component; the
            // result always has HasValue true.
            UiCameraState.Pose pose = state.CameraPose;
            return new CameraBookmark(
                hasValue: true,
                pivotXRaw: pose.PivotPosition.X.RawValue,
                pivotYRaw: pose.PivotPosition.Y.RawValue,
                pivotHeightRaw: pose.PivotHeight.Value.RawValue,
                orbitRadiusRaw: pose.OrbitRadius.Value.RawValue,
                yawAngleRaw: pose.YawAngle.Degrees.RawValue,
                pitchAngleRaw: pose.PitchAngle.Degrees.RawValue);
        }

        /// <summary>
        /// Each pose field is interpolated on its raw fixed-point integer. The yaw takes the
        /// shorter way round, across the 0/360 wrap where that is shorter.
        /// </summary>
        public static CameraBookmark Lerp(CameraBookmark start, CameraBookmark target, float t)
        {
            int fullTurnRaw = Fix32.FromInt(360).RawValue;
            // The delta is wrapped into the half-open range of minus to plus half a turn. In
            // degrees, from 350 to 10: −340 % 360 = −340, + 360 + 180 = 200, % 360 = 200, − 180 =
            // 20, so the yaw moves +20 to 370, and the final exact apply sets 10.
            int yawDeltaRaw = ((target.YawAngleRaw - start.YawAngleRaw) % fullTurnRaw + fullTurnRaw + fullTurnRaw / 2) % fullTurnRaw - fullTurnRaw / 2;
            return new CameraBookmark(
                hasValue: true,
                pivotXRaw: LerpRaw(start.PivotXRaw, target.PivotXRaw, t),
                pivotYRaw: LerpRaw(start.PivotYRaw, target.PivotYRaw, t),
                pivotHeightRaw: LerpRaw(start.PivotHeightRaw, target.PivotHeightRaw, t),
                orbitRadiusRaw: LerpRaw(start.OrbitRadiusRaw, target.OrbitRadiusRaw, t),
                yawAngleRaw: LerpRaw(start.YawAngleRaw, start.YawAngleRaw + yawDeltaRaw, t),
                pitchAngleRaw: LerpRaw(start.PitchAngleRaw, target.PitchAngleRaw, t));
        }

        private static int LerpRaw(int start, int target, float t)
        {
            // Mathf.Lerp works in float, whose 24-bit mantissa cannot hold every int above 2^24,
            // so intermediate raw values may be off by a few units.
            return Mathf.RoundToInt(Mathf.Lerp(start, target, t));
        }
    }

    private bool TryResolveCameraState()
    {
        // The first camera state found is cached and returned from then on.
        if (m_cameraState != null)
        {
            return true;
        }

        if (m_resolver == null)
        {
            return false;
        }

        // The state can be missing before a game is loaded, so callers treat false as "try again
        // later" and report it in the status line.
        if (m_resolver.TryResolve<UiCameraState>(out UiCameraState resolvedCameraState))
        {
            m_cameraState = resolvedCameraState;
            return true;
        }

        return false;
    }

    private void ApplyBookmark(CameraBookmark bookmark)
    {
        // m_cameraState must already be resolved; every caller checks TryResolveCameraState first.
        UiCameraState state = m_cameraState;
        Tile2f pivotPosition = new Tile2f(Fix32.FromRaw(bookmark.PivotXRaw), Fix32.FromRaw(bookmark.PivotYRaw));
        HeightTilesF pivotHeight = new HeightTilesF(Fix32.FromRaw(bookmark.PivotHeightRaw));
        RelTile1f orbitRadius = new RelTile1f(Fix32.FromRaw(bookmark.OrbitRadiusRaw));
        AngleDegrees1f yawAngle = AngleDegrees1f.FromDegrees(Fix32.FromRaw(bookmark.YawAngleRaw));
        AngleDegrees1f pitchAngle = AngleDegrees1f.FromDegrees(Fix32.FromRaw(bookmark.PitchAngleRaw));

        // The raw integers are turned back into the typed fixed-point values and set as a new
        // pose.
        state.CameraPose = new UiCameraState.Pose(
            pivotPosition,
            pivotHeight,
            orbitRadius,
            yawAngle,
            pitchAngle);

        // Also write the pose backing fields of UiCameraState directly.
        s_pivotPositionField?.SetValue(state, pivotPosition);
        s_pivotHeightField?.SetValue(state, pivotHeight);
        s_orbitRadiusField?.SetValue(state, orbitRadius);
        s_yawAngleField?.SetValue(state, yawAngle);
        s_pitchAngleField?.SetValue(state, pitchAngle);
    }

    private void InitSlots()
    {
        // Clears the list first, so any loaded or added slots are dropped, leaving the five
        // default names with empty poses.
        m_slots.Clear();
        for (int i = 0; i < DefaultSlotCount; i++)
        {
            m_slots.Add(new SlotData(s_defaultNames[i], default));
        }
    }

    private void LoadProfile()
    {
        // Slots reset to the five defaults before reading, so slots the file does not mention stay
        // empty, and a profile saved with fewer than five slots comes back with the rest as empty
        // defaults.
        InitSlots();
        // The path comes from the name in the text field; the file's own PROFILE line can then
        // change m_profileName.
        string path = GetProfilePath();
        if (!File.Exists(path))
        {
            // A missing file is created from the fresh defaults, so loading a new name also makes
            // its file.
            SaveProfile();
            m_status = $"Profile '{m_profileName}' created.";
            return;
        }

        try
        {
            LoadProfileFromPath(path);
            m_status = $"Profile '{m_profileName}' loaded.";
        }
        catch (Exception ex)
        {
            // A parse error stops reading part-way; slots read before the bad line keep their
            // loaded values.
            m_status = $"Load failed: {ex.Message}";
        }
    }

    private void SaveProfile()
    {
        try
        {
            // Failures reach only the status line; callers usually set their own status right
            // after.
            SaveProfileToPath(GetProfilePath());
        }
        catch (Exception ex)
        {
            m_status = $"Save failed: {ex.Message}";
        }
    }

    private void ImportProfile()
    {
        try
        {
            if (!TryValidateImportExportPath(m_importExportPath, out string safePath, out string error))
            {
                m_status = error;
                return;
            }

            // Slots are merged into the current list without a reset, then the result is saved to
            // the profile path, which uses any profile name read from the file.
            LoadProfileFromPath(safePath);
            SaveProfile();
            m_status = $"Imported from {safePath}";
        }
        catch (Exception ex)
        {
            m_status = $"Import failed: {ex.Message}";
        }
    }

    private void ExportProfile()
    {
        try
        {
            if (!TryValidateImportExportPath(m_importExportPath, out string safePath, out string error))
            {
                m_status = error;
                return;
            }

            SaveProfileToPath(safePath);
            m_status = $"Exported to {safePath}";
        }
        catch (Exception ex)
        {
            m_status = $"Export failed: {ex.Message}";
        }
    }

    private void LoadProfileFromPath(string path)
    {
        string[] lines = File.ReadAllLines(path);
        for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
        {
            // Names are percent-escaped on save, so a '|' inside a name cannot add fields. A slot
            // line has nine fields: tag, index, name, flag, X, Y, height, radius and "yaw,pitch".
            string[] parts = lines[lineIndex].Split('|');
            if (parts.Length == 2 && parts[0] == "PROFILE")
            {
                // A PROFILE line renames the current profile, so the next save goes to the file of
                // that name.
                m_profileName = Uri.UnescapeDataString(parts[1]);
                continue;
            }

            if (parts.Length != 9 || parts[0] != "SLOT")
            {
                continue;
            }

            if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int slotIndex) ||
                slotIndex < 0 || slotIndex >= MaxSlotCount)
            {
                continue;
            }

            // Gaps are filled with empty slots. With five slots and a line for index 7, "Slot 6",
            // "Slot 7" and "Slot 8" are added, then index 7 is overwritten from the file.
            while (slotIndex >= m_slots.Count)
            {
                m_slots.Add(new SlotData($"Slot {m_slots.Count + 1}", default));
            }

            // Only "1" counts as a saved pose; a last field without a comma gives pitch 0. A
            // number that int.Parse rejects throws, and the caller's catch reports it.
            m_slots[slotIndex] = new SlotData(
                Uri.UnescapeDataString(parts[2]),
                new CameraBookmark(
                    parts[3] == "1",
                    ParseInt(parts[4]),
                    ParseInt(parts[5]),
                    ParseInt(parts[6]),
                    ParseInt(parts[7]),
                    ParseInt(parts[8].Split(',')[0]),
                    parts[8].Contains(",") ? ParseInt(parts[8].Split(',')[1]) : 0));
        }
    }

    private void SaveProfileToPath(string path)
    {
        // A bare file name has no directory part, so CreateDirectory is skipped for it.
        string directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var lines = new List<string> { $"PROFILE|{Uri.EscapeDataString(m_profileName)}" };
        for (int i = 0; i < m_slots.Count; i++)
        {
            SlotData slot = m_slots[i];
            CameraBookmark bookmark = slot.Bookmark;
            // Empty slots are written too, with flag 0 and zero values, so the file keeps every
            // slot's index and name.
            lines.Add(string.Join("|",
                "SLOT",
                i.ToString(CultureInfo.InvariantCulture),
                Uri.EscapeDataString(slot.Name),
                bookmark.HasValue ? "1" : "0",
                FormatInt(bookmark.PivotXRaw),
                FormatInt(bookmark.PivotYRaw),
                FormatInt(bookmark.PivotHeightRaw),
                FormatInt(bookmark.OrbitRadiusRaw),
                FormatInt(bookmark.YawAngleRaw) + "," + FormatInt(bookmark.PitchAngleRaw)));
        }

        File.WriteAllLines(path, lines);
    }

    private static bool TryValidateImportExportPath(string path, out string safePath, out string error)
    {
        safePath = string.Empty;
        error = string.Empty;

        if (string.IsNullOrWhiteSpace(path))
        {
            error = "File path is empty.";
            return false;
        }

        // The trailing separator makes the prefix test match only inside the folder, so a sibling
        // folder whose name starts with "EasyCamera" does not match.
        string storageRoot = Path.GetFullPath(GetStorageDirectory())
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // GetFullPath resolves "..", so a path such as EasyCamera/../x.txt becomes a path outside
        // the folder and is rejected; invalid paths throw, and the callers catch that.
        string candidatePath = Path.GetFullPath(path.Trim());
        // The comparison ignores case, so paths that differ from the folder path only in letter
        // case still pass.
        if (!candidatePath.StartsWith(storageRoot, StringComparison.OrdinalIgnoreCase))
        {
            error = "File must be inside the EasyCamera mod folder.";
            return false;
        }

        safePath = candidatePath;
        return true;
    }

    private string GetProfilePath()
    {
        // The profile name becomes a file under the profiles subfolder, so a different name means
        // a different file.
        return Path.Combine(GetProfilesDirectory(), SanitizeFileName(m_profileName) + ".txt");
    }

    private static string GetStorageDirectory()
    {
        // Profiles live under the user's application-data folder, in a Mods/EasyCamera subfolder
        // of the game's folder.
        string userDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        return Path.Combine(userDataDirectory, "Captain of Industry", "Mods", "EasyCamera");
    }

    private static string GetProfilesDirectory()
    {
        return Path.Combine(GetStorageDirectory(), "profiles");
    }

    private static string SanitizeFileName(string value)
    {
        // A blank name maps to "default". Each invalid file-name character becomes '_', so "a/b"
        // becomes "a_b", and "a/b" and "a_b" share one file.
        string sanitized = string.IsNullOrWhiteSpace(value) ? "default" : value.Trim();
        foreach (char invalidChar in Path.GetInvalidFileNameChars())
        {
            sanitized = sanitized.Replace(invalidChar, '_');
        }

        return sanitized;
    }

    private static int ParseInt(string value)
    {
        // Throws on anything that is not an integer; LoadProfileFromPath leaves that to its
        // callers' catch.
        return int.Parse(value, CultureInfo.InvariantCulture);
    }

    private static string FormatInt(int value)
    {
        // Invariant culture keeps the file format the same on every system locale, matching
        // ParseInt.
        return value.ToString(CultureInfo.InvariantCulture);
    }

    private static bool IsCtrlPressed()
    {
        // Either Ctrl key counts; GetKey is true for as long as the key is held.
        return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
    }

    private static bool IsAltPressed()
    {
        return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
    }

    private static void BlockMouseInputInside(Rect rect)
    {
        Event currentEvent = Event.current;
        // The rect and Event.mousePosition are both in GUI coordinates with the origin at the top
        // left.
        if (!rect.Contains(currentEvent.mousePosition))
        {
            return;
        }

        if (IsMouseInputEvent(currentEvent))
        {
            // ResetInputAxes zeroes Unity's Input state for the rest of the frame, so scripts
            // reading Input do not see this click or scroll.
            Input.ResetInputAxes();
        }
    }

    private static void ConsumeMouseInside(Rect rect)
    {
        Event currentEvent = Event.current;
        if (!rect.Contains(currentEvent.mousePosition) || !IsMouseInputEvent(currentEvent))
        {
            return;
        }

        Input.ResetInputAxes();
        // Calling Use on an event already Used is skipped; the event is then ignored by later
        // OnGUI handlers.
        if (currentEvent.type != EventType.Used)
        {
            currentEvent.Use();
        }
    }

    private static bool IsMouseInputEvent(Event currentEvent)
    {
        // rawType keeps the original type after a control has used the event, so mouse events
        // already handled by a button still count.
        return IsMouseInputEventType(currentEvent.type) || IsMouseInputEventType(currentEvent.rawType);
    }

    private static bool IsMouseInputEventType(EventType eventType)
    {
        return eventType == EventType.MouseDown
            || eventType == EventType.MouseUp
            || eventType == EventType.MouseDrag
            || eventType == EventType.ScrollWheel
            || eventType == EventType.ContextClick;
    }

    private void ResetMouseInputWhenOverModUi()
    {
        // Runs in both Update and LateUpdate and does nothing unless a mouse button is held or the
        // wheel moved this frame.
        bool hasMouseButtonInput = Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2);
        bool hasScrollInput = Mathf.Abs(Input.mouseScrollDelta.y) > 0.001f;
        if (!hasMouseButtonInput && !hasScrollInput)
        {
            return;
        }

        // Input.mousePosition has its origin at the bottom left, GUI rects at the top left. On a
        // 1080 px screen, mouse y 1000 becomes GUI y 80.
        Vector2 mouseGuiPosition = new Vector2(
            Input.mousePosition.x,
            Screen.height - Input.mousePosition.y);
        bool overOpenWindow = m_isVisible && m_windowRect.Contains(mouseGuiPosition);
        // Uses the same conditions as OnGUI, so a hidden mini window never blocks input.
        bool overMiniWindow = CanShowMiniWindow() && m_miniRect.Contains(mouseGuiPosition);
        if (overOpenWindow || overMiniWindow)
        {
            Input.ResetInputAxes();
        }
    }

    private void ClampMainWindowToScreen()
    {
        m_windowRect.width = Mathf.Clamp(m_windowRect.width, MinWindowWidth, Mathf.Min(MaxWindowWidth, Screen.width));
        m_windowRect.height = Mathf.Clamp(m_windowRect.height, MinWindowHeight, Mathf.Min(MaxWindowHeight, Screen.height));
        // The window may go partly off screen but keeps at least 80 px of width and 40 px of
        // height on screen, so it can always be dragged back.
        m_windowRect.x = Mathf.Clamp(m_windowRect.x, 0f, Mathf.Max(0f, Screen.width - 80f));
        m_windowRect.y = Mathf.Clamp(m_windowRect.y, 0f, Mathf.Max(0f, Screen.height - 40f));
    }

    private void UpdateMiniWindowSize()
    {
        float desiredHeight = MiniWindowBaseHeight + m_slots.Count * MiniSlotRowHeight;
        // Grows by one row per slot, from at least 128 px up to the screen height less 24 px; 50
        // slots want 58 + 50 × 34 = 1758 px, clamped to the screen.
        float maxHeight = Mathf.Max(MiniWindowMinHeight, Screen.height - MiniWindowHeaderHeight);
        m_miniRect.width = MiniWindowWidth;
        m_miniRect.height = Mathf.Clamp(desiredHeight, MiniWindowMinHeight, maxHeight);
    }

    private void ClampMiniWindowToScreen()
    {
        // Unlike the main window, the mini window is kept wholly on screen.
        m_miniRect.x = Mathf.Clamp(m_miniRect.x, 0f, Mathf.Max(0f, Screen.width - m_miniRect.width));
        m_miniRect.y = Mathf.Clamp(m_miniRect.y, 0f, Mathf.Max(0f, Screen.height - m_miniRect.height));
    }

    private void EnsureStyles()
    {
        // The window style doubles as the "built" flag: ResetStyles nulls it and the next call
        // builds every style and texture again.
        if (m_windowStyle != null)
        {
            return;
        }

        Color[][] themeVariants = m_isDayTheme ? s_dayThemeVariants : s_darkThemeVariants;
        // The index is clamped, so a variant index too large for the palette picks its last entry.
        Color[] themeVariant = themeVariants[Mathf.Clamp(m_themeVariantIndex, 0, themeVariants.Length - 1)];
        Color windowSurface = themeVariant[0];
        Color panelSurface = themeVariant[1];
        Color controlAccent = themeVariant[2];
        Color backgroundColor = WithAlpha(windowSurface, m_windowOpacity);
        // Text colours follow the window colour's brightness, not the Day flag; a light surface
        // gets dark text.
        bool isLightTheme = GetBrightness(windowSurface) > 0.55f;
        Color titleColor = controlAccent;
        Color textColor = isLightTheme
            ? new Color(0.16f, 0.14f, 0.11f, 1.00f)
            : new Color(0.89f, 0.86f, 0.76f, 1.00f);
        Color statusColor = isLightTheme
            ? new Color(0.39f, 0.36f, 0.29f, 1.00f)
            : new Color(0.56f, 0.64f, 0.62f, 1.00f);
        Color buttonColor = WithAlpha(panelSurface, m_windowOpacity);
        Color buttonHoverColor = WithAlpha(Color.Lerp(panelSurface, controlAccent, 0.35f), m_windowOpacity);
        Color buttonActiveColor = WithAlpha(controlAccent, m_windowOpacity);
        Color fieldColor = WithAlpha(
            isLightTheme ? Color.Lerp(windowSurface, Color.white, 0.35f) : Color.Lerp(windowSurface, Color.black, 0.20f),
            m_windowOpacity);
        Color chromeColor = WithAlpha(
            isLightTheme ? Color.Lerp(panelSurface, Color.black, 0.28f) : Color.Lerp(panelSurface, Color.white, 0.16f),
            m_windowOpacity);
        Color tickActiveColor = WithAlpha(controlAccent, m_windowOpacity);
        // Window corners use the slider radius; controls use one less and fields two less, each
        // capped at 6. A radius of 6 gives 6, 5 and 4, which GetTextureRadius doubles to 12, 10
        // and 8 texture pixels.
        int radius = Mathf.Clamp(Mathf.RoundToInt(m_cornerRadius), 0, 14);
        int controlRadius = Mathf.Clamp(radius - 1, 0, 6);
        int fieldRadius = Mathf.Clamp(radius - 2, 0, 6);

        // The border is set to the texture's corner radius so IMGUI stretches only the middle of
        // the texture and the rounded corners keep their shape at any size.
        m_windowStyle = new GUIStyle(GUI.skin.box)
        {
            padding = new RectOffset(16, 16, 14, 16),
            border = MakeBorder(radius),
            normal = { background = MakeRoundedTexture(backgroundColor, radius) },
        };
        m_panelFrameStyle = new GUIStyle(GUI.skin.box)
        {
            border = MakeBorder(radius),
            normal = { background = MakeRoundedTexture(WithAlpha(controlAccent, 0.70f), radius) },
        };
        m_panelStyle = new GUIStyle(m_windowStyle)
        {
            padding = new RectOffset(14, 14, 12, 12),
            normal = { background = MakeRoundedTexture(Color.Lerp(backgroundColor, controlAccent, 0.06f), radius) },
        };
        m_dimStyle = new GUIStyle(GUI.skin.box)
        {
            border = MakeBorder(radius),
            normal = { background = MakeRoundedTexture(new Color(0f, 0f, 0f, 0.28f), radius) },
        };
        m_titleStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 18,
            fontStyle = FontStyle.Bold,
            normal = { textColor = titleColor },
        };
        m_labelStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = 14,
            alignment = TextAnchor.MiddleLeft,
            normal = { textColor = textColor },
        };
        m_statusStyle = new GUIStyle(m_labelStyle)
        {
            fontSize = 12,
            normal = { textColor = statusColor },
        };
        m_buttonStyle = new GUIStyle(GUI.skin.button)
        {
            fontSize = 13,
            fontStyle = FontStyle.Bold,
            border = MakeBorder(controlRadius),
            normal = { textColor = textColor, background = MakeRoundedTexture(buttonColor, controlRadius) },
            hover = { textColor = Color.white, background = MakeRoundedTexture(buttonHoverColor, controlRadius) },
            active = { textColor = Color.white, background = MakeRoundedTexture(buttonActiveColor, controlRadius) },
        };
        m_smallButtonStyle = new GUIStyle(m_buttonStyle)
        {
            fontSize = 12,
        };
        m_textFieldStyle = new GUIStyle(GUI.skin.textField)
        {
            fontSize = 12,
            border = MakeBorder(fieldRadius),
            normal = { textColor = textColor, background = MakeRoundedTexture(fieldColor, fieldRadius) },
            focused = { textColor = textColor, background = MakeRoundedTexture(fieldColor, fieldRadius) },
            hover = { textColor = textColor, background = MakeRoundedTexture(fieldColor, fieldRadius) },
            active = { textColor = textColor, background = MakeRoundedTexture(fieldColor, fieldRadius) },
        };
        m_toolbarStyle = new GUIStyle(GUI.skin.button)
        {
            fontSize = 12,
            border = MakeBorder(controlRadius),
            normal = { textColor = textColor, background = MakeRoundedTexture(buttonColor, controlRadius) },
            hover = { textColor = Color.white, background = MakeRoundedTexture(buttonHoverColor, controlRadius) },
            active = { textColor = Color.white, background = MakeRoundedTexture(buttonActiveColor, controlRadius) },
            onNormal = { textColor = Color.white, background = MakeRoundedTexture(buttonActiveColor, controlRadius) },
            onHover = { textColor = Color.white, background = MakeRoundedTexture(buttonActiveColor, controlRadius) },
            onActive = { textColor = Color.white, background = MakeRoundedTexture(buttonActiveColor, controlRadius) },
        };
        // These settings belong to the shared GUI.skin, so they apply to every IMGUI control that
        // uses that skin, not only to these windows.
        GUI.skin.settings.selectionColor = WithAlpha(controlAccent, 0.38f);
        GUI.skin.settings.cursorColor = textColor;

        m_tickTexture = MakeTexture(chromeColor);
        m_tickActiveTexture = MakeTexture(tickActiveColor);
        m_themeVariantTextures = new Texture2D[themeVariants.Length];
        for (int i = 0; i < themeVariants.Length; i++)
        {
            // Swatches show each variant's accent colour at full opacity, whatever the opacity
            // setting, from the palette of the current Day or Night mode.
            m_themeVariantTextures[i] = MakeRoundedTexture(WithAlpha(themeVariants[i][2], 1.0f), 4);
        }
    }

    private void ResetStyles()
    {
        // Nulling the window style makes the next EnsureStyles call rebuild all styles; the other
        // fields are cleared with it.
        m_windowStyle = null;
        m_panelFrameStyle = null;
        m_panelStyle = null;
        m_dimStyle = null;
        m_titleStyle = null;
        m_labelStyle = null;
        m_buttonStyle = null;
        m_smallButtonStyle = null;
        m_statusStyle = null;
        m_textFieldStyle = null;
        m_toolbarStyle = null;
        m_tickTexture = null;
        m_tickActiveTexture = null;
        m_themeVariantTextures = null;
        // The textures of the old styles are destroyed, so a rebuild does not leak them.
        foreach (Texture2D texture in m_styleTextures)
        {
            Destroy(texture);
        }

        // The list is emptied after destroying, so the new build starts a fresh set.
        m_styleTextures.Clear();
    }

    private Texture2D MakeTexture(Color color)
    {
        // A 1×1 texture stretches to any rect as a flat colour; it is tracked for later
        // destruction.
        var texture = new Texture2D(1, 1);
        m_styleTextures.Add(texture);
        texture.SetPixel(0, 0, color);
        texture.Apply();
        return texture;
    }

    private Texture2D MakeRoundedTexture(Color color, int radius)
    {
        return MakeRoundedTexture(color, radius, color, 0);
    }

    private Texture2D MakeRoundedTexture(Color color, int radius, Color outlineColor, int outlineWidth)
    {
        // The texture is 64 px square, with a corner radius of up to 28 px after GetTextureRadius.
        const int size = 64;
        var texture = new Texture2D(size, size, TextureFormat.ARGB32, false);
        m_styleTextures.Add(texture);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Bilinear;

        int safeRadius = GetTextureRadius(radius);
        float min = 0.5f;
        float max = size - 0.5f;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float distance = GetRoundedRectSignedDistance(x + 0.5f, y + 0.5f, min, max, safeRadius);
                // Signed distance below zero means inside; 0.5 − distance gives a one-pixel soft
                // edge, so a pixel centred on the arc gets half alpha.
                float fillAlpha = color.a * Mathf.Clamp01(0.5f - distance);
                float outlineAlpha = 0f;
                // When outlineWidth is 0 the outline weight stays 0, so the pixel keeps the fill
                // colour and fill alpha.
                if (outlineWidth > 0)
                {
                    float outlineDistance = outlineWidth * 2f;
                    outlineAlpha = Mathf.Clamp01((distance + outlineDistance) / outlineDistance);
                    outlineAlpha *= Mathf.Clamp01(0.5f - distance);
                }

                Color pixel = Color.Lerp(color, outlineColor, outlineAlpha);
                pixel.a = Mathf.Lerp(fillAlpha, outlineColor.a * Mathf.Clamp01(0.5f - distance), outlineAlpha);
                texture.SetPixel(x, y, pixel);
            }
        }

        texture.Apply();
        return texture;
    }

    private static RectOffset MakeBorder(int radius)
    {
        int safeRadius = GetTextureRadius(radius);
        return new RectOffset(safeRadius, safeRadius, safeRadius, safeRadius);
    }

    private static int GetTextureRadius(int radius)
    {
        // Texture radius is twice the style radius, capped at 28 so two corners fit in the 64 px
        // texture; MakeBorder uses the same value.
        return Mathf.Clamp(radius * 2, 0, 28);
    }

    private static float GetRoundedRectSignedDistance(float x, float y, float min, float max, int radius)
    {
        // A radius of zero or less treats every pixel as inside, giving a square texture.
        if (radius <= 0)
        {
            return -1f;
        }

        bool left = x < min + radius;
        bool right = x > max - radius;
        bool bottom = y < min + radius;
        bool top = y > max - radius;
        // A pixel outside the corner squares is inside the shape. With radius 12 the corner square
        // spans 0.5 to 12.5 on each axis.
        if ((!left && !right) || (!bottom && !top))
        {
            return -1f;
        }

        float centerX = left ? min + radius : max - radius;
        float centerY = bottom ? min + radius : max - radius;
        float dx = x - centerX;
        float dy = y - centerY;
        float circleDistance = Mathf.Sqrt(dx * dx + dy * dy);
        // Distance from the corner circle. Pixel (0,0) at centre 0.5 is √(12² + 12²) − 12 ≈ 4.97
        // outside, so alpha 0; pixel (8,8) is about −6.3, fully inside.
        return circleDistance - radius;
    }

    private static Color WithAlpha(Color color, float alpha)
    {
        // Color is a struct, so the caller's value is unchanged and only the returned copy has the
        // new alpha.
        color.a = alpha;
        return color;
    }

    private static float GetBrightness(Color color)
    {
        // Weighted luma with the Rec. 601 weights, which sum to 1, so white gives 1 and black 0;
        // EnsureStyles compares it against 0.55.
        return color.r * 0.299f + color.g * 0.587f + color.b * 0.114f;
    }
}
