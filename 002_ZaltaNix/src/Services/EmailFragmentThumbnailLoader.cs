using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Services;

/// <summary>
/// Thumbnails for the email-fragment picker: the fragment's HTML rendered to a PNG by the server's
/// browserless screenshot endpoint, kept in <see cref="EmailFragmentThumbnailCache"/> so each
/// fragment version is rendered once.
/// </summary>
public sealed class EmailFragmentThumbnailLoader
{
    /// <summary>The picker shows thumbnails at the width the screenshot is taken.</summary>
    private const int ThumbnailWidth = 600;
    private const int MaxConcurrentRenders = 3;

    private readonly IZaltaNixApi _api;
    private readonly EmailFragmentThumbnailCache _cache;
    private readonly IConnectivityService _connectivity;
    private readonly ILogger<EmailFragmentThumbnailLoader> _logger;
    /// <summary>The picker asks for every row at once; renders beyond this wait their turn.</summary>
    private readonly SemaphoreSlim _renders = new(MaxConcurrentRenders, MaxConcurrentRenders);

    public EmailFragmentThumbnailLoader(
        IZaltaNixApi api,
        EmailFragmentThumbnailCache cache,
        IConnectivityService connectivity,
        ILogger<EmailFragmentThumbnailLoader> logger)
    {
        _api = api;
        _cache = cache;
        _connectivity = connectivity;
        _logger = logger;
    }

    public async Task<EmailFragmentThumbnailResult> LoadAsync(EmailFragmentResponse fragment, CancellationToken ct = default)
    {
        var png = _cache.TryRead(fragment.Id, fragment.UpdatedAt);
        if (png is null)
        {
            if (string.IsNullOrWhiteSpace(fragment.Content))
                return new EmailFragmentThumbnailResult(EmailFragmentThumbnailStatus.Unavailable, null);
            if (!_connectivity.IsConnected)
                return new EmailFragmentThumbnailResult(EmailFragmentThumbnailStatus.OfflineUnavailable, null);

            await _renders.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                var shot = await _api.PostBrowserlessScreenshotAsync(
                    new BrowserlessScreenshotRequest { Html = fragment.Content! }).ConfigureAwait(false);
                png = DecodeImage(shot?.Image);
            }
            finally
            {
                _renders.Release();
            }

            if (png is null)
            {
                _logger.LogDebug("Screenshot for fragment {Id} carried no image", fragment.Id);
                return new EmailFragmentThumbnailResult(EmailFragmentThumbnailStatus.Unavailable, null);
            }

            _cache.Write(fragment.Id, fragment.UpdatedAt, png);
        }

        ct.ThrowIfCancellationRequested();
        var image = await Task.Run(() => ImageCacheService.DecodeFrozen(png, ThumbnailWidth), ct).ConfigureAwait(false);
        return new EmailFragmentThumbnailResult(EmailFragmentThumbnailStatus.Ready, image);
    }

    /// <summary>The JSON screenshot carries the image as base64, bare or as a data URI.</summary>
    private static byte[]? DecodeImage(string? image)
    {
        if (string.IsNullOrWhiteSpace(image))
            return null;
        var comma = image.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ? image.IndexOf(',') : -1;
        try
        {
            return Convert.FromBase64String(comma >= 0 ? image[(comma + 1)..] : image);
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
