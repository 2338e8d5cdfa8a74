/*
 * Implements HTTP endpoint handlers that read and update a local database through EF Core and hand
 * other work to application services fetched with App.GetService. Each handler that touches the
 * database creates its own short-lived DbContext from the factory and disposes it before
 * returning. The list endpoints share one keyset paging path: they parse the cursor and limit,
 * keep only rows after the cursor, order by the same key, fetch one extra row and wrap the result
 * in an envelope. Most errors surface as a ProviderException carrying an HTTP status, while
 * CrmQueryAsync builds its own JSON responses. Changes to the current-customer flags are written
 * as bulk updates and then announced through CrmDataService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

using GenHTTP.Api.Content;
using GenHTTP.Api.Protocol;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Services;

public sealed partial class PresentationWebServer : IAsyncDisposable, IDisposable
{
    private GenHTTP.Api.Infrastructure.IServerHost? _host;
    private readonly ILogger<PresentationWebServer> _logger;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbContextFactory;
    private readonly ISessionTrackingService _sessionTracking;
    private readonly IHttpClientFactory _httpClientFactory;

    private int _generation;
    private int _activeGeneration;
    private readonly int _presentationId;
    /// <summary>
    /// Scopes GetSessionEventsAsync to the device events recorded under this session only.
    /// </summary>
    private readonly string _sessionId;
    private readonly string _contentDirectory;
    private readonly System.Windows.Threading.Dispatcher _uiDispatcher;

    #region CRM API Handlers

    private const string SdkLogPlatform = "sdk";

    // Reads and validates the cursor and limit, throwing the paging error when they are invalid.
    private static BridgeListPaging.PageRequest RequireBridgePaging(IRequest request, BridgeListPaging.CursorKind kind)
    {
        var parsed = BridgeListPaging.Parse(QueryPairs(request), kind);
        if (!parsed.IsSuccess)
        {
            BridgeListPaging.ThrowPagingError(parsed.Error!);
        }

        // Value is only read after IsSuccess was checked, so the null-forgiving operator relies on
        // the parse result carrying a value on success.
        return parsed.Value!;
    }

    // Rows are fetched at limit+1; trim them and wrap them with the next cursor.
    private static object BridgeListEnvelope(IReadOnlyList<BridgeListPaging.Row> fetched, int limit)
    {
        var (items, nextCursor) = BridgeListPaging.Slice(fetched, limit);
        return BridgeListPaging.MakeEnvelope(items, nextCursor);
    }

    private ValueTask<object> GetCrmAccountsAsync(IRequest request) => GetCrmCustomerListAsync(request, "Account");
    private ValueTask<object> GetCrmContactsAsync(IRequest request) => GetCrmCustomerListAsync(request, "Contact");
    private ValueTask<object> GetCrmLeadsAsync(IRequest request) => GetCrmCustomerListAsync(request, "Lead");

    private async ValueTask<object> GetCrmCustomerListAsync(IRequest request, string objectType)
    {
        var paging = RequireBridgePaging(request, BridgeListPaging.CursorKind.StringId);
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // Accounts, contacts and leads share the Customers table and are told apart only by the
        // Object column, so every query for one kind must keep this filter.
        var query = db.Customers.AsNoTracking().Where(c => c.Object == objectType);
        var after = paging.Cursor;
        if (after != null)
        {
            // CompareTo is translated into a SQL string comparison, giving keyset paging that
            // continues strictly after the cursor id; it must agree with the OrderBy on the same
            // column below, or rows would be skipped or repeated between pages.
            query = query.Where(c => c.ObjectId.CompareTo(after) > 0);
        }

        // Taking Limit + 1 rows lets the envelope tell whether another page exists without a count
        // query; for example, with a limit of 20, a 21st row means more data follows, and only 20
        // are returned.
        var entities = await query.OrderBy(c => c.ObjectId).Take(paging.Limit + 1).ToListAsync();
        // ToJSON is chosen by overload resolution on the entity type, so customers and CRM users
        // each get their own shape.
        var rows = entities.Select(c => new BridgeListPaging.Row(c.ObjectId, ToJSON(c))).ToList();
        return BridgeListEnvelope(rows, paging.Limit);
    }

    private ValueTask<object> GetCrmAccountByIdAsync(string id) => GetCrmCustomerByIdAsync(id, "Account");
    private ValueTask<object> GetCrmContactByIdAsync(string id) => GetCrmCustomerByIdAsync(id, "Contact");
    private ValueTask<object> GetCrmLeadByIdAsync(string id) => GetCrmCustomerByIdAsync(id, "Lead");

    private async ValueTask<object> GetCrmCustomerByIdAsync(string id, string objectType)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entity = await db.Customers.AsNoTracking()
            .FirstOrDefaultAsync(x => x.ObjectId == id && x.Object == objectType);
        // A missing record, or one of a different Object kind, throws a ProviderException with
        // NotFound, which GenHTTP turns into a 404 response.
        return entity is null ? throw new ProviderException(ResponseStatus.NotFound, "not found") : ToJSON(entity);
    }

    private async ValueTask<object> GetCrmUsersAsync(IRequest request)
    {
        var paging = RequireBridgePaging(request, BridgeListPaging.CursorKind.StringId);
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var query = db.CrmUsers.AsNoTracking();
        var after = paging.Cursor;
        if (after != null)
        {
            query = query.Where(u => u.Id.CompareTo(after) > 0);
        }

        var entities = await query.OrderBy(u => u.Id).Take(paging.Limit + 1).ToListAsync();
        var rows = entities.Select(u => new BridgeListPaging.Row(u.Id, ToJSON(u))).ToList();
        return BridgeListEnvelope(rows, paging.Limit);
    }

    private async ValueTask<object> GetCrmUserByIdAsync(string id)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entity = await db.CrmUsers.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id);
        return entity is null
            ? throw new ProviderException(ResponseStatus.NotFound, "not found")
            : ToJSON(entity);
    }

    /// <summary>
    /// Projects the entity onto an anonymous object whose camelCase property names become the JSON
    /// field names.
    /// </summary>
    private static object ToJSON(CrmUserEntity u) => new
    {
        id = u.Id,
        isActive = u.IsActive,
        name = u.Name,
        slug = u.Slug,
        firstName = u.FirstName,
        lastName = u.LastName,
        email = u.Email,
        username = u.Username,
        phone = u.Phone,
        title = u.Title,
        companyName = u.CompanyName,
        profileId = u.ProfileId,
        profileName = u.ProfileName,
        roleId = u.RoleId,
        roleName = u.RoleName,
        updatedAt = (object?)u.UpdatedAt
    };

    /// <summary>
    /// Returns IResponse rather than object so every outcome, including errors, is written as JSON
    /// with its own status code instead of going through ProviderException.
    /// </summary>
    private async ValueTask<IResponse> CrmQueryAsync(IRequest request)
    {
        var crmDataService = App.GetService<CrmDataService>();
        var provider = await crmDataService.GetCrmProviderAsync();
        if (string.IsNullOrWhiteSpace(provider))
        {
            // The provider is checked before the body is read, so a request without a configured
            // provider fails without parsing its body.
            return PresentationWebJsonError.RespondJson(request, CrmQueryBridge.MissingProvider());
        }

        var body = await ReadBodyAsync(request);
        // A missing body, a missing soql property or an empty string all end up with a null or
        // empty soql and the same error response.
        var soql = body?.TryGetProperty("soql", out var s1) == true ? s1.GetString() : null;
        if (string.IsNullOrEmpty(soql))
        {
            return PresentationWebJsonError.RespondJson(request, CrmQueryBridge.MissingSoql());
        }

        JsonElement? parameters = null;
        // Parameters are passed on only when they are a JSON object; arrays, scalars or an absent
        // property leave them null.
        if (body?.TryGetProperty("parameters", out var p1) == true && p1.ValueKind == JsonValueKind.Object)
        {
            // Clone detaches the element from the JsonDocument behind the request body, so it
            // stays usable after that document is released.
            parameters = p1.Clone();
        }

        try
        {
            var result = await App.GetService<IZaltaNixApi>().ExecuteCrmQueryAsync(provider, new CrmQueryRequest
            {
                Soql = soql,
                Parameters = parameters
            });
            return PresentationWebJsonError.RespondJson(request, 200, result);
        }
        catch (Exception ex)
        {
            // Every exception from the query is turned into a JSON error response by
            // CrmQueryBridge.MapException instead of propagating to the server.
            return PresentationWebJsonError.RespondJson(request, CrmQueryBridge.MapException(ex));
        }
    }

    private async ValueTask<object> CrmRefreshAsync()
    {
        if (!App.GetService<IConnectivityService>().IsConnected)
        {
            return new { status = "not_connected" };
        }

        // The sync runs without being awaited, so the caller gets "started" at once and never
        // learns when or whether the sync finished; the catch keeps a failure from becoming an
        // unobserved task exception.
        _ = Task.Run(async () =>
        {
            try
            {
                await App.GetService<CrmDataService>().SyncCustomersAsync();
            }
            catch
            {
            }
        });

        return new { status = "started" };
    }

    #endregion

    #region Current/Recent Customers API Handlers

    private async ValueTask<object> GetCurrentCustomersAsync()
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entities = await db.Customers.Where(c => c.IsCurrent).ToListAsync();
        return entities.Select(ToJSON).ToList();
    }

    private async ValueTask<object> IsCurrentCustomerAsync(IRequest request)
    {
        var objectId = QueryParam(request, "objectID");
        if (string.IsNullOrEmpty(objectId)) throw new ProviderException(ResponseStatus.BadRequest, "objectID is required");
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // A single AnyAsync query answers the check without loading the customer.
        var result = await db.Customers.AnyAsync(c => c.ObjectId == objectId && c.IsCurrent);
        return new { isCurrent = result };
    }

    private async ValueTask<object> AddCurrentCustomerAsync(IRequest request)
    {
        var body = await ReadBodyAsync(request);
        var cid = body?.TryGetProperty("customerID", out var el1) == true ? el1.GetString() : null;
        if (string.IsNullOrEmpty(cid)) throw new ProviderException(ResponseStatus.BadRequest, "customerID is required");
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // ExecuteUpdateAsync issues one UPDATE in the database without loading or tracking
        // entities, and it also stamps LastUsedAt in UTC.
        await db.Customers.Where(c => c.ObjectId == cid)
            .ExecuteUpdateAsync(s => s.SetProperty(c => c.IsCurrent, true).SetProperty(c => c.LastUsedAt, DateTime.UtcNow));
        // True is passed because a customer has just been marked current.
        NotifyCurrentCustomersChanged(true);
        return new { status = "ok" };
    }

    private async ValueTask<object> RemoveCurrentCustomerAsync(IRequest request)
    {
        var body = await ReadBodyAsync(request);
        var cid = body?.TryGetProperty("customerID", out var el2) == true ? el2.GetString() : null;
        if (string.IsNullOrEmpty(cid)) throw new ProviderException(ResponseStatus.BadRequest, "customerID is required");
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        await db.Customers.Where(c => c.ObjectId == cid)
            .ExecuteUpdateAsync(s => s.SetProperty(c => c.IsCurrent, false));
        // The bulk update is already applied when this query runs, so the flag sent reflects
        // whether any other customer is still current.
        NotifyCurrentCustomersChanged(await db.Customers.AsNoTracking().AnyAsync(c => c.IsCurrent));
        return new { status = "ok" };
    }

    private async ValueTask<object> ClearCurrentCustomersAsync()
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // Clears the flag on every customer in one statement, so false can be sent without
        // querying again.
        await db.Customers.ExecuteUpdateAsync(s => s.SetProperty(c => c.IsCurrent, false));
        NotifyCurrentCustomersChanged(false);
        return new { status = "ok" };
    }

    /// <summary>
    /// Without an argument, hasCurrent is null; every caller shown passes an explicit value.
    /// </summary>
    private static void NotifyCurrentCustomersChanged(bool? hasCurrent = null)
    {
        App.GetService<CrmDataService>().NotifyCurrentCustomersChanged(hasCurrent);
    }

    #endregion

    #region Session API Handlers

    private async ValueTask<object> GetSessionEventsAsync()
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var events = await db.DeviceEvents.Where(e => e.SessionId == _sessionId).ToListAsync();
        // Each event is projected to four fields and cast to object so the list has a single
        // element type for serialization.
        return events.Select(e => (object)new { id = e.Id, category = e.Category, action = e.Action, uri = e.Uri }).ToList();
    }

    #endregion

    #region User API Handlers

    private ValueTask<object> GetUserAsync()
    {
        var settings = App.GetService<ISettingsService>();
        // The settings are read synchronously and wrapped in ValueTask.FromResult to match the
        // async handler signature.
        return ValueTask.FromResult<object>(new
        {
            userId = settings.UserId,
            apiToken = settings.ApiToken,
            crmProvider = settings.GetValue<string?>("CrmProvider")
        });
    }

    private async ValueTask<object> GetUserContactsAsync(IRequest request)
    {
        var paging = RequireBridgePaging(request, BridgeListPaging.CursorKind.IntegerId);
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        IQueryable<UserContactEntity> query = db.UserContacts.AsNoTracking().AsQueryable();
        var after = paging.Cursor;
        if (after != null && int.TryParse(after, out var afterId))
        {
            // Integer ids are compared numerically, so a cursor of "9" continues with id 10 rather
            // than following string order.
            query = query.Where(c => c.Id > afterId);
        }

        var entities = await query.OrderBy(c => c.Id).Take(paging.Limit + 1).ToListAsync();
        // Row takes string ids, so the integer key is turned into a string here to serve as the
        // cursor value.
        var rows = entities.Select(c => new BridgeListPaging.Row(c.Id.ToString(), ToJSON(c))).ToList();
        return BridgeListEnvelope(rows, paging.Limit);
    }

    private async ValueTask<object> GetUserContactByIdAsync(string id)
    {
        // A non-numeric id is rejected with 400 before any database work.
        if (!int.TryParse(id, out var cid)) throw new ProviderException(ResponseStatus.BadRequest, "invalid id");
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // FindAsync looks the contact up by primary key; with a fresh context this always reaches
        // the database.
        var contact = await db.UserContacts.FindAsync(cid);
        return contact is null ? throw new ProviderException(ResponseStatus.NotFound, "not found") : ToJSON(contact);
    }

    #endregion

    private static object ToUserStorageJson(UserStorageEntryEntity e)
    {
        object? data = null;
        if (!string.IsNullOrEmpty(e.Data))
        {
            try
            {
                // Stored text that parses as JSON is emitted as nested JSON rather than as an
                // escaped string.
                data = JsonSerializer.Deserialize<JsonElement>(e.Data);
            }
            catch
            {
                // Text that is not valid JSON, for example "hello", is returned unchanged as a
                // plain string; null or empty data stays null.
                data = e.Data;
            }
        }

        return new
        {
            uuid = e.Uuid,
            serverId = e.ServerId,
            teamId = e.TeamId,
            userId = e.UserId,
            presentationId = (object?)e.PresentationId,
            name = e.Name,
            data,
            createdAt = e.CreatedAt?.ToString("o"),
            updatedAt = e.UpdatedAt?.ToString("o")
        };
    }
}
