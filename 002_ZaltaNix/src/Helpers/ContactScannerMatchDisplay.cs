/*
 * Turns an API match_status string into a short chip label, a longer review label and a matched
 * flag. Resolve does all the mapping, and each wrapper returns one of its outputs.
 */
namespace ZaltaNix.Helpers;

/// <summary>Maps API <c>match_status</c> values to list chips and review labels.</summary>
public static class ContactScannerMatchDisplay
{
    public static string DisplayLabel(string? matchStatus)
    {
        Resolve(matchStatus, out _, out var display, out _);
        return display;
    }

    public static string ListChipLabel(string? matchStatus)
    {
        Resolve(matchStatus, out var chip, out _, out _);
        return chip;
    }

    public static bool IsMatched(string? matchStatus)
    {
        Resolve(matchStatus, out _, out _, out var matched);
        return matched;
    }

    public static void Resolve(
        string? matchStatus,
        out string chip,
        out string display,
        out bool matched)
    {
        // Only the "matched" branch sets this to true; every other status leaves it false.
        matched = false;
        // Comparisons trim and ignore case, so " MATCHED " counts; a null status is treated as ""
        // and ends as Unknown.
        var normalized = (matchStatus ?? "").Trim();
        if (normalized.Equals("matched", StringComparison.OrdinalIgnoreCase))
        {
            chip = display = "Matched";
            matched = true;
            return;
        }

        if (normalized.Equals("no_match", StringComparison.OrdinalIgnoreCase))
        {
            chip = display = "No Match";
            return;
        }

        if (normalized.Equals("ambiguous", StringComparison.OrdinalIgnoreCase))
        {
            display = "Multiple Matches";
            chip = "Multi Match";
            return;
        }

        if (normalized.Equals("insufficient_signals", StringComparison.OrdinalIgnoreCase))
        {
            display = "Insufficient Info";
            chip = "Low Info";
            return;
        }

        if (normalized.Equals("skipped", StringComparison.OrdinalIgnoreCase))
        {
            chip = display = "Skipped";
            return;
        }

        // Any other value lands here, including "possible", which HasAmbiguousCandidates treats
        // like "ambiguous".
        chip = display = "Unknown";
    }
}
