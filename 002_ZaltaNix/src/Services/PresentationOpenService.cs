/*
 * Turns a request to show a presentation into one of three paths: URL items open in an embedded
 * browser window, uninstalled files start a download, and installed files pass a customer prompt
 * and acknowledgment gates before a viewer window opens. Each opened window gets a tracking
 * session started with any queued deep-link context, is registered with the window manager, and
 * gets a Closed handler that ends that session and unregisters the id. A deep-link open of a file
 * that is not installed is armed in a key set, then opened when the orchestrator reports
 * completion or dropped on failure. A playlist advance reuses one viewer window, ending the old
 * session and binding a new one, and rechecks a claim token after each await so a newer advance or
 * a closed window stops the stale one.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Localization;
using ZaltaNix.Views.CRM;
using ZaltaNix.Views.Content;
using ZaltaNix.Views.Content.Dialogs;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

/// <summary>
/// Opens a presentation (or queues a download), prompts for a CRM customer, shows open
/// instructions, tracks sessions, and opens the viewer window.
/// </summary>
public sealed class PresentationOpenService
{
    private readonly PresentationDataService _dataService;
    /// <summary>
    /// Besides starting downloads, it supplies the DownloadStates read whenever its StateChanged
    /// event fires.
    /// </summary>
    private readonly PresentationDownloadOrchestrator _orchestrator;
    private readonly ISessionTrackingService _sessionTracking;
    private readonly PresentationPromptService _promptService;
    private readonly OpenInstructionsService _openInstructions;
    private readonly IConnectivityService _connectivity;
    private readonly IAppDialogs _dialogs;
    private readonly IUrlPresentationWindowFactory _urlWindowFactory;
    private readonly ILogger<PresentationOpenService> _logger;
    /// <summary>
    /// Holds deep-link context queued per presentation id, which is taken by a new session or
    /// applied to an already running one.
    /// </summary>
    private readonly PendingDeepLinkService _pendingDeepLinks;

    /// <summary>
    /// Open-after-install is a one-shot intent: at most one open per deep link, and a presentation that
    /// fails must not stay armed forever. <see cref="ConcurrentDictionary{TKey,TValue}"/> is
    /// used as a thread-safe key set because completion callbacks can arrive on background threads.
    /// </summary>
    private readonly ConcurrentDictionary<int, byte> _openAfterInstall = new();

    /// <summary>
    /// Per-window CRM session bindings live here instead of in <c>Window.Tag</c>. A
    /// <see cref="ConditionalWeakTable{TKey,TValue}"/> ties each entry's lifetime to its window,
    /// so nothing leaks when a window closes without the Closed handler firing.
    /// </summary>
    private readonly ConditionalWeakTable<Window, SessionCloseBinding> _sessionBindings = new();

    public PresentationOpenService(
        PresentationDataService dataService,
        PresentationDownloadOrchestrator orchestrator,
        ISessionTrackingService sessionTracking,
        PresentationPromptService promptService,
        OpenInstructionsService openInstructions,
        IConnectivityService connectivity,
        IAppDialogs dialogs,
        IUrlPresentationWindowFactory urlWindowFactory,
        ILogger<PresentationOpenService> logger,
        PendingDeepLinkService pendingDeepLinks)
    {
        _dataService = dataService;
        _orchestrator = orchestrator;
        _sessionTracking = sessionTracking;
        _promptService = promptService;
        _openInstructions = openInstructions;
        _connectivity = connectivity;
        _dialogs = dialogs;
        _urlWindowFactory = urlWindowFactory;
        _logger = logger;
        _pendingDeepLinks = pendingDeepLinks;

        // With a null orchestrator no state events arrive, so armed open-after-install ids are
        // never opened.
        if (orchestrator is not null)
        {
            // The subscription is never removed in this class, so the orchestrator's event keeps
            // this service reachable for as long as the orchestrator lives.
            orchestrator.StateChanged += OnOrchestratorStateChanged;
        }
    }

    /// <summary>
    /// Deep links always arm open-after-install and pass no page number, so a missing file is
    /// downloaded and then opened once its download completes.
    /// </summary>
    public Task OpenFromDeepLinkAsync(int presentationId, Window? owner = null)
        => OpenOrDownloadAsync(presentationId, owner, openAfterInstall: true, playlist: null);

    /// <summary>
    /// Looks the id up in the local database and hands the entity to the other overload; an unknown
    /// id ends in an alert rather than an exception.
    /// </summary>
    public async Task OpenOrDownloadAsync(int presentationId, Window? owner = null, int? pageNumber = null,
        bool openAfterInstall = false, PlaylistPlayback? playlist = null)
    {
        PresentationEntity? presentation = await _dataService.GetPresentationByIdAsync(presentationId);
        if (presentation is null)
        {
            _logger.LogWarning("Cannot open presentation {Id}: not found in local DB", presentationId);

            // Deep-link callers get the shared missing-presentation message, while ordinary opens
            // get a message that names the id, for example "Presentation 42 was not found".
            string alert = openAfterInstall
                ? PendingDeepLinkService.MissingPresentationMessage
                : $"Presentation {presentationId} was not found. Sync content and try again.";

            // A deep link that missed the local DB drops its queued context so it cannot attach
            // to a different presentation later.
            if (openAfterInstall)
            {
                _pendingDeepLinks.DiscardIfBoundTo(presentationId);
            }

            await _dialogs.AlertAsync(Strings.Content_DeepLink_OpenTitle, alert);
            return;
        }

        await OpenOrDownloadAsync(presentation, owner, pageNumber, openAfterInstall, playlist);
    }

    /// <summary>
    /// Routes by type and install state: URL types open at once, uninstalled files start a download
    /// and optionally arm the one-shot open, and installed files go to OpenInstalledAsync.
    /// </summary>
    public async Task OpenOrDownloadAsync(PresentationEntity presentation, Window? owner = null, int? pageNumber = null,
        bool openAfterInstall = false, PlaylistPlayback? playlist = null)
    {
        ArgumentNullException.ThrowIfNull(presentation);

        if (PresentationTypeHelper.IsUrlType(presentation.Type))
        {
            // URL presentations have no file to download — open in the browser when ready,
            // regardless of openAfterInstall (which only applies to file-based types).
            await OpenUrlAsync(presentation, owner, playlist);
            return;
        }

        if (!presentation.Installed)
        {
            _logger.LogInformation("Presentation {Id} not installed — starting download", presentation.Id);

            if (openAfterInstall)
            {
                // Only key presence matters and the byte value is unused; writing the same id
                // twice still leaves one entry, so repeated deep links to one download produce one
                // open.
                _openAfterInstall[presentation.Id] = 1;
            }

            // For a request that did not arm the id, nothing opens from this call;
            // OnOrchestratorStateChanged reopens only armed ids.
            await _orchestrator.DownloadPresentationAsync(presentation);
            return;
        }

        await OpenInstalledAsync(presentation, owner, pageNumber, playlist);
    }

    /// <summary>
    /// Opens a file item in a viewer window, sending URL types to OpenUrlAsync. The
    /// recently-updated flag is cleared first, an already open presentation is focused instead of
    /// reopened, and then the prompt, gates, session, registration and display follow in that
    /// order.
    /// </summary>
    public async Task OpenInstalledAsync(PresentationEntity presentation, Window? owner = null, int? pageNumber = null, PlaylistPlayback? playlist = null)
    {
        ArgumentNullException.ThrowIfNull(presentation);

        if (PresentationTypeHelper.IsUrlType(presentation.Type))
        {
            await OpenUrlAsync(presentation, owner, playlist);
            return;
        }

        // This runs before the already-open check, so focusing an existing window also clears the
        // flag.
        await ClearRecentlyUpdatedOnOpenAsync(presentation);

        if (PresentationWindowManager.Instance.IsOpen(presentation.Id))
        {
            _logger.LogDebug("Presentation {Id} already open — focusing existing window", presentation.Id);

            if (PresentationWindowManager.Instance.TryGetWindow(presentation.Id) is PresentationViewerWindow existingWindow)
            {
                // The requested page, which may be null, goes to the open viewer before it is
                // activated.
                existingWindow.ViewerPage.ViewModel.RequestCitationPage(pageNumber);
                existingWindow.Activate();
            }

            // A deep link aimed at an open presentation updates that window's running session
            // instead of starting a second one.
            await ApplyPendingDeepLinkToExistingSessionAsync(presentation.Id);

            return;
        }

        // Read before anything is registered here, so it reflects only windows that were open
        // before this call.
        bool isFirstPresentation = !PresentationWindowManager.Instance.HasOpenPresentations;

        // Prompt for a customer only when required; cancelling the prompt aborts the open.
        if (await _promptService.ShouldPromptForCustomerAsync(presentation, isFirstPresentation))
        {
            var picker = new CrmCustomerPickerDialog(null) { Owner = owner };
            // Closing the picker without a true result counts as cancelling, the same as an
            // explicit Cancel outcome.
            if (picker.ShowDialog() != true || picker.Outcome == Models.CustomerPickerOutcome.Cancel)
            {
                _logger.LogInformation("Customer prompt cancelled — not opening presentation {Id}", presentation.Id);
                return;
            }

            _logger.LogInformation("Customer prompt outcome {Outcome} for presentation {Id}", picker.Outcome, presentation.Id);
        }

        // Gates run in a fixed order and a declined acknowledgment aborts the open.
        IReadOnlyList<PresentationOpenGate> gates = PresentationOpenGates.Build(presentation, _openInstructions);

        foreach (PresentationOpenGate gate in gates)
        {
            switch (gate)
            {
                case PresentationOpenGate.InternalUseOnly:
                    bool acknowledged = await _dialogs.ConfirmAsync(
                        "FOR INTERNAL USE ONLY",
                        "This file is for internal use only. It is not to be shown to or shared with customers.",
                        primaryText: "I acknowledge, proceed",
                        isDefaultConfirm: false,
                        closeText: "Cancel, close this file");
                    if (!acknowledged)
                    {
                        _logger.LogInformation("Internal-use acknowledgment cancelled — not opening presentation {Id}", presentation.Id);
                        return;
                    }
                    break;

                case PresentationOpenGate.OpenInstructions:
                    // Unlike the internal-use gate, dismissing this dialog does not stop the open;
                    // only a true result calls RecordSeen with the text and frequency.
                    var dialog = new OpenInstructionsDialog(OpenInstructionsService.NormalizedText(presentation.OpenInstructions)) { Owner = owner };
                    if (dialog.ShowDialog() == true)
                    {
                        _openInstructions.RecordSeen(presentation.Id, presentation.OpenInstructions, presentation.OpenInstructionsFrequency);
                    }
                    break;
            }
        }

        // Started only after every gate passes, so a cancelled prompt or gate never creates a
        // tracking session; this also takes any queued deep-link context for the id.
        DeviceSessionEntity session = await StartViewingSessionAsync(presentation.Id, playlist);

        var window = new PresentationViewerWindow
        {
            Owner = owner,
            WindowState = WindowState.Maximized
        };

        // The playlist is attached only when it yields a local id for this presentation; a
        // playlist that does not contain the id is ignored.
        int? startIndex = playlist?.LocalIdFor(presentation.Id);
        if (startIndex.HasValue)
        {
            window.AttachPlaylist(playlist!);
        }

        // Registration and the Closed binding come before InitializeAndShowAsync, so the manager
        // knows the window and a later close can end the session even if initialization throws.
        PresentationWindowManager.Instance.Register(presentation.Id, window, session.Id);
        window.BindViewingSession(presentation.Id, session.Id);
        BindWindowSession(window, session.Id, presentation.Id);
        NavigationLog.To("PresentationViewerPage", $"presentationId={presentation.Id}");

        try
        {
            await window.InitializeAndShowAsync(presentation.Id, pageNumber);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Viewer init failed for presentation {Id} — ending session", presentation.Id);
            // Ending the session on this path relies on the Closed handler bound above; errors
            // from Close are swallowed so the failure path still returns.
            try { window.Close(); } catch { }
            return;
        }
    }

    /// <summary>
    /// Opens a URL presentation in a window built by the factory. It checks for a valid external
    /// address and connectivity, focuses an existing window for the same id, and otherwise starts a
    /// session, logs an open event, registers, binds and shows the window.
    /// </summary>
    internal async Task OpenUrlAsync(PresentationEntity presentation, Window? owner, PlaylistPlayback? playlist = null)
    {
        if (!UrlPresentation.TryGetExternalUri(presentation.ExternalUrl, out Uri? target))
        {
            _logger.LogWarning("URL presentation {Id} is missing a valid external_url", presentation.Id);
            await _dialogs.AlertAsync("Unable to Open Link", "This file has no web address.");
            return;
        }

        if (!_connectivity.IsConnected)
        {
            _logger.LogInformation("URL presentation {Id} blocked — device is offline", presentation.Id);
            await _dialogs.AlertAsync("You're Offline", "Check your internet connection and try again.");
            return;
        }

        if (PresentationWindowManager.Instance.IsOpen(presentation.Id))
        {
            _logger.LogDebug("URL presentation {Id} already open — focusing existing window", presentation.Id);
            // Only activation here; a URL window has no page to move to.
            PresentationWindowManager.Instance.TryGetWindow(presentation.Id)?.Activate();
            await ApplyPendingDeepLinkToExistingSessionAsync(presentation.Id);
            return;
        }

        Window window;
        try
        {
            // The window is created before any session starts, so a factory failure leaves no
            // session or registration behind.
            window = _urlWindowFactory.Create(presentation.Name, target!);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create URL window for presentation {Id}", presentation.Id);
            await _dialogs.AlertAsync("Unable to Open Link", "This file has no web address.");
            return;
        }

        DeviceSessionEntity session = await StartViewingSessionAsync(presentation.Id, playlist);
        // Unlike the file path, the URL path logs the open event itself right after the session
        // starts.
        await _sessionTracking.LogEventAsync(session.Id, "presentation", "open", "open-presentation");

        window.Owner = owner;
        window.WindowState = WindowState.Maximized;

        // URL windows use RegisterUrl, while file viewers use Register, but both get the same
        // Closed binding that ends the session.
        PresentationWindowManager.Instance.RegisterUrl(presentation.Id, window, session.Id);
        BindWindowSession(window, session.Id, presentation.Id);

        _logger.LogInformation("Opening URL presentation {Id} in embedded browser", presentation.Id);

        try
        {
            window.Show();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to show URL window for presentation {Id}", presentation.Id);
            window.Close();
            await _dialogs.AlertAsync("Unable to Open Link", "This file has no web address.");
        }
    }

    /// <summary>
    /// Takes any queued deep-link context for this id and passes its CRM id, session data and CRM
    /// object, plus the playlist UUID, to the new session; with no context those three arguments
    /// are null.
    /// </summary>
    private async Task<DeviceSessionEntity> StartViewingSessionAsync(int presentationId, PlaylistPlayback? playlist)
    {
        PendingDeepLinkService.ViewingSessionContext? ctx =
            _pendingDeepLinks.TakeForViewingSession(presentationId);

        string? playlistUuid = await ResolvePlaylistUuidAsync(playlist, presentationId);

        return await _sessionTracking.StartSessionAsync(
            presentationId,
            ctx?.CrmRelatedId,
            ctx?.SessionDataJson,
            ctx?.CrmRelatedObject,
            playlistUuid);
    }

    /// <summary>
    /// Maps the presentation to its local playlist id and reads that playlist's UUID; no playlist,
    /// an id missing from it, or a failed read all give null, so the session still starts without
    /// playlist attribution.
    /// </summary>
    private async Task<string?> ResolvePlaylistUuidAsync(PlaylistPlayback? playlist, int presentationId)
    {
        int? playlistId = playlist?.LocalIdFor(presentationId);
        if (playlistId is not { } localId)
        {
            return null;
        }

        try
        {
            return await _dataService.GetPlaylistUuidAsync(localId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Playlist {LocalId} UUID was not read", localId);
            return null;
        }
    }

    /// <summary>
    /// Applies queued deep-link context to the session of an already open window, and returns
    /// quietly when nothing is queued or the manager holds no session id.
    /// </summary>
    private async Task ApplyPendingDeepLinkToExistingSessionAsync(int presentationId)
    {
        PendingDeepLinkService.ViewingSessionContext? ctx =
            _pendingDeepLinks.TakeForViewingSession(presentationId);

        if (ctx is null)
        {
            return;
        }

        string? sessionId = PresentationWindowManager.Instance.GetSessionId(presentationId);

        if (string.IsNullOrEmpty(sessionId))
        {
            return;
        }

        await _sessionTracking.ApplySessionDeepLinkAsync(sessionId, ctx.SessionDataJson, ctx.CrmRelatedId, ctx.CrmRelatedObject);
    }

    /// <summary>
    /// Runs on each orchestrator state change, possibly off the UI thread. Each armed id whose
    /// download reached Completed or Failed is removed and then either opened or has its deep link
    /// discarded; ids still in progress or without a state stay armed.
    /// </summary>
    private void OnOrchestratorStateChanged(object? sender, EventArgs e)
    {
        // Cheap early exit, since most state changes arrive while nothing is armed.
        if (_openAfterInstall.IsEmpty)
        {
            return;
        }

        // ConcurrentDictionary.Keys returns a snapshot, so removing entries inside this loop is
        // allowed.
        foreach (int id in _openAfterInstall.Keys)
        {
            if (!_orchestrator.DownloadStates.TryGetValue(id, out PresentationDownloadState? state)
                || state.Status is not DownloadStatus.Completed and not DownloadStatus.Failed)
            {
                continue;
            }

            // Only the call that actually removes the id acts on it, so two racing state changes
            // open a completed download once. Example: ids 5 and 9 armed, 5 Completed and 9 still
            // downloading: 5 is removed and opened, 9 waits for a later event.
            if (!_openAfterInstall.TryRemove(id, out _))
            {
                continue;
            }

            if (state.Status == DownloadStatus.Completed)
            {
                // Fire-and-forget; OpenAfterInstallAsync catches and logs its own failures.
                _ = OpenAfterInstallAsync(id);
                continue;
            }

            // A failed download must consume its armed intent instead of holding it until
            // some later unrelated state change causes an open the user never asked for.
            _pendingDeepLinks.DiscardIfBoundTo(id);
        }
    }

    /// <summary>
    /// Re-reads the entity and opens it only when the database now marks it installed; otherwise
    /// the queued deep link for the id is discarded.
    /// </summary>
    private async Task OpenAfterInstallAsync(int presentationId)
    {
        try
        {
            PresentationEntity? presentation = await _dataService.GetPresentationByIdAsync(presentationId);

            if (presentation is null || !presentation.Installed)
            {
                _logger.LogWarning("Open-after-install skipped — presentation {Id} is not installed", presentationId);
                _pendingDeepLinks.DiscardIfBoundTo(presentationId);
                return;
            }

            // Application.Current is null outside a running WPF application, which leaves the new
            // window without an owner.
            Window? owner = Application.Current?.MainWindow;
            await OpenInstalledAsync(presentation, owner);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Open-after-install failed for presentation {Id}", presentationId);
        }
    }

    /// <summary>
    /// Resets the flag in the database and then on the passed entity, doing neither when the flag
    /// is already clear.
    /// </summary>
    internal async Task ClearRecentlyUpdatedOnOpenAsync(PresentationEntity presentation)
    {
        if (!presentation.RecentlyUpdated)
        {
            return;
        }

        await _dataService.ResetRecentlyUpdatedAsync(presentation.Id);
        presentation.RecentlyUpdated = false;
    }

    /// <summary>
    /// Advances an open playlist window to <paramref name="presentationId"/>: tears down the
    /// current presentation and its session, then reuses the same window for the next item.
    /// A playable item replaces the host's content in place; everything else falls back to a
    /// normal open, which focuses an existing window.
    /// </summary>
    public async Task AdvancePlaylistAsync(PresentationViewerWindow window, int presentationId, int? index = null)
    {
        ArgumentNullException.ThrowIfNull(window);

        // A null result, either no playlist on the window or none returned by MovingTo, ends the
        // advance with nothing changed.
        PlaylistPlayback? playback = window.Playlist?.MovingTo(presentationId, index);
        if (playback is null)
        {
            return;
        }

        // Moving to the item already showing reloads nothing; a repeated copy only moves the position.
        if (presentationId == window.Playlist?.CurrentId)
        {
            // Example: the playlist holds id 7 at positions 1 and 4 with 7 showing at 1; moving to
            // position 4 only reattaches the playlist at 4.
            if (playback.CurrentIndex != window.Playlist.CurrentIndex)
                window.AttachPlaylist(playback);
            return;
        }

        // The token claimed here is checked with IsPlaylistAdvanceCurrent after later awaits, and
        // the advance stops once it no longer holds the current claim.
        int token = window.ClaimPlaylistAdvance();

        PresentationEntity? presentation = await _dataService.GetPresentationByIdAsync(presentationId);
        if (!window.IsPlaylistAdvanceCurrent(token) || window.Playlist is null)
        {
            return;
        }

        if (presentation is null)
        {
            // An id missing from the local database leaves the window on its current item.
            return;
        }

        if (!PresentationTypeHelper.IsReadyToOpen(presentation))
        {
            // A not-ready item is only queued for download; the window stays on the current item
            // and nothing is armed to open it afterward.
            await _orchestrator.DownloadPresentationAsync(presentation);
            return;
        }

        if (PresentationTypeHelper.IsUrlType(presentation.Type))
        {
            if (!window.IsPlaylistAdvanceCurrent(token))
            {
                return;
            }

            // Attach the playlist at the new item so the host window stays attributed to its
            // playlist row when the URL item opens.
            window.AttachPlaylist(playback);

            // The playlist window is passed as owner, and if this id is already open OpenUrlAsync
            // only focuses that window.
            await OpenUrlAsync(presentation, window, playback);
            return;
        }

        // A file item that is already open in some other window is handed over as a user open
        // (it focuses that window) rather than double-opened here.
        if (PresentationWindowManager.Instance.TryGetWindow(presentation.Id) is { } otherWindow
            && otherWindow != window)
        {
            // Since the item is ready and open elsewhere, this normal open ends up focusing the
            // other window.
            await OpenOrDownloadAsync(presentation, window);
            return;
        }

        // Otherwise the file item replaces the viewer content inside this same window.
        await ReplaceViewerAsync(window, presentation, playback, token);
    }

    /// <summary>
    /// Resolves every playlist item to a name + ready flag, in playlist order, for the viewer's
    /// playlist-wide jump surface.
    /// </summary>
    public async Task<IReadOnlyList<PlaylistJumpRow>> LoadPlaylistJumpRowsAsync(PlaylistPlayback playback)
    {
        // One batch fetch is made; rows are then built in playlist order, not in fetch order.
        List<PresentationEntity> fetched = await _dataService.GetPresentationsByIdsAsync(playback.PresentationIds);

        var byId = new Dictionary<int, PresentationEntity>(fetched.Count);
        foreach (PresentationEntity presentation in fetched)
        {
            // TryAdd keeps the first entity per id, so duplicate results from the fetch cannot
            // throw.
            byId.TryAdd(presentation.Id, presentation);
        }

        var rows = new List<PlaylistJumpRow>(playback.PresentationIds.Count);
        foreach (int presentationId in playback.PresentationIds)
        {
            // Ids not found locally are left out, so the row count can be smaller than the
            // playlist; a repeated id yields one row per occurrence, each marked current when it
            // matches CurrentId.
            if (!byId.TryGetValue(presentationId, out PresentationEntity? presentation))
            {
                continue;
            }

            // Blank or whitespace names appear as "Presentation", and IsOnDevice uses the same
            // readiness test as AdvancePlaylistAsync.
            rows.Add(new PlaylistJumpRow(
                Id: presentationId,
                Name: string.IsNullOrWhiteSpace(presentation.Name) ? "Presentation" : presentation.Name,
                IsCurrent: presentationId == playback.CurrentId,
                IsOnDevice: PresentationTypeHelper.IsReadyToOpen(presentation)));
        }

        return rows;
    }

    /// <summary>
    /// Swaps the presentation shown in a playlist window: it ends the old session, starts a new
    /// one, rebinds manager and window to the new id, then reloads the viewer page. The claim token
    /// and the open host are checked again after each await, since a newer advance or a close can
    /// happen in between.
    /// </summary>
    private async Task ReplaceViewerAsync(PresentationViewerWindow window, PresentationEntity presentation, PlaylistPlayback playback, int token)
    {
        if (!window.IsPlaylistAdvanceCurrent(token) || !window.IsPlaylistHostOpen)
        {
            return;
        }

        // Needs the window's current presentation id and a non-empty session id, because the
        // manager entry and the old session are rebound and ended from them.
        if (window.CurrentPresentationId is not int previousId || window.CurrentSessionId is not { Length: > 0 } oldSessionId)
        {
            return;
        }

        await ClearRecentlyUpdatedOnOpenAsync(presentation);

        if (!window.IsPlaylistAdvanceCurrent(token) || !window.IsPlaylistHostOpen)
        {
            return;
        }

        try
        {
            // A failure ending the old session is only logged and the advance continues, so the
            // next item still opens.
            await _sessionTracking.LogEventAsync(oldSessionId, "presentation", "close", "close-presentation");
            await _sessionTracking.EndSessionAsync(oldSessionId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to end session before playlist advance to {Id}", presentation.Id);
        }

        // Closed while the previous session was ending: the presentation already left the manager, so
        // binding the replacement would strand it under an id nothing will ever unregister.
        if (!window.IsPlaylistAdvanceCurrent(token) || !window.IsPlaylistHostOpen)
        {
            return;
        }

        DeviceSessionEntity session = await StartViewingSessionAsync(presentation.Id, playback);

        if (!window.IsPlaylistAdvanceCurrent(token) || !window.IsPlaylistHostOpen)
        {
            // The window closed or was superseded while the new session started, so that session
            // is ended at once instead of being left unbound.
            await _sessionTracking.EndSessionAsync(session.Id);
            return;
        }

        // Moves the manager's entry from the previous id to the new one, so the Closed handler
        // later unregisters the new id.
        PresentationWindowManager.Instance.Rebind(previousId, presentation.Id, session.Id);
        window.BindViewingSession(presentation.Id, session.Id);
        BindWindowSession(window, session.Id, presentation.Id);
        // The playlist is attached at its new position only after the session is bound.
        window.AttachPlaylist(playback);

        try
        {
            await window.ViewerPage.ReloadPresentationAsync(presentation.Id);
        }
        catch (Exception ex)
        {
            // A reload failure is only logged; the new session stays bound to the window and ends
            // when it closes.
            _logger.LogError(ex, "Playlist replace failed for presentation {Id}", presentation.Id);
        }
    }

    /// <summary>
    /// Ties a window to the CRM session it owns and ends that session when the window closes.
    /// The handler re-reads the binding, because a playlist advance rewrites it in place.
    /// </summary>
    private void BindWindowSession(Window window, string sessionId, int presentationId)
    {
        // Later calls for the same window return the existing binding, so the same object is
        // updated in place.
        SessionCloseBinding binding = _sessionBindings.GetOrCreateValue(window);
        binding.SessionId = sessionId;
        binding.PresentationId = presentationId;

        // Only the first call subscribes. Re-binding on a playlist advance updates the stored binding
        // without doubling the Closed handler, so each window ends exactly one session.
        if (binding.HandlerAttached)
        {
            return;
        }

        binding.HandlerAttached = true;

        window.Closed += (_, _) =>
        {
            // Example: a window opened on id 3 and advanced to id 8 ends the session for 8 and
            // unregisters 8 when it closes.
            if (_sessionBindings.TryGetValue(window, out SessionCloseBinding? current))
            {
                // Not awaited; EndWindowSessionAsync handles its own errors.
                _ = EndWindowSessionAsync(current.SessionId, current.PresentationId);
            }
        };
    }

    /// <summary>
    /// Logs a close event and ends the session; the finally block unregisters the presentation even
    /// when tracking throws, so the manager stops reporting it open.
    /// </summary>
    private async Task EndWindowSessionAsync(string sessionId, int presentationId)
    {
        try
        {
            await _sessionTracking.LogEventAsync(sessionId, "presentation", "close", "close-presentation");
            await _sessionTracking.EndSessionAsync(sessionId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to end session for presentation {Id}", presentationId);
        }
        finally
        {
            PresentationWindowManager.Instance.Unregister(presentationId);
        }
    }

    /// <summary>Mutable holder for the CRM session a presentation window owns.</summary>
    private sealed class SessionCloseBinding
    {
        /// <summary>
        /// Starts empty and is always set by BindWindowSession before the Closed handler is
        /// attached.
        /// </summary>
        public string SessionId { get; set; } = string.Empty;
        public int PresentationId { get; set; }

        /// <summary>Whether the window's Closed handler has been attached (it stays a one-time handler).</summary>
        public bool HandlerAttached { get; set; }
    }
}
