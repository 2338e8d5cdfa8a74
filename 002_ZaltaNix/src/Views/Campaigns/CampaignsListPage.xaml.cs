/*
 * Lists campaigns in a split view, showing the selected campaign's detail beside the list. The
 * view model comes from the service provider. On Loaded it is initialized and the detail pane is
 * synced. FeatureSplitDetailSync.Apply receives the empty and selection state, the messages, the
 * selected id and callbacks to read, open or drop the current detail page. Every detail page
 * shares one CampaignDetailHost whose callbacks upsert updated campaigns and remove deleted ones.
 * Scrolling near the end loads more items.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Campaigns;
using ZaltaNix.ViewModels;
using ZaltaNix.Localization;

namespace ZaltaNix.Views.Campaigns
{
  /// <summary>
  /// Timeline-style list of list campaigns (XAML markup).
  /// </summary>
  public partial class CampaignsListPage
  {
    private CampaignDetailPage? _detailPage;
    private CampaignDetailHost? _host;
    /// <summary>
    /// Kept in a field so that the same delegate instance is used for every add and remove.
    /// </summary>
    private readonly PropertyChangedEventHandler _listChanged;
    private const string NoCampaignsTitle = "No Campaigns";
    private const string NoCampaignsMessage = "When you send list campaigns, they will appear here.";

    /// <summary>
    /// Gets view model.
    /// </summary>
    public CampaignsListViewModel ViewModel { get; }

    private static string SelectCampaignTitle => Strings.Campaigns_Select_Title;

    private static string SelectCampaignMessage => Strings.Campaigns_Select_Message;

    /// <summary>
    /// Initializes a new instance of the <see cref="CampaignsListPage"/> class.
    /// </summary>
    public CampaignsListPage()
    {
      InitializeComponent();
      ViewModel = App.GetService<CampaignsListViewModel>();
      DataContext = ViewModel;
      _listChanged = OnListPropertyChanged;
      ViewModel.PropertyChanged += _listChanged;
      Loaded += OnLoaded;
      Unloaded += OnUnloaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Remove then add keeps one subscription, whether the constructor or a previous unload ran
      // last.
      ViewModel.PropertyChanged -= _listChanged;
      ViewModel.PropertyChanged += _listChanged;
      Unloaded -= OnUnloaded;
      Unloaded += OnUnloaded;
      await ViewModel.InitializeAsync().ConfigureAwait(true);
      SyncDetailPane();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      ViewModel.PropertyChanged -= _listChanged;
      Unloaded -= OnUnloaded;
    }

    private void OnListPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case nameof(CampaignsListViewModel.IsEmpty):
        case nameof(CampaignsListViewModel.SelectedCampaign):
          SyncDetailPane();
          break;
        // A new list data generation refreshes the open detail page. The task is discarded, and
        // with no page nothing happens.
        case nameof(CampaignsListViewModel.ListDataGeneration):
          _ = _detailPage?.ViewModel.RefreshCommand.ExecuteAsync(null);
          break;
      }
    }

    private void CampaignsView_SelectionChanged(object sender, SelectionChangedEventArgs e) =>
      SyncDetailPane();

    private void SyncDetailPane() =>
      FeatureSplitDetailSync.Apply(
        Split,
        ViewModel.SuppressSelectionSync,
        ViewModel.IsEmpty,
        NoCampaignsTitle,
        NoCampaignsMessage,
        SelectCampaignTitle,
        SelectCampaignMessage,
        ViewModel.SelectedCampaign?.Id,
        () => _detailPage?.CampaignId,
        id =>
        {
          var camp = ViewModel.SelectedCampaign;
          // Opens the detail only if the selection still matches the id asked for, so a changed
          // selection is not shown with a stale campaign.
          if (camp is not null && camp.Id == id)
          {
            ShowCampaignDetail(camp);
          }
        },
        () => _detailPage = null);

    private void ShowCampaignDetail(CampaignResponse campaign)
    {
      // Created on first use and reused by every later detail page.
      _host ??= new CampaignDetailHost
      {
        OnUpdated = ViewModel.Upsert,
        OnDeleted = OnDetailDeleted,
      };

      _detailPage = new CampaignDetailPage(campaign.Id, campaign, _host);
      // The key carries the campaign id, for example id 7 gives "campaign=7".
      Split.ShowDetail(_detailPage, $"campaign={campaign.Id}");
    }

    private void OnDetailDeleted(int id)
    {
      // Cleared before the removal and re-sync, so the sync no longer sees the deleted campaign's
      // page as the shown detail.
      _detailPage = null;
      ViewModel.Remove(id);
      SyncDetailPane();
    }

    private void Refresh_Click(object sender, RoutedEventArgs e) =>
      ViewModel.RefreshCommand.ExecuteAsync(null);

    private void List_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      // Requests the next page once the scroll position is within
      // InfiniteScroll.DefaultThresholdPx of the end. The task is not awaited.
      if (InfiniteScroll.IsNearEnd(e, InfiniteScroll.DefaultThresholdPx))
      {
        ViewModel.LoadMoreCommand.ExecuteAsync(null);
      }
    }
  }
}
