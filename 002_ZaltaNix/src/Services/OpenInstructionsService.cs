/*
 * Controls when a presentation's pre-open instructions are shown. Seen-state is stored in settings
 * under a key built from the presentation id and a hash of the trimmed text. ShouldShow and
 * RecordSeen resolve the frequency the same way and compute the same key, so a record written by
 * one is found by the other. Any edit to the text produces a new key with nothing stored under it.
 * TodayLocalString supplies the day stamp, using a clock and calendar that can be injected.
 */
using System.Security.Cryptography;
using System.Text;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;

namespace ZaltaNix.Services;

/// <summary>
/// Decides whether pre-open instructions should be shown and records acknowledgement.
/// Seen-state is stored locally per presentation; the text-version key makes the
/// "once per day" and "first open only" rules self-expire when staff edit the copy.
/// </summary>
public sealed class OpenInstructionsService
{
    private const string StoragePrefix = "ml_open_instructions";

    private readonly ISettingsService _settings;
    private readonly TimeProvider _time;
    private readonly System.Globalization.Calendar _calendar;

    public OpenInstructionsService(ISettingsService settings)
        : this(settings, TimeProvider.System, System.Globalization.CultureInfo.CurrentCulture.Calendar)
    {
    }

    public OpenInstructionsService(
        ISettingsService settings,
        TimeProvider time,
        System.Globalization.Calendar? calendar = null)
    {
        _settings = settings;
        _time = time;
        _calendar = calendar ?? System.Globalization.CultureInfo.CurrentCulture.Calendar;
    }

    public bool ShouldShow(int presentationId, string? instructions, string? frequencyRaw)
    {
        var text = NormalizedText(instructions);
        if (text.Length == 0)
            return false;

        var frequency = OpenInstructionsFrequencyParser.Resolve(frequencyRaw);
        var key = StorageKey(presentationId, text);
        var stored = _settings.GetValue<string?>(key, null);

        // EveryTime and unrecognised frequencies always show. FirstOpenOnly shows until any value
        // is stored. OncePerDay shows unless the stored value exactly equals today's stamp.
        return frequency switch
        {
            OpenInstructionsFrequency.EveryTime => true,
            OpenInstructionsFrequency.FirstOpenOnly => string.IsNullOrEmpty(stored),
            OpenInstructionsFrequency.OncePerDay => string.IsNullOrEmpty(stored)
                || !string.Equals(stored, TodayLocalString(), StringComparison.Ordinal),
            _ => true
        };
    }

    public void RecordSeen(int presentationId, string? instructions, string? frequencyRaw)
    {
        var text = NormalizedText(instructions);
        if (text.Length == 0)
            return;

        var frequency = OpenInstructionsFrequencyParser.Resolve(frequencyRaw);
        var key = StorageKey(presentationId, text);

        switch (frequency)
        {
            case OpenInstructionsFrequency.EveryTime:
                return;
            case OpenInstructionsFrequency.OncePerDay:
                // The save's task is not awaited, so this method neither waits for the write nor
                // observes its failure.
                _ = _settings.SetValueAsync(key, TodayLocalString());
                return;
            case OpenInstructionsFrequency.FirstOpenOnly:
                _ = _settings.SetValueAsync(key, "1");
                return;
        }
    }

    public static string NormalizedText(string? instructions) => (instructions ?? string.Empty).Trim();

    public static string TextVersionKey(string text)
    {
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(text));
        // Only the first 8 of the 32 hash bytes are kept, giving 16 lowercase hex characters, so a
        // key is ml_open_instructions:42: followed by those characters.
        return Convert.ToHexStringLower(bytes.AsSpan(0, 8));
    }

    public static string StorageKey(int presentationId, string instructionsText)
        => $"{StoragePrefix}:{presentationId}:{TextVersionKey(instructionsText)}";

    public string TodayLocalString()
    {
        var now = _time.GetLocalNow().DateTime;
        var y = _calendar.GetYear(now);
        var m = _calendar.GetMonth(now);
        var d = _calendar.GetDayOfMonth(now);
        // Year, month and day come from the configured calendar and are zero-padded, so year 12,
        // month 3, day 7 formats as 0012-03-07.
        return $"{y:D4}-{m:D2}-{d:D2}";
    }
}
