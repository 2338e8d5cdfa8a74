/*
 * Extracts up to four positive integer ids from the query part of a path: contact, list,
 * presentation and template. It returns them as a prefill, or the shared Blank value when none is
 * usable. Keys match case-insensitively, and a later duplicate key overwrites an earlier one.
 */
using ZaltaNix.Models.EmailCompose;

namespace ZaltaNix.Helpers;

/// <summary>Parses terminal donor paths like <c>compose-email?&lt;query&gt;</c> into typed prefill (no truncation of id spaces).</summary>
public static class SendEmailComposePrefillParser
{
    public static SendEmailComposePrefill ParseFromRedirectPath(string? redirectPath)
    {
        if (string.IsNullOrWhiteSpace(redirectPath))
        {
            return SendEmailComposePrefill.Blank;
        }

        var q = redirectPath.IndexOf('?');
        // A trailing '?' with nothing after it, as in "compose-email?", counts as no query.
        if (q < 0 || q >= redirectPath.Length - 1)
        {
            return SendEmailComposePrefill.Blank;
        }

        var query = redirectPath[(q + 1)..];
        int? contactId = null,
             listId = null,
             presentationId = null,
             templateId = null;

        const StringSplitOptions split = StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries;
        foreach (var part in query.Split('&', split))
        {
            var eq = part.IndexOf('=');
            // Skips segments that have no '=' or an empty key, such as "flag" or "=5".
            if (eq <= 0)
            {
                continue;
            }

            var key = Uri.UnescapeDataString(part[..eq]);
            var valueRaw = Uri.UnescapeDataString(part[(eq + 1)..]);
            // Zero, negative, non-numeric and out-of-range values are ignored, so "contact_id=0"
            // leaves the contact unset.
            if (!int.TryParse(valueRaw, out var id) || id <= 0)
            {
                continue;
            }

            if (key.Equals("contact_id", StringComparison.OrdinalIgnoreCase))
            {
                contactId = id;
            }
            else if (key.Equals("list_id", StringComparison.OrdinalIgnoreCase))
            {
                listId = id;
            }
            else if (key.Equals("presentation_id", StringComparison.OrdinalIgnoreCase))
            {
                presentationId = id;
            }
            else if (key.Equals("template_id", StringComparison.OrdinalIgnoreCase))
            {
                templateId = id;
            }
        }

        // A query holding only unknown or invalid pairs, such as "foo=1", ends up the same as an
        // empty path.
        if (contactId == null && listId == null && presentationId == null && templateId == null)
        {
            return SendEmailComposePrefill.Blank;
        }

        return new SendEmailComposePrefill
        {
            ContactId = contactId,
            ListId = listId,
            PresentationId = presentationId,
            TemplateId = templateId,
        };
    }
}
