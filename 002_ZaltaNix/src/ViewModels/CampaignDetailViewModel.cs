/*
 * Backs a campaign detail screen. It loads one campaign and the first page of its sent messages
 * from CampaignsService, then turns them into precomputed flags and display strings for XAML
 * bindings. It also runs the send-now, cancel and delete actions. InitializeAsync must run first
 * because it sets the campaign id used by every load and action. It can apply a seed campaign,
 * fetches team capabilities, and then calls LoadAsync, which fetches the campaign and then the
 * messages. Results that arrive after an await are applied through the dispatcher, and
 * NotifyLoadState recomputes the load-state flags after each change.
 */
using System.Collections.ObjectModel;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Models.Campaigns;
using ZaltaNix.Models.SentEmails;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

/// <summary>Campaign detail with performance metrics and recipient messages.</summary>
public sealed partial class CampaignDetailViewModel : BaseViewModel
{
    private readonly CampaignsService _service;
    private readonly ITeamCapabilitiesService _teamCapabilities;
    private readonly ITransientSuccessFeedback _successFeedback;
    private readonly ILogger<CampaignDetailViewModel> _logger;
    /// <summary>
    /// Used to apply fetched data and state changes on the dispatcher's thread after awaited
    /// service calls.
    /// </summary>
    private readonly System.Windows.Threading.Dispatcher _dispatcher;

    /// <summary>
    /// Set only by InitializeAsync and stays zero until then. Loads and all three actions use it as
    /// the campaign id.
    /// </summary>
    private int _campaignId;
    /// <summary>
    /// Belongs to the most recent LoadAsync call. A new load cancels it so that an older, slower
    /// fetch cannot overwrite newer data.
    /// </summary>
    private CancellationTokenSource? _loadCts;

    /// <summary>
    /// Stays null until a seed or a successful fetch supplies data. While it is null, the
    /// load-state flags show loading or failure instead of content.
    /// </summary>
    [ObservableProperty]
    private CampaignResponse? campaign;

    [ObservableProperty]
    private ObservableCollection<SentEmailMessageResponse> messages = [];

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private bool isLoadingMessages;

    [ObservableProperty]
    private bool isOffline;

    [ObservableProperty]
    private bool isPerformingAction;

    [ObservableProperty]
    private bool didDelete;

    [ObservableProperty]
    private bool engagementScoreEnabled;

    [ObservableProperty]
    private bool showMetrics;

    [ObservableProperty]
    private bool showEngagementSection;

    [ObservableProperty]
    private bool showEngagementScore;

    [ObservableProperty]
    private bool showEngagementUnavailable;

    [ObservableProperty]
    private bool showEngagementCalculating;

    [ObservableProperty]
    private CampaignEngagementRating engagementRating;

    [ObservableProperty]
    private string engagementScoreText = string.Empty;

    [ObservableProperty]
    private string engagementRatingText = string.Empty;

    [ObservableProperty]
    private string engagementUnavailableTitle = string.Empty;

    [ObservableProperty]
    private string engagementUnavailableMessage = string.Empty;

    [ObservableProperty]
    private string deliveredRateText = string.Empty;

    [ObservableProperty]
    private string openRateText = string.Empty;

    [ObservableProperty]
    private string clickRateText = string.Empty;

    [ObservableProperty]
    private string unsubscribeRateText = string.Empty;

    [ObservableProperty]
    private string spamRateText = string.Empty;

    [ObservableProperty]
    private string hardFailRateText = string.Empty;

    /// <summary>
    /// Set to the same value as ShowMetrics in ApplyCampaign.
    /// </summary>
    [ObservableProperty]
    private bool showPrimaryMetrics;

    [ObservableProperty]
    private bool showSecondaryMetrics;

    /// <summary>
    /// True when metrics are shown but have no secondary activity, so the secondary rates are not
    /// shown in full.
    /// </summary>
    [ObservableProperty]
    private bool showQuietSecondaryMetrics;

    /// <summary>XAML load-state: campaign data is available.</summary>
    [ObservableProperty]
    private bool showLoaded;

    /// <summary>XAML load-state: initial load in progress without campaign data.</summary>
    [ObservableProperty]
    private bool showLoading;

    /// <summary>XAML load-state: initial load failed without campaign data.</summary>
    [ObservableProperty]
    private bool showLoadFailed;

    [ObservableProperty]
    private bool showToolbarSpinner;

    /// <summary>
    /// Combines the campaign's action flags with the offline and busy state. Recomputed only in
    /// NotifyLoadState.
    /// </summary>
    [ObservableProperty]
    private bool canUseActions;

    // Pre-computed for XAML thread-affinity.
    [ObservableProperty]
    private bool showMessagesEmpty;

    [ObservableProperty]
    private bool showMessagesList;

    [ObservableProperty]
    private bool canSendImmediately;

    [ObservableProperty]
    private bool canCancel;

    [ObservableProperty]
    private bool canDelete;

    /// <summary>
    /// True if at least one of send-now, cancel or delete is permitted for the current campaign.
    /// </summary>
    [ObservableProperty]
    private bool hasAvailableActions;

    public CampaignDetailViewModel(
        CampaignsService service,
        ITeamCapabilitiesService teamCapabilities,
        ITransientSuccessFeedback successFeedback,
        ILogger<CampaignDetailViewModel> logger,
        System.Windows.Threading.Dispatcher dispatcher)
    {
        _service = service;
        _teamCapabilities = teamCapabilities;
        _successFeedback = successFeedback;
        _logger = logger;
        _dispatcher = dispatcher;
        Title = "Campaign";
        IsLoading = true; // prevent the "not found" flash before LoadAsync sets it properly
    }

    /// <summary>
    /// ApplyCampaign runs with the seed before capabilities are fetched, so the engagement UI first
    /// uses the previous EngagementScoreEnabled value. The check before LoadAsync recomputes it.
    /// </summary>
    public async Task InitializeAsync(
        int campaignId,
        CampaignResponse? seed = null,
        CancellationToken ct = default)
    {
        _campaignId = campaignId;
        // Cleared so that a deletion flag from an earlier campaign does not carry over to this
        // one.
        DidDelete = false;

        if (seed is not null)
            ApplyCampaign(seed);

        // Raised before the capability fetch so the messages area shows loading right away, not an
        // empty list.
        if (_service.IsOnline)
            IsLoadingMessages = true;

        var capabilities = await _teamCapabilities.GetAsync(ct);
        EngagementScoreEnabled = capabilities.EngagementScoreEnabled;

        if (Campaign is not null)
            UpdateEngagementUi(Campaign);

        await LoadAsync(ct);
    }

    /// <summary>
    /// Passes no token, so this load can only be cancelled when a later load replaces _loadCts.
    /// </summary>
    [RelayCommand]
    private async Task RefreshAsync() => await LoadAsync();

    /// <summary>
    /// The eligibility lambda reads the flag on the current campaign, so the action does nothing
    /// when the campaign does not allow it.
    /// </summary>
    [RelayCommand]
    private async Task SendImmediatelyAsync()
        => await RunActionAsync(
            c => c.CanSendImmediately,
            id => _service.SendImmediatelyAsync(id),
            "Sending",
            "Campaign will send shortly.");

    [RelayCommand]
    private async Task CancelCampaignAsync()
        => await RunActionAsync(
            c => c.CanCancel,
            id => _service.CancelAsync(id),
            "Campaign Canceled",
            string.Empty);

    /// <summary>
    /// marksDeleted makes RunActionAsync set DidDelete instead of reloading a campaign that no
    /// longer exists.
    /// </summary>
    [RelayCommand]
    private async Task DeleteCampaignAsync()
        => await RunActionAsync(
            c => c.CanDelete,
            id => _service.DeleteAsync(id),
            "Campaign Deleted",
            string.Empty,
            marksDeleted: true);

    private async Task LoadAsync(CancellationToken ct = default)
    {
        // Linking to the caller's token lets both the caller and a newer load cancel this fetch.
        _loadCts?.Cancel();
        _loadCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        var token = _loadCts.Token;

        IsOffline = !_service.IsOnline;
        // Offline with a campaign already shown, the method falls through. It skips the fetch, and
        // LoadMessagesAsync returns at once, so the cached data stays on screen.
        if (IsOffline && Campaign is null)
        {
            SetError("You're offline. Connect to the internet to load this campaign.");
            IsLoading = false;
            NotifyLoadState();
            return;
        }

        IsLoading = true;
        NotifyLoadState();
        ClearError();

        try
        {
            if (_service.IsOnline)
            {
                var fetched = await _service.FetchCampaignAsync(_campaignId, token)
                    .ConfigureAwait(true);
                // Discards the result if a newer load cancelled this one while the fetch was in
                // flight.
                token.ThrowIfCancellationRequested();
                await _dispatcher.InvokeAsync(() => ApplyCampaign(fetched));
            }

            await LoadMessagesAsync(token);
        }
        catch (OperationCanceledException) { /* load cancelled — newer request in flight */ }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Campaign detail load failed id={Id}", _campaignId);
            // A failed refresh keeps an already loaded campaign visible. The error is shown only
            // when there is nothing to display.
            await _dispatcher.InvokeAsync(() =>
            {
                if (Campaign is null)
                    SetError(Helpers.UserFacingNetworkMessage.GenericNetwork);
            });
        }
        finally
        {
            // Runs on success, failure and cancellation, so the loading flags are cleared on every
            // path.
            await _dispatcher.InvokeAsync(() => { IsLoading = false; NotifyLoadState(); });
        }
    }

    /// <summary>
    /// Fetches only the first page: a null cursor and CampaignsService.DefaultPageSize.
    /// </summary>
    private async Task LoadMessagesAsync(CancellationToken token)
    {
        if (!_service.IsOnline) return;

        IsLoadingMessages = true;
        try
        {
            try
            {
                var firstPage = await _service.FetchCampaignMessagesAsync(
                        _campaignId, null, CampaignsService.DefaultPageSize, token)
                    .ConfigureAwait(true);
                token.ThrowIfCancellationRequested();
                await _dispatcher.InvokeAsync(() =>
                {
                    // Assigning a new collection goes through the generated setter, which notifies
                    // bindings of the replaced list.
                    Messages = new ObservableCollection<SentEmailMessageResponse>(firstPage.Items);
                    // Exactly one of the empty and list flags is true. For example, zero items
                    // gives Empty true and List false.
                    ShowMessagesEmpty = Messages.Count == 0;
                    ShowMessagesList = Messages.Count > 0;
                });
            }
            catch (OperationCanceledException) { /* see above */ }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Campaign messages load failed id={Id}", _campaignId);
                await _dispatcher.InvokeAsync(() =>
                {
                    // As in LoadAsync, a failure surfaces an error only when no messages are on
                    // screen.
                    if (Messages.Count == 0)
                        SetError(Helpers.UserFacingNetworkMessage.GenericNetwork);
                });
            }
        }
        finally
        {
            await _dispatcher.InvokeAsync(() => IsLoadingMessages = false);
        }
    }

    /// <summary>
    /// The flow is: check online state, eligibility and the busy flag, run the operation, show
    /// success feedback, then reload or mark deleted. The CampaignActionResult from the operation
    /// is discarded.
    /// </summary>
    private async Task RunActionAsync(
        Func<CampaignResponse, bool> eligible,
        Func<int, Task<CampaignActionResult>> operation,
        string successTitle,
        string successSubtitle,
        bool marksDeleted = false)
    {
        // Checked before the other guards, so an offline attempt reports an error even when the
        // campaign is null or the action is not eligible.
        if (!_service.IsOnline)
        {
            SetError("You're offline. Connect to the internet to manage this campaign.");
            return;
        }

        // IsPerformingAction stops a second action from starting while one is still running.
        if (Campaign is null || !eligible(Campaign) || IsPerformingAction)
            return;

        IsPerformingAction = true;
        // Updates ShowToolbarSpinner and CanUseActions at once so the UI reflects the busy state.
        NotifyLoadState();
        ClearError();

        try
        {
            _ = await operation(_campaignId).ConfigureAwait(true);
            // With no subtitle the title is shown on its own.
            await _dispatcher.InvokeAsync(() =>
            {
                // With a subtitle, the subtitle is passed first and the title second. For send-now
                // this is ("Campaign will send shortly.", "Sending").
                if (string.IsNullOrEmpty(successSubtitle))
                    _successFeedback.ShowSuccess(successTitle, null!);
                else
                    _successFeedback.ShowSuccess(successSubtitle, successTitle);
            });

            // Send-now and cancel reload the campaign to pick up its new status and action flags.
            // Delete only sets DidDelete.
            if (marksDeleted)
                DidDelete = true;
            else
                await LoadAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Campaign action failed id={Id}", _campaignId);
            await _dispatcher.InvokeAsync(() =>
                SetError(Helpers.UserFacingNetworkMessage.GenericNetwork));
        }
        finally
        {
            // Clearing the busy flag after the reload means CanUseActions is recomputed from the
            // refreshed action flags.
            await _dispatcher.InvokeAsync(() =>
            {
                IsPerformingAction = false;
                NotifyLoadState();
            });
        }
    }

    /// <summary>
    /// Copies the campaign's permissions and metrics into the bound properties. Every fetch and
    /// seed passes through here.
    /// </summary>
    private void ApplyCampaign(CampaignResponse campaign)
    {
        Campaign = campaign;
        Title = campaign.DetailNavigationTitle;
        CanSendImmediately = campaign.CanSendImmediately;
        CanCancel = campaign.CanCancel;
        CanDelete = campaign.CanDelete;
        HasAvailableActions = CanSendImmediately || CanCancel || CanDelete;

        var metrics = campaign.Metrics;
        // Metrics are shown when they exist and the campaign is sent or has deliveries. For
        // example, an unsent campaign with metrics and DeliveredCount 0 hides metrics, and that
        // also hides the secondary and quiet sections.
        ShowMetrics = metrics is not null && (campaign.IsSent || metrics.DeliveredCount > 0);
        ShowPrimaryMetrics = ShowMetrics;

        if (metrics is not null)
        {
            DeliveredRateText = CampaignMetricsResponse.DisplayPercentString(metrics.DeliveredRate);
            OpenRateText = CampaignMetricsResponse.DisplayPercentString(metrics.OpenRate);
            ClickRateText = CampaignMetricsResponse.DisplayPercentString(metrics.ClickRate);
            UnsubscribeRateText = CampaignMetricsResponse.DisplayPercentString(metrics.UnsubscribeRate);
            SpamRateText = CampaignMetricsResponse.DisplayPercentString(metrics.ComplaintRate);
            HardFailRateText = CampaignMetricsResponse.DisplayPercentString(metrics.FailedRate);
            ShowSecondaryMetrics = ShowMetrics && metrics.HasSecondaryMetricActivity;
        }
        else
        {
            ShowSecondaryMetrics = false;
        }

        // With ShowMetrics true and no secondary activity, this is true. With ShowMetrics false,
        // all three metric sections are hidden.
        ShowQuietSecondaryMetrics = ShowMetrics && !ShowSecondaryMetrics;
        // Must run after ShowMetrics is set, because ShowEngagementSection depends on it.
        UpdateEngagementUi(campaign);
        NotifyLoadState();
    }

    /// <summary>
    /// Shows one of three engagement states: a score, unavailable because of a sample shortage, or
    /// calculating. None of them shows when the section is hidden because metrics are hidden or the
    /// team feature is off.
    /// </summary>
    private void UpdateEngagementUi(CampaignResponse campaign)
    {
        ShowEngagementSection = ShowMetrics && EngagementScoreEnabled;
        if (!ShowEngagementSection)
        {
            ShowEngagementScore = false;
            ShowEngagementUnavailable = false;
            ShowEngagementCalculating = false;
            return;
        }

        var metrics = campaign.Metrics;
        // An available score takes precedence over any sample-size shortage.
        if (metrics?.EngagementScore is { } score)
        {
            ShowEngagementScore = true;
            ShowEngagementUnavailable = false;
            ShowEngagementCalculating = false;
            EngagementScoreText = CampaignEngagementScore.DisplayScoreString(score);
            EngagementRating = CampaignEngagementScore.RatingFor(score);
            EngagementRatingText = CampaignEngagementScore.DisplayName(EngagementRating);
            return;
        }

        ShowEngagementScore = false;
        if (CampaignEngagementScore.TryGetSampleShortage(campaign) is { } shortage)
        {
            ShowEngagementUnavailable = true;
            ShowEngagementCalculating = false;
            EngagementUnavailableTitle = CampaignEngagementScore.UnavailableTitle(shortage);
            // An emails-sent shortage reports metrics.CreatedCount, or 0 without metrics. Any
            // other shortage reports campaign.VerifiedCount.
            var shortageCount = shortage == CampaignEngagementScore.SampleSizeShortage.EmailsSent
                ? metrics?.CreatedCount ?? 0
                : campaign.VerifiedCount;
            EngagementUnavailableMessage = CampaignEngagementScore.UnavailableMessage(
                shortage,
                shortageCount);
            return;
        }

        // Reached when there is no score and no shortage, so the campaign is treated as still
        // calculating.
        ShowEngagementUnavailable = false;
        ShowEngagementCalculating = true;
        EngagementUnavailableTitle = "Calculating your score…";
        EngagementUnavailableMessage =
            "We’re analyzing delivery and clicks. Scores refresh about once an hour — check back soon.";
    }

    /// <summary>
    /// Pushes the campaign/loading/failure state into pre-computed Boolean properties for the
    /// XAML bindings.
    /// </summary>
    private void NotifyLoadState()
    {
        // For example, Campaign null, IsLoading false and HasError true gives ShowLoadFailed. The
        // same state with IsLoading true gives ShowLoading.
        ShowLoaded = Campaign is not null;
        ShowLoading = IsLoading && Campaign is null;
        ShowLoadFailed = Campaign is null && !IsLoading && HasError;
        ShowToolbarSpinner = IsLoading || IsPerformingAction;
        CanUseActions = HasAvailableActions && !IsOffline && !IsPerformingAction;
        // The generated setters raise notifications only when a value changes. These calls raise
        // them for all five properties regardless.
        OnPropertyChanged(nameof(ShowLoaded));
        OnPropertyChanged(nameof(ShowLoading));
        OnPropertyChanged(nameof(ShowLoadFailed));
        OnPropertyChanged(nameof(ShowToolbarSpinner));
        OnPropertyChanged(nameof(CanUseActions));
    }
}
