/*
 * Turns customer entities into trimmed rows for the Quick Share Link customer list, keeping only
 * complete entries.
 */
namespace ZaltaNix.Helpers;

using ZaltaNix.Data.Entities;

/// <summary>Customer row for Quick Share Link filter / recipients.</summary>
public sealed class QuickShareQrCustomer
{
    public string Name { get; init; } = string.Empty;

    public string Object { get; init; } = string.Empty;

    public string ObjectId { get; init; } = string.Empty;

    public string? Subtitle { get; init; }

    public static List<QuickShareQrCustomer> FromCurrent(IReadOnlyList<CustomerEntity>? customers)
    {
        // Null or empty input gives a new empty list, never null.
        if (customers is not { Count: > 0 })
            return new List<QuickShareQrCustomer>();

        var mapped = new List<QuickShareQrCustomer>(customers.Count);
        foreach (var customer in customers)
        {
            if (customer is null)
                continue;

            var obj = customer.Object?.Trim();
            var objectId = customer.ObjectId?.Trim();
            var name = customer.Name?.Trim();
            // A customer missing any of Object, ObjectId or Name after trimming is skipped, so
            // whitespace-only values count as missing.
            if (string.IsNullOrEmpty(obj) || string.IsNullOrEmpty(objectId) || string.IsNullOrEmpty(name))
                continue;

            // DisplayType becomes the subtitle, or null when it is blank after trimming.
            var displayType = customer.DisplayType?.Trim();
            mapped.Add(new QuickShareQrCustomer
            {
                Name = name,
                Object = obj,
                ObjectId = objectId,
                Subtitle = string.IsNullOrEmpty(displayType) ? null : displayType,
            });
        }

        return mapped;
    }
}
