using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <summary>
/// Decides which presentations take part in a "download all" action.
/// </summary>
public static class DownloadAllEligibility
{
    /// <summary>
    /// A presentation qualifies when it is not installed, not downloading and has a content pack.
    /// </summary>
    public static bool IsCandidate(PresentationEntity presentation)
    {
        ArgumentNullException.ThrowIfNull(presentation);

        if (presentation.Installed)
        {
            return false;
        }

        // Exact, case-sensitive match; a status of "downloading" would not exclude the
        // presentation.
        if (string.Equals(presentation.Status, "Downloading", StringComparison.Ordinal))
        {
            return false;
        }

        return UrlPresentation.HasContentPack(presentation);
    }

    /// <summary>
    /// Stops at the first candidate rather than building the full list like Collect.
    /// </summary>
    public static bool Any(IReadOnlyList<PresentationEntity> presentations)
    {
        ArgumentNullException.ThrowIfNull(presentations);

        for (var i = 0; i < presentations.Count; i++)
        {
            if (IsCandidate(presentations[i]))
            {
                return true;
            }
        }

        return false;
    }

    public static List<PresentationEntity> Collect(IReadOnlyList<PresentationEntity> presentations)
    {
        ArgumentNullException.ThrowIfNull(presentations);

        var result = new List<PresentationEntity>();
        for (var i = 0; i < presentations.Count; i++)
        {
            var presentation = presentations[i];
            if (IsCandidate(presentation))
            {
                result.Add(presentation);
            }
        }

        return result;
    }
}
