/*
 * Hosts a loopback-only HTTP server for one presentation that serves its content folder and a JSON
 * API under zaltanix/api, guarded by a per-instance secret. StartAsync tries a stable port and
 * then up to ten following ports. Each attempt takes a fresh generation number, and only a host
 * that binds publishes it as active, under the lifecycle lock. StopAsync bumps the counter and
 * clears the active generation before stopping the host, so a handler holding an older generation
 * fails IsGenerationActive. UI commands are posted to the WPF dispatcher, and presentation SQLite
 * files are opened read-only.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;
using GenHTTP.Engine.Internal;
using GenHTTP.Modules.Compression;
using GenHTTP.Modules.Files;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using GenHTTP.Modules.Functional;
using GenHTTP.Modules.Layouting;

namespace ZaltaNix.Services;

/// <summary>
/// Embedded GenHTTP server for one presentation — serves its Web_Content and REST `zaltanix/api`.
/// Each start carries a generation number so a stop for an old generation can't affect a host
/// that's already been rebound.
/// </summary>
public sealed partial class PresentationWebServer : IAsyncDisposable, IDisposable
{
	/// <summary>
	/// Receives the show-toolbar and reload requests, always through RunOnUi so it runs on the
	/// dispatcher thread; when null, those routes still answer with their status object but nothing
	/// happens.
	/// </summary>
	public IPresentationWebServerDelegate? Delegate { get; set; }
	public int Port { get; private set; }
	public string BaseUrl => $"http://localhost:{Port}";
	/// <summary>
	/// Reads _host without taking the lifecycle lock; a missing host or instance reports false.
	/// </summary>
	public bool IsRunning => _host?.Instance?.Running ?? false;
	/// <summary>
	/// Zero means stopped or never started. It is written under the lock but read from request
	/// threads, hence the volatile read.
	/// </summary>
	internal int ActiveGeneration => Volatile.Read(ref _activeGeneration);

	/// <summary>Stable port for a presentation — present_id + 10000, capped at 65535.</summary>
	public static int GetStablePort(int presentationId) => Math.Min(presentationId + 10000, 65535);

	/// <summary>
	/// Guards publishing and detaching _host, _activeGeneration and Port together, so start and
	/// stop never interleave halfway through those three assignments.
	/// </summary>
	private readonly object _lifecycleLock = new();
	/// <summary>
	/// Backs the zaltanix/api/permissions routes.
	/// </summary>
	private readonly PresentationPermissionProbe _permissions = new();

	/// <summary>Per-instance secret for <c>window.ZaltaNix</c> → <c>zaltanix/api</c> on this loopback server only.</summary>
	public string LoopbackSecret { get; } = PresentationLoopbackAuth.CreateSecret();

	/// <summary>
	/// Resolves the session id once here, falling back to an empty string when the window manager
	/// has none. It also takes the UI dispatcher from the app's service provider, so the app's
	/// services must exist before construction.
	/// </summary>
	public PresentationWebServer(
		int presentationId,
		string contentDirectory,
		ILogger<PresentationWebServer> logger,
		IDbContextFactory<ZaltaNixDbContext> dbContextFactory,
		ISessionTrackingService sessionTracking,
		IHttpClientFactory httpClientFactory)
	{
		_presentationId = presentationId;
		_sessionId = PresentationWindowManager.Instance.GetSessionId(presentationId) ?? string.Empty;
		_contentDirectory = contentDirectory;
		_logger = logger;
		_dbContextFactory = dbContextFactory;
		_sessionTracking = sessionTracking;
		_httpClientFactory = httpClientFactory;
		_uiDispatcher = App.GetService<Dispatcher>();
	}

	/// <summary>Starts the embedded HTTP server on a stable port derived from presentation ID.</summary>
	public async Task<bool> StartAsync(CancellationToken ct = default)
	{
		// Example: presentation 42 prefers 10042 and tries 10042 through 10052; presentation 65530
		// prefers 65535 (capped), and attempt 1 would be 65536, so the loop stops after one try.
		var preferred = GetStablePort(_presentationId);
		// Attempts 0 through 10 give eleven tries at most.
		for (var attempt = 0; attempt <= 10; attempt++)
		{
			var port = attempt == 0 ? preferred : preferred + attempt;
			// Without this check the cast to ushort in TryStartOnPortAsync below would wrap around
			// to a low port number.
			if (port > 65535) break;
			if (await TryStartOnPortAsync(port)) {
				// A warning is logged only for a fallback port, so a changed BaseUrl can be
				// traced.
				if (attempt > 0)
					_logger.LogWarning("Presentation {Id} on fallback port {Port}", _presentationId, port);
				return true;
			}
		}
		_logger.LogError("Could not start web server for presentation {Id}", _presentationId);
		// Failed attempts never assign Port, so it keeps its previous value (0 if never started).
		return false;
	}

	private async Task<bool> TryStartOnPortAsync(int port)
	{
		try
		{
			// The generation is taken before the router is built so the handlers capture the
			// number this host will run under. It becomes active only after the bind succeeds, so
			// requests that arrive before the host is published below fail the generation check.
			// Failed attempts also consume numbers, which is harmless because only a successful
			// start publishes one.
			var gen = Interlocked.Increment(ref _generation);
			// Binds to IPAddress.Loopback only, so the server is reachable only from this machine,
			// and GenHTTP's own logging is turned off through the null logger factory.
			var host = Host.Create()
				.Compression()
				.Handler(BuildRouter(gen))
				.Add(new PresentationLoopbackAuthBuilder(LoopbackSecret, _logger))
				.Bind(IPAddress.Loopback, (ushort)port)
				.Logging(NullLoggerFactory.Instance, false);
			// A port already in use makes StartAsync throw; the catch filters below decide whether
			// to try the next port.
			await host.StartAsync();
			// The generation becomes active only here, after the bind has succeeded, and Port
			// changes together with the host.
			lock (_lifecycleLock) { _host = host; _activeGeneration = gen; Port = port; }
			_logger.LogInformation("Presentation {Id} web server on port {Port} gen={Gen}", _presentationId, port, gen);
			return true;
		}
		catch (Exception ex) when (IsPortError(ex)) { return false; }
		catch (Exception ex) { _logger.LogWarning(ex, "Failed on port {Port}", port); return false; }
	}

	/// <summary>
	/// Any SocketException, or a message mentioning address, port or bind, counts as a busy port
	/// and is retried without logging. Other exceptions are logged as warnings, but the caller
	/// still moves on to the next port either way.
	/// </summary>
	private static bool IsPortError(Exception ex) =>
		ex is System.Net.Sockets.SocketException ||
		ex.Message.Contains("address", StringComparison.OrdinalIgnoreCase) ||
		ex.Message.Contains("port", StringComparison.OrdinalIgnoreCase) ||
		ex.Message.Contains("bind", StringComparison.OrdinalIgnoreCase);

	// Fire-and-forget stop for synchronous callers.
	public void Stop() => StopAsync();

	// Bumping the generation first makes any racing request (for this generation) bail out
	// before it can resurrect anything.
	public async Task StopAsync()
	{
		IServerHost? host;
		// Bumping the counter and zeroing the active generation happen in the same locked block as
		// detaching the host. A second StopAsync then finds null and returns at once.
		lock (_lifecycleLock) { Interlocked.Increment(ref _generation); _activeGeneration = 0; host = _host; _host = null; }
		if (host is null) return;
		try
		{
			// ConfigureAwait(false) keeps the continuation from depending on the caller's
			// synchronization context, such as the WPF dispatcher.
			await host.StopAsync().ConfigureAwait(false);
			_logger.LogInformation("Presentation {Id} web server stopped", _presentationId);
		}
		catch (Exception ex) { _logger.LogDebug(ex, "Presentation {Id} web server stop error (ignored)", _presentationId); }
	}

	/// <summary>
	/// Dispose starts the stop but does not wait for it; DisposeAsync awaits the same StopAsync.
	/// </summary>
	public void Dispose() => Stop();
	public async ValueTask DisposeAsync() => await StopAsync().ConfigureAwait(false);

	/// <summary>
	/// Example: a host started as generation 3; stop raises the counter to 4 and sets active to 0,
	/// so handlers holding 3 fail. A restart takes 5, so 3 still fails. Zero never matches, even
	/// while stopped.
	/// </summary>
	private bool IsGenerationActive(int generation) => generation != 0 && generation == Volatile.Read(ref _activeGeneration);

	/// <summary>
	/// Anonymous error payload with a fixed error code and message, returned as a plain object.
	/// </summary>
	private object ServiceUnavailable() => new { error = "server_stopped", message = "Presentation server is stopping" };

	/// <summary>Runs best-effort online work; it must never fail the presentation's HTTP response.</summary>
	private static async Task TryOnlineAsync(Func<Task> work)
	{
		try
		{
			// Offline work is skipped silently, and a failure to resolve the connectivity service
			// is swallowed by the same catch.
			if (!App.GetService<IConnectivityService>().IsConnected) return;
			await work();
		}
		catch
		{
			// Best-effort; swallow transport/API errors rather than surfacing them to the presentation.
		}
	}

	private IHandlerBuilder BuildRouter(int generation)
	{
		// The bare zaltanix/api route accepts any method and is the only handler given the
		// generation. Path segments such as :id and :uuid reach the handlers as strings.
		var api = Inline.Create()
			.Any("zaltanix/api", (IRequest request) => HandleApiProcessBlockAsync(request, generation))
			.Post("zaltanix/api/menu/show",
					() => { RunOnUi(() => Delegate?.ServerDidRequestShowToolbar()); return new { status = "Show Menu" }; })
				.Post("zaltanix/api/open-customer-picker", () => OpenCustomerPickerAsync())
				.Post("zaltanix/api/leadretrieval/open-badge-scanner", (IRequest request) => OpenBadgeScannerAsync(request))
				.Get("zaltanix/api/leadretrieval/events", () => GetEventsAsync())
				.Get("zaltanix/api/leadretrieval/events/:id", (IRequest request, string id) => GetEventByIdAsync(request, id))
				.Get("zaltanix/api/leadretrieval/events/:id/attendees", (string id) => GetAttendeesAsync(id))
				.Get("zaltanix/api/leadretrieval/attendees/:id", (string id) => GetAttendeeByIdAsync(id))
				.Get("zaltanix/api/presentation", () => GetCurrentPresentationAsync())
				.Get("zaltanix/api/presentation/events", () => GetPresentationEventsAsync())
				.Post("zaltanix/api/presentation/reload", () =>
					{ RunOnUi(() => Delegate?.ServerDidRequestReloadWebView()); return new { status = "Reload" }; })
				.Get("zaltanix/api/presentations", () => GetAllPresentationsAsync())
				.Get("zaltanix/api/presentations/by-id", (IRequest request) => GetPresentationByIdQueryAsync(request))
				.Get("zaltanix/api/presentations/by-name", (IRequest request) => GetPresentationByNameQueryAsync(request))
				.Post("zaltanix/api/presentations/refresh", () => RefreshPresentationsAsync())
				.Post("zaltanix/api/presentation/download", (IRequest request) => DownloadPresentationAsync(request))
				.Get("zaltanix/api/open-presentation", (IRequest request) => OpenPresentationByQueryAsync(request))
				.Get("zaltanix/api/open-presentation-picker", () => OpenPresentationPickerAsync())
				.Get("zaltanix/api/products", () => GetProductsAsync())
				.Get("zaltanix/api/products/:id", (string id) => GetProductByIdAsync(id))
				.Get("zaltanix/api/labels", () => GetLabelsAsync())
				.Get("zaltanix/api/labels/:id", (string id) => GetLabelByIdAsync(id))
				.Get("zaltanix/api/folders", () => GetFoldersAsync())
				.Get("zaltanix/api/folders/:id", (string id) => GetFolderByIdAsync(id))
				.Get("zaltanix/api/customers", () => GetCustomersAsync())
				.Get("zaltanix/api/customers/:id", (string id) => GetCustomerByIdAsync(id))
				.Get("zaltanix/api/crm/accounts", (IRequest request) => GetCrmAccountsAsync(request))
				.Get("zaltanix/api/crm/accounts/:id", (string id) => GetCrmAccountByIdAsync(id))
				.Get("zaltanix/api/crm/addresses", (IRequest request) => GetCrmAddressesAsync(request))
				.Get("zaltanix/api/crm/addresses/:id", (string id) => GetCrmAddressByIdAsync(id))
				.Get("zaltanix/api/crm/contacts", (IRequest request) => GetCrmContactsAsync(request))
				.Get("zaltanix/api/crm/contacts/:id", (string id) => GetCrmContactByIdAsync(id))
				.Get("zaltanix/api/crm/leads", (IRequest request) => GetCrmLeadsAsync(request))
				.Get("zaltanix/api/crm/leads/:id", (string id) => GetCrmLeadByIdAsync(id))
				.Get("zaltanix/api/crm/users", (IRequest request) => GetCrmUsersAsync(request))
				.Get("zaltanix/api/crm/users/:id", (string id) => GetCrmUserByIdAsync(id))
				.Post("zaltanix/api/crm/refresh", () => CrmRefreshAsync())
				.Post("zaltanix/api/crm/query", (IRequest request) => CrmQueryAsync(request))
				.Get("zaltanix/api/crm/customers/current", () => GetCurrentCustomersAsync())
				.Get("zaltanix/api/crm/customers/recent", () => GetRecentCustomersAsync())
				.Get("zaltanix/api/crm/customers/is-current", (IRequest request) => IsCurrentCustomerAsync(request))
				.Post("zaltanix/api/crm/customers/current", (IRequest request) => SetCurrentCustomersAsync(request))
				.Put("zaltanix/api/crm/customers/current/add", (IRequest request) => AddCurrentCustomerAsync(request))
				.Put("zaltanix/api/crm/customers/current/remove", (IRequest request) => RemoveCurrentCustomerAsync(request))
				.Delete("zaltanix/api/crm/customers/current", () => ClearCurrentCustomersAsync())
				.Get("zaltanix/api/session/events", () => GetSessionEventsAsync())
				.Get("zaltanix/api/user", () => GetUserAsync())
				.Get("zaltanix/api/user-contacts", (IRequest request) => GetUserContactsAsync(request))
				.Get("zaltanix/api/user-contacts/:id", (string id) => GetUserContactByIdAsync(id))
				.Get("zaltanix/api/user/user-storage-entries", () => GetUserStorageAllAsync())
				.Get("zaltanix/api/user/user-storage-entries/search", (IRequest request) => SearchUserStorageAsync(request))
				.Get("zaltanix/api/user/user-storage-entries/current-presentation", () => GetUserStorageCurrentPresentationAsync())
				.Get("zaltanix/api/user/user-storage-entries/presentations/:id", (string id) => GetUserStorageByPresentationAsync(id))
				.Get("zaltanix/api/user/user-storage-entries/item", (IRequest request) => GetUserStorageItemByNameAsync(request))
				.Post("zaltanix/api/user/user-storage-entries", (IRequest request) => UpsertUserStorageAsync(request))
				.Put("zaltanix/api/user/user-storage-entries/:uuid", (string uuid, IRequest request) => UpdateUserStorageByUuidAsync(uuid, request))
				.Delete("zaltanix/api/user/user-storage-entries/:uuid", (string uuid) => DeleteUserStorageByUuidAsync(uuid))
				.Delete("zaltanix/api/user/user-storage-entries", (IRequest request) => DeleteUserStorageByNameAsync(request))
				.Get("zaltanix/api/localstorage", () => GetLocalStorageAsync())
				.Get("zaltanix/api/localstorage/keys", () => GetLocalStorageKeysAsync())
				.Get("zaltanix/api/localstorage/length", () => GetLocalStorageLengthAsync())
				.Get("zaltanix/api/localstorage/key", (IRequest request) => GetLocalStorageKeyAtIndexAsync(request))
				.Get("zaltanix/api/localstorage/item", (IRequest request) => GetLocalStorageItemAsync(request))
				.Post("zaltanix/api/localstorage", (IRequest request) => SetLocalStorageItemAsync(request))
				.Delete("zaltanix/api/localstorage/item", (IRequest request) => DeleteLocalStorageItemAsync(request))
				.Delete("zaltanix/api/localstorage", () => ClearLocalStorageAsync())
				.Get("zaltanix/api/database/list", () => ListPresentationDatabases())
				.Get("zaltanix/api/database/describe", (IRequest request) => DescribePresentationDatabase(request))
				.Post("zaltanix/api/database/query", (IRequest request) => DatabaseQueryAsync(request))
				.Post("zaltanix/api/sdk-logs", (IRequest request) => PostSdkLogAsync(request))
				.Get("zaltanix/api/sdk-logs", (IRequest request) => GetSdkLogsAsync(request))
				.Get("zaltanix/api/sdk-logs/search", (IRequest request) => SearchSdkLogsAsync(request))
				.Post("zaltanix/api/search", (IRequest request) => SearchAsync(request))
				.Get("zaltanix/api/permissions/camera", () => _permissions.Camera())
				.Get("zaltanix/api/permissions/photo-library", () => _permissions.PhotoLibrary())
				.Get("zaltanix/api/permissions/microphone", () => _permissions.Microphone())
				.Get("zaltanix/api/permissions/location", () => _permissions.Location())
				.Get("zaltanix/api/permissions/bluetooth", () => _permissions.Bluetooth())
				.Get("zaltanix/api/permissions/biometric", () => _permissions.BiometricAsync())
				.Get("zaltanix/api/device", () => GetDeviceInfo())
				.Get("zaltanix/api/network/status", () => NetworkStatusAsync())
				.Post("zaltanix/api/http/request", (IRequest request) => HttpProxyAsync(request))
				.Post("zaltanix/api/ui/open-video", (IRequest request) => OpenVideoAsync(request));

		// Checked once per router build, which happens once per start attempt; a folder created
		// later is served only after the server is started again.
		if (Directory.Exists(_contentDirectory))
		{
			var fileAssets = Assets.From(_contentDirectory);
			// The API routes sit beside the static files. The same asset source supplies the index
			// and the other files, so requests outside the API fall through to the content folder.
			return Layout.Create()
				.Add(api)
				.Index(fileAssets)
				.Add(fileAssets);
		}

		return Layout.Create().Add(api);
	}

	// Any UI-affecting command (menubar, navigate, reload, show/hide) is dispatched off the GenHTTP
	// thread onto the WPF dispatcher so the window/WebView mutations are thread-safe.
	private void RunOnUi(Action action) => _uiDispatcher.BeginInvoke(action);

	private static string? QueryParam(IRequest request, string key) =>
		request.Header.Query.GetEntry(key);

	/// <summary>
	/// Lazily yields every query entry by index, in request order, converting each key and value to
	/// a string.
	/// </summary>
	private static IEnumerable<KeyValuePair<string, string?>> QueryPairs(IRequest request)
	{
		var query = request.Header.Query;
		for (int i = 0; i < query.Count; i++)
		{
			var (key, value) = query.GetStringEntry(i);
			yield return new KeyValuePair<string, string?>(key.ToString(), value.ToString());
		}
	}

	/// <summary>Removes every local storage entry of the current user for this presentation.</summary>
	private async ValueTask<object> ClearLocalStorageAsync()
	{
		// Without a current user the request fails with 503 and "context_unavailable".
		var userId = GetCurrentUserId();
		if (!userId.HasValue)
			throw new ProviderException(ResponseStatus.ServiceUnavailable, "context_unavailable");

		await using var db = await _dbContextFactory.CreateDbContextAsync();
		// ExecuteDeleteAsync issues one bulk DELETE without loading entities. Only rows for this
		// user and this presentation go, and "ok" is returned even when none matched.
		await db.LocalStorageEntries
			.Where(e => e.UserId == userId.Value && e.PresentationId == _presentationId)
			.ExecuteDeleteAsync();
		return new { status = "ok" };
	}

	/// <summary>Runs a read-only query against one of the presentation's .sqlite databases.</summary>
	private async ValueTask<object> DatabaseQueryAsync(IRequest request)
	{
		// The body must be a JSON object with "database" and "sql" strings; a missing body,
		// property or empty value ends in a 400.
		var body = await ReadBodyAsync(request);
		string? database = null;
		string? sql = null;
		if (body is { } json)
		{
			if (json.TryGetProperty("database", out var databaseProperty)) database = databaseProperty.GetString();
			if (json.TryGetProperty("sql", out var sqlProperty)) sql = sqlProperty.GetString();
		}

		if (string.IsNullOrEmpty(database) || string.IsNullOrEmpty(sql))
			throw new ProviderException(ResponseStatus.BadRequest, "database and sql are required");

		// The SQL guard runs before any file is resolved or opened; a rejection comes back as an
		// error object, not as an HTTP error status.
		if (!PresentationSqliteSqlGuard.IsSafeReadQuery(sql))
			return new { error = "QueryRejected" };

		// The database name is resolved relative to the content directory; when nothing resolves,
		// the caller gets DatabaseNotFound.
		var path = PresentationSqlitePathResolver.Resolve(_contentDirectory, database);
		if (path is null)
			return new { error = "DatabaseNotFound" };

		try
		{
			// Read-only mode means the connection cannot write to the file even if a statement
			// gets past the guard.
			var connectionString = new SqliteConnectionStringBuilder
			{
				DataSource = path,
				Mode = SqliteOpenMode.ReadOnly
			}.ToString();

			using var connection = new SqliteConnection(connectionString);
			await connection.OpenAsync();
			using var command = connection.CreateCommand();
			command.CommandText = sql;

			// Each row becomes a dictionary from column name to value, with DBNull mapped to null
			// for JSON. Because the indexer assigns, a repeated column name keeps the last value:
			// SELECT 1 AS a, 2 AS a yields {"a":2}.
			var rows = new List<Dictionary<string, object?>>();
			using var reader = await command.ExecuteReaderAsync();
			while (await reader.ReadAsync())
			{
				var row = new Dictionary<string, object?>();
				for (int i = 0; i < reader.FieldCount; i++)
					row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
				rows.Add(row);
			}
			return new { rows, count = rows.Count, success = true };
		}
		catch (Exception ex)
		{
			// Open and execution errors are returned in the payload with the exception message
			// rather than as an HTTP failure status.
			return new { error = "QueryFailed", detail = ex.Message };
		}
	}

	/// <summary>Lists .sqlite files under the current presentation's Web_Content folder.</summary>
	private object ListPresentationDatabases() => new
	{
		databases = PresentationSqliteCatalog.ListRelativePaths(_contentDirectory)
	};

	/// <summary>Returns columns and CREATE SQL for one table in a presentation database.</summary>
	private object DescribePresentationDatabase(IRequest request) =>
		PresentationSqliteCatalog.DescribeTable(
			_contentDirectory,
			QueryParam(request, "database"),
			QueryParam(request, "table"));

	/// <summary>Presentation device metadata.</summary>
	private object GetDeviceInfo()
	{
		// Stays "production" unless the settings report "staging" in any letter case; an exception
		// while reading the settings also leaves "production".
		var environment = "production";
		try
		{
			if (string.Equals(App.GetService<ISettingsService>().Environment, "staging", StringComparison.OrdinalIgnoreCase))
				environment = "staging";
		}
		catch
		{
		}

		// Version and buildVersion both carry the short app version, and the OS version keeps
		// three components (major.minor.build). The device flags are fixed to desktop. Orientation
		// compares the primary screen's width and height, so a square screen reports landscape.
		// The region comes from the current culture's region.
		return new
		{
			app = new
			{
				name = "ZaltaNix",
				version = AppVersionInfo.Short,
				buildVersion = AppVersionInfo.Short,
				environment
			},
			os = new { name = "Windows", version = Environment.OSVersion.Version.ToString(3) },
			device = new
			{
				platform = Environment.OSVersion.Platform.ToString(),
				model = Environment.MachineName,
				isTablet = false,
				isPhone = false,
				isDesktop = true,
				isTV = false
			},
			orientation = SystemParameters.PrimaryScreenWidth >=
						  SystemParameters.PrimaryScreenHeight
				? "landscape"
				: "portrait",
			deviceLocale = new
			{
				region = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName
			}
		};
	}
}
