/*
 * Supplies the decisions and record builders for local search analytics. Callers use
 * HasActiveSearchQuery and the ShouldRecord methods to decide whether to log, then build unsynced
 * event and open entities tagged "windows". An open links back to its event through the event's
 * uuid and stores the opened item's rank in that event's results. Result id lists are stored as
 * JSON text through the generated serializer context.
 */
namespace ZaltaNix.Helpers;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

public static class PresentationSearchAnalytics
{
    /// <summary>
    /// Returns the zero-based position of the first match: id 7 in [3, 7, 9] gives 1, and an absent
    /// id gives null.
    /// </summary>
    public static int? ResultRank(int presentationId, IReadOnlyList<int> resultIds)
    {
        for (var i = 0; i < resultIds.Count; i++)
        {
            if (resultIds[i] == presentationId)
                return i;
        }

        return null;
    }

    /// <summary>
    /// A non-null active query counts even when it is empty; otherwise the search text needs at
    /// least one non-blank character.
    /// </summary>
    public static bool HasActiveSearchQuery(string? searchText, string? activeSearchQuery)
        => activeSearchQuery is not null || !string.IsNullOrWhiteSpace(searchText);

    public static bool ShouldRecordOpen(bool hasSearchQuery, string? searchEventUuid)
        => hasSearchQuery && !string.IsNullOrEmpty(searchEventUuid);

    public static bool ShouldRecordLocalSearchEvent(string trimmedQuery, int minimumQueryLength, bool presentationsIncluded)
        => presentationsIncluded && trimmedQuery.Length >= minimumQueryLength;

    public static bool ShouldLocalAuthorGridSearchEvent(bool remoteEnvelopeParsed) => !remoteEnvelopeParsed;

    /// <summary>
    /// Returns the same list unchanged when something is displayed and the remote list is
    /// non-empty, and null otherwise.
    /// </summary>
    public static IReadOnlyList<int>? AnalyticsHitIds(IReadOnlyList<int> remoteHitIds, int displayedCount)
    {
        if (displayedCount <= 0 || remoteHitIds.Count <= 0)
            return null;
        return remoteHitIds;
    }

    /// <summary>
    /// HitCount comes from the caller, while ReturnedCount is the length of the id list; an empty
    /// list is stored as null ids. The uuid and timestamp default to a new GUID and the current UTC
    /// Unix milliseconds, and passing them fixes both values.
    /// </summary>
    public static ZaltaNix.Data.Entities.PresentationSearchEventLocalEntity MakeLocalSearchEvent(
        string query,
        int hitCount,
        IReadOnlyList<int> resultPresentationIds,
        int? pageLimit = null,
        int pageOffset = 0,
        string? uuid = null,
        long? queriedAtMs = null)
        => new()
        {
            Uuid = uuid ?? Guid.NewGuid().ToString(),
            QueriedAtMs = queriedAtMs ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            QueryRaw = query,
            HitCount = hitCount,
            ReturnedCount = resultPresentationIds.Count,
            PageLimit = pageLimit,
            PageOffset = pageOffset,
            ResultPresentationIds = EncodeResultIds(resultPresentationIds.Count == 0 ? null : resultPresentationIds),
            Source = "windows",
            IsSynced = false,
        };

    public static ZaltaNix.Data.Entities.PresentationSearchOpenLocalEntity MakeLocalSearchOpen(
        string searchEventUuid,
        int presentationId,
        string query,
        int? resultRank,
        string? uuid = null,
        long? clickedAtMs = null)
        => new()
        {
            Uuid = uuid ?? Guid.NewGuid().ToString(),
            SearchEventUuid = searchEventUuid,
            PresentationId = presentationId,
            QueryRaw = query,
            ResultRank = resultRank,
            ClickedAtMs = clickedAtMs ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            Source = "windows",
            IsSynced = false,
        };

    public static ZaltaNix.Data.Entities.PresentationSearchOpenLocalEntity? MakeLocalSearchOpenIfNeeded(
        OpenFromSearchContext context,
        string? uuid = null,
        long? clickedAtMs = null)
    {
        // Returns null unless a query is active and the event uuid is non-empty, so no open is
        // recorded without its parent event.
        if (!ShouldRecordOpen(context.HasSearchQuery, context.SearchEventUuid) || string.IsNullOrEmpty(context.SearchEventUuid))
            return null;

        // A presentation missing from ResultIds gives a null rank, and the open is still recorded.
        var rank = ResultRank(context.PresentationId, context.ResultIds);
        return MakeLocalSearchOpen(
            context.SearchEventUuid,
            context.PresentationId,
            context.Query,
            rank,
            uuid,
            clickedAtMs);
    }

    public static string? EncodeResultIds(IReadOnlyList<int>? ids)
    {
        if (ids is null || ids.Count == 0)
            return null;
        // A List<int> is serialized directly, and other lists are copied first; [4, 2] becomes
        // "[4,2]".
        return JsonSerializer.Serialize(ids as List<int> ?? ids.ToList(), ZaltaNix.Serialization.ZaltaNixJsonContext.Default.ListInt32);
    }

    public static List<int>? DecodeResultIds(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;
        try
        {
            // Malformed JSON yields null instead of throwing, and so does the literal "null".
            return JsonSerializer.Deserialize(json, ZaltaNix.Serialization.ZaltaNixJsonContext.Default.ListInt32);
        }
        catch
        {
            return null;
        }
    }

    public static string Iso8601FromMilliseconds(long ms)
    {
        // For 0 this gives "1970-01-01T00:00:00.000Z", with milliseconds kept to three digits.
        var dto = DateTimeOffset.FromUnixTimeMilliseconds(ms).ToUniversalTime();
        return dto.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
    }

    public sealed class OpenFromSearchContext
    {
        public bool HasSearchQuery { get; init; }
        public string? SearchEventUuid { get; init; }
        public int PresentationId { get; init; }
        public string? Query { get; init; }
        /// <summary>
        /// Defaults to empty, so a context with no list set gives a null rank.
        /// </summary>
        public IReadOnlyList<int> ResultIds { get; init; } = Array.Empty<int>();
    }
}
