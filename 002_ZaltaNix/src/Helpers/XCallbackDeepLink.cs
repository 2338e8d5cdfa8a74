/*
 * Checks and parses custom-scheme launch URIs into an action name, the query parameters and typed
 * ids. TryTakeFirst scans the launch arguments and stops at the first one TryParse accepts.
 * TryParse checks the scheme, the x-callback-url host segment and an action from a fixed
 * case-insensitive set, then decodes the query with ParseQuery and reads the presentation, folder
 * and label ids. Opening a presentation or a folder fails without its id. TryGetCrmContext reads
 * optional CRM fields from the same decoded query.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Globalization;

namespace ZaltaNix.Helpers;

/// <summary>
/// Forward URI parser for the custom app scheme.
/// Supported action paths:
/// - <c>zaltanix://x-callback-url/open-presentation?presentation_id=123</c>
/// - <c>zaltanix://x-callback-url/open-main</c>
/// - <c>zaltanix://x-callback-url/open-folder?folder_id=456</c>
/// - <c>zaltanix://x-callback-url/compose-email?...</c>
/// Unknown actions are rejected.
/// </summary>
public static class XCallbackDeepLink
{
    public const string Scheme = "zaltanix";
    public const string CallbackHost = "x-callback-url";
    public const string OpenPresentation = "open-presentation";
    public const string OpenMain = "open-main";
    public const string OpenFolder = "open-folder";
    public const string ComposeEmail = "compose-email";

    private static readonly FrozenSet<string> Actions = new[]
    {
        OpenPresentation,
        OpenMain,
        OpenFolder,
        ComposeEmail,
    }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Action is always lower-case, OriginalUrl is the trimmed input, and Query keys are compared
    /// without regard to case.
    /// </summary>
    public sealed record ParseResult(
        string Action,
        string OriginalUrl,
        IReadOnlyDictionary<string, string> Query,
        int? PresentationId,
        int? FolderId = null,
        int? LabelId = null);

    /// <summary>
    /// Null arguments and entries that fail to parse are skipped; the method returns false when
    /// none parse.
    /// </summary>
    public static bool TryTakeFirst(IEnumerable<string> args, out ParseResult? result)
    {
        result = null;
        if (args is null)
            return false;
        foreach (var candidate in args)
        {
            if (TryParse(candidate, out var parsed) && parsed is not null)
            {
                result = parsed;
                return true;
            }
        }

        return false;
    }

    public static bool TryParse(string uriString, out ParseResult? result)
    {
        result = null;
        if (string.IsNullOrWhiteSpace(uriString))
            return false;

        uriString = uriString.Trim();
        if (!Uri.TryCreate(uriString, UriKind.Absolute, out var uri))
            return false;
        if (!uri.Scheme.Equals(Scheme, StringComparison.OrdinalIgnoreCase))
            return false;

        var path = uri.AbsolutePath.Trim('/');
        var full = $"{uri.Host}/{path}".Trim('/');
        var segments = full.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (segments.Length < 2)
            return false;
        if (!segments[0].Equals(CallbackHost, StringComparison.OrdinalIgnoreCase))
            return false;

        var action = segments[1];
        if (!Actions.Contains(action))
            return false;

        var query = ParseQuery(uri.Query);
        // Ids are read for every action, but only open-presentation and open-folder require
        // theirs; for other actions a missing or invalid id just stays null.
        var pid = TryPositiveInt(query, "presentation_id");
        var folderId = TryFolderId(query, "folder_id");
        var labelId = TryPositiveInt(query, "label_id");

        if (action.Equals(OpenPresentation, StringComparison.OrdinalIgnoreCase) && pid is null)
            return false;

        if (action.Equals(OpenFolder, StringComparison.OrdinalIgnoreCase) && folderId is null)
            return false;

        result = new ParseResult(action.ToLowerInvariant(), uriString, query, pid, folderId, labelId);
        return true;
    }

    /// <summary>
    /// Optional CRM context carried by the deep link. Unknown keys are ignored.
    /// </summary>
    public static bool TryGetCrmContext(
        IReadOnlyDictionary<string, string>? query,
        out string crmObject,
        out string crmObjectId,
        out string? objectName)
    {
        crmObject = string.Empty;
        crmObjectId = string.Empty;
        objectName = null;
        if (query is null) return false;

        // Success needs both the object kind and the id to be non-blank. The name is optional, and
        // all three values are trimmed.
        query.TryGetValue("crm_related_object", out var kind);
        query.TryGetValue("crm_related_id", out var id);
        if (string.IsNullOrWhiteSpace(kind) || string.IsNullOrWhiteSpace(id))
            return false;

        crmObject = kind.Trim();
        crmObjectId = id.Trim();
        if (query.TryGetValue("crm_related_object_name", out var name)
            && !string.IsNullOrWhiteSpace(name))
        {
            objectName = name.Trim();
        }

        return true;
    }

    private static int? TryPositiveInt(IReadOnlyDictionary<string, string> query, string key)
    {
        // Missing, non-numeric, zero or negative values give null; for example "presentation_id=0"
        // makes open-presentation fail.
        return query.TryGetValue(key, out var v)
               && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)
               && n > 0
            ? n
            : null;
    }

    private static int? TryFolderId(IReadOnlyDictionary<string, string> query, string key)
    {
        if (!query.TryGetValue(key, out var value)
            || !int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)
            || n == 0)
        {
            return null;
        }

        // Zero is always rejected; a negative id is kept only when
        // PlaylistFolderIdentity.IsVirtualFolderId accepts it.
        return n > 0 || PlaylistFolderIdentity.IsVirtualFolderId(n) ? n : null;
    }

    public static Dictionary<string, string> ParseQuery(string query)
    {
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var q = query.TrimStart('?');
        if (q.Length == 0)
            return dict;

        foreach (var pair in q.Split('&', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var eq = pair.IndexOf('=');
            // A pair without "=" stores its key with an empty value; a pair that starts with "="
            // has no key and is dropped.
            if (eq <= 0)
            {
                if (eq < 0)
                    dict[Uri.UnescapeDataString(pair)] = string.Empty;
                continue;
            }

            var key = Uri.UnescapeDataString(pair[..eq]);
            var val = Uri.UnescapeDataString(pair[(eq + 1)..]);
            // Later duplicates overwrite earlier ones, so "a=1&a=2" leaves "2". Keys and values
            // are percent-decoded by Uri.UnescapeDataString, which leaves '+' unchanged.
            dict[key] = val;
        }

        return dict;
    }
}
