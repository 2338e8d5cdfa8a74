/*
 * Validates form fields: Is* methods return a bool, and Validate* methods return null on success
 * or an English error message. Email is required, but phone, URL and NPI count as valid when
 * blank. Values are trimmed before matching.
 */
using System.Text.RegularExpressions;

namespace ZaltaNix.Helpers;

public static partial class ValidationHelper
{
    [GeneratedRegex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex EmailRegex();

    /// <summary>
    /// Allows an optional leading + followed by 7 to 20 digits, spaces, dashes, parentheses or
    /// dots. For example, "(555) 123-4567" is 14 such characters and passes.
    /// </summary>
    [GeneratedRegex(@"^[\+]?[\d\s\-\(\)\.]{7,20}$", RegexOptions.CultureInvariant)]
    private static partial Regex PhoneRegex();

    [GeneratedRegex(@"^https?://[^\s/$.?#].[^\s]*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex UrlRegex();

    /// <summary>
    /// Exactly ten digits with no separators.
    /// </summary>
    [GeneratedRegex(@"^\d{10}$", RegexOptions.CultureInvariant)]
    private static partial Regex NpiRegex();

    public static bool IsValidEmail(string? value) =>
        !string.IsNullOrWhiteSpace(value) && EmailRegex().IsMatch(value.Trim());

    public static bool IsValidPhone(string? value) =>
        string.IsNullOrWhiteSpace(value) || PhoneRegex().IsMatch(value.Trim());

    public static bool IsValidUrl(string? value) =>
        string.IsNullOrWhiteSpace(value) || UrlRegex().IsMatch(value.Trim());

    public static bool IsValidNpi(string? value) =>
        string.IsNullOrWhiteSpace(value) || NpiRegex().IsMatch(value.Trim());

    public static string? ValidateEmail(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "Email is required";
        return IsValidEmail(value) ? null : "Enter a valid email address";
    }

    public static string? ValidatePhone(string? value) =>
        IsValidPhone(value) ? null : "Enter a valid phone number";

    public static string? ValidateUrl(string? value) =>
        IsValidUrl(value) ? null : "Enter a valid URL starting with http:// or https://";

    public static string? ValidateNpi(string? value) =>
        IsValidNpi(value) ? null : "NPI must be exactly 10 digits";

    /// <summary>
    /// True when any one of the three values is non-blank.
    /// </summary>
    public static bool HasMinimumIdentity(string? firstName, string? lastName, string? email) =>
        !string.IsNullOrWhiteSpace(firstName) ||
        !string.IsNullOrWhiteSpace(lastName) ||
        !string.IsNullOrWhiteSpace(email);
}
