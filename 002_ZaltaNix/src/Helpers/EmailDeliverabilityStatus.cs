/*
 * Converts raw deliverability strings into an EmailDeliverabilityKind, matching a fixed set of
 * case-insensitive spellings, and derives UI values from that kind. TryParse is the single entry
 * point. The send gate, tier, label and color key all go through it, so an unrecognized string is
 * treated the same way everywhere. The tier maps to the color key. ApplyDisplayFields parses once
 * and fills in the tier, color key and label together.
 */
namespace ZaltaNix.Helpers;

/// <summary>
/// Maps contact <c>EmailDeliverabilityStatus</c> API values to mobile display tiers.
/// </summary>
public static class EmailDeliverabilityStatus
{
    /// <summary>
    /// Parses a raw status string. Returns null when missing or unrecognized.
    /// </summary>
    public static EmailDeliverabilityKind? TryParse(string? raw)
    {
        // Null, empty and whitespace-only input all return null and never reach the string
        // comparisons.
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        // Trimming lets " Valid " match. Every comparison below uses OrdinalIgnoreCase, so "VALID"
        // also matches.
        var value = raw.AsSpan().Trim();

        if (value.Equals("tbd", StringComparison.OrdinalIgnoreCase))
        {
            return EmailDeliverabilityKind.Tbd;
        }

        // "verified" is accepted as a synonym of "valid".
        if (value.Equals("valid", StringComparison.OrdinalIgnoreCase)
            || value.Equals("verified", StringComparison.OrdinalIgnoreCase))
        {
            return EmailDeliverabilityKind.Valid;
        }

        if (value.Equals("overridden", StringComparison.OrdinalIgnoreCase))
        {
            return EmailDeliverabilityKind.Overridden;
        }

        if (value.Equals("invalid", StringComparison.OrdinalIgnoreCase)
            || value.Equals("bounced", StringComparison.OrdinalIgnoreCase)
            || value.Equals("undeliverable", StringComparison.OrdinalIgnoreCase))
        {
            return EmailDeliverabilityKind.Invalid;
        }

        if (value.Equals("disposable", StringComparison.OrdinalIgnoreCase))
        {
            return EmailDeliverabilityKind.Disposable;
        }

        // Three spellings are accepted: "catchall", "catch-all" and "catch_all".
        if (value.Equals("catchall", StringComparison.OrdinalIgnoreCase)
            || value.Equals("catch-all", StringComparison.OrdinalIgnoreCase)
            || value.Equals("catch_all", StringComparison.OrdinalIgnoreCase))
        {
            return EmailDeliverabilityKind.Catchall;
        }

        if (value.Equals("unknown", StringComparison.OrdinalIgnoreCase))
        {
            return EmailDeliverabilityKind.Unknown;
        }

        if (value.Equals("accepted", StringComparison.OrdinalIgnoreCase))
        {
            return EmailDeliverabilityKind.Accepted;
        }

        if (value.Equals("rejected", StringComparison.OrdinalIgnoreCase))
        {
            // "rejected" maps to RejectedAtSend, not to Invalid.
            return EmailDeliverabilityKind.RejectedAtSend;
        }

        // Any other text returns null. Callers treat null as unknown, so the result is Neutral
        // tier, a raw label and sending allowed.
        return null;
    }

    /// <summary>
    /// Send gate: block only hard rejects (invalid, disposable).
    /// </summary>
    public static bool CanSendEmail(string? raw)
    {
        var kind = TryParse(raw);
        if (kind is null)
        {
            // A missing or unrecognized status does not block sending.
            return true;
        }

        // Only Invalid and Disposable block sending. "rejected" returns true here even though
        // GetTier places it in DoNotSend.
        return kind is not (
            EmailDeliverabilityKind.Invalid or
            EmailDeliverabilityKind.Disposable);
    }

    /// <summary>Maps parsed kind to UI tier; unknown strings → Neutral.</summary>
    public static EmailDeliverabilityTier GetTier(string? raw)
        => GetTier(TryParse(raw));

    /// <summary>
    /// A null kind falls through to the default arm and yields Neutral.
    /// </summary>
    public static EmailDeliverabilityTier GetTier(EmailDeliverabilityKind? kind)
        => kind switch
        {
            EmailDeliverabilityKind.Invalid or EmailDeliverabilityKind.Disposable or EmailDeliverabilityKind.RejectedAtSend => EmailDeliverabilityTier.DoNotSend,
            EmailDeliverabilityKind.Tbd or EmailDeliverabilityKind.Catchall or EmailDeliverabilityKind.Unknown or EmailDeliverabilityKind.Accepted => EmailDeliverabilityTier.Caution,
            EmailDeliverabilityKind.Valid or EmailDeliverabilityKind.Overridden => EmailDeliverabilityTier.Ok,
            _ => EmailDeliverabilityTier.Neutral
        };

    /// <summary>
    /// Label for chips; falls back to <paramref name="raw"/> when unparsed non-empty, else empty.
    /// </summary>
    public static string GetDisplayLabel(string? raw)
    {
        var kind = TryParse(raw);
        if (kind is null)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return string.Empty;
            }

            // Unparsed text is shown as-is apart from underscores and the first letter. For
            // example, "soft_bounce" becomes "Soft bounce", and the rest of the casing is left
            // unchanged.
            var text = raw.Trim().Replace('_', ' ');
            return text.Length == 0
                ? text
                : char.ToUpperInvariant(text[0]) + text[1..];
        }

        return GetDisplayLabel(kind.Value);
    }

    /// <summary>
    /// Enum values outside the listed arms produce an empty label.
    /// </summary>
    public static string GetDisplayLabel(EmailDeliverabilityKind kind)
        => kind switch
        {
            EmailDeliverabilityKind.Tbd => "Not Verified",
            EmailDeliverabilityKind.Valid => "Valid",
            EmailDeliverabilityKind.Overridden => "Overridden",
            EmailDeliverabilityKind.Invalid => "Invalid",
            EmailDeliverabilityKind.Disposable => "Disposable",
            EmailDeliverabilityKind.Catchall => "Catch-All",
            EmailDeliverabilityKind.Unknown => "Unknown",
            EmailDeliverabilityKind.Accepted => "Accepted",
            EmailDeliverabilityKind.RejectedAtSend => "Rejected",
            _ => string.Empty
        };

    /// <summary>Theme key suffix: green | orange | red | secondary.</summary>
    public static string GetColorKey(string? raw)
        => GetColorKey(GetTier(raw));

    /// <summary>Theme key suffix (no dots): green | orange | red | secondary.</summary>
    public static string GetColorKey(EmailDeliverabilityTier tier)
        => tier switch
        {
            EmailDeliverabilityTier.Ok => "green",
            EmailDeliverabilityTier.Caution => "orange",
            EmailDeliverabilityTier.DoNotSend => "red",
            _ => "secondary"
        };

    /// <summary>
    /// Convenience for detail screens: one pass to set label + color key + tier.
    /// </summary>
    public static void ApplyDisplayFields(
        string? rawStatus,
        out string? label,
        out string colorKey,
        out EmailDeliverabilityTier tier)
    {
        var kind = TryParse(rawStatus);
        tier = GetTier(kind);
        colorKey = GetColorKey(tier);
        // Unlike GetDisplayLabel(string), this returns a null label, not an empty string, when the
        // raw status is missing. Unparsed non-empty text still gets the formatted raw label.
        label = kind is null
            ? (string.IsNullOrWhiteSpace(rawStatus) ? null : GetDisplayLabel(rawStatus))
            : GetDisplayLabel(kind.Value);
    }
}
