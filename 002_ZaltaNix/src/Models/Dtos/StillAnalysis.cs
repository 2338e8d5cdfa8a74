using ZaltaNix.Helpers;

namespace ZaltaNix.Models.Dtos;

/// <summary>
/// Result of looking at one captured badge still: the decoded badge code (null when none was
/// read) and which capture path handles it.
/// </summary>
public sealed record StillAnalysis(string? BadgeCode, LeadCapturePath Path);
