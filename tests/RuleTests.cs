/*
 * Checks the mod's refusals and limits through the same harness: a missing camera, empty slots,
 * the 1-to-50 slot range, the two-slot minimum for tours, file paths outside the mod folder and
 * malformed profile lines. Each test reads the status text, whether buttons are enabled, or the
 * slot labels and names from the last GUI pass.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace EasyCamera.Tests;

/// <summary>The error paths and rules that the jobs rest on.</summary>
public sealed class RuleTests
{
    [Fact]
    public void Without_a_camera_save_go_and_tour_say_it_is_not_found()
    {
        // The resolver has no camera state, so each action that needs a pose reports it as
        // missing.
        using var mod = new ModHarness(withCamera: false);
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        Assert.Equal("Camera state not found yet.", mod.Status);
        // Loading the profile between attempts replaces the status, so each assertion sees the
        // message from its own attempt.
        mod.Click("Load");
        mod.Key(KeyCode.LeftAlt, KeyCode.Alpha1);
        Assert.Equal("Camera state not found yet.", mod.Status);
        mod.Click("Load");
        mod.Click("Start tour");
        Assert.Equal("Camera state not found yet.", mod.Status);
        // The failed save wrote nothing, so slot 1 is still empty.
        Assert.StartsWith("SLOT|0|Mine|0|", mod.ProfileLines()[1]);
    }

    [Fact]
    public void An_empty_slot_cannot_be_flown_to_or_cleared()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        mod.Key(KeyCode.LeftAlt, KeyCode.Alpha2);
        Assert.Equal("Base is empty.", mod.Status);
        // Skip 1 picks the Base row's Go and Clear; its Save needs skip 2 because the profile
        // row's Save comes first.
        Assert.False(mod.Control("Button", "Go", 1).Enabled);
        Assert.False(mod.Control("Button", "Clear", 1).Enabled);
        Assert.True(mod.Control("Button", "Save", 2).Enabled);
    }

    [Fact]
    public void The_slot_list_keeps_one_slot_and_stops_at_fifty()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        for (int i = 0; i < 5; i++)
        {
            mod.Click("Remove");
            mod.Frame();
        }

        // After five removals one slot is left, and its Remove is disabled.
        Assert.False(mod.Control("Button", "Remove").Enabled);
        Assert.NotEqual(-1, mod.Find("Label", "1/50"));

        // A profile holding only index 49 is padded to 50 slots on load, so the add button is
        // disabled and clicking it changes nothing.
        File.WriteAllLines(mod.ProfilePath("big"), new[] { "SLOT|49|Last|0|0|0|0|0|0,0" });
        mod.Type("default", "big");
        mod.Click("Load");
        mod.Click("+ Add empty slot");
        mod.Frame();
        Assert.NotEqual(-1, mod.Find("Label", "50/50"));
        Assert.False(mod.Control("Button", "+ Add empty slot").Enabled);
    }

    [Fact]
    public void A_tour_needs_two_saved_slots()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        // With no saved slot the tour refuses with one message; with one saved slot it gives the
        // two-slot message.
        mod.Click("Start tour");
        Assert.Equal("Tour needs saved slots.", mod.Status);
        mod.Key(KeyCode.LeftControl, KeyCode.Alpha1);
        mod.Click("Start tour");
        Assert.Equal("Tour needs at least 2 saved slots.", mod.Status);
    }

    [Fact]
    public void Import_and_export_take_only_paths_inside_the_mod_folder()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        // A path of a single space counts as empty.
        mod.Type(mod.Control("TextField", null, 1).Text, " ");
        mod.Click("Export");
        Assert.Equal("File path is empty.", mod.Status);

        string outside = Path.Combine(mod.DataFolder, "outside.txt");
        mod.Type(" ", outside);
        mod.Click("Export");
        Assert.Equal("File must be inside the EasyCamera mod folder.", mod.Status);

        // The .. resolves to the parent of the mod folder, which both Export and Import reject.
        string traversal = Path.Combine(mod.ModFolder, "..", "outside.txt");
        mod.Type(outside, traversal);
        mod.Click("Export");
        Assert.Equal("File must be inside the EasyCamera mod folder.", mod.Status);
        mod.Click("Import");
        Assert.Equal("File must be inside the EasyCamera mod folder.", mod.Status);
        // No file was written beside the mod folder, where the traversal path leads.
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(mod.ModFolder)));
    }

    [Fact]
    public void A_bad_number_in_a_slot_line_stops_loading_and_keeps_the_earlier_lines()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        // The second line has x in a pose field, which stops the load with a failure status.
        File.WriteAllLines(mod.ProfilePath("bad"), new[] { "SLOT|0|Kept|1|1|2|3|4|5,6", "SLOT|1|Broken|1|x|2|3|4|5,6" });
        mod.Type("default", "bad");
        mod.Click("Load");
        Assert.StartsWith("Load failed: ", mod.Status);
        // Lines read before the failure stay loaded.
        Assert.NotEqual(-1, mod.Find("TextField", "Kept"));
        Assert.Equal(-1, mod.Find("TextField", "Broken"));

        // The same file is inside the mod's profiles folder, so Import passes the path check and
        // then fails the same way.
        mod.Type(mod.Control("TextField", null, 1).Text, mod.ProfilePath("bad"));
        mod.Click("Import");
        Assert.StartsWith("Import failed: ", mod.Status);
    }

    [Fact]
    public void Slot_lines_of_the_wrong_shape_are_skipped_and_a_high_index_pads_the_list()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        // The first line has one field too few, index 50 is past the limit and -1 is below it; all
        // three are skipped without failing the load.
        File.WriteAllLines(mod.ProfilePath("odd"), new[]
        {
            "SLOT|0|Short|1|1|2|3|4",
            "SLOT|50|Far|1|1|2|3|4|5,6",
            "SLOT|-1|Negative|1|1|2|3|4|5,6",
            "SLOT|7|Eighth|1|1|2|3|4|5,6",
        });
        mod.Type("default", "odd");
        mod.Click("Load");
        Assert.Equal("Profile 'odd' loaded.", mod.Status);
        // Index 7 pads the list to 8 slots and fills the gap with default names such as Slot 6 and
        // Slot 7.
        Assert.NotEqual(-1, mod.Find("Label", "8/50"));
        foreach (string name in new[] { "Mine", "Slot 6", "Slot 7", "Eighth" })
        {
            Assert.NotEqual(-1, mod.Find("TextField", name));
        }

        Assert.Equal(-1, mod.Find("TextField", "Short"));
        Assert.Equal(-1, mod.Find("TextField", "Far"));
        Assert.Equal(-1, mod.Find("TextField", "Negative"));
    }

    [Fact]
    public void Names_with_separators_round_trip_and_profile_names_are_sanitized()
    {
        using var mod = new ModHarness();
        mod.Key(KeyCode.LeftControl, KeyCode.B);
        // A name holding the field separator is saved and loaded back unchanged, so the file must
        // store it escaped.
        mod.Type("Mine", "a|b");
        mod.Click("Save");
        mod.Click("Load");
        Assert.NotEqual(-1, mod.Find("TextField", "a|b"));

        // The slash becomes an underscore in the file name x_y.txt, while the header keeps the
        // name escaped as x%2Fy.
        mod.Type("default", "x/y");
        mod.Click("Save");
        Assert.Equal("PROFILE|x%2Fy", mod.ProfileLines("x_y")[0]);
    }
}
