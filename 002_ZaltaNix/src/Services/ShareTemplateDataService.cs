/*
 * Keeps a local EF Core copy of share templates, their custom tags and subject lines, the
 * recent-template order, and email fragments. Every read is served from that copy. Each method
 * opens its own short-lived context from the factory, and reads use no-tracking queries. A full
 * template sync fetches the template list and the recent list, reconciles the local tables, then
 * starts a cancellable background prefetch of each template's tags and subject lines.
 * Single-template refresh methods return the local copy when offline. A one-slot semaphore stops
 * full template syncs from overlapping, and a lock guards the single prefetch cancellation source.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Services;

public sealed class ShareTemplateDataService : IShareTemplateCatalog, IShareTemplateSelectStore
{
    /// <summary>
    /// Caps how many templates the prefetch works on at once; a template keeps its slot for both
    /// its tag call and its subject-line call.
    /// </summary>
    private const int MaxConcurrentDetailFetches = 5;

    private readonly IZaltaNixApi _api;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly IConnectivityService _connectivity;
    private readonly ISettingsService _settings;
    private readonly ILogger<ShareTemplateDataService> _logger;
    /// <summary>
    /// One-slot gate for SyncTemplatesAsync, which tries it with a zero timeout so a second caller
    /// returns at once instead of queueing.
    /// </summary>
    private readonly SemaphoreSlim _syncLock = new(1, 1);
    /// <summary>
    /// Lock object for reading and replacing _prefetchCts, since syncs and prefetch starts can
    /// happen on different threads.
    /// </summary>
    private readonly object _prefetchGate = new();
    /// <summary>
    /// Source for the prefetch run currently going; null when none has started or the last one was
    /// cancelled.
    /// </summary>
    private CancellationTokenSource? _prefetchCts;

    public ShareTemplateDataService(
        IZaltaNixApi api,
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        IConnectivityService connectivity,
        ISettingsService settings,
        ILogger<ShareTemplateDataService> logger)
    {
        _api = api;
        _dbFactory = dbFactory;
        _connectivity = connectivity;
        _settings = settings;
        _logger = logger;
    }

    public bool IsOnline => _connectivity.IsConnected;

    // ----- Reads (offline-first) -----

    public async Task<List<ShareTemplateResponse>> GetAllTemplatesAsync(CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // Orders by Name, then by Id, so two templates with the same name always come back in the
        // same order.
        var rows = await ShareTemplateMapper.SelectListRows(
            db.ShareTemplates.AsNoTracking().OrderBy(t => t.Name).ThenBy(t => t.Id)).ToListAsync(ct);
        return rows.ConvertAll(ShareTemplateMapper.ToListResponse);
    }

    public async Task<List<ShareTemplateResponse>> GetRecentTemplatesAsync(CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // Position gives the recent order. It is kept here because the template lookup below
        // returns a dictionary, which has no order.
        var recent = await db.ShareTemplateRecent.AsNoTracking().OrderBy(r => r.Position).ToListAsync(ct);
        if (recent.Count == 0)
            return [];

        var ids = recent.Select(r => r.TemplateId).ToList();
        var templates = await ShareTemplateMapper.SelectListRows(
                db.ShareTemplates.AsNoTracking().Where(t => ids.Contains(t.Id)))
            .ToDictionaryAsync(t => t.Id, ct);

        var ordered = new List<ShareTemplateResponse>(recent.Count);
        // Walks the recent rows in Position order and skips ids with no template row. For example,
        // recent ids [7, 3] with template 3 missing give only template 7.
        foreach (var r in recent)
        {
            if (templates.TryGetValue(r.TemplateId, out var t))
                ordered.Add(ShareTemplateMapper.ToListResponse(t));
        }

        return ordered;
    }

    public async Task<ShareTemplateResponse?> GetTemplateAsync(int id, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // Unlike the list reads, this builds the full response from the entity, and it returns
        // null when no row has the id.
        var entity = await db.ShareTemplates.AsNoTracking().FirstOrDefaultAsync(t => t.Id == id, ct);
        return entity is null ? null : ShareTemplateMapper.ToResponse(entity);
    }

    public async Task<List<ShareTemplateCustomTagResponse>> GetCustomTagsAsync(int templateId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        var rows = await db.ShareTemplateCustomTags.AsNoTracking()
            .Where(t => t.TemplateId == templateId)
            .OrderBy(t => t.Position).ThenBy(t => t.Id)
            .ToListAsync(ct);
        return rows.Select(ShareTemplateMapper.ToTagResponse).ToList();
    }

    public async Task<List<ShareTemplateSubjectLineResponse>> GetSubjectLinesAsync(int templateId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // Position, then Id, gives a stable order when positions tie; custom tags use the same
        // order.
        var rows = await db.ShareTemplateSubjectLines.AsNoTracking()
            .Where(s => s.TemplateId == templateId)
            .OrderBy(s => s.Position).ThenBy(s => s.Id)
            .ToListAsync(ct);
        return rows.Select(ShareTemplateMapper.ToSubjectLineResponse).ToList();
    }

    public async Task<List<EmailFragmentResponse>> GetFragmentsForTemplateAsync(int templateId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // Fragments reach a template only through the link table, so the fragment ids are
        // collected first; no links means an empty result with no second query.
        var fragmentIds = await db.EmailFragmentTemplates.AsNoTracking()
            .Where(x => x.ShareTemplateId == templateId)
            .Select(x => x.EmailFragmentId)
            .ToListAsync(ct);
        if (fragmentIds.Count == 0)
            return [];

        // Linked fragments that are inactive or expired stay hidden even though their rows and
        // links are still stored.
        var fragments = await db.EmailFragments.AsNoTracking()
            .Where(f => fragmentIds.Contains(f.Id) && f.IsActive && !f.IsExpired)
            .OrderBy(f => f.Slug).ThenBy(f => f.Id)
            .ToListAsync(ct);
        return fragments.Select(ShareTemplateMapper.ToFragmentResponse).ToList();
    }

    // ----- Background/activity sync -----

    public async Task SyncTemplatesAsync(CancellationToken ct = default)
    {
        if (!_settings.SendEmailButtonEnabled)
        {
            _logger.LogDebug("Skipping share template sync — send_email_button_enabled is false");
            return;
        }

        if (!_connectivity.IsConnected)
            return;

        // A zero timeout makes WaitAsync return false at once when another sync holds the slot.
        // The early return sits before the try, so Release only runs after a successful acquire.
        if (!await _syncLock.WaitAsync(0, ct))
        {
            _logger.LogDebug("Share template sync already in progress");
            return;
        }

        // Stops any prefetch left from an earlier sync before the local tables are reconciled; a
        // new prefetch starts only after this sync succeeds.
        CancelBackgroundPrefetch();

        try
        {
            List<ShareTemplateResponse> templates;
            List<ShareTemplateResponse> recent;
            try
            {
                // Both requests start before either is awaited, so they run concurrently.
                var listTask = _api.GetShareTemplatesForUserAsync(1);
                var recentTask = _api.GetRecentShareTemplatesForUserAsync();
                // A null list counts as empty, and the local sync then clears every stored
                // template. A failure here is logged and rethrown to the caller.
                templates = await listTask ?? [];
                try
                {
                    // A failed recent fetch is logged and treated as an empty recent list, so the
                    // template list is still stored.
                    recent = await recentTask ?? [];
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Recent templates fetch failed; continuing");
                    recent = [];
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Share template list fetch failed");
                throw;
            }

            await SyncTemplatesLocalAsync(templates, recent, ct);

            _logger.LogInformation("Synced {Count} share template(s), {Recent} recent", templates.Count, recent.Count);
            // Started without awaiting; the prefetch keeps running after this method releases the
            // sync slot.
            StartBackgroundPrefetch(templates);
        }
        finally
        {
            _syncLock.Release();
        }
    }

    public async Task SyncEmailFragmentsAsync(CancellationToken ct = default)
    {
        // Both flags must be on; turning off the send-email button also stops fragment sync.
        if (!_settings.EmailFragmentsEnabled || !_settings.SendEmailButtonEnabled)
        {
            _logger.LogDebug("Skipping email fragment sync — gate off");
            return;
        }

        if (!_connectivity.IsConnected)
            return;

        try
        {
            // The remote list is filtered again for active and unexpired fragments, so only usable
            // ones are stored. Any failure is logged and not thrown.
            var remote = await _api.GetEmailFragmentsAsync("Active") ?? [];
            var usable = remote.Where(f => f.IsActive && !f.IsExpired).ToList();
            await SyncFragmentsLocalAsync(usable, ct);
            _logger.LogInformation("Synced {Count} email fragment(s)", usable.Count);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Email fragment sync failed");
        }
    }

    public async Task<List<ShareTemplateCustomTagResponse>> RefreshCustomTagsAsync(int templateId, CancellationToken ct = default)
    {
        if (!_connectivity.IsConnected)
            return await GetCustomTagsAsync(templateId, ct);

        // Online, this replaces the template's stored tags with the remote set and returns the
        // remote list as fetched; API or database errors reach the caller.
        var remote = await _api.GetShareTemplateCustomTagsAsync(templateId) ?? [];
        await SyncCustomTagsLocalAsync(templateId, remote, ct);
        return remote;
    }

    public async Task<List<ShareTemplateSubjectLineResponse>> RefreshSubjectLinesAsync(int templateId, CancellationToken ct = default)
    {
        if (!_connectivity.IsConnected)
            return await GetSubjectLinesAsync(templateId, ct);

        var remote = await _api.GetShareTemplateSubjectLinesAsync(templateId) ?? [];
        await SyncSubjectLinesLocalAsync(templateId, remote, ct);
        return remote;
    }

    public async Task<List<EmailFragmentResponse>> RefreshFragmentsForTemplateAsync(
        int templateId, CancellationToken ct = default)
    {
        // The local read happens first so it can be returned when offline, when fragments are
        // disabled, or when the remote call fails.
        var local = await GetFragmentsForTemplateAsync(templateId, ct);

        if (!_connectivity.IsConnected || !_settings.EmailFragmentsEnabled)
            return local;

        try
        {
            var remote = await _api.GetShareTemplateEmailFragmentsAsync(templateId) ?? [];
            var usable = remote.Where(f => f.IsActive && !f.IsExpired).ToList();
            await MergeTemplateFragmentsAsync(templateId, usable, ct);
            // Sorted by slug ignoring case, then by id, so the result follows the local read's
            // slug-then-id order.
            return usable.OrderBy(f => f.Slug, StringComparer.OrdinalIgnoreCase).ThenBy(f => f.Id).ToList();
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Per-template fragment refresh failed for {TemplateId}", templateId);
            return local;
        }
    }

    // ----- Local upsert/replace (shared with background sync) -----

    public async Task SyncAllDomainAsync(CancellationToken ct = default)
    {
        // Each sync has its own try, so a failed template sync does not stop the fragment sync,
        // and neither failure reaches the caller.
        try
        {
            await SyncTemplatesAsync(ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Share template domain sync failed");
        }

        try
        {
            await SyncEmailFragmentsAsync(ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Email fragment domain sync failed");
        }
    }

    /// <summary>
    /// Makes the local template set match the remote set. Children are deleted before their
    /// templates, then the survivors are upserted and the recent order is rebuilt.
    /// </summary>
    public async Task SyncTemplatesLocalAsync(
        IReadOnlyList<ShareTemplateResponse> remotes,
        IReadOnlyList<ShareTemplateResponse> recent,
        CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);

        var remoteIds = remotes.Select(r => r.Id).ToHashSet();

        // An empty remote list clears all four tables. ExecuteDeleteAsync runs at once against the
        // database and does not wait for SaveChangesAsync.
        if (remoteIds.Count == 0)
        {
            await db.ShareTemplateCustomTags.ExecuteDeleteAsync(ct);
            await db.ShareTemplateSubjectLines.ExecuteDeleteAsync(ct);
            await db.ShareTemplateRecent.ExecuteDeleteAsync(ct);
            await db.ShareTemplates.ExecuteDeleteAsync(ct);
        }
        else
        {
            // Stale means stored locally but absent remotely. Their tags, subject lines and recent
            // entries are removed before the template rows.
            var staleIds = await db.ShareTemplates
                .Where(t => !remoteIds.Contains(t.Id))
                .Select(t => t.Id)
                .ToListAsync(ct);

            if (staleIds.Count > 0)
            {
                await db.ShareTemplateCustomTags.Where(t => staleIds.Contains(t.TemplateId)).ExecuteDeleteAsync(ct);
                await db.ShareTemplateSubjectLines.Where(t => staleIds.Contains(t.TemplateId)).ExecuteDeleteAsync(ct);
                await db.ShareTemplateRecent.Where(t => staleIds.Contains(t.TemplateId)).ExecuteDeleteAsync(ct);
                await db.ShareTemplates.Where(t => staleIds.Contains(t.Id)).ExecuteDeleteAsync(ct);
            }

            // Loaded after the deletes and tracked, so the upsert updates only surviving rows and
            // adds the rest.
            var existing = await db.ShareTemplates.ToDictionaryAsync(t => t.Id, ct);
            UpsertById(db, db.ShareTemplates, existing,
                remotes.Select(ShareTemplateMapper.ToEntity), e => e.Id);
        }

        // Template changes are saved before the recent table is rebuilt.
        await db.SaveChangesAsync(ct);

        await db.ShareTemplateRecent.ExecuteDeleteAsync(ct);
        var position = 0;
        // Recent entries are renumbered from zero over the kept ids only. For example, recent [4,
        // 9, 2] with 9 absent from the list stores 4 at 0 and 2 at 1.
        foreach (var r in recent)
        {
            if (!remoteIds.Contains(r.Id))
                continue;
            db.ShareTemplateRecent.Add(new ShareTemplateRecentEntity { TemplateId = r.Id, Position = position++ });
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Replaces one template's tags with the remote set: tags missing from it are deleted, and the
    /// rest are updated or added under templateId.
    /// </summary>
    public async Task SyncCustomTagsLocalAsync(
        int templateId, IReadOnlyList<ShareTemplateCustomTagResponse> remotes, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);

        var remoteIds = remotes.Select(r => r.Id).ToHashSet();
        if (remoteIds.Count == 0)
        {
            await db.ShareTemplateCustomTags.Where(t => t.TemplateId == templateId).ExecuteDeleteAsync(ct);
        }
        else
        {
            // Deleting before loading keeps the existing dictionary down to rows that are still
            // wanted.
            await db.ShareTemplateCustomTags.Where(t => t.TemplateId == templateId && !remoteIds.Contains(t.Id)).ExecuteDeleteAsync(ct);
            var existing = await db.ShareTemplateCustomTags.Where(t => t.TemplateId == templateId).ToDictionaryAsync(t => t.Id, ct);
            UpsertById(db, db.ShareTemplateCustomTags, existing,
                remotes.Select(r => ShareTemplateMapper.ToTagEntity(r, templateId)), e => e.Id);
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// The same per-template replace as for custom tags, applied to subject lines.
    /// </summary>
    public async Task SyncSubjectLinesLocalAsync(
        int templateId, IReadOnlyList<ShareTemplateSubjectLineResponse> remotes, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);

        var remoteIds = remotes.Select(r => r.Id).ToHashSet();
        if (remoteIds.Count == 0)
        {
            await db.ShareTemplateSubjectLines.Where(t => t.TemplateId == templateId).ExecuteDeleteAsync(ct);
        }
        else
        {
            await db.ShareTemplateSubjectLines.Where(t => t.TemplateId == templateId && !remoteIds.Contains(t.Id)).ExecuteDeleteAsync(ct);
            var existing = await db.ShareTemplateSubjectLines.Where(t => t.TemplateId == templateId).ToDictionaryAsync(t => t.Id, ct);
            UpsertById(db, db.ShareTemplateSubjectLines, existing,
                remotes.Select(r => ShareTemplateMapper.ToSubjectLineEntity(r, templateId)), e => e.Id);
        }

        await db.SaveChangesAsync(ct);
    }

    public async Task SyncFragmentsLocalAsync(IReadOnlyList<EmailFragmentResponse> remotes, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);

        var remoteIds = remotes.Select(r => r.Id).ToHashSet();
        if (remoteIds.Count == 0)
        {
            // Feature-absent / empty remote results — replace with the live set.
            await db.EmailFragmentTemplates.ExecuteDeleteAsync(ct);
            await db.EmailFragments.ExecuteDeleteAsync(ct);
            await db.SaveChangesAsync(ct);
            return;
        }

        // Drops fragments absent from the remote set, together with their template links.
        await db.EmailFragments.Where(f => !remoteIds.Contains(f.Id)).ExecuteDeleteAsync(ct);
        await db.EmailFragmentTemplates.Where(x => !remoteIds.Contains(x.EmailFragmentId)).ExecuteDeleteAsync(ct);

        foreach (var remote in remotes)
        {
            var entity = ShareTemplateMapper.ToFragmentEntity(remote);
            // FindAsync looks in the context's tracked entities first, then the database, so the
            // row is updated in place when it exists.
            var local = await db.EmailFragments.FindAsync([entity.Id], ct);
            if (local is null)
                db.EmailFragments.Add(entity);
            else
                db.Entry(local).CurrentValues.SetValues(entity);

            // This fragment's links are deleted at once and re-added from its TemplateIds. The new
            // links are only saved at the end, so this delete cannot remove them.
            await db.EmailFragmentTemplates.Where(x => x.EmailFragmentId == remote.Id).ExecuteDeleteAsync(ct);
            foreach (var templateId in remote.TemplateIds)
            {
                db.EmailFragmentTemplates.Add(new EmailFragmentTemplateEntity
                {
                    EmailFragmentId = remote.Id,
                    ShareTemplateId = templateId
                });
            }
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Upserts the given fragments, then makes this template's links exactly that set. Fragments
    /// that drop out are unlinked, but their rows are kept.
    /// </summary>
    private async Task MergeTemplateFragmentsAsync(
        int templateId, IReadOnlyList<EmailFragmentResponse> usable, CancellationToken ct)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);

        foreach (var remote in usable)
        {
            var entity = ShareTemplateMapper.ToFragmentEntity(remote);
            var local = await db.EmailFragments.FindAsync([entity.Id], ct);
            if (local is null)
                db.EmailFragments.Add(entity);
            else
                db.Entry(local).CurrentValues.SetValues(entity);
        }

        await db.EmailFragmentTemplates.Where(x => x.ShareTemplateId == templateId).ExecuteDeleteAsync(ct);
        foreach (var remote in usable)
        {
            db.EmailFragmentTemplates.Add(new EmailFragmentTemplateEntity
            {
                EmailFragmentId = remote.Id,
                ShareTemplateId = templateId
            });
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Copies each incoming entity's values onto the tracked row with the same id, or adds it when
    /// none exists; the caller saves.
    /// </summary>
    private static void UpsertById<TEntity>(
        ZaltaNixDbContext db,
        DbSet<TEntity> set,
        Dictionary<int, TEntity> existing,
        IEnumerable<TEntity> incoming,
        Func<TEntity, int> id) where TEntity : class
    {
        foreach (var item in incoming)
        {
            if (existing.TryGetValue(id(item), out var local))
                db.Entry(local).CurrentValues.SetValues(item);
            else
                set.Add(item);
        }
    }

    // ----- Background per-template detail prefetch -----
    //
    // Seeds the local cache so a share still works fully offline even for
    // templates that were never deep-activated. Capped concurrency to avoid
    // hammering the server; entirely best-effort and cancellable.

    private void CancelBackgroundPrefetch()
    {
        // Shares the lock with StartBackgroundPrefetch, so a cancel and a start cannot interleave
        // on _prefetchCts.
        lock (_prefetchGate)
        {
            _prefetchCts?.Cancel();
            _prefetchCts?.Dispose();
            _prefetchCts = null;
        }
    }

    private void StartBackgroundPrefetch(IReadOnlyList<ShareTemplateResponse> templates)
    {
        if (templates.Count == 0)
            return;

        CancellationToken token;
        lock (_prefetchGate)
        {
            // Starting again cancels and replaces any run still going, so at most one prefetch is
            // tied to _prefetchCts.
            _prefetchCts?.Cancel();
            _prefetchCts?.Dispose();
            _prefetchCts = new CancellationTokenSource();
            token = _prefetchCts.Token;
        }

        // Fire-and-forget; the Safe wrapper catches every exception so none go unobserved.
        _ = PrefetchDetailsSafeAsync(templates, token);
    }

    private async Task PrefetchDetailsSafeAsync(IReadOnlyList<ShareTemplateResponse> templates, CancellationToken ct)
    {
        try
        {
            // Cancellation ends the run silently; any other failure is logged at debug level only.
            await PrefetchDetailsAsync(templates, ct);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Share template detail prefetch failed");
        }
    }

    private async Task PrefetchDetailsAsync(IReadOnlyList<ShareTemplateResponse> templates, CancellationToken ct)
    {
        if (templates.Count == 0)
            return;

        // A fresh gate for each run, disposed once all template tasks finish.
        using var gate = new SemaphoreSlim(MaxConcurrentDetailFetches, MaxConcurrentDetailFetches);
        var tasks = templates.Select(async template =>
        {
            // Waits for a slot while honouring cancellation. If cancelled here, it throws before
            // the try, so no slot is released that was never taken.
            await gate.WaitAsync(ct);
            try
            {
                try
                {
                    // Tag failures are logged per template and do not stop its subject-line fetch.
                    var tags = await _api.GetShareTemplateCustomTagsAsync(template.Id) ?? [];
                    await SyncCustomTagsLocalAsync(template.Id, tags, ct);
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Custom tags prefetch failed for template {Id}", template.Id);
                }

                // Subject lines are fetched only when the template reports more than one; a count
                // of 0 or 1 skips the call. The return still runs the finally, so the slot is
                // freed.
                if (template.SubjectLinesCount <= 1)
                {
                    return;
                }

                try
                {
                    var lines = await _api.GetShareTemplateSubjectLinesAsync(template.Id) ?? [];
                    await SyncSubjectLinesLocalAsync(template.Id, lines, ct);
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Subject lines prefetch failed for template {Id}", template.Id);
                }
            }
            finally
            {
                gate.Release();
            }
        });

        // WhenAll enumerates the Select and starts every template task; tasks past the limit wait
        // on the gate.
        await Task.WhenAll(tasks);
    }
}
