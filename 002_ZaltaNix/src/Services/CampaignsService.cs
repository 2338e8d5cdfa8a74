/*
 * Wraps the campaign API for list, detail, message and action calls. Lists come back as cursor
 * pages straight from the API. A single campaign is decoded from either a wrapped or a bare JSON
 * object. Campaign messages go through the sent-emails search, filtered by campaign and by the
 * user id held in settings, so that id must be set first.
 */
using Microsoft.Extensions.Logging;

using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Models.Campaigns;
using ZaltaNix.Models.SentEmails;
using ZaltaNix.Serialization;

using System.Text.Json;

namespace ZaltaNix.Services;

/// <summary>
/// Campaign and campaign-message access (online-primary).
/// Mirrors web Core <c>GET api/user-mailcoach-campaigns</c> and campaign message views.
/// </summary>
public sealed class CampaignsService
{
    public const int DefaultPageSize = 50;

    private readonly IZaltaNixApi _api;
    private readonly SentEmailsService _sentEmails;
    private readonly ISettingsService _settings;
    private readonly IConnectivityService _connectivity;
    private readonly ILogger<CampaignsService> _logger;

    public CampaignsService(
        IZaltaNixApi api,
        SentEmailsService sentEmails,
        ISettingsService settings,
        IConnectivityService connectivity,
        ILogger<CampaignsService> logger)
    {
        _api = api;
        _sentEmails = sentEmails;
        _settings = settings;
        _connectivity = connectivity;
        _logger = logger;
    }

    /// <summary>
    /// Exposed for callers; none of this class's own methods check it before calling the API.
    /// </summary>
    public bool IsOnline => _connectivity.IsConnected;

    /// <summary>Campaign messages in Core are SentEmail rows filtered by campaign_id and sender_id.</summary>
    public bool TryGetSenderId(out int senderId)
    {
        // Only a positive user id counts; a null, zero or negative id returns false with senderId
        // set to 0.
        if (_settings.UserId is { } id && id > 0)
        {
            senderId = id;
            return true;
        }
        senderId = 0;
        return false;
    }

    public async Task<CampaignCursorPage> FetchCampaignsAsync(
        string? cursor = null,
        int perPage = DefaultPageSize,
        CancellationToken ct = default)
    {
        // Logs only whether a cursor was supplied, never its value.
        _logger.LogDebug("Campaigns list cursor={HasCursor}", cursor is not null);
        return await _api.GetUserMailcoachCampaignsAsync(perPage, cursor);
    }

    public async Task<CampaignResponse> FetchCampaignAsync(int id, CancellationToken ct = default)
    {
        var raw = await _api.GetMailcoachCampaignAsync(id);
        var options = ApiJsonOptions.Create();

        // Accepts two response shapes: an object with a "data" object is unwrapped, and anything
        // else is deserialized as the campaign itself.
        if (raw.ValueKind == JsonValueKind.Object &&
            raw.TryGetProperty("data", out var data) &&
            data.ValueKind == JsonValueKind.Object)
        {
            var campaign = JsonSerializer.Deserialize<CampaignResponse>(data, options)
                ?? throw new InvalidOperationException($"Could not decode campaign {id}.");
            // Backfills the id when the payload lacks it and it decodes as 0, e.g. fetching
            // campaign 17 with no id field yields Id 17.
            if (campaign.Id == 0)
                campaign.Id = id;
            return campaign;
        }

        // A null deserialization result throws, naming the requested id.
        var envelope = JsonSerializer.Deserialize<CampaignResponse>(raw, options)
            ?? throw new InvalidOperationException($"Could not decode campaign {id}.");
        if (envelope.Id == 0)
            envelope.Id = id;
        return envelope;
    }

    public async Task<CampaignMessagesPage> FetchCampaignMessagesAsync(
        int campaignId,
        string? cursor = null,
        int perPage = DefaultPageSize,
        CancellationToken ct = default)
    {
        // Messages are scoped to the current sender, so without a positive user id this throws
        // instead of querying.
        if (!TryGetSenderId(out var senderId))
        {
            throw new InvalidOperationException(
                "sender_id is required for campaign messages (MLI-1774).");
        }

        var filters = SentEmailFilters.ForCampaign(campaignId, senderId);
        var page = await _sentEmails.SearchAsync(filters, cursor, perPage, ct);

        // Repackages the sent-email page, mapping Data to Items and carrying the cursor and total
        // through unchanged.
        return new CampaignMessagesPage
        {
            Items = page.Data,
            NextCursor = page.NextCursor,
            Total = page.Total
        };
    }

    /// <summary>
    /// Cancel, send-now and delete pass straight to the API and return its result as is.
    /// </summary>
    public Task<CampaignActionResult> CancelAsync(int id, CancellationToken ct = default)
        => _api.CancelMailcoachCampaignAsync(id);

    public Task<CampaignActionResult> SendImmediatelyAsync(int id, CancellationToken ct = default)
        => _api.SendMailcoachCampaignImmediatelyAsync(id);

    public Task<CampaignActionResult> DeleteAsync(int id, CancellationToken ct = default)
        => _api.DeleteMailcoachCampaignAsync(id);
}
