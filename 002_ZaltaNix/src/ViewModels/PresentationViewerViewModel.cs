/*
 * Loads one presentation by id and works out how to show it: as a PDF, HTML page, video, image or
 * Office file, downloading files first when needed and exposing the local path or URL through
 * observable properties. InitializeAsync fetches the entity and its files, asks
 * PresentationContentResolver for a content file and type, calls one loader, and then checks
 * whether the file can open in a native Office app. HTML content is served by a local
 * PresentationWebServer that this view model owns until OnClosingAsync stops it. A close counter
 * lets a server that finishes starting after the close be thrown away. Page navigation keeps
 * CurrentPage in bounds, and a requested citation page waits until TotalPages is known.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Threading;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.ViewModels;

public sealed partial class PresentationViewerViewModel : BaseViewModel
{
    private readonly PresentationDataService _dataService;
    private readonly ISessionTrackingService _sessionTracking;
    private readonly IPresentationDownloadService _downloadService;
    private readonly IOfficeAppService _officeAppService;
    private readonly Dispatcher _dispatcher;
    private readonly ILogger<PresentationViewerViewModel> _logger;
    /// <summary>
    /// Set from the window manager in InitializeAsync and cleared on close; while null, the loaders
    /// skip logging their open event.
    /// </summary>
    private string? _sessionId;
    private PresentationWebServer? _webServer;
    /// <summary>
    /// Keeps the last delegate assigned, including before any server exists, so LoadHtmlAsync can
    /// attach it once its server has started.
    /// </summary>
    private IPresentationWebServerDelegate? _pendingDelegate;
    /// <summary>
    /// Incremented on every close; LoadHtmlAsync takes a snapshot before its awaits and compares it
    /// after StartAsync to detect a close that happened in between.
    /// </summary>
    private int _closeCount;

    /// <summary>
    /// The getter reads through to the server, so it returns null until a server is running, even
    /// if a value was already assigned.
    /// </summary>
    public IPresentationWebServerDelegate? WebServerDelegate
    {
        get => _webServer?.Delegate;
        set
        {
            if (_webServer != null)
                _webServer.Delegate = value;
            _pendingDelegate = value;
        }
    }

    public PresentationEntity? CurrentPresentation { get; private set; }
    public string? ActiveSessionId => _sessionId;

    /// <summary>
    /// Zero-based index; each change re-evaluates both navigation commands and the derived page
    /// properties.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(GoToPreviousPageCommand))]
    [NotifyCanExecuteChangedFor(nameof(GoToNextPageCommand))]
    [NotifyPropertyChangedFor(nameof(PageIndicatorText))]
    [NotifyPropertyChangedFor(nameof(CanGoToPreviousPage))]
    [NotifyPropertyChangedFor(nameof(CanGoToNextPage))]
    private int _currentPage;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(GoToPreviousPageCommand))]
    [NotifyCanExecuteChangedFor(nameof(GoToNextPageCommand))]
    [NotifyPropertyChangedFor(nameof(PageIndicatorText))]
    [NotifyPropertyChangedFor(nameof(CanGoToPreviousPage))]
    [NotifyPropertyChangedFor(nameof(CanGoToNextPage))]
    private int _totalPages;

    [ObservableProperty] private ViewerContentType _contentType;
    [ObservableProperty] private double _downloadProgress;
    [ObservableProperty] private string? _localFilePath;
    [ObservableProperty] private string? _contentUrl;
    /// <summary>True when the open file can be handed to a native Office app.</summary>
    [ObservableProperty] private bool _canOpenInOfficeApp;
    [ObservableProperty] private string _officeAppName = "Office";

    /// <summary>
    /// Null until first armed; OfficePromptGate treats null as already acknowledged.
    /// </summary>
    private TaskCompletionSource? _officePromptGate;
    /// <summary>
    /// Written only by ApplyOfficeState and read by TryOpenInOfficeApp.
    /// </summary>
    private string? _officeLocalFilePath;
    /// <summary>
    /// Holds a citation jump requested before the page count is known; cleared once applied.
    /// </summary>
    private int? _pendingCitationPage1Based;
    private readonly IDbContextFactory<ZaltaNix.Data.ZaltaNixDbContext> _dbContextFactory;
    /// <summary>The Office app this presentation opens in, once evaluated.</summary>
    public OfficeAppKind? CurrentOfficeApp { get; private set; }

    /// <summary>
    /// Completes once the Office reminder prompt has been acknowledged
    /// (or immediately when no prompt is pending).
    /// </summary>
    internal Task OfficePromptGate => _officePromptGate?.Task ?? Task.CompletedTask;

    /// <summary>
    /// Any earlier gate is completed before it is replaced, so code awaiting the old task is not
    /// left waiting for ever. RunContinuationsAsynchronously keeps those awaiters from running
    /// inline inside the caller of TrySetResult.
    /// </summary>
    internal void ArmOfficePromptGate()
    {
        _officePromptGate?.TrySetResult();
        _officePromptGate = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    internal void CompleteOfficePromptGate()
    {
        // TrySetResult makes repeated calls, or calls when no gate is armed, harmless; the gate
        // then stays complete until it is armed again.
        _officePromptGate?.TrySetResult();
    }

    public bool CanGoToPreviousPage => PresentationViewerPageBounds.CanGoPrevious(CurrentPage, TotalPages);

    public bool CanGoToNextPage => PresentationViewerPageBounds.CanGoNext(CurrentPage, TotalPages);

    /// <summary>
    /// Shown one-based: CurrentPage 0 with TotalPages 12 gives "1 / 12"; with no pages it is empty.
    /// </summary>
    public string PageIndicatorText =>
        TotalPages <= 0 ? string.Empty : $"{CurrentPage + 1} / {TotalPages}";

    public PresentationViewerViewModel(
        PresentationDataService dataService,
        ISessionTrackingService sessionTracking,
        IPresentationDownloadService downloadService,
        Dispatcher dispatcher,
        ILogger<PresentationViewerViewModel> logger,
        IOfficeAppService officeAppService,
        IDbContextFactory<ZaltaNix.Data.ZaltaNixDbContext>? dbContextFactory = null)
    {
        _dataService = dataService;
        _sessionTracking = sessionTracking;
        _downloadService = downloadService;
        _dispatcher = dispatcher;
        _logger = logger;
        _officeAppService = officeAppService;
        // When no factory is injected, it is taken from the application's service locator.
        _dbContextFactory = dbContextFactory ?? App.GetService<IDbContextFactory<ZaltaNix.Data.ZaltaNixDbContext>>();
    }

    public async Task InitializeAsync(int presentationId)
    {
        // Resets state before the first await, so the view shows loading with no stale error or
        // Office option left from an earlier load.
        ContentType = ViewerContentType.Loading;
        ClearError();
        ApplyOfficeState(OfficeAppOpenState.None);

        var presentation = await _dataService.GetPresentationByIdAsync(presentationId);
        if (presentation == null)
        {
            SetError("Presentation not found.");
            ContentType = ViewerContentType.Error;
            return;
        }

        Title = presentation.Name;
        CurrentPresentation = presentation;
        // May be null, in which case no open events are logged for this window.
        _sessionId = PresentationWindowManager.Instance.GetSessionId(presentationId);

        var files = await _dataService.GetPresentationFilesAsync(presentationId);
        var contentFile = PresentationContentResolver.SelectContentFile(presentation, files);
        var detectedType = PresentationContentResolver.DetectContentType(presentation, contentFile);

        // PDF, video, image and Office need a content file; HTML can still work without one when
        // the presentation has an ExternalUrl.
        switch (detectedType)
        {
            case ViewerContentType.Pdf:
                if (contentFile == null)
                {
                    SetError("PDF file not found. Re-download this presentation.");
                    ContentType = ViewerContentType.Error;
                }
                else
                    await LoadPdfAsync(presentation, contentFile);
                break;

            case ViewerContentType.Html:
                await LoadHtmlAsync(presentation, contentFile);
                break;

            case ViewerContentType.Video:
                if (contentFile == null)
                {
                    SetError("Video file not found. Re-download this presentation.");
                    ContentType = ViewerContentType.Error;
                }
                else
                    await LoadVideoAsync(contentFile);
                break;

            case ViewerContentType.Image:
                if (contentFile == null)
                {
                    SetError("Image file not found. Re-download this presentation.");
                    ContentType = ViewerContentType.Error;
                }
                else
                    await LoadImageAsync(contentFile);
                break;

            case ViewerContentType.Office:
                if (contentFile == null)
                {
                    SetError("Office file not found. Re-download this presentation.");
                    ContentType = ViewerContentType.Error;
                }
                else
                    await LoadOfficeAsync(presentation, contentFile);
                break;

            default:
                SetError("This content type is not yet supported.");
                ContentType = ViewerContentType.Unsupported;
                break;
        }

        // Reached after every branch, failed ones included, so Office eligibility is judged
        // separately from whether the viewer loaded; only the not-found case returns before it.
        await LoadOfficeAppStateAsync(files);
    }

    private async Task LoadOfficeAppStateAsync(IReadOnlyList<PresentationFileEntity> files)
    {
        var presentation = CurrentPresentation;
        if (presentation is null)
        {
            ApplyOfficeState(OfficeAppOpenState.None);
            return;
        }

        // A failed evaluation is logged and reduced to the None state, so the Office option is
        // hidden and the view does not fail.
        try
        {
            var state = await _officeAppService.EvaluateAsync(presentation, files);
            ApplyOfficeState(state);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Office app eligibility failed for presentation {Id}", presentation.Id);
            ApplyOfficeState(OfficeAppOpenState.None);
        }
    }

    private void ApplyOfficeState(OfficeAppOpenState state)
    {
        CanOpenInOfficeApp = state.CanOpen;
        CurrentOfficeApp = state.App;
        OfficeAppName = state.AppDisplayName;
        _officeLocalFilePath = state.LocalFilePath;
    }

    /// <summary>Opens the Office source file in the detected Office app.</summary>
    public bool TryOpenInOfficeApp()
    {
        // All three must hold: the flag is set, an app was detected (bound to app), and a local
        // file path is known.
        if (!CanOpenInOfficeApp || CurrentOfficeApp is not { } app || string.IsNullOrEmpty(_officeLocalFilePath))
            return false;

        return _officeAppService.TryOpen(app, _officeLocalFilePath);
    }

    public async Task OnClosingAsync()
    {
        // Clearing the session id first means a loader still awaiting when the window closes skips
        // its open-event log, because each loader checks _sessionId after its awaits.
        _sessionId = null;
        _closeCount++;
        if (_webServer != null)
        {
            await _webServer.StopAsync();
            // After the reset, IsLocalWebServer reports false and LocalServerUrl is empty.
            _webServer = null;
        }
    }

    public bool IsLocalWebServer => _webServer != null;

    public string LocalServerUrl => _webServer?.BaseUrl ?? string.Empty;

    /// <summary>
    /// Secret of the local web server; null until the server has started.
    /// </summary>
    public string? LoopbackSecret { get; private set; }

    /// <summary>
    /// Serialized local-storage prefetch payload for embedded HTML previews.
    /// </summary>
    public async Task<string> GetLocalStoragePrefetchJsonAsync()
    {
        // Callers always receive a JSON array; with no user or no loaded presentation it is the
        // empty array.
        var settingsService = App.GetService<ISettingsService>();
        var userId = settingsService.UserId;
        if (userId == null || CurrentPresentation == null)
            return "[]";

        var presentationId = CurrentPresentation.Id;

        await using var dbContext = await _dbContextFactory.CreateDbContextAsync();
        // Only entries for this user and this presentation, newest first, with just the key and
        // value projected.
        var entries = await dbContext.LocalStorageEntries
            .Where(e => e.UserId == userId.Value && e.PresentationId == presentationId)
            .OrderByDescending(e => e.CreatedAt)
            .Select(e => new ZaltaNix.Models.LocalStoragePrefetchEntry
            {
                Key = e.Key,
                Value = e.Value,
            })
            .ToListAsync();

        // Serialized through the source-generated JSON context, not through reflection.
        return System.Text.Json.JsonSerializer.Serialize(
            entries,
            ZaltaNix.Serialization.ZaltaNixJsonContext.Default.ListLocalStoragePrefetchEntry);
    }

    [RelayCommand(CanExecute = nameof(CanGoToPreviousPage))]
    private void GoToPreviousPage() => StepPage(-1);

    [RelayCommand(CanExecute = nameof(CanGoToNextPage))]
    private void GoToNextPage() => StepPage(1);

    private void StepPage(int delta)
    {
        // TryStep yields null when the step is not allowed, which leaves the page unchanged.
        if (PresentationViewerPageBounds.TryStep(CurrentPage, TotalPages, delta) is { } next)
            CurrentPage = next;
    }

    partial void OnCurrentPageChanged(int value)
    {
        // Setting CurrentPage here raises this handler again with the clamped value; that call
        // finds nothing to change and stops.
        var clamped = PresentationViewerPageBounds.Clamp(value, TotalPages);
        if (clamped != value)
            CurrentPage = clamped;
    }

    partial void OnTotalPagesChanged(int value)
    {
        // A new count can leave the current index out of range, so it is clamped again, and a
        // pending citation is retried now that the count may be known.
        CurrentPage = PresentationViewerPageBounds.Clamp(CurrentPage, value);
        TryApplyCitationPage();
    }

    /// <summary>Requests a jump to a 1-based page number.</summary>
    public void RequestCitationPage(int? pageNumber1Based)
    {
        // Null, zero or negative clears any pending request. Otherwise the request is stored and
        // tried now; if TotalPages is still 0, it waits for OnTotalPagesChanged.
        _pendingCitationPage1Based = pageNumber1Based is > 0 ? pageNumber1Based : null;
        TryApplyCitationPage();
    }

    private void TryApplyCitationPage()
    {
        if (_pendingCitationPage1Based is not { } requested || TotalPages <= 0)
            return;

        // Converts to zero-based before clamping: a request for page 5 passes index 4 to Clamp
        // with the current page count.
        CurrentPage = PresentationViewerPageBounds.Clamp(requested - 1, TotalPages);
        _pendingCitationPage1Based = null;
    }

    private async Task LoadPdfAsync(PresentationEntity presentation, PresentationFileEntity file)
    {
        // Fills in a missing path and code from the presentation so the download service can
        // locate the file; MainPath is trimmed and leading slashes are removed so it is relative.
        if (string.IsNullOrEmpty(file.Path) && !string.IsNullOrEmpty(presentation.MainPath))
            file.Path = presentation.MainPath.Trim().TrimStart('/');
        if (string.IsNullOrEmpty(file.PresentationCode) && !string.IsNullOrEmpty(presentation.Code))
            file.PresentationCode = presentation.Code;

        var localPath = await EnsureDownloadedAsync(file);
        // When the resolver's main-file path exists on disk, it is used in place of the downloaded
        // content file.
        var presentationsDir = _downloadService.GetPresentationDirectory(presentation.Code, presentation.Id);
        var mainPdfPath = PresentationContentResolver.GetMainFileLocalPath(presentation, presentationsDir);
        if (!string.IsNullOrEmpty(mainPdfPath) && File.Exists(mainPdfPath))
            localPath = mainPdfPath;

        if (localPath == null || !File.Exists(localPath))
        {
            SetError("Failed to download PDF. Re-download this presentation.");
            ContentType = ViewerContentType.Error;
            return;
        }

        var ext = Path.GetExtension(localPath);
        // A path ending in an image extension means only a thumbnail was found, so it is reported
        // as an error and not shown as a PDF.
        if (ext is ".png" or ".jpg" or ".jpeg" or ".gif" or ".webp" or ".bmp")
        {
            _logger.LogWarning(
                "PDF open resolved to image path {Path} (likely thumbnail). main_path={MainPath}",
                localPath, presentation.MainPath);
            SetError("Could not find the PDF file (only a thumbnail is available). Try re-downloading.");
            ContentType = ViewerContentType.Error;
            return;
        }

        LocalFilePath = localPath;
        ContentType = ViewerContentType.Pdf;

        if (_sessionId != null)
            await _sessionTracking.LogEventAsync(_sessionId, "presentation", "open", "open-presentation");
    }

    private async Task LoadHtmlAsync(PresentationEntity presentation, PresentationFileEntity? file)
    {
        // Snapshot of the close counter; compared after the server starts.
        var closeCount = _closeCount;
        // An external URL takes precedence: nothing is downloaded and no local server is started.
        if (!string.IsNullOrEmpty(presentation.ExternalUrl))
        {
            ContentUrl = presentation.ExternalUrl;
            ContentType = ViewerContentType.Html;

            if (_sessionId != null)
                await _sessionTracking.LogEventAsync(_sessionId, "presentation", "open", "open-presentation");
            return;
        }

        if (file == null)
        {
            SetError("No content available for this presentation.");
            ContentType = ViewerContentType.Unsupported;
            return;
        }

        // Only when the content file is missing, every file of the presentation not yet downloaded
        // is fetched, so the page's assets are present too. All downloads share one progress
        // reporter, and the loop stops at the first failure.
        if (!_downloadService.IsDownloaded(file))
        {
            ContentType = ViewerContentType.Downloading;
            var progress = new Progress<double>(p => DownloadProgress = p);

            var allFiles = await _dataService.GetPresentationFilesAsync(presentation.Id);
            foreach (var fileToDownload in allFiles.Where(f => !_downloadService.IsDownloaded(f)))
            {
                if (string.IsNullOrEmpty(fileToDownload.PresentationCode) && !string.IsNullOrEmpty(presentation.Code))
                    fileToDownload.PresentationCode = presentation.Code;
                var downloaded = await _downloadService.DownloadFileAsync(fileToDownload, progress);
                if (downloaded == null)
                {
                    SetError("Failed to download presentation files.");
                    ContentType = ViewerContentType.Error;
                    return;
                }
            }
        }
        else if (string.IsNullOrEmpty(file.PresentationCode) && !string.IsNullOrEmpty(presentation.Code))
            file.PresentationCode = presentation.Code;

        var presentationsDir = _downloadService.GetPresentationDirectory(presentation.Code, presentation.Id);
        // Looks for the main HTML file under the presentation directory, guided by MainPath.
        var fullPath = PresentationContentResolver.FindMainHtmlFile(presentationsDir, presentation.MainPath);
        if (fullPath == null)
        {
            SetError("Presentation files not found. Please download the presentation first.");
            ContentType = ViewerContentType.Error;
            return;
        }

        // The server is rooted at the presentation directory, so URLs it serves are relative to
        // that folder.
        var server = new PresentationWebServer(
            presentation.Id,
            presentationsDir,
            App.GetService<ILogger<PresentationWebServer>>(),
            _dbContextFactory,
            _sessionTracking,
            App.GetService<System.Net.Http.IHttpClientFactory>());

        if (await server.StartAsync())
        {
            // The window closed while the server was starting, so the new server is stopped and
            // disposed and no state is set.
            if (closeCount != _closeCount)
            {
                await server.StopAsync();
                server.Dispose();
                return;
            }
            _webServer = server;
            LoopbackSecret = server.LoopbackSecret;
            if (_pendingDelegate != null)
                _webServer.Delegate = _pendingDelegate;
            // Backslashes become forward slashes for the URL: presentationsDir C:\p and fullPath
            // C:\p\deck\index.html give deck/index.html, served at {BaseUrl}/deck/index.html.
            var relativePath = Path.GetRelativePath(presentationsDir, fullPath).Replace('\\', '/');
            ContentUrl = $"{server.BaseUrl}/{relativePath}";
            ContentType = ViewerContentType.Html;
        }
        else
        {
            // A server that failed to start is disposed here, because it never becomes _webServer.
            server.Dispose();
            SetError("Could not start the local presentation web server.");
            ContentType = ViewerContentType.Error;
            return;
        }

        // Logged only after the server is running and ContentUrl is set.
        if (_sessionId != null)
            await _sessionTracking.LogEventAsync(_sessionId, "presentation", "open", "open-presentation");
    }

    private async Task LoadImageAsync(PresentationFileEntity file)
    {
        // A null path means the download failed.
        var localPath = await EnsureDownloadedAsync(file);
        if (localPath == null)
        {
            SetError("Failed to download presentation.");
            ContentType = ViewerContentType.Error;
            return;
        }

        LocalFilePath = localPath;
        ContentType = ViewerContentType.Image;

        if (_sessionId != null)
            await _sessionTracking.LogEventAsync(_sessionId, "presentation", "open", "open-presentation");
    }

    private async Task LoadVideoAsync(PresentationFileEntity file)
    {
        // A null path means the download failed.
        var localPath = await EnsureDownloadedAsync(file);
        if (localPath == null)
        {
            SetError("Failed to download presentation.");
            ContentType = ViewerContentType.Error;
            return;
        }

        LocalFilePath = localPath;
        ContentType = ViewerContentType.Video;

        if (_sessionId != null)
            await _sessionTracking.LogEventAsync(_sessionId, "presentation", "open", "open-presentation");
    }

    private async Task LoadOfficeAsync(PresentationEntity presentation, PresentationFileEntity file)
    {
        // A null path means the download failed.
        var localPath = await EnsureDownloadedAsync(file);
        if (localPath == null)
        {
            SetError("Failed to download presentation.");
            ContentType = ViewerContentType.Error;
            return;
        }

        LocalFilePath = localPath;
        ContentType = ViewerContentType.Office;

        if (_sessionId != null)
            await _sessionTracking.LogEventAsync(_sessionId, "presentation", "open", "open-office-presentation");
    }

    private async Task<string?> EnsureDownloadedAsync(PresentationFileEntity file)
    {
        // Falls back to the current presentation's code, which the download service needs to place
        // the file.
        if (string.IsNullOrEmpty(file.PresentationCode) && CurrentPresentation != null
                                                        && !string.IsNullOrEmpty(CurrentPresentation.Code))
            file.PresentationCode = CurrentPresentation.Code;

        // An already downloaded file returns its existing local path without changing ContentType.
        if (_downloadService.IsDownloaded(file))
            return _downloadService.GetLocalPath(file);

        ContentType = ViewerContentType.Downloading;
        // Progress<T> posts updates to the synchronization context captured when it is created, so
        // DownloadProgress is updated there; the call returns null on failure, which callers
        // report as an error.
        var progress = new Progress<double>(p => DownloadProgress = p);
        return await _downloadService.DownloadFileAsync(file, progress);
    }
}
