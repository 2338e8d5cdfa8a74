/*
 * Property-change hooks of ContentViewModel: each re-raises notifications for the computed
 * properties that depend on the changed field. A few also store a view preference without awaiting
 * it, restart the search debounce, or clear the catalog error when its bar is closed.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

// The property-change hooks of ContentViewModel (carried over from ContentViewModel.5.cs, which stays out of the build).
public sealed partial class ContentViewModel
{
    /// <summary>
    /// A new or cleared failure changes all three computed failure properties at once, so each is
    /// re-raised for its bindings.
    /// </summary>
    partial void OnLastDownloadFailureChanged(DownloadFailure? value)
    {
        OnPropertyChanged(nameof(HasDownloadFailure));
        OnPropertyChanged(nameof(DownloadFailureTitle));
        OnPropertyChanged(nameof(DownloadFailureMessage));
    }

    partial void OnIsFolderTreeOpenChanged(bool value)
    {
        OnPropertyChanged(nameof(FolderTreePaneWidth));
        OnPropertyChanged(nameof(FolderTreeToggleIcon));
        OnPropertyChanged(nameof(FolderTreeToggleName));
        // The setting is saved without awaiting, so the pane toggles at once while the preference
        // is being stored.
        _ = _settings.SetValueAsync("content_folder_tree_open", value);
    }

    partial void OnCatalogErrorInfoBarOpenChanged(bool value)
    {
        // Only a close of the bar (false) clears the error, and only while
        // _suppressCatalogBarPulse is false and an error is still set; opening the bar leaves the
        // error as it is.
        if (value || _suppressCatalogBarPulse || !HasError)
        {
            return;
        }

        ClearCatalogError();
    }

    partial void OnIsLoadingChanged(bool value)
    {
        SyncIsEmpty();
    }

    partial void OnIsRefreshingChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowCatalogUpdatingOverlay));
    }

    partial void OnIsBackgroundCatalogSyncingChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowCatalogUpdatingOverlay));
    }

    partial void OnSearchTextChanged(string value)
    {
        // The timer is created on the first change and reused after that. Stopping and restarting
        // it moves the tick to 300 ms after the latest edit, so typing "abc" quickly gives one
        // tick, not three. Removing the handler before adding it keeps exactly one subscription.
        _searchDebounceTimer ??= new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
        _searchDebounceTimer.Stop();
        _searchDebounceTimer.Tick -= SearchDebounce_Tick;
        _searchDebounceTimer.Tick += SearchDebounce_Tick;
        _searchDebounceTimer.Start();
    }

    partial void OnHasSearchQueryChanged(bool value)
    {
        NotifyPlaylistEdits();
    }

    partial void OnPresentationsChanged(ObservableCollection<PresentationCardViewModel> value)
    {
        NotifyPresentationLayout();
    }

    partial void OnCurrentSpecialFolderIdChanged(int? value)
    {
        NotifyPlaylistEdits();
    }

    partial void OnHasDataChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowCatalogUpdatingOverlay));
        SyncIsEmpty();
    }

    partial void OnIsGridViewChanged(bool value)
    {
        _ = _settings.SetValueAsync("content_view_mode_grid", value);
        NotifyPresentationLayout();
    }
}
