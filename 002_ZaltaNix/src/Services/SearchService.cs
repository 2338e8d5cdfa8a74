/*
 * Runs app-wide search over presentations, contacts, attendees and customers with SQLite FTS5
 * full-text tables, and rebuilds those indexes. SearchAsync turns the user text into one FTS
 * prefix query and runs up to four section searches in parallel. Each section search opens its own
 * context and connection, reads matching ids from an FTS table, loads the entities through EF
 * Core, and counts all hits for the section total. Presentations also take ids from a label
 * name/slug match, merged after the FTS ids. The rebuild methods refill the FTS tables and log
 * failures instead of throwing.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models;

namespace ZaltaNix.Services;

/// <summary>
/// Unified app-wide search service backed by SQLite FTS5 tables.
/// </summary>
public sealed class SearchService
{
    /// <summary>
    /// Each search creates its own context from this factory because the sections run concurrently,
    /// and an EF Core DbContext must not be used by two operations at once.
    /// </summary>
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbContextFactory;
    private readonly ILogger<SearchService> _logger;

    /// <summary>Initializes a new instance of the <see cref="SearchService"/> class.</summary>
    /// <param name="dbContextFactory">Factory used to create a new database context for this service.</param>
    /// <param name="logger">Logger instance.</param>
    public SearchService(IDbContextFactory<ZaltaNixDbContext> dbContextFactory, ILogger<SearchService> logger)
    {
        _dbContextFactory = dbContextFactory;
        _logger = logger;
    }

    /// <summary>
    /// Per-section result cap used by SearchAsync when the caller passes no limit.
    /// </summary>
    private const int DefaultLimit = 5;
    private const int ExpandedLimit = 50;

    /// <summary>Searches across Presentations, Contacts, Attendees, and Customers.</summary>
    /// <param name="query">The search string.</param>
    /// <param name="presentationLimit">Maximum presentation results.</param>
    /// <param name="contactLimit">Maximum contact results.</param>
    /// <param name="attendeeLimit">Maximum attendee results.</param>
    /// <param name="customerLimit">Maximum customer results.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <param name="minimumQueryLength">Minimum query length to trigger a search.</param>
    public async Task<SearchResults> SearchAsync(
        string query,
        int presentationLimit = DefaultLimit,
        int contactLimit = DefaultLimit,
        int attendeeLimit = DefaultLimit,
        int customerLimit = DefaultLimit,
        CancellationToken ct = default,
        int minimumQueryLength = 2)
    {
        // The minimum length is clamped to at least 1 and compared to the trimmed text, so with
        // the default of 2 the query " a " returns empty results without touching the database.
        if (string.IsNullOrWhiteSpace(query) || query.Trim().Length < Math.Max(1, minimumQueryLength))
            return new SearchResults();

        // The helper's output is the MATCH expression; if it comes back blank, for example because
        // the input held nothing it could use, the search stops here.
        var ftsQuery = Helpers.SqliteFts.BuildPrefixQuery(query.Trim());
        if (string.IsNullOrWhiteSpace(ftsQuery))
            return new SearchResults();

        _logger.LogDebug("SearchAsync: query={Q} ftsQuery={F}", query, ftsQuery);

        // A section with a limit of zero or less is skipped and reports an empty list with total
        // 0. Presentations also get the raw trimmed text because the label match works on plain
        // text, not FTS syntax.
        var presTask = presentationLimit > 0
            ? SafeSearchAsync(() => SearchPresentationsAsync(query.Trim(), ftsQuery, presentationLimit, ct), "presentations")
            : Task.FromResult((new List<SearchResultItem>(), 0));
        var contactTask = contactLimit > 0
            ? SafeSearchAsync(() => SearchContactsAsync(ftsQuery, contactLimit, ct), "contacts")
            : Task.FromResult((new List<SearchResultItem>(), 0));
        var attendeeTask = attendeeLimit > 0
            ? SafeSearchAsync(() => SearchAttendeesAsync(ftsQuery, attendeeLimit, ct), "attendees")
            : Task.FromResult((new List<SearchResultItem>(), 0));
        var customerTask = customerLimit > 0
            ? SafeSearchAsync(() => SearchCustomersAsync(ftsQuery, customerLimit, ct), "customers")
            : Task.FromResult((new List<SearchResultItem>(), 0));

        // Because every task is wrapped by SafeSearchAsync, none of them faults, so WhenAll
        // completes and the awaits below only unwrap finished results.
        await Task.WhenAll(presTask, contactTask, attendeeTask, customerTask).ConfigureAwait(false);

        var presResult = await presTask.ConfigureAwait(false);
        var contactResult = await contactTask.ConfigureAwait(false);
        var attendeeResult = await attendeeTask.ConfigureAwait(false);
        var c = await customerTask.ConfigureAwait(false);

        return new SearchResults
        {
            Presentations = presResult.Item1,
            PresentationTotal = presResult.Item2,
            Contacts = contactResult.Item1,
            ContactTotal = contactResult.Item2,
            Attendees = attendeeResult.Item1,
            AttendeeTotal = attendeeResult.Item2,
            Customers = c.Item1,
            CustomerTotal = c.Item2,
        };
    }

    private async Task<(List<SearchResultItem> Items, int Total)> SafeSearchAsync(
        Func<Task<(List<SearchResultItem>, int)>> search, string section)
    {
        // Any exception, including cancellation from ct, is logged and turned into an empty
        // section, so one failing table never blanks the other sections.
        try { return await search(); }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Search failed for section {Section}", section);
            return ([], 0);
        }
    }

    /// <summary>
    /// Fetches presentation entities matching the query, ordered by FTS relevance.  Used by the Presentations
    /// page which needs the EF entity (status, expiry, etc.) rather than the lightweight search-result row.
    /// </summary>
    public async Task<(List<PresentationEntity> Entities, int Total)> SearchPresentationsLocalAsync(
        string query, int limit = 500, CancellationToken ct = default)
    {
        // Unlike SearchAsync there is no minimum length here; any non-blank query is searched.
        if (string.IsNullOrWhiteSpace(query)) return ([], 0);
        var ftsQuery = Helpers.SqliteFts.BuildPrefixQuery(query.Trim());
        if (string.IsNullOrWhiteSpace(ftsQuery)) return ([], 0);

        // The connection is opened explicitly so the raw FTS commands below can run on the same
        // connection EF uses for this context.
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        var conn = db.Database.GetDbConnection();
        await conn.OpenAsync(ct);

        var ftsIdStrings = await FtsQueryAsync(conn, "presentations_fts", "rowid", ftsQuery, limit, ct);
        // presentations_fts rowids are the presentation Ids, so they parse as ints.
        var ftsIds = ftsIdStrings.Select(int.Parse).ToList();

        // Plus label matches (case/slug-insensitive) — see
        // SearchPresentationsAsync for rationale.
        var labelIds = await SearchPresentationIdsByLabelAsync(db, query.Trim(), limit, ct);

        var intIds = MergePresentationIds(ftsIds, labelIds, limit);
        if (intIds.Count == 0) return ([], 0);

        // The entity query comes back unordered; the dictionary lets the loop below restore the
        // merged FTS-then-label order and drop ids that have no row.
        var byId = await db.Presentations.AsNoTracking()
            .Where(p => intIds.Contains(p.Id))
            .ToDictionaryAsync(p => p.Id, ct);

        var ordered = new List<PresentationEntity>(intIds.Count);
        foreach (var id in intIds)
            if (byId.TryGetValue(id, out var e)) ordered.Add(e);

        // True total is the union of FTS hits and label hits.
        var total = CountUnion(await FtsCountAsync(conn, "presentations_fts", ftsQuery, ct), ftsIds, labelIds);
        return (ordered, total);
    }

    /// <summary>
    /// Loads presentations and returns them in the caller's id order. Ids without a row are
    /// skipped, and a repeated id in the input yields the same entity twice. An empty input returns
    /// at once without opening a context.
    /// </summary>
    public async Task<List<PresentationEntity>> GetPresentationsByIdsOrderedAsync(
        IReadOnlyCollection<int> ids, CancellationToken ct = default)
    {
        if (ids.Count == 0) return [];
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        var byId = await db.Presentations.AsNoTracking()
            .Where(p => ids.Contains(p.Id))
            .ToDictionaryAsync(p => p.Id, ct);

        var ordered = new List<PresentationEntity>(ids.Count);
        foreach (var id in ids)
            if (byId.TryGetValue(id, out var e)) ordered.Add(e);
        return ordered;
    }

    private async Task<(List<SearchResultItem>, int)> SearchPresentationsAsync(
        string rawQuery, string ftsQuery, int limit, CancellationToken ct)
    {
        // Two strategies are combined:
        //   1. FTS5 on the presentations index (prefix-on-word match).
        //   2. Case-insensitive label-table match — query against the
        //      Label.Name / Label.Slug columns, then follow the cross-ref
        //      to find the presentations that carry one of the matching
        //      labels.
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        var conn = db.Database.GetDbConnection();
        await conn.OpenAsync(ct);

        // One id more than the limit is read from FTS; the merge below still trims the result to
        // the limit, but the extra id is part of the ftsIds set that CountUnion checks label hits
        // against.
        var ftsIdStrings = await FtsQueryAsync(conn, "presentations_fts", "rowid", ftsQuery, limit + 1, ct);
        _logger.LogInformation("Presentations FTS: {N} ids for query {Q}", ftsIdStrings.Count, ftsQuery);

        var ftsIds = ftsIdStrings.Select(int.Parse).ToList();

        var labelIds = await SearchPresentationIdsByLabelAsync(db, rawQuery, limit, ct);

        var mergedIds = MergePresentationIds(ftsIds, labelIds, limit);
        // Nothing from either strategy means no entity query and a total of 0.
        if (mergedIds.Count == 0) return ([], 0);

        var entities = (await db.Presentations.AsNoTracking()
            .Where(p => mergedIds.Contains(p.Id))
            .ToListAsync(ct))
            .ToDictionary(p => p.Id);

        var items = new List<SearchResultItem>(mergedIds.Count);
        foreach (var id in mergedIds)
        {
            // An FTS id whose presentation row is gone is skipped, so items can be shorter than
            // mergedIds.
            if (!entities.TryGetValue(id, out var p)) continue;
            items.Add(new SearchResultItem
            {
                Type = SearchResultType.Presentation,
                Id = p.Id.ToString(),
                Title = p.Name,
                Subtitle = p.Description,
                Detail = p.Type,
                ThumbnailUrl = p.ThumbnailUrl,
                BadgeText = p.Status,
            });
        }

        var total = CountUnion(await FtsCountAsync(conn, "presentations_fts", ftsQuery, ct), ftsIds, labelIds);
        return (items, total);
    }

    /// <summary>
    /// Case-insensitive lookup against Label.Name/Slug; returns the IDs of
    /// unexpired presentations whose presentation-label cross-ref points at one of
    /// the matching labels.  Uses the shared
    /// <see cref="Helpers.PresentationLabelFilter.MatchesNameOrSlug"/> predicate.
    /// </summary>
    private async Task<List<int>> SearchPresentationIdsByLabelAsync(
        ZaltaNixDbContext db, string query, int limit, CancellationToken ct)
    {
        var needle = query.Trim();
        if (string.IsNullOrEmpty(needle)) return [];

        // Fetch all labels, then filter in C# with the shared predicate.
        var allLabels = await db.Labels.AsNoTracking()
            .Select(l => new { l.Id, l.Name, l.Slug })
            .ToListAsync(ct);

        var matchingLabelIds = allLabels
            .Where(l => Helpers.PresentationLabelFilter.MatchesNameOrSlug(l.Name, l.Slug, needle))
            .Select(l => l.Id)
            .ToList();

        if (matchingLabelIds.Count == 0) return [];

        // Presentations with no ExpiresAt, or one still in the future in UTC, count as unexpired;
        // others are dropped from label results.
        var now = DateTime.UtcNow;
        return await db.PresentationLabels.AsNoTracking()
            .Where(pl => matchingLabelIds.Contains(pl.LabelId))
            .Join(db.Presentations.AsNoTracking(),
                pl => pl.PresentationId,
                p => p.Id,
                (_, p) => p)
            .Where(p => p.ExpiresAt == null || p.ExpiresAt > now)
            .Select(p => p.Id)
            .Distinct()
            .Take(limit)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Combine FTS-ranked IDs and case-insensitive label-match IDs while
    /// preserving FTS order, deduplicating, and bounding to <paramref name="limit"/>.
    /// </summary>
    private static List<int> MergePresentationIds(IEnumerable<int> ftsIds, IReadOnlyList<int> labelIds, int limit)
    {
        var merged = new List<int>(limit);
        var seen = new HashSet<int>();
        foreach (var id in ftsIds.Concat(labelIds))
        {
            if (!seen.Add(id)) continue;
            merged.Add(id);
            if (merged.Count >= limit) break;
        }
        return merged;
    }

    /// <summary>
    /// Compute the union total of FTS hits and label hits without
    /// double-counting overlap.
    /// </summary>
    private static int CountUnion(int ftsCount, IReadOnlyList<int> ftsIds, IReadOnlyList<int> labelIds)
    {
        var ftsSet = ftsIds.ToHashSet();
        var labelUnique = 0;
        foreach (var id in labelIds)
            if (ftsSet.Add(id)) labelUnique++;
        return ftsCount + labelUnique;
    }

    private async Task<(List<SearchResultItem>, int)> SearchContactsAsync(
        string ftsQuery, int limit, CancellationToken ct)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        var conn = db.Database.GetDbConnection();
        await conn.OpenAsync(ct);

        // rowid in user_contacts_fts corresponds to UserContacts.Id (int).
        var ids = await FtsQueryAsync(conn, "user_contacts_fts", "rowid", ftsQuery, limit, ct);
        // No FTS hits skips the entity query and the count query and reports total 0.
        if (ids.Count == 0) return ([], 0);

        var intIds = ids.Select(int.Parse).ToList();
        // Items follow the order this entity query returns, not the FTS order.
        var contacts = await db.UserContacts.AsNoTracking()
            .Where(c => intIds.Contains(c.Id))
            .ToListAsync(ct);

        var items = contacts.Select(c => new SearchResultItem
        {
            Type = SearchResultType.Contact,
            Id = c.Id.ToString(),
            Title = c.Name ?? ($"{c.FirstName} {c.LastName}").Trim(),
            Subtitle = c.Email,
            Detail = string.Join(" · ", new[] { c.CompanyName, c.Title }.Where(s => !string.IsNullOrEmpty(s))),
            Email = c.Email,
        }).ToList();

        var total = await FtsCountAsync(conn, "user_contacts_fts", ftsQuery, ct);
        return (items, total);
    }

    private async Task<(List<SearchResultItem>, int)> SearchAttendeesAsync(
        string ftsQuery, int limit, CancellationToken ct)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        var conn = db.Database.GetDbConnection();
        await conn.OpenAsync(ct);

        // The attendee Id lives in the attendee_id column.
        var ids = await FtsQueryAsync(conn, "attendees_fts", "attendee_id", ftsQuery, limit, ct);
        if (ids.Count == 0) return ([], 0);

        var attendees = await db.Attendees.AsNoTracking()
            .Where(a => ids.Contains(a.Id))
            .ToListAsync(ct);

        // Event names are fetched in one query for all distinct events of the found attendees
        // rather than once per attendee.
        var eventIds = attendees.Select(a => a.EventId).Distinct().ToList();
        var eventMap = await db.Events.AsNoTracking()
            .Where(e => eventIds.Contains(e.Id))
            .Select(e => new { e.Id, e.Name })
            .ToDictionaryAsync(e => e.Id, e => e.Name, ct);

        var items = attendees.Select(a => new SearchResultItem
        {
            Type = SearchResultType.Attendee,
            Id = a.Id,
            Title = a.DisplayName,
            Subtitle = a.Email,
            Detail = string.Join(" · ",
                new[] { eventMap.GetValueOrDefault(a.EventId, string.Empty), a.Company }
                    .Where(s => !string.IsNullOrEmpty(s))),
            Email = a.Email,
            EventId = a.EventId,
        }).ToList();

        var total = await FtsCountAsync(conn, "attendees_fts", ftsQuery, ct);
        return (items, total);
    }

    private async Task<(List<SearchResultItem>, int)> SearchCustomersAsync(
        string ftsQuery, int limit, CancellationToken ct)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
        var conn = db.Database.GetDbConnection();
        await conn.OpenAsync(ct);

        // customers_fts stores the customer's string Id in customer_id.
        var ids = await FtsQueryAsync(conn, "customers_fts", "customer_id", ftsQuery, limit, ct);
        if (ids.Count == 0) return ([], 0);

        var customers = await db.Customers.AsNoTracking()
            .Where(c => ids.Contains(c.Id))
            .ToListAsync(ct);

        var items = customers.Select(c => new SearchResultItem
        {
            Type = SearchResultType.Customer,
            Id = c.Id,
            Title = c.Name,
            Subtitle = c.Specialty,
            Detail = c.RelatedObjectName,
            IsCurrent = c.IsCurrent,
        }).ToList();

        var total = await FtsCountAsync(conn, "customers_fts", ftsQuery, ct);
        return (items, total);
    }

    /// <summary>
    /// Returns the first limit values of idColumn for rows matching the FTS expression, as strings.
    /// Table and column names are spliced into the SQL text, while the match text and limit are
    /// bound as parameters; every caller in this class passes fixed literals for the names.
    /// </summary>
    private static async Task<List<string>> FtsQueryAsync(
        System.Data.IDbConnection conn,
        string ftsTable,
        string idColumn,
        string ftsQuery,
        int limit,
        CancellationToken ct)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = $"SELECT {idColumn} FROM {ftsTable} WHERE {ftsTable} MATCH @q LIMIT @l";
        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@q";
        p1.Value = ftsQuery;
        cmd.Parameters.Add(p1);
        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@l";
        p2.Value = limit;
        cmd.Parameters.Add(p2);

        var ids = new List<string>();
        // The cast to DbCommand is needed because IDbCommand has no async reader method.
        using var reader = await ((System.Data.Common.DbCommand)cmd).ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
            ids.Add(reader.GetValue(0)?.ToString() ?? string.Empty);
        return ids;
    }

    /// <summary>
    /// Counts every row matching the FTS expression with no limit; this is the section total shown
    /// next to the capped item list.
    /// </summary>
    private static async Task<int> FtsCountAsync(
        System.Data.IDbConnection conn, string ftsTable, string ftsQuery, CancellationToken ct)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = $"SELECT COUNT(*) FROM {ftsTable} WHERE {ftsTable} MATCH @q";
        var p = cmd.CreateParameter();
        p.ParameterName = "@q";
        p.Value = ftsQuery;
        cmd.Parameters.Add(p);
        var scalar = await ((System.Data.Common.DbCommand)cmd).ExecuteScalarAsync(ct);
        // SQLite returns COUNT(*) as a 64-bit value; Convert.ToInt32 narrows it, and a null scalar
        // becomes 0.
        return Convert.ToInt32(scalar ?? 0);
    }

    /// <summary>Rebuild the presentations FTS index from scratch; safe to call from any thread.</summary>
    public async Task RebuildPresentationFtsAsync(CancellationToken ct = default)
    {
        try
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
            // Inserting the table's own name with the value 'rebuild' is the FTS5 command that
            // rebuilds the index from its content table.
            await db.Database.ExecuteSqlRawAsync("INSERT INTO presentations_fts(presentations_fts) VALUES('rebuild')", ct);
            _logger.LogInformation("Rebuilt presentations FTS");
        }
        catch (Exception ex)
        {
            // Failures are logged as warnings and swallowed, so callers never learn whether the
            // rebuild succeeded.
            _logger.LogWarning(ex, "Failed to rebuild presentations FTS");
        }
    }

    /// <summary>Rebuild the contacts FTS index from scratch; safe to call from any thread.</summary>
    public async Task RebuildContactFtsAsync(CancellationToken ct = default)
    {
        try
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
            // Same FTS5 'rebuild' command as for presentations, here applied to the contacts
            // index.
            await db.Database.ExecuteSqlRawAsync("INSERT INTO user_contacts_fts(user_contacts_fts) VALUES('rebuild')", ct);
            _logger.LogInformation("Rebuilt contacts FTS");
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to rebuild contacts FTS");
        }
    }

    /// <summary>
    /// Repopulate the attendees FTS index from the Attendees table.
    /// </summary>
    public async Task RebuildAttendeeFtsAsync(CancellationToken ct = default)
    {
        try
        {
            // Unlike the other two rebuilds, this one copies rows from Attendees itself instead of
            // using the FTS5 'rebuild' command.
            await using var db = await _dbContextFactory.CreateDbContextAsync(ct);
            // Clear the index, then insert all attendee rows.
            await db.Database.ExecuteSqlRawAsync("DELETE FROM attendees_fts", ct);
            // COALESCE stores null columns as empty strings in the index; the column list and the
            // SELECT list must stay in the same order, since values are matched by position.
            await db.Database.ExecuteSqlRawAsync(
                "INSERT INTO attendees_fts(attendee_id, name, first_name, last_name, email, company, title, degree, designation, specialty, note)\r\n" +
                "SELECT Id,\r\n" +
                "    COALESCE(Name,''), COALESCE(FirstName,''), COALESCE(LastName,''),\r\n" +
                "    COALESCE(Email,''), COALESCE(Company,''), COALESCE(Title,''),\r\n" +
                "    COALESCE(Degree,''), COALESCE(Designation,''), COALESCE(Specialty,''),\r\n" +
                "    COALESCE(Note,'')\r\n" +
                "FROM Attendees",
                ct);
        }
        catch (Exception ex)
        {
            // Cancellation and SQL errors land here alike, so the method always completes
            // normally.
            _logger.LogWarning(ex, "Failed to rebuild attendees FTS");
        }
    }
}
