/*
 * Keeps a local database copy of email lists, their subscribers and per-contact list memberships
 * in step with a remote API, and serves reads from that local copy. Read methods query the local
 * database only, through no-tracking queries on short-lived contexts made by the factory. Sync
 * methods page through the API with a cursor, upsert each row by id and then delete local rows the
 * server no longer returned. Write methods first require connectivity and call the API, then
 * mirror the server's response into the local tables, so a failed API call leaves local data
 * unchanged.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Services;

public sealed class EmailListDataService
{
    /// <summary>
    /// Hard upper bound on eligible-contact results; larger requested counts are clamped down to
    /// it.
    /// </summary>
    public const int EligibleContactResultLimit = 100;

    /// <summary>
    /// Overwrites every stored column of a tracked list with values from a freshly mapped one,
    /// leaving the tracked entity's key untouched so EF Core records an update rather than a new
    /// row.
    /// </summary>
    private static void CopyList(EmailListEntity src, EmailListEntity dst)
    {
        dst.TeamId = src.TeamId;
        dst.UserId = src.UserId;
        dst.Uuid = src.Uuid;
        dst.Name = src.Name;
        dst.Slug = src.Slug;
        dst.EmailListDescription = src.EmailListDescription;
        dst.IsAutomatic = src.IsAutomatic;
        dst.SubscriberCount = src.SubscriberCount;
        dst.NameAndSubscriberCount = src.NameAndSubscriberCount;
        dst.CreatedAt = src.CreatedAt;
        dst.UpdatedAt = src.UpdatedAt;
    }

    /// <summary>
    /// Same upsert copy as CopyList, for subscriber rows, plus handling of the computed display
    /// fields.
    /// </summary>
    private static void CopySubscriber(MailcoachSubscriberEntity src, MailcoachSubscriberEntity dst)
    {
        dst.TeamId = src.TeamId;
        dst.UserId = src.UserId;
        dst.Uuid = src.Uuid;
        dst.EmailListId = src.EmailListId;
        dst.UserContactId = src.UserContactId;
        dst.Email = src.Email;
        dst.FirstName = src.FirstName;
        dst.LastName = src.LastName;
        dst.UnsubscribedAt = src.UnsubscribedAt;
        dst.SubscribedAt = src.SubscribedAt;
        dst.CreatedAt = src.CreatedAt;
        dst.UpdatedAt = src.UpdatedAt;
        dst.ContactName = src.ContactName;
        dst.ContactTitle = src.ContactTitle;
        dst.ContactCompanyName = src.ContactCompanyName;
        dst.ContactStatus = src.ContactStatus;
        dst.EmailDeliverabilityStatus = src.EmailDeliverabilityStatus;

        // Copies the display fields only when the source carries some display data (a name, a
        // non-Neutral tier or a label); otherwise the destination's RefreshDisplayFields is called
        // instead of taking over the source's empty values.
        if (!string.IsNullOrEmpty(src.DisplayName) ||
            src.DeliverabilityTier != EmailDeliverabilityTier.Neutral ||
            !string.IsNullOrEmpty(src.DeliverabilityLabel))
        {
            dst.DisplayName = src.DisplayName;
            dst.DeliverabilityLabel = src.DeliverabilityLabel;
            dst.DeliverabilityColorKey = src.DeliverabilityColorKey;
            dst.DeliverabilityTier = src.DeliverabilityTier;
        }
        else
            dst.RefreshDisplayFields();
    }
    private readonly IZaltaNixApi _api;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly IConnectivityService _connectivity;
    private readonly ILogger<EmailListDataService> _logger;
    /// <summary>
    /// Shared by every call to SyncAllListsAsync on this instance; the full list sync runs through
    /// it rather than being called directly.
    /// </summary>
    private readonly SingleFlightTask<bool> _syncFlight = new();

    public EmailListDataService(
        IZaltaNixApi api,
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        IConnectivityService connectivity,
        ILogger<EmailListDataService> logger)
    {
        _api = api;
        _dbFactory = dbFactory;
        _connectivity = connectivity;
        _logger = logger;
    }

    public bool IsOnline => _connectivity.IsConnected;

    /// <summary>
    /// Guard used by every mutating method before it reaches the API; reads and syncs check
    /// connectivity themselves and return quietly instead of throwing.
    /// </summary>
    public void EnsureOnline()
    {
        if (!_connectivity.IsConnected)
            throw new InvalidOperationException("You need an internet connection to change email lists.");
    }

    public async Task<List<EmailListEntity>> GetListsAsync(
        string? search = null,
        EmailListOrdering ordering = EmailListOrdering.UpdatedAtDescending,
        CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        var query = db.EmailLists.AsNoTracking().AsQueryable();

        // A null, empty or whitespace-only search leaves the query unfiltered; otherwise the
        // trimmed term must appear in the name or a non-null description.
        if (!string.IsNullOrWhiteSpace(search))
        {
            var term = search.Trim();
            query = query.Where(l =>
                l.Name.Contains(term) ||
                (l.EmailListDescription != null && l.EmailListDescription.Contains(term)));
        }

        return await EmailListOrderingHelper.Apply(query, ordering).ToListAsync(ct);
    }

    public async Task<EmailListEntity?> GetListAsync(int listId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        return await db.EmailLists.AsNoTracking().FirstOrDefaultAsync(l => l.Id == listId, ct);
    }

    /// <summary>
    /// Subscribers of one list from the local table; take limits the count after sorting, and null
    /// means no limit.
    /// </summary>
    public async Task<List<MailcoachSubscriberEntity>> GetSubscribersAsync(
        int listId,
        string? search = null,
        int? take = null,
        CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        var query = db.MailcoachSubscribers.AsNoTracking().Where(s => s.EmailListId == listId);

        if (!string.IsNullOrWhiteSpace(search))
        {
            var term = search.Trim();
            query = query.Where(s =>
                s.Email.Contains(term) ||
                s.FirstName.Contains(term) ||
                s.LastName.Contains(term) ||
                (s.ContactName != null && s.ContactName.Contains(term)) ||
                (s.ContactCompanyName != null && s.ContactCompanyName.Contains(term)));
        }

        // Sorts by contact name, falling back to last name when it is null, then by email as a
        // tie-breaker, so Take returns a stable first slice.
        query = query.OrderBy(s => s.ContactName ?? s.LastName).ThenBy(s => s.Email);
        if (take.HasValue)
            query = query.Take(take.Value);

        var rows = await query.ToListAsync(ct);
        // Rows are loaded without tracking, so the display fields are recomputed on each one
        // before it is handed out.
        foreach (var row in rows)
            row.RefreshDisplayFields();

        return rows;
    }

    /// <summary>
    /// Local contacts that may be added to the list (<see cref="UserContactListEligibility"/>) and
    /// are not on it yet, matching <paramref name="search"/> in name, email or company, ordered by
    /// name; at most <see cref="EligibleContactResultLimit"/> rows.
    /// </summary>
    public async Task<List<UserContactEntity>> GetEligibleContactsAsync(
        int listId,
        string? search = null,
        int take = EligibleContactResultLimit,
        CancellationToken ct = default)
    {
        // Clamps the requested size: take 500 becomes 100, while take 0 or a negative value
        // returns an empty list without opening a context.
        take = Math.Min(take, EligibleContactResultLimit);
        if (take <= 0)
            return [];

        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // A contact qualifies only with a non-empty email, Status "Active" and no unsubscribe
        // date, and is excluded if it is already linked to this list through a membership row or a
        // subscriber row.
        var query = db.UserContacts.AsNoTracking()
            .Where(c => c.Email != null && c.Email != "" && c.Status == "Active" && c.UnsubscribedAt == null)
            .Where(c => !db.UserContactEmailListMemberships.Any(m => m.EmailListId == listId && m.UserContactId == c.Id))
            .Where(c => !db.MailcoachSubscribers.Any(s => s.EmailListId == listId && s.UserContactId == c.Id));

        if (!string.IsNullOrWhiteSpace(search))
        {
            var term = search.Trim();
            query = query.Where(c =>
                (c.Name != null && c.Name.Contains(term)) ||
                c.Email!.Contains(term) ||
                (c.CompanyName != null && c.CompanyName.Contains(term)));
        }

        return await query.OrderBy(c => c.Name).ThenBy(c => c.Email).Take(take).ToListAsync(ct);
    }

    /// <summary>
    /// Counts only rows already synced into the local table; it makes no API call.
    /// </summary>
    public async Task<int> GetSubscriberCountLocalAsync(int listId, CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        return await db.MailcoachSubscribers.CountAsync(s => s.EmailListId == listId, ct);
    }

    /// <summary>
    /// Offline calls complete immediately with only a debug log; online calls hand the full sync to
    /// _syncFlight and return its task.
    /// </summary>
    public Task SyncAllListsAsync(CancellationToken ct = default)
    {
        if (!_connectivity.IsConnected)
        {
            _logger.LogDebug("Skip email list sync — offline");
            return Task.CompletedTask;
        }

        return _syncFlight.RunAsync(SyncAllListsCoreAsync);
    }

    /// <summary>
    /// Loads every local list into a tracked dictionary keyed by id, so each remote page can update
    /// existing rows in place and add new ones without another query.
    /// </summary>
    private async Task<bool> SyncAllListsCoreAsync()
    {
        try
        {
            var remoteIds = new HashSet<int>();
            string? cursor = null;
            var total = 0;

            await using var db = await _dbFactory.CreateDbContextAsync();
            var existingById = await db.EmailLists
                .ToDictionaryAsync(l => l.Id);

            // Follows the cursor until the API returns a null or empty NextCursor; a page with
            // null or empty Data still advances the cursor.
            do
            {
                var page = await _api.GetEmailListsPageAsync(cursor);
                if (page.Data is { Count: > 0 })
                {
                    foreach (var dto in page.Data)
                    {
                        remoteIds.Add(dto.Id);
                        var entity = dto.ToEntity();
                        if (existingById.TryGetValue(entity.Id, out var existing))
                            CopyList(entity, existing);
                        else
                        {
                            db.EmailLists.Add(entity);
                            // Registers the new entity in the dictionary so a repeated id on a
                            // later page updates it instead of adding it a second time.
                            existingById[entity.Id] = entity;
                        }
                    }

                    total += page.Data.Count;
                }

                cursor = page.NextCursor;
            }
            while (!string.IsNullOrEmpty(cursor));

            // Any local list whose id did not appear on any page is stale; if the server returns
            // no lists at all, every local list is removed.
            var stale = existingById.Values.Where(l => !remoteIds.Contains(l.Id)).ToList();
            if (stale.Count > 0)
            {
                var staleIds = stale.Select(s => s.Id).ToHashSet();
                // Subscribers of stale lists are deleted in the same save as the lists, so no
                // subscriber keeps pointing at a removed list id.
                var orphans = await db.MailcoachSubscribers
                    .Where(s => staleIds.Contains(s.EmailListId))
                    .ToListAsync();
                db.MailcoachSubscribers.RemoveRange(orphans);
                db.EmailLists.RemoveRange(stale);
            }

            await db.SaveChangesAsync();

            _logger.LogInformation("Synced {Count} email lists", total);
            return true;
        }
        catch (Exception ex)
        {
            // Logs and rethrows, so callers of the returned task still see the failure.
            _logger.LogError(ex, "Email list sync failed");
            throw;
        }
    }

    /// <summary>
    /// Fetches one list and upserts it by id; offline it returns without doing anything, and unlike
    /// RefreshListMetadataAsync it rethrows failures after logging them.
    /// </summary>
    public async Task SyncListAsync(int listId, CancellationToken ct = default)
    {
        if (!_connectivity.IsConnected)
            return;

        try
        {
            var dto = await _api.GetEmailListAsync(listId);
            var entity = dto.ToEntity();

            await using var db = await _dbFactory.CreateDbContextAsync(ct);
            var existing = await db.EmailLists.FindAsync([listId], ct);
            if (existing is null)
                db.EmailLists.Add(entity);
            else
                CopyList(entity, existing);

            await db.SaveChangesAsync(ct);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Single list sync failed for {ListId}", listId);
            throw;
        }
    }

    /// <summary>
    /// Mirrors one list's remote subscribers into the local table: pages are upserted by id,
    /// missing ones are deleted, and the list's cached count is reset, all in one save.
    /// </summary>
    public async Task SyncSubscribersAsync(int listId, CancellationToken ct = default)
    {
        if (!_connectivity.IsConnected)
            return;

        try
        {
            await using var db = await _dbFactory.CreateDbContextAsync(ct);

            // Change detection runs once before the single save instead of on every tracked change.
            var autoDetect = db.ChangeTracker.AutoDetectChangesEnabled;
            // With automatic detection off, edits made by CopySubscriber to tracked rows are only
            // noticed by the explicit DetectChanges call before saving; removing that call would
            // drop those updates.
            db.ChangeTracker.AutoDetectChangesEnabled = false;
            try
            {
                var existingById = await db.MailcoachSubscribers
                    .Where(s => s.EmailListId == listId)
                    .ToDictionaryAsync(s => s.Id, ct);

                var remoteIds = new HashSet<int>();
                string? cursor = null;
                var total = 0;

                do
                {
                    // Checked before each page request, so cancellation stops the loop between
                    // pages without saving anything.
                    ct.ThrowIfCancellationRequested();
                    var page = await _api.GetEmailListSubscribersPageAsync(listId, cursor);
                    if (page.Data is { Count: > 0 })
                    {
                        foreach (var dto in page.Data)
                        {
                            remoteIds.Add(dto.Id);
                            var entity = dto.ToEntity();
                            if (existingById.TryGetValue(entity.Id, out var existing))
                                CopySubscriber(entity, existing);
                            else
                            {
                                db.MailcoachSubscribers.Add(entity);
                                // Keeps a repeated subscriber id on a later page from being added
                                // twice.
                                existingById[entity.Id] = entity;
                            }
                        }

                        total += page.Data.Count;
                    }

                    cursor = page.NextCursor;
                }
                while (!string.IsNullOrEmpty(cursor));

                // Local subscribers of this list that no page returned are deleted; an empty
                // remote list clears them all.
                var stale = existingById.Values.Where(s => !remoteIds.Contains(s.Id)).ToList();
                if (stale.Count > 0)
                    db.MailcoachSubscribers.RemoveRange(stale);

                var list = await db.EmailLists.FindAsync([listId], ct);
                if (list is not null)
                {
                    // The count is the number of rows received across all pages: 42 subscribers on
                    // a list named News give SubscriberCount 42 and "News (42)".
                    list.SubscriberCount = total;
                    list.NameAndSubscriberCount = $"{list.Name} ({total})";
                }

                db.ChangeTracker.DetectChanges();
                await db.SaveChangesAsync(ct);

                _logger.LogInformation("Synced {Count} subscribers for list {ListId}", total, listId);
            }
            finally
            {
                // Restores the detection setting and detaches all tracked entities whether the
                // save succeeded or threw.
                db.ChangeTracker.AutoDetectChangesEnabled = autoDetect;
                db.ChangeTracker.Clear();
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown without the error log that other failures get.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Subscriber sync failed for list {ListId}", listId);
            throw;
        }
    }

    public async Task<EmailListEntity> CreateListAsync(
        string name,
        string? description,
        CancellationToken ct = default)
    {
        // Connectivity and the name are checked before any request; an invalid name throws
        // ArgumentException carrying the validator's message.
        EnsureOnline();
        var nameResult = EmailListNameValidator.Validate(name);
        if (!nameResult.IsValid)
            throw new ArgumentException(nameResult.ErrorMessage);

        var request = new EmailListWriteRequest
        {
            Name = nameResult.TrimmedName,
            Description = EmailListNameValidator.NormalizedDescription(description) ?? ""
        };

        // The local row is built from the server's response, so its id and timestamps come from
        // the server.
        var dto = await _api.CreateEmailListAsync(request);
        var entity = dto.ToEntity();

        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        db.EmailLists.Add(entity);
        await db.SaveChangesAsync(ct);

        return entity;
    }

    /// <summary>
    /// Updates a list remotely and copies the response onto the tracked local row, returning that
    /// row.
    /// </summary>
    public async Task<EmailListEntity> UpdateListAsync(
        int listId,
        string name,
        string? description,
        CancellationToken ct = default)
    {
        EnsureOnline();
        var nameResult = EmailListNameValidator.Validate(name);
        if (!nameResult.IsValid)
            throw new ArgumentException(nameResult.ErrorMessage);

        var request = new EmailListWriteRequest
        {
            Name = nameResult.TrimmedName,
            Description = EmailListNameValidator.NormalizedDescription(description) ?? ""
        };

        var dto = await _api.UpdateEmailListAsync(listId, request);
        var updated = dto.ToEntity();

        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // This lookup runs after the API call, so when it throws the remote update has already
        // been applied.
        var existing = await db.EmailLists.FindAsync([listId], ct)
            ?? throw new InvalidOperationException("List not found locally.");

        CopyList(updated, existing);
        await db.SaveChangesAsync(ct);

        return existing;
    }

    /// <summary>
    /// Deletes remotely first; if the list was never stored locally there is nothing more to do.
    /// </summary>
    public async Task DeleteListAsync(int listId, CancellationToken ct = default)
    {
        EnsureOnline();
        await _api.DeleteEmailListAsync(listId);

        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        var list = await db.EmailLists.FindAsync([listId], ct);
        if (list is null)
            return;

        // Removes the list's subscribers together with the list in one save.
        var orphans = await db.MailcoachSubscribers.Where(s => s.EmailListId == listId).ToListAsync(ct);
        db.MailcoachSubscribers.RemoveRange(orphans);
        db.EmailLists.Remove(list);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// The server performs the copy; only the new list row is stored here, and its subscribers
    /// arrive on a later subscriber sync.
    /// </summary>
    public async Task<EmailListEntity> CopyListAsync(int listId, string newName, CancellationToken ct = default)
    {
        EnsureOnline();
        var nameResult = EmailListNameValidator.Validate(newName);
        if (!nameResult.IsValid)
            throw new ArgumentException(nameResult.ErrorMessage);

        var request = new EmailListCopyRequest
        {
            Name = nameResult.TrimmedName
        };

        var dto = await _api.CopyEmailListAsync(listId, request);
        var entity = dto.ToEntity();

        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        db.EmailLists.Add(entity);
        await db.SaveChangesAsync(ct);

        return entity;
    }

    /// <summary>
    /// Adds contacts to a list. By default does a full subscriber resync after the POST;
    /// pass <paramref name="fullSubscriberSync"/>: false to skip it.
    /// </summary>
    public async Task<AddContactsToListResult> AddContactsAsync(
        int listId,
        IReadOnlyList<int> userContactIds,
        CancellationToken ct = default,
        bool fullSubscriberSync = true)
    {
        EnsureOnline();

        // An empty selection returns success without calling the API, though connectivity is still
        // required first.
        if (userContactIds.Count == 0)
            return new AddContactsToListResult { Success = true, Message = "No contacts selected." };

        var request = new AddContactsToListRequest
        {
            Contacts = userContactIds as List<int> ?? userContactIds.ToList()
        };

        var result = await _api.AddContactsToEmailListAsync(listId, request);

        if (fullSubscriberSync)
            await SyncSubscribersAsync(listId, ct);

        // Runs in every case and never throws, since it logs failures as warnings.
        await RefreshListMetadataAsync(listId, ct);

        return result;
    }

    /// <summary>
    /// Pulls the list row only — one GET, no subscriber table sync. Failures are logged, not thrown.
    /// </summary>
    public async Task RefreshListMetadataAsync(int listId, CancellationToken ct = default)
    {
        try
        {
            var dto = await _api.GetEmailListAsync(listId);
            var updated = dto.ToEntity();

            await using var db = await _dbFactory.CreateDbContextAsync(ct);
            // Same upsert by id as SyncListAsync, but without a connectivity check.
            var existing = await db.EmailLists.FindAsync([listId], ct);
            if (existing is null)
                db.EmailLists.Add(updated);
            else
                CopyList(updated, existing);

            await db.SaveChangesAsync(ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "List metadata refresh failed for list {ListId}", listId);
        }
    }

    /// <summary>
    /// Deletes subscribers remotely, then removes the matching local rows and corrects the list's
    /// cached count before a final metadata refresh.
    /// </summary>
    public async Task RemoveSubscribersAsync(
        int listId,
        IReadOnlyList<int> subscriberIds,
        CancellationToken ct = default)
    {
        EnsureOnline();

        if (subscriberIds.Count == 0)
            return;

        var request = new DeleteSubscribersRequest
        {
            Subscribers = subscriberIds as List<int> ?? subscriberIds.ToList()
        };

        await _api.DeleteEmailListSubscribersAsync(listId, request);

        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // Only ids belonging to this list are removed locally, even if other ids were passed in.
        var ids = subscriberIds as HashSet<int> ?? subscriberIds.ToHashSet();
        var doomed = await db.MailcoachSubscribers
            .Where(s => s.EmailListId == listId && ids.Contains(s.Id))
            .ToListAsync(ct);

        if (doomed.Count > 0)
        {
            db.MailcoachSubscribers.RemoveRange(doomed);

            var list = await db.EmailLists.FindAsync([listId], ct);
            if (list is not null)
            {
                // The count query reads the database, where the removed rows still exist until
                // SaveChanges, so they are subtracted: 10 stored and 3 removed give 7.
                var count = await db.MailcoachSubscribers.CountAsync(s => s.EmailListId == listId, ct) - doomed.Count;
                list.SubscriberCount = count;
                list.NameAndSubscriberCount = $"{list.Name} ({count})";
            }

            await db.SaveChangesAsync(ct);
        }

        // Overwrites the locally computed count with the server's figures when the GET succeeds.
        await RefreshListMetadataAsync(listId, ct);
    }

    /// <summary>
    /// Memberships of one contact from the local table only, sorted by list name.
    /// </summary>
    public async Task<List<UserContactEmailListMembershipEntity>> GetMembershipsLocalAsync(
        int userContactId,
        CancellationToken ct = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        return await db.UserContactEmailListMemberships
            .AsNoTracking()
            .Where(m => m.UserContactId == userContactId)
            .OrderBy(m => m.ListName)
            .ToListAsync(ct);
    }

    public async Task<List<UserContactEmailListMembershipEntity>> RefreshMembershipsAsync(
        int userContactId,
        CancellationToken ct = default)
    {
        // Offline calls fall back to the local rows without contacting the API.
        if (!_connectivity.IsConnected)
            return await GetMembershipsLocalAsync(userContactId, ct);

        try
        {
            var response = await _api.GetContactEmailListsAsync(userContactId);
            // Null data counts as an empty response, and rows without a positive resolved list id
            // are dropped before mapping.
            var rows = (response.Data ?? [])
                .Where(r => r.ResolvedListId > 0)
                .Select(r => r.ToEntity(userContactId))
                .ToList();

            await using var db = await _dbFactory.CreateDbContextAsync(ct);
            // The contact's stored memberships are replaced wholesale, so a list missing from the
            // response is removed locally in the same save.
            var existing = await db.UserContactEmailListMemberships
                .Where(m => m.UserContactId == userContactId)
                .ToListAsync(ct);
            if (existing.Count > 0)
                db.UserContactEmailListMemberships.RemoveRange(existing);
            if (rows.Count > 0)
                db.UserContactEmailListMemberships.AddRange(rows);
            await db.SaveChangesAsync(ct);

            // Sorted in memory to match the ordering of GetMembershipsLocalAsync.
            return rows.OrderBy(r => r.ListName).ToList();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Reverse membership refresh failed for contact {ContactId}", userContactId);
            // Any failure falls back to the local rows, which are left as they were if the save
            // did not happen.
            return await GetMembershipsLocalAsync(userContactId, ct);
        }
    }

    /// <summary>
    /// Removes a contact from a list using the subscriber id.
    /// </summary>
    public async Task RemoveMembershipAsync(
        int userContactId,
        int emailListId,
        int subscriberId,
        CancellationToken ct = default)
    {
        EnsureOnline();

        // A zero or negative subscriber id is rejected before any API call.
        if (subscriberId <= 0)
            throw new ArgumentException("Missing subscriber id for membership remove.", nameof(subscriberId));

        // Shares the remote delete, the local subscriber removal and the count correction with the
        // list screens.
        await RemoveSubscribersAsync(emailListId, [subscriberId], ct);

        await using var db = await _dbFactory.CreateDbContextAsync(ct);
        // Removes only the first matching membership row, and saves only when one exists.
        var membership = await db.UserContactEmailListMemberships
            .FirstOrDefaultAsync(m => m.UserContactId == userContactId && m.EmailListId == emailListId, ct);
        if (membership is not null)
        {
            db.UserContactEmailListMemberships.Remove(membership);
            await db.SaveChangesAsync(ct);
        }
    }

    public async Task<List<EmailListEntity>> GetListsForPickerAsync(
        IReadOnlyCollection<int>? excludeListIds = null,
        string? search = null,
        int? includeListId = null,
        IReadOnlyCollection<int>? includeListIds = null,
        CancellationToken ct = default)
    {
        // Lists are fetched already sorted by name with the same search rules as GetListsAsync
        // before the picker's include and exclude ids are applied.
        var lists = await GetListsAsync(search, EmailListOrdering.NameAscending, ct);
        return EmailListBrowserFilter.ForPicker(lists, excludeListIds, includeListId, includeListIds);
    }
}
