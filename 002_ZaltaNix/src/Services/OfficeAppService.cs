/*
 * Decides whether a presentation can be opened in a native Office app, then launches that app.
 * EvaluateAsync walks a fixed chain of checks: Office type, team flag, install detection, and a
 * downloaded native file. The first check that fails stops the chain and sets the returned
 * OfficeAppOpenState. TryOpen starts the detected executable with the file path, or falls back to
 * the app's protocol URI through the shell, and reports failure as false rather than throwing.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Services;

/// <summary>Evaluates team capability + install + local files, then launches the native Office app.</summary>
public sealed class OfficeAppService : IOfficeAppService
{
    private readonly ITeamCapabilitiesService _teamCapabilities;
    private readonly IOfficeAppInstallDetector _install;
    private readonly IPresentationDownloadService _download;
    private readonly ILogger<OfficeAppService> _logger;

    public OfficeAppService(
        ITeamCapabilitiesService teamCapabilities,
        IOfficeAppInstallDetector install,
        IPresentationDownloadService download,
        ILogger<OfficeAppService> logger)
    {
        _teamCapabilities = teamCapabilities;
        _install = install;
        _download = download;
        _logger = logger;
    }

    public async Task<OfficeAppOpenState> EvaluateAsync(
        PresentationEntity presentation,
        IReadOnlyList<PresentationFileEntity> files,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(presentation);
        // A null file list is treated as empty rather than rejected.
        files ??= [];

        var app = OfficeApp.FromPresentationType(presentation.Type);
        if (app is null)
        {
            _logger.LogDebug("Office open ineligible id={Id}: not an Office type ({Type})", presentation.Id, presentation.Type);
            // Non-Office types return None. Every later failure returns Closed, which still
            // carries the app and its display name but is not eligible and has no path.
            return OfficeAppOpenState.None;
        }

        var team = await _teamCapabilities.GetAsync(cancellationToken).ConfigureAwait(false);
        if (!OfficeApp.IsEnabledByTeam(app.Value, team))
        {
            _logger.LogDebug(
                "Office open ineligible id={Id}: team flag off for {App} (ppt={Ppt} xls={Xls} doc={Doc})",
                presentation.Id, app, team.PowerpointEnabled, team.ExcelEnabled, team.WordEnabled);
            return Closed(app.Value);
        }

        if (!_install.IsInstalled(app.Value))
        {
            _logger.LogDebug("Office open ineligible id={Id}: {App} is not installed", presentation.Id, app);
            return Closed(app.Value);
        }

        PresentationContentResolver.StampPresentationCode(presentation, files);
        // SelectLocalFile receives the download service's local-path mapping and File.Exists as
        // its lookups; the chosen file's path is resolved again below for the returned state.
        var localFile = OfficeApp.SelectLocalFile(
            app.Value,
            files,
            f => _download.GetLocalPath(f),
            File.Exists);

        if (localFile is null)
        {
            _logger.LogDebug("Office open ineligible id={Id}: no local native file for {App}", presentation.Id, app);
            return Closed(app.Value);
        }

        var path = _download.GetLocalPath(localFile);
        _logger.LogInformation(
            "Office open eligible id={Id} app={App} file={Path}",
            presentation.Id, app, path);

        return new OfficeAppOpenState(true, app, OfficeApp.DisplayName(app.Value), path);
    }

    public bool TryOpen(OfficeAppKind app, string localFilePath)
    {
        // Existence is checked again at open time, so an empty or missing path returns false
        // without starting any process.
        if (string.IsNullOrWhiteSpace(localFilePath) || !File.Exists(localFilePath))
        {
            _logger.LogWarning("Cannot open in {App}: file missing ({Path})", app, localFilePath);
            return false;
        }

        try
        {
            var exe = _install.TryGetExecutablePath(app);
            if (!string.IsNullOrEmpty(exe))
            {
                // The path is wrapped in double quotes so a path with spaces reaches the
                // executable as one argument, and UseShellExecute false starts the executable
                // directly.
                Process.Start(new ProcessStartInfo
                {
                    FileName = exe,
                    Arguments = $"\"{localFilePath}\"",
                    UseShellExecute = false
                });
                _logger.LogInformation("Opened {Path} with {Exe}", localFilePath, exe);
                return true;
            }

            // This branch runs when no executable path is known, for example when detection found
            // only the protocol registration; the shell then resolves the URI to its registered
            // handler.
            var uri = OfficeApp.BuildOpenUri(app, localFilePath);
            Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
            _logger.LogInformation("Opened {Path} with protocol {Uri}", localFilePath, uri);
            return true;
        }
        catch (Exception ex)
        {
            // A failure to start by either route is logged and reported as false.
            _logger.LogWarning(ex, "Failed to open {Path} in {App}", localFilePath, app);
            return false;
        }
    }

    private static OfficeAppOpenState Closed(OfficeAppKind app) =>
        new(false, app, OfficeApp.DisplayName(app), null);
}
