namespace ZaltaNix.Helpers;

/// <summary>
/// Parses the web portal's <c>openInstructionsFrequency</c> value into the stored enum.
/// Unrecognized or blank values default to <see cref="OpenInstructionsFrequency.EveryTime"/>.
/// </summary>
public static class OpenInstructionsFrequencyParser
{
    public const string EveryTimeValue = "every_time";
    public const string OncePerDayValue = "once_per_day";
    public const string FirstOpenOnlyValue = "first_open_only";

    public static OpenInstructionsFrequency Resolve(string? raw)
    {
        // Matching is exact and case-sensitive, so "Once_Per_Day" falls through to EveryTime.
        return raw switch
        {
            OncePerDayValue => OpenInstructionsFrequency.OncePerDay,
            FirstOpenOnlyValue => OpenInstructionsFrequency.FirstOpenOnly,
            EveryTimeValue => OpenInstructionsFrequency.EveryTime,
            _ => OpenInstructionsFrequency.EveryTime,
        };
    }
}
