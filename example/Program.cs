// Plays the game's part: loads the mod as the game does, then reads one command a line from
// standard input and runs engine frames for it. See the README for the commands.
using System;
using System.Globalization;
using System.Linq;
using Mafi;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.UiState;
using MyFirstMod;
using UnityEngine;

/// <summary>
/// Loads the mod by calling its hooks in the same order IMod declares them, with a resolver that
/// already holds the camera state, then runs commands until input ends or a "quit" line. Each
/// command line is split into words and handed to Run, which checks the word count and parses the
/// arguments in each case's guard, and returns false for anything it cannot read so that Main
/// prints the usage text. Input commands first set Input or EngineHost.Act state and then run one
/// frame of FrameSeconds, because the host consumes that state only inside a frame. s_camera is the
/// one piece of state shared with the mod. Show prints it as raw Fix32 integers in the same order
/// the camera command takes, so a printed pose can be typed back in.
/// </summary>
internal static class Program
{
    /// <summary>
    /// One frame at 60 per second. "wait 1" runs Math.Round(60) = 60 frames, and "wait 0.01" rounds
    /// 0.6 up to 1 frame.
    /// </summary>
    private const float FrameSeconds = 1f / 60f;

    /// <summary>
    /// SetCamera writes this object and Show reads it back, so a pose that the mod changed during
    /// frames shows up in the output.
    /// </summary>
    private static readonly UiCameraState s_camera = new UiCameraState();
    /// <summary>
    /// Only RunMouseFrame updates this, so key, click, type, set and wait commands leave the last
    /// mouse result as it was.
    /// </summary>
    private static string s_lastMouse = "no mouse input yet";

    private static void Main()
    {
        // Makes float.TryParse and the "0.##" formats use '.' as the decimal point whatever the
        // machine's locale is, so "set 0 0.5" reads the same everywhere.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // These are raw Fix32 values, unscaled, in the same order the camera command takes.
        SetCamera(new[] { 0, 0, 0, 100, 0, 45 });
        // Any TryResolve the mod makes for UiCameraState finds this same instance, because
        // DependencyResolver matches its stored objects by type.
        var resolver = new DependencyResolver(s_camera);
        var mod = new MyMod(new ModManifest());
        // The false arguments below report a new game rather than a loaded one.
        mod.RegisterPrototypes(new ProtoRegistrator());
        mod.RegisterDependencies(new DependencyResolverBuilder(), new ProtosDb(), false);
        mod.EarlyInit(resolver);
        mod.Initialize(resolver, false);

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // With piped or file input the command is not echoed by a terminal, so printing it
            // keeps each output next to the line that caused it.
            if (Console.IsInputRedirected)
            {
                Console.WriteLine("> " + line);
            }

            // Blank lines are skipped silently. RemoveEmptyEntries drops repeated spaces, so
            // "click   3" still gives two words.
            if (!string.IsNullOrWhiteSpace(line) && !Run(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)))
            {
                Console.WriteLine($"Cannot read '{line.Trim()}'. Commands: key ctrl+b, click N, type N TEXT, set N VALUE, mouse down|drag|up X Y, scroll X Y, camera X Y HEIGHT RADIUS YAW PITCH, wait SECONDS, show, quit.");
            }
        }

        mod.Dispose();
    }

    /// <summary>
    /// A case whose guard fails falls through to the later cases and finally to default. For
    /// example, "click x" fails int.TryParse, and the method returns false without running a frame.
    /// </summary>
    private static bool Run(string[] words)
    {
        switch (words[0])
        {
            case "key" when words.Length == 2:
                // "ctrl+b" becomes ["ctrl", "b"].
                return PressKeys(words[1].ToLowerInvariant().Split('+'));
            case "click" when words.Length == 2 && int.TryParse(words[1], out int index):
                // The index counts controls of the last pass, as numbered by show. The Act only
                // takes effect in the frame run next.
                EngineHost.Act(index);
                EngineHost.RunFrame(FrameSeconds);
                return true;
            // "type 2 hello world" sends "hello world", and "type 2" sends an empty string.
            case "type" when words.Length >= 2 && int.TryParse(words[1], out int index):
                EngineHost.Act(index, text: string.Join(" ", words.Skip(2)));
                EngineHost.RunFrame(FrameSeconds);
                return true;
            case "set" when words.Length == 3 && int.TryParse(words[1], out int index) && float.TryParse(words[2], out float value):
                EngineHost.Act(index, value: value);
                EngineHost.RunFrame(FrameSeconds);
                return true;
            case "mouse" when words.Length == 4 && TryPoint(words[2], words[3], out Vector2 point):
                return Mouse(words[1], point);
            case "scroll" when words.Length == 3 && TryPoint(words[1], words[2], out Vector2 point):
                // The scroll is always one step on y whatever X and Y are, which only place the
                // pointer. EndFrame clears it after this single frame.
                Input.mouseScrollDelta = new Vector2(0f, 1f);
                RunMouseFrame(EventType.ScrollWheel, point);
                return true;
            // All six words must parse, so SetCamera can index raw[0] to raw[5] without a check of
            // its own.
            case "camera" when words.Length == 7 && words.Skip(1).All(w => int.TryParse(w, out _)):
                SetCamera(words.Skip(1).Select(int.Parse).ToArray());
                return true;
            case "wait" when words.Length == 2 && float.TryParse(words[1], out float seconds):
                // A negative or zero time gives a bound of zero or less, so no frame runs.
                for (int i = 0; i < Math.Round(seconds / FrameSeconds); i++)
                {
                    EngineHost.RunFrame(FrameSeconds);
                }

                return true;
            case "show" when words.Length == 1:
                // The frame is run first so Windows and Controls describe a fresh Repaint pass
                // rather than whatever the last command drew.
                EngineHost.RunFrame(FrameSeconds);
                Show();
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Maps "ctrl" to LeftControl, "alt" to LeftAlt and a single digit such as "3" to Alpha3. Any
    /// other name is parsed case-insensitively, so "b" gives B. One unknown name rejects the whole
    /// command before any input state is touched.
    /// </summary>
    private static bool PressKeys(string[] names)
    {
        KeyCode[] keys = new KeyCode[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            string name = names[i] switch
            {
                "ctrl" => nameof(KeyCode.LeftControl),
                "alt" => nameof(KeyCode.LeftAlt),
                _ when names[i].Length == 1 && char.IsDigit(names[i][0]) => "Alpha" + names[i],
                _ => names[i],
            };
            if (!Enum.TryParse(name, true, out keys[i]))
            {
                return false;
            }
        }

        // Every key is held for this frame, but only the last one is pressed down in it. So
        // "ctrl+b" reads as B pressed while Control is held. Held keys are cleared here, and
        // EndFrame clears DownKeys.
        Input.HeldKeys.UnionWith(keys);
        Input.DownKeys.Add(keys[keys.Length - 1]);
        EngineHost.RunFrame(FrameSeconds);
        Input.HeldKeys.Clear();
        return true;
    }

    /// <summary>
    /// Down and drag hold button 0 and leave it held for later frames. Up releases every button. An
    /// unknown action returns false before any frame runs.
    /// </summary>
    private static bool Mouse(string action, Vector2 point)
    {
        EventType type;
        switch (action)
        {
            case "down":
                type = EventType.MouseDown;
                Input.HeldMouseButtons.Add(0);
                break;
            case "drag":
                type = EventType.MouseDrag;
                Input.HeldMouseButtons.Add(0);
                break;
            case "up":
                type = EventType.MouseUp;
                Input.HeldMouseButtons.Clear();
                break;
            default:
                return false;
        }

        RunMouseFrame(type, point);
        return true;
    }

    private static void RunMouseFrame(EventType type, Vector2 point)
    {
        // GUI points have their origin at the top left, Input.mousePosition at the bottom left.
        Input.mousePosition = new Vector3(point.x, Screen.height - point.y, 0f);
        // For example, on the default 1080-pixel screen a point with y 100 sets mousePosition.y to
        // 980, while the event keeps y 100.
        EngineHost.RunFrame(FrameSeconds, new UnityEngine.Event(type, point));
        // AxesWereReset is true only when the mod called Input.ResetInputAxes during the frame
        // just run.
        s_lastMouse = Input.AxesWereReset ? "reset by the mod (the game did not get it)" : "the game got it";
    }

    private static bool TryPoint(string x, string y, out Vector2 point)
    {
        // The non-short-circuit & runs both parses so px and py are always assigned. On failure
        // the point holds 0 for the bad part, and callers reject it through ok.
        bool ok = float.TryParse(x, out float px) & float.TryParse(y, out float py);
        point = new Vector2(px, py);
        return ok;
    }

    /// <summary>
    /// Each integer goes straight into Fix32.FromRaw with no scaling, so Show prints back exactly
    /// the numbers given here.
    /// </summary>
    private static void SetCamera(int[] raw)
    {
        s_camera.CameraPose = new UiCameraState.Pose(
            new Tile2f(Fix32.FromRaw(raw[0]), Fix32.FromRaw(raw[1])),
            new HeightTilesF(Fix32.FromRaw(raw[2])),
            new RelTile1f(Fix32.FromRaw(raw[3])),
            AngleDegrees1f.FromDegrees(Fix32.FromRaw(raw[4])),
            AngleDegrees1f.FromDegrees(Fix32.FromRaw(raw[5])));
    }

    private static void Show()
    {
        if (EngineHost.Windows.Count == 0)
        {
            Console.WriteLine("no window drawn");
        }

        // Only controls whose WindowId equals a drawn window's Id are listed. The printed index i
        // counts over the whole Controls list, which is the number that click, type and set take.
        foreach (GuiWindow window in EngineHost.Windows)
        {
            Rect r = window.Rect;
            Texture2D background = window.Style.normal.background;
            Console.WriteLine($"window {window.Id} at {r.x:0.##},{r.y:0.##} size {r.width:0.##}x{r.height:0.##}, background {Describe(background)}");
            for (int i = 0; i < EngineHost.Controls.Count; i++)
            {
                GuiControl control = EngineHost.Controls[i];
                if (control.WindowId != window.Id)
                {
                    continue;
                }

                string shown = control.Kind switch
                {
                    "Slider" => control.Value.ToString("0.###"),
                    "Toolbar" => $"\"{control.Text}\" picked {control.Value}",
                    "Texture" => Describe(control.Texture),
                    _ => $"\"{control.Text}\"",
                };
                Console.WriteLine($"  [{i}] {control.Kind} {shown}{(control.Enabled ? "" : " disabled")}");
            }
        }

        UiCameraState.Pose pose = s_camera.CameraPose;
        Console.WriteLine($"camera {pose.PivotPosition.X.RawValue} {pose.PivotPosition.Y.RawValue} {pose.PivotHeight.Value.RawValue} {pose.OrbitRadius.Value.RawValue} {pose.YawAngle.Degrees.RawValue} {pose.PitchAngle.Degrees.RawValue}");
        Console.WriteLine($"last mouse input: {s_lastMouse}");
        Console.WriteLine($"live textures: {EngineHost.LiveTextures}");
    }

    /// <summary>
    /// Samples the centre pixel, for example pixel (2,2) of a 4x4 texture, so a texture of one flat
    /// colour is described by that colour.
    /// </summary>
    private static string Describe(Texture2D texture)
    {
        if (texture == null)
        {
            return "none";
        }

        Color c = texture.GetPixel(texture.width / 2, texture.height / 2);
        return $"rgba({c.r:0.00}, {c.g:0.00}, {c.b:0.00}, {c.a:0.00})";
    }
}
