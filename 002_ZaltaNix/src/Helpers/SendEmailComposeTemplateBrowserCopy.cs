namespace ZaltaNix.Helpers;

/// <summary>Text of the email template browser: brand picker values, card captions and empty states.</summary>
public static class SendEmailComposeTemplateBrowserCopy
{
    /// <summary>The brand picker entry that means "no brand filter".</summary>
    public const string AllBrandsChoice = "All Brands";

    public readonly record struct EmptyState(string Title, string Description, bool ShowClearFilters);

    /// <summary>Picker entry for a stored brand; no brand selects "All Brands".</summary>
    public static string ToBrandChoice(string? brandName) =>
        string.IsNullOrWhiteSpace(brandName) ? AllBrandsChoice : brandName.Trim();

    /// <summary>Brand to filter by for a picker entry; "All Brands" or blank means none.</summary>
    public static string? ToBrandFilterValue(string? choice) =>
        string.IsNullOrWhiteSpace(choice) || string.Equals(choice.Trim(), AllBrandsChoice, StringComparison.Ordinal)
            ? null
            : choice.Trim();

    /// <summary>Subject line as shown on a card; null when the template has none.</summary>
    public static string? DisplaySubject(string? subject) =>
        string.IsNullOrWhiteSpace(subject) ? null : subject.Trim();

    /// <summary>"Expires: Mar 5, 2026", or null without an expiry.</summary>
    public static string? FormatExpiresDate(DateTime? expiresAt) =>
        expiresAt is { } date ? $"Expires: {date:MMM d, yyyy}" : null;

    /// <summary>Brand, expiry and an optional extra part joined by " · "; blank parts are left out.</summary>
    public static string FormatCaption(string? brandName, DateTime? expiresAt, string? extra)
    {
        var parts = new List<string>(3);
        if (!string.IsNullOrWhiteSpace(brandName))
            parts.Add(brandName.Trim());
        if (FormatExpiresDate(expiresAt) is { } expires)
            parts.Add(expires);
        if (!string.IsNullOrWhiteSpace(extra))
            parts.Add(extra.Trim());
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Empty grid text. A search or brand filter explains itself and offers to clear filters; the
    /// share-link rule shows the caller's share-link message; otherwise the segment decides.
    /// </summary>
    public static EmptyState ResolveEmpty(
        bool hasSearch,
        bool hasBrandFilter,
        bool requiresShareLinkTag,
        string? shareLinkMessage,
        SendEmailComposeTemplateBrowserSegment segment)
    {
        if (hasSearch || hasBrandFilter)
        {
            return new EmptyState(
                "No Results",
                hasSearch ? "No templates match your search." : "No templates match this brand.",
                ShowClearFilters: true);
        }

        if (requiresShareLinkTag)
        {
            return new EmptyState(
                "No Matching Templates",
                shareLinkMessage ?? SendEmailShareLinkFilterMessaging.EmptyMessage(null),
                ShowClearFilters: false);
        }

        return segment switch
        {
            SendEmailComposeTemplateBrowserSegment.Featured => new EmptyState(
                "No Featured Templates", "No templates are featured for this team yet.", false),
            SendEmailComposeTemplateBrowserSegment.Recent => new EmptyState(
                "No Recent Templates", "Templates you send appear here.", false),
            _ => new EmptyState("No Templates", "No email templates are available for this team.", false),
        };
    }
}
