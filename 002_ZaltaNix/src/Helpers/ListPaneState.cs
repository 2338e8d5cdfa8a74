using System;
using System.Collections.Generic;
using System.Text;

namespace ZaltaNix.Helpers;

/// <summary>
/// Pure decision for which mutually-exclusive pane a list shows: loading overlay,
/// empty text, no-search-matches text, offline empty, or the list itself.
/// </summary>
/// <remarks>
/// The offline-empty state takes precedence over every other pane, and an error
/// hides the loading overlay, the empty texts and the list.
/// </remarks>
public readonly struct ListPaneState : IEquatable<ListPaneState>
{
    public ListPaneState(bool ShowLoadingOverlay, bool ShowEmpty, bool ShowNoSearchMatches, bool ShowOfflineEmpty, bool ShowList)
    {
        this.ShowLoadingOverlay = ShowLoadingOverlay;
        this.ShowEmpty = ShowEmpty;
        this.ShowNoSearchMatches = ShowNoSearchMatches;
        this.ShowOfflineEmpty = ShowOfflineEmpty;
        this.ShowList = ShowList;
    }

    /// <summary>The blocking spinner, shown while the first page is in flight and nothing has loaded yet.</summary>
    public bool ShowLoadingOverlay { get; init; }

    /// <summary>Not loading, nothing to show.</summary>
    public bool ShowEmpty { get; init; }

    /// <summary>Not loading, but the visible rows were filtered down to nothing.</summary>
    public bool ShowNoSearchMatches { get; init; }

    /// <summary>Offline with nothing backed — overrides every other pane.</summary>
    public bool ShowOfflineEmpty { get; init; }

    /// <summary>The list itself: not offline-empty, no error, and at least one visible row.</summary>
    public bool ShowList { get; init; }

    public static ListPaneState Compute(bool isLoading, int totalCount, int visibleCount, bool isOffline = false, bool hasCompletedInitialLoad = false, bool hasError = false)
    {
        // Counts of zero or below count as nothing.
        bool nothingBacked = totalCount <= 0;
        bool nothingVisible = visibleCount <= 0;
        // Offline with nothing backed: not gated on isLoading, so a failing fetch while
        // offline shows the offline pane rather than the spinner.
        bool offlineEmpty = isOffline && nothingBacked;

        // The spinner only covers the first load; a later reload with an empty result keeps the
        // existing panes instead of blocking.
        bool showLoadingOverlay = !offlineEmpty && !hasError && isLoading && nothingBacked && !hasCompletedInitialLoad;
        // Empty shows only when loading has finished, so the text does not flash during the fetch.
        bool showEmpty = !offlineEmpty && !showLoadingOverlay && nothingBacked && !isLoading && !hasError;
        // Needs backing rows but none visible, which is a filter miss rather than an empty source.
        bool showNoSearchMatches = !offlineEmpty && !showLoadingOverlay && !nothingBacked && !isLoading && nothingVisible && !hasError;
        // Not gated on isLoading, so rows already loaded stay visible during a refresh.
        bool showList = !offlineEmpty && !showLoadingOverlay && !nothingVisible && !hasError;

        return new ListPaneState(
            ShowLoadingOverlay: showLoadingOverlay,
            ShowEmpty: showEmpty,
            ShowNoSearchMatches: showNoSearchMatches,
            ShowOfflineEmpty: offlineEmpty,
            ShowList: showList);
    }

    public override string ToString()
    {
        var builder = new StringBuilder();
        builder.Append(nameof(ListPaneState));
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("ShowLoadingOverlay = ").Append(ShowLoadingOverlay.ToString());
        builder.Append(", ShowEmpty = ").Append(ShowEmpty.ToString());
        builder.Append(", ShowNoSearchMatches = ").Append(ShowNoSearchMatches.ToString());
        builder.Append(", ShowOfflineEmpty = ").Append(ShowOfflineEmpty.ToString());
        builder.Append(", ShowList = ").Append(ShowList.ToString());
        return true;
    }

    public static bool operator ==(ListPaneState left, ListPaneState right) => left.Equals(right);

    public static bool operator !=(ListPaneState left, ListPaneState right) => !(left == right);

    public override int GetHashCode()
    {
        var comparer = EqualityComparer<bool>.Default;
        int hash = comparer.GetHashCode(ShowLoadingOverlay);
        // Multiplies before each add so two states with the same set flags in other positions hash
        // differently.
        hash = (hash * -1521134295) + comparer.GetHashCode(ShowEmpty);
        hash = (hash * -1521134295) + comparer.GetHashCode(ShowNoSearchMatches);
        hash = (hash * -1521134295) + comparer.GetHashCode(ShowOfflineEmpty);
        hash = (hash * -1521134295) + comparer.GetHashCode(ShowList);
        return hash;
    }

    public override bool Equals(object? obj) => obj is ListPaneState other && Equals(other);

    public bool Equals(ListPaneState other)
        => ShowLoadingOverlay == other.ShowLoadingOverlay
           && ShowEmpty == other.ShowEmpty
           && ShowNoSearchMatches == other.ShowNoSearchMatches
           && ShowOfflineEmpty == other.ShowOfflineEmpty
           && ShowList == other.ShowList;

    public void Deconstruct(out bool ShowLoadingOverlay, out bool ShowEmpty, out bool ShowNoSearchMatches, out bool ShowOfflineEmpty, out bool ShowList)
    {
        ShowLoadingOverlay = this.ShowLoadingOverlay;
        ShowEmpty = this.ShowEmpty;
        ShowNoSearchMatches = this.ShowNoSearchMatches;
        ShowOfflineEmpty = this.ShowOfflineEmpty;
        ShowList = this.ShowList;
    }
}
