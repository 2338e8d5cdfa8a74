/*
 * Declares how presentation files map to local paths, whether a file is downloaded, and how a
 * download is started or canceled by file id.
 */
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Contracts;

public interface IPresentationDownloadService
{
    string GetLocalPath(PresentationFileEntity file);
    string GetPresentationDirectory(string presentationCode, int presentationId);
    string GetLocalPath(int presentationId, string fileName);
    bool IsDownloaded(PresentationFileEntity file);
    /// <summary>
    /// Every parameter after the file is optional; progress reports a double and bytesReceived a
    /// long, and the task yields a string.
    /// </summary>
    Task<string> DownloadFileAsync(PresentationFileEntity file, IProgress<double>? progress = null,
        CancellationToken cancellationToken = default, bool persistStatus = true,
        IProgress<long>? bytesReceived = null, string? destinationPath = null, bool markInstalled = true);
    void CancelDownload(int fileId);
}
