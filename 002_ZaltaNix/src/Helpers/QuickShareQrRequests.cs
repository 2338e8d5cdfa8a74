using System.Globalization;
using ZaltaNix.Models.Requests;

namespace ZaltaNix.Helpers;

/// <summary>
/// Pure request/value builders for QuickShareQrWindow — no HTTP, clock, or WPF, so
/// they are directly testable. The window presenter composes these with ApiClient.
/// </summary>
public static class QuickShareQrRequests
{
    /// <summary>The `limit` sent with both search flavours (Mac parity: limit=50).</summary>
    public const int SearchLimit = 50;

    /// <summary>The free-text user-contact search. Query is trimmed (Mac parity); blank
    /// is rejected.</summary>
    public static UserContactSearchRequest ForQuery(string query)
    {
        // Null is treated like blank, so ForQuery(null) and ForQuery("   ") both throw; " acme "
        // is sent as "acme".
        var trimmed = (query ?? string.Empty).Trim();
        if (trimmed.Length == 0)
            throw new ArgumentException("Search query is required.", nameof(query));

        return new UserContactSearchRequest { Query = trimmed, Limit = SearchLimit };
    }

    /// <summary>The CRM-object search (contact/lead/company). Object + id are trimmed;
    /// the id is opaque, so it is passed through as-is, never parsed. Blank object or id
    /// is rejected.</summary>
    public static UserContactSearchRequest ForCrm(string crmObject, string crmObjectId)
    {
        // Both parts are trimmed before the blank check, so a whitespace-only id counts as missing
        // rather than being sent.
        var objectType = (crmObject ?? string.Empty).Trim();
        var objectId = (crmObjectId ?? string.Empty).Trim();
        if (objectType.Length == 0)
            throw new ArgumentException("CRM object is required.", nameof(crmObject));
        if (objectId.Length == 0)
            throw new ArgumentException("CRM object id is required.", nameof(crmObjectId));

        // Query stays unset here; this request carries only the CRM pair and the shared limit.
        return new UserContactSearchRequest { CrmObject = objectType, CrmObjectId = objectId, Limit = SearchLimit };
    }

    /// <summary>The POST /api/v1/shared/links request. UserContactId non-null so the
    /// social card can personalise.</summary>
    public static SharedLinkRequest CreateLink(int presentationId, int userContactId)
    {
        // Zero and negative ids are rejected; only positive ids reach the request.
        if (presentationId <= 0)
            throw new ArgumentOutOfRangeException(nameof(presentationId));
        if (userContactId <= 0)
            throw new ArgumentOutOfRangeException(nameof(userContactId));

        // Type and Source are fixed literals; every link built here is a plain "Link" from "app".
        return new SharedLinkRequest
        {
            PresentationId = presentationId,
            UserContactId = userContactId,
            Type = "Link",
            Source = "app"
        };
    }

    /// <summary>Header over the selected customers.</summary>
    public static string SelectedCustomersHeader(int count)
        => count == 1 ? "1 selected customer" : $"{count} selected customers";

    /// <summary>Header over the live search results (Mac parity).</summary>
    public static string ResultsHeader(int count)
        => $"Results ({count.ToString(CultureInfo.CurrentCulture)})";
}
