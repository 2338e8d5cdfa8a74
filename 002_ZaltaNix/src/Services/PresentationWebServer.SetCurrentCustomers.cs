using System.Net.Sockets;
using System.Text;
using System.Text.Json;

using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Files;
using GenHTTP.Modules.Functional;

using Microsoft.EntityFrameworkCore;

using ZaltaNix.Data;

namespace ZaltaNix.Services;

/// <summary>
/// Web server that serves a presentation URL via GenHTTP.
/// Provides API endpoints consumed by presentation.js.
/// </summary>
public sealed partial class PresentationWebServer : IAsyncDisposable, IDisposable
{
    /// <summary>
    /// Handles POST zaltanix/api/crm/customers/current — marks the supplied customer
    /// IDs as "current" (IsCurrent = true) and clears the flag on all
    /// others.
    ///
    /// Body shape: { "customerIDs": ["obj-1", "obj-2", ...] }
    /// Response:   { "status": "ok" }
    /// </summary>
    private async ValueTask<object> SetCurrentCustomersAsync(IRequest request)
    {
        var body = await ReadBodyAsync(request);
        // A missing or non-array "customerIDs" yields an empty list, which clears every customer's
        // flag below; null entries are dropped.
        List<string> ids = body?.TryGetProperty("customerIDs", out var arr) == true
            ? arr.EnumerateArray().Select(x => x.GetString()).Where(x => x != null).Cast<string>().ToList()
            : new();

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // Clearing first and setting second means an ID not in the list ends up false; the two
        // updates are separate statements, not one transaction.
        await db.Customers.ExecuteUpdateAsync(s => s.SetProperty(c => c.IsCurrent, false));
        // Skipping the second update on an empty list leaves every customer non-current.
        if (ids.Count > 0)
        {
            await db.Customers
                .Where(c => ids.Contains(c.ObjectId))
                .ExecuteUpdateAsync(s => s.SetProperty(c => c.IsCurrent, true));
        }

        // Notify presentation.js to flip managedMode + start polling for the queue.
        // hasCurrent=true means at least one ID was sent (managed mode now active).
        NotifyCurrentCustomersChanged(hasCurrent: ids.Count > 0);

        return new { status = "ok" };
    }
}
