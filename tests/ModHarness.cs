using System;
using System.IO;
using System.Linq;
using Mafi;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.UiState;
using MyFirstMod;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasyCamera.Tests;

/// <summary>
/// Loads the mod as the game does, with its own data folder, and plays the player's part through
/// the engine stand-in's frames, input and GUI.
/// </summary>
internal sealed class ModHarness : IDisposable
{
    public const int MainWindowId = 438231;
    public const int MiniWindowId = 438232;
    private const float FrameSeconds = 1f / 60f;

    /// <summary>
    /// Read when the object is created, before the constructor overwrites it, so Dispose can put it
    /// back.
    /// </summary>
    private readonly string m_previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public ModHarness(bool withCamera = true)
    {
        DataFolder = Directory.CreateTempSubdirectory("easycamera-tests").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataFolder);
        Input.HeldKeys.Clear();
        Input.HeldMouseButtons.Clear();
        // Without the camera the resolver holds no UiCameraState, which the camera-not-found tests
        // rely on.
        Resolver = withCamera ? new DependencyResolver(Camera) : new DependencyResolver();
        Mod = new MyMod(new ModManifest());
        Mod.RegisterPrototypes(new ProtoRegistrator());
        Mod.RegisterDependencies(new DependencyResolverBuilder(), new ProtosDb(), false);
        Mod.EarlyInit(Resolver);
        Mod.Initialize(Resolver, false);
        // One frame draws the first GUI pass, so Find and the control helpers have something to
        // search.
        Frame();
    }

    public string DataFolder { get; }
    public UiCameraState Camera { get; } = new UiCameraState();
    public DependencyResolver Resolver { get; }
    public MyMod Mod { get; }

    /// <summary>
    /// Searches the whole temp tree, and Single throws unless exactly one EasyCamera directory
    /// exists.
    /// </summary>
    public string ModFolder => Directory.GetDirectories(DataFolder, "EasyCamera", SearchOption.AllDirectories).Single();

    /// <summary>
    /// The status is taken from the second control drawn after the add-slot button, so it depends
    /// on that layout.
    /// </summary>
    public string Status => EngineHost.Controls[Find("Button", "+ Add empty slot") + 2].Text;

    public bool IsShown(int windowId) => EngineHost.Windows.Any(w => w.Id == windowId);

    public GuiWindow Window(int windowId) => EngineHost.Windows.Single(w => w.Id == windowId);

    public void Frame() => EngineHost.RunFrame(FrameSeconds);

    public void Wait(float seconds)
    {
        // Runs seconds divided by 1/60, rounded, as frames: 0.5 s gives 30 frames and 0.25 s gives
        // 15.
        for (int i = 0; i < Math.Round(seconds / FrameSeconds); i++)
        {
            Frame();
        }
    }

    /// <summary>One frame with every key held and the last one pressed down.</summary>
    public void Key(params KeyCode[] keys)
    {
        // Held keys are cleared after the frame, so the next call starts with nothing held.
        Input.HeldKeys.UnionWith(keys);
        Input.DownKeys.Add(keys[keys.Length - 1]);
        Frame();
        Input.HeldKeys.Clear();
    }

    /// <summary>Index of the skip-th control of that kind and text in the last GUI pass, or -1.</summary>
    public int Find(string kind, string text, int skip = 0)
    {
        var matches = EngineHost.Controls
            .Select((control, index) => (control, index))
            .Where(c => c.control.Kind == kind && (text == null || c.control.Text == text))
            .Select(c => c.index)
            .ToList();
        return skip < matches.Count ? matches[skip] : -1;
    }

    public GuiControl Control(string kind, string text, int skip = 0)
    {
        int index = Find(kind, text, skip);
        Assert.True(index >= 0, $"no {kind} '{text}' #{skip} on screen");
        return EngineHost.Controls[index];
    }

    public void Click(string text, int skip = 0) => Act(Find("Button", text, skip));

    public void Type(string oldText, string newText) => Act(Find("TextField", oldText), text: newText);

    public void Set(string kind, int skip, float value) => Act(Find(kind, null, skip), value: value);

    public void Mouse(EventType type, float x, float y)
    {
        // MouseUp releases all buttons, a scroll leaves them as they are, and any other event
        // holds button 0.
        if (type == EventType.MouseUp)
        {
            Input.HeldMouseButtons.Clear();
        }
        else if (type != EventType.ScrollWheel)
        {
            Input.HeldMouseButtons.Add(0);
        }

        Input.mouseScrollDelta = type == EventType.ScrollWheel ? new Vector2(0f, 1f) : Vector2.zero;
        // Input uses a bottom-left origin while the GUI event uses top-left, so y is flipped
        // against the screen height.
        Input.mousePosition = new Vector3(x, Screen.height - y, 0f);
        EngineHost.RunFrame(FrameSeconds, new UnityEngine.Event(type, new Vector2(x, y)));
    }

    public void SetCamera(params int[] raw)
    {
        // The six raw values are pivot x, pivot y, height, orbit radius, yaw and pitch, the order
        // CameraRaw returns.
        Camera.CameraPose = new UiCameraState.Pose(
            new Tile2f(Fix32.FromRaw(raw[0]), Fix32.FromRaw(raw[1])),
            new HeightTilesF(Fix32.FromRaw(raw[2])),
            new RelTile1f(Fix32.FromRaw(raw[3])),
            AngleDegrees1f.FromDegrees(Fix32.FromRaw(raw[4])),
            AngleDegrees1f.FromDegrees(Fix32.FromRaw(raw[5])));
    }

    public int[] CameraRaw()
    {
        UiCameraState.Pose pose = Camera.CameraPose;
        return new[]
        {
            pose.PivotPosition.X.RawValue, pose.PivotPosition.Y.RawValue, pose.PivotHeight.Value.RawValue,
            pose.OrbitRadius.Value.RawValue, pose.YawAngle.Degrees.RawValue, pose.PitchAngle.Degrees.RawValue,
        };
    }

    public string ProfilePath(string name = "default") => Path.Combine(ModFolder, "profiles", name + ".txt");

    public string[] ProfileLines(string name = "default") => File.ReadAllLines(ProfilePath(name));

    public void Dispose()
    {
        Mod.Dispose();
        Input.HeldKeys.Clear();
        Input.HeldMouseButtons.Clear();
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_previousConfigHome);
        Directory.Delete(DataFolder, recursive: true);
    }

    /// <summary>
    /// Each GUI action asserts that the control exists, applies it and runs one frame, so its
    /// effect shows in the next pass.
    /// </summary>
    private void Act(int index, string text = null, float value = 0f)
    {
        Assert.True(index >= 0, "control not on screen");
        EngineHost.Act(index, text, value);
        Frame();
    }
}
