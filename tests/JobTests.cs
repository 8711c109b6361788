/*
 * Drives the mod through a ModHarness as a player would, one test per job: hotkeys, window
 * buttons, flights, tours, profiles, import and export, the mini window, styling, window dragging
 * and input blocking. Each test builds its own harness, so it starts from a fresh data folder
 * holding the default profile. Most checks read the status text or the profile file, whose slot
 * lines have the shape SLOT|index|name|saved flag|x|y|height|radius|yaw,pitch with raw fixed-point
 * values. Poses go in and come out as six raw integers in the order that SetCamera and CameraRaw
 * share.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static EasyCamera.Tests.ModHarness;

namespace EasyCamera.Tests;

/// <summary>One test for each job of the mod, driven as a player would.</summary>
public sealed class JobTests
{
    /// <summary>
    /// Its six raw values appear unchanged in a saved slot line, as in
    /// SLOT|0|Mine|1|100|200|30|400|90,45, so file checks can compare plain text.
    /// </summary>
    private static readonly int[] s_pose = { 100, 200, 30, 400, 90, 45 };
    /// <summary>
    /// All-zero pose used as the start of flights, so mid-flight values can be measured from zero.
    /// </summary>
    private static readonly int[] s_origin = new int[6];

    [Fact]
    public void Loading_writes_the_default_profile_and_unloading_removes_the_window()
    {
        using var mod = new ModHarness();
        // The harness constructor has already run one frame, so the default profile file exists
        // before any input.
        string[] lines = mod.ProfileLines();
        Assert.Equal("PROFILE|default", lines[0]);
        // Five default slots are written, and names are percent-escaped in the file, so the space
        // in Slot 5 appears as %20.
        Assert.Equal(new[] { "Mine", "Base", "Oil", "Shipyard", "Slot%205" }, lines.Skip(1).Select(l => l.Split('|')[2]));
        // Field 3 is the saved flag, and every default slot starts at 0, empty.
        Assert.All(lines.Skip(1), l => Assert.Equal("0", l.Split('|')[3]));

        mod.SetCamera(s_pose);
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        // Initializing again with true, after slot 1 was saved, must still leave a single main
        // window that shows the saved slot as #1.
        mod.Mod.Initialize(mod.Resolver, true);
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        Assert.Single(EngineHost.Windows);
        Assert.NotEqual(-1, mod.Find("Label", "#1"));

        // Once the mod is disposed, Ctrl+B opens nothing and the GUI pass draws no controls at
        // all.
        mod.Mod.Dispose();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        Assert.Empty(EngineHost.Windows);
        Assert.Empty(EngineHost.Controls);
    }

    [Fact]
    public void CtrlB_and_the_X_button_open_and_close_the_main_window()
    {
        using var mod = new ModHarness();
        Assert.False(mod.IsShown(MainWindowId));
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        Assert.True(mod.IsShown(MainWindowId));
        mod.Key(KeyCode.RightControl, KeyCode.B);
        Assert.False(mod.IsShown(MainWindowId));

        mod.Key(KeyCode.LeftControl, KeyCode.B);
        mod.Click("X");
        mod.Frame();
        Assert.False(mod.IsShown(MainWindowId));
    }

    [Fact]
    public void CtrlDigit_and_the_rows_Save_store_the_camera_pose_in_the_profile()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        mod.SetCamera(s_pose);
        // Ctrl+1 saves into slot index 0, writing the raw pose values in the same order as s_pose.
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        Assert.Equal("Mine saved.", mod.Status);
        Assert.Equal("SLOT|0|Mine|1|100|200|30|400|90,45", mod.ProfileLines()[1]);

        mod.SetCamera(-5, 6, 7, 8, -9, 10);
        mod.Click("Save", 2); // the profile row's Save comes first
        Assert.Equal("Base saved.", mod.Status);
        Assert.Equal("SLOT|1|Base|1|-5|6|7|8|-9,10", mod.ProfileLines()[2]);

        // Five added slots take the list from five to ten, so Ctrl+0 has a tenth slot to target.
        for (int i = 0; i < 5; i++)
        {
            mod.Click("+ Add empty slot");
            mod.Frame();
        }

        mod.Key(KeyCode.LeftControl, KeyCode.Alpha0);
        Assert.Equal("Slot 10 saved.", mod.Status);
        Assert.Equal("SLOT|9|Slot%2010|1|-5|6|7|8|-9,10", mod.ProfileLines()[10]);
    }

    [Fact]
    public void AltDigit_Go_and_the_mini_button_fly_the_camera_onto_the_saved_pose()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        // The first slider is flight time; at 1 s a flight lasts 60 frames of the harness's 1/60 s
        // step.
        mod.Set("Slider", 0, 1f);
        mod.SetCamera(600, 1200, 30, 400, 90, 45);
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        int[] saved = mod.CameraRaw();

        mod.SetCamera(s_origin);
        // Alt+1 takes one frame and Wait(0.5f) runs 30 more, so 31 of 60 frames have passed: x
        // must lie strictly between 0 and 600, and the main window is hidden meanwhile.
        mod.Key(KeyCode.LeftAlt, KeyCode.Alpha1);
        mod.Wait(0.5f);
        Assert.False(mod.IsShown(MainWindowId));
        Assert.InRange(mod.CameraRaw()[0], 1, 599);
        // 36 more frames bring the total to 67, past the 60-frame flight, so the pose must equal
        // the saved one exactly and the window is back.
        mod.Wait(0.6f);
        Assert.Equal(saved, mod.CameraRaw());
        Assert.True(mod.IsShown(MainWindowId));
        Assert.Equal("Camera move complete.", mod.Status);

        mod.SetCamera(s_origin);
        mod.Click("Go");
        mod.Wait(1.1f);
        Assert.Equal(saved, mod.CameraRaw());

        // Closing the main window with a saved slot brings up the mini window, whose button 1
        // starts the same flight.
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        mod.SetCamera(s_origin);
        mod.Click("1");
        mod.Wait(1.1f);
        Assert.Equal(saved, mod.CameraRaw());

        mod.SetCamera(0, 0, 0, 0, 350 * 1024, 0); // yaw 350 degrees
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha2);
        mod.SetCamera(0, 0, 0, 0, 10 * 1024, 0);
        // The flight runs from yaw 10 to a saved yaw of 350; after 31 frames the yaw must lie
        // within 10 degrees of 0, which only the 20-degree turn reaches.
        mod.Key(KeyCode.LeftAlt, KeyCode.Alpha2);
        mod.Wait(0.5f);
        Assert.InRange(mod.CameraRaw()[4], -10 * 1024, 10 * 1024); // across 0, not round by 180
    }

    [Fact]
    public void Slots_are_renamed_cleared_removed_and_added_in_the_profile()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        // The first Save is the profile row's, and it writes the renamed slot to the file.
        mod.Type("Mine", "Home");
        mod.Click("Save");
        Assert.StartsWith("SLOT|0|Home|", mod.ProfileLines()[1]);

        mod.SetCamera(s_pose);
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        // The first Clear belongs to slot 1; it sets the saved flag back to 0 and keeps the name.
        mod.Click("Clear");
        Assert.Equal("Home deleted.", mod.Status);
        Assert.StartsWith("SLOT|0|Home|0|", mod.ProfileLines()[1]);

        // Skip 1 picks the Base row's Remove; later rows move up and keep their own names.
        mod.Click("Remove", 1);
        mod.Frame();
        Assert.Equal("Base slot removed.", mod.Status);
        Assert.Equal(new[] { "Home", "Oil", "Shipyard", "Slot%205" }, mod.ProfileLines().Skip(1).Select(l => l.Split('|')[2]));

        // The new slot is named by its 1-based position, so a fresh empty Slot 5 lands at index 4,
        // beside the moved one at index 3.
        mod.Click("+ Add empty slot");
        mod.Frame();
        Assert.Equal("Slot 5 added empty.", mod.Status);
        Assert.Equal("SLOT|4|Slot%205|0|0|0|0|0|0,0", mod.ProfileLines()[5]);
    }

    [Fact]
    public void Flight_time_snaps_to_quarter_seconds_and_the_easing_changes_the_path()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        // 7.4 snaps to the nearest quarter, 7.5; 60 is shown as 1 min, and 0.1 snaps to 0, shown
        // as Instant.
        mod.Set("Slider", 0, 7.4f);
        Assert.NotEqual(-1, mod.Find("Label", "7.5s"));
        mod.Set("Slider", 0, 60f);
        Assert.NotEqual(-1, mod.Find("Label", "1 min"));
        mod.Set("Slider", 0, 0.1f);
        Assert.NotEqual(-1, mod.Find("Label", "Instant"));

        mod.Set("Slider", 0, 1f);
        // Slot 1 holds x = 6000, so the fraction of the flight can be read straight off x.
        mod.SetCamera(6000, 0, 0, 0, 0, 0);
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        var midFlight = new List<int>();
        foreach (int easing in new[] { 0, 1 })
        {
            // The toolbar picks the easing; each run restarts from the origin and waits 1 s more,
            // so the flight ends before the next run.
            mod.Set("Toolbar", 0, easing);
            mod.SetCamera(s_origin);
            mod.Key(KeyCode.LeftAlt, KeyCode.Alpha1);
            mod.Wait(0.25f);
            midFlight.Add(mod.CameraRaw()[0]);
            mod.Wait(1f);
        }

        // 16 frames of a 1 s flight: t = 0.267, smoothstep 0.175.
        Assert.InRange(midFlight[0], 1590, 1610);
        // That gives 6000 × 0.267 ≈ 1600 for the first easing, a linear blend, and 6000 × 0.175 ≈
        // 1052 for the second.
        Assert.InRange(midFlight[1], 1040, 1065);
    }

    [Fact]
    public void A_tour_flies_through_the_saved_slots_loops_and_is_canceled()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        // Slots 1 and 3 are saved at x = 100 and x = 300, with slot 2 left empty between them.
        mod.SetCamera(100, 0, 0, 0, 0, 0);
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        mod.SetCamera(300, 0, 0, 0, 0, 0);
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha3);
        mod.SetCamera(s_origin);

        mod.Click("Start tour");
        List<int> path = Fly(mod, 40);
        // The camera must pass x = 100 before it first reaches 300, and a tour without looping
        // ends resting at 300.
        Assert.InRange(path.IndexOf(100), 0, path.IndexOf(300) - 1);
        Assert.Equal(300, path.Last());
        Assert.Equal("Camera tour complete.", mod.Status);

        // With loop on, the tour flies back to 100 after reaching 300.
        mod.Click("Loop: OFF");
        mod.Click("Start tour");
        path = Fly(mod, 40);
        Assert.Contains(100, path.Skip(path.IndexOf(300)));
        // Ctrl+B during a tour cancels it, and 30 more frames leave the camera where it stopped.
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        Assert.Equal("Camera move canceled.", mod.Status);
        int[] stopped = mod.CameraRaw();
        mod.Wait(0.5f);
        Assert.Equal(stopped, mod.CameraRaw());

        // With auto-hide off, the main window stays up during the flight and shows a cancel button
        // that acts like Ctrl+B.
        mod.Click("Auto-hide: ON");
        mod.Click("Start tour");
        mod.Frame();
        mod.Click("Cancel flight (Ctrl+B)");
        Assert.Equal("Camera move canceled.", mod.Status);
    }

    [Fact]
    public void Profiles_are_saved_loaded_and_created_by_name()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        mod.SetCamera(s_pose);
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        // The profile name field becomes trip, and the profile row's Save writes the current slots
        // to trip.txt.
        mod.Type("default", "trip");
        mod.Click("Save");
        Assert.Equal("SLOT|0|Mine|1|100|200|30|400|90,45", mod.ProfileLines("trip")[1]);

        mod.Type("trip", "fresh");
        // Loading a name with no file creates that profile with empty slots and switches to it.
        mod.Click("Load");
        Assert.Equal("Profile 'fresh' created.", mod.Status);
        Assert.True(File.Exists(mod.ProfilePath("fresh")));
        Assert.NotEqual(-1, mod.Find("Label", "#1 empty"));

        mod.Type("fresh", "trip");
        mod.Click("Load");
        Assert.Equal("Profile 'trip' loaded.", mod.Status);
        Assert.NotEqual(-1, mod.Find("Label", "#1"));
    }

    [Fact]
    public void Export_writes_the_file_and_Import_lays_it_over_the_slots()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        mod.SetCamera(s_pose);
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        string path = Path.Combine(mod.ModFolder, "shared", "mine.txt");
        // The second text field is the file path; it is set to a file in a shared subfolder that
        // does not exist yet, and Export creates it.
        mod.Type(mod.Control("TextField", null, 1).Text, path);
        mod.Click("Export");
        Assert.Equal($"Exported to {path}", mod.Status);
        Assert.Equal(mod.ProfileLines(), File.ReadAllLines(path));

        // Slot 1 is cleared and a sixth slot is saved with s_pose; then a line for index 2 is
        // appended after the exported Oil line.
        mod.Click("Clear");
        mod.Click("+ Add empty slot");
        mod.Frame();
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha6);
        File.AppendAllLines(path, new[] { "SLOT|2|Far|1|7|7|7|7|7,7" });
        // Import lays the file's lines over the slots: slot 1 returns from the file, the later
        // index-2 line makes slot 3 Far, and slot 6, absent from the file, keeps its pose; the
        // profile file shows all of it.
        mod.Click("Import");
        Assert.Equal($"Imported from {path}", mod.Status);
        string[] lines = mod.ProfileLines();
        Assert.Equal("SLOT|0|Mine|1|100|200|30|400|90,45", lines[1]);
        Assert.Equal("SLOT|2|Far|1|7|7|7|7|7,7", lines[3]);
        Assert.Equal("SLOT|5|Slot%206|1|100|200|30|400|90,45", lines[6]);
    }

    [Fact]
    public void The_mini_window_shows_when_the_main_window_was_closed_with_a_saved_slot()
    {
        using var mod = new ModHarness();
        // Saving while the main window has never been closed does not show the mini window.
        mod.SetCamera(s_pose);
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        Assert.False(mod.IsShown(MiniWindowId));
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        Assert.False(mod.IsShown(MiniWindowId));
        // The mini window appears only after the main window is closed while a slot is saved, and
        // its buttons are enabled only for saved slots.
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        Assert.True(mod.IsShown(MiniWindowId));
        Assert.True(mod.Control("Button", "1").Enabled);
        Assert.False(mod.Control("Button", "2").Enabled);

        mod.SetCamera(s_origin);
        // The mini window hides while its flight runs and returns once the flight ends.
        mod.Click("1");
        mod.Frame();
        Assert.False(mod.IsShown(MiniWindowId));
        mod.Wait(0.2f);
        Assert.True(mod.IsShown(MiniWindowId));

        mod.Key(KeyCode.LeftControl, KeyCode.B);
        // With no saved slot left, closing the main window shows no mini window; Ctrl+1 then
        // brings it straight back.
        mod.Click("Clear");
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        Assert.False(mod.IsShown(MiniWindowId));

        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        Assert.True(mod.IsShown(MiniWindowId));
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        // With Mini Go off, the mini window stays hidden even though a slot is saved.
        mod.Click("Mini Go: ON");
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        Assert.False(mod.IsShown(MiniWindowId));
    }

    [Fact]
    public void The_style_panel_changes_the_windows_look_and_Reset_all_restores_it()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        mod.SetCamera(s_pose);
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        // The centre pixel at 32, 32 gives the window colour, and the corner pixel at 0, 0 starts
        // fully transparent.
        Color night = Background(mod);
        Assert.Equal(0f, Corner(mod).a);

        mod.Click("Style");
        // Opening the style panel disables the profile Load and Save; the live texture count taken
        // here must be unchanged after restyling, so textures are replaced and not added.
        int textures = EngineHost.LiveTextures;
        Assert.False(mod.Control("Button", "Load").Enabled);
        Assert.False(mod.Control("Button", "Save", 1).Enabled);
        mod.Click("Day");
        mod.Frame();
        Assert.Equal(0.90f, Background(mod).r, 2);
        mod.Click("", 2); // the third colour swatch, blue
        mod.Frame();
        Assert.Equal(0.78f, Background(mod).r, 2);
        mod.Set("Slider", 1, 0.5f);
        mod.Frame();
        Assert.Equal(0.5f, Background(mod).a, 2);
        Assert.Equal(textures, EngineHost.LiveTextures);
        // With the third slider at 0, the corner pixel takes the same 0.5 alpha as the centre.
        mod.Set("Slider", 2, 0f);
        mod.Frame();
        Assert.Equal(0.5f, Corner(mod).a, 2);

        // Reset all restores the night colour and the transparent corner, enables Load again and
        // empties every slot in the profile.
        mod.Click("Reset all");
        mod.Frame();
        Assert.Equal(night, Background(mod));
        Assert.Equal(0f, Corner(mod).a);
        Assert.Equal("All settings reset to default.", mod.Status);
        Assert.True(mod.Control("Button", "Load").Enabled);
        Assert.All(mod.ProfileLines().Skip(1), l => Assert.Equal("0", l.Split('|')[3]));
    }

    [Fact]
    public void The_window_is_resized_by_its_handle_and_moved_by_its_top_strip_within_bounds()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        mod.Mouse(EventType.MouseDown, 980, 720); // the "///" handle of the 780 x 660 window at 220, 80
        // The drag adds 300, 200 to the handle, giving 1080 by 860; a far drag stops at 1100 by
        // 900, and a drag to 0, 0 stops at 560 by 420.
        AssertRect(mod, EventType.MouseDrag, 1280, 920, 220, 80, 1080, 860);
        AssertRect(mod, EventType.MouseDrag, 2000, 2000, 220, 80, 1100, 900);
        AssertRect(mod, EventType.MouseDrag, 0, 0, 220, 80, 560, 420);
        mod.Mouse(EventType.MouseUp, 0, 0);

        // A press at y 90, 10 pixels below the top edge, grabs the strip; moving the mouse by 100,
        // 100 moves the window to 320, 180 at its last size.
        mod.Mouse(EventType.MouseDown, 400, 90);
        AssertRect(mod, EventType.MouseDrag, 500, 190, 320, 180, 560, 420);
        // A far drag clamps the position to 1840, 0, which with the 560 width puts the right edge
        // at 2400.
        AssertRect(mod, EventType.MouseDrag, 5000, -500, 1840, 0, 560, 420);
        mod.Mouse(EventType.MouseUp, 5000, -500);
    }

    [Fact]
    public void Mouse_input_over_the_mods_windows_does_not_reach_the_game()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        // A press over the main window resets the input axes so the game gets no drag; a press at
        // 100, 900 is outside it and leaves them alone.
        mod.Mouse(EventType.MouseDown, 500, 400);
        Assert.True(Input.AxesWereReset);
        mod.Mouse(EventType.MouseUp, 500, 400);
        mod.Mouse(EventType.MouseDown, 100, 900);
        Assert.False(Input.AxesWereReset);
        mod.Mouse(EventType.MouseUp, 100, 900);

        // With a saved slot and the main window closed, only the mini window is up: a scroll at
        // 50, 300 over it is absorbed, while one at 500, 400 now reaches the game.
        mod.SetCamera(s_pose);
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        mod.Mouse(EventType.ScrollWheel, 50, 300);
        Assert.True(Input.AxesWereReset);
        mod.Mouse(EventType.ScrollWheel, 500, 400);
        Assert.False(Input.AxesWereReset);
    }

    /// <summary>
    /// Runs the given number of frames and records the camera's raw x after each one, giving the
    /// path of a flight or a tour.
    /// </summary>
    private static List<int> Fly(ModHarness mod, int frames)
    {
        var path = new List<int>();
        for (int i = 0; i < frames; i++)
        {
            mod.Frame();
            path.Add(mod.CameraRaw()[0]);
        }

        return path;
    }

    /// <summary>
    /// Background reads the main window texture's centre pixel and Corner its pixel 0, 0, which
    /// shows the corner's transparency.
    /// </summary>
    private static Color Background(ModHarness mod) => mod.Window(MainWindowId).Style.normal.background.GetPixel(32, 32);

    private static Color Corner(ModHarness mod) => mod.Window(MainWindowId).Style.normal.background.GetPixel(0, 0);

    /// <summary>
    /// Sends one mouse event and runs a frame so the new rect is applied, then compares all four
    /// values as one array, so a failure shows every value at once.
    /// </summary>
    private static void AssertRect(ModHarness mod, EventType type, float mouseX, float mouseY, float x, float y, float width, float height)
    {
        mod.Mouse(type, mouseX, mouseY);
        mod.Frame();
        Rect rect = mod.Window(MainWindowId).Rect;
        Assert.Equal(new[] { x, y, width, height }, new[] { rect.x, rect.y, rect.width, rect.height });
    }
}
