using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.ViewModels;

/// <summary>
/// One row in the list of recent questions. Carries the pre-computed display
/// fields (Question, Preview, RelativeTime) alongside the full
/// <see cref="HaystackResponse"/> it was built from.
/// </summary>
public sealed class HaystackRecentItem
{
    /// <summary>The response this row was built from.</summary>
    public required HaystackResponse Response { get; init; }

    /// <summary>The asker's original question text.</summary>
    public required string Question { get; init; }

    /// <summary>True when the server found the answer.</summary>
    public required bool AnswerFound { get; init; }

    /// <summary>
    /// Pre-computed answer preview — answer text truncated to 100 chars, or
    /// "Answer not found" when <see cref="AnswerFound"/> is false.
    /// </summary>
    public required string Preview { get; init; }

    /// <summary>True when the asker's name should be shown on this row.</summary>
    public required bool ShowAskerName { get; init; }

    /// <summary>Asker's username.</summary>
    public string? AskerName { get; init; }

    /// <summary>
    /// Pre-formatted relative time string for this row, produced by
    /// <see cref="HaystackRelativeTime.Format"/>.
    /// </summary>
    public string RelativeTime { get; init; } = string.Empty;

    /// <summary>
    /// Convert a wire-shape <see cref="HaystackResponse"/> into a precomputed
    /// display row.
    /// </summary>
    public static HaystackRecentItem From(HaystackResponse response, bool showAskerName)
    {
        // Answers that are not found show a fixed label instead of the answer text.
        var preview = response.AnswerFound ? Truncate(response.Answer) : "Answer not found";
        return new HaystackRecentItem
        {
            Response        = response,
            Question        = response.Question,
            AnswerFound     = response.AnswerFound,
            Preview         = preview,
            ShowAskerName   = showAskerName && !string.IsNullOrWhiteSpace(response.UserName),
            AskerName       = response.UserName,
            RelativeTime    = HaystackRelativeTime.Format(response.CreatedAt)
        };
    }

    /// <summary>
    /// Keeps at most the first 100 characters after trimming; e.g. a 250-character answer yields a
    /// 100-character preview. Blank or null answers give an empty string.
    /// </summary>
    private static string Truncate(string? answer)
    {
        if (string.IsNullOrWhiteSpace(answer)) return string.Empty;
        var trimmed = answer.Trim();
        return trimmed.Length > 100 ? trimmed[..100] : trimmed;
    }
}

/// <summary>
/// One source row of an answer, with its display texts precomputed and the
/// locally-cached presentation it refers to, if any.
/// </summary>
public sealed class HaystackSourceItem
{
    public required int PresentationId { get; init; }
    public required string PresentationName { get; init; }
    public string? PresentationType { get; init; }
    public int? PageNumber { get; init; }
    public string Relevance { get; init; } = string.Empty;
    public double? VideoDuration { get; init; }
    public int? SpeakerCount { get; init; }
    public string? TranscriptFormat { get; init; }
    public double? Confidence { get; init; }

    /// <summary>The locally-cached presentation row, or null when there is none.</summary>
    public ZaltaNix.Data.Entities.PresentationEntity? Presentation { get; init; }

    /// <summary>True when a local presentation is available to open.</summary>
    public bool CanOpen => Presentation is not null;

    /// <summary>Drives the Quick Share button's IsEnabled in the source template.</summary>
    public bool CanQuickShare { get; init; }

    public bool CanSendEmail { get; init; }

    public bool CanCreateQr { get; init; }

    /// <summary>True when this source row is a video.</summary>
    public bool IsVideo { get; init; }

    /// <summary>
    /// Relevance label ("Direct" / "Supporting" / "Tangential" / "Unknown").
    /// </summary>
    public string RelevanceText { get; init; } = string.Empty;

    /// <summary>
    /// Detail line. Video: type/duration; non-video: type/Page N.
    /// </summary>
    public string DetailText { get; init; } = string.Empty;

    /// <summary>
    /// Accessible name for the row.
    /// </summary>
    public string AutomationName { get; init; } = string.Empty;

    /// <summary>
    /// Screen-reader summary for video sources (speaker count, transcript
    /// format, duration, confidence); null for other sources.
    /// </summary>
    public string? VideoAccessibilityDetail { get; init; }

    /// <summary>
    /// Build a precomputed source row, working out the relevance, detail and
    /// automation strings once.
    /// </summary>
    public static HaystackSourceItem From(
        HaystackSourceResponse source,
        PresentationEntity? presentation,
        bool canQuickShare,
        bool canSendEmail,
        bool canCreateQr)
    {
        // The locally cached name wins; the server's name is used only when the local one is
        // missing or blank, then a fixed fallback label.
        var name = presentation?.Name;
        if (string.IsNullOrWhiteSpace(name))
        {
            name = string.IsNullOrWhiteSpace(source.PresentationName)
                ? "Unknown Presentation"
                : source.PresentationName;
        }

        // The server's type takes precedence over the cached presentation's type; a type of
        // "Video" in any letter case marks the row as a video.
        var type = source.PresentationType ?? presentation?.Type;
        var isVideo = string.Equals(type, "Video", StringComparison.OrdinalIgnoreCase);
        var relevanceText = RelevanceDisplay(source.Relevance);
        var detailText = BuildDetail(isVideo, type, source.PageNumber, source.VideoDuration);
        var videoAccessibility = BuildVideoAccessibility(
            isVideo, source.SpeakerCount, source.TranscriptFormat, source.VideoDuration, source.Confidence);
        // The accessible name is the relevance, then the video summary if there is one, otherwise
        // the detail line, e.g. "Direct source: Deck. Slides · Page 4".
        var automationName = relevanceText + " source: " + name;
        if (!string.IsNullOrEmpty(videoAccessibility))
            automationName += ". " + videoAccessibility;
        else if (!string.IsNullOrEmpty(detailText))
            automationName += ". " + detailText;

        return new HaystackSourceItem
        {
            PresentationId        = source.PresentationId,
            PresentationName      = name,
            PresentationType      = type,
            PageNumber            = source.PageNumber,
            Relevance             = source.Relevance ?? string.Empty,
            VideoDuration         = source.VideoDuration,
            SpeakerCount          = source.SpeakerCount,
            TranscriptFormat      = source.TranscriptFormat,
            Confidence            = source.Confidence,
            Presentation          = presentation,
            IsVideo               = isVideo,
            RelevanceText         = relevanceText,
            DetailText            = detailText,
            AutomationName        = automationName,
            VideoAccessibilityDetail = videoAccessibility,
            CanQuickShare         = canQuickShare,
            CanSendEmail          = canSendEmail,
            CanCreateQr           = canCreateQr
        };
    }

    /// <summary>
    /// Case-insensitive match on the three known values; anything else, including null, shows as
    /// "Unknown".
    /// </summary>
    public static string RelevanceDisplay(string? relevance)
    {
        if (string.Equals(relevance, "direct", StringComparison.OrdinalIgnoreCase)) return "Direct";
        if (string.Equals(relevance, "supporting", StringComparison.OrdinalIgnoreCase)) return "Supporting";
        if (string.Equals(relevance, "tangential", StringComparison.OrdinalIgnoreCase)) return "Tangential";
        return "Unknown";
    }

    private static string BuildDetail(bool isVideo, string? type, int? pageNumber, double? videoDuration)
    {
        var parts = new List<string>();
        if (isVideo)
        {
            // The actual type text is used as written, so its original casing is shown; "Video" is
            // only the fallback.
            parts.Add(type ?? "Video");
            var duration = HaystackVideoDuration.Formatted(videoDuration);
            // Duration is left out when HaystackVideoDuration.Formatted returns null.
            if (duration is not null) parts.Add(duration);
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(type)) parts.Add(type);
            // Page numbers are shown only for non-video sources.
            if (pageNumber is { } p) parts.Add($"Page {p}");
        }

        return parts.Count == 0 ? string.Empty : string.Join(" · ", parts);
    }

    /// <summary>
    /// Compose the screen-reader summary for a video source: speaker count,
    /// transcript format, duration and confidence (as a percentage) when
    /// present. Returns null for non-video rows or when there is nothing to report.
    /// </summary>
    private static string? BuildVideoAccessibility(
        bool isVideo, int? speakerCount, string? transcriptFormat, double? videoDuration, double? confidence)
    {
        if (!isVideo) return null;

        var parts = new List<string>();
        // A count of zero or less is left out rather than reported as "0 speakers".
        if (speakerCount is { } count and > 0)
            parts.Add($"{count} speakers");
        if (!string.IsNullOrWhiteSpace(transcriptFormat))
            parts.Add($"Transcript format: {transcriptFormat}");
        if (HaystackVideoDuration.Formatted(videoDuration) is { } duration)
            parts.Add($"Duration: {duration}");
        // Confidence is treated as a fraction and shown as a whole percentage; e.g. 0.873 becomes
        // "Confidence: 87%". Zero or negative values are omitted.
        if (confidence is { } conf && conf > 0)
            parts.Add($"Confidence: {conf * 100:0}%");
        return parts.Count == 0 ? null : string.Join(", ", parts);
    }
}
