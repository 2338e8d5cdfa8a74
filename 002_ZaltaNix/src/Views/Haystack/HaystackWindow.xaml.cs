using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Wpf.Ui.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.Haystack;

/// <summary>
/// AI Haystack window (non-modal).
/// </summary>
public sealed partial class HaystackWindow : FluentWindow
{
    /// <summary>
    /// Non-modal overlay for asking questions about presentations; the view model is also the
    /// DataContext, so bindings and the handlers below share one instance.
    /// </summary>
    public HaystackViewModel ViewModel { get; }

    /// <summary>
    /// Clears the copied feedback two seconds after a copy; restarting it on each copy measures the
    /// two seconds from the most recent copy.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _copiedReset = new()
    {
        Interval = TimeSpan.FromSeconds(2)
    };

    public HaystackWindow(HaystackViewModel viewModel, HaystackOverlayService overlay)
    {
        ViewModel = viewModel;
        _overlay = overlay;
        _connectivity = App.GetService<IConnectivityService>();
        _dialogs = App.GetService<IAppDialogs>();
        DataContext = viewModel;
        InitializeComponent();

        viewModel.PropertyChanged += OnViewModelPropertyChanged;
        _copiedReset.Tick += OnCopiedResetTick;

        // Unhooks from the view model, which may outlive this window, so a closed window is not
        // kept alive or updated through PropertyChanged.
        Closed += (_, _) =>
        {
            viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            _copiedReset.Stop();
            _copiedReset.Tick -= OnCopiedResetTick;
        };

        // Esc closes the overlay (HaystackOverlayService.OverlayClosed fires through Close()).
        PreviewKeyDown += (_, e) =>
        {
            // Runs on the preview pass, so Esc closes the window even when a child such as the
            // question box has focus.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        };

        Loaded += (_, _) =>
        {
            // Emit a screen marker so test scripts can confirm the overlay materialised.
            ScreenTracker.SetScreen("haystack");
            SyncHistoryScopeChrome();
            SyncHeaderIcon();
            // Focus goes to the question box once layout exists so the user can type immediately.
            QuestionBox.Focus();
        };
    }

    private readonly HaystackOverlayService _overlay;
    private readonly IConnectivityService _connectivity;
    private readonly IAppDialogs _dialogs;

    // ------------------------------------------------------------------
    // Live region (v1.0.372)
    // ------------------------------------------------------------------

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the Thinking line (LiveStatus) needs a live-region push.
        if (e.PropertyName == nameof(HaystackViewModel.LiveStatus))
        {
            RaiseLiveRegion();
            return;
        }

        // Both properties drive the Recent / Mine / Team chip styles, so either change re-syncs
        // all three.
        if (e.PropertyName == nameof(HaystackViewModel.HistoryShowTeam) ||
            e.PropertyName == nameof(HaystackViewModel.ShowHistory))
        {
            SyncHistoryScopeChrome();
            return;
        }

        // The header glyph depends on AnswerFound and HasSources; the check order in
        // SyncHeaderIcon gives AnswerFound priority.
        if (e.PropertyName == nameof(HaystackViewModel.HeaderLabel) ||
            e.PropertyName == nameof(HaystackViewModel.AnswerFound) ||
            e.PropertyName == nameof(HaystackViewModel.HasSources))
            SyncHeaderIcon();
    }

    private void OnCopiedResetTick(object? sender, EventArgs e)
    {
        // One-shot: stopping here keeps the timer from firing again every two seconds.
        _copiedReset.Stop();
        ViewModel.CopiedFeedback = false;
    }

    /// <summary>
    /// Title glyph: green check when the model found a real answer, blue mail when the
    /// docs only matched loosely (sources shown but answerFound off), and an orange ✕
    /// when there is nothing actionable.
    /// </summary>
    private void SyncHeaderIcon()
    {
        if (ViewModel.AnswerFound)
        {
            HeaderIcon.Symbol = SymbolRegular.CheckmarkCircle24;
            HeaderIcon.Foreground = ResourceBrush.Get(
                "SystemFillColorSuccessBrush", Brushes.SeaGreen);
            return;
        }

        if (ViewModel.HasSources)
        {
            HeaderIcon.Symbol = SymbolRegular.MailInboxAll24;
            HeaderIcon.Foreground = ResourceBrush.Get(
                "SystemFillColorCautionBrush", Brushes.SteelBlue);
            return;
        }

        HeaderIcon.Symbol = SymbolRegular.DismissCircle24;
        HeaderIcon.Foreground = ResourceBrush.Get(
            "SystemFillColorCautionBrush", Brushes.DarkOrange);
    }

    /// <summary>
    /// Recent / Mine / Team are a single chip segment. Recent is filled while history is
    /// shown; the active scope (Mine or Team) is filled and the other stays secondary.
    /// </summary>
    private void SyncHistoryScopeChrome()
    {
        RecentButton.Appearance = ViewModel.ShowHistory
            ? ControlAppearance.Primary
            : ControlAppearance.Transparent;

        MineButton.Appearance = ViewModel.HistoryShowTeam
            ? ControlAppearance.Secondary
            : ControlAppearance.Primary;

        TeamButton.Appearance = ViewModel.HistoryShowTeam
            ? ControlAppearance.Primary
            : ControlAppearance.Secondary;
    }

    // v1.0.372: raise UIElementAutomationPeer.RaiseAutomationEvent on the LiveStatus
    // TextBlock so screen readers read the new value without requiring the user to re-focus.
    private void RaiseLiveRegion()
    {
        // FromElement returns null until a peer exists, for example when no automation client has
        // asked yet; creating one makes sure the event is still raised.
        var peer = UIElementAutomationPeer.FromElement(LiveStatus)
                   ?? UIElementAutomationPeer.CreatePeerForElement(LiveStatus);
        peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
    }

    // ------------------------------------------------------------------
    // Input
    // ------------------------------------------------------------------

    private async void Ask_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.AskQuestionCommand.ExecuteAsync(null);
    }

    private void Clear_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ResetFormCommand.Execute(null);
    }

    private async void QuestionBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Only a bare Enter asks. Enter with any modifier, such as Shift+Enter, reaches the text
        // box unhandled.
        if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None)
        {
            // Enter is swallowed even when CanAsk is false, so it never reaches the text box.
            e.Handled = true;
            if (ViewModel.CanAsk)
                await ViewModel.AskQuestionCommand.ExecuteAsync(null);
        }
    }

    private void Recent_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.ToggleHistoryCommand.Execute(null);
    }

    private void Help_Click(object sender, RoutedEventArgs e)
    {
        _overlay.OpenHelp();
    }

    private async void Mine_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.SetHistoryScopeCommand.ExecuteAsync(false);
    }

    private async void Team_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.SetHistoryScopeCommand.ExecuteAsync(true);
    }

    // Mouse selection path. MouseLeftButtonUp + VisualTree hit-test (not SelectedItem inside
    // SelectionChanged) so read-only keyboard navigation never triggers a save.
    private async void RecentList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // Ignores releases on the scrollbar or empty list space, so only a click on an actual item
        // reloads it.
        if (!VisualTreeHelpers.IsListViewItemClick(e.OriginalSource as DependencyObject))
            return;

        if (RecentList.SelectedItem is HaystackRecentItem item)
            await ViewModel.SelectRecentCommand.ExecuteAsync(item);
    }

    // Keyboard activation path — Enter on the focused ListView item reloads it.
    private async void RecentList_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
            return;

        if (RecentList.SelectedItem is HaystackRecentItem item)
        {
            e.Handled = true;
            await ViewModel.SelectRecentCommand.ExecuteAsync(item);
        }
    }

    private void Copy_Click(object sender, RoutedEventArgs e)
    {
        // Nothing to copy leaves the clipboard and feedback untouched.
        if (!ViewModel.TryGetCopyText(out var text)) return;
        try
        {
            Clipboard.SetText(text);
            ViewModel.MarkCopied();
            // Stop before Start restarts the interval, so repeated copies each show the full two
            // seconds of feedback.
            _copiedReset.Stop();
            _copiedReset.Start();
        }
        catch
        {
            // Clipboard can fail under RDP / locked sessions; keep the UI responsive.
        }
    }

    private bool _syncingRate;

    private async void HelpfulRate_StateChanged(ThumbRate sender, RoutedEventArgs e)
    {
        // Ignore programmatic rebinds (SyncHelpfulRateUi after load / recall).
        if (_syncingRate) return;

        // User tapped thumb-up (5) or thumb-down (1).
        int? rating = sender.State switch
        {
            ThumbRateState.Liked => 5,
            ThumbRateState.Disliked => 1,
            _ => null
        };

        // Re-tapping the saved thumb, or untoggling it, snaps the control back to the stored
        // rating with no API call; ratings other than 5 or 1 show as None.
        if (!rating.HasValue || rating == ViewModel.CurrentRating)
        {
            // Cleared, or same value as saved — restore the control without hitting the API.
            _syncingRate = true;
            try
            {
                // SetCurrentValue keeps the window's binding to CurrentRating.
                sender.SetCurrentValue(ThumbRate.StateProperty, ViewModel.CurrentRating switch
                {
                    5 => ThumbRateState.Liked,
                    1 => ThumbRateState.Disliked,
                    _ => ThumbRateState.None
                });
            }
            finally
            {
                _syncingRate = false;
            }

            return;
        }

        if (rating == 5)
            await ViewModel.RateUpCommand.ExecuteAsync(null);
        else
            await ViewModel.RateDownCommand.ExecuteAsync(null);
    }

    private void Source_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement fe || fe.ContextMenu is null) return;

        // Use the click target as placement target (Tag on the button, dropdown under the element).
        var item = fe.Tag ?? fe.DataContext;
        fe.ContextMenu.DataContext = item;
        // TrySource reads the item back from the menu's Tag, so it must be set before the menu
        // opens.
        fe.ContextMenu.Tag = item;
        fe.ContextMenu.PlacementTarget = fe;
        fe.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        fe.ContextMenu.IsOpen = true;
    }

    private async void SourceOpen_Click(object sender, RoutedEventArgs e)
    {
        if (!TrySource(sender, out var src) || src.Presentation is null) return;
        // Read before CloseForOpen so the values are captured before the overlay is torn down.
        var pageNumber = src.PageNumber;
        // Falls back to the main window when this overlay has no owner, so the opened presentation
        // has a parent window.
        var owner = Owner ?? Application.Current?.MainWindow;
        // Close haystack before navigating so it never overlaps the target presentation/player.
        _overlay.CloseForOpen();
        var openService = App.GetService<PresentationOpenService>();
        await openService.OpenOrDownloadAsync(src.Presentation, owner, pageNumber);
    }

    private void SourceQuickShare_Click(object sender, RoutedEventArgs e)
    {
        if (!TrySource(sender, out var src) || src.Presentation is null) return;
        PresentationShareHelper.ShowQuickShareDialog(src.Presentation, this);
    }

    private async void SourceSendEmail_Click(object sender, RoutedEventArgs e)
    {
        if (!TrySource(sender, out var src) || src.Presentation is null) return;
        // Checked before the overlay closes, so when offline the user stays in Haystack and sees
        // the alert.
        if (!_connectivity.IsConnected)
        {
            await _dialogs.AlertAsync(
                Strings.Haystack_Title,
                UserFacingNetworkMessage.NotConnected);
            return;
        }
        var presId = src.Presentation.Id;

        // Haystack is a non-modal overlay — prefer the main window as the ShellNavigation
        // owner so the compose page does not navigate behind it.
        var owner = Application.Current?.MainWindow ?? Owner ?? this;
        _overlay.CloseForCompose();
        EmailComposeNavigation.OpenFromPage(owner, new ZaltaNix.Models.EmailCompose.SendEmailComposePrefill
        {
            PresentationId = presId
        });
    }

    private async void SourceQr_Click(object sender, RoutedEventArgs e)
    {
        if (!TrySource(sender, out var src) || src.Presentation is null) return;
        await PresentationShareHelper.ShowQrDialogAsync(src.Presentation, this);
    }

    private static bool TrySource(object sender, out HaystackSourceItem? item)
    {
        item = null;
        // First path: the menu Tag set by Source_Click. Second path: the placement target's own
        // Tag, for menus opened some other way, such as a right-click.
        if (sender is FrameworkElement clicked && clicked.Parent is ContextMenu cm
            && cm.Tag is HaystackSourceItem viaMenu)
        {
            item = viaMenu;
            return true;
        }

        if (sender is FrameworkElement fe
            && fe.Parent is ContextMenu menu
            && menu.PlacementTarget is FrameworkElement ctrl
            && ctrl.Tag is HaystackSourceItem fromCtrl)
        {
            item = fromCtrl;
            return true;
        }

        return false;
    }
}
