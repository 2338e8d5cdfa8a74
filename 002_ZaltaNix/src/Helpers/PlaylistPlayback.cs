namespace ZaltaNix.Helpers;

/// <summary>
/// The playlist that is running right now, and where inside it the playback is.
/// </summary>
public sealed class PlaylistPlayback
{
    private PlaylistPlayback(int localId, IReadOnlyList<int> presentationIds, int currentId)
    {
        LocalId = localId;
        PresentationIds = presentationIds;
        CurrentId = currentId;
    }

    /// <summary>
    /// The stored playlist row this session was started from.
    /// </summary>
    public int LocalId { get; }

    /// <summary>
    /// The playlist's Presentation ids in playlist order, duplicates included.
    /// </summary>
    public IReadOnlyList<int> PresentationIds { get; }

    /// <summary>
    /// The Presentation currently playing.
    /// </summary>
    public int CurrentId { get; }

    private int? Position { get; init; }

    /// <summary>Where <see cref="CurrentId"/> sits in <see cref="PresentationIds"/>, or null.</summary>
    public int? CurrentIndex
    {
        get
        {
            if (Position is { } position)
            {
                return position;
            }

            // Duplicates are allowed, so without a known position the first occurrence is used,
            // e.g. ids [4, 7, 4] with current 4 give index 0.
            for (int i = 0; i < PresentationIds.Count; i++)
            {
                if (PresentationIds[i] == CurrentId)
                {
                    return i;
                }
            }

            return null;
        }
    }

    /// <summary>The Presentation before <see cref="CurrentId"/>, or null at the top.</summary>
    public int? PreviousId
    {
        get
        {
            int? index = CurrentIndex;
            // Index 0 and a null index both give null.
            return index is > 0 ? PresentationIds[index.Value - 1] : null;
        }
    }

    /// <summary>The Presentation after <see cref="CurrentId"/>, or null at the bottom.</summary>
    public int? NextId
    {
        get
        {
            int? index = CurrentIndex;
            // A null index from a current id missing in the list also gives null.
            return index is { } position && position + 1 < PresentationIds.Count
                ? PresentationIds[position + 1]
                : null;
        }
    }

    /// <summary>True when there is a presentation before the current one.</summary>
    public bool CanGoPrevious => PreviousId is not null;

    /// <summary>True when there is a presentation after the current one.</summary>
    public bool CanGoNext => NextId is not null;

    /// <summary>
    /// Whether there is anything to present: false for no or an empty list.
    /// </summary>
    public static bool CanPresent(IReadOnlyList<int>? presentationIds) =>
        presentationIds is { Count: > 0 };

    /// <summary>
    /// The session for <paramref name="presentationId"/> inside
    /// <paramref name="presentationIds"/>, or null when the playlist does not
    /// carry that Presentation.
    /// </summary>
    /// <param name="localId">
    /// The playlist's stored id. A playlist without a positive id never becomes a session.
    /// </param>
    public static PlaylistPlayback? Session(
        int localId,
        IReadOnlyList<int> presentationIds,
        int presentationId) =>
        localId <= 0 || !Contains(presentationIds, presentationId)
            ? null
            : new PlaylistPlayback(localId, presentationIds, presentationId);

    /// <summary>
    /// The row id when <paramref name="presentationId"/> is the current Presentation,
    /// otherwise null.
    /// </summary>
    public int? LocalIdFor(int presentationId) =>
        CurrentId == presentationId ? LocalId : null;

    /// <summary>
    /// This session moved to <paramref name="presentationId"/>, or null when the playlist
    /// does not contain it.
    /// </summary>
    /// <param name="index">
    /// The slot stepped to, e.g. <see cref="CurrentIndex"/> + 1 for next; it decides which copy of a
    /// repeated id is meant.
    /// </param>
    public PlaylistPlayback? MovingTo(int presentationId, int? index = null) =>
        Contains(PresentationIds, presentationId)
            ? new PlaylistPlayback(LocalId, PresentationIds, presentationId)
            {
                Position = index is >= 0 && index < PresentationIds.Count && PresentationIds[index.Value] == presentationId
                    ? index
                    : PositionFor(presentationId)
            }
            : null;

    private int? PositionFor(int presentationId)
    {
        // Without a slot, moving to the id already playing keeps the current copy.
        if (presentationId == CurrentId)
        {
            return CurrentIndex;
        }

        if (CurrentIndex is { } index)
        {
            if (index + 1 < PresentationIds.Count && PresentationIds[index + 1] == presentationId)
            {
                return index + 1;
            }

            if (index > 0 && PresentationIds[index - 1] == presentationId)
            {
                return index - 1;
            }
        }

        return null;
    }

    /// <summary>
    /// The stored value, trimmed, when it is a D-form GUID in any letter case; otherwise null.
    /// </summary>
    public static string? EventPlaylistUuid(string? stored)
    {
        if (string.IsNullOrWhiteSpace(stored))
        {
            return null;
        }

        string uuid = stored.Trim();

        // The D form is the hyphenated 36-character layout; braces or the plain 32-digit form are
        // rejected. The trimmed text is returned as written, not normalised.
        return Guid.TryParseExact(uuid, "D", out _)
            ? uuid
            : null;
    }

    private static bool Contains(IReadOnlyList<int> ids, int presentationId)
    {
        for (int i = 0; i < ids.Count; i++)
        {
            if (ids[i] == presentationId)
            {
                return true;
            }
        }

        return false;
    }
}
