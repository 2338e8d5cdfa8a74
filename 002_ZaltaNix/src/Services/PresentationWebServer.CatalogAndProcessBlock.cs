/*
 * Serves the embedded web server's handlers for catalog data (presentations, products, CRM
 * addresses, labels, folders, customers) and for the api_process_block command endpoint. Each data
 * handler opens its own short-lived DbContext from the factory, queries, and projects rows to
 * anonymous objects, reporting bad input or missing rows by throwing ProviderException with
 * BadRequest or NotFound. Commands that touch the UI are marshalled through RunOnUi and the
 * Delegate. Commands that wait for a user answer turn the delegate's callback into a
 * TaskCompletionSource, which is awaited with a timeout.
 */
using GenHTTP.Api.Content;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Functional;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.EntityFrameworkCore;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Platform;
using ZaltaNix.Models;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace ZaltaNix.Services;

public sealed partial class PresentationWebServer : IAsyncDisposable, IDisposable
{
    #region Presentations

    /// <summary>
    /// Matches the query-string name exactly and includes Files in the serialized result. An empty
    /// or absent name gives 400 and no match gives 404. No ordering is applied, so if names repeat,
    /// whichever row the database returns first wins.
    /// </summary>
    private async ValueTask<object> GetPresentationByNameQueryAsync(IRequest request)
    {
        var name = QueryParam(request, "name");

        if (string.IsNullOrEmpty(name))
            throw new ProviderException(ResponseStatus.BadRequest, "name is required");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entity = await db.Presentations.Include(x => x.Files).FirstOrDefaultAsync(x => x.Name == name);
        if (entity is null)
            throw new ProviderException(ResponseStatus.NotFound, "presentation not found");

        return ToJSON(entity);
    }

    private async ValueTask<object> RefreshPresentationsAsync()
    {
        // The sync runs through TryOnlineAsync before the read, and the list below always comes
        // from the local database, so the response reflects whatever the sync managed to store.
        await TryOnlineAsync(() => App.GetService<PresentationDataService>().SyncPresentationsAsync());

        // A fresh context is opened after the sync, so it does not reuse entities loaded before
        // the sync ran.
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entities = await db.Presentations.Include(x => x.Files).ToListAsync();
        return entities.Select(ToJSON).ToList();
    }

    /// <summary>
    /// An unknown id or an already installed presentation is reported through a status string
    /// rather than an error. Only a missing or malformed id throws.
    /// </summary>
    private async ValueTask<object> DownloadPresentationAsync(IRequest request)
    {
        var body = await ReadBodyAsync(request);

        if (!body.HasValue || !body.Value.TryGetProperty("id", out var idEl))
            throw new ProviderException(ResponseStatus.BadRequest, "id is required");

        // GetRawText returns the token's JSON text, so a number 12 parses to 12. A JSON string
        // "12" keeps its quotes, fails TryParse and yields 400.
        if (!int.TryParse(idEl.GetRawText(), out var id))
            throw new ProviderException(ResponseStatus.BadRequest, "id must be an integer");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entity = await db.Presentations.FindAsync(id);
        if (entity is null)
            return new { status = "not_available" };
        if (entity.Installed)
            return new { status = "already_installed" };

        // Fire-and-forget: "queued" is returned without waiting. The task opens its own context
        // because the request's context is disposed when this method returns, and it re-reads the
        // row by id. Exceptions are caught and dropped inside the task, so none reach the HTTP
        // response.
        _ = Task.Run(async () =>
        {
            try
            {
                await using var db2 = await _dbContextFactory.CreateDbContextAsync();
                var fresh = await db2.Presentations.FirstOrDefaultAsync(x => x.Id == id);
                if (fresh != null)
                    await App.GetService<PresentationDownloadOrchestrator>().DownloadPresentationAsync(fresh);
            }
            catch { }
        });

        return new { status = "queued" };
    }

    #endregion

    #region Products

    private async ValueTask<object> GetProductsAsync()
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // Read-only listing, so tracking is off; results are sorted by Name.
        var entities = await db.Products
            .AsNoTracking()
            .OrderBy(p => p.Name)
            .ToListAsync();
        return entities.Select(ToJSON).ToList();
    }

    private async ValueTask<object> GetProductByIdAsync(string id)
    {
        // The route id is text; anything that is not an int, such as "abc" or "", gives 400 before
        // the database is touched.
        if (!int.TryParse(id, out var pid))
            throw new ProviderException(ResponseStatus.BadRequest, "id must be a valid integer");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entity = await db.Products
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == pid);

        if (entity is null)
            throw new ProviderException(ResponseStatus.NotFound, "not found");

        return ToJSON(entity);
    }

    /// <summary>
    /// PresentationIdsJson holds a JSON array of ints. "[3,7]" yields [3,7], the literal "null"
    /// yields an empty list through the ?? fallback, and null or unparsable text throws inside the
    /// try and leaves the empty list.
    /// </summary>
    private static object ToJSON(ProductEntity p)
    {
        var ids = new List<int>();
        try { ids = JsonSerializer.Deserialize<List<int>>(p.PresentationIdsJson) ?? new(); } catch { }

        return new
        {
            id = p.Id,
            team_id = p.TeamId,
            name = p.Name,
            slug = p.Slug,
            external_id = p.ExternalId,
            status = p.Status,
            is_active = p.IsActive,
            is_external = p.IsExternal,
            is_editable = p.IsEditable,
            created_at = p.CreatedAt,
            updated_at = p.UpdatedAt,
            presentation_ids = ids
        };
    }

    #endregion

    #region CRM Addresses

    private async ValueTask<object> GetCrmAddressesAsync(IRequest request)
    {
        // Paging uses string ids as cursors. The paging value supplies both the exclusive cursor
        // and the page size.
        var paging = RequireBridgePaging(request, BridgeListPaging.CursorKind.StringId);
        await using var db = await _dbContextFactory.CreateDbContextAsync();

        var query = db.CrmAddresses.AsNoTracking().AsQueryable();

        var after = paging.Cursor;
        // Only rows strictly after the cursor are kept. For ids a1, b2, c3 and cursor "b2", the
        // page starts at c3. The comparison and the OrderBy both run in the database, so the
        // filter and the sort use the same string order.
        if (after != null)
            query = query.Where(a => a.Id.CompareTo(after) > 0);

        // Reads one row beyond the page size and passes the limit on separately.
        // BridgeListEnvelope therefore receives the page together with the look-ahead row.
        var rows = await query
            .OrderBy(a => a.Id)
            .Take(paging.Limit + 1)
            .ToListAsync();

        var items = rows
            .Select(a => new BridgeListPaging.Row(a.Id, ToJSON(a)))
            .ToList();

        return BridgeListEnvelope(items, paging.Limit);
    }

    /// <summary>
    /// The id is a string key compared as is, with no parsing and no case folding.
    /// </summary>
    private async ValueTask<object> GetCrmAddressByIdAsync(string id)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entity = await db.CrmAddresses
            .AsNoTracking()
            .FirstOrDefaultAsync(a => a.Id == id);

        if (entity is null)
            throw new ProviderException(ResponseStatus.NotFound, "not found");

        return ToJSON(entity);
    }

    private static object ToJSON(CrmAddressEntity a) => new
    {
        id = a.Id,
        account_id = a.AccountId,
        source = a.Source,
        full = a.Full,
        slug = a.Slug,
        line_1 = a.Line1,
        line_2 = a.Line2,
        city = a.City,
        state = a.State,
        zip_code = a.ZipCode,
        country = a.Country,
        phone = a.Phone,
        phone_2 = a.Phone2,
        fax = a.Fax,
        fax_2 = a.Fax2,
        is_billing = a.IsBilling,
        is_business = a.IsBusiness,
        is_home = a.IsHome,
        is_inactive = a.IsInactive,
        is_primary = a.IsPrimary,
        updated_at = a.UpdatedAt
    };

    #endregion

    #region Labels

    private async ValueTask<object> GetLabelsAsync()
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entities = await db.Labels.ToListAsync();
        // The label shape here is repeated in GetLabelByIdAsync, so a field change has to be made
        // in both places.
        return entities.Select(l => new
        {
            id = l.Id,
            name = l.Name,
            color = l.Color,
            slug = l.Slug,
        }).ToList();
    }

    private async ValueTask<object> GetLabelByIdAsync(string id)
    {
        if (!int.TryParse(id, out var lid))
            throw new ProviderException(ResponseStatus.BadRequest, "invalid id");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // FindAsync first checks entities the context already tracks. This context is new, so the
        // lookup always reaches the database.
        var entity = await db.Labels.FindAsync(lid);
        if (entity is null)
            throw new ProviderException(ResponseStatus.NotFound, "not found");

        return new
        {
            id = entity.Id,
            name = entity.Name,
            color = entity.Color,
            slug = entity.Slug,
        };
    }

    #endregion

    #region Folders

    private async ValueTask<object> GetFoldersAsync()
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entities = await db.Folders.ToListAsync();
        return entities.Select(ToJSON).ToList();
    }

    private async ValueTask<object> GetFolderByIdAsync(string id)
    {
        if (!int.TryParse(id, out var fid))
            throw new ProviderException(ResponseStatus.BadRequest, "invalid id");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entity = await db.Folders.FindAsync(fid);
        if (entity is null)
            throw new ProviderException(ResponseStatus.NotFound, "not found");

        return ToJSON(entity);
    }

    #endregion

    #region Customers

    private async ValueTask<object> GetCustomersAsync()
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // The list holds only customers that are active and not fake. GetCustomerByIdAsync applies
        // no such filter, so those customers can still be fetched by ObjectId.
        var customers = await db.Customers
            .Where(c => c.IsActive && !c.IsFake)
            .ToListAsync();
        return customers.Select(ToJSON).ToList();
    }

    private async ValueTask<object> GetCustomerByIdAsync(string id)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entity = await db.Customers
            .FirstOrDefaultAsync(x => x.ObjectId == id);

        if (entity is null)
            throw new ProviderException(ResponseStatus.NotFound, "not found");

        return ToJSON(entity);
    }

    #endregion

    #region api_process_block

    /// <summary>
    /// A request tagged with a generation that is no longer active gets ServiceUnavailable before
    /// its body is read. Other problems come back as error objects rather than exceptions.
    /// </summary>
    private async ValueTask<object> HandleApiProcessBlockAsync(IRequest request, int generation)
    {
        if (!IsGenerationActive(generation))
            return ServiceUnavailable();

        var body = await ReadBodyAsync(request);
        // The query-string method takes precedence over the body's method field.
        var method = QueryParam(request, "method") ??
            (body.HasValue && body.Value.TryGetProperty("method", out var m) ? m.GetString() : null);

        // A body without a method falls through with method null to the default branch, which
        // answers "method '' is not valid".
        if (string.IsNullOrEmpty(method) && !body.HasValue)
            return new { error = "invalid request" };

        // Matching is case-insensitive, so "TrackEvent" and "trackevent" take the same branch.
        method = method?.ToLowerInvariant();

        switch (method)
        {
            case "trackevent":
            case "capturedata":
                var category = QueryParam(request, "category") ??
                    (body.HasValue && body.Value.TryGetProperty("category", out var cat) ? cat.GetString() : null);
                var action = QueryParam(request, "action") ??
                    (body.HasValue && body.Value.TryGetProperty("action", out var act) ? act.GetString() : null);
                // The uri is taken from the first present source in this order: query uri, query
                // path, body path, body uri. Note that the body reverses the query's order.
                var uri = QueryParam(request, "uri")
                    ?? QueryParam(request, "path")
                    ?? (body.HasValue && body.Value.TryGetProperty("path", out var p) ? p.GetString() : null)
                    ?? (body.HasValue && body.Value.TryGetProperty("uri", out var u) ? u.GetString() : null);
                // Unlike the other fields, body data wins over query data. JsonElement.ToString
                // returns the plain value for a JSON string and the raw JSON text for objects,
                // arrays and numbers.
                var data = body.HasValue && body.Value.TryGetProperty("data", out var d) ? d.ToString() : QueryParam(request, "data");

                // The event is logged only when category, action and the session id are all
                // non-empty. The acknowledgement is returned either way.
                if (!string.IsNullOrEmpty(category) && !string.IsNullOrEmpty(action) && !string.IsNullOrEmpty(_sessionId))
                    await _sessionTracking.LogEventAsync(_sessionId, category, action, uri, data);
                return new { result = method == "trackevent" ? "event_received" : "data_received" };

            case "close":
            case "closepresentation":
            case "close-presentation":
                // Delegate is read when the UI action runs. If it is null nothing closes, but
                // "Closing" is still returned.
                RunOnUi(() => Delegate?.ServerDidRequestDismiss());
                return new { message = "Closing" };


            case "showpdf":
            case "openpdf":
                return await HandleOpenPdfAsync(request, body);

            case "screenshot":
                return new { message = "Screenshot is deprecated" };

            case "email":
                return new { message = "Email is deprecated" };

            case "synchronize":
                return new { message = "Synchronize is deprecated" };

            default:
                return new { error = $"method '{method}' is not valid" };
        }
    }

    private async ValueTask<object> OpenCustomerPickerAsync()
    {
        // The delegate is copied to a local so that the null check and the later UI call use the
        // same instance.
        var del = Delegate;
        if (del is null)
            return new { status = "cancelled" };

        var tcs = new TaskCompletionSource<Dictionary<string, object?>>();
        // TrySetResult makes repeated callbacks harmless: only the first one completes the task.
        RunOnUi(() => del.ServerDidRequestOpenCustomerPicker(result => tcs.TrySetResult(result)));

        // On timeout WaitAsync throws, and ContinueWith maps any unsuccessful outcome, timeout or
        // fault, to a cancelled status. The picker itself is not closed by the timeout.
        var result = await tcs.Task.WaitAsync(TimeSpan.FromMinutes(5)).ContinueWith(t =>
            t.IsCompletedSuccessfully ? (object)t.Result : new { status = "cancelled" });
        return result;
    }

    private async ValueTask<object> OpenBadgeScannerAsync(IRequest request)
    {
        var del = Delegate;
        if (del is null)
            return new { status = "failed", error = "server_error" };

        var body = await ReadBodyAsync(request);
        if (!body.HasValue || !body.Value.TryGetProperty("event_id", out var eventIdEl))
            throw new ProviderException(ResponseStatus.BadRequest, "event_id is required");

        int eventId;
        // GetInt32 throws for non-number tokens and for numbers that are not whole or do not fit
        // an int. Both "5" and 5.5 therefore become 400.
        try { eventId = eventIdEl.GetInt32(); }
        catch { throw new ProviderException(ResponseStatus.BadRequest, "event_id must be an integer"); }

        if (eventId <= 0)
            throw new ProviderException(ResponseStatus.BadRequest, "event_id must be > 0");

        var tcs = new TaskCompletionSource<Dictionary<string, object?>>();
        RunOnUi(() => del.ServerDidRequestOpenBadgeScanner(eventId, result => tcs.TrySetResult(result)));

        // The scanner gets ten minutes. A timeout or fault produces a failed status instead of the
        // delegate's dictionary.
        var result = await tcs.Task.WaitAsync(TimeSpan.FromMinutes(10)).ContinueWith(t =>
            t.IsCompletedSuccessfully ? (object)t.Result : new { status = "failed" });
        return result;
    }

    /// <summary>
    /// If both <c>category</c> and <c>action</c> are present, logs a manual event
    /// with <c>uri</c> = resolved PDF path (filename or <c>uri</c> field), then opens PDF.
    /// </summary>
    private async ValueTask<object> HandleOpenPdfAsync(IRequest request, JsonElement? body)
    {
        // Only JSON string values count. A number or object under the key gives null, so the query
        // string or the next fallback is used instead.
        string? BodyString(string key) =>
            body.HasValue && body.Value.TryGetProperty(key, out var value) && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;

        // Query filename and uri are passed ahead of the body's filename and uri; ResolvePath
        // decides which one wins.
        var path = PresentationWebPdfRequest.ResolvePath(
            QueryParam(request, "filename"),
            QueryParam(request, "uri"),
            BodyString("filename"),
            BodyString("uri"));

        var category = QueryParam(request, "category") ?? BodyString("category");
        var action = QueryParam(request, "action") ?? BodyString("action");
        // The logged uri is the resolved PDF path rather than the request's uri field, and no data
        // is attached.
        if (!string.IsNullOrEmpty(category) && !string.IsNullOrEmpty(action) && !string.IsNullOrEmpty(_sessionId))
            await _sessionTracking.LogEventAsync(_sessionId, category, action, path, null);

        RunOnUi(() =>
        {
            // Any exception from publishing is swallowed, and the reply does not depend on whether
            // the PDF actually opened.
            try { EventAggregator.Publish(new OpenPdfFileMessage(path)); }
            catch { }
        });
        return new { result = "pdf_opened" };
    }

    private async ValueTask<object> OpenVideoAsync(IRequest request)
    {
        var del = Delegate;
        if (del is null)
            return new { status = "failed", error = "server_error" };

        var body = await ReadBodyAsync(request);
        // A missing path becomes an empty source string. Options are always passed as an empty
        // dictionary.
        var source = body.HasValue && body.Value.TryGetProperty("path", out var p) ? p.GetString() ?? "" : "";
        var options = new Dictionary<string, object>();

        var tcs = new TaskCompletionSource<Dictionary<string, object?>>();
        RunOnUi(() => del.ServerDidRequestOpenVideo(source, options, result => tcs.TrySetResult(result)));

        // Video playback can take long, so the wait is sixty minutes. A timeout or fault is
        // reported as cancelled.
        var result = await tcs.Task.WaitAsync(TimeSpan.FromMinutes(60)).ContinueWith(t =>
            t.IsCompletedSuccessfully ? (object)t.Result : new { status = "cancelled" });
        return result;
    }

    #endregion
}
