/*
 * Accepts a SQL string only when, once leading comments are removed, it starts with SELECT or WITH
 * and the listed write, schema and attach keywords appear nowhere in the remaining text.
 */
using System.Text.RegularExpressions;

namespace ZaltaNix.Helpers;

/// <summary>
/// Read-only SQL guard — write/attach/pragma keywords are rejected.
/// </summary>
public static partial class PresentationSqliteSqlGuard
{
    /// <summary>True when <paramref name="sql"/> is a read-only SELECT/WITH statement.</summary>
    public static bool IsSafeReadQuery(string? sql)
    {
        if (string.IsNullOrWhiteSpace(sql))
        {
            return false;
        }

        // Leading comments are removed before the prefix check, so "-- note\nSELECT 1" passes it.
        string normalized = StripLeadingComments(sql);
        if (normalized.Length == 0)
        {
            return false;
        }

        if (!normalized.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase) &&
            !normalized.StartsWith("WITH", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // The keyword search covers the whole remaining text, including string literals and later
        // comments, so "SELECT 'drop'" is rejected.
        return !ForbiddenKeyword().IsMatch(normalized);
    }

    private static string StripLeadingComments(string sql)
    {
        string s = sql;
        while (true)
        {
            s = s.TrimStart();
            if (s.StartsWith("--", StringComparison.Ordinal))
            {
                int lineEnd = s.IndexOfAny(['\r', '\n']);
                // A line comment with no line break takes up the rest of the text, so the result
                // is empty and the query is rejected.
                if (lineEnd < 0)
                {
                    return string.Empty;
                }

                s = s[(lineEnd + 1)..];
                continue;
            }

            if (s.StartsWith("/*", StringComparison.Ordinal))
            {
                int end = s.IndexOf("*/", StringComparison.Ordinal);
                if (end < 0)
                {
                    return string.Empty;
                }

                s = s[(end + 2)..];
                continue;
            }

            break;
        }

        return s;
    }

    /// <summary>
    /// Word boundaries keep identifiers such as updated_at from matching UPDATE, and REPLACE is
    /// refused only when INTO follows it.
    /// </summary>
    [GeneratedRegex(
        @"\b(ATTACH|DETACH|PRAGMA|INSERT|UPDATE|DELETE|DROP|ALTER|CREATE|VACUUM|REINDEX)\b|REPLACE\s+INTO",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ForbiddenKeyword();
}
