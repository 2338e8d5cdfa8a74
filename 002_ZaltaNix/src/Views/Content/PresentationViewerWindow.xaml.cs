/*
 * Hosts a presentation viewer page in its own window and keeps the toolbar around it in step with
 * the page's view model and app settings. The constructor creates the page, binds the window to
 * its view model, navigates the frame to it and hands the page this window. The public Sync
 * methods refresh button visibility and state. A counter token guards playlist advances: each
 * claim increments it, and closing bumps it, so an advance holding an older token is stale. CRM
 * customer changes arrive by event and are applied through the dispatcher, and that subscription
 * is dropped once the window has closed.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
using ZaltaNix.Contracts;
using ZaltaNix.Services;
using ZaltaNix.Controls;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content;

/// <summary>Dedicated top-level presentation viewer.</summary>
public sealed partial class PresentationViewerWindow : FluentWindow
{
    public PresentationViewerPage ViewerPage { get; }
    /// <summary>
    /// Grows by one with each ClaimPlaylistAdvance and again on closing; a token is current only
    /// while it still equals this value.
    /// </summary>
    private int _playlistAdvanceToken;
    private bool _closing;

    /// <summary>Playlist this viewer steps through, if any.</summary>
    public PlaylistPlayback? Playlist { get; private set; }

    /// <summary>Presentation id of the session currently on screen.</summary>
    public int? CurrentPresentationId { get; private set; }

    /// <summary>Id of the viewing session currently on screen.</summary>
    public string? CurrentSessionId { get; private set; }

    /// <summary>
    /// IsLoaded is false before Show, and _closing is set once a close gets past the PDF overlay
    /// check, so this means shown and not closing.
    /// </summary>
    public bool IsPlaylistHostOpen => IsLoaded && !_closing;

    public PresentationViewerWindow()
    {
        // The page is created before InitializeComponent so that the DataContext, its view model,
        // is already set when the XAML bindings are built.
        ViewerPage = new PresentationViewerPage();
        DataContext = ViewerPage.ViewModel;
        InitializeComponent();
        NativeHostResizeInset.Bind(this, ViewerHost);
        ViewerHost.Navigate(ViewerPage);
        ViewerPage.AttachHost(this);

        Closing += OnClosing;
        Closed += OnClosed;
        AttachCrmToolbar();
    }

    private void OnClosing(object? sender, CancelEventArgs e)
    {
        // An open PDF overlay takes the first close request and cancels the window close; a later
        // request closes the window once no overlay is left to dismiss.
        if (ViewerPage.TryDismissPdfOverlay())
        {
            e.Cancel = true;
            return;
        }

        // Marking closing, dropping the playlist and bumping the token together make every
        // in-flight advance fail IsPlaylistAdvanceCurrent.
        _closing = true;
        Playlist = null;
        _playlistAdvanceToken++;
    }

    private void OnClosed(object? sender, EventArgs e)
    {
        // Unhooks the handler so the service stops calling into a closed window, and clears the
        // field.
        if (_crmDataService is not null)
        {
            _crmDataService.CurrentCustomersChanged -= OnCurrentCustomersChanged;
            _crmDataService = null;
        }
    }

    public System.Threading.Tasks.Task InitializeAsync(int presentationId) => ViewerPage.InitializeAsync(presentationId);

    /// <summary>Arm the Office prompt gate, load, show, then run the Office prompt.</summary>
    public async System.Threading.Tasks.Task InitializeAndShowAsync(int presentationId, int? pageNumber = null)
    {
        // The gate is armed before loading and completed in finally, so it is released even if
        // loading or the Office prompt throws.
        ViewerPage.ViewModel.ArmOfficePromptGate();
        try
        {
            await ViewerPage.InitializeAsync(presentationId);
            // The citation page is requested after loading and before the window is shown.
            ViewerPage.ViewModel.RequestCitationPage(pageNumber);
            Show();
            await ViewerPage.PromptOpenInOfficeIfNeededAsync();
        }
        finally
        {
            ViewerPage.ViewModel.CompleteOfficePromptGate();
        }
    }

    public void SyncActions(PresentationEntity? presentation)
    {
        // A null presentation collapses the bookmark, open-another, CRM, share and Haystack
        // buttons; the Office and playlist controls follow their own state.
        var enabled = presentation is not null;
        BookmarkButton.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        OpenAnotherButton.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        var settings = App.GetService<ISettingsService>();
        CrmButton.Visibility = enabled && settings.ShowCustomerButton ? Visibility.Visible : Visibility.Collapsed;
        // Sharing needs a deck that is not internal-only and that allows at least one of link or
        // email sharing.
        var canShareNow = presentation is not null
            && !presentation.IsInternalUseOnly
            && (presentation.CanBeSharedViaLink || presentation.CanBeSharedViaEmail);
        ShareButton.Visibility = canShareNow ? Visibility.Visible : Visibility.Collapsed;
        var haystackVisible = enabled && settings.CanUseHaystack;
        HaystackButton.Visibility = haystackVisible ? Visibility.Visible : Visibility.Collapsed;
        if (enabled)
        {
            SyncBookmarkIcon();
        }

        SyncOpenInOffice();
        SyncPlaylistControls();
        // Not awaited; ApplyCrmButtonAsync catches its own exceptions, so the toolbar sync does
        // not wait on the CRM snapshot.
        ApplyCrmButtonAsync();
    }

    public void BindViewingSession(int presentationId, string sessionId)
    {
        CurrentPresentationId = presentationId;
        CurrentSessionId = sessionId;
    }

    public void AttachPlaylist(PlaylistPlayback playback)
    {
        Playlist = playback;
        SyncPlaylistControls();
    }

    /// <summary>
    /// For example, with the token at 3 a claim returns 4; a second claim makes it 5, and the
    /// holder of 4 is then no longer current.
    /// </summary>
    public int ClaimPlaylistAdvance()
    {
        return ++_playlistAdvanceToken;
    }

    public bool IsPlaylistAdvanceCurrent(int token) => token == _playlistAdvanceToken && IsPlaylistHostOpen;

    private void SyncPlaylistControls()
    {
        var active = Playlist is not null;
        PlaylistPreviousButton.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
        PlaylistJumpButton.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
        PlaylistNextButton.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
        if (!active)
        {
            return;
        }

        // Playlist is known to be non-null here because the method has already returned when it
        // was inactive.
        PlaylistPreviousButton.IsEnabled = Playlist!.CanGoPrevious;
        PlaylistNextButton.IsEnabled = Playlist!.CanGoNext;
    }

    private void PlaylistPreviousButton_Click(object sender, RoutedEventArgs e)
    {
        if (Playlist?.PreviousId is { } previous)
        {
            // The target index is the current index minus one; the returned task is not awaited.
            App.GetService<PresentationOpenService>().AdvancePlaylistAsync(this, previous, Playlist.CurrentIndex - 1);
        }
    }

    private void PlaylistNextButton_Click(object sender, RoutedEventArgs e)
    {
        if (Playlist?.NextId is { } next)
        {
            App.GetService<PresentationOpenService>().AdvancePlaylistAsync(this, next, Playlist.CurrentIndex + 1);
        }
    }

    private async void PlaylistJumpButton_Click(object sender, RoutedEventArgs e)
    {
        if (Playlist is not { } playback)
        {
            return;
        }

        var rows = await App.GetService<PresentationOpenService>().LoadPlaylistJumpRowsAsync(playback);
        // The playlist may have been replaced, or the window may have started closing, while rows
        // were loading; the stale result is then dropped.
        if (!ReferenceEquals(Playlist, playback) || _closing)
        {
            return;
        }

        // The dialog is owned by this window and is at least 480 tall, or as tall as the window
        // when that is larger.
        var dialog = new PlaylistJumpListWindow(rows)
        {
            Owner = this,
            Height = Math.Max(ActualHeight, 480),
        };
        if (dialog.ShowDialog() == true && dialog.SelectedPresentationId is { } id)
        {
            // A jump passes only the id, unlike previous and next, which pass the neighbouring
            // index.
            await App.GetService<PresentationOpenService>().AdvancePlaylistAsync(this, id);
        }
    }

    /// <summary>Show the Open-in-Office button for the current file and reflect its application.</summary>
    public void SyncOpenInOffice()
    {
        var visible = ViewerPage.ViewModel.CanOpenInOfficeApp;
        OpenInOfficeButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        if (!visible)
        {
            return;
        }

        var name = ViewerPage.ViewModel.OfficeAppName;
        OpenInOfficeButton.ToolTip = $"Open in {name}";
        AutomationProperties.SetName(OpenInOfficeButton, $"Open in {name}");
        // Excel and Word get their own icons, and any other app kind shows the PowerPoint file
        // icon.
        OpenInOfficeIcon.Symbol = ViewerPage.ViewModel.CurrentOfficeApp switch
        {
            OfficeAppKind.Excel => SymbolRegular.XlsFile24,
            OfficeAppKind.Word => SymbolRegular.DocFile24,
            _ => SymbolRegular.PptFile24,
        };
    }

    public Task<bool> ConfirmOpenInOfficeAsync(OfficeAppKind app) =>
        AppDialogs.ShowConfirmOnHostAsync(
            ViewerDialogHost,
            OfficeApp.PromptTitle(app),
            OfficeApp.PromptMessage(app),
            OfficeApp.PromptPrimaryText(app),
            "View in App");

    public Task AlertAsync(string title, string message) =>
        AppDialogs.ShowAlertOnHostAsync(ViewerDialogHost, title, message);

    public Task<bool> ConfirmExternalLinkAsync(string message) =>
        AppDialogs.ShowConfirmOnHostAsync(
            ViewerDialogHost,
            Strings.Viewer_ExternalLink_Title,
            message,
            Strings.Viewer_ExternalLink_OpenAnyway,
            Strings.Common_Cancel);

    private async void OpenAnotherButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewerPage.OpenAnotherAsync();
    }

    private async void OpenInOfficeButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewerPage.OpenInOfficeAppAsync();
    }

    public void SyncBookmarkIcon()
    {
        // With no current presentation the icon shows as not bookmarked.
        var isFilled = ViewerPage.ViewModel.CurrentPresentation?.IsBookmarked ?? false;
        BookmarkIcon.Filled = isFilled;
        BookmarkIcon.Foreground = isFilled
            ? ResourceBrush.Get("MlErrorBrush", Brushes.IndianRed)
            : ResourceBrush.Get("TextFillColorSecondaryBrush", Brushes.Gray);
        BookmarkButton.ToolTip = isFilled ? "Remove from favorites" : "Add to favorites";
        AutomationProperties.SetName(BookmarkButton, isFilled ? "Remove from favorites" : "Add to favorites");
    }

    private async void BookmarkButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewerPage.ToggleBookmarkAsync();
    }

    // CRM target/search for the open deck; visible only once a presentation is open.
    private CrmDataService? _crmDataService;

    private void AttachCrmToolbar()
    {
        // The service is resolved once, and removing the handler before adding it keeps repeated
        // calls from subscribing twice.
        _crmDataService ??= App.GetService<CrmDataService>();
        _crmDataService.CurrentCustomersChanged -= OnCurrentCustomersChanged;
        _crmDataService.CurrentCustomersChanged += OnCurrentCustomersChanged;
    }

    private void OnCurrentCustomersChanged(object? sender, CurrentCustomersChangedEventArgs e)
    {
        // Visibility is worked out where the event is raised, while the control update is queued
        // onto this window's dispatcher.
        var hasDeck = ViewerPage.ViewModel.CurrentPresentation is not null;
        var visible = hasDeck && App.GetService<ISettingsService>().ShowCustomerButton;
        Dispatcher.BeginInvoke(() =>
        {
            CustomerSearchButtonAccess.Apply(CrmButton, CrmIcon, visible, e.HasCurrent);
        });
    }

    private async System.Threading.Tasks.Task ApplyCrmButtonAsync()
    {
        try
        {
            // With no deck open, the button is hidden and unfilled without querying the CRM
            // service.
            if (ViewerPage.ViewModel.CurrentPresentation is null)
            {
                CustomerSearchButtonAccess.Apply(CrmButton, CrmIcon, false, false);
                return;
            }

            // OnClosed clears the field, so the service is resolved again if it is missing.
            var crm = _crmDataService ?? App.GetService<CrmDataService>();
            var (visible, filled) = await crm.SnapshotCustomerSearchToolbarAsync();
            // The snapshot is awaited first, and only the control update runs on the dispatcher.
            await Dispatcher.InvokeAsync(() =>
            {
                CustomerSearchButtonAccess.Apply(CrmButton, CrmIcon, visible, filled);
            });
        }
        catch
        {
            /* Leave the toolbar control in whatever state it last had. */
        }
    }

    private void CrmButton_Click(object sender, RoutedEventArgs e)
    {
        ViewerPage.OpenCrmPicker();
    }

    private async void ShareButton_Click(object sender, RoutedEventArgs e)
    {
        await ViewerPage.ShareAsync(ShareButton);
    }

    private void HaystackButton_Click(object sender, RoutedEventArgs e)
    {
        App.GetService<HaystackOverlayService>().Open(this);
    }
}
