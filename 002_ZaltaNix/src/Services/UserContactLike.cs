using ZaltaNix.Helpers;

namespace ZaltaNix.Services;

/// <summary>Value rules behind the contact filter SQL in <see cref="UserContactSearchQuery"/>.</summary>
internal static class UserContactLike
{
    /// <summary>
    /// "%text%" for a LIKE ... ESCAPE '\' clause, with \, % and _ escaped so they match literally;
    /// null for blank input.
    /// </summary>
    public static string? ContainsPattern(string? raw)
    {
        var trimmed = raw?.Trim();
        if (string.IsNullOrEmpty(trimmed))
            return null;

        var escaped = trimmed
            .Replace("\\", "\\\\")
            .Replace("%", "\\%")
            .Replace("_", "\\_");
        return "%" + escaped + "%";
    }

    /// <summary>
    /// A whole address (something@domain.tld, no spaces) is compared for equality; anything less
    /// is a contains match.
    /// </summary>
    public static bool IsExactEmail(string value)
    {
        if (string.IsNullOrEmpty(value) || value.Any(char.IsWhiteSpace))
            return false;
        var at = value.IndexOf('@');
        if (at <= 0 || at != value.LastIndexOf('@'))
            return false;
        var domain = value[(at + 1)..];
        var dot = domain.LastIndexOf('.');
        return dot > 0 && dot < domain.Length - 1;
    }

    /// <summary>A US National Provider Identifier is exactly ten digits.</summary>
    public static bool IsExactNpi(string value) =>
        value.Length == 10 && value.All(char.IsAsciiDigit);

    /// <summary>
    /// The status text the server stores in email_deliverability_status for each kind (the
    /// primary spelling <see cref="EmailDeliverabilityStatus.TryParse"/> reads back).
    /// </summary>
    public static string DeliverabilityApiValue(EmailDeliverabilityKind kind) => kind switch
    {
        EmailDeliverabilityKind.Tbd => "tbd",
        EmailDeliverabilityKind.Valid => "valid",
        EmailDeliverabilityKind.Overridden => "overridden",
        EmailDeliverabilityKind.Invalid => "invalid",
        EmailDeliverabilityKind.Disposable => "disposable",
        EmailDeliverabilityKind.Catchall => "catchall",
        EmailDeliverabilityKind.Accepted => "accepted",
        EmailDeliverabilityKind.RejectedAtSend => "rejected",
        _ => "unknown",
    };
}
