/*
 * Copies the best local file of a presentation to a place the user picks, and reports expected
 * failures as a PresentationExportResult rather than an exception. ExportAsync checks the export
 * rule, loads the file rows and stamps the presentation code. It then asks PresentationExport to
 * pick a source that exists on disk, using the download service's path logic. The dialog's
 * starting folder is chosen from a remembered setting, the Windows Downloads folder or Documents.
 * After a successful copy, the folder is saved back to that setting and the file is selected in
 * Explorer.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Services;

/// <summary>
/// Exports a synced presentation to a user-chosen location, driving the application-level
/// <see cref="IFileSavePicker"/>.
///
/// <para>File lookup and path resolution stay on the caller's thread, the save dialog is
/// dispatched onto the UI thread, and the copy itself runs on a background task.</para>
/// </summary>
public sealed class PresentationExportService : IPresentationExportService
{
    // SHGetKnownFolderPath returns the real Downloads folder, which — unlike the
    // %USERPROFILE%\Downloads convention — honours a relocated Downloads folder.
    private static readonly Guid DownloadsFolderId = new("374DE290-123F-4565-9164-39C4925E467B");

    private readonly PresentationDataService _data;
    private readonly IPresentationDownloadService _download;
    private readonly IFileSavePicker _picker;
    private readonly ISettingsService _settings;
    private readonly Dispatcher _dispatcher;
    private readonly ILogger<PresentationExportService> _logger;

    public PresentationExportService(
        PresentationDataService data,
        IPresentationDownloadService download,
        IFileSavePicker picker,
        ISettingsService settings,
        Dispatcher dispatcher,
        ILogger<PresentationExportService> logger)
    {
        _data = data;
        _download = download;
        _picker = picker;
        _settings = settings;
        _dispatcher = dispatcher;
        _logger = logger;
    }

    public async Task<PresentationExportResult> ExportAsync(
        PresentationEntity presentation,
        Window? owner,
        CancellationToken cancellationToken = default)
    {
        // Only a null presentation throws; every later problem comes back as a result value.
        ArgumentNullException.ThrowIfNull(presentation);

        if (!PresentationExport.IsAllowed(presentation))
            return PresentationExportResult.NotAllowed();

        List<PresentationFileEntity> files;
        try
        {
            files = await _data.GetPresentationFilesAsync(presentation.Id);
        }
        catch (Exception ex)
        {
            // A failure to load the files becomes Failed, carrying the exception message.
            _logger.LogWarning(ex, "Export: could not load files for {Id}", presentation.Id);
            return PresentationExportResult.Failed(ex.Message);
        }

        // Called before selection, because GetLocalPath builds each path from the file's
        // PresentationCode and PresentationId.
        PresentationContentResolver.StampPresentationCode(presentation, files);
        // Path resolution and File.Exists are passed as delegates, so the choice is made against
        // the real disk.
        var source = PresentationExport.SelectExportFile(presentation, files, _download.GetLocalPath, File.Exists);
        if (source == null)
        {
            _logger.LogInformation("Export: no local file for {Id} ({Name})", presentation.Id, presentation.Name);
            return PresentationExportResult.MissingFile();
        }

        var sourcePath = _download.GetLocalPath(source);
        // Checks the chosen file again, since it may have been removed between selection and now.
        if (string.IsNullOrEmpty(sourcePath) || !File.Exists(sourcePath))
            return PresentationExportResult.MissingFile();

        // The save dialog owns the user's final say: both the destination and the format.
        string? destination;
        try
        {
            // InvokeAsync runs the picker on the dispatcher's thread and awaits its return value;
            // any exception thrown by the dialog surfaces here.
            destination = await _dispatcher.InvokeAsync(() => PickDestination(owner, presentation, sourcePath));
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Export: save dialog failed for {Id}", presentation.Id);
            return PresentationExportResult.Failed(ex.Message);
        }

        // A null or blank path means the dialog was closed without a choice, which is reported as
        // Canceled rather than Failed.
        if (string.IsNullOrWhiteSpace(destination))
            return PresentationExportResult.Canceled();

        try
        {
            var directory = Path.GetDirectoryName(destination);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);

            // overwrite: true replaces any existing file at the chosen path; the token can only
            // stop the copy from starting, because a running File.Copy is not interrupted.
            await Task.Run(() => File.Copy(sourcePath, destination, overwrite: true), cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Export: copy failed {Source} → {Dest}", sourcePath, destination);
            return PresentationExportResult.Failed(ex.Message);
        }

        // Both follow-up steps catch their own errors, so once the copy succeeds the result is
        // always Saved.
        await RememberDirectoryAsync(destination);
        RevealInExplorer(destination);

        _logger.LogInformation("Export: saved {Id} to {Dest}", presentation.Id, destination);
        return PresentationExportResult.Saved(destination);
    }

    private string? PickDestination(Window? owner, PresentationEntity presentation, string sourcePath)
    {
        // Reads the folder stored by RememberDirectoryAsync, which is null until one has been
        // saved.
        var remembered = _settings.GetValue<string?>("export_save_directory", null);
        var downloads = DownloadsDirectory();
        var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        // Passing Directory.Exists lets the resolver test each candidate folder against the disk.
        var initialDirectory = PresentationExport.ResolveInitialDirectory(
            remembered, downloads, documents, Directory.Exists);
        var fileName = PresentationExport.SuggestedFileName(presentation, sourcePath);
        var filter = PresentationExport.BuildFilter(sourcePath);
        // The source's extension goes to the picker along with a filter built from the same path.
        var extension = Path.GetExtension(sourcePath);

        return _picker.ShowSaveDialog(owner, initialDirectory, fileName, filter, extension);
    }

    // ------------------------------------------------------------------
    // Folder resolution
    // ------------------------------------------------------------------

    private string DownloadsDirectory()
    {
        try
        {
            // Any exception from the native lookup falls through to the folder derived from the
            // user profile.
            var known = TryKnownFolder(DownloadsFolderId);
            if (!string.IsNullOrEmpty(known))
                return known;
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Export: could not resolve the Downloads folder");
        }

        var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // If even the profile folder is unknown, an empty string is returned and left for
        // ResolveInitialDirectory to handle.
        return string.IsNullOrEmpty(profile) ? string.Empty : Path.Combine(profile, "Downloads");
    }

    private static string TryKnownFolder(Guid folderId)
    {
        // Flags 0 and a zero token ask for the current user's folder with default behaviour.
        var hr = SHGetKnownFolderPath(folderId, 0, IntPtr.Zero, out var path);
        // A zero pointer means no buffer was allocated, so there is nothing to read or free.
        if (path == IntPtr.Zero)
            return string.Empty;

        try
        {
            // The string is read only when hr is 0, but the buffer is freed in every case, since
            // the call can allocate it even on failure.
            return hr == 0 ? Marshal.PtrToStringUni(path) ?? string.Empty : string.Empty;
        }
        finally
        {
            Marshal.FreeCoTaskMem(path);
        }
    }

    private async Task RememberDirectoryAsync(string destination)
    {
        // An empty result from DirectoryToRemember means nothing is stored.
        var directory = PresentationExport.DirectoryToRemember(destination);
        if (string.IsNullOrEmpty(directory))
            return;

        try
        {
            await _settings.SetValueAsync("export_save_directory", directory);
        }
        catch (Exception ex)
        {
            // A failed save only loses the remembered folder, so it is logged rather than thrown.
            _logger.LogWarning(ex, "Export: could not remember folder {Directory}", directory);
        }
    }

    private void RevealInExplorer(string path)
    {
        try
        {
            // explorer.exe with /select and the quoted path opens the containing folder with the
            // exported file highlighted.
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = $"/select,\"{path}\"",
                UseShellExecute = true,
            });
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Export: could not reveal {Path}", path);
        }
    }

    /// <summary>
    /// Unicode marshalling and LPStruct pass the GUID by reference and return a wide-string
    /// pointer, which TryKnownFolder frees with FreeCoTaskMem.
    /// </summary>
    [DllImport("shell32.dll", EntryPoint = "SHGetKnownFolderPath", ExactSpelling = true, CharSet = CharSet.Unicode)]
    private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);
}
