/*
 * Keeps one process-wide Bugsnag client and the current user identity as static state, all guarded
 * by one lock. TryStart builds the client once, either from bound options or from a configuration
 * section, and later calls return early. SetUser, SetUserSnapshot and ClearUser update the
 * identity fields. ApplyIdentityToReport is registered as the before-notify callback and copies
 * those fields into every report. NotifyUnhandled sends an exception the caller has already
 * caught, tagged with its source. TryStart, NotifyUnhandled and the user setters swallow their own
 * exceptions, so reporting cannot break startup or a crash handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bugsnag;
using Bugsnag.Payload;
using Microsoft.Extensions.Configuration;
using ZaltaNix.Helpers;
using BugsnagClient = Bugsnag.Client;
using BugsnagConfiguration = Bugsnag.Configuration;
using Exception = System.Exception;
using IConfiguration = Microsoft.Extensions.Configuration.IConfiguration;

namespace ZaltaNix.Helpers.Bugsnag;

/// <summary>
/// Reporta excepciones a Bugsnag con el contexto del usuario actual.
/// Nunca lanza hacia el llamador.
/// </summary>
public static class BugsnagReporter
{
    /// <summary>
    /// Single lock for the client, the started flag and all five identity fields; reads and writes
    /// of any of them go through it.
    /// </summary>
    private static readonly object Gate = new();
    private static IClient? _client;
    /// <summary>
    /// Set together with _client at the end of a successful start, so a start that fails partway
    /// leaves both unset and a later TryStart can retry.
    /// </summary>
    private static bool _started;
    /// <summary>
    /// Kept as text because it is assigned directly to the report user's Id.
    /// </summary>
    private static string? _userId;
    private static int? _teamId;
    private static string? _userEmail;
    private static string? _userName;
    private static string? _teamName;

    /// <summary>
    /// True only after TryStart has finished constructing and registering the client.
    /// </summary>
    public static bool IsStarted
    {
        get
        {
            lock (Gate)
            {
                return _started && _client is not null;
            }
        }
    }

    /// <summary>Lee sección <c>Bugsnag</c> del configuration root (appsettings + overlays).</summary>
    public static void TryStart(IConfiguration? configuration)
    {
        try
        {
            var options = new BugsnagOptions();
            // Bind only overwrites the keys that are present. With a null configuration or a
            // missing section, the defaults stay, ApiKey stays null, and the overload below
            // returns without starting.
            configuration?.GetSection(BugsnagOptions.SectionName).Bind(options);
            TryStart(options);
        }
        catch
        {
            // La observabilidad no debe impedir el arranque.
        }
    }

    public static void TryStart(BugsnagOptions? options)
    {
        try
        {
            if (options is null)
            {
                return;
            }

            // A key of only whitespace trims to empty and counts as absent, so no client is
            // created.
            var apiKey = options.ApiKey?.Trim();
            if (string.IsNullOrEmpty(apiKey))
            {
                return;
            }

            lock (Gate)
            {
                // The first successful start wins; later calls with different options are ignored.
                if (_started)
                {
                    return;
                }

                // The single notify stage is set to this same value so that events from the
                // configured stage are actually sent; for example " staging " becomes "staging"
                // for both.
                var releaseStage = string.IsNullOrWhiteSpace(options.ReleaseStage)
                    ? "production"
                    : options.ReleaseStage.Trim();

                var appType = string.IsNullOrWhiteSpace(options.AppType) ? "wpf" : options.AppType.Trim();

                // An empty namespace array counts as absent and falls back to "ZaltaNix".
                var projectNamespaces = options.ProjectNamespaces is { Length: > 0 }
                    ? options.ProjectNamespaces
                    : new[] { "ZaltaNix" };

                var metadataFilters = MergeFilters(options.MetadataFilters);

                // Drops a trailing separator, so "C:\App\" becomes "C:\App"; an empty base
                // directory leaves ProjectRoots null.
                var baseDir = AppContext.BaseDirectory.TrimEnd(
                    System.IO.Path.DirectorySeparatorChar,
                    System.IO.Path.AltDirectorySeparatorChar);

                // AutoNotify is off, so the client does not report exceptions by itself;
                // exceptions reach Bugsnag only through NotifyUnhandled.
                var configuration = new BugsnagConfiguration(apiKey)
                {
                    ReleaseStage = releaseStage,
                    NotifyReleaseStages = new[] { releaseStage },
                    AppVersion = ResolveAppVersion(),
                    AppType = appType,
                    AutoNotify = false,
                    AutoCaptureSessions = true,
                    ProjectNamespaces = projectNamespaces,
                    ProjectRoots = string.IsNullOrEmpty(baseDir) ? null : [baseDir],
                    MetadataFilters = metadataFilters,
                };

                var client = new BugsnagClient(configuration);
                // The callback is registered before the client is published, so every report sent
                // through it carries identity.
                client.BeforeNotify(ApplyIdentityToReport);
                _client = client;
                _started = true;
            }
        }
        catch
        {
            // La observabilidad no debe impedir el arranque.
        }
    }

    /// <summary>Notifica una excepción ya capturada (callback del CLR).</summary>
    public static void NotifyUnhandled(string source, Exception exception)
    {
        if (exception is null)
        {
            return;
        }

        try
        {
            IClient? client;
            // Copies the reference under the lock and notifies outside it, so the lock is not held
            // while the report is built and sent.
            lock (Gate)
            {
                client = _client;
            }

            if (client is null)
            {
                return;
            }

            client.Notify(exception, Severity.Error, report =>
            {
                try
                {
                    // Adds a "crash" tab naming the caller's source, or "unknown" when the source
                    // is null; the inner try keeps a failed tab from aborting the report.
                    report.Event.Metadata.Add(
                        "crash",
                        new Dictionary<string, string>
                        {
                            ["source"] = source ?? "unknown"
                        });
                }
                catch
                {
                    // never fail the notify pipeline
                }
            });
        }
        catch
        {
            // never throw from a crash callback
        }
    }

    /// <summary>Contexto de usuario en eventos (login / core data). No bloquea el UI.</summary>
    public static void SetUser(
        int? userId,
        int? teamId = null,
        string? email = null,
        string? name = null,
        string? teamName = null)
    {
        try
        {
            lock (Gate)
            {
                // A null userId clears all five fields; ClearUser relies on this.
                if (!userId.HasValue)
                {
                    _userId = null;
                    _teamId = null;
                    _userEmail = null;
                    _userName = null;
                    _teamName = null;
                    return;
                }

                _userId = userId.Value.ToString();
                // teamId is always overwritten, but a null email, name or team name keeps the
                // previous value. For example, SetUser(5) after a full snapshot keeps the email
                // and name but drops teamId to null.
                _teamId = teamId;

                if (email is not null)
                {
                    _userEmail = Normalize(email);
                }

                if (name is not null)
                {
                    _userName = Normalize(name);
                }

                if (teamName is not null)
                {
                    _teamName = Normalize(teamName);
                }
            }
        }
        catch
        {
            // Sin sesión no debe romper el arranque.
        }
    }

    /// <summary>Reemplaza la identidad completa (usuario, team, email y nombre).</summary>
    public static void SetUserSnapshot(int userId, int? teamId, string? email, string? name, string? teamName)
    {
        try
        {
            lock (Gate)
            {
                // Unlike SetUser, this overwrites every field; a null or blank string clears it.
                _userId = userId.ToString();
                _teamId = teamId;
                _userEmail = Normalize(email);
                _userName = Normalize(name);
                _teamName = Normalize(teamName);
            }
        }
        catch
        {
            // never throw
        }
    }

    public static void ClearUser() => SetUser(null);

    private static void ApplyIdentityToReport(Report report)
    {
        try
        {
            string? userId;
            int? teamId;
            string? email;
            string? name;
            string? teamName;

            // Takes one consistent snapshot, so a concurrent SetUser cannot mix the fields of two
            // users in the same report.
            lock (Gate)
            {
                userId = _userId;
                teamId = _teamId;
                email = _userEmail;
                name = _userName;
                teamName = _teamName;
            }

            // The report user is set only when an id, email or name exists; a teamId alone never
            // creates one.
            if (!string.IsNullOrEmpty(userId)
                || !string.IsNullOrEmpty(email)
                || !string.IsNullOrEmpty(name))
            {
                report.Event.User = new User
                {
                    Id = userId,
                    Email = email,
                    Name = name
                };
            }

            report.Event.Metadata.Add("app", new Dictionary<string, string>
            {
                ["platform"] = "Windows",
                ["ui"] = "WPF"
            });

            // The "user" metadata tab is added only when there is team data, so empty tabs are
            // never sent.
            var userTab = new Dictionary<string, string>();
            if (teamId.HasValue)
            {
                userTab["teamId"] = teamId.Value.ToString();
            }

            if (!string.IsNullOrEmpty(teamName))
            {
                userTab["teamName"] = teamName;
            }

            if (userTab.Count > 0)
            {
                report.Event.Metadata.Add("user", userTab);
            }
        }
        catch
        {
            // never fail the notify pipeline
        }
    }

    /// <summary>
    /// " Ana " becomes "Ana"; null, empty or whitespace becomes null.
    /// </summary>
    private static string? Normalize(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Defaults are always included. Blank extras are dropped, and duplicates are removed
    /// case-insensitively, keeping the first occurrence. For example, extra ["TOKEN", "pin", ""]
    /// yields the defaults plus "pin".
    /// </summary>
    private static string[] MergeFilters(string[]? extra)
    {
        var defaults = new[]
        {
            "password",
            "Authorization",
            "api_token",
            "ApiToken",
            "token",
            "access_token",
            "refresh_token",
            "creditcard",
            "credit_card"
        };

        if (extra is null || extra.Length == 0)
        {
            return defaults;
        }

        return defaults.Concat(extra.Where(s => !string.IsNullOrWhiteSpace(s))).Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// If the version lookup throws, the result is a null AppVersion, so startup does not abort.
    /// </summary>
    private static string? ResolveAppVersion()
    {
        try
        {
            return AppVersionInfo.Short;
        }
        catch
        {
            return null;
        }
    }
}
