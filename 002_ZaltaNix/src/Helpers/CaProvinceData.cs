/*
 * Holds a fixed list of Canadian province and territory codes with their names. It provides a
 * name-sorted list, a picker list headed by "None", and a lookup that turns a code or name into
 * its code.
 */
using ZaltaNix.Models;

namespace ZaltaNix.Helpers;

/// <summary>
/// Static fallback list of Canadian provinces and territories.
/// </summary>
public static class CaProvinceData
{
    private static readonly GeoCodeOption[] Entries =
    [
        new("AB", "Alberta"),
        new("BC", "British Columbia"),
        new("MB", "Manitoba"),
        new("NB", "New Brunswick"),
        new("NL", "Newfoundland and Labrador"),
        new("NS", "Nova Scotia"),
        new("ON", "Ontario"),
        new("PE", "Prince Edward Island"),
        new("QC", "Quebec"),
        new("SK", "Saskatchewan"),
        new("NT", "Northwest Territories"),
        new("NU", "Nunavut"),
        new("YT", "Yukon")
    ];

    /// <summary>
    /// Sorted by name, so Yukon ends up last.
    /// </summary>
    public static IReadOnlyList<GeoCodeOption> AllProvinces { get; } = Entries
        .OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
        .ToArray();

    /// <summary>
    /// The "None" entry has an empty code, which matches what Resolve returns for blank input.
    /// </summary>
    public static IReadOnlyList<GeoCodeOption> PickerItems { get; } =
        new[] { new GeoCodeOption("", "None") }
            .Concat(AllProvinces)
            .ToArray();

    /// <summary>
    /// " qc " and "quebec" both give "QC". Unknown input is returned trimmed but otherwise
    /// unchanged.
    /// </summary>
    public static string Resolve(string? input)
    {
        var raw = input?.Trim() ?? "";
        if (raw.Length == 0)
            return "";

        var upper = raw.ToUpperInvariant();
        foreach (var option in Entries)
        {
            if (option.Code == upper)
                return option.Code;
            if (option.Name.Equals(raw, StringComparison.OrdinalIgnoreCase))
                return option.Code;
        }

        return raw;
    }
}
