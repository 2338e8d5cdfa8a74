using System.Text.Json;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Models.EmailCompose;

/// <summary>
/// Result of previewing a merge of one or more contact lists before sending an email compose.
/// </summary>
public sealed class SendEmailListMergePreview
{
    /// <summary>List ids the preview was fetched for.</summary>
    public IReadOnlyList<int> ListIds { get; }

    /// <summary>Unique recipient count (what the Send button will fan out to).</summary>
    public int UniqueCount { get; }

    /// <summary>
    /// Unique recipient contacts, mapped to <see cref="SendEmailComposePreviewRecipient"/> so the
    /// existing compose UI (chips, review grid, edit dialog) can render them.
    /// </summary>
    public IReadOnlyList<SendEmailComposePreviewRecipient> Contacts { get; }

    public SendEmailListMergePreview(
        IReadOnlyList<int> listIds,
        int uniqueCount,
        IReadOnlyList<SendEmailComposePreviewRecipient> contacts)
    {
        // A null list is replaced by an empty one so callers never need a null check.
        ListIds = listIds ?? Array.Empty<int>();
        UniqueCount = uniqueCount;
        Contacts = contacts ?? Array.Empty<SendEmailComposePreviewRecipient>();
    }

    public static SendEmailListMergePreview FromResponse(
        EmailListMergePreviewResponse response,
        IReadOnlyList<int> requestedListIds)
    {
        ArgumentNullException.ThrowIfNull(response);
        ArgumentNullException.ThrowIfNull(requestedListIds);

        return new SendEmailListMergePreview(
            listIds: requestedListIds,
            uniqueCount: response.UniqueCount,
            contacts: ParseContacts(response.Contacts));
    }

    /// <summary>
    /// Rows that are not objects, lack a numeric id, or have id 0 are skipped. Display name falls
    /// back from "first last" to email to "Contact #id"; for example, a contact with no first name,
    /// last name "Lee" and id 7 shows as "Lee".
    /// </summary>
    internal static IReadOnlyList<SendEmailComposePreviewRecipient> ParseContacts(JsonElement contacts)
    {
        // Anything other than a JSON array yields an empty preview.
        if (contacts.ValueKind != JsonValueKind.Array)
            return Array.Empty<SendEmailComposePreviewRecipient>();

        // Capacity is only an upper bound, because skipped rows leave the list shorter than the
        // array.
        var list = new List<SendEmailComposePreviewRecipient>(contacts.GetArrayLength());
        foreach (var row in contacts.EnumerateArray())
        {
            if (row.ValueKind != JsonValueKind.Object)
                continue;
            if (!row.TryGetProperty("id", out var idEl) || idEl.ValueKind != JsonValueKind.Number)
                continue;
            // GetInt32 throws when a numeric id is fractional or outside the Int32 range.
            var contactId = idEl.GetInt32();
            if (contactId == 0) continue;

            var email = ReadString(row, "email");
            var first = ReadString(row, "first_name") ?? string.Empty;
            var last = ReadString(row, "last_name") ?? string.Empty;
            // Trim removes the joining space when either name part is missing, so two empty parts
            // yield "" and the next fallback is used.
            var fullName = $"{first} {last}".Trim();
            var display = !string.IsNullOrEmpty(fullName)
                ? fullName
                : !string.IsNullOrEmpty(email)
                    ? email!
                    : $"Contact #{contactId}";

            list.Add(new SendEmailComposePreviewRecipient(
                userContactId: contactId,
                label: display,
                email: email));
        }

        return list;
    }

    private static string? ReadString(JsonElement row, string name)
    {
        if (!row.TryGetProperty(name, out var el)) return null;
        // A present but non-string value, such as null or a number, is read as absent.
        return el.ValueKind == JsonValueKind.String ? el.GetString() : null;
    }
}
