/*
 * Declares session tracking: starting a session for a presentation, applying deep-link data,
 * logging events and ending a session by its id, plus flushing pending events.
 */
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Contracts;

public interface ISessionTrackingService
{
    /// <summary>
    /// The returned session may be null, and the CRM, JSON and playlist arguments are all optional.
    /// </summary>
    Task<DeviceSessionEntity?> StartSessionAsync(int presentationId, string? crmObjectId = null,
        string? sessionDataJson = null, string? crmRelatedObject = null, string? playlistUuid = null);
    Task ApplySessionDeepLinkAsync(string sessionId, string? sessionDataJson,
        string? crmObjectId = null, string? crmRelatedObject = null);
    Task EndSessionAsync(string sessionId);
    Task LogEventAsync(string sessionId, string category, string action, string? uri = null, string? data = null);
    Task FlushPendingEventsAsync();
}
