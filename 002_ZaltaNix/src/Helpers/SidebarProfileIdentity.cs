using System.Buffers;

namespace ZaltaNix.Helpers;

/// <summary>
/// Pure identity formatting for the sidebar profile card (name, initials, email line).
/// </summary>
public static class SidebarProfileIdentity
{
    public const int ProfileAvatarDecodeWidth = 96;

    public static string DisplayName(string? name, string? email, string? fallback = null)
    {
        if (!string.IsNullOrWhiteSpace(name))
        {
            return name.Trim();
        }

        if (!string.IsNullOrWhiteSpace(email))
        {
            return email.Trim();
        }

        // A blank fallback falls back again to "Account"; a usable fallback is returned untrimmed.
        return string.IsNullOrWhiteSpace(fallback) ? FallbackDisplayName : fallback;
    }

    public static string Initials(string displayName)
    {
        if (string.IsNullOrWhiteSpace(displayName))
        {
            return "?";
        }

        // A null separator array splits on any whitespace, and empty entries are dropped, so runs
        // of spaces do not create empty parts.
        var parts = displayName.Split(default(char[]?), StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2)
        {
            // Only the first two words count, e.g. "mary anne smith" gives "MA".
            return string.Create(2, parts, static (span, p) =>
            {
                span[0] = char.ToUpperInvariant(p[0][0]);
                span[1] = char.ToUpperInvariant(p[1][0]);
            });
        }

        // Safe to index: a non-blank name always leaves at least one part.
        return char.ToUpperInvariant(parts[0][0]).ToString();
    }

    public static string? Email(string? email)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            return null;
        }

        return email.Trim();
    }

    /// <summary>
    /// Email line under the name; null when absent or already shown as the display name.
    /// </summary>
    public static string? EmailLine(string displayName, string? email)
    {
        var trimmed = Email(email);
        if (trimmed is null)
        {
            return null;
        }

        // Ordinal compare, so an email shown as the name in different case still appears as a
        // second line.
        return string.Equals(trimmed, displayName, StringComparison.Ordinal) ? null : trimmed;
    }

    public const string FallbackDisplayName = "Account";

    /// <summary>Trimmed photo URL for persistence (cache key).</summary>
    public static string? PersistPhotoUrl(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        return raw.Trim();
    }

    /// <summary>Trimmed, absolute http(s) photo URL; null when absent or unusable.</summary>
    public static string? PhotoUrl(string? raw)
    {
        var trimmed = PersistPhotoUrl(raw);
        if (trimmed is null)
        {
            return null;
        }

        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var uri))
        {
            return null;
        }

        // Only http and https pass; a file or data URI returns null even when it parses as
        // absolute.
        return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps ? trimmed : null;
    }

    /// <summary>Team switch links only show when the signed-in user has more than one team.</summary>
    public static bool CanSwitchTeams(int teamCount) => teamCount > 1;

    /// <summary>Raised when the avatar photo may have changed.</summary>
    public static event EventHandler? PhotoChanged;

    /// <summary>
    /// Static event with a null sender; subscribers stay attached until they unsubscribe.
    /// </summary>
    public static void NotifyPhotoChanged() => PhotoChanged?.Invoke(null, EventArgs.Empty);
}
