namespace ZaltaNix.Helpers;

/// <summary>
/// Keyset (cursor) pagination state for an endless-scrolling Collection view: the server returns a
/// <c>NextCursor</c> alongside each page of rows; the client threads that exact value into the next
/// request. A null / empty cursor means the last page.
///
/// Two correctness guards keep the rows and the cursor in lockstep:
///   - single-flight (<see cref="IsLoadingMore"/>) — at most one fetch-more call per MVVM instance.
///     A second scroll event while the first is in flight is dropped, else both fetches would
///     carry the same cursor and the server would return the same rows twice.
///   - generation (<see cref="Generation"/>) — bumped by <see cref="BeginReset"/> (every full search
///     / refresh). If the user retypes before an in-flight fetch-more returns, <see cref="ShouldDrop"/>
///     detects the stale generation so that page is discarded instead of clobbering a newer search.
/// </summary>
public sealed class CursorPageState
{
    /// <summary>Opaque cursor for the next page, or null/empty once the last page has loaded.</summary>
    public string? NextCursor { get; private set; }

    /// <summary>True while another page exists (a non-empty cursor was returned).</summary>
    public bool HasMore => !string.IsNullOrEmpty(NextCursor);

    /// <summary>True while a fetch-more call is in flight — single-flight guard.</summary>
    public bool IsLoadingMore { get; private set; }

    /// <summary>Monotonic search-generation token, bumped by <see cref="BeginReset"/>.</summary>
    public int Generation { get; private set; }

    /// <summary>
    /// Begins a fresh result set (a full search or refresh): clears the accumulated cursor and bumps
    /// the generation so any older in-flight fetch-more page is discarded on arrival. Also clears
    /// <see cref="IsLoadingMore"/> in case a stale fetch left the flag set.
    /// </summary>
    public int BeginReset()
    {
        // The in-flight flag is cleared because the fetch it guarded now belongs to an old
        // generation. Its page will be dropped through ShouldDrop, and no EndAppend call is needed
        // to unblock the next append.
        IsLoadingMore = false;
        NextCursor = null;
        // The pre-increment returns the new generation. Callers capture this value and later pass
        // it to ShouldDrop; for example, a fetch started under 3 is dropped once a reset has made
        // it 4.
        return ++Generation;
    }

    /// <summary>
    /// Marks fetch-more as in flight if none is and a next page exists. Returns false when the call
    /// should be dropped — a fetch is already running, or there are no more pages.
    /// </summary>
    public bool TryBeginAppend()
    {
        // After a reset, NextCursor stays null until the first page lands via ApplyPage, so no
        // append can start before the first page of a new search.
        if (IsLoadingMore || string.IsNullOrEmpty(NextCursor)) return false;
        IsLoadingMore = true;
        return true;
    }

    /// <summary>Lands a fetched page: stores the page's next cursor and drops the in-flight flag.</summary>
    public void ApplyPage(string? nextCursor)
    {
        // An empty cursor is normalized to null, so "" and null both mean the last page and
        // HasMore becomes false.
        NextCursor = string.IsNullOrEmpty(nextCursor) ? null : nextCursor;
        IsLoadingMore = false;
    }

    /// <summary>True when a fetched page belongs to a superseded search and must be discarded.</summary>
    public bool ShouldDrop(int generation) => generation != Generation;

    /// <summary>Releases the in-flight flag when a fetch-more page is dropped (stale resolution).</summary>
    public void EndAppend() => IsLoadingMore = false;
}
