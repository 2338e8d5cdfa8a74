/*
 * Shows one campaign's detail in a page bound to a CampaignDetailViewModel taken from the app's
 * service provider. The constructor takes the campaign id, an optional seed campaign and an
 * optional host. Each Loaded re-attaches the page's handlers and initializes the view model with
 * that id and seed. Send, cancel and delete actions each ask for confirmation and then run a view
 * model command. Afterwards the current campaign goes to the host's OnUpdated, unless DidDelete is
 * set. A DidDelete change to true sends the id to the host's OnDeleted instead. Clicking a message
 * row pushes a sent-email detail page into the enclosing split view.
 */
using ZaltaNix.Contracts;
using ZaltaNix.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Campaigns;
using ZaltaNix.Models.SentEmails;
using ZaltaNix.ViewModels;
using ZaltaNix.Views.SentEmails;
using System.Windows;
using System.Windows.Controls;

namespace ZaltaNix.Views.Campaigns
{
  /// <summary>
  /// Wires split-detail callbacks without reparenting this page.
  /// </summary>
  public sealed class CampaignDetailHost
  {
    /// <summary>
    /// Gets required updated action.
    /// </summary>
    public required Action<CampaignResponse> OnUpdated { get; init; }
    /// <summary>
    /// Gets required deleted action.
    /// </summary>
    public required Action<int> OnDeleted { get; init; }
  }

  /// <summary>
  /// Full campaign detail (XAML markup).
  /// </summary>
  public partial class CampaignDetailPage : Page
  {
    /// <summary>
    /// Handed to InitializeAsync on every Loaded, so a page that is loaded again starts from the
    /// same seed.
    /// </summary>
    private readonly CampaignResponse? _seed;
    /// <summary>
    /// Optional: with no host, the null-conditional calls below make updates and deletions go
    /// nowhere.
    /// </summary>
    private readonly CampaignDetailHost? _host;

    /// <summary>
    /// Gets view model.
    /// </summary>
    public CampaignDetailViewModel ViewModel { get; }

    /// <summary>
    /// Gets campaign id.
    /// </summary>
    public int CampaignId { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="CampaignDetailPage"/> class.
    /// </summary>
    /// <param name="campaignId">The campaign identifier.</param>
    /// <param name="seed">The seed.</param>
    /// <param name="host">The host.</param>
    public CampaignDetailPage(int campaignId, CampaignResponse? seed = null, CampaignDetailHost? host = null)
    {
      InitializeComponent();
      CampaignId = campaignId;
      _seed = seed;
      _host = host;
      ViewModel = App.GetService<CampaignDetailViewModel>();
      DataContext = ViewModel;
      Loaded += OnLoaded;
      Unloaded += OnUnloaded;
      ViewModel.PropertyChanged += OnVmPropertyChanged;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Removing before adding keeps a single subscription. The first Loaded follows the
      // constructor's subscription, and a later Loaded follows OnUnloaded's removal.
      ViewModel.PropertyChanged -= OnVmPropertyChanged;
      ViewModel.PropertyChanged += OnVmPropertyChanged;
      // OnUnloaded removes itself, so it is attached again here for the next unload.
      Unloaded -= OnUnloaded;
      Unloaded += OnUnloaded;
      // ConfigureAwait(true) resumes on the UI thread after initialization.
      await ViewModel.InitializeAsync(CampaignId, _seed).ConfigureAwait(true);
    }

    /// <summary>
    /// Detaching here ends the page's subscription to the view model; the handler also removes
    /// itself, and the next Loaded attaches both again.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      ViewModel.PropertyChanged -= OnVmPropertyChanged;
      Unloaded -= OnUnloaded;
    }

    private void OnVmPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
      // Reacts only when DidDelete is raised and is true. Other properties, and DidDelete going
      // false, are ignored.
      if (e.PropertyName != nameof(CampaignDetailViewModel.DidDelete) || !ViewModel.DidDelete) {
        return;
      }

      _host?.OnDeleted(CampaignId);
    }

    private void PushCampaignToList()
    {
      var campaign = ViewModel.Campaign;
      // With no loaded campaign there is nothing to push, so the host never receives null.
      if (campaign is null) {
        return;
      }

      _host?.OnUpdated(campaign);
    }

    /// <summary>
    /// The returned task is not awaited, so the click handler returns while the refresh runs.
    /// </summary>
    private void Refresh_Click(object sender, RoutedEventArgs e) =>
      ViewModel.RefreshCommand.ExecuteAsync(null);

    private async void SendImmediately_Click(object sender, RoutedEventArgs e) =>
      await ConfirmThenAsync(
        "Send this campaign immediately?",
        "The campaign will be queued to send now instead of waiting for the scheduled time.",
        "Send Immediately",
        destructive: false,
        () => ViewModel.SendImmediatelyCommand.ExecuteAsync(null)).ConfigureAwait(true);

    private async void Cancel_Click(object sender, RoutedEventArgs e) =>
      await ConfirmThenAsync(
        "Cancel this campaign?",
        "Recipients will not receive this campaign.",
        "Cancel Campaign",
        destructive: true,
        () => ViewModel.CancelCampaignCommand.ExecuteAsync(null)).ConfigureAwait(true);

    private async void Delete_Click(object sender, RoutedEventArgs e) =>
      await ConfirmThenAsync(
        "Delete this campaign?",
        "This cannot be undone.",
        "Delete",
        destructive: true,
        () => ViewModel.DeleteCampaignCommand.ExecuteAsync(null)).ConfigureAwait(true);

    /// <summary>
    /// Shows a confirmation dialog and runs the action only if the user accepts. It then reports
    /// the campaign to the host when the action did not delete it.
    /// </summary>
    private async Task ConfirmThenAsync(
        string title,
        string message,
        string primaryText,
        bool destructive,
        Func<Task> action)
    {
      var dialogs = App.GetService<IAppDialogs>();
      var ok = await dialogs.ConfirmAsync(
        title,
        message,
        primaryText,
        destructive: destructive).ConfigureAwait(true);

      // A declined dialog leaves both the campaign and the host's list untouched.
      if (!ok)
      {
        return;
      }

      await action().ConfigureAwait(true);

      // After a deletion there is no update to push; the host learns of it through
      // OnVmPropertyChanged.
      if (!ViewModel.DidDelete)
      {
        PushCampaignToList();
      }
    }

    private void EngagementHelp_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new CampaignEngagementScoreHelpDialog { Owner = Window.GetWindow(this) };
      dialog.ShowDialog();
    }

    /// <summary>
    /// Opens a sent email from the campaign message table.
    /// </summary>
    private void Message_Click(object sender, System.Windows.Input.MouseButtonEventArgs e) {
      // Accepts only a FrameworkElement whose DataContext is a SentEmailMessageResponse; any other
      // click is ignored.
      if (sender is not FrameworkElement { DataContext: SentEmailMessageResponse message }) {
        return;
      }

      var page = new SentEmailDetailPage(message.Id, message);
      // With no FeatureSplitView ancestor nothing is shown. The key names the email and where it
      // came from, for example id 42 gives "sentEmail=42&from=CampaignDetail".
      this.FindVisualParent<FeatureSplitView>()?.PushDetail(page, $"sentEmail={message.Id}&from=CampaignDetail");
    }
  }
}
