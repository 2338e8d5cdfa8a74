/*
 * Requests forms from the API with "Active" and upserts them into the local EventForms table, once
 * per instance until ResetSyncFlag is called. The set of stored IDs decides insert versus update.
 * GetFormByIdAsync then reads a single form by primary key from that local copy.
 */
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

public sealed class FormDownloader
{
    private readonly IZaltaNixApi _api;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbContextFactory;
    private readonly ILogger<FormDownloader> _logger;
    /// <summary>
    /// Set only after a successful save, so a failed sync leaves it false and the next call
    /// retries.
    /// </summary>
    private bool _hasSyncedThisSession;

    public FormDownloader(
        IZaltaNixApi api,
        IDbContextFactory<ZaltaNixDbContext> dbContextFactory,
        ILogger<FormDownloader> logger)
    {
        _api = api;
        _dbContextFactory = dbContextFactory;
        _logger = logger;
    }

    public async Task<int> SyncFormsAsync(CancellationToken ct = default)
    {
        // After one successful sync, every later call returns 0 without contacting the API. That
        // is the same value a failed sync returns.
        if (_hasSyncedThisSession)
            return 0;

        try
        {
            _logger.LogInformation("Syncing forms from API");
            var forms = await _api.GetFormsAsync("Active");
            _logger.LogInformation("Fetched {Count} forms", forms.Count);

            await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
            var existingIds = await db.EventForms
                .Select(f => f.Id)
                .ToHashSetAsync(ct);

            var upserted = 0;
            foreach (var form in forms)
            {
                // A new detached entity is built for every form. For known IDs, marking it
                // Modified updates every column from the API values without loading the row first.
                // A null DataJson is stored as an empty JSON array.
                var entity = new EventFormEntity
                {
                    Id = form.Id,
                    // Org-wide forms have no event, so EventId is always 0.
                    EventId = 0,
                    Name = form.Name,
                    Fields = form.DataJson ?? "[]",
                    CreatedAt = form.CreatedAt,
                    UpdatedAt = form.UpdatedAt
                };

                if (existingIds.Contains(form.Id))
                {
                    db.Entry(entity).State = EntityState.Modified;
                }
                else
                {
                    db.EventForms.Add(entity);
                }

                // Counts every fetched form, whether inserted or updated.
                upserted++;
            }

            await db.SaveChangesAsync(ct);
            _hasSyncedThisSession = true;
            _logger.LogInformation("Upserted {Count} forms", upserted);
            return upserted;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing forms");
            return 0;
        }
    }

    public async Task<EventFormEntity?> GetFormByIdAsync(int formId, CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        // Returns null when no form with that ID is stored locally.
        return await db.EventForms.FindAsync([formId], ct);
    }

    public void ResetSyncFlag() => _hasSyncedThisSession = false;
}
