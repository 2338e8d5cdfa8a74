using ZaltaNix.Models.Responses;

namespace ZaltaNix.Helpers;

/// <summary>
/// Email fragment rules of a share template. A template with the singular fragment tag takes
/// exactly one fragment; one with the plural tag takes between its min and max (0 = no bound).
/// </summary>
public static class SendEmailFragmentValidation
{
    public static bool RequiresFragments(ShareTemplateResponse? template) =>
        template is not null && (template.HasEmailFragmentTag || template.HasEmailFragmentsTag);

    /// <summary>Only the singular tag: picking a fragment replaces the previous pick.</summary>
    public static bool IsSingleSelectMode(ShareTemplateResponse template) =>
        template.HasEmailFragmentTag && !template.HasEmailFragmentsTag;

    /// <summary>True when the template takes no fragments or the count is within its bounds.</summary>
    public static bool IsSelectionComplete(int selectedCount, ShareTemplateResponse? template) =>
        ValidationMessage(selectedCount, template) is null;

    /// <summary>Why the count does not fit the template; null when it fits or none are needed.</summary>
    public static string? ValidationMessage(int selectedCount, ShareTemplateResponse? template)
    {
        if (!RequiresFragments(template))
            return null;

        var (min, max) = Bounds(template!);
        if (min == 1 && max == 1)
            return selectedCount == 1 ? null : "Select one fragment.";
        if (selectedCount < min)
            return $"Select at least {Count(min)}.";
        if (max > 0 && selectedCount > max)
            return $"Select no more than {Count(max)}.";
        return null;
    }

    /// <summary>What the template asks for, e.g. "Select 1 to 3 fragments."; null when it asks nothing.</summary>
    public static string? RequirementMessage(ShareTemplateResponse? template)
    {
        if (!RequiresFragments(template))
            return null;

        var (min, max) = Bounds(template!);
        return (min, max) switch
        {
            (1, 1) => "Select one fragment.",
            ( > 0, > 0) when min == max => $"Select {Count(min)}.",
            ( > 0, > 0) => $"Select {min} to {max} fragments.",
            ( > 0, _) => $"Select at least {Count(min)}.",
            (_, > 0) => $"Select up to {Count(max)}.",
            _ => null,
        };
    }

    private static (int Min, int Max) Bounds(ShareTemplateResponse template)
    {
        if (IsSingleSelectMode(template))
            return (1, 1);
        var min = Math.Max(0, template.MinEmailFragments);
        var max = Math.Max(0, template.MaxEmailFragments);
        // A max below the min cannot be met; the min wins.
        return (min, max > 0 && max < min ? min : max);
    }

    private static string Count(int n) => n == 1 ? "1 fragment" : $"{n} fragments";
}
