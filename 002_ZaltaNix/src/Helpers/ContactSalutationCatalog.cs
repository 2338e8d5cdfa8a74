using System.Text.Json;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <summary>
/// Parses the salutations API payload (locale → ordered salutation names): a JSON object mapping
/// each locale to an array of strings. Blank or duplicate values are dropped within a locale; a
/// non-object payload, a non-array locale value, a non-string array element or a blank locale key
/// is malformed and fails the read.
/// </summary>
public static class ContactSalutationCatalog
{
    public static IReadOnlyList<ContactSalutationEntity> Parse(string json)
    {
        // The document is disposed here, so the element overload must not hand out JsonElements
        // that outlive this call.
        using var document = JsonDocument.Parse(json);
        return Parse(document.RootElement);
    }

    /// <summary>
    /// Parses an already-materialised JsonElement, so callers that have already extracted the
    /// salutations JSON from a larger envelope can avoid re-serialising the element just to re-parse it.
    /// </summary>
    public static IReadOnlyList<ContactSalutationEntity> Parse(JsonElement root)
    {
        if (root.ValueKind != JsonValueKind.Object)
        {
            throw new ContactSalutationParseException(
                "Contact salutations response was not an object of string arrays");
        }

        var rows = new List<ContactSalutationEntity>();
        // A locale key repeated in the payload is read again, and its rows are added alongside the
        // earlier ones.
        foreach (var property in root.EnumerateObject())
        {
            // Locale keys are trimmed but keep their casing; the menu compares them
            // case-insensitively.
            var locale = property.Name.Trim();
            if (locale.Length == 0 || property.Value.ValueKind != JsonValueKind.Array)
            {
                throw new ContactSalutationParseException(
                    "Contact salutations response was not an object of string arrays");
            }

            var seen = new HashSet<string>(StringComparer.Ordinal);
            var position = 0;
            foreach (var element in property.Value.EnumerateArray())
            {
                if (element.ValueKind != JsonValueKind.String)
                {
                    throw new ContactSalutationParseException(
                        "Contact salutations response was not an object of string arrays");
                }
                // Duplicate detection is ordinal and runs after trimming, so " Mr" and "Mr"
                // collide while "mr" and "Mr" do not.
                var value = element.GetString()?.Trim() ?? "";
                if (value.Length > 0 && seen.Add(value))
                {
                    rows.Add(new ContactSalutationEntity { Locale = locale, Value = value, Position = position });
                }
                // Position advances for dropped blanks and duplicates too, so it records the index
                // in the source array and can have gaps, e.g. ["Mr", "", "Ms"] gives positions 0
                // and 2.
                position++;
            }
        }
        return rows;
    }
}

public sealed class ContactSalutationParseException : Exception
{
    public ContactSalutationParseException(string message) : base(message)
    {
    }
}
