/*
 * JSON request bodies that send search analytics in batches. One wraps a list of search-query
 * records and the other a list of result-open records. Each record carries a uuid string, a
 * timestamp as a string, and a source that defaults to "windows". Property names map to snake_case
 * keys through JsonPropertyName, so renaming a C# property does not change the wire format, but
 * changing an attribute does.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Requests;

/// <summary>
/// POST body for <c>/presentation/search-events/batch</c>.
/// </summary>
public class PresentationSearchEventsBatchRequest
{
    /// <summary>
    /// Starts as an empty list, so a new request serializes an empty "events" array rather than
    /// null.
    /// </summary>
    [JsonPropertyName("events")]
    public List<PresentationSearchBatchEventPayload> Events { get; set; } = new();
}

/// <summary>
/// POST body for <c>/presentation/search-opens/batch</c>.
/// </summary>
public class PresentationSearchOpensBatchRequest
{
    [JsonPropertyName("opens")]
    public List<PresentationSearchBatchOpenPayload> Opens { get; set; } = new();
}

/// <summary>
/// Single row in <see cref="PresentationSearchEventsBatchRequest"/>.
/// </summary>
public class PresentationSearchBatchEventPayload
{
    [JsonPropertyName("uuid")]
    public string Uuid { get; set; } = string.Empty;

    /// <summary>
    /// The time is sent as a string, and its format is set by whoever fills it in; the default is
    /// empty.
    /// </summary>
    [JsonPropertyName("queried_at")]
    public string QueriedAt { get; set; } = string.Empty;

    [JsonPropertyName("query")]
    public string Query { get; set; } = string.Empty;

    [JsonPropertyName("hit_count")]
    public int HitCount { get; set; }

    [JsonPropertyName("returned_count")]
    public int ReturnedCount { get; set; }

    /// <summary>
    /// Paging and sort values are nullable and may be left unset.
    /// </summary>
    [JsonPropertyName("page_limit")]
    public int? PageLimit { get; set; }

    [JsonPropertyName("page_offset")]
    public int? PageOffset { get; set; }

    [JsonPropertyName("sort")]
    public string? Sort { get; set; }

    [JsonPropertyName("source")]
    public string Source { get; set; } = "windows";

    [JsonPropertyName("processing_time_ms")]
    public int? ProcessingTimeMs { get; set; }

    /// <summary>
    /// Nullable, unlike the batch lists, and left null unless set.
    /// </summary>
    [JsonPropertyName("result_presentation_ids")]
    public List<int>? ResultPresentationIds { get; set; }
}

/// <summary>
/// Single row in <see cref="PresentationSearchOpensBatchRequest"/>.
/// </summary>
public class PresentationSearchBatchOpenPayload
{
    [JsonPropertyName("uuid")]
    public string Uuid { get; set; } = string.Empty;

    [JsonPropertyName("presentation_id")]
    public int PresentationId { get; set; }

    [JsonPropertyName("clicked_at")]
    public string ClickedAt { get; set; } = string.Empty;

    /// <summary>
    /// Optional string, unlike Uuid which defaults to empty.
    /// </summary>
    [JsonPropertyName("search_event_uuid")]
    public string? SearchEventUuid { get; set; }

    [JsonPropertyName("query")]
    public string? Query { get; set; }

    /// <summary>
    /// Nullable rank of the opened result, left unset when unknown.
    /// </summary>
    [JsonPropertyName("result_rank")]
    public int? ResultRank { get; set; }

    [JsonPropertyName("source")]
    public string Source { get; set; } = "windows";
}
