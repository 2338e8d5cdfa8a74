/*
 * The bulk download, folder tree, catalog error and view-mode state here is kept in sync by
 * property-change hooks that raise notices for derived properties, save UI choices to settings and
 * debounce search input. The commands show dialogs, pass work to services (content view, catalog,
 * download, bulk download, staged update, playlist, storage) and report results through snackbars.
 * Single downloads and staged updates are started without waiting for them. Their tasks are stored
 * in _activeDownloads by presentation Id and handed to TrackDownloadAsync. Catalog refresh, retry
 * and dismiss paths all reset error state through ClearCatalogError before or instead of syncing
 * again.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.Logging;
using Microsoft.Win32;

using ZaltaNix.Helpers;
using ZaltaNix.Services;
using ZaltaNix.Messages;
using CommunityToolkit.Mvvm.Messaging;
using ZaltaNix.Data.Entities;
using ZaltaNix.Services.Api;
using ZaltaNix.Views;
using ZaltaNix.Views.Pages;

using Wpf.Ui;
using Wpf.Ui.Controls;

namespace ZaltaNix.ViewModels;

public sealed partial class ContentViewModel : BaseViewModel
{
    #region Bulk download

    /// <summary>
    /// In this file only DismissBulkDownload writes the bulk download state: it resets both flags
    /// and empties the item list.
    /// </summary>
    [ObservableProperty]
    public partial bool IsBulkDownloading { get; set; }

    [ObservableProperty]
    public partial double BulkDownloadProgress { get; set; }

    [ObservableProperty]
    public partial string BulkDownloadStatus { get; set; } = string.Empty;

    [ObservableProperty]
    public partial ObservableCollection<BulkDownloadItemViewModel> BulkDownloadItems { get; set; } = [];

    [ObservableProperty]
    public partial bool IsBulkDownloadComplete { get; set; }

    [ObservableProperty]
    public partial int BulkDownloadSuccessCount { get; set; }

    [ObservableProperty]
    public partial int BulkDownloadFailureCount { get; set; }

    #endregion

    #region Download failure notification

    [ObservableProperty]
    public partial DownloadFailure? LastDownloadFailure { get; set; }

    /// <summary>
    /// HasDownloadFailure, DownloadFailureTitle and DownloadFailureMessage are recomputed from this
    /// value, so they get change notices here rather than from their own setters.
    /// </summary>
    partial void OnLastDownloadFailureChanged(DownloadFailure? value)
    {
        OnPropertyChanged(nameof(HasDownloadFailure));
        OnPropertyChanged(nameof(DownloadFailureTitle));
        OnPropertyChanged(nameof(DownloadFailureMessage));
    }

    #endregion

    #region Folder navigation

    [ObservableProperty]
    public partial ObservableCollection<ContentFolderTreeNode> FolderTreeRoots { get; set; } = [];

    [ObservableProperty]
    public partial bool IsFolderTreeOpen { get; set; }

    partial void OnIsFolderTreeOpenChanged(bool value)
    {
        OnPropertyChanged(nameof(FolderTreePaneWidth));
        OnPropertyChanged(nameof(FolderTreeToggleIcon));
        OnPropertyChanged(nameof(FolderTreeToggleName));
        // The write to settings is started but not awaited, so the setter does not wait for it.
        _ = _settings.SetValueAsync("content_folder_tree_open", value);
    }

    #endregion

    #region Catalog fetch error

    /// <summary>
    /// Clears the error only when the bar has just closed, no suppression is active and an error is
    /// shown. An opening bar, a suppressed close or a close with no error returns early.
    /// </summary>
    partial void OnCatalogErrorInfoBarOpenChanged(bool value)
    {
        if (value || _suppressCatalogBarPulse || !HasError)
        {
            return;
        }

        ClearCatalogError();
    }

    #endregion

    #region Property change hooks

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
        // The timer is created lazily once and reused for every keystroke.
        _searchDebounceTimer ??= new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
        // Each change restarts the 300 ms wait, so SearchDebounce_Tick runs only after typing
        // pauses. Typing "abc" with 100 ms gaps gives one tick, 300 ms after "c".
        _searchDebounceTimer.Stop();
        // Removing before adding keeps exactly one handler attached, although this runs on every
        // change.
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
        // The grid or list choice is saved without waiting, then layout-dependent properties are
        // renotified.
        _ = _settings.SetValueAsync("content_view_mode_grid", value);
        NotifyPresentationLayout();
    }

    #endregion

    [RelayCommand]
    private void SelectPresentation(PresentationEntity? data)
    {
        if (data is null)
        {
            return;
        }

        // An existing card with the same Id is reused. Otherwise a new card wraps the entity, so
        // items outside the current list can still open.
        PresentationCardViewModel? card = Presentations.FirstOrDefault(card => card.Data.Id == data.Id);
        card ??= new PresentationCardViewModel(data);
        OpenPresentation(card);
    }

    #region Play / Share / Export / Info / Catalog refresh

    [RelayCommand(CanExecute = nameof(CanExecutePresentPlaylist))]
    private async Task PresentPlaylistAsync()
    {
        // Returns when the playlist is null or has no items.
        if (PresentationPlaylist is not { Count: > 0 })
        {
            return;
        }

        // The spread hands the service a new collection, so later playlist edits do not change the
        // list already started.
        _presentationPlaylistService.Start([.. PresentationPlaylist]);
        NotifyPlaylistEdits();
    }

    [RelayCommand]
    private async Task SharePresentationAsync(PresentationEntity? data)
    {
        if (data is null)
        {
            return;
        }

        // Starts the dialog in the library folder, or in the storage service's fallback path when
        // that folder does not exist.
        string initialPath = _storageService.GetLibraryPath();
        if (!Directory.Exists(initialPath))
        {
            initialPath = _storageService.GetSafeInitialPath();
        }

        SaveFileDialog dialog = new()
        {
            Title = "Share Presentation File",
            DefaultExt = ".mlpkg",
            Filter = "ZaltaNix Package (*.mlpkg)|*.mlpkg",
            FileName = $"{data.Name}.mlpkg",
            InitialDirectory = initialPath,
            OverwritePrompt = true,
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        string destDir = Path.GetDirectoryName(dialog.FileName)!;
        _storageService.EnsureDirectory(destDir);
        // Sharing is tried only when connected and the item is downloaded. Any other case falls
        // through to the warning at the end.
        if (_platformCommunicator.IsConnected && data.IsDownloaded)
        {
            if (File.Exists(dialog.FileName))
            {
                // The dialog already confirmed overwriting, so the old file is removed before the
                // export writes to that path.
                File.Delete(dialog.FileName);
            }

            ApiResult<string?> exportResult = await _contentViewService.ExportPresentationAsync(data.Id, dialog.FileName);
            if (exportResult.IsSuccess)
            {
                _snackbarService.Show("Successfully Shared", "File has been shared successfully.", ControlAppearance.Success, new SymbolIcon(SymbolRegular.CheckmarkCircle24), TimeSpan.FromSeconds(2));
                return;
            }
            else if (!string.IsNullOrWhiteSpace(data.FileLocation) && File.Exists(data.FileLocation))
            {
                File.Copy(data.FileLocation, dialog.FileName, true);
                _snackbarService.Show("Successfully Shared", "File has been shared successfully.", ControlAppearance.Success, new SymbolIcon(SymbolRegular.CheckmarkCircle24), TimeSpan.FromSeconds(2));
                return;
            }
        }

        // Reached when disconnected, not downloaded, or when the export failed and no local file
        // exists.
        _snackbarService.Show("Warning", "Cannot share presentation, check if there are any connected devices.", ControlAppearance.Secondary, new SymbolIcon(SymbolRegular.Warning24), TimeSpan.FromSeconds(3));
    }

    /// <summary>
    /// Follows the same steps as sharing, but the dialog starts in the download path without
    /// checking that it exists.
    /// </summary>
    [RelayCommand]
    private async Task ExportPresentationAsync(PresentationEntity? data)
    {
        if (data is null)
        {
            return;
        }

        string downloadsPath = _storageService.GetDownloadPath();

        SaveFileDialog dialog = new()
        {
            Title = "Export Presentation File",
            DefaultExt = ".mlpkg",
            Filter = "ZaltaNix Package (*.mlpkg)|*.mlpkg",
            FileName = $"{data.Name}.mlpkg",
            InitialDirectory = downloadsPath,
            OverwritePrompt = true,
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        string destDir = Path.GetDirectoryName(dialog.FileName)!;
        _storageService.EnsureDirectory(destDir);
        if (_platformCommunicator.IsConnected && data.IsDownloaded)
        {
            if (File.Exists(dialog.FileName))
            {
                File.Delete(dialog.FileName);
            }

            ApiResult<string?> exportResult = await _contentViewService.ExportPresentationAsync(data.Id, dialog.FileName);
            if (exportResult.IsSuccess)
            {
                _snackbarService.Show("Successfully Exported", "File has been exported successfully.", ControlAppearance.Success, new SymbolIcon(SymbolRegular.CheckmarkCircle24), TimeSpan.FromSeconds(2));
                return;
            }
            else if (!string.IsNullOrWhiteSpace(data.FileLocation) && File.Exists(data.FileLocation))
            {
                File.Copy(data.FileLocation, dialog.FileName, true);
                _snackbarService.Show("Successfully Exported", "File has been exported successfully.", ControlAppearance.Success, new SymbolIcon(SymbolRegular.CheckmarkCircle24), TimeSpan.FromSeconds(2));
                return;
            }
        }

        _snackbarService.Show("Warning", "Cannot export presentation, check if there are any connected devices.", ControlAppearance.Secondary, new SymbolIcon(SymbolRegular.Warning24), TimeSpan.FromSeconds(3));
    }

    [RelayCommand]
    private async Task ShowPresentationInfoAsync(PresentationCardViewModel? card)
    {
        if (card is null)
        {
            return;
        }

        // Only orientation codes 0 and 1 ask for a page warmup task, and that call may still
        // return null.
        Task? warmupTask = card.Data.OrientationCode is 0 or 1 ? GetPageWarmupTask(card.Data) : null;
        if (warmupTask is not null)
        {
            // The transition window is reused while it is loaded; otherwise a new one is created.
            if (_presentationTransitionWindow is not { IsLoaded: true })
            {
                _presentationTransitionWindow = new PresentationTransitionWindow();
            }

            _presentationTransitionWindow.SetMessage("Downloading page data...");
            _presentationTransitionWindow.ShowWhenReady();

            try
            {
                await warmupTask;
            }
            finally
            {
                // In finally, so the window is dismissed even when the warmup throws. That
                // exception then propagates and the info pages are not generated.
                _presentationTransitionWindow.StartDismiss(msg =>
                    _uiMessenger.Send(new PresentationTransitionMessage(msg)));
            }
        }

        // The card opens only when info pages are generated. On failure, the service's message or
        // a default text is shown.
        GenerateInfoResult result = await _contentViewService.GenerateAndInsertInfoPagesAsync(card.Data);
        if (!result.Success)
        {
            _snackbarService.Show("Cannot Show Info", result.ErrorMessage ?? "An unexpected error occurred while preparing info pages.", ControlAppearance.Danger, new SymbolIcon(SymbolRegular.Warning24), TimeSpan.FromSeconds(3));
            return;
        }

        OpenPresentation(card);
    }

    [RelayCommand]
    private async Task RefreshDataAsync()
    {
        // Returns while a refresh is already running, so syncs triggered from the UI do not
        // overlap.
        if (IsRefreshing)
        {
            return;
        }

        IsRefreshing = true;

        await _contentViewService.RunFullSyncAsync();
        await LoadPresentationFromDatabaseAsync();

        IsRefreshing = false;
    }

    [RelayCommand]
    private async Task RetryCatalogFetchAsync()
    {
        // The error is cleared and the overlay is renotified before the sync, so the updating
        // overlay can show during the retry.
        ClearCatalogError();
        OnPropertyChanged(nameof(ShowCatalogUpdatingOverlay));

        await _contentViewService.RunFullSyncAsync();
        await LoadPresentationFromDatabaseAsync();
    }

    [RelayCommand]
    private void DismissCatalogError() => ClearCatalogError();

    /// <summary>
    /// Hide the catalog fetch failure card and reset the flags that could
    /// bring it back.
    /// </summary>
    private void ClearCatalogError()
    {
        // Both suppression flags are reset, so a later failure can show the card again.
        _suppressCatalogBarPulse = false;
        _suppressCatalogError = false;
        HasError = false;
        ErrorTitle = string.Empty;
        ErrorMessage = string.Empty;
        // The stored failure flag is cleared without waiting, alongside the in-memory error
        // fields.
        _ = _settings.SetValueAsync(SettingKeys.CatalogFetchFailed, false);
        ++_catalogCacheVersion;
        OnPropertyChanged(nameof(ShowCatalogUpdatingOverlay));
        SyncIsEmpty();
        NotifyPlaylistEdits();
    }

    #endregion

    #region Initial load / Reload from DB

    [RelayCommand]
    private async Task LoadInitialDataAsync()
    {
        // Loads the folder tree first, then the presentations, one after the other.
        await LoadFolderTreeAsync();
        await LoadPresentationFromDatabaseAsync();
    }

    [RelayCommand]
    private async Task ReloadFromDbAsync()
    {
        // The catalog service is marked as loading for the reload. The finally block clears the
        // mark even when a load throws.
        _catalogService.SetLoadInProgress(true);
        try
        {
            await LoadFolderTreeAsync();
            await LoadPresentationFromDatabaseAsync();
        }
        finally
        {
            _catalogService.SetLoadInProgress(false);
        }
    }

    #endregion

    #region Download / cancel / retry

    [RelayCommand]
    private Task DownloadAllAsync()
    {
        // The service gets a snapshot of the current cards and runs the work itself, so this
        // returns a completed task at once.
        _bulkDownloadService.Start([.. Presentations], _catalogService);
        UpdateDownloadedCount();
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void CancelAllDownloads()
    {
        _bulkDownloadService.Cancel();
    }

    [RelayCommand]
    private Task RetryFailedBulkDownloadsAsync()
    {
        // The service retries its failed items; the downloaded count is then refreshed right away.
        _bulkDownloadService.RetryFailed();
        UpdateDownloadedCount();
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void DismissBulkDownload()
    {
        IsBulkDownloading = false;
        IsBulkDownloadComplete = false;
        BulkDownloadItems.Clear();
    }

    /// <summary>
    /// Concurrent execution lets several items download at once. Each call only starts the work and
    /// returns a completed task.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private Task DownloadPresentationAsync(PresentationEntity? data)
    {
        // Items without a download key are skipped, and their status is not changed.
        if (data is null || string.IsNullOrWhiteSpace(data.PresentationDownload))
        {
            return Task.CompletedTask;
        }

        data.DownloadStatus = DownloadStatus.InProgress;
        Task task = _downloadService.DownloadPresentationAsync(data.PresentationDownload, _catalogService);
        // Stored by Id, so a newer task replaces an earlier one for the same presentation.
        // TrackDownloadAsync observes it.
        _activeDownloads[data.Id] = task;
        _ = TrackDownloadAsync(task, data);
        return Task.CompletedTask;
    }

    [RelayCommand]
    private Task RetryDownloadAsync(PresentationEntity? data)
    {
        if (data is null)
        {
            return Task.CompletedTask;
        }

        return DownloadPresentationAsync(data);
    }

    [RelayCommand]
    private async Task RetryAllFailedAsync()
    {
        // ToList takes a snapshot of failed items before restarting them, so status changes during
        // the loop do not affect which items are retried.
        List<PresentationEntity> failed = Presentations.Select(p => p.Data).Where(p => p.HasDownloadFailed).ToList();
        foreach (PresentationEntity data in failed)
        {
            // Each awaited call returns an already-completed task, so all failed items restart
            // without waiting for the previous ones to finish.
            await DownloadPresentationAsync(data);
        }
    }

    [RelayCommand]
    private void CancelPresentationDownload(PresentationEntity? data)
    {
        if (data is null)
        {
            return;
        }

        // Cancels by download key, stops tracking the task and resets the status to None.
        _downloadService.Cancel(data.PresentationDownload);
        _activeDownloads.Remove(data.Id);
        data.DownloadStatus = DownloadStatus.None;
    }

    [RelayCommand]
    private void StartStagedPresentationUpdate(PresentationEntity? data)
    {
        // Ignored during a refresh or while the item is already downloading or staging.
        if (data is null ||
            IsRefreshing ||
            data.DownloadStatus == DownloadStatus.InStagingProgress ||
            data.DownloadStatus == DownloadStatus.InProgress)
        {
            return;
        }

        // The update needs an existing presentation root on disk; otherwise an error snackbar is
        // shown.
        if (!_storageService.TryGetPresentationRoot(data.PresentationDownload, out string presentationRoot) ||
            !Directory.Exists(presentationRoot))
        {
            _snackbarService.Show(
                "Update Unavailable",
                "This item does not have a staged presentation directory to update.",
                ControlAppearance.Danger,
                new SymbolIcon(SymbolRegular.ErrorCircle24),
                TimeSpan.FromSeconds(3));
            return;
        }

        using StagedUpdatePickerWindow picker = new(presentationRoot);
        // Proceeds only when the picker is confirmed and returns a result with a non-blank source
        // root.
        if (picker.ShowDialog() != true ||
            picker.Result is not { } source ||
            string.IsNullOrWhiteSpace(source.SourceRootPath))
        {
            return;
        }

        // Tracked the same way as a download, sharing the same Id-keyed map.
        Task task = _stagedPresentationUpdateService.UpdateFromDirectoryAsync(data, source);
        _activeDownloads[data.Id] = task;
        _ = TrackDownloadAsync(task, data);
    }

    [RelayCommand]
    private void CancelStagedPresentationUpdate(PresentationEntity? data)
    {
        if (data is null)
        {
            return;
        }

        // Unlike download cancel, the item's status is not reset here.
        _stagedPresentationUpdateService.Cancel(data.PresentationDownload);
        _activeDownloads.Remove(data.Id);
    }

    [RelayCommand]
    private async Task UninstallPresentationAsync(PresentationEntity? data)
    {
        if (data is null)
        {
            return;
        }

        FolderStructureResult result = _storageService.GetPresentationId(data.PresentationDownload);
        // Nothing happens when the folder lookup fails or returns no folders.
        if (result.Success && result.Folders.Count > 0)
        {
            Views.Windows.UninstallPackageConfirmationWindow confirm = new(data.Name) { Owner = Application.Current.MainWindow };
            if (confirm.ShowDialog() != true)
            {
                return;
            }

            // The last folder in the result is used, so Folders [4, 9, 17] uninstalls with cid 17.
            int cid = result.Folders[^1];
            _catalogService.UninstallPackage(data.Id, cid);
            data.DownloadStatus = DownloadStatus.None;
            UpdateDownloadedCount();
        }
    }

    #endregion
}
