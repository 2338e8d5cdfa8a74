/*
 * Holds a fixed table of 56 entries: the 50 states, the District of Columbia and five territories,
 * each with a two-letter code and a name. It exposes the table sorted by name, and a picker list
 * that starts with a "None" option whose code is empty. Resolve maps free text back to a code by
 * scanning the unsorted table. Input that matches neither a code nor a name comes back trimmed but
 * otherwise unchanged, so callers cannot assume the result is two letters.
 */
namespace ZaltaNix.Helpers;

public static class UsStateData
{
    private static readonly GeoCodeOption[] Entries =
    [
        new("AL", "Alabama"), new("AK", "Alaska"), new("AZ", "Arizona"), new("AR", "Arkansas"),
        new("CA", "California"), new("CO", "Colorado"), new("CT", "Connecticut"), new("DE", "Delaware"),
        new("DC", "District of Columbia"), new("FL", "Florida"), new("GA", "Georgia"), new("HI", "Hawaii"),
        new("ID", "Idaho"), new("IL", "Illinois"), new("IN", "Indiana"), new("IA", "Iowa"),
        new("KS", "Kansas"), new("KY", "Kentucky"), new("LA", "Louisiana"), new("ME", "Maine"),
        new("MD", "Maryland"), new("MA", "Massachusetts"), new("MI", "Michigan"), new("MN", "Minnesota"),
        new("MS", "Mississippi"), new("MO", "Missouri"), new("MT", "Montana"), new("NE", "Nebraska"),
        new("NV", "Nevada"), new("NH", "New Hampshire"), new("NJ", "New Jersey"), new("NM", "New Mexico"),
        new("NY", "New York"), new("NC", "North Carolina"), new("ND", "North Dakota"), new("OH", "Ohio"),
        new("OK", "Oklahoma"), new("OR", "Oregon"), new("PA", "Pennsylvania"), new("RI", "Rhode Island"),
        new("SC", "South Carolina"), new("SD", "South Dakota"), new("TN", "Tennessee"), new("TX", "Texas"),
        new("UT", "Utah"), new("VT", "Vermont"), new("VA", "Virginia"), new("WA", "Washington"),
        new("WV", "West Virginia"), new("WI", "Wisconsin"), new("WY", "Wyoming"),
        new("AS", "American Samoa"), new("GU", "Guam"), new("MP", "Northern Mariana Islands"),
        new("PR", "Puerto Rico"), new("VI", "U.S. Virgin Islands")
    ];

    /// <summary>
    /// Sorted ignoring case, so the territories interleave alphabetically with the states. Static
    /// initializers run in textual order, and PickerItems reads this property, so it must stay
    /// declared above PickerItems.
    /// </summary>
    public static IReadOnlyList<GeoCodeOption> AllStates { get; } = Entries.OrderBy(s => s.Name,
        StringComparer.OrdinalIgnoreCase).ToArray();

    /// <summary>
    /// Holds 57 items: the empty-code "None" first, then every entry in name order.
    /// </summary>
    public static IReadOnlyList<GeoCodeOption> PickerItems { get; } =
        new[] { new GeoCodeOption(string.Empty, "None") }.Concat(AllStates).ToArray();

    /// <summary>Resolves a stored code or state name to a two-letter postal code.</summary>
    public static string Resolve(string? input)
    {
        // Null, empty and whitespace-only input all return an empty string.
        var trimmed = input?.Trim() ?? string.Empty;
        if (trimmed.Length == 0)
            return string.Empty;

        // Codes are compared after upper-casing and names ignoring case. For example, " ca " trims
        // to "ca" and upper-cases to "CA", which returns "CA"; "texas" matches a name and returns
        // "TX"; "Cal" matches nothing and is returned as "Cal".
        var upper = trimmed.ToUpperInvariant();
        foreach (var state in Entries)
        {
            if (state.Code == upper)
                return state.Code;
            if (state.Name.Equals(trimmed, StringComparison.OrdinalIgnoreCase))
                return state.Code;
        }

        return trimmed;
    }
}
