/*
 * Turns a compose draft into a build-and-send campaign request or a tag-preview request. Both are
 * filled from one shared projection of subject, presentations, spaces, custom tags and fragments.
 * SendNow and Schedule set the time and the scheduled flag, with Schedule first checking the
 * allowed window. Both then call CampaignPayload, which requires a template and picks one form of
 * recipients. Problems the user can fix raise BuildException carrying a BuildError. The current
 * time and the time zone can be passed in, and otherwise default to the clock and the local zone.
 */
using System.Globalization;
using ZaltaNix.Models.Requests;

namespace ZaltaNix.Helpers;

/// <summary>Pure projection: compose draft → build/ship request or tag preview request. No HTTP.</summary>
public static class SendEmailComposeCampaignPayload
{
    /// <summary>Scheduling margin: a scheduled time must lie more than this past "now",
    /// otherwise it is rejected as already passed.</summary>
    public static readonly TimeSpan ScheduleGraceInterval = TimeSpan.FromSeconds(60);

    /// <summary>Maximum schedule horizon (mirrors the server's scheduling cap).</summary>
    public static readonly TimeSpan MaxScheduleInterval = TimeSpan.FromDays(91);

    /// <summary>
    /// Error lets callers branch on the cause, while Message holds the text shown to the user
    /// through UserFacingBuildError.
    /// </summary>
    public sealed class BuildException : Exception
    {
        public BuildError Error { get; }
        public BuildException(BuildError error, string message) : base(message) => Error = error;
    }

    public enum BuildError { MissingTemplate, MissingRecipients, ScheduleInPast, ScheduleTooFar }

    /// <summary>`users/build_and_send` body for an immediate ("Send Now") send.</summary>
    public static BuildAndSendCampaignRequest SendNow(
        Models.EmailCompose.SendEmailComposeDraft draft,
        DateTimeOffset? now = null, TimeZoneInfo? timeZone = null, bool sendFailureNotifications = false)
    {
        var tz = timeZone ?? TimeZoneInfo.Local;
        // For Send Now, the current time itself is sent as ScheduledAt.
        var n = now ?? DateTimeOffset.Now;
        return CampaignPayload(draft, n, tz, isScheduled: false, sendFailureNotifications);
    }

    /// <summary>`users/build_and_send` body for a "Schedule Send" send.</summary>
    public static BuildAndSendCampaignRequest Schedule(
        Models.EmailCompose.SendEmailComposeDraft draft, DateTimeOffset scheduledAt,
        DateTimeOffset? now = null, TimeZoneInfo? timeZone = null, bool sendFailureNotifications = false)
    {
        var tz = timeZone ?? TimeZoneInfo.Local;
        var n = now ?? DateTimeOffset.Now;
        // The check uses less-or-equal, so a time exactly at the margin counts as past. With now
        // at 10:00:00, 10:01:00 is rejected and 10:01:01 passes.
        if (scheduledAt <= n + ScheduleGraceInterval)
            throw new BuildException(BuildError.ScheduleInPast,
                "The scheduled time has already passed. Please choose a later time.");

        // Mirror the server's scheduling cap client-side.
        if (scheduledAt - n > MaxScheduleInterval)
            throw new BuildException(BuildError.ScheduleTooFar,
                "Emails can be scheduled up to 90 days in the future.");

        return CampaignPayload(draft, scheduledAt, tz, isScheduled: true, sendFailureNotifications);
    }

    /// <summary>The fields shared by the campaign send and the tag preview, projected once
    /// so the preview cannot drift from the real send.</summary>
    private readonly record struct SharedOutboundFields(
        string Subject,
        List<int> Presentations,
        List<int> Spaces,
        List<ShareTemplateCustomTagValue> CustomTags,
        List<int>? EmailFragments,
        string? CustomMessage);

    /// <summary>
    /// EmailFragments is null rather than an empty list when nothing is selected. The count check
    /// reads SelectedEmailFragments, while the ids come from EmailFragmentIds. CustomMessage is
    /// always null in this projection.
    /// </summary>
    private static SharedOutboundFields ProjectSharedFields(Models.EmailCompose.SendEmailComposeDraft draft) => new(
        Subject: draft.Subject ?? string.Empty,
        Presentations: draft.PresentationIds.ToList(),
        Spaces: draft.SpaceIds.ToList(),
        CustomTags: draft.BuildCustomTagsCampaignPayload(),
        EmailFragments: draft.SelectedEmailFragments.Count > 0
            ? draft.EmailFragmentIds.ToList()
            : null,
        CustomMessage: null);

    private static BuildAndSendCampaignRequest CampaignPayload(
        Models.EmailCompose.SendEmailComposeDraft draft, DateTimeOffset scheduledAt,
        TimeZoneInfo timeZone, bool isScheduled, bool sendFailureNotifications)
    {
        ArgumentNullException.ThrowIfNull(draft);
        // The template is checked before recipients, so a draft missing both reports
        // MissingTemplate.
        if (draft.SelectedTemplate is null)
            throw new BuildException(BuildError.MissingTemplate, "Choose a template before sending.");

        var shared = ProjectSharedFields(draft);

        // ScheduledAt is formatted in UTC at second precision with a literal Z; for example, 15:30
        // at +02:00 becomes "…T13:30:00Z". ScheduledTimezone separately carries the zone's IANA
        // id.
        var req = new BuildAndSendCampaignRequest
        {
            TemplateId = draft.SelectedTemplate.Id,
            Subject = shared.Subject,
            Body = CampaignBody(draft.SelectedTemplate), // send_email_body -> body
            Presentations = shared.Presentations,
            Spaces = shared.Spaces,
            CustomTags = shared.CustomTags,
            CustomMessage = shared.CustomMessage,
            EmailFragments = shared.EmailFragments,
            ScheduledAt = scheduledAt.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
            ScheduledTimezone = ToIanaId(timeZone),
            SpaceAssets = new List<int>(),
            IsScheduled = isScheduled,
            SendFailureNotifications = sendFailureNotifications
        };

        // Recipients: several lists, one list, or individual contacts.
        var lists = draft.EmailListIds;
        // Order matters. Two or more list ids win and also send UserContacts as an explicit empty
        // list. Otherwise a single EmailListId is used, leaving UserContacts unset. Only with no
        // list do individual contacts apply. If EmailListIds holds exactly one id, the outcome
        // depends on EmailListId.
        if (lists.Count >= 2)
        {
            req.ListIds = lists.ToList();
            req.UserContacts = new List<int>();
        }
        else if (draft.EmailListId is int singleList)
        {
            req.ListId = singleList;
        }
        else if (draft.RecipientContactIds.Count > 0)
        {
            req.UserContacts = draft.RecipientContactIds.ToList();
        }
        else
        {
            // Reached when the draft has no lists and no contacts.
            throw new BuildException(BuildError.MissingRecipients, "Add recipients or an email list before sending.");
        }

        return req;
    }

    /// <summary>`users/preview_tags` request for one recipient.</summary>
    public static ShareTemplateRenderRequest Preview(
        Models.EmailCompose.SendEmailComposeDraft draft, int? userContactId = null, bool render = true)
    {
        ArgumentNullException.ThrowIfNull(draft);
        // Preview has the same template requirement and message as a send. Preview is set true
        // only when no recipient id is given; otherwise it is left null.
        if (draft.SelectedTemplate is null)
            throw new BuildException(BuildError.MissingTemplate, "Choose a template before sending.");

        var shared = ProjectSharedFields(draft);

        return new ShareTemplateRenderRequest
        {
            Subject = shared.Subject,
            UserContactId = userContactId,
            CustomTags = shared.CustomTags,
            Presentations = shared.Presentations,
            Spaces = shared.Spaces,
            EmailFragments = shared.EmailFragments,
            Render = render,
            Preview = userContactId is null ? true : null
        };
    }

    /// <summary>Converts a Windows/.NET time zone to an IANA id.</summary>
    public static string ToIanaId(TimeZoneInfo timeZone)
    {
        ArgumentNullException.ThrowIfNull(timeZone);
        // UTC ids return "UTC" directly, before any conversion is tried.
        if (string.Equals(timeZone.Id, "UTC", StringComparison.OrdinalIgnoreCase)
            || string.Equals(timeZone.Id, "Etc/UTC", StringComparison.OrdinalIgnoreCase))
            return "UTC";
        // When no IANA mapping is found, the zone's own Id is returned unchanged.
        return TimeZoneInfo.TryConvertWindowsIdToIanaId(timeZone.Id, out var iana) ? iana : timeZone.Id;
    }

    public const string SharedLinksPlaceholder = "[INSERT LINKS HERE]";

    /// <summary>Campaign body: the links placeholder becomes the server's shared-links tag.</summary>
    public static string CampaignBody(Models.Responses.ShareTemplateResponse template)
    {
        ArgumentNullException.ThrowIfNull(template);
        // A null HtmlBody gives an empty body. The replacement is ordinal, so it is
        // case-sensitive, and it changes every occurrence of the placeholder.
        return (template.HtmlBody ?? string.Empty).Replace(
            SharedLinksPlaceholder,
            "{{ shared_links }}",
            StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns the exception's message unchanged, so the text set at each throw is exactly what the
    /// user sees.
    /// </summary>
    public static string UserFacingBuildError(BuildException ex) => ex.Message;
}
