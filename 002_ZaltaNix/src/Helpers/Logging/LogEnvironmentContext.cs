/*
 * Gathers the per-process values stamped into every JSON entry. The fixed ones are set at
 * construction: OS version, machine name, app version, a per-run session id and a persisted
 * install id. User, team, public IP and connectivity can change later. Those mutable fields sit
 * behind _gate, and Snapshot copies them in one locked read, so an entry never mixes old and new
 * user values. Connectivity comes from an attached IConnectivityService when one is present, and
 * otherwise from the value probed at construction. The user setters also pass identity to
 * BugsnagReporter and OpenTelemetryService.
 */
using System.IO;
using System.Net.NetworkInformation;
using System.Text.Json;
using ZaltaNix.Contracts;

namespace ZaltaNix.Helpers.Logging;

/// <summary>
/// Per-process log envelope with Windows platform values.
/// </summary>
public sealed class LogEnvironmentContext
{
    private readonly object _gate = new();

    public const string NativePlatform = "windows";

    public string Platform { get; } = NativePlatform;

    public string OsVersion { get; }

    public string DeviceModel { get; }

    public string DeviceFamily { get; } = "desktop";

    public string AppVersion { get; }

    public string BuildNumber { get; }

    /// <summary>
    /// Read live on every access, so it follows culture changes.
    /// </summary>
    public string Locale => System.Globalization.CultureInfo.CurrentCulture.Name;

    /// <summary>
    /// A new id for each process, shared by every entry from that run.
    /// </summary>
    public string SessionId { get; } = Guid.NewGuid().ToString("N");

    public string? AppId { get; private set; }

    private int? _userId;
    private int? _teamId;
    private string? _publicIp;
    private string? _connectionType;
    private IConnectivityService? _connectivity;

    public int? UserId
    {
        get { lock (_gate) return _userId; }
    }

    public int? TeamId
    {
        get { lock (_gate) return _teamId; }
    }

    public string? PublicIp
    {
        get { lock (_gate) return _publicIp; }
    }

    public string? ConnectionType
    {
        // The attached service's live value wins. If it throws, or none is attached, the last
        // stored value is used.
        get
        {
            lock (_gate)
            {
                try
                {
                    if (_connectivity is not null)
                        return _connectivity.IsConnected ? "online" : "offline";
                }
                catch { }

                return _connectionType;
            }
        }
    }

    public LogEnvironmentContext()
    {
        // ToString(3) keeps major.minor.build, e.g. "10.0.19045".
        OsVersion = Environment.OSVersion.Version.ToString(3);
        DeviceModel = Environment.MachineName;
        AppVersion = AppVersionInfo.Short;
        BuildNumber = AppVersionInfo.BuildNumber;
        // Null when the install id file cannot be read or written.
        AppId = TryGetOrCreateInstallId();

        try
        {
            // Probed once. The value stays fixed until AttachConnectivity replaces it.
            _connectionType = NetworkInterface.GetIsNetworkAvailable() ? "online" : "offline";
        }
        catch
        {
            _connectionType = "unknown";
        }
    }

    /// <summary>
    /// Forwards live connectivity from the app's
    /// <see cref="IConnectivityService"/> instead of
    /// <see cref="NetworkInterface.GetIsNetworkAvailable"/>.
    /// </summary>
    public void AttachConnectivity(IConnectivityService connectivity)
    {
        lock (_gate)
        {
            _connectivity = connectivity;
            // Refreshing the stored value gives the getter a current fallback if the service later
            // throws.
            try { _connectionType = connectivity.IsConnected ? "online" : "offline"; } catch { }
        }
    }

    public void SetUserContext(
        int? userId,
        int? teamId,
        string? email = null,
        string? name = null,
        string? teamName = null)
    {
        // Only the ids are stored here. Email, name and team name are just forwarded, after the
        // lock is released.
        lock (_gate)
        {
            _userId = userId;
            _teamId = teamId;
        }

        Bugsnag.BugsnagReporter.SetUser(userId, teamId, email, name, teamName);
        OpenTelemetry.OpenTelemetryService.SetUser(userId, teamId);
    }

    /// <summary>Seed live user identity from a persisted snapshot (cold start).</summary>
    public void SetUserSnapshot(
        int userId,
        int? teamId,
        string email,
        string name,
        string? teamName)
    {
        lock (_gate)
        {
            _userId = userId;
            _teamId = teamId;
        }

        // Differs from SetUserContext only in calling the reporter's snapshot method.
        Bugsnag.BugsnagReporter.SetUserSnapshot(userId, teamId, email, name, teamName);
        OpenTelemetry.OpenTelemetryService.SetUser(userId, teamId);
    }

    public void ClearUserContext()
    {
        lock (_gate)
        {
            _userId = null;
            _teamId = null;
        }

        Bugsnag.BugsnagReporter.ClearUser();
        OpenTelemetry.OpenTelemetryService.ClearUser();
    }

    /// <summary>
    /// The order of precedence is name, then fullName, then first and last name joined. Example:
    /// name null, fullName " ", firstName "A", lastName "B" gives "A B". All blank gives null.
    /// </summary>
    public static string? ResolveDisplayName(
        string? name,
        string? firstName = null,
        string? lastName = null,
        string? fullName = null)
    {
        if (!string.IsNullOrWhiteSpace(name)) return name.Trim();
        if (!string.IsNullOrWhiteSpace(fullName)) return fullName.Trim();

        var combined = $"{firstName} {lastName}".Trim();
        return string.IsNullOrWhiteSpace(combined) ? null : combined;
    }

    public void UpdatePublicIp(string? ip)
    {
        lock (_gate)
        {
            _publicIp = ip;
        }
    }

    public LogEnvironmentSnapshot Snapshot()
    {
        lock (_gate)
        {
            string? connectionType;
            try
            {
                // Same fallback as the ConnectionType getter, repeated so the snapshot is taken
                // within this one lock.
                connectionType = _connectivity is not null
                    ? (_connectivity.IsConnected ? "online" : "offline")
                    : _connectionType;
            }
            catch
            {
                connectionType = _connectionType;
            }

            return new LogEnvironmentSnapshot(
                Platform: Platform,
                OsVersion: OsVersion,
                DeviceModel: DeviceModel,
                DeviceFamily: DeviceFamily,
                AppVersion: AppVersion,
                BuildNumber: BuildNumber,
                Locale: Locale,
                SessionId: SessionId,
                AppId: AppId,
                UserId: _userId,
                TeamId: _teamId,
                ConnectionType: connectionType,
                PublicIp: _publicIp);
        }
    }

    /// <summary>
    /// Reuses the trimmed contents of an existing file. A missing or empty file gets a new
    /// 32-hex-digit id written to it. Any failure returns null, so construction does not fail.
    /// </summary>
    private static string? TryGetOrCreateInstallId()
    {
        try
        {
            ZaltaNixPaths.EnsureDirectoriesExist();
            var path = Path.Combine(ZaltaNixPaths.LocalFolder, "install_id.txt");
            if (File.Exists(path))
            {
                var existing = File.ReadAllText(path).Trim();
                if (existing.Length > 0) return existing;
            }

            var id = Guid.NewGuid().ToString("N");
            File.WriteAllText(path, id);
            return id;
        }
        catch
        {
            return null;
        }
    }
}
