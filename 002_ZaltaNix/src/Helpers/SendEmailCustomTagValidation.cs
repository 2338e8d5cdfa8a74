using System.Globalization;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Helpers;

/// <summary>
/// Rules for a template's custom tags in Send Email compose: which required fields are still
/// blank, and the date/time text the API takes for date and time tags.
/// </summary>
public static class SendEmailCustomTagValidation
{
    private const string ApiDateFormat = "yyyy-MM-dd";
    private const string ApiTimeFormat = "HH:mm:ss";

    /// <summary>
    /// Names of the required tags the user fills in (CRM query tags are filled by the server) whose
    /// value is missing or blank, in the tags' position order.
    /// </summary>
    public static IReadOnlyList<string> MissingRequiredTagNames(
        IReadOnlyList<ShareTemplateCustomTagResponse> tags,
        IReadOnlyDictionary<int, string> values) =>
        tags.Where(t => t.IsRequired && t.IsNativePersonalizeField)
            .OrderBy(t => t.Position)
            .Where(t => !values.TryGetValue(t.Id, out var value) || string.IsNullOrWhiteSpace(value))
            .Select(t => t.Name)
            .ToList();

    public static bool AreRequiredTagsFilled(
        IReadOnlyList<ShareTemplateCustomTagResponse> tags,
        IReadOnlyDictionary<int, string> values) =>
        MissingRequiredTagNames(tags, values).Count == 0;

    /// <summary>The date of a stored yyyy-MM-dd value; null when blank or not such a date.</summary>
    public static DateTime? ParseApiDate(string? value) =>
        DateTime.TryParseExact(value?.Trim(), ApiDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? date
            : null;

    /// <summary>Today at the stored HH:mm:ss (or HH:mm) time; null when blank or not such a time.</summary>
    public static DateTime? ParseApiTime(string? value) =>
        DateTime.TryParseExact(value?.Trim(), [ApiTimeFormat, "HH:mm"], CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out var time)
            ? DateTime.Today.Add(time.TimeOfDay)
            : null;

    public static string FormatDateForApi(DateTime date) =>
        date.ToString(ApiDateFormat, CultureInfo.InvariantCulture);

    public static string FormatTimeForApi(DateTime time) =>
        time.ToString(ApiTimeFormat, CultureInfo.InvariantCulture);
}
