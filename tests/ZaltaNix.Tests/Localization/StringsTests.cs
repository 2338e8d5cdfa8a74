/*
 * Checks the localized string table in two ways. Reflection confirms that every public static
 * string property of Strings resolves to real text. Formatting confirms that several format keys
 * carry the arguments their callers pass.
 */
using System.Globalization;
using System.Reflection;
using ZaltaNix.Localization;

namespace ZaltaNix.Tests.Localization;

public class StringsTests
{
    [Fact]
    public void EveryKeyStringsReads_ResolvesToText()
    {
        // Keys are found by reflection, so a newly added string property is checked here with no
        // change to the test.
        var keys = typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.PropertyType == typeof(string))
            .ToList();

        Assert.NotEmpty(keys);
        var unresolved = keys
            .Where(p => p.GetValue(null) is not string text || string.IsNullOrWhiteSpace(text) || text == p.Name)
            .Select(p => p.Name)
            .ToList();
        Assert.Empty(unresolved);
    }

    [Fact]
    public void FormatKeys_FillTheArgumentsTheirCallersPass()
    {
        var previous = CultureInfo.CurrentUICulture;
        // The invariant UI culture keeps the formatted output independent of the machine's
        // language. The finally block restores the previous culture so later code on this thread
        // does not inherit it.
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        try
        {
            // The arguments 13 and 5 must appear as 13:05, so the minute is shown with two digits.
            Assert.Contains("13:05", Strings.Format("Settings_Sync_Next", 13, 5));
            Assert.Contains("7", Strings.Format("Settings_Diagnostics_Cooldown", 7));
            Assert.Contains("Deck", Strings.Format("Playlist_CopySuggested", "Deck"));
            Assert.Contains("Deck", Strings.Format("Playlist_DeleteMessage", "Deck"));
            Assert.Contains("Team B", Strings.Format("Shell_TeamSwitch_Loading", "Team B"));
            // This key is read as a property and filled by string.Format directly instead of
            // through Strings.Format.
            Assert.Contains("Ann", string.Format(Strings.Shell_Profile_MenuNameFormat, "Ann"));
        }
        finally
        {
            CultureInfo.CurrentUICulture = previous;
        }
    }
}
