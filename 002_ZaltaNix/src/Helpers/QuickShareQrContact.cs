/*
 * Projects API responses and stored contact entities into one display shape for Quick Share. Blank
 * names become "Unknown", blank email or company becomes null, and all other values are trimmed.
 */
namespace ZaltaNix.Helpers;

using ZaltaNix.Data.Entities;
using ZaltaNix.Models.Responses;

/// <summary>QR recipient projection (full name + primary email).</summary>
public sealed class QuickShareQrContact
{
    public int Id { get; init; }

    /// <summary>
    /// The "Unknown" default matches the fallback in DisplayName. QuickShareQrRecentSearches.Add
    /// compares against this exact text to leave it out of stored names.
    /// </summary>
    public string Name { get; init; } = "Unknown";

    public string? Email { get; init; }

    public string? CompanyName { get; init; }

    public static QuickShareQrContact FromResponse(UserContactResponse response)
    {
        ArgumentNullException.ThrowIfNull(response);
        return new QuickShareQrContact
        {
            Id = response.Id,
            Name = DisplayName(response.Name),
            Email = BlankToNull(response.Email),
            CompanyName = BlankToNull(response.CompanyName),
        };
    }

    public static QuickShareQrContact FromEntity(UserContactEntity entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        return new QuickShareQrContact
        {
            Id = entity.Id,
            Name = DisplayName(entity.Name),
            Email = BlankToNull(entity.Email),
            CompanyName = BlankToNull(entity.CompanyName),
        };
    }

    public static List<QuickShareQrContact> MapResponses(IReadOnlyList<UserContactResponse>? responses)
    {
        // Null or empty input gives a new empty list, never null.
        if (responses is not { Count: > 0 })
            return new List<QuickShareQrContact>();

        var mapped = new List<QuickShareQrContact>(responses.Count);
        foreach (var response in responses)
        {
            // Null entries and non-positive Ids are skipped, so the result can be shorter than the
            // input.
            if (response is null || response.Id <= 0)
                continue;
            mapped.Add(FromResponse(response));
        }

        return mapped;
    }

    public static string DisplayName(string? name) =>
        string.IsNullOrWhiteSpace(name) ? "Unknown" : name.Trim();

    /// <summary>
    /// Whitespace-only values become null; all others are trimmed.
    /// </summary>
    private static string? BlankToNull(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
