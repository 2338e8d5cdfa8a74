/*
 * Supplies GenHTTP with a concern builder that stores a secret and a logger, and on each Build
 * call wraps the given content in a new loopback auth handler.
 */
using GenHTTP.Api.Content;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

internal sealed class PresentationLoopbackAuthBuilder : IConcernBuilder
{
    private readonly string _secret;
    private readonly ILogger _logger;

    public PresentationLoopbackAuthBuilder(string secret, ILogger logger)
    {
        _secret = secret;
        _logger = logger;
    }

    public IConcern Build(IHandler content)
        => new PresentationLoopbackAuthHandler(content, _secret, _logger);
}
