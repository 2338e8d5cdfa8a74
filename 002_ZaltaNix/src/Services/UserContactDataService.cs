using System.Data.Common;
using System.Text;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;

namespace ZaltaNix.Services;

/// <summary>
/// Data service for UserContact management with local SQLite storage and API sync.
/// </summary>
public sealed class UserContactDataService
{
    private readonly IZaltaNixApi _api;
    private readonly ISettingsService _settings;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbContextFactory;
    private readonly Microsoft.Extensions.Logging.ILogger<UserContactDataService> _logger;

    // --- Events ---
    public event EventHandler<int>? ContactUpdated;

    /// <summary>Maximum rows the compose recipient picker loads per query.</summary>
    public const int ComposeSearchResultLimit = 50;

    /// <summary>
    /// Based on the user's team.
    /// </summary>
    private bool ContactTypeIsExact => UserContactMimeniaTeam.Contains(_settings.TeamId);

    public UserContactDataService(
        IZaltaNixApi api,
        ISettingsService settings,
        IDbContextFactory<ZaltaNixDbContext> dbContextFactory,
        Microsoft.Extensions.Logging.ILogger<UserContactDataService> logger)
    {
        _api = api;
        _settings = settings;
        _dbContextFactory = dbContextFactory;
        _logger = logger;
    }

    // ==================== Read Operations ====================

    /// <summary>
    /// Search contacts in local SQLite with pagination and sorting.
    /// Returns entities (not models) for direct UI binding.
    /// </summary>
    /// <param name="query">Search query string (optional).</param>
    /// <param name="sortField">Field to sort by. Defaults to "UpdatedAt".</param>
    /// <param name="ascending">Sort direction. Defaults to descending.</param>
    /// <param name="offset">Number of records to skip for pagination</param>
    /// <param name="pageSize">Maximum number of records to return</param>
    /// <param name="criteria">Optional structured filters</param>
    /// <param name="cancellationToken">Cancellation token</param>
    public async Task<(List<UserContactEntity> Contacts, int TotalCount)> SearchContactsAsync(
        string? query,
        string sortField = "UpdatedAt",
        bool ascending = false,
        int offset = 0,
        int pageSize = 50,
        UserContactSearchCriteria? criteria = null,
        CancellationToken cancellationToken = default)
    {
        var result = await QueryAsync(query, criteria, sortField, ascending, offset, pageSize,
            includeEmailableCount: false, cancellationToken);
        // QueryAsync may already hand back a List, so the cast reuses it and only another
        // collection type is copied.
        var list = result.Contacts as List<UserContactEntity>
                   ?? result.Contacts.ToList();
        return (list, result.MatchCount);
    }

    /// <summary>
    /// Generalized query with optional structured filters and free-text. Composes as
    /// <c>FTS(text) ∧ Filters(criteria)</c> using the indexed shard when both are present.
    /// When <paramref name="criteria"/> is empty, behaves exactly like
    /// <see cref="SearchContactsAsync"/> (FTS or browse-all). Always returns entities.
    /// </summary>
    public async Task<UserContactQueryResult> QueryAsync(
        string? query,
        UserContactSearchCriteria? criteria = null,
        string sortField = "UpdatedAt",
        bool ascending = false,
        int offset = 0,
        int pageSize = 50,
        bool includeEmailableCount = false,
        CancellationToken cancellationToken = default)
    {
        // Normalized runs before IsActive is read, so criteria whose every field is empty take the
        // plain browse path, not the SQL composer.
        var filters = (criteria ?? UserContactSearchCriteria.Empty).Normalized();
        var hasSearch = !string.IsNullOrWhiteSpace(query);

        try
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

            // Zero-filter + zero-search path: plain Linq-to-Entities query.
            if (!hasSearch && !filters.IsActive)
            {
                return await QueryUnfilteredAsync(
                    db, sortField, ascending, offset, pageSize,
                    includeEmailableCount, cancellationToken);
            }

            // Composition: FTS first (when free-text is present), then structured
            // predicates, all in one WHERE clause.
            return await QuerySqlAsync(
                db,
                hasSearch ? query!.Trim() : null,
                filters,
                sortField, ascending, offset, pageSize,
                includeEmailableCount, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Cancellation goes back to the caller. Any other failure is logged and shown as an
            // empty result, so the UI cannot tell "no matches" from "query failed".
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error querying contacts");
            return UserContactQueryResult.Empty;
        }
    }

    /// <summary>
    /// Returns the <c>Id</c>s of every active contact matching <paramref name="query"/> + <paramref name="criteria"/>
    /// (or the active-only superset, when both are empty), in Id order and without pagination.
    /// </summary>
    public async Task<IReadOnlyList<int>> FetchMatchingIdsAsync(
        string? query,
        UserContactSearchCriteria? criteria,
        bool requiringEmailable,
        CancellationToken cancellationToken = default)
    {
        var filters = (criteria ?? UserContactSearchCriteria.Empty).Normalized();

        try
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

            var conn = db.Database.GetDbConnection();
            // The connection is shared with the DbContext, which is disposed at the end of this
            // method. It is opened only when closed, so an already open connection is reused.
            if (conn.State != System.Data.ConnectionState.Open)
                await conn.OpenAsync(cancellationToken);

            // WHERE body shared with the visible-page query — same predicate language, change once.
            // The user's or view's ContactType filter is managed by AppendSql
            var sql = new StringBuilder();
            var extraParams = new List<(string Name, object Value)>();
            // AppendSql writes the structured-filter WHERE fragment with the "u" alias and adds
            // its parameter values to extraParams. Those values are bound later in
            // QueryFilteredIdsAsync, so the fragment and the list must stay together.
            UserContactSearchQuery.AppendSql(sql, extraParams, filters, requiringEmailable, ContactTypeIsExact, "u");

            var trimmed = query?.Trim() ?? string.Empty;
            string? ftsQuery = null;
            if (trimmed.Length > 0)
            {
                ftsQuery = SqliteFts.BuildPrefixQuery(trimmed);
                // When the typed text yields no MATCH expression, the result is empty. The text is
                // never dropped to widen the match to every row.
                if (string.IsNullOrWhiteSpace(ftsQuery))
                    return Array.Empty<int>();
            }

            // Passing a null page size leaves out LIMIT/OFFSET, so every matching id comes back.
            // Id ASC keeps the order stable between calls.
            return await QueryFilteredIdsAsync(conn, ftsQuery, sql.ToString(), extraParams,
                "Id", "ASC", 0, null, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching matching contact ids");
            return Array.Empty<int>();
        }
    }

    /// <summary>
    /// Get total count of all local contacts.
    /// </summary>
    public async Task<int> GetTotalContactsCountAsync(CancellationToken cancellationToken = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        return await ActiveContacts(db).CountAsync(cancellationToken);
    }

    // ==================== Compose recipient search (bounded) ====================

    /// <summary>
    /// Multi-recipient compose picker: at most <paramref name="limit"/> (default 50) emailable contacts matching
    /// name, email, or company. Never materializes the full table — avoids OOM on large teams.
    /// </summary>
    public async Task<List<UserContactEntity>> SearchForComposeAsync(
        string? query,
        IReadOnlyCollection<int>? excludeIds = null,
        int limit = ComposeSearchResultLimit,
        CancellationToken cancellationToken = default)
    {
        // Blank text or a non-positive limit returns an empty list before a context is opened.
        if (string.IsNullOrWhiteSpace(query) || limit <= 0)
            return new List<UserContactEntity>();

        // Larger limits are capped at ComposeSearchResultLimit. For example, a request for 200
        // rows loads at most 50.
        limit = Math.Min(limit, ComposeSearchResultLimit);
        var trimmed = query.Trim();

        // Non-positive ids and duplicates are removed because each remaining id becomes its own
        // SQL parameter in the exclude list.
        var exclude = excludeIds is { Count: > 0 }
            ? excludeIds.Where(id => id > 0).Distinct().ToList()
            : new List<int>();

        try
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

            // One SQL query for FTS shard + active/emailable filter + exclude list; the entities
            // are then loaded by id and returned in that query's order.
            var ftsQuery = SqliteFts.BuildPrefixQuery(trimmed);
            if (!string.IsNullOrWhiteSpace(ftsQuery))
            {
                var ftsIds = await QueryComposeFtsIdsAsync(
                    db, ftsQuery, exclude,
                    limit,
                    cancellationToken);
                // Null means the FTS statement threw a SqliteException, and only then does the
                // Contains fallback below run. An empty list is a real "no match" and returns at
                // once.
                if (ftsIds is not null)
                {
                    if (ftsIds.Count == 0)
                        return new List<UserContactEntity>();

                    // The IN lookup does not keep the SQL ORDER BY, so rows are indexed by id and
                    // rebuilt in the order of ftsIds. Ids with no loaded row are skipped.
                    var byId = (await db.UserContacts
                            .AsNoTracking()
                            .Where(c => ftsIds.Contains(c.Id))
                            .ToListAsync(cancellationToken))
                        .ToDictionary(c => c.Id);

                    var ordered = new List<UserContactEntity>(ftsIds.Count);
                    foreach (var id in ftsIds)
                    {
                        if (byId.TryGetValue(id, out var entity))
                            ordered.Add(entity);
                    }

                    return ordered;
                }

                _logger.LogWarning(
                    "Compose contact search FTS unavailable; using Contains fallback (should not happen on migrated production DBs)");
            }

            // The fallback applies the same rules as the FTS statement: active, not deletable,
            // non-empty email and not excluded. It uses substring matching instead of FTS prefix
            // matching.
            var dbQuery = ActiveContacts(db)
                .Where(c => !string.IsNullOrEmpty(c.Email));

            if (exclude.Count > 0)
                dbQuery = dbQuery.Where(c => !exclude.Contains(c.Id));

            dbQuery = dbQuery.Where(c =>
                (c.Name != null && c.Name.Contains(trimmed))
                || (c.Email != null && c.Email.Contains(trimmed))
                || (c.CompanyName != null && c.CompanyName.Contains(trimmed)));

            // Sorting on "name is missing" first puts unnamed contacts last, the same as the CASE
            // in the FTS statement. The false key sorts before the true key.
            return await dbQuery
                .OrderBy(c => c.Name == null || c.Name == "")
                .ThenBy(c => c.Name)
                .ThenBy(c => c.Email)
                .Take(limit)
                .ToListAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Compose contact search failed for {Query}", trimmed);
            return new List<UserContactEntity>();
        }
    }

    /// <summary>
    /// Single-SQL recipient picker variant of <see cref="QueryFilteredIdsAsync"/> with compose-specific
    /// predicates (active + emailable + FTS shard + exclude list) and a hard LIMIT. Returns ids ordered
    /// named contacts first, then by name and email; null when the FTS query fails.
    /// </summary>
    private static async Task<List<int>?> QueryComposeFtsIdsAsync(
        ZaltaNixDbContext db,
        string ftsQuery,
        List<int> excludeIds,
        int limit,
        CancellationToken ct)
    {
        var conn = db.Database.GetDbConnection();
        if (conn.State != System.Data.ConnectionState.Open)
            await conn.OpenAsync(ct);

        await using var cmd = conn.CreateCommand();
        // One @e{i} placeholder is made per excluded id, for example "AND u.Id NOT IN (@e0,@e1)"
        // for two ids. Values are bound below under the same index.
        var excludeClause = excludeIds.Count == 0
            ? ""
            : "AND u.Id NOT IN (" + string.Join(",", excludeIds.Select((_, i) => $"@e{i}")) + ")";
        cmd.CommandText = $"""
            SELECT u.Id
            FROM UserContacts u
            WHERE u.Status = 'Active'
              AND u.CanBeDeleted = 0
              AND u.Email IS NOT NULL
              AND u.Email != ''
              AND u.Id IN (
                  SELECT rowid FROM user_contacts_fts WHERE user_contacts_fts MATCH @q
              )
              {excludeClause}
            ORDER BY
              CASE WHEN u.Name IS NULL OR u.Name = '' THEN 1 ELSE 0 END,
              u.Name COLLATE NOCASE,
              u.Email COLLATE NOCASE
            LIMIT @limit
            """;
        AddParam(cmd, "@q", ftsQuery);
        // LIMIT is bound as a parameter, so the clamped limit is applied in SQL and never more
        // than that many ids are read.
        AddParam(cmd, "@limit", limit);
        for (int i = 0; i < excludeIds.Count; i++)
            AddParam(cmd, $"@e{i}", excludeIds[i]);

        var ids = new List<int>();
        try
        {
            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
                ids.Add(reader.GetInt32(0));
        }
        catch (Microsoft.Data.Sqlite.SqliteException)
        {
            // Only SQLite errors become null, for example a MATCH syntax error or a missing FTS
            // table. Cancellation and other exceptions still propagate.
            return null;
        }

        return ids;
    }

    /// <summary>
    /// Get contact by ID.
    /// </summary>
    public async Task<UserContactEntity?> GetContactByIdAsync(int id, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        return await db.UserContacts.AsNoTracking().FirstOrDefaultAsync(c => c.Id == id, cancellationToken);
    }

    /// <summary>
    /// The active local contact with this email address (trimmed, any case); null when none.
    /// </summary>
    public async Task<UserContactEntity?> FindByEmailAsync(string email, CancellationToken cancellationToken = default)
    {
        var normalized = email?.Trim().ToLowerInvariant();
        if (string.IsNullOrEmpty(normalized))
            return null;

        await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        return await ActiveContacts(db)
            .Where(c => c.Email != null && c.Email.Trim().ToLower() == normalized)
            .OrderBy(c => c.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Compose picker rows whose email is exactly <paramref name="email"/> (any case), with the
    /// same rules as <see cref="SearchForComposeAsync"/>: active, not deletable, not excluded.
    /// </summary>
    public async Task<List<UserContactEntity>> SearchExactEmailForComposeAsync(
        string email,
        IReadOnlyCollection<int>? excludeIds = null,
        CancellationToken cancellationToken = default)
    {
        var normalized = email?.Trim().ToLowerInvariant();
        if (string.IsNullOrEmpty(normalized))
            return new List<UserContactEntity>();

        var exclude = excludeIds is { Count: > 0 } ? excludeIds.Distinct().ToList() : new List<int>();
        await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        return await ActiveContacts(db)
            .Where(c => c.Email != null && c.Email.Trim().ToLower() == normalized && !exclude.Contains(c.Id))
            .OrderBy(c => c.Name)
            .Take(ComposeSearchResultLimit)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Of the given addresses, those without an active local contact that meets the US-state rule,
    /// in the order given and each once. An address with no contact cannot have a state, so it is
    /// reported too.
    /// </summary>
    public async Task<IReadOnlyList<string>> EmailsMissingUsStateAmongAsync(
        IReadOnlyCollection<string> emails,
        CancellationToken cancellationToken = default)
    {
        var wanted = emails.Where(e => !string.IsNullOrWhiteSpace(e)).Select(e => e.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (wanted.Count == 0)
            return [];

        var lowered = wanted.Select(e => e.ToLowerInvariant()).ToList();
        await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var satisfied = (await ActiveContacts(db)
                .Where(c => c.Email != null && lowered.Contains(c.Email.Trim().ToLower()))
                .Select(c => new { c.Email, c.Country, c.AdministrativeArea })
                .ToListAsync(cancellationToken))
            .Where(c => UserContactUsState.IsSatisfied(c.Country, c.AdministrativeArea))
            .Select(c => c.Email!.Trim())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        return wanted.Where(e => !satisfied.Contains(e)).ToList();
    }

    /// <summary>
    /// Emails of the given local contacts that have an address but do not meet the US-state rule.
    /// Contacts not stored locally are skipped.
    /// </summary>
    public async Task<IReadOnlyList<string>> EmailsMissingUsStateAsync(
        IReadOnlyCollection<int> contactIds,
        CancellationToken cancellationToken = default)
    {
        if (contactIds.Count == 0)
            return [];

        var ids = contactIds.Distinct().ToList();
        await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var rows = await db.UserContacts.AsNoTracking()
            .Where(c => ids.Contains(c.Id) && c.Email != null && c.Email != "")
            .Select(c => new { c.Email, c.Country, c.AdministrativeArea })
            .ToListAsync(cancellationToken);
        return MissingUsState(rows.Select(r => (r.Email!, r.Country, r.AdministrativeArea)));
    }

    /// <summary>
    /// Emails of the subscribed contacts on the given lists (from the stored list memberships)
    /// that do not meet the US-state rule; unsubscribed contacts are not sent to and are skipped.
    /// </summary>
    public async Task<IReadOnlyList<string>> EmailsMissingUsStateOnListsAsync(
        IReadOnlyCollection<int> listIds,
        CancellationToken cancellationToken = default)
    {
        if (listIds.Count == 0)
            return [];

        var ids = listIds.Distinct().ToList();
        await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var rows = await db.UserContacts.AsNoTracking()
            .Where(c => c.Email != null && c.Email != "" && c.UnsubscribedAt == null
                && db.UserContactEmailListMemberships.Any(m => m.UserContactId == c.Id && ids.Contains(m.EmailListId)))
            .Select(c => new { c.Email, c.Country, c.AdministrativeArea })
            .ToListAsync(cancellationToken);
        return MissingUsState(rows.Select(r => (r.Email!, r.Country, r.AdministrativeArea)));
    }

    private static IReadOnlyList<string> MissingUsState(IEnumerable<(string Email, string? Country, string? State)> rows) =>
        rows.Where(r => !UserContactUsState.IsSatisfied(r.Country, r.State))
            .Select(r => r.Email.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(e => e, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Local cache first; when <paramref name="isOnline"/> and not found locally, fetch it from the API and persist.
    /// Used by multi-recipient AutoSuggestBox prefill.
    /// </summary>
    public async Task<UserContactEntity?> GetOrFetchContactByIdAsync(int id, bool isOnline, CancellationToken cancellationToken = default)
    {
        var cached = await GetContactByIdAsync(id, cancellationToken).ConfigureAwait(false);
        // Offline, the local result is returned even when it is null. The API is called only when
        // online and the contact is not cached.
        if (cached is not null || !isOnline)
            return cached;

        try
        {
            var response = await _api.GetUserContactAsync(id).ConfigureAwait(false);
            if (response is null)
                return null;
            // Server data goes through the ownership check in PersistOwnedContactAsync, so a
            // contact owned by someone else yields null and is not stored.
            return await PersistOwnedContactAsync(response, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            // Any API failure is treated as "not on the server" and logged at Debug level only.
            _logger.LogDebug(ex, "Prefill contact {ContactId} was not on the server", id);
            return null;
        }
    }

    // ==================== Write Operations ====================

    /// <summary>
    /// Create a new contact via API and persist locally.
    /// </summary>
    public async Task<UserContactEntity?> CreateContactAsync(UserContactRequest request)
    {
        try
        {
            _logger.LogInformation("Creating new contact");
            UserContactResponse? response = await _api.CreateUserContactAsync(request);
            if (response is null)
                return null;
            // The contact is already created on the server at this point. A response with a
            // different user or team is still not written locally, and the caller gets null.
            if (!EnsureOwnedBeforePersist(response, "create"))
                return null;

            await using var db = await _dbContextFactory.CreateDbContextAsync();
            var entity = response.ToEntity();
            await db.UserContacts.AddAsync(entity);
            await db.SaveChangesAsync();

            _logger.LogInformation("Contact created successfully: {Id}", entity.Id);
            ContactUpdated?.Invoke(this, entity.Id);

            return entity;
        }
        catch (Refit.ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Forbidden)
        {
            _logger.LogWarning(ex, "Create contact forbidden by team policy");
            throw;
        }
        catch (Refit.ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.UnprocessableEntity)
        {
            _logger.LogInformation(ex, "Create contact rejected by validation");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error creating contact");
            return null;
        }
    }

    /// <summary>
    /// Update an existing contact via API and persist locally.
    /// </summary>
    public async Task<UserContactEntity?> UpdateContactAsync(int id, UserContactRequest request)
    {
        try
        {
            _logger.LogInformation("Updating contact: {Id}", id);
            UserContactResponse? response = await _api.UpdateUserContactAsync(id, request);
            if (response is null)
                return null;
            if (!EnsureOwnedBeforePersist(response, "update"))
                return null;

            await using var db = await _dbContextFactory.CreateDbContextAsync();
            var entity = response.ToEntity();
            // When the contact is not stored locally, the server update has still happened, but
            // null is returned and no row is added.
            var existing = await db.UserContacts.FindAsync(id);
            if (existing is null)
                return null;

            // SetValues copies the response values onto the tracked row, so only changed columns
            // are written. The tracked instance is what gets returned.
            db.Entry(existing).CurrentValues.SetValues(entity);
            await db.SaveChangesAsync();

            _logger.LogInformation("Contact updated successfully: {Id}", id);
            ContactUpdated?.Invoke(this, id);

            return existing;
        }
        catch (Refit.ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.UnprocessableEntity)
        {
            _logger.LogInformation(ex, "Update contact {Id} rejected by validation", id);
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating contact: {Id}", id);
            return null;
        }
    }

    /// <summary>
    /// Delete a contact via API and remove locally.
    /// </summary>
    public async Task<bool> DeleteContactAsync(int id)
    {
        try
        {
            _logger.LogInformation("Deleting contact: {Id}", id);

            // The server delete runs first. If it throws, the local row is kept and false is
            // returned, so the two stores stay in step.
            await _api.DeleteUserContactAsync(id);

            await using var db = await _dbContextFactory.CreateDbContextAsync();
            var existing = await db.UserContacts.FindAsync(id);
            // A contact that is missing locally still counts as deleted once the server call
            // succeeds.
            if (existing is not null)
            {
                db.UserContacts.Remove(existing);
                await db.SaveChangesAsync();
            }

            _logger.LogInformation("Contact deleted successfully: {Id}", id);
            ContactUpdated?.Invoke(this, id);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting contact: {Id}", id);
            return false;
        }
    }

    // ==================== Server Search Operations ====================

    /// <summary>
    /// Server-side contact search for multi-recipient autocomplete when local cache misses or is sparse.
    /// </summary>
    public async Task<List<UserContactResponse>> SearchServerForComposeAsync(
        string? query,
        IReadOnlyCollection<int>? excludeIds = null,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(query))
            return new List<UserContactResponse>();

        List<UserContactResponse>? rows;
        try
        {
            var request = new UserContactSearchRequest { Query = query.Trim() };
            rows = await _api.SearchUserContactsAsync(request);
            if (rows is null || rows.Count == 0)
                return new List<UserContactResponse>();

            // The exclude set is built only when ids are given. Null means nothing is filtered
            // out.
            var exclude = excludeIds is { Count: > 0 } ? excludeIds.ToHashSet() : null;
            var userId = _settings.UserId;
            var teamId = _settings.TeamId;

            // Server rows are filtered again here: they must have an email, be owned by the
            // signed-in user and team, and not be excluded. They are sorted by name, or by email
            // when the name is null, ignoring case.
            return rows
                .Where(r => !string.IsNullOrWhiteSpace(r.Email)
                            && r.IsOwnedBy(userId, teamId)
                            && (exclude is null || !exclude.Contains(r.Id)))
                .OrderBy(r => r.Name ?? r.Email, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Server contact search failed for {Query}", query);
            // Unlike the local search, a server failure is rethrown after logging so the caller
            // can tell it apart from an empty result.
            throw;
        }
    }

    /// <summary>
    /// Persist a server search hit (or POST result) into SQLite for future local queries.
    /// </summary>
    public async Task<UserContactEntity?> PersistOwnedContactAsync(
        UserContactResponse response,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(response);
        if (!EnsureOwnedBeforePersist(response, "persist-search"))
            return null;

        await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
        var entity = response.ToEntity();
        // This is an upsert on Id. A new id is added and an existing row takes the response
        // values, and the tracked row is the one returned and announced.
        var existing = await db.UserContacts.FindAsync(new object[] { entity.Id }, cancellationToken);
        if (existing is null)
        {
            await db.UserContacts.AddAsync(entity, cancellationToken);
        }
        else
        {
            db.Entry(existing).CurrentValues.SetValues(entity);
            entity = existing;
        }

        await db.SaveChangesAsync(cancellationToken);
        // ContactUpdated fires only after the save succeeds, with the stored id.
        ContactUpdated?.Invoke(this, entity.Id);
        return entity;
    }

    /// <summary>
    /// Gets or creates a contact on the server from an email address and persists it locally.
    /// </summary>
    public async Task<UserContactEntity?> GetOrCreateFromEmailAsync(
        string email,
        CancellationToken cancellationToken = default)
    {
        if (!ValidationHelper.IsValidEmail(email))
            return null;

        var trimmed = email.Trim();
        var localPart = trimmed.Split('@')[0];
        // "Contact" is used when nothing usable comes before the '@'.
        if (string.IsNullOrWhiteSpace(localPart))
            localPart = "Contact";

        try
        {
            var request = new UserContactGetOrCreateRequest
            {
                Email = trimmed,
                FirstName = localPart,
                LastName = ""
            };
            var response = await _api.GetOrCreateUserContactAsync(request);
            if (response is null)
                return null;

            // A get-or-create result that does not pass the ownership check is not stored, and
            // null is returned.
            return await PersistOwnedContactAsync(response, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Get-or-create contact failed for {Email}", trimmed);
            return null;
        }
    }

    /// <summary>
    /// Validates that the contact response belongs to the signed-in user + team.
    /// </summary>
    /// <returns>True if response is safe to persist; false if ownership does not match auth settings.</returns>
    private bool EnsureOwnedBeforePersist(UserContactResponse response, string operation)
    {
        // Ownership is compared with the settings as they are at the moment of the call.
        var userId = _settings.UserId;
        var teamId = _settings.TeamId;

        if (response.IsOwnedBy(userId, teamId))
            return true;

        _logger.LogWarning(
            "Refusing to {Operation} contact {ContactId}: response user_id={ResponseUserId} team_id={ResponseTeamId} " +
            "does not match signed-in user_id={UserId} team_id={TeamId}",
            operation, response.Id, response.UserId, response.TeamId, userId, teamId);
        return false;
    }

    // ==================== Private Helpers ====================

    /// <summary>
    /// Default predicate every read applies: only live, non-deletable rows.
    /// </summary>
    private static IQueryable<UserContactEntity> ActiveContacts(ZaltaNixDbContext db)
        => db.UserContacts
            .AsNoTracking()
            .Where(c => c.Status == "Active" && !c.CanBeDeleted);

    /// <summary>
    /// Bare-query path — no free-text, no filters.
    /// </summary>
    private async Task<UserContactQueryResult> QueryUnfilteredAsync(
        ZaltaNixDbContext db,
        string sortField,
        bool ascending,
        int offset,
        int pageSize,
        bool includeEmailableCount,
        CancellationToken ct)
    {
        var dbQuery = ActiveContacts(db);
        // The count is taken before paging so the caller always gets the full match total, even
        // for an empty page.
        var matchCount = await dbQuery.CountAsync(ct);

        int emailable = 0;
        // The emailable count means a non-empty email and no unsubscribe time. It costs a second
        // query, so it runs only on request.
        if (includeEmailableCount)
        {
            emailable = await dbQuery
                .Where(c => c.Email != null && c.Email != "" && c.UnsubscribedAt == null)
                .CountAsync(ct);
        }

        // An offset at or past the total, or a page size of zero or less, returns no rows but
        // keeps both counts. For example, offset 100 with 80 matches gives an empty page with
        // MatchCount 80.
        if (offset >= matchCount || pageSize <= 0)
        {
            return new UserContactQueryResult { Contacts = Array.Empty<UserContactEntity>(), MatchCount = matchCount, EmailableMatchCount = emailable };
        }

        var ordered = ApplySort(dbQuery, sortField, ascending);
        var page = await ordered.Skip(offset).Take(pageSize).ToListAsync(ct);
        return new UserContactQueryResult { Contacts = page, MatchCount = matchCount, EmailableMatchCount = emailable };
    }

    /// <summary>
    /// Single-SQL composer: builds one WHERE clause out of (Active) ∧ optional FTS subquery
    /// ∧ structured filters, then runs count + (paginated) row pull against the same text.
    /// </summary>
    private async Task<UserContactQueryResult> QuerySqlAsync(
        ZaltaNixDbContext db,
        string? searchText,
        UserContactSearchCriteria criteria,
        string sortField,
        bool ascending,
        int offset,
        int pageSize,
        bool includeEmailableCount,
        CancellationToken ct)
    {
        // Free-text query is optional; when present, build the prefix MATCH expression.
        // Empty/unparseable input still returns an empty result rather than silently
        // ignoring the text — keeps user-visible intent stable.
        string? ftsQuery = null;
        // Null means no text was typed. Text that builds no MATCH expression returns an empty
        // result instead of falling back to filters only.
        if (searchText is not null)
        {
            ftsQuery = SqliteFts.BuildPrefixQuery(searchText);
            if (string.IsNullOrWhiteSpace(ftsQuery))
                return new UserContactQueryResult { Contacts = Array.Empty<UserContactEntity>(), MatchCount = 0, EmailableMatchCount = 0 };
        }

        // Parameterized extras — kept as (name, value) tuples.
        var extraParams = new List<(string Name, object Value)>();
        var sql = new StringBuilder();
        // Emailable filtering is turned off here. The emailable figure comes from the count query
        // instead.
        UserContactSearchQuery.AppendSql(sql, extraParams, criteria, requiringEmailable: false, ContactTypeIsExact, "u");
        var extraWhere = sql.ToString();

        // ORDER BY is fixed at compile time from a switch — never accepts free text as a column name.
        var (orderColumn, _) = ResolveSortColumn(sortField);
        var orderDir = ascending ? "ASC" : "DESC";

        // Reuse the EF connection.
        var conn = db.Database.GetDbConnection();
        if (conn.State != System.Data.ConnectionState.Open)
            await conn.OpenAsync(ct);

        // 1) Count → bounds-check the page before paying for the row read.
        var (matchCount, emailable) = await CountFilteredAsync(
            conn, ftsQuery, extraWhere, extraParams, includeEmailableCount, ct);

        if (offset >= matchCount || pageSize <= 0)
            return new UserContactQueryResult { Contacts = Array.Empty<UserContactEntity>(), MatchCount = matchCount, EmailableMatchCount = emailable };

        // 2) Pull the page as Id list under the same WHERE+ORDER+LIMIT+OFFSET, then load entities.
        var pageIds = await QueryFilteredIdsAsync(conn, ftsQuery, extraWhere, extraParams,
            orderColumn, orderDir, offset, pageSize, ct);

        // Ids are loaded back in page order. A row deleted between the two queries is left out, so
        // a page can hold fewer rows than the ids it was built from.
        var page = await LoadByIdsAsync(db, pageIds, ct);
        return new UserContactQueryResult { Contacts = page, MatchCount = matchCount, EmailableMatchCount = emailable };
    }

    /// <summary>
    /// Materializes a list of contacts by id, preserving the order in <paramref name="ids"/>.
    /// </summary>
    private static async Task<List<UserContactEntity>> LoadByIdsAsync(
        ZaltaNixDbContext db, List<int> ids, CancellationToken ct)
    {
        // An empty id list returns at once without a query.
        if (ids.Count == 0) return new List<UserContactEntity>();

        var entities = (await db.UserContacts
                .AsNoTracking()
                .Where(c => ids.Contains(c.Id))
                .ToListAsync(ct))
            .ToDictionary(c => c.Id);

        var ordered = new List<UserContactEntity>(ids.Count);
        foreach (var id in ids)
            if (entities.TryGetValue(id, out var r)) ordered.Add(r);
        return ordered;
    }

    /// <summary>
    /// Maps user-facing sort tokens to a static SQL column name + the matching Linq sort
    /// applier (used only on the bare-query path).
    /// </summary>
    private static (string Column, Func<IQueryable<UserContactEntity>, bool, IQueryable<UserContactEntity>> ApplySort)
        ResolveSortColumn(string sortField) => sortField.ToLowerInvariant() switch
    {
        "name"          => ("Name",       (q, asc) => asc ? q.OrderBy(c => c.Name)         : q.OrderByDescending(c => c.Name)),
        "email"         => ("Email",      (q, asc) => asc ? q.OrderBy(c => c.Email)        : q.OrderByDescending(c => c.Email)),
        "company" or "companyname"
                        => ("company",    (q, asc) => asc ? q.OrderBy(c => c.CompanyName)  : q.OrderByDescending(c => c.CompanyName)),
        "location" or "locality"
                        => ("city",       (q, asc) => asc ? q.OrderBy(c => c.Locality)     : q.OrderByDescending(c => c.Locality)),
        "designation"   => ("Designation",(q, asc) => asc ? q.OrderBy(c => c.Designation)  : q.OrderByDescending(c => c.Designation)),
        "specialty"     => ("Specialty",  (q, asc) => asc ? q.OrderBy(c => c.Specialty)    : q.OrderByDescending(c => c.Specialty)),
        "leadsource"    => ("LeadSource", (q, asc) => asc ? q.OrderBy(c => c.LeadSource)   : q.OrderByDescending(c => c.LeadSource)),
        "npi"           => ("Npi",        (q, asc) => asc ? q.OrderBy(c => c.Npi)          : q.OrderByDescending(c => c.Npi)),
        "level"         => ("Level",      (q, asc) => asc ? q.OrderBy(c => c.Level)        : q.OrderByDescending(c => c.Level)),
        "tier"          => ("Tier",       (q, asc) => asc ? q.OrderBy(c => c.Tier)         : q.OrderByDescending(c => c.Tier)),
        "segment"       => ("Segment",    (q, asc) => asc ? q.OrderBy(c => c.Segment)      : q.OrderByDescending(c => c.Segment)),
        "lastcontacted" or "lastcontactedat"
                        => ("last_contacted_date", (q, asc) => asc ? q.OrderBy(c => c.LastContactedAt) : q.OrderByDescending(c => c.LastContactedAt)),
        "created" or "createdat"
                        => ("CreatedAt",  (q, asc) => asc ? q.OrderBy(c => c.CreatedAt)    : q.OrderByDescending(c => c.CreatedAt)),
        _               => ("UpdatedAt",  (q, asc) => asc ? q.OrderBy(c => c.UpdatedAt)    : q.OrderByDescending(c => c.UpdatedAt)),
    };

    /// <summary>
    /// Applies the Linq sort for <paramref name="sortField"/> to an <see cref="IQueryable{T}"/>.
    /// </summary>
    private static IQueryable<UserContactEntity> ApplySort(
        IQueryable<UserContactEntity> dbQuery, string sortField, bool ascending)
        => ResolveSortColumn(sortField).ApplySort(dbQuery, ascending);

    /// <summary>
    /// Returns the literal SQL fragment for the "is this row live" predicate.
    /// The optional free-text predicate is added as an AND clause when a MATCH parameter name is supplied.
    /// </summary>
    private static string ActiveSql(string? ftsParam)
    {
        // This must match the ActiveContacts predicate, so the SQL and Linq paths count the same
        // rows.
        var sql = "u.Status = 'Active' AND u.CanBeDeleted = 0";
        if (ftsParam is not null)
            sql += $" AND u.Id IN (SELECT rowid FROM user_contacts_fts WHERE user_contacts_fts MATCH {ftsParam})";
        return sql;
    }

    /// <summary>
    /// Count rows matching the WHERE expression + bound parameters. Single round-trip — runs the
    /// sum-and-count pass once when emailable count is requested, otherwise COUNT(*) only.
    /// </summary>
    private static async Task<(int Match, int Emailable)> CountFilteredAsync(
        DbConnection conn,
        string? ftsQuery,
        string extraWhere,
        List<(string Name, object Value)> extraParams,
        bool includeEmailable,
        CancellationToken ct)
    {
        await using var cmd = conn.CreateCommand();
        // SUM over zero rows is NULL in SQLite, and COALESCE turns that into 0 before
        // Convert.ToInt32 reads it.
        var countExpr = includeEmailable
            ? "SELECT COUNT(*),\r\n       COALESCE(SUM(CASE WHEN u.Email IS NOT NULL AND u.Email != '' AND u.unsubscribed_at IS NULL THEN 1 ELSE 0 END), 0)"
            : "SELECT COUNT(*)";

        cmd.CommandText = $"""
            {countExpr}
            FROM UserContacts u
            WHERE {ActiveSql(ftsQuery is null ? null : "@q")}
              {extraWhere}
            """;
        // "@q" is bound only when ActiveSql was given it, so the placeholder and the parameter
        // appear together.
        if (ftsQuery is not null)
            AddParam(cmd, "@q", ftsQuery);
        UserContactSearchQuery.Bind(cmd, extraParams);

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        // An aggregate always returns one row. The (0, 0) result only guards a reader that yields
        // no row.
        if (!await reader.ReadAsync(ct)) return (0, 0);

        // SQLite returns integers as 64-bit values, so Convert narrows them instead of reading
        // them with GetInt32.
        var match = Convert.ToInt32(reader.GetValue(0));
        var emailable = includeEmailable ? Convert.ToInt32(reader.GetValue(1)) : 0;
        return (match, emailable);
    }

    /// <summary>
    /// Pull the ids matching the WHERE expression in the given order. Pagination-aware via
    /// LIMIT+OFFSET. Caller materializes entities separately from the returned IDs.
    /// </summary>
    private static async Task<List<int>> QueryFilteredIdsAsync(
        DbConnection conn,
        string? ftsQuery,
        string extraWhere,
        List<(string Name, object Value)> extraParams,
        string orderColumn,
        string orderDir,
        int offset,
        int? pageSize,
        CancellationToken ct)
    {
        await using var cmd = conn.CreateCommand();
        // With no page size there is no LIMIT and no OFFSET, so the offset is ignored and every
        // match is returned.
        var paginate = pageSize is not null ? "LIMIT @limit OFFSET @offset" : "";

        cmd.CommandText = $"""
            SELECT u.Id
            FROM UserContacts u
            WHERE {ActiveSql(ftsQuery is null ? null : "@q")}
              {extraWhere}
            ORDER BY u.{orderColumn} {orderDir}
            {paginate}
            """;
        if (ftsQuery is not null) AddParam(cmd, "@q", ftsQuery);
        if (pageSize is not null)
        {
            AddParam(cmd, "@limit", pageSize.Value);
            AddParam(cmd, "@offset", offset);
        }

        UserContactSearchQuery.Bind(cmd, extraParams);

        // The list is pre-sized only for a positive page size. A null page size has no known
        // bound.
        var ids = pageSize is > 0 ? new List<int>(pageSize.Value) : new List<int>();
        await using var r = await cmd.ExecuteReaderAsync(ct);
        while (await r.ReadAsync(ct))
            ids.Add(r.GetInt32(0));
        return ids;
    }

    private static void AddParam(DbCommand cmd, string name, object value)
    {
        // Every value goes in as a bound parameter and is never spliced into the SQL text.
        var p = cmd.CreateParameter();
        p.ParameterName = name;
        p.Value = value;
        cmd.Parameters.Add(p);
    }
}
