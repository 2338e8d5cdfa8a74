using GenHTTP.Api.Content;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.IO;

using System.Text.Json;

namespace ZaltaNix.Services;

/// <summary>
/// Shared parsing and envelope helpers for local-first Bridge list controllers: paginate
/// local SQLite-backed GETs on this 127.0.0.1 Bridge instead of returning unbounded JSON arrays.
/// </summary>
/// <remarks>
/// Cursor semantics: opaque token, fetch limit+1, emit next only when more data exists.
/// </remarks>
public static class BridgeListPaging
{
    /// <summary>
    /// Inclusive bounds checked by Parse; an out-of-range limit yields InvalidLimit rather than
    /// being clamped.
    /// </summary>
    public const int MinLimit = 1;
    public const int MaxLimit = 5000;

    public enum CursorKind
    {
        StringId,
        IntegerId
    }

    public sealed record PageRequest(string? Cursor, int Limit);

    public readonly struct Result<T, TError>
    {
        public bool IsSuccess { get; }
        public T? Value { get; }
        public TError? Error { get; }

        private Result(bool ok, T? value, TError? error)
        {
            IsSuccess = ok;
            Value = value;
            Error = error;
        }

        public static Result<T, TError> Success(T value) => new(true, value, default);

        public static Result<T, TError> Failure(TError error) => new(false, default, error);
    }

    public sealed record Row(string Id, object Json);

    public enum PagingError
    {
        MissingLimit,
        InvalidLimit,
        InvalidCursor
    }

    /// <summary>
    /// Parses <c>limit</c> and <c>cursor</c> from a query-string dictionary. <c>limit</c> is required;
    /// <c>cursor</c> is optional (omit or blank for the first page), e.g. <c>?limit=42</c> for the
    /// first request and <c>?limit=42&amp;cursor=…</c> for continuation.
    /// </summary>
    public static Result<PageRequest, PagingError> Parse(
        IEnumerable<KeyValuePair<string, string?>>? query,
        CursorKind cursorKind)
    {
        string? limitRaw = null;
        string? cursorRaw = null;

        if (query is not null)
        {
            foreach (var kv in query)
            {
                // Keys match case-insensitively and a repeated key keeps its last value, so
                // "?limit=5&LIMIT=9" parses as 9.
                if (kv.Key.Equals("limit", StringComparison.OrdinalIgnoreCase))
                    limitRaw = kv.Value;
                else if (kv.Key.Equals("cursor", StringComparison.OrdinalIgnoreCase))
                    cursorRaw = kv.Value;
            }
        }

        // A present but empty limit is not null, so it fails as InvalidLimit, not MissingLimit.
        if (limitRaw is null)
            return Result<PageRequest, PagingError>.Failure(PagingError.MissingLimit);

        // int.TryParse rejects non-numeric, fractional and overflowing text, so "0", "5001", "1.5"
        // and "9999999999" all map to InvalidLimit.
        if (!int.TryParse(limitRaw, out var limit) || limit < MinLimit || limit > MaxLimit)
            return Result<PageRequest, PagingError>.Failure(PagingError.InvalidLimit);

        // Empty cursor is treated as absent and starts from the first page.
        if (string.IsNullOrEmpty(cursorRaw))
            return Result<PageRequest, PagingError>.Success(new PageRequest(null, limit));

        switch (cursorKind)
        {
            case CursorKind.StringId:
                // Opaque; repository treats as lexical id threshold exclusive (id > cursor ORDER BY id ASC)
                return Result<PageRequest, PagingError>.Success(new PageRequest(cursorRaw, limit));
            case CursorKind.IntegerId:
                if (!int.TryParse(cursorRaw, out var intCursor) || intCursor < 0)
                    return Result<PageRequest, PagingError>.Failure(PagingError.InvalidCursor);
                // Re-emitting the parsed value normalises the text, e.g. "007" becomes "7";
                // negative ids are rejected.
                return Result<PageRequest, PagingError>.Success(new PageRequest(intCursor.ToString(), limit));
            default:
                return Result<PageRequest, PagingError>.Failure(PagingError.InvalidCursor);
        }
    }

    /// <summary>
    /// Takes the fetch result (<c>limit + 1</c> rows) and returns the visible page plus the next cursor.
    /// The cursor is the id of the last visible row when an extra sentinel row was fetched.
    /// </summary>
    public static (IReadOnlyList<Row> Visible, string? NextCursor) Slice(IReadOnlyList<Row> fetched, int limit)
    {
        // Callers fetch limit + 1 rows; the extra row only signals that more data exists and is
        // never shown. With limit 3 and 4 rows fetched, 3 are visible and next is the third row's
        // id.
        var visible = fetched.Count > limit
            ? fetched.Take(limit).ToList()
            : fetched;
        // The visible.Count check keeps a limit of 0 from indexing an empty list.
        string? next = fetched.Count > limit && visible.Count > 0
            ? visible[^1].Id
            : null;
        return (visible, next);
    }

    public static object MakeEnvelope(IReadOnlyList<object> data, string? next) =>
        new { data, meta = new { pagination = new { count = data.Count, next = (object?)next } } };

    public static object MakeEnvelope(IReadOnlyList<Row> rows, string? next) =>
        MakeEnvelope(rows.Select(r => r.Json).ToList(), next);

    public static void ThrowPagingError(PagingError error)
    {
        var (code, message) = error switch
        {
            PagingError.MissingLimit =>
                ("missing_limit",
                    $"Query parameter 'limit' is required (integer {MinLimit}…{MaxLimit})"),
            PagingError.InvalidLimit =>
                ("invalid_limit",
                    $"Query parameter 'limit' must be an integer from {MinLimit} to {MaxLimit}"),
            PagingError.InvalidCursor =>
                ("invalid_cursor", "Query parameter 'cursor' is invalid for this resource"),
            _ =>
                ("invalid_limit", "Invalid paging parameters")
        };
        ThrowBadRequest(code, message);
    }

    public static void ThrowBadRequest(string code, string message)
    {
        var json = JsonSerializer.Serialize(new { error = code, message });
        // The ProviderException carries the JSON body, so clients get { error, message } instead
        // of a plain-text 400.
        throw new ProviderException(
            ResponseStatus.BadRequest,
            message,
            builder => builder.Content(json, ContentType.ApplicationJson));
    }
}
