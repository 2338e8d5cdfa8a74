/*
 * Two data shapes for presentation downloads: a progress record whose setters let every value
 * change after creation, and a failure record whose init-only values are fixed once built.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text.Json;
using Bugsnag;
using ZaltaNix.Models;

namespace ZaltaNix.Services;

public sealed class PresentationDownloadState
{
    public int PresentationId { get; set; }
    public bool IsDownloading { get; set; }
    public double Progress { get; set; }
    public long BytesRead { get; set; }
    public long BytesExpected { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Nullable, so a state can have no category, unlike DownloadFailure.Category, which always
    /// holds a value.
    /// </summary>
    public DownloadErrorCategory? ErrorCategory { get; set; }
    public DownloadStatus Status { get; set; }
}

public sealed class DownloadFailure
{
    public int PresentationId { get; init; }
    /// <summary>
    /// Empty rather than null when the initializer omits it.
    /// </summary>
    public string PresentationName { get; init; } = string.Empty;
    public DownloadErrorCategory Category { get; init; }
}
