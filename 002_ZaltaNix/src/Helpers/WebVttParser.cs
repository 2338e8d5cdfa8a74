/*
 * Turns WebVTT or SRT caption text into a list of timed cues sorted by start, and reports which
 * cue text is showing at a given playback position. ParseFile reads a file and picks the SRT or
 * VTT entry point by its extension. Both entry points feed ParseCommon, which walks the lines,
 * finds cue timing lines through TryParseTimestamps and TryParseTs, collects the text lines that
 * follow with tags removed, and sorts the result. TextAt relies on that start order to stop
 * scanning early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace ZaltaNix.Helpers;

/// <summary>
/// Minimal WebVTT / SRT parser for caption overlay.
/// Supports cue blocks with HH:MM:SS.mmm or MM:SS.mmm and inline tags (stripped).
/// </summary>
public static partial class WebVttParser
{
    public readonly record struct Cue(TimeSpan Start, TimeSpan End, string Text);

    /// <summary>
    /// Matches a full timing line with either '.' or ',' before the fraction. It is used only to
    /// check whether the line after a possible cue identifier is a timing line; the actual times
    /// come from TryParseTimestamps.
    /// </summary>
    [GeneratedRegex(@"^(\d{1,2}:)?\d{1,2}:\d{2}[\.,]\d{1,3}\s+-->\s+(\d{1,2}:)?\d{1,2}:\d{2}[\.,]\d{1,3}", RegexOptions.CultureInvariant)]
    private static partial Regex TimestampLine();

    [GeneratedRegex(@"<[^>]+>", RegexOptions.CultureInvariant)]
    private static partial Regex HtmlTags();

    public static List<Cue> ParseFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            return [];
        var text = File.ReadAllText(path);
        // Only a ".srt" extension, in any letter case, selects SRT; every other extension is
        // parsed as VTT.
        return Path.GetExtension(path).Equals(".srt", StringComparison.OrdinalIgnoreCase)
            ? ParseSrt(text)
            : ParseVtt(text);
    }

    public static List<Cue> ParseVtt(string content)
        => ParseCommon(content, isVtt: true);

    public static List<Cue> ParseSrt(string content)
        => ParseCommon(content, isVtt: false);

    private static List<Cue> ParseCommon(string content, bool isVtt)
    {
        var cues = new List<Cue>();
        if (string.IsNullOrWhiteSpace(content))
            return cues;

        // Both "\r\n" and lone "\r" endings become "\n", so blank-line detection works the same
        // for every source.
        var normalized = content.Replace("\r\n", "\n").Replace('\r', '\n');
        var lines = normalized.Split('\n');
        var i = 0;
        if (isVtt && lines.Length > 0 && lines[0].TrimStart().StartsWith("WEBVTT", StringComparison.OrdinalIgnoreCase))
            i = 1;

        var tsRegex = TimestampLine();
        while (i < lines.Length)
        {
            var line = lines[i].Trim();
            if (line.Length == 0) { i++; continue; }

            // A non-timing line directly followed by a timing line is taken as a cue identifier,
            // such as the SRT counter "12", and is skipped so that the timing line is parsed next.
            if (!tsRegex.IsMatch(line) && i + 1 < lines.Length && tsRegex.IsMatch(lines[i + 1].Trim()))
            {
                i++;
                line = lines[i].Trim();
            }

            // Lines that are neither identifiers nor timings, such as WEBVTT header metadata or
            // NOTE blocks, are stepped over one line at a time.
            if (!TryParseTimestamps(line, out var start, out var end))
            {
                i++;
                continue;
            }

            i++;
            var sb = new List<string>();
            // Cue text ends at the first blank line, so a timing line followed directly by a blank
            // line gives empty text and the cue is dropped below.
            while (i < lines.Length && lines[i].Trim().Length > 0)
            {
                sb.Add(StripTags(lines[i].Trim()));
                i++;
            }

            var text = string.Join("\n", sb).Trim();
            // Cues whose end is not after their start are discarded, as are cues with no text.
            if (text.Length > 0 && end > start)
                cues.Add(new Cue(start, end, text));
        }

        // TextAt depends on this start order for its early exit.
        cues.Sort((a, b) => a.Start.CompareTo(b.Start));
        return cues;
    }

    private static bool TryParseTimestamps(string line, out TimeSpan start, out TimeSpan end)
    {
        start = default;
        end = default;
        var parts = line.Split(["-->"], StringSplitOptions.None);
        if (parts.Length < 2)
            return false;
        // Only the first token on each side is kept, so VTT cue settings are ignored: "00:01.500
        // --> 00:03.000 align:start" gives "00:03.000" for the end.
        var left = parts[0].Trim().Split(' ')[0];
        var right = parts[1].Trim().Split(' ')[0];
        return TryParseTs(left, out start) && TryParseTs(right, out end);
    }

    private static bool TryParseTs(string s, out TimeSpan ts)
    {
        s = s.Replace(',', '.');
        var parts = s.Split(':');
        try
        {
            if (parts.Length == 3)
            {
                var h = int.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
                var m = int.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
                var secMs = parts[2].Split('.');
                var sec = int.Parse(secMs[0], System.Globalization.CultureInfo.InvariantCulture);
                // The fraction is padded on the right and cut to three digits, so ".5" becomes 500
                // ms and ".1234" becomes 123 ms.
                var ms = secMs.Length > 1 ? int.Parse(secMs[1].PadRight(3, '0')[..3], System.Globalization.CultureInfo.InvariantCulture) : 0;
                ts = new TimeSpan(0, h, m, sec, ms);
                return true;
            }
            if (parts.Length == 2)
            {
                var m = int.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
                var secMs = parts[1].Split('.');
                var sec = int.Parse(secMs[0], System.Globalization.CultureInfo.InvariantCulture);
                var ms = secMs.Length > 1 ? int.Parse(secMs[1].PadRight(3, '0')[..3], System.Globalization.CultureInfo.InvariantCulture) : 0;
                ts = new TimeSpan(0, 0, m, sec, ms);
                return true;
            }
        }
        catch
        {
            // ignore malformed cue timestamps
        }

        // Reached when the string has neither two nor three colon-separated parts, or when a
        // number fails to parse.
        ts = default;
        return false;
    }

    private static string StripTags(string s) => HtmlTags().Replace(s, string.Empty);

    /// <summary>
    /// Returns the text of the active cue with the latest start, treating End as exclusive, or null
    /// if no cue is active; cues must be sorted by Start. Example: with cues 0–2s "a" and 1–3s "b",
    /// position 1.5s gives "b" and position 3s gives null.
    /// </summary>
    public static string? TextAt(IReadOnlyList<Cue> cues, TimeSpan position)
    {
        string? active = null;
        foreach (var c in cues)
        {
            if (position < c.Start)
                break;
            if (position >= c.Start && position < c.End)
                active = c.Text;
        }
        return active;
    }
}
