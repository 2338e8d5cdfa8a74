/*
 * Turns a caught exception into a localized message for the user. Map first asks
 * NonFatalNetworkException.Is whether the exception counts as a network failure. If it does, Map
 * chooses between the timed-out, TLS and generic network texts. If it does not, Map returns the
 * caller's fallback text, or the generic text when the fallback is blank. The catalog variant
 * swaps in its own TLS text, uses the generic text as fallback, and maps a null exception straight
 * to the generic text.
 */
using System.Net.Http;
using ZaltaNix.Localization;

namespace ZaltaNix.Helpers;

public static class UserFacingNetworkMessage
{
    public static string TimedOut => Strings.Network_TimedOut;

    public static string NotConnected => Strings.Network_NotConnected;

    public static string GenericNetwork => Strings.Network_Generic;

    public static string Tls => Strings.Network_Tls;

    public static string CatalogTls => Strings.Content_CatalogTls;

    public static string CouldNotRefresh => Strings.Network_CouldNotRefresh;

    /// <param name="ex">Caught exception; may be null when the action failed without a thrown error.</param>
    /// <param name="fallbackActionMessage">Action-specific message when the error is not a recognized network failure.</param>
    public static string ForFailure(Exception? ex, string fallbackActionMessage) =>
        Map(ex, Tls, fallbackActionMessage);

    public static string ForCatalogFailure(Exception? exception) =>
        exception is null ? GenericNetwork : Map(exception, CatalogTls, GenericNetwork);

    private static string Map(Exception? ex, string tlsMessage, string fallbackActionMessage)
    {
        if (NonFatalNetworkException.Is(ex))
        {
            // Timeout checks run before the TLS check, so a chain holding both a cancellation and
            // a TLS error reports a timeout. A cancellation anywhere in the inner-exception chain
            // counts; TaskCanceledException is itself an OperationCanceledException.
            if (HttpResiliencePolicy.IsTimeout(ex) || IsRequestTimeoutStatus(ex))
                return TimedOut;

            for (var walk = ex; walk != null; walk = walk.InnerException)
            {
                if (walk is TaskCanceledException or OperationCanceledException)
                    return TimedOut;
            }

            if (IsTlsFailure(ex))
                return tlsMessage;

            return GenericNetwork;
        }

        return !string.IsNullOrWhiteSpace(fallbackActionMessage)
            ? fallbackActionMessage
            : GenericNetwork;
    }

    /// <summary>
    /// Returns true for TLS handshake failures (authentication errors or secure connection errors)
    /// anywhere in the exception chain.
    /// </summary>
    public static bool IsTlsFailure(Exception? exception)
        => ExceptionWalk.Any(exception, IsTlsFailureCore);

    /// <summary>
    /// Counts as TLS when the exception is an AuthenticationException, or an HttpRequestException
    /// whose HttpRequestError is SecureConnectionError.
    /// </summary>
    private static bool IsTlsFailureCore(Exception e)
    {
        if (e is System.Security.Authentication.AuthenticationException) return true;
        return e is HttpRequestException hre
               && hre.HttpRequestError == HttpRequestError.SecureConnectionError;
    }

    /// <summary>
    /// A Refit ApiException carrying HTTP 408 anywhere in the chain is reported as a timeout, like
    /// a client-side timeout.
    /// </summary>
    private static bool IsRequestTimeoutStatus(Exception? exception) =>
        ExceptionWalk.Any(exception, static e => e is Refit.ApiException api
                                                 && api.StatusCode == System.Net.HttpStatusCode.RequestTimeout);
}
