/*
 * Mirrors the contact salutation catalog from the API into local rows and reads them back together
 * with the user's locale. DownloadAsync fetches the JSON, parses it with
 * ContactSalutationCatalog.Parse and hands the rows to ReplaceAllAsync, which swaps the whole
 * table in one transaction. LoadSnapshotAsync returns rows ordered by Position with a locale from
 * ReadLocaleAsync. Each operation opens its own short-lived context from the factory.
 */
using System.Linq.Expressions;
using System.Net.Http;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

/// <summary>
/// Mirrors the contact salutation catalog from the API into
/// <see cref="ContactSalutationEntity"/> rows, together with the current
/// user's locale.
/// </summary>
public sealed class ContactSalutationService
{
    private readonly IZaltaNixApi _api;
    private readonly ISettingsService _settings;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly ILogger<ContactSalutationService> _logger;
    /// <summary>
    /// Lets only one download run at a time, so two replacements cannot interleave their delete and
    /// insert steps.
    /// </summary>
    private readonly SemaphoreSlim _downloadGate = new(1, 1);

    public ContactSalutationService(
        IZaltaNixApi api,
        ISettingsService settings,
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        ILogger<ContactSalutationService> logger)
    {
        _api = api;
        _settings = settings;
        _dbFactory = dbFactory;
        _logger = logger;
    }

    public async Task<ContactSalutationCatalogSnapshot> LoadSnapshotAsync(CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        var locale = await ReadLocaleAsync(db, ct);
        var rows = await db.ContactSalutations
            .AsNoTracking()
            .OrderBy(row => row.Position)
            .ToListAsync(ct);
        // A null or blank locale falls back to "en".
        return new ContactSalutationCatalogSnapshot(string.IsNullOrWhiteSpace(locale) ? "en" : locale, rows);
    }

    /// <summary>
    /// GET the localized salutation catalog and replace the cached rows.
    /// </summary>
    public async Task DownloadAsync(CancellationToken ct = default)
    {
        // Without a current user the sync returns quietly, making no API call and raising no
        // error.
        if (_settings.UserId is null)
        {
            _logger.LogDebug("Skipping contact salutation sync — no current user");
            return;
        }

        // The wait sits outside the try, so Release runs only after the gate was actually taken;
        // cancelling during the wait throws without releasing.
        await _downloadGate.WaitAsync(ct);
        try
        {
            using var response = await _api.GetContactSalutationsAsync(ct);
            if (!response.IsSuccessStatusCode)
            {
                // A failed status throws before ReplaceAllAsync, so the cached rows stay as they
                // were.
                throw new HttpRequestException($"Contact salutations failed: {(int)response.StatusCode}");
            }

            var json = await response.Content.ReadAsStringAsync(ct);
            var rows = ContactSalutationCatalog.Parse(json);
            await ReplaceAllAsync(rows, ct);
            _logger.LogInformation("Fetched {Count} contact salutation(s)", rows.Count);
        }
        finally
        {
            _downloadGate.Release();
        }
    }

    private async Task<string> ReadLocaleAsync(ZaltaNixDbContext db, CancellationToken ct)
    {
        if (_settings.UserId is { } userId)
        {
            var fromCurrent = await db.Users
                .AsNoTracking()
                .Where(user => user.Id == userId)
                .Select(user => user.Locale)
                .FirstOrDefaultAsync(ct);
            if (!string.IsNullOrWhiteSpace(fromCurrent))
            {
                return fromCurrent;
            }
        }

        // Reached when there is no user id or its locale is blank; takes the first row flagged
        // IsCurrentUser and may return null.
        return await db.Users
            .AsNoTracking()
            .Where(user => user.IsCurrentUser)
            .Select(user => user.Locale)
            .FirstOrDefaultAsync(ct);
    }

    private async Task ReplaceAllAsync(
        IReadOnlyList<ContactSalutationEntity> rows,
        CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        await using var tx = await db.Database.BeginTransactionAsync(ct);
        // ExecuteDeleteAsync runs at once inside the transaction, so the delete and the insert are
        // committed together or not at all; an empty list leaves the table empty.
        await db.ContactSalutations.ExecuteDeleteAsync(ct);
        if (rows.Count > 0)
        {
            db.ContactSalutations.AddRange(rows);
        }

        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }
}

public sealed record ContactSalutationCatalogSnapshot(
    string UserLocale,
    IReadOnlyList<ContactSalutationEntity> Rows);
