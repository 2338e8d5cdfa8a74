/*
 * Hosts the scanned-contact list with a split detail pane and keeps that pane in step with the
 * view model's selection through PropertyChanged. Detail pages load asynchronously, and a
 * generation counter discards any load overtaken by a newer one. While a capture runs, the capture
 * page holds the pane and selection sync is suppressed. When the capture completes, the list is
 * refreshed and the new record is shown. When it is cancelled, the selection from before the scan
 * is restored or the pane is cleared.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.ContactScanner;

public partial class ContactScannerListPage : Page
{
    public ContactScannerViewModel ViewModel { get; }

    /// <summary>
    /// The handler is kept in a field so the same delegate can be removed and added again across
    /// load and unload.
    /// </summary>
    private readonly System.ComponentModel.PropertyChangedEventHandler _listChanged;
    private ContactScannerDetailPage? _detailPage;
    private int _showGeneration;
    /// <summary>
    /// Holds the id that was selected when Scan was clicked, so a cancelled capture can return to
    /// it.
    /// </summary>
    private int? _scanRestoreId;
    private bool _capturing;

    public ContactScannerListPage()
    {
        InitializeComponent();
        ViewModel = App.GetService<ContactScannerViewModel>();
        DataContext = ViewModel;
        _listChanged = OnListPropertyChanged;
        ViewModel.PropertyChanged += _listChanged;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Removing before adding leaves exactly one subscription, whether the page is loading for
        // the first time after the constructor or loading again after OnUnloaded removed it.
        ViewModel.PropertyChanged -= _listChanged;
        ViewModel.PropertyChanged += _listChanged;
        Unloaded -= OnUnloaded;
        Unloaded += OnUnloaded;
        ScreenTracker.SetScreen("contact_scanner");
        await ViewModel.InitializeAsync();
        UpdateFilterChrome();
        SyncDetailPane();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.PropertyChanged -= _listChanged;
        Unloaded -= OnUnloaded;
    }

    private void OnListPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(ContactScannerViewModel.IsEmpty):
            case nameof(ContactScannerViewModel.SelectedItem):
                SyncDetailPane();
                break;
            case nameof(ContactScannerViewModel.Filter):
            case nameof(ContactScannerViewModel.ShowFilterChips):
                UpdateFilterChrome();
                break;
        }
    }

    private void SyncDetailPane()
    {
        FeatureSplitDetailSync.Apply(
            Split,
            suppressSelectionSync: ViewModel.SuppressSelectionSync || _capturing,
            listEmpty: false,
            noListTitle: ProductTerms.SelectScanTitle,
            noListMessage: ProductTerms.SelectScanMessage,
            noSelectionTitle: ProductTerms.SelectScanTitle,
            noSelectionMessage: ProductTerms.SelectScanMessage,
            selectedId: ViewModel.SelectedItem?.Id,
            getDetailId: () => _detailPage?.ScanId,
            onShowDetail: id => _ = ShowDetailAsync(id),
            onClearDetail: () => _detailPage = null);
    }

    private async Task ShowDetailAsync(int id)
    {
        // Each call takes a new generation. If another show or a scan starts during
        // InitializeAsync, the counter moves on and this page is dropped. For example, selecting 5
        // then 7 gives generations 1 and 2, so when 5 finishes, 1 != 2 and it returns.
        var gen = ++_showGeneration;
        var page = new ContactScannerDetailPage(id);
        _detailPage = page;
        await page.InitializeAsync();
        if (gen != _showGeneration)
            return;
        // The page is also dropped if the selection moved to another record while it was loading.
        if (ViewModel.SelectedItem?.Id != id)
            return;
        Split.ShowDetail(page, $"scannedContactId={id}");
    }

    /// <summary>Called after a capture so the newly scanned record is listed and selected.</summary>
    public async Task OnScanCompletedAsync(int scannedContactId)
    {
        // The flag is cleared before refreshing so that the selection changes caused by the
        // refresh and SelectById sync the pane again.
        _capturing = false;
        await ViewModel.RefreshCommand.ExecuteAsync(null);
        ViewModel.SelectById(scannedContactId);
        // When the refreshed list has no row with this id, the detail is still shown. It uses its
        // own generation check and skips the selected-item check that ShowDetailAsync applies.
        if (ViewModel.SelectedItem is null)
        {
            var gen = ++_showGeneration;
            var page = new ContactScannerDetailPage(scannedContactId);
            _detailPage = page;
            await page.InitializeAsync();
            if (gen != _showGeneration)
                return;
            Split.ShowDetail(page, $"scannedContactId={scannedContactId}");
            return;
        }

        await ShowDetailAsync(scannedContactId);
    }

    /// <summary>
    /// The returned task is not awaited, so the handler returns before the refresh finishes.
    /// </summary>
    private void Refresh_Click(object sender, RoutedEventArgs e) =>
        ViewModel.RefreshCommand.ExecuteAsync(null);

    private void SearchBox_QuerySubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args) =>
        ViewModel.SearchCommand.Execute(null);

    private void FilterAll_Click(object sender, RoutedEventArgs e) =>
        ViewModel.SetFilterCommand.Execute("All");

    private void FilterMine_Click(object sender, RoutedEventArgs e) =>
        ViewModel.SetFilterCommand.Execute("Mine");

    private void FilterOthers_Click(object sender, RoutedEventArgs e) =>
        ViewModel.SetFilterCommand.Execute("Others");

    private void UpdateFilterChrome()
    {
        SetFilterAppearance(FilterAllButton, ViewModel.IsFilterAll);
        SetFilterAppearance(FilterMineButton, ViewModel.IsFilterMine);
        SetFilterAppearance(FilterOthersButton, ViewModel.IsFilterOthers);
    }

    private static void SetFilterAppearance(Wpf.Ui.Controls.Button button, bool selected)
    {
        button.Appearance = selected
            ? Wpf.Ui.Controls.ControlAppearance.Primary
            : Wpf.Ui.Controls.ControlAppearance.Secondary;
    }

    private void Language_Click(object sender, RoutedEventArgs e)
    {
        var settings = App.GetService<ISettingsService>();
        ContactScannerLanguageDialog.ShowPicker(Window.GetWindow(this), settings);
    }

    private void Scan_Click(object sender, RoutedEventArgs e)
    {
        _capturing = true;
        // Bumping the generation invalidates any detail load still in flight, so it cannot replace
        // the capture page.
        _showGeneration++;
        _scanRestoreId = ViewModel.SelectedItem?.Id;
        var settings = App.GetService<ISettingsService>();
        var hint = ContactScannerLanguages.ToApiHint(settings.ContactScannerLanguage);
        var page = new ContactScannerCapturePage(
            hint,
            onCompleted: scannedId => OnScanCompletedAsync(scannedId),
            onCancelled: RestoreAfterScan);
        Split.ShowDetail(page, "scan");
    }

    private void RestoreAfterScan()
    {
        _capturing = false;
        // The earlier record is shown again only if it still exists after SelectById; otherwise
        // the pane is cleared.
        if (_scanRestoreId is { } id)
        {
            ViewModel.SelectById(id);
            if (ViewModel.SelectedItem != null)
            {
                _ = ShowDetailAsync(id);
                return;
            }
        }
        _detailPage = null;
        Split.ClearDetail();
    }

    private async void Delete_ContextMenu(object sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedItem is null)
            return;
        var name = ViewModel.SelectedItem.DisplayName;
        var dialogs = App.GetService<IAppDialogs>();
        // Nothing is deleted unless the user confirms.
        if (!await dialogs.ConfirmAsync("Delete Scanned Contact", $"Delete scanned contact \"{name}\"? This cannot be undone.", "Delete"))
            return;
        await ViewModel.DeleteCommand.ExecuteAsync(ViewModel.SelectedItem);
        // Resyncing after the delete makes the pane match whatever selection remains.
        SyncDetailPane();
    }
}
