/*
 * Serves two per-user key/value stores backed by Entity Framework Core. The first holds named
 * entries with a UUID and can be listed or searched across all presentations. The second holds
 * key/value pairs scoped to the current presentation, with keys, a count, and key-at-index lookups
 * ordered by creation time. Every handler first reads the current user id from the settings
 * service and stops with ServiceUnavailable when it is absent. Each handler opens its own
 * DbContext from `_dbContextFactory`, filters rows by that user and usually by `_presentationId`,
 * and returns anonymous objects or the `ToUserStorageJson` projection.
 */
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics.CodeAnalysis;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using GenHTTP.Api.Protocol;
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Modules.Functional;
using GenHTTP.Modules.Layouting;
using GenHTTP.Modules.Reflection;

namespace ZaltaNix.Services;

public sealed partial class PresentationWebServer : IAsyncDisposable, IDisposable
{
    /// <summary>
    /// Returns the user's entries from every presentation, because this query has no
    /// `_presentationId` filter.
    /// </summary>
    private async ValueTask<object> GetUserStorageAllAsync()
    {
        var uid = GetCurrentUserId();
        // Without a user id there is no owner to filter by, so the request fails with 503 and no
        // database work is done; every handler repeats this guard.
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        // `await using` disposes the context when the method returns, so tracked entities never
        // outlive one request.
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entries = await db.UserStorageEntries.Where(e => e.UserId == uid.Value).ToListAsync();
        return entries.Select(ToUserStorageJson).ToList();
    }

    /// <summary>
    /// Filters by substring of Name across all presentations. An empty, missing or whitespace-only
    /// `q` skips the filter and returns every entry the user has.
    /// </summary>
    private async ValueTask<object> SearchUserStorageAsync(IRequest request)
    {
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        var q = QueryParam(request, "q") ?? string.Empty;

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var query = db.UserStorageEntries.Where(e => e.UserId == uid.Value);
        if (!string.IsNullOrWhiteSpace(q))
            query = query.Where(e => e.Name.Contains(q));
        var results = await query.ToListAsync();
        return results.Select(ToUserStorageJson).ToList();
    }

    /// <summary>
    /// Looks up one entry by exact name within the current presentation only.
    /// </summary>
    private async ValueTask<object> GetUserStorageItemByNameAsync(IRequest request)
    {
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        var name = QueryParam(request, "name");
        if (string.IsNullOrEmpty(name)) BridgeListPaging.ThrowBadRequest("missing_name", "Query parameter 'name' is required");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // The result is only read, so change tracking is turned off.
        var entry = await db.UserStorageEntries.AsNoTracking()
            .FirstOrDefaultAsync(e => e.UserId == uid.Value && e.PresentationId == _presentationId && e.Name == name);

        // A missing entry yields a JsonElement of kind Null, so the client receives the JSON
        // literal null rather than a 404.
        return entry is null ? JsonSerializer.SerializeToElement<object?>(null) : ToUserStorageJson(entry);
    }

    private async ValueTask<object> GetUserStorageCurrentPresentationAsync()
    {
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entries = await db.UserStorageEntries
            .Where(e => e.UserId == uid.Value && e.PresentationId == _presentationId)
            .ToListAsync();
        return entries.Select(ToUserStorageJson).ToList();
    }

    /// <summary>
    /// The presentation id comes in as a string: "12" selects presentation 12, while "abc" is
    /// rejected with 400 before the database is opened.
    /// </summary>
    private async ValueTask<object> GetUserStorageByPresentationAsync(string id)
    {
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        if (!int.TryParse(id, out var pid)) throw new ProviderException(ResponseStatus.BadRequest, "presentation_id must be a valid integer");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entries = await db.UserStorageEntries
            .Where(e => e.UserId == uid.Value && e.PresentationId == pid)
            .ToListAsync();
        return entries.Select(ToUserStorageJson).ToList();
    }

    /// <summary>
    /// Inserts or updates keyed on (user, current presentation, name). On update only Data and
    /// UpdatedAt change, so Uuid, TeamId and CreatedAt keep their first values.
    /// </summary>
    private async ValueTask<object> UpsertUserStorageAsync(IRequest request)
    {
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        var body = await ReadBodyAsync(request);
        // A missing body or missing name gives 422. A name that is a JSON number or object makes
        // GetString throw instead.
        var name = body.HasValue && body.Value.TryGetProperty("name", out var nameEl) ? nameEl.GetString() : null;
        if (string.IsNullOrEmpty(name)) throw new ProviderException(ResponseStatus.UnprocessableEntity, "name is required");

        string? dataString = null;
        // A JSON string is stored without quotes, and any other value is stored as raw JSON text.
        // For example, "data":"abc" stores abc and "data":{"a":1} stores {"a":1}. An absent or
        // null data stores null.
        if (body.HasValue && body.Value.TryGetProperty("data", out var dataEl) && dataEl.ValueKind != JsonValueKind.Null)
        {
            dataString = dataEl.ValueKind == JsonValueKind.String ? dataEl.GetString() : dataEl.GetRawText();
        }

        var settings = App.GetService<ISettingsService>();
        // TeamId falls back to 0 when the setting is absent.
        var teamId = settings.GetValue("TeamId", 0);
        var now = DateTime.UtcNow;

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // The entity is loaded with tracking, so the property changes in the else branch are
        // picked up by SaveChangesAsync.
        var entry = await db.UserStorageEntries.FirstOrDefaultAsync(e =>
            e.UserId == uid.Value && e.PresentationId == _presentationId && e.Name == name);

        if (entry is null)
        {
            entry = new UserStorageEntryEntity
            {
                Uuid = Guid.NewGuid().ToString(),
                UserId = uid.Value,
                TeamId = teamId,
                PresentationId = _presentationId,
                Name = name,
                Data = dataString,
                CreatedAt = now,
                UpdatedAt = now,
            };
            db.UserStorageEntries.Add(entry);
        }
        else
        {
            entry.Data = dataString;
            entry.UpdatedAt = now;
        }

        await db.SaveChangesAsync();
        // The entry is returned after saving, so the response reflects what was written.
        return ToUserStorageJson(entry);
    }

    /// <summary>
    /// Scoped by user but not by presentation, so an entry from any of the user's presentations can
    /// be renamed here.
    /// </summary>
    private async ValueTask<object> UpdateUserStorageByUuidAsync(string uuid, IRequest request)
    {
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        var body = await ReadBodyAsync(request);
        var name = body.HasValue && body.Value.TryGetProperty("name", out var nameEl) ? nameEl.GetString() : null;
        if (string.IsNullOrEmpty(name)) throw new ProviderException(ResponseStatus.UnprocessableEntity, "name is required");

        // Omitting data clears the stored Data to null rather than keeping the old value.
        string? dataString = null;
        if (body.HasValue && body.Value.TryGetProperty("data", out var dataEl) && dataEl.ValueKind != JsonValueKind.Null)
        {
            dataString = dataEl.ValueKind == JsonValueKind.String ? dataEl.GetString() : dataEl.GetRawText();
        }

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // Matching on both Uuid and UserId means another user's UUID gives the same 404 as an
        // unknown one.
        var entry = await db.UserStorageEntries.FirstOrDefaultAsync(e => e.Uuid == uuid && e.UserId == uid.Value);
        if (entry is null) throw new ProviderException(ResponseStatus.NotFound, "not found");

        entry.Name = name;
        entry.Data = dataString;
        entry.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
        return ToUserStorageJson(entry);
    }

    /// <summary>
    /// Removes one entry by UUID and returns 404 when it is not found for this user.
    /// </summary>
    private async ValueTask<object> DeleteUserStorageByUuidAsync(string uuid)
    {
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entry = await db.UserStorageEntries.FirstOrDefaultAsync(e => e.Uuid == uuid && e.UserId == uid.Value);
        if (entry is null) throw new ProviderException(ResponseStatus.NotFound, "not found");

        db.UserStorageEntries.Remove(entry);
        await db.SaveChangesAsync();
        return new { status = "ok" };
    }

    /// <summary>
    /// Deleting by name is idempotent: the response is ok whether or not a matching entry existed
    /// in the current presentation.
    /// </summary>
    private async ValueTask<object> DeleteUserStorageByNameAsync(IRequest request)
    {
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        var name = QueryParam(request, "name");
        if (string.IsNullOrEmpty(name)) throw new ProviderException(ResponseStatus.UnprocessableEntity, "name is required");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entry = await db.UserStorageEntries.FirstOrDefaultAsync(e =>
            e.UserId == uid.Value && e.PresentationId == _presentationId && e.Name == name);
        if (entry is not null)
        {
            db.UserStorageEntries.Remove(entry);
            await db.SaveChangesAsync();
        }
        return new { status = "ok" };
    }

    /// <summary>
    /// The settings service is resolved on each call, so a change of user is seen by the next
    /// request.
    /// </summary>
    private int? GetCurrentUserId()
    {
        return App.GetService<ISettingsService>().UserId;
    }

    // =========================================================================
    // LocalStorage CRUD — 1:1 mapping to LocalStorageEntryEntity
    // =========================================================================

    private async ValueTask<object> GetLocalStorageKeysAsync()
    {
        // Keys are ordered by CreatedAt, the same order GetLocalStorageKeyAtIndexAsync indexes
        // into. Overwriting a key leaves its CreatedAt, and so its position, unchanged.
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        return await db.LocalStorageEntries
            .Where(e => e.UserId == uid.Value && e.PresentationId == _presentationId)
            .OrderBy(e => e.CreatedAt)
            .Select(e => e.Key)
            .ToListAsync();
    }

    private async ValueTask<object> GetLocalStorageLengthAsync()
    {
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var count = await db.LocalStorageEntries
            .CountAsync(e => e.UserId == uid.Value && e.PresentationId == _presentationId);
        // Wrapped as an object, so the response is {"count": n} rather than a bare number.
        return new { count };
    }

    /// <summary>
    /// Returns the key at a zero-based position in creation order. For example, with keys a
    /// (created at 100) and b (created at 200), index 1 gives b and index 2 gives 404.
    /// </summary>
    private async ValueTask<object> GetLocalStorageKeyAtIndexAsync(IRequest request)
    {
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        var indexStr = QueryParam(request, "index");
        // A missing or non-integer index is rejected before querying.
        if (indexStr is null || !int.TryParse(indexStr, out var idx))
            throw new ProviderException(ResponseStatus.BadRequest, "index is required");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var key = await db.LocalStorageEntries
            .Where(e => e.UserId == uid.Value && e.PresentationId == _presentationId)
            .OrderBy(e => e.CreatedAt)
            .Select(e => e.Key)
            .Skip(idx)
            .FirstOrDefaultAsync();
        // Stored keys are never empty, so a null here means the index was past the last row.
        if (key is null) throw new ProviderException(ResponseStatus.NotFound, "index out of bounds");

        return new { key };
    }

    /// <summary>
    /// Unlike the user-storage name lookup, a missing key here returns 404 rather than null.
    /// </summary>
    private async ValueTask<object> GetLocalStorageItemAsync(IRequest request)
    {
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        var key = QueryParam(request, "key");
        // Only an absent parameter is rejected, so an empty key reaches the query and simply finds
        // nothing.
        if (key is null) throw new ProviderException(ResponseStatus.BadRequest, "key is required");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entry = await db.LocalStorageEntries
            .FirstOrDefaultAsync(e => e.UserId == uid.Value && e.PresentationId == _presentationId && e.Key == key);
        if (entry is null) throw new ProviderException(ResponseStatus.NotFound, "not found");

        // The value may be null when it was set to JSON null.
        return new { key = entry.Key, value = entry.Value };
    }

    /// <summary>
    /// Inserts or overwrites one value for (user, current presentation, key). Only CreatedAt, which
    /// fixes the key's place in the index order, is kept on overwrite.
    /// </summary>
    private async ValueTask<object> SetLocalStorageItemAsync(IRequest request)
    {
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        var body = await ReadBodyAsync(request);
        var key = body.HasValue && body.Value.TryGetProperty("key", out var kEl) ? kEl.GetString() : null;
        // The value must be a JSON string or null, since GetString throws for numbers or objects.
        // An absent value is stored as null.
        var value = body.HasValue && body.Value.TryGetProperty("value", out var vEl)
            ? (vEl.ValueKind == JsonValueKind.Null ? null : vEl.GetString())
            : null;
        // This check runs after the body is parsed, so a missing key gives 400 here, while the
        // name checks in the user-storage handlers give 422.
        if (string.IsNullOrEmpty(key)) throw new ProviderException(ResponseStatus.BadRequest, "key is required");

        var settings = App.GetService<ISettingsService>();
        var teamId = settings.GetValue("TeamId", 0);
        // Timestamps in this store are Unix milliseconds, whereas the user-storage entries use
        // DateTime values.
        var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entry = await db.LocalStorageEntries
            .FirstOrDefaultAsync(e => e.UserId == uid.Value && e.PresentationId == _presentationId && e.Key == key);

        if (entry is null)
        {
            entry = new LocalStorageEntryEntity
            {
                Uuid = Guid.NewGuid().ToString(),
                UserId = uid.Value,
                TeamId = teamId,
                PresentationId = _presentationId,
                Key = key,
                Value = value,
                CreatedAt = nowMs,
                UpdatedAt = nowMs,
            };
            db.LocalStorageEntries.Add(entry);
        }
        else
        {
            entry.Value = value;
            entry.UpdatedAt = nowMs;
        }

        await db.SaveChangesAsync();
        return new { status = "ok" };
    }

    /// <summary>
    /// Removes a key from the current presentation and answers ok even when the key did not exist.
    /// </summary>
    private async ValueTask<object> DeleteLocalStorageItemAsync(IRequest request)
    {
        var uid = GetCurrentUserId();
        if (!uid.HasValue) throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

        var key = QueryParam(request, "key");
        if (key is null) throw new ProviderException(ResponseStatus.BadRequest, "key is required");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // ExecuteDeleteAsync sends one DELETE statement without loading rows into the context. It
        // removes every matching row, and nothing needs to be saved afterwards.
        await db.LocalStorageEntries
            .Where(e => e.UserId == uid.Value && e.PresentationId == _presentationId && e.Key == key)
            .ExecuteDeleteAsync();

        return new { status = "ok" };
    }
}
