/*
 * Maps database entities to anonymous objects that become JSON, and implements the handlers the
 * embedded presentation server calls for presentations, events, attendees and UI requests. Each
 * data handler opens its own short-lived context from _dbContextFactory and disposes it before
 * returning. The event and attendee list handlers first try a sync through TryOnlineAsync and then
 * read through EventDataService. Requests that act on the app are posted through RunOnUi to
 * Delegate. Handlers report failures in two ways: they throw ProviderException, or they return a
 * body built by PresentationWebJsonError.Respond.
 */
using System.Text.Json;
using GenHTTP.Api.Content;
using GenHTTP.Api.Protocol;
using GenHTTP.Modules.Files;
using GenHTTP.Modules.Functional;
using Microsoft.EntityFrameworkCore;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Services;

// Embedded HTTP server for Presentation mode. Exposes REST endpoints the
// presentation web app uses to read presentations, events, attendees and contacts.
public sealed partial class PresentationWebServer : IAsyncDisposable, IDisposable
{
    /// <summary>
    /// Members keep their C# property names, unlike the attendee and contact projections below,
    /// which spell out camelCase names. The CEmail* and LinkSharingEnabled members repeat the
    /// sharing flags under other names, and CanBeSharedViaSpace appears only as
    /// CEmailCanBeSharedViaSpace. Dates use the "o" round-trip format, and null optional dates stay
    /// null. Files is filled only when the query included it, which every caller in this file does.
    /// A null collection becomes an empty list. The Select is lazy, so it runs when the result is
    /// serialized.
    /// </summary>
    private static object ToJSON(PresentationEntity p) => new
    {
        p.Id,
        p.Name,
        p.Slug,
        p.Code,
        p.ExternalUrl,
        p.TeamId,
        p.Description,
        p.Type,
        p.MainPath,
        p.Status,
        p.Installed,
        p.ThumbnailUrl,
        p.ThumbnailHash,
        p.FilesHash,
        p.ShowInMainList,
        p.IsBookmarked,
        p.IsFeatured,
        p.IsInternalUseOnly,
        p.OpenInstructions,
        p.OpenInstructionsFrequency,
        p.CanBePrintedByUser,
        p.CanBeExported,
        p.CanBeSharedViaEmail,
        p.CanBeSharedViaLink,
        p.CanBeSharedViaText,
        CEmailCanBeSharedViaEmail = p.CanBeSharedViaEmail,
        CEmailCanBeSharedViaLink = p.CanBeSharedViaLink,
        CEmailCanBeSharedViaSpace = p.CanBeSharedViaSpace,
        CEmailCanBeSharedViaText = p.CanBeSharedViaText,
        p.CanBeShared,
        LinkSharingEnabled = p.CanBeSharedViaLink,
        p.BrandId,
        p.ShareTemplateId,
        p.Locale,
        p.IsPdfForm,
        p.IsCerosExperience,
        p.IsIspring,
        p.CanBeUsedInHaystack,
        p.HasTranscript,
        p.IsSlideDeck,
        p.CommentCount,
        p.SubscriberCount,
        p.Settings,
        p.OwnerId,
        ExpiresAt = p.ExpiresAt?.ToString("o"),
        MarkedAsNewUntil = p.MarkedAsNewUntil?.ToString("o"),
        CreatedAt = p.CreatedAt.ToString("o"),
        UpdatedAt = p.UpdatedAt.ToString("o"),
        ContentUpdatedAt = p.ContentUpdatedAt.ToString("o"),
        Files = (p.Files ?? Array.Empty<PresentationFileEntity>()).Select(ToJSONFile)
    };

    /// <summary>
    /// Projection for each file inside a presentation, called from the presentation projection.
    /// Both the local and remote hash are exposed, so the client can compare them itself.
    /// </summary>
    private static object ToJSONFile(PresentationFileEntity f) => new
    {
        f.Id,
        f.PresentationId,
        f.PresentationCode,
        f.Path,
        f.Url,
        f.Status,
        f.Installed,
        f.Size,
        f.MimeType,
        f.LocalHash,
        f.RemoteHash
    };

    /// <summary>
    /// Event projection with PascalCase member names like the presentation one. StartAt and EndAt
    /// are optional and serialize as null when unset.
    /// </summary>
    private static object ToJSON(EventEntity e) => new
    {
        e.Id,
        e.Name,
        e.Slug,
        e.TeamId,
        e.OwnerId,
        e.FormId,
        e.Provider,
        e.EventType,
        e.Status,
        e.Location,
        e.Timezone,
        StartAt = e.StartAt?.ToString("o"),
        EndAt = e.EndAt?.ToString("o"),
        CreatedAt = e.CreatedAt.ToString("o"),
        UpdatedAt = e.UpdatedAt.ToString("o"),
        e.CrmObjectType,
        e.CrmObjectId,
        e.ExternalId,
        e.CrmCampaignId
    };

    /// <summary>
    /// Null text fields become "" so the client always gets strings. PostalCode is sent twice, as
    /// postalCode and as zipcode. The id fields, mobilelockUrl and the timestamps are passed
    /// without coalescing, so they can still be null.
    /// </summary>
    private static object ToJSON(AttendeeEntity a) => new
    {
        id = a.Id,
        teamId = a.TeamId,
        eventId = a.EventId,
        userId = a.UserId,
        type = a.Type,
        salutation = a.Salutation ?? "",
        firstName = a.FirstName ?? "",
        lastName = a.LastName ?? "",
        name = a.Name ?? "",
        slug = a.Slug ?? "",
        degree = a.Degree ?? "",
        company = a.Company ?? "",
        title = a.Title ?? "",
        designation = a.Designation ?? "",
        specialty = a.Specialty ?? "",
        npi = a.Npi ?? "",
        industry = a.Industry ?? "",
        email = a.Email ?? "",
        phone = a.Phone ?? "",
        mobilePhone = a.MobilePhone ?? "",
        address = a.Address ?? "",
        street1 = a.Street1 ?? "",
        street2 = a.Street2 ?? "",
        city = a.City ?? "",
        state = a.State ?? "",
        postalCode = a.PostalCode ?? "",
        zipcode = a.PostalCode ?? "",
        country = a.Country ?? "",
        note = a.Note ?? "",
        status = a.Status ?? "",
        source = a.Source ?? "",
        crmObjectType = a.CrmObjectType ?? "",
        crmObjectId = a.CrmObjectId ?? "",
        crmObject = a.CrmObject ?? "",
        formResponseId = a.FormResponseId,
        cardId = a.CardId,
        badgeId = a.BadgeId,
        linkedinUrl = a.LinkedinUrl ?? "",
        mobilelockUrl = a.MobilelockUrl,
        userContactId = a.UserContactId,
        checkedInAt = a.CheckedInAt?.ToString("o"),
        checkedOutAt = a.CheckedOutAt?.ToString("o"),
        declinedAt = a.DeclinedAt?.ToString("o"),
        createdAt = a.CreatedAt.ToString("o"),
        updatedAt = a.UpdatedAt.ToString("o")
    };

    // Same attendee projection, with the resolved event name added.
    private static object ToJSON(AttendeeEntity a, string? eventName) => new
    {
        id = a.Id,
        teamId = a.TeamId,
        eventId = a.EventId,
        userId = a.UserId,
        type = a.Type,
        salutation = a.Salutation ?? "",
        firstName = a.FirstName ?? "",
        lastName = a.LastName ?? "",
        name = a.Name ?? "",
        slug = a.Slug ?? "",
        degree = a.Degree ?? "",
        company = a.Company ?? "",
        title = a.Title ?? "",
        designation = a.Designation ?? "",
        specialty = a.Specialty ?? "",
        npi = a.Npi ?? "",
        industry = a.Industry ?? "",
        email = a.Email ?? "",
        phone = a.Phone ?? "",
        mobilePhone = a.MobilePhone ?? "",
        address = a.Address ?? "",
        street1 = a.Street1 ?? "",
        street2 = a.Street2 ?? "",
        city = a.City ?? "",
        state = a.State ?? "",
        postalCode = a.PostalCode ?? "",
        zipcode = a.PostalCode ?? "",
        country = a.Country ?? "",
        note = a.Note ?? "",
        status = a.Status ?? "",
        source = a.Source ?? "",
        crmObjectType = a.CrmObjectType ?? "",
        crmObjectId = a.CrmObjectId ?? "",
        crmObject = a.CrmObject ?? "",
        formResponseId = a.FormResponseId,
        cardId = a.CardId,
        badgeId = a.BadgeId,
        linkedinUrl = a.LinkedinUrl ?? "",
        mobilelockUrl = a.MobilelockUrl,
        userContactId = a.UserContactId,
        checkedInAt = a.CheckedInAt?.ToString("o"),
        checkedOutAt = a.CheckedOutAt?.ToString("o"),
        declinedAt = a.DeclinedAt?.ToString("o"),
        createdAt = a.CreatedAt.ToString("o"),
        updatedAt = a.UpdatedAt.ToString("o"),
        eventName = eventName ?? ""
    };

    private static object ToJSON(CustomerEntity c) => new
    {
        id = c.ObjectId,
        objectId = c.ObjectId,
        @object = c.Object,
        isActive = c.IsActive,
        isPersonAccount = c.IsPersonAccount,
        salutation = c.Salutation,
        name = c.Name,
        slug = c.Slug,
        relatedObjectName = c.RelatedObjectName,
        relatedObjectId = c.RelatedObjectId,
        designation = c.Designation,
        specialty = c.Specialty,
        recordTypeName = c.RecordTypeName,
        recordTypeId = c.RecordTypeId,
        isCurrent = c.IsCurrent,
        lastUsedAt = c.LastUsedAt?.ToString("o"),
        updatedAt = c.UpdatedAt?.ToString("o"),
        isFake = c.IsFake
    };

    /// <summary>
    /// Only id, name, parentId, lft and rgt come from the entity. teamId, foldable and createdAt
    /// are always null, and ancestors is always an empty array.
    /// </summary>
    private static object ToJSON(FolderEntity f) => new
    {
        id = f.Id,
        name = f.Name,
        teamId = (int?)null,
        foldable = (int?)null,
        parentId = f.ParentId,
        lft = f.Lft,
        rgt = f.Rgt,
        createdAt = (object?)null,
        ancestors = Array.Empty<int>()
    };

    /// <summary>
    /// Most text fields fall back to "". uuid, status, source, greeting fields, suffix, initials,
    /// npi, crmProvider, crmObjectId and emailDeliverabilityStatus pass through unchanged, and
    /// createdAt is nullable here, unlike on attendees.
    /// </summary>
    private static object ToJSON(UserContactEntity c) => new
    {
        id = c.Id,
        teamId = c.TeamId,
        userId = c.UserId,
        uuid = c.Uuid,
        status = c.Status,
        source = c.Source,
        greetingType = c.GreetingType,
        greeting = c.Greeting,
        salutation = c.Salutation ?? "",
        suffix = c.Suffix,
        initials = c.Initials,
        firstName = c.FirstName ?? "",
        lastName = c.LastName ?? "",
        name = c.Name ?? "",
        slug = c.Slug ?? "",
        title = c.Title ?? "",
        designation = c.Designation ?? "",
        specialty = c.Specialty ?? "",
        industry = c.Industry ?? "",
        email = c.Email ?? "",
        phone = c.Phone ?? "",
        mobilePhone = c.MobilePhone ?? "",
        address = c.Address ?? "",
        address1 = c.Address1 ?? "",
        address2 = c.Address2 ?? "",
        locality = c.Locality ?? "",
        administrativeArea = c.AdministrativeArea ?? "",
        postalCode = c.PostalCode ?? "",
        country = c.Country ?? "",
        linkedinUrl = c.LinkedinUrl ?? "",
        externalId = c.ExternalId ?? "",
        contactType = c.ContactType ?? "",
        contactRole = c.ContactRole ?? "",
        territory = c.Territory ?? "",
        note = c.Note ?? "",
        companyName = c.CompanyName ?? "",
        npi = c.Npi,
        level = c.Level ?? "",
        tier = c.Tier ?? "",
        segment = c.Segment ?? "",
        leadSource = c.LeadSource ?? "",
        crmProvider = c.CrmProvider,
        crmObject = c.CrmObject ?? "",
        crmObjectId = c.CrmObjectId,
        emailDeliverabilityStatus = c.EmailDeliverabilityStatus,
        canBeDeleted = c.CanBeDeleted,
        lastContactedAt = c.LastContactedAt?.ToString("o"),
        createdAt = c.CreatedAt?.ToString("o"),
        updatedAt = c.UpdatedAt?.ToString("o")
    };

    /// <summary>
    /// Four result groups, each with an empty data array and total 0, in the
    /// contacts/accounts/users/events shape.
    /// </summary>
    private static object EmptySearchResults() => new
    {
        contacts = new { data = Array.Empty<object>(), total = 0 },
        accounts = new { data = Array.Empty<object>(), total = 0 },
        users = new { data = Array.Empty<object>(), total = 0 },
        events = new { data = Array.Empty<object>(), total = 0 }
    };

    /// <summary>
    /// Fires an open request on the UI thread and returns an empty object at once, without waiting
    /// for the UI to act.
    /// </summary>
    private ValueTask<object> OpenPresentationByQueryAsync(IRequest request)
    {
        var idStr = QueryParam(request, "id");
        var name = QueryParam(request, "name");
        // A parseable id wins over name. An unparseable id falls through to the name branch, so
        // ?id=12&name=Demo opens 12 and ?id=abc&name=Demo opens "Demo". With neither parameter
        // nothing happens. The lambdas capture idInt and name, and Delegate?. skips the call when
        // no delegate is set.
        if (idStr != null && int.TryParse(idStr, out var idInt))
            RunOnUi(() => Delegate?.ServerDidRequestOpenPresentation(idInt));
        else if (name != null)
            RunOnUi(() => Delegate?.ServerDidRequestOpenPresentationByName(name));
        return new ValueTask<object>(new { });
    }

    // Only honour the picker request if the team has enabled the
    // 'Open Presentation' button.
    private async ValueTask<object> OpenPresentationPickerAsync()
    {
        // Starts false, so with no team id configured the picker is never requested.
        var allowed = false;
        var teamId = App.GetService<ISettingsService>().TeamId;
        if (teamId is int tid)
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync();
            // Projects only the flag column without tracking. FirstOrDefaultAsync yields false
            // when no team row matches, which also blocks the request.
            allowed = await db.Teams
                .AsNoTracking()
                .Where(t => t.Id == tid)
                .Select(t => t.ShowOpenPresentationButton)
                .FirstOrDefaultAsync();
        }
        // The response is the same empty object whether or not the picker was requested.
        if (allowed) RunOnUi(() => Delegate?.ServerDidRequestOpenPresentationPicker());
        return new { };
    }

    private async ValueTask<object> GetEventsAsync()
    {
        // Attempts an online sync first, and the local read below runs after that attempt whatever
        // its outcome.
        var eventsSvc = App.GetService<EventDataService>();
        await TryOnlineAsync(() => eventsSvc.SyncEventsAsync());
        var events = await eventsSvc.GetEventsAsync(null);
        return events.Select(ToJSON).ToList();
    }

    /// <summary>
    /// Unlike most handlers here, errors are returned as a JSON error body through
    /// PresentationWebJsonError rather than thrown.
    /// </summary>
    private async ValueTask<object> GetEventByIdAsync(IRequest request, string id)
    {
        if (!int.TryParse(id, out var eid))
            return PresentationWebJsonError.Respond(request, ResponseStatus.BadRequest, "event_id must be a valid integer");
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // FindAsync looks up by primary key. The context is new, so this always queries the
        // database.
        var ev = await db.Events.FindAsync(eid);
        if (ev == null)
            return PresentationWebJsonError.Respond(request, ResponseStatus.NotFound, "event not found");
        return ToJSON(ev);
    }

    /// <summary>
    /// A non-numeric event id yields an empty array instead of an error.
    /// </summary>
    private async ValueTask<object> GetAttendeesAsync(string id)
    {
        if (!int.TryParse(id, out var eid))
            return Array.Empty<object>();
        var eventsSvc = App.GetService<EventDataService>();
        await TryOnlineAsync(() => eventsSvc.SyncAttendeesAsync(eid));
        // Select(ToJSON) binds to the one-argument attendee overload, so these rows carry no
        // eventName.
        var attendees = await eventsSvc.GetAttendeesAsync(eid, null, "slug");
        return attendees.Select(ToJSON).ToList();
    }

    private async ValueTask<object> GetAttendeeByIdAsync(string id)
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // Attendee ids are compared as strings, so the raw path segment is used without parsing.
        var attendee = await db.Attendees.FirstOrDefaultAsync(x => x.Id == id);
        if (attendee == null)
            throw new ProviderException(ResponseStatus.NotFound, "not found");
        return ToJSON(attendee);
    }

    private async ValueTask<object> GetCurrentPresentationAsync()
    {
        // Loads the presentation this server instance was created for, identified by
        // _presentationId, with its files.
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var presentation = await db.Presentations
            .Include(x => x.Files)
            .FirstOrDefaultAsync(x => x.Id == _presentationId);
        // Throwing ProviderException lets the server turn this into a 404 response instead of a
        // JSON body.
        if (presentation == null)
            throw new ProviderException(ResponseStatus.NotFound, "presentation not found");
        return ToJSON(presentation);
    }

    private async ValueTask<object> GetPresentationEventsAsync()
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // Returns only device events recorded under this server's _sessionId.
        var events = await db.DeviceEvents
            .Where(e => e.SessionId == _sessionId)
            .ToListAsync();
        // Only five fields are returned. EventAt is handed to the serializer as is, not formatted
        // with "o" like the other dates. ToList<object> makes the result a List<object>.
        return events.Select(e => new
        {
            e.Id, e.Category, e.Action, e.Uri, e.EventAt
        }).ToList<object>();
    }

    private async ValueTask<object> GetAllPresentationsAsync()
    {
        await using var db = await _dbContextFactory.CreateDbContextAsync();
        // Returns every stored presentation, with files, without filtering on status or
        // visibility.
        var list = await db.Presentations
            .Include(x => x.Files)
            .ToListAsync();
        return list.Select(ToJSON).ToList();
    }

    // ?id=<int> for direct id lookup; falls back to 400 when missing or not
    // an integer, 404 when the presentation doesn't exist.
    private async ValueTask<object> GetPresentationByIdQueryAsync(IRequest request)
    {
        // For example, ?id=7 looks up 7, while ?id=x or no id both give 400 with the same message.
        var raw = QueryParam(request, "id");
        if (raw == null || !int.TryParse(raw, out var id))
            throw new ProviderException(ResponseStatus.BadRequest, "id is required");

        await using var db = await _dbContextFactory.CreateDbContextAsync();
        var presentation = await db.Presentations
            .Include(x => x.Files)
            .FirstOrDefaultAsync(x => x.Id == id);
        if (presentation == null)
            throw new ProviderException(ResponseStatus.NotFound, "presentation not found");
        return ToJSON(presentation);
    }

}
