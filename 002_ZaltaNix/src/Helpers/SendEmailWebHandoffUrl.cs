/*
 * Builds the web path that a native Send Email handoff opens, and recognises a campaign-sent URL.
 * RedirectPath always carries template_id and then adds at most one target: a contact, else a
 * list, else a presentation. Each draft value takes precedence over its prefill value.
 * IsCampaignSentUrl accepts absolute or relative URLs and requires the campaigns prefix followed
 * only by ASCII digits.
 */
using System.Text;
using ZaltaNix.Models.EmailCompose;

namespace ZaltaNix.Helpers;

/// <summary>
/// Builds the web redirect path for native-to-web Send Email handoff URLs.
/// </summary>
public static class SendEmailWebHandoffUrl
{
    public static string RedirectPath(
        int templateId,
        SendEmailComposeDraft draft,
        SendEmailComposePrefill prefill)
    {
        ArgumentNullException.ThrowIfNull(draft);
        ArgumentNullException.ThrowIfNull(prefill);

        var sb = new StringBuilder($"/v2/mobile/email/send?template_id={templateId}");

        // A contact comes from the first draft recipient, else from the prefill. Returning early
        // means no list or presentation is added; for example, template 12 with contact 5 gives
        // "/v2/mobile/email/send?template_id=12&contact_id=5".
        if ((draft.Recipients.FirstOrDefault()?.Id ?? prefill.ContactId) is { } contactId)
        {
            sb.Append($"&contact_id={contactId}");
            return sb.ToString();
        }

        if ((draft.EmailListId ?? prefill.ListId) is { } listId)
        {
            sb.Append($"&list_id={listId}");
            return sb.ToString();
        }

        // Only the first selected presentation id is sent.
        if (draft.PresentationIds.Count > 0)
        {
            sb.Append($"&presentation_id={draft.PresentationIds[0]}");
        }
        else if (prefill.PresentationId is { } presentationId)
        {
            sb.Append($"&presentation_id={presentationId}");
        }

        return sb.ToString();
    }

    public static bool IsCampaignSentUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return false;
        }

        // The second TryCreate accepts relative strings such as "/v2/mobile/campaigns/42".
        if (!Uri.TryCreate(url, UriKind.Absolute, out var absolute) &&
            !Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out absolute))
        {
            return false;
        }

        // For relative input the raw string is the path, so "/v2/mobile/campaigns/42?x=1" leaves a
        // tail of "42?x=1", which fails the digit check.
        var path = absolute.IsAbsoluteUri ? absolute.AbsolutePath : url;
        // Trimming one trailing slash lets "/v2/mobile/campaigns/42/" match. The length check
        // keeps a lone "/" unchanged.
        if (path.Length > 1 && path.EndsWith('/'))
        {
            path = path[..^1];
        }

        if (!path.StartsWith("/v2/mobile/campaigns/", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var tail = path["/v2/mobile/campaigns/".Length..];
        // The prefix match is case-insensitive, and an empty tail such as in
        // "/v2/mobile/campaigns/" is rejected.
        return tail.Length > 0 && tail.All(char.IsAsciiDigit);
    }
}
