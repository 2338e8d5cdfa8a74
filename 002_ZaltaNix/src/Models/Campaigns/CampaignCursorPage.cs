/*
 * Maps one page of campaigns and its meta block from JSON. It then exposes the next-page cursor
 * and a total count, taking the total from whichever meta shape the reply used.
 */
using System.Text.Json.Serialization;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Models.Campaigns;

/// <summary>Paginated envelope of campaigns.</summary>
public sealed class CampaignCursorPage {
    [JsonPropertyName("data")]
    public List<CampaignResponse> Data { get; set; } = [];

    [JsonPropertyName("meta")]
    public CampaignPageMeta Meta { get; set; }

    /// <summary>Cursor for the next request (<c>null</c> on the last page).</summary>
    public string NextCursor => Meta?.Cursor?.Next;

    /// <summary>
    /// Prefers meta.pagination.total and falls back to meta.total. It is null when meta is absent
    /// or neither key is set.
    /// </summary>
    public int? Total => Meta?.Pagination?.Total ?? Meta?.Total;
}

public sealed class CampaignPageMeta
{
    [JsonPropertyName("cursor")]
    public LeadRetrievalCursor Cursor { get; set; }

    [JsonPropertyName("pagination")]
    public CampaignPaginationMeta Pagination { get; set; }

    [JsonPropertyName("total")]
    public int? Total { get; set; }
}

public sealed class CampaignPaginationMeta
{
    [JsonPropertyName("total")]
    public int? Total { get; set; }
}
