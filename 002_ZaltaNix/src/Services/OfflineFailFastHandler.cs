using System.Net.Http;
using ZaltaNix.Contracts;

namespace ZaltaNix.Services;

/// <summary>
/// Fails API calls immediately when offline so approval waits and toasts do not
/// sit through the full <see cref="HttpClient.Timeout"/>.
/// </summary>
public sealed class OfflineFailFastHandler : DelegatingHandler
{
    private readonly IConnectivityService _connectivity;

    public OfflineFailFastHandler(IConnectivityService connectivity)
    {
        _connectivity = connectivity;
    }

    protected override Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        // Throws the same exception type as a real network failure, so callers' existing handling
        // runs at once without waiting for the client timeout.
        if (!_connectivity.IsConnected)
            throw new HttpRequestException("The device is offline.");

        return base.SendAsync(request, cancellationToken);
    }
}
