/*
 * Keeps a local database copy of the current user's saved contact search filters in step with the
 * remote API. Creates and updates go to the API first, and the record the server returns is then
 * upserted locally; deletes reach the API before the local row is removed. DownloadAsync fetches
 * the full list, keeps only rows for the user and team in settings, and swaps them in through
 * ReplaceForOwnerAsync. A one-slot semaphore lets only one download run at a time. Each method
 * opens its own short-lived context from the factory, so no context is shared between calls.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;
using Refit;

namespace ZaltaNix.Services;

public sealed class UserContactSearchFilterService
{
    private readonly IZaltaNixApi _api;
    private readonly ISettingsService _settings;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly ILogger<UserContactSearchFilterService> _logger;
    /// <summary>
    /// Has a single slot, so overlapping DownloadAsync calls wait in turn instead of running their
    /// delete-and-reinsert together.
    /// </summary>
    private readonly SemaphoreSlim _downloadGate = new(1, 1);

    public UserContactSearchFilterService(
        IZaltaNixApi api,
        ISettingsService settings,
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        ILogger<UserContactSearchFilterService> logger
    )
    {
        _api = api;
        _settings = settings;
        _dbFactory = dbFactory;
        _logger = logger;
    }

    public async Task<IReadOnlyList<UserContactSearchFilterEntity>> ListAsync(
        int userId,
        int teamId,
        CancellationToken ct = default
    )
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        var rows = await db
            .UserContactSearchFilters.AsNoTracking()
            .Where(row => row.UserId == userId && row.TeamId == teamId)
            .ToListAsync(ct);
        // Sorting happens in memory after loading, ignoring case with ordinal rules, so "alpha"
        // and "Beta" come out as alpha then Beta rather than uppercase first.
        rows.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));

        return rows;
    }

    public async Task ReplaceForOwnerAsync(
        int userId,
        int teamId,
        IReadOnlyList<UserContactSearchFilterEntity> rows,
        CancellationToken ct = default
    )
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // The bulk delete and the inserts share one transaction, so a failure while saving leaves
        // the owner's previous rows in place instead of an empty set.
        await using var tx = await db.Database.BeginTransactionAsync(ct);
        await db.UserContactSearchFilters.Where(row => row.UserId == userId && row.TeamId == teamId)
            .ExecuteDeleteAsync(ct);
        // An empty list just clears the owner's rows.
        if (rows.Count > 0)
            db.UserContactSearchFilters.AddRange(rows);
        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
    }

    public async Task UpsertAsync(UserContactSearchFilterEntity row, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // FindAsync looks up by primary key; when a row exists, SetValues copies every scalar
        // property from the incoming row onto the tracked entity, so the local row mirrors the
        // server response.
        var existing = await db.UserContactSearchFilters.FindAsync([row.Id], ct);
        if (existing is null)
            db.UserContactSearchFilters.Add(row);
        else
            db.Entry(existing).CurrentValues.SetValues(row);
        await db.SaveChangesAsync(ct);
    }

    public async Task DeleteLocalAsync(int id, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        await db.UserContactSearchFilters.Where(row => row.Id == id).ExecuteDeleteAsync(ct);
    }

    public async Task DownloadAsync(CancellationToken ct = default)
    {
        // Both ids must be set; otherwise nothing is fetched and the local table is left as it is.
        if (_settings.UserId is not { } userId || _settings.TeamId is not { } teamId)
        {
            _logger.LogDebug("Skipping saved filter sync — no current user");
            return;
        }

        await _downloadGate.WaitAsync(ct);
        try
        {
            var response = await _api.GetUserContactSearchFiltersAsync(ct);
            var rows = new List<UserContactSearchFilterEntity>(response.Count);
            // Rows for other users or teams are dropped, matching ReplaceForOwnerAsync, which
            // wipes only this owner's rows.
            foreach (var filter in response)
                if (filter.UserId == userId && filter.TeamId == teamId)
                    rows.Add(ToEntity(filter));

            await ReplaceForOwnerAsync(userId, teamId, rows, ct);
            _logger.LogInformation("Fetched {Count} saved contact filter(s)", rows.Count);
        }
        finally
        {
            // Released in finally so a failed or cancelled fetch does not block later downloads.
            _downloadGate.Release();
        }
    }

    public async Task<UserContactSearchFilterEntity> CreateAsync(
        string name,
        UserContactSearchCriteria draft,
        CancellationToken ct = default
    )
    {
        // Passing null as the existing data builds the filter data from the draft alone, whereas
        // UpdateAsync merges the draft into the current FilterData.
        var response = await _api.CreateUserContactSearchFilterAsync(
            new UserContactSearchFilterWriteRequest
            {
                Name = name,
                FilterData = UserContactSearchFilterMapping.MergeElement(draft, null),
            },
            ct
        );
        var row = ToEntity(response);
        await UpsertAsync(row, ct);

        return row;
    }

    public async Task<UserContactSearchFilterEntity> UpdateAsync(
        UserContactSearchFilterEntity existing,
        string name,
        UserContactSearchCriteria draft,
        CancellationToken ct = default
    )
    {
        // The description is sent back unchanged, and only the name and criteria come from the
        // caller. The local row is then replaced with the server's response, not the request.
        var response = await _api.UpdateUserContactSearchFilterAsync(
            existing.Id,
            new UserContactSearchFilterWriteRequest
            {
                Name = name,
                Description = existing.Description,
                FilterData = UserContactSearchFilterMapping.MergeElement(draft, existing.FilterData),
            },
            ct
        );
        var row = ToEntity(response);
        await UpsertAsync(row, ct);

        return row;
    }

    public async Task DeleteAsync(int id, CancellationToken ct = default)
    {
        // The API call runs first, so if it throws the local row stays.
        await _api.DeleteUserContactSearchFilterAsync(id, ct);
        await DeleteLocalAsync(id, ct);
    }

    /// <summary>
    /// Turns a save failure into user-facing text. Validation messages read from an API error body
    /// are joined one per line. Any other exception, or an API error with no messages, gets the
    /// generic retry text.
    /// </summary>
    public static string WriteError(Exception exception)
    {
        if (exception is ApiException api)
        {
            var messages = ApiValidationMessages.Read(api.Content);
            if (messages.Count > 0)
                return string.Join('\n', messages);
        }

        return "Could not save the filter. Try again.";
    }

    /// <summary>
    /// Maps a server record to the local entity, storing the filter data as text.
    /// </summary>
    private static UserContactSearchFilterEntity ToEntity(
        UserContactSearchFilterResponse row
    ) => new()
    {
        Id = row.Id,
        TeamId = row.TeamId,
        UserId = row.UserId,
        Name = row.Name,
        Description = row.Description,
        FilterData = UserContactSearchFilterMapping.FilterDataText(row.FilterData),
        CreatedAt = row.CreatedAt,
        UpdatedAt = row.UpdatedAt,
    };
}
