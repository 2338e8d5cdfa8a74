/*
 * Startup and wiring for the WPF app. OnStartup reads configuration and builds one service
 * container, kept in a static field, that holds every service, view model, window and page. It
 * then migrates the SQLite database, applies the language and theme, starts background work and
 * shows the main window. GetService is the static lookup the rest of the code uses, so nothing may
 * resolve a service before the provider is built, and the order of steps in OnStartup follows from
 * that. Startup loads run without being awaited, through RunLoggedAsync, so a failing load is
 * logged as a warning and startup continues. OnExit flushes settings and stops the log sync and
 * network quality services before it disposes the container.
 */
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Threading;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Refit;
using Wpf.Ui;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.Bugsnag;
using ZaltaNix.Helpers.Configuration;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Helpers.OpenTelemetry;
using ZaltaNix.Models;
using ZaltaNix.Serialization;
using ZaltaNix.Services;
using ZaltaNix.Services.Storage;
using ZaltaNix.ViewModels;
using ZaltaNix.Views;
using ZaltaNix.Views.Contacts;
using ZaltaNix.Views.Login;
using ZaltaNix.Views.Settings;

namespace ZaltaNix;

/// <summary>
/// The application: builds the configuration, logging, telemetry and service container, migrates the
/// local database, starts the background services and shows the main window on login or the shell.
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Static so code without an App instance, such as controls built from XAML, can resolve
    /// services; null until OnStartup builds the provider.
    /// </summary>
    private static IServiceProvider? _services;
    /// <summary>
    /// Set in OnStartup right after the provider exists and before the crash handlers are hooked,
    /// so those handlers receive a logger.
    /// </summary>
    private ILogger? _log;

    public App()
    {
        // Built in the constructor, before OnStartup runs, so it exists when OnWindowShown is
        // called after the first Show.
        SecondInstance = new SecondInstanceActivation();
    }

    /// <summary>Hands later launches' arguments to this running app.</summary>
    public SecondInstanceActivation SecondInstance { get; }

    /// <summary>
    /// Uses GetRequiredService, so an unregistered type throws too; before the provider is built it
    /// throws InvalidOperationException instead.
    /// </summary>
    public static T GetService<T>() where T : class
        => (_services ?? throw new InvalidOperationException("The services are not built yet."))
            .GetRequiredService<T>();

    /// <summary>Takes the main window back to the login page; the caller has already ended the session.</summary>
    public static void ReturnToLogin()
        => Current.Dispatcher.BeginInvoke(() => Current.Windows.OfType<MainWindow>().FirstOrDefault()?.NavigateToLogin());

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var baseDir = AppContext.BaseDirectory;
        // Later sources win for the same key: environment variables override appsettings.json, and
        // whatever AddZaltaNixSecretsJson adds, being last, overrides both. appsettings.json may
        // be absent.
        var configuration = new ConfigurationBuilder()
            .SetBasePath(baseDir)
            .AddJsonFile("appsettings.json", optional: true)
            .AddEnvironmentVariables()
            .AddZaltaNixSecretsJson(baseDir)
            .Build();
        // Takes only the configuration, so it can start before any service exists.
        BugsnagReporter.TryStart(configuration);
        // Runs before ConfigureServices, which begins the session log file and takes the database
        // path at registration time.
        ZaltaNixPaths.EnsureDirectoriesExist();

        var services = new ServiceCollection();
        ConfigureServices(services, configuration);
        // Telemetry registrations go into the collection before BuildServiceProvider; anything
        // added after the build would not reach the provider.
        OpenTelemetryBootstrap.TryAdd(services, configuration);
        _services = services.BuildServiceProvider();
        // Seeding needs the built provider, so it comes after the build.
        OpenTelemetryBootstrap.SeedFromServices(_services);
        OpenTelemetryService.RecordAppStartIfNeeded();

        _log = GetService<ILoggerFactory>().CreateLogger("Startup");
        HookUnhandledExceptions();
        // Pending migrations are applied before settings, theme or background services are used;
        // the context is disposed straight after.
        using (var db = GetService<IDbContextFactory<ZaltaNixDbContext>>().CreateDbContext())
            db.Database.Migrate();

        var settings = GetService<ISettingsService>();
        // Falls back to "system" when no language is stored.
        AppLanguageExtensions.ApplyCulture(settings.GetValue<string>("app_language", "system"));
        AppLanguageExtensions.ApplyFrameworkLanguage();
        GetService<ThemeService>().LoadAndApply();
        TaskbarPin.EnsureAppUserModelId(_log);
        StartBackgroundServices();

        // Arguments of this launch are queued before the window exists, for handling once it is
        // shown.
        EmailComposeNavigation.TryQueueFromArgs(e.Args, _log);
        GetService<PendingDeepLinkService>().TryQueueFromArgs(e.Args);

        var window = GetService<MainWindow>();
        MainWindow = window;
        // Every activation of the window asks the log sync service to sync.
        window.Activated += (_, _) => GetService<LogSyncService>().SyncOnActivated();
        window.Show();
        SecondInstance.OnWindowShown();
        // Not awaited: if the check faults, the exception is unobserved and can reach the
        // UnobservedTaskException handler hooked above.
        _ = CheckStartupSessionAsync(window, settings);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Guards the case where startup failed before the provider was built; then nothing is
        // flushed, stopped or disposed.
        if (_services is not null)
        {
            // Pending settings are flushed while the container is still alive; disposing it comes
            // last.
            GetService<ISettingsService>().FlushPending();
            GetService<LogSyncService>().Stop();
            GetService<NetworkQualityService>().Stop();
            (_services as IDisposable)?.Dispose();
        }

        base.OnExit(e);
    }

    /// <summary>
    /// A stored token opens the shell and is checked against the server. Without one, or with a saved Windows Hello
    /// sign-in (the login page unlocks and checks the stored token), login opens and its sign-in settles the check.
    /// </summary>
    private async Task CheckStartupSessionAsync(MainWindow window, ISettingsService settings)
    {
        // With no token, or when Windows Hello credentials are stored even alongside a token, the
        // login page opens; the shell is never shown first in these cases.
        if (!settings.HasApiToken || GetService<WindowsHelloService>().HasStoredCredentials())
        {
            window.NavigateToLogin();
            return;
        }

        // The shell is shown before the server answers, and only a failed validation signs the
        // session out.
        window.NavigateToShell();
        if (!await GetService<IAuthenticationService>().ValidateTokenAsync())
        {
            await GetService<ISessionSignOut>().SignOutAsync();
        }
    }

    private void StartBackgroundServices()
    {
        // One connectivity service instance is handed to both the log context and the outbox
        // coordinator.
        var connectivity = GetService<IConnectivityService>();
        GetService<LogEnvironmentContext>().AttachConnectivity(connectivity);
        GetService<OutboxDrainCoordinator>().Attach(connectivity);
        GetService<LogSyncService>().Start();
        GetService<NetworkQualityService>().Start();
        GetService<SearchAnalyticsService>().Start();
        // Auto sync runs while a session is signed in: sign-out stops it, each confirmed session starts it.
        GetService<AuthenticationService>().StartupSessionCompleted += (_, valid) =>
        {
            // A false result starts nothing; auto sync waits for a confirmed session.
            if (valid) GetService<DataAutoSyncService>().Start();
        };
        // After each content sync: warm the thumbnail cache and stage changed files of installed presentations.
        GetService<PresentationDataService>().DataSynced += (_, _) =>
        {
            GetService<ThumbnailPrefetchService>().StartPrefetchAfterSync();
            // Not awaited, so the DataSynced handler returns at once; failures are logged as
            // warnings.
            _ = RunLoggedAsync("staged updates", () => GetService<PresentationDownloadOrchestrator>().DownloadChangedFilesAsync());
        };
        // These three loads run side by side and none is awaited, so the window shows without
        // waiting for them.
        _ = RunLoggedAsync("remote config", () => GetService<RemoteConfigService>().LoadAsync());
        _ = RunLoggedAsync("notifications", () => GetService<AppNotificationService>().LoadAsync());
        _ = RunLoggedAsync("interrupted downloads",
            () => GetService<PresentationDownloadOrchestrator>().PurgeInterruptedFirstTimeDownloadsAsync());
    }

    /// <summary>
    /// Catches every exception, including one thrown synchronously by work before it returns a
    /// task, so the discarded tasks never fault.
    /// </summary>
    private async Task RunLoggedAsync(string what, Func<Task> work)
    {
        try
        {
            await work();
        }
        catch (Exception ex)
        {
            // The what text names the failing step in the log entry, e.g. "Startup remote config
            // failed".
            _log?.LogWarning(ex, "Startup {What} failed", what);
        }
    }

    private void HookUnhandledExceptions()
    {
        // Handled is left as it is, so WPF's usual handling of the exception follows after the
        // crash log is written.
        DispatcherUnhandledException += (_, args) =>
            CrashLog.WriteUnhandled(_log, "Dispatcher", args.Exception);
        // ExceptionObject need not be an Exception; then null is passed.
        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            CrashLog.WriteUnhandled(_log, "AppDomain", args.ExceptionObject as Exception);
        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            CrashLog.WriteUnhandled(_log, "TaskScheduler", args.Exception);
            // Marks the task's exception as observed once it has been written to the crash log.
            args.SetObserved();
        };
    }

    private static void ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        // One instance is shared by the session file logger, the database logger and the
        // container, so environment details such as connectivity reach every log sink.
        var logEnvironment = new LogEnvironmentContext();
        services.AddSingleton(configuration);
        services.AddSingleton<LogEnvironmentContext>(logEnvironment);
        // Current.Dispatcher is read here, on the UI thread running OnStartup, and registered for
        // services that must marshal to it.
        services.AddSingleton(Current.Dispatcher);
        services.AddSingleton(TimeProvider.System);
        // The new session log file is started here, at registration time, not when logging is
        // first used.
        AppSetup.AddLoggingAndDatabase(services, logEnvironment, new JsonlFileLoggerProvider(
            ZaltaNixPaths.BeginNewSessionLog(), logEnvironment, ZaltaNixPaths.PrepareVisualStudioRepoLog()), ZaltaNixPaths.DatabasePath);
        // Each resolution gets a new context from the factory, the same way the migration step
        // opens one.
        services.AddTransient<ZaltaNixDbContext>(sp => sp.GetRequiredService<IDbContextFactory<ZaltaNixDbContext>>().CreateDbContext());

        services.AddHttpClient();
        // Registered as transient because the HTTP client factory asks for these handlers by type
        // when it builds each client's handler pipeline.
        services.AddTransient<AuthHeaderHandler>();
        services.AddTransient<LoggingHandler>();
        services.AddTransient<OfflineFailFastHandler>();
        // Both API clients share the same serializer settings and the same handler pipeline from
        // AddApiClient.
        AppSetup.AddApiClient(services.AddRefitGeneratedClient<IZaltaNixApi>(AppSetup.ApiSettings));
        AppSetup.AddApiClient(services.AddRefitGeneratedClient<IUserContactCrmSyncApi>(AppSetup.ApiSettings));

        // Services and their contracts.
        services.AddSingleton<ISettingsService, SettingsService>();
        services.AddSingleton<IConnectivityService, ConnectivityService>();
        services.AddSingleton<AuthenticationService>();
        // The interface resolves to the same singleton as the class, so the
        // StartupSessionCompleted subscription and interface callers share one instance.
        services.AddSingleton<IAuthenticationService>(sp => sp.GetRequiredService<AuthenticationService>());
        services.AddSingleton<IAppDialogs, AppDialogs>();
        services.AddSingleton<IContentDialogService, ContentDialogService>();
        services.AddSingleton<ISnackbarService, SnackbarService>();
        services.AddSingleton<ITransientSuccessFeedback, TransientSuccessFeedback>();
        services.AddSingleton<ITeamCapabilitiesService, TeamCapabilitiesService>();
        services.AddSingleton<IShellPageFactory, ShellPageFactory>();
        services.AddSingleton<ISessionTrackingService, SessionTrackingService>();
        services.AddSingleton<ISessionSignOut, SessionSignOut>();
        services.AddSingleton<IConnectionCostProvider, WinRtConnectionCostProvider>();
        services.AddSingleton<IUrlPresentationWindowFactory, UrlPresentationWindowFactory>();
        services.AddSingleton<IFileSavePicker, Win32FileSavePicker>();
        services.AddSingleton<IPlaylistAppApi, PlaylistAppApi>();
        services.AddSingleton<IPresentationDownloadService, PresentationDownloadService>();
        services.AddSingleton<IPresentationExportService, PresentationExportService>();
        services.AddSingleton<IOfficeAppInstallDetector, OfficeAppInstallDetector>();
        services.AddSingleton<IOfficeAppService, OfficeAppService>();
        services.AddSingleton<IAppUpdateService, AppUpdateService>();
        services.AddSingleton<IAppUpdateCoordinator, AppUpdateCoordinator>();
        services.AddSingleton<INavigationService, NavigationService>();
        services.AddSingleton<PresentationDataService>();
        // The catalog query interface is the same singleton as PresentationDataService, so both
        // see its DataSynced event and state.
        services.AddSingleton<IPresentationCatalogQueries>(sp => sp.GetRequiredService<PresentationDataService>());
        services.AddSingleton<ShareTemplateDataService>();
        // Both share-template interfaces forward to the one ShareTemplateDataService instance.
        services.AddSingleton<IShareTemplateCatalog>(sp => sp.GetRequiredService<ShareTemplateDataService>());
        services.AddSingleton<IShareTemplateSelectStore>(sp => sp.GetRequiredService<ShareTemplateDataService>());
        foreach (var type in new[]
                 {
                     typeof(CrmDataService), typeof(PresentationOpenService), typeof(ContactScannerService),
                     typeof(EventDataService), typeof(HelpScoutSupportService), typeof(HaystackOverlayService),
                     typeof(SearchService), typeof(UserPdfBookmarkService), typeof(DataAutoSyncService),
                     typeof(EmailListDataService), typeof(FormDownloader), typeof(ImageCacheService),
                     typeof(MessagingService), typeof(PresentationDownloadOrchestrator), typeof(SearchAnalyticsService),
                     typeof(UserContactDataService), typeof(ContactSalutationService), typeof(HelpScoutTicketService),
                     typeof(MailcoachDomainSyncService), typeof(PendingDeepLinkService), typeof(PlaylistEditor),
                     typeof(PlaylistSyncService), typeof(PresentationRemoteSearchService), typeof(TeamLocalDataWipeService),
                     typeof(TeamSwitchService), typeof(UserContactDownloader), typeof(ThemeService),
                     typeof(UserInteractionModeWatcher), typeof(NetworkQualityService), typeof(LogSyncService),
                     typeof(RemoteConfigService), typeof(UserContactSearchFilterService), typeof(ShareTemplateSelectPipeline),
                     typeof(CampaignsService), typeof(SentEmailsService), typeof(ThumbnailPrefetchService),
                     typeof(OpenInstructionsService), typeof(AppNotificationService), typeof(OutboxDrainCoordinator),
                     typeof(PresentationPromptService), typeof(EmailFragmentThumbnailCache),
                     typeof(EmailFragmentThumbnailLoader), typeof(UserContactCrmSyncService), typeof(WindowsHelloService),
                     typeof(LeadCaptureOrchestrator),
                 })
        {
            // Registered under the concrete type only, so each must be resolved by its class; each
            // is created once, on first resolution.
            services.AddSingleton(type);
        }

        // View models, asked for once per view.
        foreach (var type in new[]
                 {
                     typeof(CampaignDetailViewModel), typeof(CampaignsListViewModel), typeof(ContactScannerViewModel),
                     typeof(ConversationDetailViewModel), typeof(DeveloperSettingsViewModel), typeof(EditProfileViewModel),
                     typeof(EmailListDetailViewModel), typeof(EmailListMembersViewModel), typeof(EmailListsViewModel),
                     typeof(HaystackViewModel), typeof(MessagingViewModel), typeof(SendEmailComposeFilesPickerViewModel),
                     typeof(SendEmailComposeRecipientsViewModel), typeof(SendEmailComposeSpacesPickerViewModel),
                     typeof(SendEmailComposeTemplatesViewModel), typeof(SendEmailComposeViewModel),
                     typeof(SentEmailDetailViewModel), typeof(SentEmailsListViewModel), typeof(SettingsViewModel),
                     typeof(UserContactDetailViewModel), typeof(UserContactFormViewModel), typeof(LoginViewModel),
                     typeof(ContactsViewModel), typeof(PresentationViewerViewModel), typeof(SidebarProfileViewModel),
                     typeof(CongressesViewModel), typeof(AttendeeListViewModel), typeof(SendEmailComposeFragmentsPickerViewModel),
                 })
        {
            // Transient: every resolution, such as each view asking for its model, gets a new
            // instance.
            services.AddTransient(type);
        }

        // The window and the pages the shell factory creates through the container.
        services.AddSingleton<MainWindow>();
        // The window is a singleton while the shell and pages are transient, so each navigation
        // that asks the container gets a new page on the one window.
        services.AddTransient<MainShell>();
        services.AddTransient<LoginPage>();
        services.AddTransient<SettingsPage>();
        services.AddTransient<ContactsPage>();
    }
}
