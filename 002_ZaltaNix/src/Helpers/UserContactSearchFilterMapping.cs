using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using ZaltaNix.Models;

namespace ZaltaNix.Helpers;

/// <summary>
/// Maps a saved contact filter's <c>filter_data</c> JSON object to and from the search criteria. Keys are
/// snake_case like the rest of the API (a text field's key is its chip label, e.g. "External ID" is
/// <c>external_id</c>); keys this app doesn't know are kept when a filter is saved again.
/// </summary>
public static class UserContactSearchFilterMapping
{
    private const string GreetingTypeKey = "greeting_type";
    private const string SalutationKey = "salutation";
    private const string LastContactedStartKey = "last_contacted_start";
    private const string LastContactedEndKey = "last_contacted_end";
    private const string EmailDeliverabilityKey = "email_deliverability";

    private static string KeyOf(UserContactTextField field)
        => field.ChipPrefix.ToLowerInvariant().Replace(' ', '_');

    /// <summary>The criteria a stored filter holds; text that isn't a JSON object gives empty criteria.</summary>
    public static UserContactSearchCriteria CriteriaFrom(string? filterData)
    {
        var criteria = new UserContactSearchCriteria();
        if (ParseObject(filterData) is not { } data)
            return criteria;

        foreach (var field in UserContactTextField.All)
            field.Set(criteria, ReadString(data, KeyOf(field)) ?? string.Empty);
        criteria.GreetingType = ReadString(data, GreetingTypeKey);
        criteria.Salutation = ReadString(data, SalutationKey);
        criteria.LastContactedStart = ReadDate(data, LastContactedStartKey);
        criteria.LastContactedEnd = ReadDate(data, LastContactedEndKey);
        var deliverability = ReadString(data, EmailDeliverabilityKey);
        criteria.EmailDeliverability = EmailDeliverabilityStatus.TryParse(deliverability)
            ?? (Enum.TryParse<EmailDeliverabilityKind>(deliverability, true, out var kind) ? kind : null);
        return criteria.Normalized();
    }

    /// <summary>True when both criteria filter on the same values, ignoring surrounding blanks.</summary>
    public static bool SameFields(UserContactSearchCriteria a, UserContactSearchCriteria b)
    {
        var x = a.Normalized();
        var y = b.Normalized();
        return UserContactTextField.All.All(f => string.Equals(f.Get(x), f.Get(y), StringComparison.OrdinalIgnoreCase))
            && string.Equals(x.GreetingType, y.GreetingType, StringComparison.OrdinalIgnoreCase)
            && string.Equals(x.Salutation, y.Salutation, StringComparison.OrdinalIgnoreCase)
            && x.LastContactedStart?.Date == y.LastContactedStart?.Date
            && x.LastContactedEnd?.Date == y.LastContactedEnd?.Date
            && x.EmailDeliverability == y.EmailDeliverability;
    }

    /// <summary>
    /// The <c>filter_data</c> to send for <paramref name="draft"/>: set fields are written, blank ones
    /// removed, and every other key of <paramref name="existingFilterData"/> kept.
    /// </summary>
    public static JsonElement MergeElement(UserContactSearchCriteria draft, string? existingFilterData)
    {
        var data = ParseObject(existingFilterData) ?? new JsonObject();
        var c = draft.Normalized();
        foreach (var field in UserContactTextField.All)
            Put(data, KeyOf(field), field.Get(c));
        Put(data, GreetingTypeKey, c.GreetingType);
        Put(data, SalutationKey, c.Salutation);
        Put(data, LastContactedStartKey, c.LastContactedStart?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        Put(data, LastContactedEndKey, c.LastContactedEnd?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        Put(data, EmailDeliverabilityKey, c.EmailDeliverability?.ToString().ToLowerInvariant());
        return JsonSerializer.SerializeToElement(data);
    }

    /// <summary>The stored text of a server <c>filter_data</c>: an object as JSON, a JSON string as its text, else "{}".</summary>
    public static string FilterDataText(JsonElement filterData) => filterData.ValueKind switch
    {
        JsonValueKind.Object => filterData.GetRawText(),
        JsonValueKind.String when ParseObject(filterData.GetString()) is { } data => data.ToJsonString(),
        _ => "{}",
    };

    private static JsonObject? ParseObject(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;
        try
        {
            return JsonNode.Parse(json) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static void Put(JsonObject data, string key, string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            data.Remove(key);
        else
            data[key] = value;
    }

    private static string? ReadString(JsonObject data, string key)
        => data[key] is JsonValue value && value.TryGetValue<string>(out var text) && !string.IsNullOrWhiteSpace(text)
            ? text
            : null;

    private static DateTime? ReadDate(JsonObject data, string key)
        => DateTime.TryParse(ReadString(data, key), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? date.Date
            : null;
}
