using ZaltaNix.Models.EmailCompose;

namespace ZaltaNix.Helpers;

/// <summary>Pure router3 parse for external <c>zaltanix.com/mobile-app/email/send</c> handoff.</summary>
public static class SendEmailComposeDeepLink
{
    /// <summary>
    /// Matched against Uri.AbsolutePath case-insensitively, so a trailing slash or extra segment
    /// makes an https link fail to parse.
    /// </summary>
    public const string UniversalLinkPath = "/mobile-app/email/send";

    public const string CallbackAction = "compose-email";

    /// <summary>First valid compose handoff among args (CLI / single-instance). Fail-closed per arg.</summary>
    public static bool TryTakeFirst(IEnumerable<string>? args, out ParseResult? result)
    {
        result = null;
        if (args == null)
        {
            return false;
        }

        // Order matters: the first argument that parses wins, and later handoffs are ignored even
        // if they are also valid.
        foreach (var arg in args)
        {
            if (TryParse(arg, out var parsed) && parsed != null)
            {
                result = parsed;
                return true;
            }
        }

        return false;
    }

    public sealed record ParseResult(
        SendEmailComposePrefill Prefill,
        string Region,
        string? Host,
        bool UnrecognizedHost);

    public static bool TryParse(string? uriString, out ParseResult? result)
    {
        result = null;
        if (string.IsNullOrWhiteSpace(uriString))
        {
            return false;
        }

        if (!Uri.TryCreate(uriString.Trim(), UriKind.Absolute, out var uri))
        {
            return false;
        }

        if (uri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase)
            || uri.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase))
        {
            // Any other path on an http(s) link is rejected outright, not treated as a blank
            // compose.
            if (!uri.AbsolutePath.Equals(UniversalLinkPath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var host = uri.Host;
            var prefill = PrefillFromQuery(uri.Query);
            result = new ParseResult(
                prefill,
                RegionFromHost(host),
                host,
                !IsRecognizedHost(host));
            return true;
        }

        if (!uri.Scheme.Equals("zaltanix", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // zaltanix://x-callback-url/compose-email — Uri.Host is "x-callback-url"; Uri.AbsolutePath
        // is "/compose-email" (the host is a separate component, not part of AbsolutePath). Compare
        // host+path so both forms match; otherwise every real handoff is dropped and falls through
        // to the main window (the C5 "opens normally" failure). Also accept the bare path above.
        var handoffPath = (uri.Host + "/" + uri.AbsolutePath.Trim('/')).Trim('/');
        if (!handoffPath.Equals("x-callback-url/compose-email", StringComparison.OrdinalIgnoreCase)
            && !uri.AbsolutePath.Trim('/').Equals(CallbackAction, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var args = XCallbackDeepLink.ParseQuery(uri.Query);
        var regionParam = args.TryGetValue("region", out var r) ? r : null;
        // A missing or blank region query value becomes "global"; otherwise it is passed through
        // lowercased without checking it against known regions.
        var regionNorm = string.IsNullOrWhiteSpace(regionParam)
            ? "global"
            : regionParam.Trim().ToLowerInvariant();
        result = new ParseResult(PrefillFromQuery(uri.Query), regionNorm, null, false);
        return true;
    }

    /// <summary>
    /// Any host starting with "eu." or containing "-eu." counts as recognized, not just the listed
    /// names.
    /// </summary>
    public static bool IsRecognizedHost(string host)
    {
        host = host.Trim().ToLowerInvariant();
        return host is "zaltanix.com"
            or "app.zaltanix.com"
            or "eu.zaltanix.com"
            or "staging.zaltanix.com"
            or "ngrok.zaltanix.com"
            or "dev.zaltanix.com"
            || host.StartsWith("eu.", StringComparison.Ordinal)
            || host.Contains("-eu.", StringComparison.Ordinal);
    }

    public static string RegionFromHost(string host)
    {
        host = host.Trim().ToLowerInvariant();
        // Must agree with the eu rule in IsRecognizedHost. Example: "acme-eu.zaltanix.com" gives
        // "eu" and "app.zaltanix.com" gives "global".
        if (host.StartsWith("eu.", StringComparison.Ordinal) || host.Contains("-eu.", StringComparison.Ordinal))
        {
            return "eu";
        }

        return "global";
    }

    /// <summary>Reuse terminal donor prefill parse — same allowlisted query keys, no truncation.</summary>
    public static SendEmailComposePrefill PrefillFromQuery(string? query)
    {
        // Rebuilds "/?query" because the parser only reads what follows the first '?'. An empty
        // query gives a blank prefill.
        return SendEmailComposePrefillParser.ParseFromRedirectPath(
            string.IsNullOrWhiteSpace(query) ? string.Empty : "/?" + query.TrimStart('?'));
    }
}
