using System.Text.Json;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Models.SentEmails;
using ZaltaNix.Serialization;

namespace ZaltaNix.Services;

/// <summary>
/// Sent emails (Mailgun messages) of the signed-in sender, online only: the filtered list, one
/// message, its raw HTML and its delivery history. Campaign messages and a contact's history are
/// the same search with campaign_id or user_contact_id set.
/// </summary>
public sealed class SentEmailsService
{
    private const int HistoryPageSize = 100;

    private readonly IZaltaNixApi _api;
    private readonly ISettingsService _settings;
    private readonly IConnectivityService _connectivity;
    private readonly ILogger<SentEmailsService> _logger;

    public SentEmailsService(
        IZaltaNixApi api,
        ISettingsService settings,
        IConnectivityService connectivity,
        ILogger<SentEmailsService> logger)
    {
        _api = api;
        _settings = settings;
        _connectivity = connectivity;
        _logger = logger;
    }

    public bool IsOnline => _connectivity.IsConnected;

    /// <summary>Every search is scoped to a sender: the signed-in user, when one is known.</summary>
    public bool TryGetSenderId(out int senderId)
    {
        if (_settings.UserId is { } id && id > 0)
        {
            senderId = id;
            return true;
        }
        senderId = 0;
        return false;
    }

    /// <summary>One page of messages matching the filters; a null cursor asks for the first page.</summary>
    public async Task<SentEmailCursorPage> SearchAsync(
        SentEmailFilters filters,
        string? cursor,
        int limit,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        _logger.LogDebug(
            "Sent emails search campaign={CampaignId} contact={ContactId} cursor={HasCursor}",
            filters.CampaignId, filters.UserContactId, cursor is not null);
        return await _api.SearchMailgunMessagesAsync(filters.ToSearchRequest(cursor, limit)).ConfigureAwait(false);
    }

    /// <summary>The message, whether it comes in a { "data": {...} } envelope or bare.</summary>
    public async Task<SentEmailMessageResponse> GetMessageAsync(int id, CancellationToken ct = default)
    {
        var raw = await _api.GetMailgunMessageAsync(id).ConfigureAwait(false);
        ct.ThrowIfCancellationRequested();
        var options = ApiJsonOptions.Create();
        var message = raw.ValueKind == JsonValueKind.Object
            ? JsonSerializer.Deserialize<SentEmailMessageEnvelope>(raw, options)?.Resolve()
              ?? JsonSerializer.Deserialize<SentEmailMessageResponse>(raw, options)
            : null;
        return message ?? throw new InvalidOperationException($"Could not decode sent email {id}.");
    }

    /// <summary>The HTML body as sent; null when the server has none.</summary>
    public async Task<string?> GetRawHtmlAsync(int id, CancellationToken ct = default)
    {
        var raw = await _api.GetMailgunMessageRawAsync(id).ConfigureAwait(false);
        ct.ThrowIfCancellationRequested();
        return raw?.EffectiveBody;
    }

    /// <summary>All webhook events of the message, following the cursor, newest first.</summary>
    public async Task<IReadOnlyList<SentEmailWebhookResponse>> GetHistoryAsync(int id, CancellationToken ct = default)
    {
        var events = new List<SentEmailWebhookResponse>();
        string? cursor = null;
        var seenCursors = new HashSet<string>(StringComparer.Ordinal);
        do
        {
            ct.ThrowIfCancellationRequested();
            var page = await _api.GetMailgunWebhooksAsync(id, HistoryPageSize, cursor: cursor).ConfigureAwait(false);
            events.AddRange(page.Data);
            // A page without rows, or a cursor the server already gave, ends the walk.
            cursor = page.Data.Count > 0 ? page.NextCursor : null;
        }
        while (!string.IsNullOrEmpty(cursor) && seenCursors.Add(cursor));

        return events.OrderByDescending(e => e.SortKey).ToList();
    }
}
