/*
 * Keeps a newest-first list of up to five contact searches for Quick Share, stored as JSON under
 * StorageKey, which ClearAsync removes from the settings service. Load parses and orders the saved
 * JSON, Add builds a new list with the latest contact in front, and Serialize turns a list back
 * into JSON. Both Load and Serialize use the ZaltaNixJsonContext type info.
 */
namespace ZaltaNix.Helpers;

using System.Text.Json;
using System.Text.Json.Serialization;
using ZaltaNix.Contracts;
using ZaltaNix.Serialization;

/// <summary>Recent search tied to a contact.</summary>
public sealed class QuickShareQrRecentSearch
{
    public int Id { get; init; }

    public string Query { get; init; } = string.Empty;

    public string? ContactName { get; init; }

    public string? ContactEmail { get; init; }

    public DateTimeOffset Timestamp { get; init; }

    /// <summary>
    /// The shown text prefers the trimmed contact name, then the trimmed email, then the raw query.
    /// </summary>
    [JsonIgnore]
    public string DisplayText =>
        FirstText(ContactName, ContactEmail, Query);

    [JsonIgnore]
    public string? Subtitle
    {
        get
        {
            // When the name is blank, DisplayText already shows the email, so the subtitle is null
            // and the email does not appear twice.
            if (string.IsNullOrWhiteSpace(ContactName))
                return null;

            return BlankToNull(ContactEmail);
        }
    }

    private static string FirstText(string? name, string? email, string? query)
    {
        if (!string.IsNullOrWhiteSpace(name))
            return name.Trim();
        if (!string.IsNullOrWhiteSpace(email))
            return email.Trim();
        return query ?? string.Empty;
    }

    private static string? BlankToNull(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}

public static class QuickShareQrRecentSearches
{
    public const string StorageKey = "QuickShareRecentSearches";
    public const int MaxCount = 5;

    public static IReadOnlyList<QuickShareQrRecentSearch> Load(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return Array.Empty<QuickShareQrRecentSearch>();

        try
        {
            var items = JsonSerializer.Deserialize(
                json,
                ZaltaNixJsonContext.Default.ListQuickShareQrRecentSearch);

            if (items is null || items.Count == 0)
                return Array.Empty<QuickShareQrRecentSearch>();

            // Entries are sorted newest first by Timestamp before trimming to MaxCount, so the
            // stored order does not matter.
            items.Sort(static (left, right) => right.Timestamp.CompareTo(left.Timestamp));
            if (items.Count > MaxCount)
                items.RemoveRange(MaxCount, items.Count - MaxCount);

            return items;
        }
        catch (JsonException)
        {
            // Malformed JSON gives an empty list rather than an error.
            return Array.Empty<QuickShareQrRecentSearch>();
        }
    }

    public static List<QuickShareQrRecentSearch> Add(
        IReadOnlyList<QuickShareQrRecentSearch>? existing,
        QuickShareQrContact contact,
        string? query,
        DateTimeOffset timestamp)
    {
        ArgumentNullException.ThrowIfNull(contact);

        // Example: existing [A,B,C,D,E] plus contact B gives [B,A,C,D,E]; plus new contact F gives
        // [F,A,B,C,D]. Existing entries keep their order and are not re-sorted.
        var next = new List<QuickShareQrRecentSearch>(MaxCount)
        {
            new()
            {
                // A name equal to the "Unknown" placeholder is stored as null, so DisplayText
                // falls back to the email or the query.
                Id = contact.Id,
                Query = query ?? string.Empty,
                ContactName = contact.Name == "Unknown" ? null : contact.Name,
                ContactEmail = contact.Email,
                Timestamp = timestamp,
            },
        };

        if (existing is null)
            return next;

        foreach (var entry in existing)
        {
            if (entry.Id == contact.Id)
                continue;
            next.Add(entry);
            if (next.Count == MaxCount)
                break;
        }

        return next;
    }

    public static string Serialize(IReadOnlyList<QuickShareQrRecentSearch> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        // Other list types are copied into a List, because the generated type info is for
        // List<QuickShareQrRecentSearch>.
        return JsonSerializer.Serialize(
            items as List<QuickShareQrRecentSearch> ?? new List<QuickShareQrRecentSearch>(items),
            ZaltaNixJsonContext.Default.ListQuickShareQrRecentSearch);
    }

    public static Task ClearAsync(ISettingsService settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        return settings.RemoveAsync(StorageKey);
    }
}
