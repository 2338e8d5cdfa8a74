using ZaltaNix.Models.Responses;

namespace ZaltaNix.Helpers;

/// <summary>
/// The template browser's filter: the brand picked (null = all brands) and how a segment, a search
/// and the brand narrow the templates down.
/// </summary>
public sealed class SendEmailComposeTemplateFilter
{
    public string? BrandName { get; set; }

    /// <summary>Distinct brand names of the templates, trimmed, sorted without regard to case.</summary>
    public static IReadOnlyList<string> AvailableBrands(IEnumerable<ShareTemplateResponse> templates) =>
        templates.Select(t => t.EffectiveBrandName?.Trim())
            .OfType<string>()
            .Distinct(StringComparer.Ordinal)
            .OrderBy(b => b, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Templates of the segment (featured ones of all, the recent list, or all) that are selectable,
    /// of the filter's brand, and whose name, subject or brand contains every word of the search.
    /// Order is the segment's own.
    /// </summary>
    public static IReadOnlyList<ShareTemplateResponse> Apply(
        SendEmailComposeTemplateBrowserSegment segment,
        IReadOnlyList<ShareTemplateResponse> all,
        IReadOnlyList<ShareTemplateResponse> recent,
        string? searchText,
        SendEmailComposeTemplateFilter filter,
        Func<ShareTemplateResponse, bool> isSelectable)
    {
        IEnumerable<ShareTemplateResponse> source = segment switch
        {
            SendEmailComposeTemplateBrowserSegment.Featured => all.Where(t => t.IsFeatured),
            SendEmailComposeTemplateBrowserSegment.Recent => recent,
            _ => all,
        };

        var brand = string.IsNullOrWhiteSpace(filter.BrandName) ? null : filter.BrandName.Trim();
        var words = (searchText ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        return source
            .Where(isSelectable)
            .Where(t => brand is null || string.Equals(t.EffectiveBrandName?.Trim(), brand, StringComparison.Ordinal))
            .Where(t => words.All(w => Contains(t.Name, w) || Contains(t.Subject, w) || Contains(t.BrandName, w)))
            .ToList();
    }

    private static bool Contains(string? text, string word) =>
        text is not null && text.Contains(word, StringComparison.OrdinalIgnoreCase);
}
