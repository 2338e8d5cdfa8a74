/*
 * Hosts the sent email list beside a split-view detail pane. The pane swaps between a per-message
 * detail page and a reused empty placeholder as the list view model's selection changes. The page
 * listens to the view model's PropertyChanged through one stored delegate, unsubscribing on
 * Unloaded and resubscribing on Loaded. Filter edits go through the modal filter dialog, and its
 * result is passed to the view model. The filter button's look follows IsFiltersNonDefault, and
 * scrolling near the end of the list loads more rows.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.Models.SentEmails;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.SentEmails;

public partial class SentEmailsPage : Page
{
    private readonly SentEmailSplitHost _host;
    /// <summary>
    /// Stored so subscribing and unsubscribing always use the same handler instance.
    /// </summary>
    private readonly PropertyChangedEventHandler _listChanged;
    /// <summary>
    /// Set only while a message detail is shown; cleared whenever the placeholder appears.
    /// </summary>
    private SentEmailDetailPage? _detailPage;
    /// <summary>
    /// Created on first use and reused until a message detail replaces it.
    /// </summary>
    private SentEmailEmptyDetailPage? _emptyPage;

    public SentEmailsListViewModel ViewModel { get; }

    public SentEmailsPage()
    {
        InitializeComponent();

        ViewModel = App.GetService<SentEmailsListViewModel>();
        DataContext = ViewModel;
        // The empty page's reset goes straight to the view model, while its edit opens the filter
        // dialog from this page.
        _host = new SentEmailSplitHost
        {
            EditFilters = OpenFilterSheet,
            ResetFilters = ViewModel.ResetFiltersAsync
        };
        _listChanged = OnListPropertyChanged;
        ViewModel.PropertyChanged += _listChanged;

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Removing before adding leaves exactly one subscription, whether or not Unloaded ran
        // since the last subscribe; Unloaded is rewired the same way because OnUnloaded detaches
        // itself.
        ViewModel.PropertyChanged -= _listChanged;
        ViewModel.PropertyChanged += _listChanged;
        Unloaded -= OnUnloaded;
        Unloaded += OnUnloaded;
        await ViewModel.InitializeAsync();
        ApplyFilterButtonChrome();
        // The placeholder appears only when initialization leaves nothing selected.
        if (ViewModel.SelectedMessage is null) ShowEmptyDetail();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        ViewModel.PropertyChanged -= _listChanged;
        Unloaded -= OnUnloaded;
    }

    private void OnListPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SentEmailsListViewModel.IsFiltersNonDefault))
        {
            ApplyFilterButtonChrome();
            return;
        }

        if (e.PropertyName == nameof(SentEmailsListViewModel.ListDataGeneration))
        {
            // After a list reload the open detail page refreshes itself; that task is not awaited.
            if (_detailPage is not null)
            {
                _ = _detailPage.ViewModel.RefreshAfterListReloadAsync();
            }

            return;
        }

        if (e.PropertyName != nameof(SentEmailsListViewModel.SelectedMessage)) return;
        // Only a cleared selection is handled here; opening a newly selected message happens in
        // MessagesView_SelectionChanged.
        if (ViewModel.SelectedMessage is null)
        {
            _detailPage = null;
            ShowEmptyDetail();
        }
    }

    private void ApplyFilterButtonChrome()
    {
        FilterButton.Appearance = ViewModel.IsFiltersNonDefault
            ? ControlAppearance.Primary
            : ControlAppearance.Secondary;
    }

    private void MessagesView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        FeatureSplitDetailSync.Apply(
            Split,
            ViewModel.SuppressSelectionSync,
            ViewModel.SelectedMessage is null,
            ViewModel.EmptyDetailTitle,
            ViewModel.EmptyDetailMessage,
            ViewModel.EmptyDetailTitle,
            ViewModel.EmptyDetailMessage,
            ViewModel.SelectedMessage?.Id,
            () => _detailPage?.ViewModel.MessageId,
            id =>
            {
                var message = ViewModel.SelectedMessage;
                // The id is checked against the current selection again, so a stale id never opens
                // another message's detail.
                if (message is not null && message.Id == id)
                    ShowMessageDetail(message);
            },
            () => _detailPage = null,
            ShowEmptyDetail);
    }

    private void ShowMessageDetail(SentEmailMessageResponse message)
    {
        _emptyPage = null;
        // The list item is passed as the seed argument of the detail page's InitializeAsync.
        _detailPage = new SentEmailDetailPage(message.Id, message);
        Split.ShowDetail(_detailPage, $"sentEmail={message.Id}");
    }

    private void ShowEmptyDetail()
    {
        _detailPage = null;
        _emptyPage ??= new SentEmailEmptyDetailPage(ViewModel, _host);
        // Showing the placeholder again is skipped when it is already the current detail.
        if (ReferenceEquals(Split.CurrentDetail, _emptyPage)) return;
        Split.ShowDetail(_emptyPage, "empty");
    }

    private void Refresh_Click(object sender, RoutedEventArgs e) => _ = ViewModel.RefreshCommand.ExecuteAsync(null);

    private async void ResetFilters_Click(object sender, RoutedEventArgs e) => await ViewModel.ResetFiltersAsync();

    private void CriteriaChip_Click(object sender, RoutedEventArgs e) => OpenFilterSheet();

    private void Filters_Click(object sender, RoutedEventArgs e) => OpenFilterSheet();

    private void OpenFilterSheet()
    {
        // The dialog copies what it needs from the current filters; Owner ties the modal dialog to
        // this page's window.
        var dialog = new SentEmailFilterDialog(ViewModel.Filters)
        {
            Owner = Window.GetWindow(this)
        };

        // A cancelled dialog leaves the filters unchanged; applying them is not awaited.
        if (dialog.ShowDialog() == true && dialog.Result is not null)
        {
            _ = ViewModel.ApplyFiltersAsync(dialog.Result);
        }
    }

    private void List_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Each scroll event within the default threshold of the end starts LoadMore without
        // awaiting it.
        if (InfiniteScroll.IsNearEnd(e, InfiniteScroll.DefaultThresholdPx))
        {
            _ = ViewModel.LoadMoreCommand.ExecuteAsync(null);
        }
    }
}
