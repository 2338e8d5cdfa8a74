namespace ZaltaNix.Helpers;

/// <summary>Label choices of the content library filter and the label match used by search.</summary>
public static class PresentationLabelFilter
{
    public const string AllLabels = "All labels";

    /// <summary>
    /// "All labels" followed by the label names, blank ones dropped, names that differ only in
    /// case listed once, sorted without regard to case.
    /// </summary>
    public static IReadOnlyList<string> Options(IEnumerable<string?> names)
    {
        var result = new List<string> { AllLabels };
        if (names is null)
            return result;
        result.AddRange(names
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Select(n => n!.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase));
        return result;
    }

    /// <summary>True when the search text occurs in the label's name or slug, ignoring case.</summary>
    public static bool MatchesNameOrSlug(string? name, string? slug, string? needle)
    {
        var text = needle?.Trim();
        if (string.IsNullOrEmpty(text))
            return false;
        return (name?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false)
               || (slug?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false);
    }
}
