/*
 * Puts a shared-secret check in front of a GenHTTP content handler. Requests on paths the helper
 * treats as protected API paths must present a secret that matches the configured one, or they get
 * a JSON 401 and never reach the wrapped content. All other paths pass straight through.
 */
using System.IO;
using Bugsnag;
using GenHTTP.Api.Content;
using GenHTTP.Api.Infrastructure;
using GenHTTP.Api.Protocol;
using ZaltaNix.Helpers;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

internal sealed class PresentationLoopbackAuthHandler : IConcern
{
    private readonly string _secret;
    private readonly ILogger _logger;

    public IHandler Content { get; }

    public PresentationLoopbackAuthHandler(IHandler content, string secret, ILogger logger)
    {
        Content = content;
        _secret = secret;
        _logger = logger;
    }

    /// <summary>
    /// Preparation is passed on to the wrapped content, and any failure is logged and rethrown
    /// unchanged.
    /// </summary>
    public async ValueTask PrepareAsync(IServer server)
    {
        try
        {
            await Content.PrepareAsync(server);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Presentation loopback PrepareAsync failed");
            throw;
        }
    }

    public ValueTask<IResponse?> HandleAsync(IRequest request)
    {
        if (PresentationLoopbackAuth.IsProtectedApiPath(request.Header.Path.ToString()))
        {
            string? presented = PresentationLoopbackAuth.ReadPresentedSecret(request);
            if (!PresentationLoopbackAuth.SecretsMatch(_secret, presented))
            {
                IResponse reject = PresentationWebJsonError.Respond(
                    request,
                    ResponseStatus.Unauthorized,
                    "unauthorized");
                // The rejection completes synchronously and never calls Content.
                return new ValueTask<IResponse?>(reject);
            }
        }

        return Content.HandleAsync(request);
    }
}
