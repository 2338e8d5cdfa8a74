/*
 * Keeps a local database copy of the team's CRM records and serves customer search and selection
 * from it. A sync reads each object's stored watermark and requests pages from the API, passing
 * the last id of the previous page as the next cursor. Each page is upserted by a batch routine
 * that clears the change tracker afterwards, then a new watermark is stored and the full-text
 * table used by search is rebuilt. Selection marks customers as current and announces the change
 * through CurrentCustomersChanged. Most operations open their own context from the factory, so no
 * context outlives a call.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Services;

public sealed class CrmDataService
{
    private readonly IZaltaNixApi _api;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbContextFactory;
    private readonly ISettingsService _settings;
    private readonly ILogger<CrmDataService> _logger;
    /// <summary>
    /// The stored watermark is taken 300 seconds before the sync starts, so records changed during
    /// or just before a run are asked for again next time; a sync started at 1,000,000 stores
    /// 999,700.
    /// </summary>
    private const int SyncBufferSeconds = 300;
    /// <summary>
    /// Checked before each page is requested, so it bounds the loop rather than the exact count:
    /// with 3,000-record pages the fourth page still runs at 9,000 and the object ends at 12,000.
    /// </summary>
    private const int PageMax = 10_000;

    /// <summary>
    /// Carries only whether a current customer exists, not which one.
    /// </summary>
    public event EventHandler<CurrentCustomersChangedEventArgs>? CurrentCustomersChanged;

    public CrmDataService(
        IZaltaNixApi api,
        IDbContextFactory<ZaltaNixDbContext> dbContextFactory,
        ISettingsService settings,
        ILogger<CrmDataService> logger)
    {
        _api = api;
        _dbContextFactory = dbContextFactory;
        _settings = settings;
        _logger = logger;
    }

    /// <summary>
    /// Returns the number of records saved across all object types, or 0 without touching the
    /// database when no provider resolves. Contacts and accounts run concurrently, then person
    /// accounts, addresses and users run one after another.
    /// </summary>
    public async Task<int> SyncCustomersAsync(IProgress<int>? progress = null, bool resetCache = false, CancellationToken ct = default)
    {
        var provider = await GetCrmProviderAsync(ct);
        if (string.IsNullOrWhiteSpace(provider))
        {
            _logger.LogInformation("No CRM provider configured — skipping CRM sync");
            return 0;
        }

        // Wiping first sets every watermark to the reset value, so the fetches below request
        // everything again.
        if (resetCache)
            await ResetCrmCacheAsync(ct);

        var total = 0;
        // Every object type in this run stores this same watermark, fixed once before any fetch
        // starts.
        var syncAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - SyncBufferSeconds;

        var grandTotal = 0;
        var throttled = progress != null ? new ThrottledProgress<int>(progress, 250) : null;
        // Called from the contact and account fetches at the same time, hence the atomic add on
        // the shared running total.
        void OnBatchSaved(int count)
        {
            var newTotal = Interlocked.Add(ref grandTotal, count);
            throttled?.Report(newTotal);
        }

        try
        {
            // Each fetch opens its own context, which is what allows these two to run in parallel.
            var contactsTask = FetchPaginatedAsync(
                "contacts", syncAt, ct, OnBatchSaved,
                (min, startAt) => _api.GetCrmContactsAsync(provider, min, startAt),
                r => r.Id,
                r => r.ToEntity());

            var accountsTask = FetchPaginatedAsync(
                "accounts", syncAt, ct, OnBatchSaved,
                (min, startAt) => _api.GetCrmAccountsAsync(provider, min, startAt),
                r => r.Id,
                r => r.ToEntity());

            // If either fetch throws, WhenAll rethrows into the outer catch; the other fetch may
            // already have saved rows and moved its watermark. The two awaits after it only read
            // results that are already complete.
            await Task.WhenAll(contactsTask, accountsTask);

            var contactCount = await contactsTask;
            var accountCount = await accountsTask;

            total = contactCount + accountCount;

            // Person accounts are only synced for Salesforce.
            if (provider.Equals("salesforce", StringComparison.OrdinalIgnoreCase))
            {
                var personAccountCount = await FetchPaginatedAsync(
                    "person-accounts", syncAt, ct, OnBatchSaved,
                    (min, startAt) => _api.GetCrmPersonAccountsAsync(provider, min, startAt),
                    r => r.Id,
                    r => r.ToEntity());
                total += personAccountCount;
            }

            // A failed address sync is never fatal — the account/contact sync above is the main feature.
            try
            {
                // Addresses and users go through the keyed variant because they live in their own
                // tables with their own upsert routines.
                var addressCount = await FetchPaginatedKeyedAsync(
                    "addresses", syncAt, ct, OnBatchSaved,
                    (min, startAt) => _api.GetCrmAddressesAsync(provider, min, startAt),
                    r => r.Id,
                    r => r.ToEntity(),
                    UpsertAddressBatchAsync);
                total += addressCount;
            }
            catch (Exception addrEx)
            {
                _logger.LogWarning(addrEx, "CRM address sync failed (non-fatal)");
            }

            // Guarded the same way as the address sync above, so a user sync failure
            // never blocks the account/contact sync.
            try
            {
                var userCount = await FetchPaginatedKeyedAsync(
                    "users", syncAt, ct, OnBatchSaved,
                    (min, startAt) => _api.GetCrmUsersAsync(provider, min, startAt),
                    r => r.Id,
                    r => r.ToEntity(),
                    UpsertCrmUserBatchAsync);
                total += userCount;
            }
            catch (Exception userEx)
            {
                _logger.LogWarning(userEx, "CRM user sync failed (non-fatal)");
            }

            // Throttled progress may not have fired recently (e.g. a couple of
            // trailing tiny batches) — make sure callers see the full count.
            throttled?.ReportFinal(Volatile.Read(ref grandTotal));

            // Runs after every upsert so the index includes this run's rows; it logs and swallows
            // its own errors.
            await RebuildCustomerFtsAsync(ct);

            _logger.LogInformation("CRM sync complete — {Total} records", total);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "CRM sync error");
            // The error propagates after logging, so callers get no partial count.
            throw;
        }

        return total;
    }

    /// <summary>Wipes all synced CRM data and resets every object's sync watermark to a fixed
    /// 2010-01-01 sentinel, forcing a full re-fetch on the next <see cref="SyncCustomersAsync"/>.</summary>
    public Task ResetCrmCacheAsync(CancellationToken ct = default)
        => WipeCrmLocalDataAsync(CrmWatermarkWipe.ResetSentinel, ct);

    /// <summary>Number of synced, active, non-fake CRM customer objects.</summary>
    public async Task<int> CountActiveCustomersAsync(CancellationToken ct = default)
    {
        // The context is disposed when the method returns, and the count runs as a single query.
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        return await db.Customers.AsNoTracking()
            .CountAsync(c => c.IsActive && !c.IsFake, ct);
    }

    /// <summary>Whether a CRM OAuth token is stored locally, the number of active CRM objects
    /// and the team's current CRM display name.</summary>
    public async Task<(bool HasToken, int CrmObjectCount, string CrmName)> GetPickerSnapshotAsync(CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        var hasToken = await db.OAuthTokens.AsNoTracking().AnyAsync(t => t.IsCrm, ct);
        var count = await db.Customers.AsNoTracking().CountAsync(c => c.IsActive && !c.IsFake, ct);

        // Stays "CRM" when no team id is set, no team row matches or the stored name is blank;
        // otherwise the name is trimmed.
        var crmName = "CRM";
        var teamId = _settings.TeamId;
        if (teamId is { } resolvedTeamId)
        {
            var nameFromDb = await db.Teams.AsNoTracking()
                .Where(t => t.Id == resolvedTeamId)
                .Select(t => t.CrmName)
                .FirstOrDefaultAsync(ct);
            if (!string.IsNullOrWhiteSpace(nameFromDb))
                crmName = nameFromDb.Trim();
        }

        return (hasToken, count, crmName);
    }

    /// <summary>
    /// A failed fetch leaves the local token table as it was, so later HasCrmTokenAsync checks see
    /// the last saved state.
    /// </summary>
    public async Task RefreshOAuthTokensAsync(CancellationToken ct = default)
    {
        try
        {
            var tokens = await _api.GetOAuthTokensAsync(ct);
            await SaveOAuthTokensAsync(tokens, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "OAuth token fetch failed — using locally stored tokens");
        }
    }

    /// <summary>
    /// Makes the local table match the remote list: rows whose ids are absent are deleted, matching
    /// ids are updated field by field and new ids are added. An empty list deletes every stored
    /// token.
    /// </summary>
    public async Task SaveOAuthTokensAsync(IReadOnlyList<OAuthTokenResponse> remote, CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);

        var remoteIds = remote.Select(t => t.Id).ToList();
        // ExecuteDeleteAsync runs at once as its own statement, outside the SaveChangesAsync
        // below, so the following load returns only the surviving rows.
        await db.OAuthTokens
            .Where(t => !remoteIds.Contains(t.Id))
            .ExecuteDeleteAsync(ct);

        var existing = (await db.OAuthTokens.ToListAsync(ct))
            .ToDictionary(t => t.Id);

        foreach (var token in remote)
        {
            if (existing.TryGetValue(token.Id, out var found))
            {
                found.UserId = token.UserId;
                // A null provider is stored as an empty string.
                found.Provider = token.Provider ?? string.Empty;
                found.IsCrm = token.IsCrm;
                found.IsSalesforce = token.IsSalesforce;
                found.IsSandbox = token.IsSandbox;
                found.IsExpired = token.IsExpired;
                found.ExpiresAt = token.ExpiresAt;
            }
            else
            {
                db.OAuthTokens.Add(token.ToEntity());
            }
        }

        await db.SaveChangesAsync(ct);
    }

    public async Task<bool> HasCrmTokenAsync(CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        return await db.OAuthTokens.AsNoTracking().AnyAsync(t => t.IsCrm, ct);
    }

    /// <summary>
    /// Watermarks are kept, so a later sync requests only records changed after them, and the wiped
    /// rows come back only once they change remotely.
    /// </summary>
    public Task DeleteAllCrmObjectsAsync(CancellationToken ct = default)
        => WipeCrmLocalDataAsync(CrmWatermarkWipe.Leave, ct);

    /// <summary>
    /// Deletes customers, addresses, CRM users and customer-session links inside one transaction.
    /// ExecuteDeleteAsync writes immediately but remains part of that transaction until the commit
    /// at the end.
    /// </summary>
    private async Task WipeCrmLocalDataAsync(CrmWatermarkWipe watermarks, CancellationToken ct)
    {
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync(ct);
        await using var transaction = await dbContext.Database.BeginTransactionAsync(ct);

        await dbContext.Customers.ExecuteDeleteAsync(ct);
        await dbContext.CrmAddresses.ExecuteDeleteAsync(ct);
        await dbContext.CrmUsers.ExecuteDeleteAsync(ct);
        await dbContext.CustomerDeviceSessions.ExecuteDeleteAsync(ct);

        if (watermarks == CrmWatermarkWipe.ResetSentinel)
        {
            // Existing rows get the reset value and missing canonical names get a new row, so
            // every canonical object ends up with a watermark.
            var resetAt = CrmSyncStateEntity.ResetSyncedAtValue;
            var existing = await dbContext.CrmSyncState.ToListAsync(ct);
            var byName = existing.ToDictionary(s => s.ObjectName, StringComparer.Ordinal);
            foreach (var objectName in CrmSyncStateEntity.CanonicalObjectNames)
            {
                if (byName.TryGetValue(objectName, out var row))
                    row.SyncedAt = resetAt;
                else
                    dbContext.CrmSyncState.Add(new CrmSyncStateEntity { ObjectName = objectName, SyncedAt = resetAt });
            }
            await dbContext.SaveChangesAsync(ct);
        }

        // A failure clearing the full-text table is only logged; the commit below still runs.
        try
        {
            await dbContext.Database.ExecuteSqlRawAsync(
                "DELETE FROM customers_fts", ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to clear customers FTS after CRM wipe");
        }

        await transaction.CommitAsync(ct);
    }

    /// <summary>
    /// Cursor paging: each page is requested with the stored watermark and the id of the last
    /// record of the previous page, starting with a null cursor. One context serves all pages, and
    /// the batch upsert clears its tracker after each one.
    /// </summary>
    private async Task<int> FetchPaginatedAsync<T>(
        string objectName,
        long syncAt,
        CancellationToken ct,
        Action<int> onBatchSaved,
        Func<string?, long, Task<List<T>>> fetchPage,
        Func<T, string> getId,
        Func<T, CustomerEntity> toEntity)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);

        // No stored row yields 0, so the first sync of an object asks for everything.
        var startAt = await GetSyncWatermarkAsync(db, objectName);
        string? minId = null;
        int total = 0;
        // Cancellation ends the loop quietly instead of throwing. The watermark below then stays
        // where it was, so records not yet fetched are requested again on the next sync.
        while (total < PageMax && !ct.IsCancellationRequested)
        {
            var batch = await fetchPage(minId, startAt);
            // An empty page marks the end of the data.
            if (batch.Count == 0) break;

            await UpsertCustomerBatchAsync(db, batch.Select(toEntity).ToList(), ct);
            // The cursor comes from the last element, so it relies on the server returning pages
            // in id order.
            minId = getId(batch[^1]);
            total += batch.Count;
            onBatchSaved?.Invoke(batch.Count);
        }

        // The watermark advances even when zero rows arrive or the PageMax cap cut the fetch
        // short, but not when cancellation did.
        if (!ct.IsCancellationRequested)
            await SetSyncWatermarkAsync(db, objectName, syncAt);
        return total;
    }

    /// <summary>
    /// Like <see cref="FetchPaginatedAsync{T}"/> but for entity types that aren't <see cref="CustomerEntity"/>
    /// — the caller supplies the upsert step since each entity type has its own table and lookup shape.
    /// </summary>
    private async Task<int> FetchPaginatedKeyedAsync<TResponse, TEntity>(
        string watermark,
        long syncAt,
        CancellationToken ct,
        Action<int> onBatchSaved,
        Func<string?, long, Task<List<TResponse>>> fetchPage,
        Func<TResponse, string> getId,
        Func<TResponse, TEntity> toEntity,
        Func<ZaltaNixDbContext, IReadOnlyList<TEntity>, CancellationToken, Task> upsert)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);

        var startAt = await GetSyncWatermarkAsync(db, watermark);
        string? minId = null;
        int total = 0;
        while (total < PageMax && !ct.IsCancellationRequested)
        {
            var batch = await fetchPage(minId, startAt);
            if (batch == null || batch.Count == 0) break;

            await upsert(db, batch.Select(toEntity).ToList(), ct);
            minId = getId(batch[^1]);
            total += batch.Count;
            onBatchSaved?.Invoke(batch.Count);
        }

        if (!ct.IsCancellationRequested)
            await SetSyncWatermarkAsync(db, watermark, syncAt);
        return total;
    }

    /// <summary>
    /// Updates rows that already exist and adds the rest. Adding new entities to the lookup makes a
    /// repeated id in one batch update the first instance instead of being added twice: a batch
    /// holding "u1" twice adds the first and copies the second onto it.
    /// </summary>
    internal static async Task UpsertCrmUserBatchAsync(ZaltaNixDbContext db, IReadOnlyList<CrmUserEntity> entities, CancellationToken ct = default)
    {
        if (entities.Count == 0) return;
        var ids = entities.Select(e => e.Id).Distinct().ToList();
        var existing = (await db.CrmUsers
            .Where(u => ids.Contains(u.Id))
            .ToListAsync(ct))
            .ToDictionary(u => u.Id);

        // Automatic change detection is off while entities are added and copied, and one
        // DetectChanges pass runs before the save; the finally block restores the previous setting
        // even when saving throws.
        var originalAutoDetect = db.ChangeTracker.AutoDetectChangesEnabled;
        db.ChangeTracker.AutoDetectChangesEnabled = false;
        try
        {
            foreach (var e in entities)
            {
                if (existing.TryGetValue(e.Id, out var found))
                    found.CopyFrom(e);
                else
                {
                    db.CrmUsers.Add(e);
                    existing[e.Id] = e;
                }
            }
            db.ChangeTracker.DetectChanges();
            await db.SaveChangesAsync(ct);
        }
        finally
        {
            db.ChangeTracker.AutoDetectChangesEnabled = originalAutoDetect;
            // Clearing the tracker keeps the context shared by the paging loop from collecting
            // every page's entities.
            db.ChangeTracker.Clear();
        }
    }

    /// <summary>Resolves the active team's CRM provider — the cached settings value, falling back
    /// to the local team row.</summary>
    public async Task<string?> GetCrmProviderAsync(CancellationToken ct = default)
    {
        // A cached value skips opening a context at all.
        var cached = _settings.GetValue<string>("CrmProvider");
        if (!string.IsNullOrWhiteSpace(cached))
            return cached;

        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        return await GetCrmProviderAsync(db, ct);
    }

    /// <summary>
    /// Same lookup-then-add pattern as the user upsert, but with automatic change detection left on
    /// and each field copied explicitly.
    /// </summary>
    private static async Task UpsertAddressBatchAsync(
        ZaltaNixDbContext db,
        IReadOnlyList<CrmAddressEntity> entities,
        CancellationToken ct)
    {
        if (entities.Count == 0) return;

        var ids = entities.Select(e => e.Id).Distinct().ToList();
        var existing = (await db.CrmAddresses
            .Where(a => ids.Contains(a.Id))
            .ToListAsync(ct))
            .ToDictionary(a => a.Id);

        foreach (var entity in entities)
        {
            if (existing.TryGetValue(entity.Id, out var found))
            {
                // Id is the lookup key and is not copied.
                found.AccountId = entity.AccountId;
                found.Source = entity.Source;
                found.Full = entity.Full;
                found.Slug = entity.Slug;
                found.Line1 = entity.Line1;
                found.Line2 = entity.Line2;
                found.City = entity.City;
                found.State = entity.State;
                found.ZipCode = entity.ZipCode;
                found.Country = entity.Country;
                found.Phone = entity.Phone;
                found.Phone2 = entity.Phone2;
                found.Fax = entity.Fax;
                found.Fax2 = entity.Fax2;
                found.IsBilling = entity.IsBilling;
                found.IsBusiness = entity.IsBusiness;
                found.IsHome = entity.IsHome;
                found.IsInactive = entity.IsInactive;
                found.IsMailing = entity.IsMailing;
                found.IsPrimary = entity.IsPrimary;
                found.UpdatedAt = entity.UpdatedAt;
            }
            else
            {
                db.CrmAddresses.Add(entity);
                existing[entity.Id] = entity;
            }
        }

        await db.SaveChangesAsync(ct);
        db.ChangeTracker.Clear();
    }

    /// <summary>
    /// Customers are matched on ObjectId plus Object, so a Contact and an Account that share
    /// ObjectId "003X" stay separate rows. The query filters only on ObjectId; the tuple key
    /// separates the types in memory.
    /// </summary>
    public static async Task UpsertCustomerBatchAsync(ZaltaNixDbContext db, IReadOnlyList<CustomerEntity> entities, CancellationToken ct = default)
    {
        if (entities.Count == 0) return;

        var objectIds = entities.Select(e => e.ObjectId).Distinct().ToList();
        var existing = (await db.Customers
            .Where(c => objectIds.Contains(c.ObjectId))
            .ToListAsync(ct))
            .ToDictionary(c => (c.ObjectId, c.Object));

        var originalAutoDetect = db.ChangeTracker.AutoDetectChangesEnabled;
        db.ChangeTracker.AutoDetectChangesEnabled = false;
        try
        {
            foreach (var entity in entities)
            {
                var key = (entity.ObjectId, entity.Object);
                if (existing.TryGetValue(key, out var found))
                {
                    ApplyCustomerFields(found, entity);
                }
                else
                {
                    db.Customers.Add(entity);
                    existing[key] = entity;
                }
            }

            // One bulk DetectChanges pass instead of per-entity change detection
            // when SaveChanges runs below.
            db.ChangeTracker.DetectChanges();
            await db.SaveChangesAsync(ct);
        }
        finally
        {
            db.ChangeTracker.AutoDetectChangesEnabled = originalAutoDetect;
            db.ChangeTracker.Clear();
        }
    }

    /// <summary>
    /// Id, IsFake, IsCurrent and LastUsedAt are not copied, so a sync keeps the local key, the
    /// current selection and the recent-use time of existing customers.
    /// </summary>
    private static void ApplyCustomerFields(CustomerEntity target, CustomerEntity source)
    {
        target.Name = source.Name;
        target.Slug = source.Slug;
        target.IsActive = source.IsActive;
        target.IsPersonAccount = source.IsPersonAccount;
        target.Salutation = source.Salutation;
        target.Title = source.Title;
        target.Designation = source.Designation;
        target.Specialty = source.Specialty;
        target.RelatedObjectId = source.RelatedObjectId;
        target.RelatedObjectName = source.RelatedObjectName;
        target.RecordTypeId = source.RecordTypeId;
        target.RecordTypeName = source.RecordTypeName;
        target.UpdatedAt = source.UpdatedAt;
    }

    /// <summary>
    /// Returns one page plus the count of all matches. Scopes are "accounts", "people", "contacts",
    /// "selected" and "recent", and any other value applies no extra filter; "people" matches
    /// person accounts of either object type.
    /// </summary>
    public async Task<(List<CustomerEntity> Items, int TotalCount)> SearchCustomersAsync(
        string? query,
        string scope,
        int offset = 0,
        int limit = 50,
        CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);

        var q = db.Customers.AsNoTracking()
            .Where(c => c.IsActive && !c.IsFake);

        q = scope switch
        {
            "accounts"  => q.Where(c => c.Object == "Account" && !c.IsPersonAccount),
            "people"    => q.Where(c => c.IsPersonAccount),
            "contacts"  => q.Where(c => c.Object == "Contact"),
            "selected"  => q.Where(c => c.IsCurrent),
            "recent"    => q.Where(c => c.LastUsedAt != null),
            _           => q
        };

        if (!string.IsNullOrWhiteSpace(query))
        {
            // The index is asked for every hit, so TotalCount counts all matches and each page is
            // cut from the same sorted set. The ids go as one parameter, however many there are.
            var ftsIds = await FtSearchCustomersAsync(db, query, int.MaxValue, ct);
            q = q.Where(c => EF.Parameter(ftsIds).Contains(c.Id));
        }

        // Counted before Skip and Take so the total covers every match, not just this page.
        var total = await q.CountAsync(ct);
        var items = await q
            .OrderByDescending(c => c.LastUsedAt)
            .ThenBy(c => c.Slug)
            .Skip(offset)
            .Take(limit)
            .ToListAsync(ct);

        return (items, total);
    }

    /// <summary>
    /// Builds a prefix query from the text: quotes are removed, the text is split on spaces and
    /// each word is wrapped as a quoted prefix term, so " Dr O'Neil " becomes "Dr"* "ONeil"*.
    /// </summary>
    private static async Task<List<string>> FtSearchCustomersAsync(
        ZaltaNixDbContext db,
        string query,
        int limit,
        CancellationToken ct)
    {
        var ftsQuery = string.Join(" ", query.Trim()
            .Replace("\"", "")
            .Replace("'", "")
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(t => "\"" + t + "\"*"));

        // Opens the connection only if it was closed and closes only what it opened, so a
        // connection EF already holds open stays open.
        var conn = db.Database.GetDbConnection();
        var wasOpen = conn.State == System.Data.ConnectionState.Open;
        if (!wasOpen) await conn.OpenAsync(ct);
        try
        {
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT customer_id FROM customers_fts WHERE customers_fts MATCH @q LIMIT @l";
            // The search text and limit are bound as parameters rather than spliced into the SQL.
            var pQ = cmd.CreateParameter(); pQ.ParameterName = "@q"; pQ.Value = ftsQuery; cmd.Parameters.Add(pQ);
            var pL = cmd.CreateParameter(); pL.ParameterName = "@l"; pL.Value = limit; cmd.Parameters.Add(pL);
            var ids = new List<string>();
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
                ids.Add(reader.GetString(0));
            return ids;
        }
        finally
        {
            if (!wasOpen) await conn.CloseAsync();
        }
    }

    /// <summary>
    /// Selects the customer named by an object type and id, creating it locally when missing. Blank
    /// inputs return without raising the event; a local match is selected straight away.
    /// </summary>
    public async Task ResolveAndSelectCustomerAsync(
        string crmObject, string crmObjectId, string? objectName, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(crmObject) || string.IsNullOrWhiteSpace(crmObjectId))
            return;

        string? provider;
        await using (var db = await _dbContextFactory.CreateDbContextAsync(ct))
        {
            var existing = await db.Customers
                .FirstOrDefaultAsync(c => c.Object == crmObject && c.ObjectId == crmObjectId, ct);

            if (existing != null)
            {
                _logger.LogInformation("Deep-link CRM customer found locally ({Object}/{Id})", crmObject, crmObjectId);
                await SetCurrentCustomerInContextAsync(db, existing, ct);
                NotifyCurrentCustomersChanged(hasCurrent: true);
                return;
            }

            // The provider is read before the first context closes, so no context is held open
            // across the network call below.
            provider = await GetCrmProviderAsync(db, ct);
        }

        CustomerEntity incoming;
        if (!string.IsNullOrWhiteSpace(provider))
        {
            try
            {
                var response = await _api.GetCrmObjectAsync(provider, crmObject, crmObjectId);
                // The server's name is preferred, with the caller's name used when the server's is
                // blank.
                var resolvedName = !string.IsNullOrWhiteSpace(response.Name) ? response.Name : objectName;
                incoming = BuildDeepLinkCustomer(crmObject, crmObjectId, resolvedName);
                _logger.LogInformation("Deep-link CRM customer fetched from the server");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Deep-link CRM customer fetch failed — using a stub");
                incoming = BuildDeepLinkCustomer(crmObject, crmObjectId, objectName);
            }
        }
        else
        {
            _logger.LogWarning("Deep-link CRM customer unresolved — no team CRM provider, using a stub");
            incoming = BuildDeepLinkCustomer(crmObject, crmObjectId, objectName);
        }

        // UpsertCustomerBatchAsync clears the tracker, so the saved row is loaded again to get a
        // tracked entity that SetCurrentCustomerInContextAsync can update. If a matching row
        // appeared in the meantime, the upsert updated it and this query finds it.
        await using (var db = await _dbContextFactory.CreateDbContextAsync(ct))
        {
            await UpsertCustomerBatchAsync(db, [incoming], ct);

            var saved = await db.Customers.FirstAsync(
                c => c.Object == crmObject && c.ObjectId == crmObjectId, ct);
            await SetCurrentCustomerInContextAsync(db, saved, ct);
        }

        NotifyCurrentCustomersChanged(hasCurrent: true);
    }

    /// <summary>
    /// Makes a new customer with a fresh GUID, "Customer Name TBD" when no name is given, and a
    /// lowercase copy of the name as its slug.
    /// </summary>
    private static CustomerEntity BuildDeepLinkCustomer(string crmObject, string crmObjectId, string? objectName)
    {
        var name = string.IsNullOrWhiteSpace(objectName) ? "Customer Name TBD" : objectName.Trim();
        return new CustomerEntity
        {
            Id = Guid.NewGuid().ToString(),
            ObjectId = crmObjectId,
            Object = crmObject,
            IsActive = true,
            Name = name,
            Slug = name.ToLowerInvariant(),
            IsFake = false
        };
    }

    /// <summary>Team's configured CRM provider — the cached settings value first, falling back to the
    /// local team row's CRM provider. Null when the team has no CRM configured.</summary>
    private async Task<string?> GetCrmProviderAsync(ZaltaNixDbContext db, CancellationToken ct)
    {
        var cached = _settings.GetValue<string>("CrmProvider");
        if (!string.IsNullOrWhiteSpace(cached))
            return cached;

        // Without a team id there is no row to read, so null is returned.
        if (_settings.TeamId is not { } teamId)
            return null;

        var provider = await db.Teams.AsNoTracking()
            .Where(t => t.Id == teamId)
            .Select(t => t.CrmProvider)
            .FirstOrDefaultAsync(ct);

        return string.IsNullOrWhiteSpace(provider) ? null : provider;
    }

    private static async Task SetCurrentCustomerInContextAsync(ZaltaNixDbContext db, CustomerEntity customer, CancellationToken ct)
    {
        // Clears every other current flag in SQL first. That is what makes the selection single,
        // because the flag is then set on just this customer.
        await db.Customers.Where(c => c.IsCurrent && c.Id != customer.Id)
            .ExecuteUpdateAsync(s => s.SetProperty(c => c.IsCurrent, false), ct);
        // The SQL update above is already written; this save persists only this customer's flag
        // and time, so the entity must be tracked by db.
        customer.IsCurrent = true;
        customer.LastUsedAt = DateTime.UtcNow;
        await db.SaveChangesAsync(ct);
        CustomerSelectionState.RecordSelection();
    }

    /// <summary>
    /// Clears every current flag first, the target's included, then sets the flag again on the
    /// target. An unknown id leaves no customer current, saves nothing and raises the event with
    /// false.
    /// </summary>
    public async Task SelectCustomerAsync(string customerId, string? activeSessionId)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();

        await db.Customers.Where(c => c.IsCurrent)
            .ExecuteUpdateAsync(s => s.SetProperty(c => c.IsCurrent, false));

        var customer = await db.Customers.FindAsync(customerId);
        if (customer != null)
        {
            customer.IsCurrent = true;
            customer.LastUsedAt = DateTime.UtcNow;

            // A session link is added only when a session id is given, and it is saved together
            // with the flag.
            if (!string.IsNullOrEmpty(activeSessionId))
            {
                var link = new CustomerDeviceSessionEntity
                {
                    CustomerId = customerId,
                    SessionId = activeSessionId
                };
                db.CustomerDeviceSessions.Add(link);
            }

            await db.SaveChangesAsync();
            CustomerSelectionState.RecordSelection();
        }

        NotifyCurrentCustomersChanged(customer != null);
    }

    public async Task ClearCurrentCustomersAsync()
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // Runs as a single SQL update without loading entities, and the event is raised with
        // false.
        await db.Customers.Where(c => c.IsCurrent)
            .ExecuteUpdateAsync(s => s.SetProperty(c => c.IsCurrent, false));

        NotifyCurrentCustomersChanged(hasCurrent: false);
    }

    public async Task<List<CustomerEntity>> GetCurrentCustomersAsync()
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        return await db.Customers.AsNoTracking()
            .Where(c => c.IsCurrent)
            .ToListAsync();
    }

    /// <summary>
    /// Whether any customer is current.
    /// </summary>
    public async Task<bool> HasCurrentCustomersAsync(CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        return await db.Customers.AsNoTracking().AnyAsync(c => c.IsCurrent, ct);
    }

    /// <summary>
    /// Whether the customer search button should be shown — re-derived from the local team row and
    /// written back to settings when it disagrees — and whether any customer is current.
    /// </summary>
    public async Task<(bool ShowCustomerButton, bool HasCurrentCustomers)> SnapshotCustomerSearchToolbarAsync(
        CancellationToken ct = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);

        // Falls back to the stored setting when no team id is set or no team row matches.
        var showCustomerButtonInApp = _settings.ShowCustomerButton;

        var teamId = _settings.TeamId;
        if (teamId is { } currentTeamId)
        {
            var flags = await db.Teams.AsNoTracking()
                .Where(t => t.Id == currentTeamId)
                .Select(t => new
                {
                    t.ShowCustomerButtonInApp,
                    t.CrmEnabled,
                    t.CrmProvider
                })
                .FirstOrDefaultAsync(ct);

            if (flags != null)
            {
                showCustomerButtonInApp = CustomerSearchButtonAccess.IsVisible(
                    flags.ShowCustomerButtonInApp, flags.CrmEnabled, flags.CrmProvider);

                // Writes to settings only when the value computed from the team row differs from
                // the stored one.
                if (showCustomerButtonInApp != _settings.ShowCustomerButton)
                    _settings.ShowCustomerButton = showCustomerButtonInApp;
            }
        }

        var hasCurrentCustomers = await db.Customers.AsNoTracking().AnyAsync(c => c.IsCurrent, ct);

        return (showCustomerButtonInApp, hasCurrentCustomers);
    }

    /// <summary>
    /// A known value raises the event synchronously on the calling thread. A null value starts a
    /// query without waiting for it, and the event fires once that query completes.
    /// </summary>
    public void NotifyCurrentCustomersChanged(bool? hasCurrent = null)
    {
        if (hasCurrent.HasValue)
            CurrentCustomersChanged?.Invoke(this, new CurrentCustomersChangedEventArgs(hasCurrent.Value));
        else
            _ = PublishHasCurrentAsync();
    }

    private async Task PublishHasCurrentAsync()
    {
        try
        {
            var hasCurrent = await HasCurrentCustomersAsync();
            CurrentCustomersChanged?.Invoke(this, new CurrentCustomersChangedEventArgs(hasCurrent));
        }
        catch (Exception ex)
        {
            // Errors are logged at debug level and never reach the caller, who is not waiting on
            // this task.
            _logger.LogDebug(ex, "Current-customer toolbar notify failed");
        }
    }

    /// <summary>
    /// Clears and repopulates the customers_fts table from the active customers currently
    /// in the local Customers table.
    /// </summary>
    public async Task RebuildCustomerFtsAsync(CancellationToken ct = default)
    {
        try
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct);

            // Delete and insert run as separate statements. COALESCE turns null columns into empty
            // strings, and fake customers are indexed too because search filters them out
            // afterwards.
            await db.Database.ExecuteSqlRawAsync(
                "DELETE FROM customers_fts", ct);

            await db.Database.ExecuteSqlRawAsync(
                "INSERT INTO customers_fts(customer_id, name, specialty, designation, related_object_name) " +
                "SELECT Id, " +
                "    COALESCE(Name,''), COALESCE(Specialty,''), " +
                "    COALESCE(Designation,''), COALESCE(RelatedObjectName,'') " +
                "FROM Customers WHERE IsActive = 1", ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to rebuild customers FTS");
        }
    }

    /// <summary>
    /// FindAsync on a context whose tracker the batch upserts have cleared reads the database.
    /// </summary>
    private static async Task<long> GetSyncWatermarkAsync(ZaltaNixDbContext db, string objectName)
        => (await db.CrmSyncState.FindAsync(objectName))?.SyncedAt ?? 0L;

    /// <summary>
    /// Updates the object's row or adds it, then saves on the same context the fetch loop used.
    /// </summary>
    private static async Task SetSyncWatermarkAsync(ZaltaNixDbContext db, string objectName, long value)
    {
        var row = await db.CrmSyncState.FindAsync(objectName);
        if (row != null)
            row.SyncedAt = value;
        else
            db.CrmSyncState.Add(new CrmSyncStateEntity { ObjectName = objectName, SyncedAt = value });
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Leave keeps the stored watermarks on a wipe; ResetSentinel sets each canonical object's
    /// watermark to the reset value.
    /// </summary>
    private enum CrmWatermarkWipe
    {
        Leave,
        ResetSentinel
    }
}
