/*
 * Serves the presentation server's SDK log, search, network-status and HTTP-proxy routes. Log
 * writes take the user and team from app settings and the presentation id from the server, and log
 * reads filter on the same platform value and presentation id, so each presentation only sees the
 * rows it wrote. Search asks the search service for matching ids per collection, then loads full
 * rows from a fresh database context and re-sorts them into the service's hit order. The proxy
 * checks the target host against an allowlist, sends through a named HTTP client and shapes the
 * reply by the requested response type. Each handler opens and disposes its own database context
 * per call.
 */
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using GenHTTP.Api.Content;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Functional;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Extensions.Http.Resilience;
using System.Threading.Tasks;
using Polly;
using Wpf.Ui.Appearance;
using Microsoft.EntityFrameworkCore;
using IOFile = System.IO.File;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models;

namespace ZaltaNix.Services;

/// <summary>
/// Local HTTP server for presentation screens.
/// Proxies HTTP requests to the backend API and provides
/// Electron-compatible endpoints via HTTP.
/// </summary>
public sealed partial class PresentationWebServer : IAsyncDisposable, IDisposable
{
    // ---- SDK log ingestion (/sdk/logs) ----

    /// <summary>POST /sdk/logs — persist one SDK log line. The presentation
    /// scope (userId/teamId/presentationId) is stamped server-side from the
    /// bound presentation — the player doesn't, and can't, claim identity.</summary>
    private async ValueTask<object> PostSdkLogAsync(IRequest request)
    {
        // The body is a nullable element, so every property read below checks HasValue first.
        var body = await ReadBodyAsync(request);

        // GetString returns null for a JSON null but throws for a number or object, so only string
        // or null values reach the required-message check.
        var message = body.HasValue && body.Value.TryGetProperty("message", out var m) ? m.GetString() : null;
        // A missing, null or empty message is rejected with 422 before anything is written.
        if (string.IsNullOrEmpty(message)) throw new ProviderException(ResponseStatus.UnprocessableContent, "'message' is required");

        // Level falls back to "info" and domain to an empty string; the domain is stored in the
        // Category column and read back as "domain" by the query side.
        var level = ReadString(body, "level") ?? "info";
        var domain = ReadString(body, "domain") ?? "";
        var function = ReadString(body, "function");
        // ReadInt accepts a JSON number or a numeric string, so both 3 and "3" store 3.
        var durationMs = ReadInt(body, "durationMs");
        var retryCount = ReadInt(body, "retryCount");
        string? metadataJson = null;
        // Only objects and arrays are kept, as raw JSON text; a string or number metadata value is
        // dropped and stored as null.
        if (body.HasValue && body.Value.TryGetProperty("metadata", out var meta) && meta.ValueKind is JsonValueKind.Object or JsonValueKind.Array)
            metadataJson = meta.GetRawText();

        // Honour the client timestamp, falling back to the server clock
        // only when absent or unparseable.
        long timestampMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // Only a string timestamp is parsed; a numeric epoch value is ignored and the server clock
        // is kept. A string without an offset is taken as UTC by AssumeUniversal.
        if (body.HasValue && body.Value.TryGetProperty("timestamp", out var ts) && ts.ValueKind == JsonValueKind.String &&
            DateTimeOffset.TryParse(ts.GetString(), System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var ts2))
            timestampMs = ts2.ToUnixTimeMilliseconds();

        // Settings are read at write time, so each row carries whatever user and team are set when
        // the log arrives.
        var settings = App.GetService<ISettingsService>();
        // A memory snapshot is taken per log line and stored with it.
        var mem = ZaltaNix.Helpers.ProcessMemorySnapshot.Current();

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        db.LogEntries.Add(new LogEntryEntity
        {
            Uuid = Guid.NewGuid().ToString(),
            Level = level,
            Message = message,
            Category = domain,
            Function = function,
            DurationMs = durationMs,
            RetryCount = retryCount,
            TimestampMs = timestampMs,
            AppVersion = ZaltaNix.Helpers.DatabaseLoggerProvider.AppVersion,
            OsVersion = Environment.OSVersion.Version.ToString(3),
            Platform = SdkLogPlatform,
            UserId = settings.UserId,
            TeamId = settings.TeamId,
            PresentationId = _presentationId,
            Metadata = metadataJson,
            MemoryUsageBytes = mem.UsageBytes,
            MemoryAvailableBytes = mem.AvailableBytes,
            // Fresh from the device, not yet uploaded.
            IsSynced = false,
        });
        // One row per request; nothing is batched, so each POST is its own save.
        await db.SaveChangesAsync();

        return new { status = "ok" };
    }

    /// <summary>GET /sdk/logs — this presentation's SDK logs, newest first.</summary>
    private async ValueTask<object> GetSdkLogsAsync(IRequest request) => await QuerySdkLogsAsync(request, search: null);

    /// <summary>GET /sdk/logs/search — the same reader plus a substring match.</summary>
    private async ValueTask<object> SearchSdkLogsAsync(IRequest request) =>
        await QuerySdkLogsAsync(request, QueryParam(request, "q") ?? "");

    /// <summary>
    /// A null search means a plain listing; /sdk/logs/search with no q passes an empty string,
    /// which the empty check below also skips, so it behaves like the plain listing.
    /// </summary>
    private async ValueTask<object> QuerySdkLogsAsync(IRequest request, string? search)
    {
        var level = QueryParam(request, "level");
        var domain = QueryParam(request, "domain");
        var function = QueryParam(request, "function");
        // Only the text "true", in any case, turns the retry filter on; any other value leaves it
        // off.
        var retriesOnly = string.Equals(QueryParam(request, "retriesOnly"), "true", StringComparison.OrdinalIgnoreCase);
        // Limit example: limit=5000 becomes 1000, while limit=0, a negative value or non-numeric
        // text leaves the default 100.
        var limit = 100;
        if (int.TryParse(QueryParam(request, "limit"), out var parsedLimit) && parsedLimit > 0)
            limit = Math.Min(parsedLimit, 1000);
        // An unparseable since or until is silently ignored rather than rejected, which widens the
        // result range.
        var sinceMs = ParseIsoMs(QueryParam(request, "since"));
        var untilMs = ParseIsoMs(QueryParam(request, "until"));

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // The platform and presentation filters always apply, so no parameter can reach another
        // presentation's rows.
        var query = db.LogEntries.AsNoTracking()
            .Where(e => e.Platform == SdkLogPlatform && e.PresentationId == _presentationId);
        if (!string.IsNullOrEmpty(level)) query = query.Where(e => e.Level == level);
        if (!string.IsNullOrEmpty(domain)) query = query.Where(e => e.Category == domain);
        if (!string.IsNullOrEmpty(function)) query = query.Where(e => e.Function == function);
        // Both time bounds are inclusive, so a row exactly at since or until is returned.
        if (sinceMs.HasValue) query = query.Where(e => e.TimestampMs >= sinceMs.Value);
        if (untilMs.HasValue) query = query.Where(e => e.TimestampMs <= untilMs.Value);
        // The null check keeps rows with no retry count out along with those at zero.
        if (retriesOnly) query = query.Where(e => e.RetryCount != null && e.RetryCount > 0);
        // Metadata is matched as raw JSON text, so a search term can hit property names as well as
        // values.
        if (!string.IsNullOrEmpty(search)) query = query.Where(e =>
            e.Message.Contains(search) || (e.Metadata != null && e.Metadata.Contains(search)));

        // Sorting happens before Take so the newest rows are the ones kept; rows with equal
        // timestamps have no defined order between them.
        var rows = await query.OrderByDescending(e => e.TimestampMs).Take(limit).ToListAsync();
        return rows.Select(ToSdkLogJson).ToList();
    }

    /// <summary>
    /// Shapes one stored row as the JSON object returned to the player, mapping Category back to
    /// domain.
    /// </summary>
    private static object ToSdkLogJson(LogEntryEntity e) => new
    {
        // id = the local row id (/sdk/logs has no cursor, no tiebreak needed).
        id = e.Id,
        uuid = e.Uuid,
        level = e.Level,
        message = e.Message,
        timestamp = e.TimestampMs,
        function = e.Function,
        domain = e.Category,
        userId = e.UserId,
        teamId = e.TeamId,
        presentationId = e.PresentationId,
        appVersion = e.AppVersion,
        osVersion = e.OsVersion,
        platform = e.Platform,
        durationMs = e.DurationMs,
        retryCount = e.RetryCount,
        metadata = e.Metadata,
        isSynced = e.IsSynced,
    };

    /// <summary>
    /// Returns null when the body, the property or a string value is missing; a number is not
    /// converted.
    /// </summary>
    private static string? ReadString(JsonElement? body, string name) =>
        body.HasValue && body.Value.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    /// <summary>
    /// Example: 42 and "42" both give 42; 3.5 fails TryGetInt32 and is not a string, so it gives
    /// null, as does a number beyond the int range.
    /// </summary>
    private static int? ReadInt(JsonElement? body, string name)
    {
        if (!body.HasValue || !body.Value.TryGetProperty(name, out var v)) return null;
        if (v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var n)) return n;
        return v.ValueKind == JsonValueKind.String && int.TryParse(v.GetString(), out var n2) ? n2 : null;
    }

    /// <summary>
    /// Converts an ISO string to Unix milliseconds, with the same UTC assumption as the POST
    /// timestamp; null or empty input gives null.
    /// </summary>
    private static long? ParseIsoMs(string? iso) =>
        !string.IsNullOrEmpty(iso) && DateTimeOffset.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var d)
            ? d.ToUnixTimeMilliseconds() : null;

    /// <summary>
    /// POST /search — the same index the presentation's own toolbar search
    /// uses (compatibility shim: the Electron SDK's Search resource calls the
    /// Win native search endpoint). Body mirrors Electron's get_search:
    /// { q, types?: [presentations|customers|contacts|attendees], limit? }.
    /// If `types` is present and non-empty, it restricts which sections run
    /// (user picker "search source areas" override); absent/empty means all.
    /// Returns { presentations: { results: [...], total }, customers: ..., contacts: ..., attendees: ... }
    /// with the entity JSON in Electron's get_search shape, to keep the web
    /// player's existing Search parsing working unchanged.
    /// </summary>
    private async ValueTask<object> SearchAsync(IRequest request)
    {
        var body = await ReadBodyAsync(request);
        // A non-string q makes GetString throw; a missing or null q becomes an empty string.
        var query = body.HasValue && body.Value.TryGetProperty("q", out var qEl)
            ? qEl.GetString() ?? string.Empty
            : string.Empty;
        // An empty query returns the empty result shape without calling the search service.
        if (string.IsNullOrEmpty(query))
            return EmptySearchResults();
        // GetInt32 throws if limit is not an integer; a value of 0 or -3 falls back to 5.
        var limit = body.HasValue && body.Value.TryGetProperty("limit", out var lEl) ? lEl.GetInt32() : 5;
        if (limit < 1) limit = 5;

        // Which entity collections to search. Default = all four (lookup/typeahead
        // callers with no `types` get all). An explicit `types` array (present and
        // non-empty) restricts the search to the collections the caller asked for.
        bool wantPresentations = true, wantCustomers = true, wantContacts = true, wantAttendees = true;
        // Example: ["Customers","bogus"] runs only customers because the set ignores case, while
        // ["bogus"] turns every collection off and all four totals come back as 0.
        if (body.HasValue && body.Value.TryGetProperty("types", out var typesEl)
            && typesEl.ValueKind == JsonValueKind.Array && typesEl.GetArrayLength() > 0)
        {
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Null or empty entries are skipped so they cannot match a collection name.
            foreach (var t in typesEl.EnumerateArray()) { var s = t.GetString(); if (!string.IsNullOrEmpty(s)) set.Add(s); }
            wantPresentations = set.Contains("presentations");
            wantCustomers = set.Contains("customers");
            wantContacts = set.Contains("contacts");
            wantAttendees = set.Contains("attendees");
        }

        // Only the requested collections run their (offline) match + hydrate
        // queries; an unrequested collection gets a limit of 0.
        var hits = await App.GetService<ZaltaNix.Services.SearchService>().SearchAsync(
            query,
            presentationLimit: wantPresentations ? limit : 0,
            contactLimit: wantContacts ? limit : 0,
            attendeeLimit: wantAttendees ? limit : 0,
            customerLimit: wantCustomers ? limit : 0).ConfigureAwait(false);

        // Hydrate concrete entity JSON (Electron's get_search shape) for each
        // surviving id. AsNoTracking: these go straight to the serializer below.
        await using var db = await _dbContextFactory.CreateDbContextAsync().ConfigureAwait(false);

        // Each collection starts empty so any section that does not run still serialises as an
        // empty results array.
        object[] presentations = Array.Empty<object>();
        object[] customers = Array.Empty<object>();
        object[] contacts = Array.Empty<object>();
        object[] attendees = Array.Empty<object>();

        // Presentation ids come back as strings; ones that do not parse as integers are dropped
        // here.
        if (wantPresentations && hits.Presentations.Count > 0)
        {
            var presIds = hits.Presentations
                .Select(p => int.TryParse(p.Id, out var i) ? (int?)i : null)
                .Where(id => id.HasValue).Select(id => id!.Value).ToList();
            // Files are included so the presentation JSON can carry them without a further query
            // per row.
            var rows = await db.Presentations.AsNoTracking()
                .Include(x => x.Files)
                .Where(p => presIds.Contains(p.Id))
                .ToListAsync().ConfigureAwait(false);
            // The rows come back in database order, so they are keyed by id and read back in the
            // hit order from the service.
            var byId = rows.ToDictionary(p => p.Id);
            // Hits with no local row are skipped, so results can be shorter than the limit while
            // total still reports the service's count.
            presentations = presIds.Where(byId.ContainsKey)
                .Select(id => ToJSON(byId[id])).Take(limit).ToArray();
        }
        if (wantCustomers && hits.Customers.Count > 0)
        {
            var customerIds = hits.Customers.Select(c => c.Id).ToList();
            // Inactive customers are excluded here even if the search service matched them.
            var rows = await db.Customers.AsNoTracking()
                .Where(c => customerIds.Contains(c.Id) && c.IsActive)
                .ToListAsync().ConfigureAwait(false);
            var byId = rows.ToDictionary(c => c.Id);
            customers = customerIds.Where(byId.ContainsKey)
                .Select(id => ToJSON(byId[id])).Take(limit).ToArray();
        }
        if (wantContacts && hits.Contacts.Count > 0)
        {
            // Contact ids go through the same string-to-int parsing as presentation ids.
            var contactIds = hits.Contacts.Select(c => int.TryParse(c.Id, out var i) ? (int?)i : null)
                .Where(id => id.HasValue).Select(id => id!.Value).ToList();
            var rows = await db.UserContacts.AsNoTracking()
                .Where(c => contactIds.Contains(c.Id))
                .ToListAsync().ConfigureAwait(false);
            var byId = rows.ToDictionary(c => c.Id);
            contacts = contactIds.Where(byId.ContainsKey)
                .Select(id => ToJSON(byId[id])).Take(limit).ToArray();
        }
        if (wantAttendees && hits.Attendees.Count > 0)
        {
            var attendeeIds = hits.Attendees.Select(a => a.Id).ToList();
            var rows = await db.Attendees.AsNoTracking()
                .Where(a => attendeeIds.Contains(a.Id))
                .ToListAsync().ConfigureAwait(false);
            var byId = rows.ToDictionary(a => a.Id);
            // Attendee JSON carries its parent event as a flat name field,
            // so batch-load names for just the events these results reference.
            var eventIds = rows.Select(a => a.EventId).Distinct().ToList();
            // The event lookup is skipped when no attendee rows were found.
            var eventNames = eventIds.Count == 0
                ? new Dictionary<int, string>()
                : await db.Events.AsNoTracking()
                    .Where(e => eventIds.Contains(e.Id))
                    .ToDictionaryAsync(e => e.Id, e => e.Name).ConfigureAwait(false);
            attendees = attendeeIds.Where(byId.ContainsKey)
                .Select(id =>
                {
                    var a = byId[id];
                    // An attendee whose event is not found gets a null name rather than being
                    // dropped.
                    eventNames.TryGetValue(a.EventId, out var n);
                    return ToJSON(a, n);
                })
                .Take(limit).ToArray();
        }

        // Totals come from the search service, not from the array lengths, so a total can exceed
        // the number of results returned.
        return new
        {
            presentations = new { results = presentations, total = wantPresentations ? hits.PresentationTotal : 0 },
            customers = new { results = customers, total = wantCustomers ? hits.CustomerTotal : 0 },
            contacts = new { results = contacts, total = wantContacts ? hits.ContactTotal : 0 },
            attendees = new { results = attendees, total = wantAttendees ? hits.AttendeeTotal : 0 },
        };
    }

    /// <summary>GET /network/status — reports the connectivity service's current state;
    /// the connection type is always reported as ethernet.</summary>
    private ValueTask<object> NetworkStatusAsync()
    {
        // Reads the connectivity service's current value on each call; nothing is cached here.
        var connected = App.GetService<IConnectivityService>().IsConnected;
        return ValueTask.FromResult<object>(new { connected, connectionType = "ethernet" });
    }

    /// <summary>POST /proxy/http — proxy HTTP requests through the host.
    /// Hosts are checked against <see cref="Helpers.HttpProxyHostAllowlist" /> to prevent SSRF.</summary>
    private async ValueTask<object> HttpProxyAsync(IRequest request)
    {
        var body = await ReadBodyAsync(request);
        // A missing or unreadable body is rejected as a bad request before any field is read.
        if (body == null)
            throw new ProviderException(ResponseStatus.BadRequest, "InvalidRequest");

        var url = body.Value.TryGetProperty("url", out var u) ? u.GetString() : null;
        // A JSON null method gives null here, which the request below replaces with GET.
        var method = body.Value.TryGetProperty("method", out var m) ? m.GetString() : "GET";
        // Timeout is in milliseconds and defaults to 30000, so 30 seconds; a non-number value
        // makes GetDouble throw.
        var timeout = body.Value.TryGetProperty("timeout", out var t) ? t.GetDouble() : 30000;
        var responseType = body.Value.TryGetProperty("responseType", out var rt) ? rt.GetString() : "json";

        // Only an absolute URL is accepted; relative paths fail here.
        if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
            throw new ProviderException(ResponseStatus.BadRequest, "InvalidURL");

        // A disallowed host returns the same InvalidURL error as a malformed URL, so the caller
        // cannot tell the two cases apart.
        if (!Helpers.HttpProxyHostAllowlist.IsAllowed(uri))
            throw new ProviderException(ResponseStatus.BadRequest, "InvalidURL");

        try
        {
            // One token bounds both the send and the body read, so a slow body download also
            // counts against the timeout.
            using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeout));

            var httpClient = _httpClientFactory.CreateClient("presentationProxy");
            // Only the method and URL are forwarded; no headers or request body from the caller
            // are sent on.
            var httpRequest = new HttpRequestMessage(new HttpMethod(method ?? "GET"), uri);
            var response = await httpClient.SendAsync(httpRequest, cts.Token);

            var bytes = await response.Content.ReadAsByteArrayAsync(cts.Token);

            // Example: "blob" gives base64 text, "json" parses the bytes, and any other type
            // decodes UTF-8 text; a non-JSON body under "json" throws and ends up in the
            // NetworkError branch.
            object? data = responseType switch
            {
                "blob" => Convert.ToBase64String(bytes),
                "json" => JsonSerializer.Deserialize<JsonElement>(bytes),
                _ => Encoding.UTF8.GetString(bytes)
            };

            // The upstream status is passed through as data, so 4xx and 5xx responses still return
            // normally with their body.
            return new
            {
                status = (int)response.StatusCode,
                statusText = response.ReasonPhrase,
                data
            };
        }
        catch (OperationCanceledException)
        {
            // A timeout is reported as a result object rather than an HTTP error status.
            return new { code = "Timeout", message = "Request timed out" };
        }
        catch (Exception ex)
        {
            // This catch must stay after the cancellation catch, since OperationCanceledException
            // is also an Exception and would otherwise be reported as a network error.
            return new { code = "NetworkError", message = ex.Message };
        }
    }
}
