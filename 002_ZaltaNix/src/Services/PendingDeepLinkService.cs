/*
 * Holds at most one parsed x-callback deep link behind a single lock, from its arrival in the
 * arguments until the app can use it. TryQueueFromArgs and TryQueue store the link and drop an
 * identical URL repeated within DuplicateWindow. TryBeginExecute and CompleteExecute bracket a
 * one-time action that can start only while the user is authenticated. TakeForViewingSession hands
 * the query and CRM fields to a viewing session and clears the entry. A presentation id from the
 * link limits which session may take or discard it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

/// <summary>Holds an arrival deep link until login/session context is ready (client-side spec §2).</summary>
public sealed class PendingDeepLinkService
{
    /// <summary>
    /// The check is inclusive: the same URL queued at 0s and again at 5s is ignored, but at 5.1s it
    /// is queued again.
    /// </summary>
    public static readonly TimeSpan DuplicateWindow = TimeSpan.FromSeconds(5);

    private readonly IAuthenticationService _auth;
    private readonly CrmDataService _crm;
    private readonly TimeProvider _time;
    private readonly ILogger<PendingDeepLinkService> _logger;
    private readonly object _gate = new();

    /// <summary>
    /// The single queued link, or null when none is queued; a newly queued link replaces it.
    /// </summary>
    private XCallbackDeepLink.ParseResult? _pending;
    /// <summary>
    /// Set once the action ran or the link was taken or discarded, so TryBeginExecute refuses it;
    /// TryQueue resets it.
    /// </summary>
    private bool _actionExecuted;
    /// <summary>
    /// Null means the link applies to any presentation (see AppliesTo).
    /// </summary>
    private int? _boundPresentationId;
    /// <summary>
    /// Kept after the pending entry is taken, so a repeat of a consumed link is still rejected
    /// inside the window.
    /// </summary>
    private string? _lastUrl;
    private DateTimeOffset _lastQueuedAt;
    /// <summary>
    /// True from a successful TryBeginExecute until CompleteExecute, so a second start is refused
    /// meanwhile.
    /// </summary>
    private bool _executing;

    public static string MissingPresentationMessage => Strings.Content_DeepLink_MissingFile;

    public PendingDeepLinkService(
        IAuthenticationService auth,
        CrmDataService crm,
        TimeProvider time,
        ILogger<PendingDeepLinkService> logger)
    {
        _auth = auth;
        _crm = crm;
        _time = time;
        _logger = logger;
    }

    public bool HasPendingQuery
    {
        get
        {
            lock (_gate)
                return _pending is not null;
        }
    }

    public bool TryQueueFromArgs(IEnumerable<string> args)
    {
        // Returns false and leaves the queue untouched when the arguments yield no link.
        if (!XCallbackDeepLink.TryTakeFirst(args, out var parsed) || parsed is null)
            return false;

        return TryQueue(parsed);
    }

    public bool TryQueue(XCallbackDeepLink.ParseResult parsed)
    {
        ArgumentNullException.ThrowIfNull(parsed);

        var now = _time.GetUtcNow();
        lock (_gate)
        {
            // With no previous URL (first link, or after Clear) the check is skipped. Ordinal
            // comparison means URLs differing only in case count as different.
            if (!string.IsNullOrEmpty(_lastUrl) &&
                string.Equals(_lastUrl, parsed.OriginalUrl, StringComparison.Ordinal) &&
                now - _lastQueuedAt <= DuplicateWindow)
            {
                _logger.LogInformation("Ignoring duplicate deep link within {Window}s", DuplicateWindow.TotalSeconds);
                return false;
            }

            // Overwrites any earlier link and re-arms execution, even if the earlier action
            // already ran.
            _pending = parsed;
            _actionExecuted = false;
            _boundPresentationId = parsed.PresentationId;
            _lastUrl = parsed.OriginalUrl;
            _lastQueuedAt = now;
        }

        _logger.LogInformation(
            "Queued x-callback action={Action} presentation={PresentationId} keys={KeyCount}",
            parsed.Action,
            parsed.PresentationId,
            parsed.Query.Count);

        return true;
    }

    /// <summary>JSON for <c>window.context.data</c> — raw params + <c>deeplink</c>.</summary>
    public string? PeekSessionDataJson()
    {
        XCallbackDeepLink.ParseResult? pending;
        lock (_gate)
        {
            // The reference is copied under the lock, and serialization runs outside it.
            pending = _pending;
        }

        return BuildSessionDataJson(pending);
    }

    public IReadOnlyDictionary<string, string>? PeekQuery()
    {
        lock (_gate)
            return _pending?.Query;
    }

    /// <summary>True when deep link supplies CRM fields for this viewing session (spec §4).</summary>
    public bool ShouldSkipCustomerPrompt(int presentationId)
    {
        lock (_gate)
        {
            // The null-forgiving access holds because AppliesTo already required a non-null
            // _pending.
            return AppliesTo(presentationId) &&
                   XCallbackDeepLink.TryGetCrmContext(_pending!.Query, out _, out _, out _);
        }
    }

    /// <summary>Takes query metadata for a viewing session and clears the playback queue entry.</summary>
    public ViewingSessionContext? TakeForViewingSession(int presentationId)
    {
        XCallbackDeepLink.ParseResult? pending;
        lock (_gate)
        {
            // Returns null when nothing is queued or the link is bound to another presentation.
            if (!AppliesTo(presentationId))
                return null;

            pending = _pending;
            _pending = null;
            _boundPresentationId = null;
            _actionExecuted = true;
        }

        var json = BuildSessionDataJson(pending);
        // The return value is ignored, and missing or empty CRM values become null in the result
        // below.
        XCallbackDeepLink.TryGetCrmContext(pending!.Query, out var related, out var id, out _);
        _logger.LogInformation(
            "Applying deep-link session data to viewing session ({KeyCount} keys)",
            pending.Query.Count);

        return new ViewingSessionContext(
            json,
            string.IsNullOrEmpty(related) ? null : related,
            string.IsNullOrEmpty(id) ? null : id);
    }

    public bool TryBeginExecute([NotNullWhen(true)] out XCallbackDeepLink.ParseResult? pending)
    {
        lock (_gate)
        {
            pending = null;
            // On any refusal the out value stays null.
            if (_executing || _actionExecuted || _pending is null)
                return false;

            // Refusing without setting _executing lets a caller try again after login.
            if (!_auth.IsAuthenticated)
                return false;

            _executing = true;
            // The entry stays queued so that TakeForViewingSession can still consume it.
            pending = _pending;
            return true;
        }
    }

    public void CompleteExecute(bool actionExecuted)
    {
        lock (_gate)
        {
            _executing = false;
            // Passing false leaves the link eligible for another TryBeginExecute.
            if (actionExecuted)
                _actionExecuted = true;
        }
    }

    public async Task ResolvePendingCrmAsync(XCallbackDeepLink.ParseResult pending)
    {
        ArgumentNullException.ThrowIfNull(pending);
        if (!XCallbackDeepLink.TryGetCrmContext(pending.Query, out var related, out var id, out var extra))
            return;

        try
        {
            // Relies on TryGetCrmContext having filled related and id when it returned true.
            await _crm.ResolveAndSelectCustomerAsync(related!, id!, extra).ConfigureAwait(false);
            // Recorded only after the resolve call completed without throwing.
            CustomerSelectionState.RecordDeepLinkCrmPreselection();
        }
        catch (Exception ex)
        {
            // Any failure is logged at debug level and swallowed, so the caller continues without
            // a preselected customer.
            _logger.LogDebug(ex, "CRM resolve from deep link failed — continuing");
        }
    }

    /// <summary>
    /// Also resets duplicate tracking, so the same URL can be queued again at once.
    /// </summary>
    internal void Clear()
    {
        lock (_gate)
        {
            _pending = null;
            _actionExecuted = false;
            _boundPresentationId = null;
            _lastUrl = null;
            _lastQueuedAt = default;
            _executing = false;
        }
    }

    /// <summary>Clears a still-queued deep link for <paramref name="presentationId"/> (e.g. Stop in UI).</summary>
    public void DiscardIfBoundTo(int presentationId)
    {
        lock (_gate)
        {
            // An int? compared with an int: an unbound link (null) never equals the id, so it is
            // not discarded here.
            if (_boundPresentationId != presentationId)
                return;

            _pending = null;
            _boundPresentationId = null;
            _actionExecuted = true;
        }
    }

    /// <summary>
    /// Example: with _boundPresentationId 42, presentation 42 applies and 7 does not; with null,
    /// any id applies.
    /// </summary>
    private bool AppliesTo(int presentationId) =>
        _pending is not null && (_boundPresentationId == null || _boundPresentationId == presentationId);

    private static string? BuildSessionDataJson(XCallbackDeepLink.ParseResult? pending)
    {
        if (pending is null)
            return null;

        // The case-insensitive copy makes the "deeplink" indexer overwrite a query key of any
        // casing. Query keys that differ only in case make this constructor throw
        // ArgumentException.
        var dict = new Dictionary<string, string>(pending.Query, StringComparer.OrdinalIgnoreCase)
        {
            ["deeplink"] = pending.OriginalUrl
        };

        return System.Text.Json.JsonSerializer.Serialize(dict);
    }

    /// <summary>
    /// Empty CRM strings are already normalized to null when this is built.
    /// </summary>
    public sealed record ViewingSessionContext(string? SessionDataJson, string? CrmRelatedObject, string? CrmRelatedId);
}
