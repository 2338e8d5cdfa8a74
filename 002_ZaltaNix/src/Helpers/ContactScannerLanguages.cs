namespace ZaltaNix.Helpers;

/// <summary>
/// OCR language choices for the Contact Scanner. <c>English</c> is the default and persisted key.
/// </summary>
public static class ContactScannerLanguages
{
    public const string DefaultKey = "English";

    /// <summary>Persisted setting value and API hint string.</summary>
    public static readonly IReadOnlyList<(string Key, string Display)> All =
    [
        ("Arabic", "Arabic"),
        ("Dutch", "Dutch"),
        // Intentional: English's display label IS the word "English" (and it is the default key).
        ("English", "English"),
        ("French", "French"),
        ("German", "German"),
        ("Greek", "Greek"),
        ("Italian", "Italian"),
        ("Portuguese", "Portuguese"),
        ("Spanish", "Spanish"),
    ];

    /// <summary>
    /// Accepts a stored key in any case or a two-letter code; empty or unrecognised input falls
    /// back to English so the API always gets a listed key.
    /// </summary>
    public static string ToApiHint(string? stored)
    {
        var value = stored?.Trim();
        if (string.IsNullOrEmpty(value))
            return DefaultKey;

        foreach (var (key, _) in All)
        {
            if (string.Equals(key, value, StringComparison.OrdinalIgnoreCase))
                return key;
        }

        return value.ToLowerInvariant() switch
        {
            "en" => DefaultKey,
            "es" => "Spanish",
            "fr" => "French",
            "de" => "German",
            "pt" => "Portuguese",
            "ar" => "Arabic",
            "nl" => "Dutch",
            "el" => "Greek",
            "it" => "Italian",
            _ => DefaultKey,
        };
    }

    public static IReadOnlyList<(string Key, string Display)> Filter(string? searchText)
    {
        var term = searchText?.Trim();
        if (string.IsNullOrEmpty(term))
            return All;

        // Matches on the display text using the current culture, not the key.
        return All.Where(l => l.Display.Contains(term, StringComparison.CurrentCultureIgnoreCase)).ToList();
    }
}
