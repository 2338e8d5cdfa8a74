using System.Net.Http;

namespace ZaltaNix.Contracts;

/// <summary>
/// Stamps the host machine's device identification headers onto outbound requests.
/// </summary>
public interface IDeviceIdentity
{
    /// <summary>
    /// Attaches the device identification headers to the outgoing request.
    /// </summary>
    void ApplyTo(HttpRequestMessage request);
}
