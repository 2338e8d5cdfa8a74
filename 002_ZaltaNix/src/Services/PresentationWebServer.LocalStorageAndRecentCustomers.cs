/*
 * Reads the current user's stored key/value entries for this presentation, lists recently used
 * customers, and parses a request body as JSON. Each query opens its own database context from the
 * factory and disposes it when the method returns.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using GenHTTP.Api.Content;
using GenHTTP.Api.Protocol;
using Microsoft.EntityFrameworkCore;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Services;

public sealed partial class PresentationWebServer : IAsyncDisposable, IDisposable
{
    private async ValueTask<object> GetLocalStorageAsync()
    {
        int? uid = GetCurrentUserId();
        // With no current user the query cannot be scoped, so the request fails with 503.
        if (!uid.HasValue)
        {
            throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");
        }

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var entries = await db.LocalStorageEntries
            .Where((LocalStorageEntryEntity e) => e.UserId == uid.Value && e.PresentationId == _presentationId)
            .OrderBy((LocalStorageEntryEntity e) => e.CreatedAt)
            .Select((LocalStorageEntryEntity e) => new
            {
                key = e.Key,
                value = e.Value
            })
            .ToListAsync();
        return entries;
    }

    private async ValueTask<object> GetRecentCustomersAsync()
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var customers = await db.Customers
            .Where((CustomerEntity c) => c.LastUsedAt != null)
            .OrderByDescending((CustomerEntity c) => c.LastUsedAt)
            .Take(10)
            .ToListAsync();
        return customers.Select<CustomerEntity, object>(ToJSON).ToList();
    }

    private static async Task<JsonElement?> ReadBodyAsync(IRequest request)
    {
        if (!request.HasBody)
        {
            return null;
        }

        var body = request.GetBody();
        if (body == null)
        {
            return null;
        }

        try
        {
            await using var stream = body.AsStream();
            using var jsonDocument = await JsonDocument.ParseAsync(stream);
            // The clone outlives the disposed document, whose root element becomes unusable
            // afterwards.
            return jsonDocument.RootElement.Clone();
        }
        catch
        {
            // Unreadable or malformed JSON yields null, just like a missing body.
            return null;
        }
    }
}
