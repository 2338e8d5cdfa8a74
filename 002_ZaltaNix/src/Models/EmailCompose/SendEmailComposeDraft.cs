using ZaltaNix.Helpers;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Models.EmailCompose;

/// <summary>
/// View model state for the desktop native Send Email compose screen. Mirrors the
/// wizard steps in <c>Views.Maui.Pages.SendEmail.SendEmailPage</c>: recipients →
/// template → personalize → subject.
/// </summary>
public sealed class SendEmailComposeDraft
{
    /// <summary>
    /// Recipient selections (id, name, email).
    /// Stored explicitly so the view model can add/remove rows without depending on
    /// the API used to populate them (recent contacts vs search results).
    /// </summary>
    public List<SendEmailComposeRecipient> Recipients { get; private set; } = [];

    public List<SendEmailComposeAttachedList> AttachedLists { get; private set; } = [];

    /// <summary>
    /// First attached list for one-to-one sends. Not used when multiple lists are attached.
    /// </summary>
    public SendEmailComposeAttachedList? AttachedList =>
        AttachedLists.Count == 1 ? AttachedLists[0] : null;

    /// <summary>List id from a hand-off (e.g. notification action) until the API resolves the attached list.</summary>
    public int? PrefillListId { get; private set; }

    /// <summary>Emails on attached lists that are blocked by U.S. state (bulk send hard block).</summary>
    public IReadOnlyList<string> UsStateBlockedEmails { get; private set; } = [];

    public ShareTemplateResponse? SelectedTemplate { get; private set; }

    /// <summary>
    /// Template id waiting on the desktop templates list to finish loading so
    /// <see cref="SelectedTemplate"/> can be resolved (e.g. notification action in-app).
    /// </summary>
    public int? PendingTemplateId { get; set; }

    public int? SelectedTemplateId => SelectedTemplate?.Id ?? PendingTemplateId;

    /// <summary>
    /// Placeholder chip text when the API hands off a presentation id without a resolved filename.
    /// </summary>
    public const string PrefillPresentationPlaceholderName = "Selected File";

    /// <summary>
    /// This caps how many distinct lists CappedAttachedLists keeps, and the setters for attached
    /// lists go through it.
    /// </summary>
    public const int MaxSourceLists = 5;

    /// <summary>Template custom tags in template order.</summary>
    public List<ShareTemplateCustomTagResponse> SelectedTemplateCustomTags { get; private set; } = [];

    /// <summary>Subject options in template order for editor + web preview harness.</summary>
    public List<ShareTemplateSubjectLineResponse> SubjectLines { get; private set; } = [];

    /// <summary>Jodit email fragment picks for optional-fragment templates (desktop).</summary>
    public List<SendEmailComposeEmailFragmentSelection> SelectedEmailFragments { get; private set; } = [];

    /// <summary>
    /// Personalize values for each <see cref="ShareTemplateCustomTagResponse.Id"/>. A present
    /// key with an empty string explicitly clears the tag for this send (use smart fill or edit).
    /// </summary>
    public Dictionary<int, string> CustomTagValues { get; private set; } = [];

    /// <summary>
    /// Selections that drive this draft's presentation picker UI and back
    /// <see cref="PresentationIds"/>.
    /// </summary>
    public List<SendEmailComposePresentationSelection> SelectedPresentations { get; private set; } = [];

    /// <summary>
    /// Folder (space) picker selections — parallel to <see cref="SelectedPresentations"/> when
    /// the desktop picker is in folders mode.
    /// </summary>
    public List<SendEmailComposeSpaceSelection> SelectedSpaces { get; private set; } = [];

    /// <summary>
    /// Presentation IDs for the current draft, used directly to
    /// populate <see cref="BuildCampaignCommand.PresentationIds"/>.
    /// </summary>
    public IReadOnlyList<int> PresentationIds =>
        CopyIds(SelectedPresentations, p => p.Id);

    /// <summary>
    /// Space (folder) IDs for the current draft, parallel to
    /// <see cref="PresentationIds"/>.
    /// </summary>
    public IReadOnlyList<int> SpaceIds =>
        CopyIds(SelectedSpaces, s => s.Id);

    /// <summary>
    /// Contact IDs for the current draft, parallel to
    /// <see cref="PresentationIds"/>.
    /// </summary>
    public IReadOnlyList<int> RecipientContactIds =>
        CopyIds(Recipients, r => r.Id);

    /// <summary>
    /// Email fragment IDs for the current draft, in selection order.
    /// </summary>
    public IReadOnlyList<int> EmailFragmentIds =>
        CopyIds(SelectedEmailFragments, f => f.Id);

    private static IReadOnlyList<int> CopyIds<T>(IReadOnlyList<T> source, Func<T, int> id)
    {
        // Returns a fresh array each time, so callers cannot change the draft through the returned
        // ids. An empty source shares Array.Empty instead of allocating.
        var n = source.Count;
        if (n == 0)
            return Array.Empty<int>();
        var ids = new int[n];
        for (var i = 0; i < n; i++)
            ids[i] = id(source[i]);
        return ids;
    }

    /// <summary>
    /// Preselected email list (e.g. from 'Send Email' on a list context menu). Mutually exclusive
    /// with <see cref="Recipients"/> for sending - see <see cref="EmailListIds"/>. While no list
    /// is attached, mirrors <see cref="PrefillListId"/> if set.
    /// </summary>
    public int? EmailListId =>
        AttachedLists.Count == 1
            ? AttachedLists[0].Id
            : (AttachedLists.Count == 0 ? PrefillListId : null);

    /// <summary>
    /// Same source as <see cref="EmailListId"/>, but shaped for
    /// <see cref="BuildCampaignCommand.EmailListIds"/>.
    /// </summary>
    public IReadOnlyList<int> EmailListIds =>
        AttachedLists.Count > 0
            ? CopyIds(AttachedLists, l => l.Id)
            : (PrefillListId is { } id ? [id] : []);

    /// <summary>
    /// Sum of approximate subscriber counts on all attached lists.
    /// </summary>
    public int ApproximateAttachedListRecipientCount =>
        AttachedLists.Sum(l => l.SubscriberCount);

    /// <summary>
    /// A bare PrefillListId counts as a selection, so a hand-off list id satisfies this before the
    /// API resolves the list.
    /// </summary>
    public bool HasRecipientsSelection =>
        AttachedLists.Count > 0 ||
        PrefillListId.HasValue ||
        Recipients.Count > 0;

    public IReadOnlyList<SendEmailComposeRecipient> RecipientsMissingNames =>
        Recipients.Where(r => !r.IsCompleteForSend).ToList();

    public IReadOnlyList<SendEmailComposeRecipient> HardBlockedRecipients =>
        SendEmailComposeRecipientVerification.HardBlocked(Recipients);

    public bool IsRecipientsSectionComplete =>
        UsStateBlockedEmails.Count == 0 &&
        (AttachedLists.Count > 0 ||
         PrefillListId.HasValue ||
         (Recipients.Count > 0 &&
          RecipientsMissingNames.Count == 0 &&
          HardBlockedRecipients.Count == 0));

    /// <summary>
    /// True when recipient selection is otherwise valid except for hard-blocked emails — the
    /// compose flow can offer to remove those rows and continue.
    /// </summary>
    public bool IsRecipientsSectionCompleteIgnoringHardBlocks =>
        UsStateBlockedEmails.Count == 0 &&
        (AttachedLists.Count > 0 ||
         PrefillListId.HasValue ||
         (Recipients.Count > 0 &&
          RecipientsMissingNames.Count == 0));

    public void SetUsStateBlockedEmails(IReadOnlyList<string>? emails) =>
        UsStateBlockedEmails = emails is { Count: > 0 } ? emails : [];

    public bool RequiresShareLinks =>
        SendEmailShareLinkFiltering.RequiresShareLinks(SelectedTemplate);

    public bool HasShareLinkSelection =>
        SendEmailShareLinkFiltering.HasShareLinkSelection(
            SelectedPresentations,
            SelectedSpaces);

    /// <summary>
    /// Returns true when every required template custom tag has a non-blank personalize
    /// value and (when required) a share link is selected. Optional, blank tags are allowed.
    /// </summary>
    public bool IsPersonalizeSectionComplete =>
        SendEmailCustomTagValidation.AreRequiredTagsFilled(
            SelectedTemplateCustomTags,
            CustomTagValues) &&
        (!RequiresShareLinks || HasShareLinkSelection);

    public bool IsTemplateSectionComplete => SelectedTemplate is not null;

    public bool IsSubjectComplete => !string.IsNullOrWhiteSpace(Subject);

    public bool RequiresEmailFragments =>
        SendEmailFragmentValidation.RequiresFragments(SelectedTemplate);

    public bool IsFragmentsSectionComplete =>
        SendEmailFragmentValidation.IsSelectionComplete(
            SelectedEmailFragments.Count,
            SelectedTemplate);

    public bool CanSend =>
        IsRecipientsSectionComplete &&
        IsTemplateSectionComplete &&
        IsPersonalizeSectionComplete &&
        IsFragmentsSectionComplete &&
        IsSubjectComplete;

    /// <summary>Send is allowed once every other section passes, even with hard-blocked rows (remove or Exit).</summary>
    public bool CanSendIgnoringHardBlocks =>
        IsRecipientsSectionCompleteIgnoringHardBlocks &&
        IsTemplateSectionComplete &&
        IsPersonalizeSectionComplete &&
        IsFragmentsSectionComplete &&
        IsSubjectComplete;

    public string Subject { get; set; } = string.Empty;

    /// <summary>
    /// Any stored tag value counts, including an explicitly cleared empty string. Subject counts
    /// once it is non-empty, even if it is only whitespace.
    /// </summary>
    public bool IsDirty =>
        Recipients.Count > 0 ||
        AttachedLists.Count > 0 ||
        PrefillListId.HasValue ||
        SelectedTemplate is not null ||
        PendingTemplateId.HasValue ||
        SelectedPresentations.Count > 0 ||
        SelectedSpaces.Count > 0 ||
        SelectedTemplateCustomTags.Count > 0 ||
        SubjectLines.Count > 0 ||
        SelectedEmailFragments.Count > 0 ||
        CustomTagValues.Count > 0 ||
        !string.IsNullOrEmpty(Subject);

    public static SendEmailComposeDraft Empty() => new();

    /// <summary>Seeds the draft from hand-off fields; a contact or list replaces the current recipient selection. Names resolve in the view model when possible.</summary>
    public void ApplyPrefill(SendEmailComposePrefill prefill)
    {
        ArgumentNullException.ThrowIfNull(prefill);
        if (prefill.ContactId is { } contactId)
        {
            // A contact hand-off replaces the whole recipient selection, and the row starts with
            // an empty name and email. Until the view model fills them in, the row counts as
            // incomplete for send.
            Recipients = [new SendEmailComposeRecipient(contactId, string.Empty, string.Empty)];
            AttachedLists = [];
            PrefillListId = null;
        }

        // A list hand-off is applied after the contact hand-off, so when a prefill carries both,
        // the list wins and the contact row is dropped. PrefillListId is kept equal to the list id
        // so EmailListIds stays correct even if the list is later replaced.
        if (prefill.ListId is { } listId)
        {
            Recipients = [];
            AttachedLists = [new SendEmailComposeAttachedList(listId, $"List #{listId}")];
            PrefillListId = listId;
        }

        if (prefill.PresentationId is { } presentationId)
        {
            SelectedPresentations =
            [
                new SendEmailComposePresentationSelection(
                    presentationId,
                    PrefillPresentationPlaceholderName,
                    null,
                    0,
                    false,
                    true)
            ];
        }

        if (prefill.TemplateId is { } templateId)
        {
            // Template list may still be loading; the view model resolves this after the
            // first page of templates arrives (existing templates or post-sync picker load).
            PendingTemplateId = templateId;
        }
    }

    public void AddRecipient(SendEmailComposeRecipient recipient)
    {
        ArgumentNullException.ThrowIfNull(recipient);
        // A contact and a list cannot both be the send source, so adding a contact drops any list
        // selection. A recipient with an id that is already present replaces that row in place and
        // keeps its position.
        AttachedLists = [];
        PrefillListId = null;

        var index = Recipients.FindIndex(r => r.Id == recipient.Id);
        if (index >= 0)
        {
            Recipients[index] = recipient;
        }
        else
        {
            Recipients.Add(recipient);
        }
    }

    /// <summary>
    /// Removing recipients leaves attached lists and PrefillListId untouched. Recipients and lists
    /// are kept mutually exclusive only by the methods that add rows.
    /// </summary>
    public void RemoveRecipient(int id) =>
        Recipients.RemoveAll(r => r.Id == id);

    public void ClearRecipients() => Recipients = [];

    public void ReplaceRecipients(IEnumerable<SendEmailComposeRecipient> newRecipients)
    {
        ArgumentNullException.ThrowIfNull(newRecipients);
        AttachedLists = [];
        PrefillListId = null;
        Recipients = [.. newRecipients];
    }

    public void SetAttachedList(SendEmailComposeAttachedList list)
    {
        ArgumentNullException.ThrowIfNull(list);
        SetAttachedLists([list]);
    }

    public void SetAttachedLists(IEnumerable<SendEmailComposeAttachedList> lists)
    {
        ArgumentNullException.ThrowIfNull(lists);
        Recipients = [];
        AttachedLists = CappedAttachedLists(lists);
        // PrefillListId follows the first attached list, so it is null exactly when no lists are
        // attached. With an empty input, the recipients are still cleared and nothing is left
        // selected.
        PrefillListId = AttachedLists.Count > 0 ? AttachedLists[0].Id : null;
    }

    public void RemoveAttachedList(int id)
    {
        AttachedLists.RemoveAll(l => l.Id == id);
        // The list is changed in place. PrefillListId moves to the new first list, or becomes null
        // when none remain, so removing the last list also drops the hand-off id.
        PrefillListId = AttachedLists.Count > 0 ? AttachedLists[0].Id : null;
    }

    public void ClearAttachedList()
    {
        AttachedLists = [];
        PrefillListId = null;
    }

    /// <summary>Deduplicates by id and caps at <see cref="MaxSourceLists"/>.</summary>
    public static List<SendEmailComposeAttachedList> CappedAttachedLists(
        IEnumerable<SendEmailComposeAttachedList> lists)
    {
        ArgumentNullException.ThrowIfNull(lists);
        var seen = new HashSet<int>();
        // Duplicate ids are skipped before they count toward the cap, so the first MaxSourceLists
        // distinct ids survive in input order. For example, ids 1,1,2,3,4,5,6 keep 1,2,3,4,5. An
        // empty input returns an empty list.
        var result = new List<SendEmailComposeAttachedList>(MaxSourceLists);
        foreach (var list in lists)
        {
            if (!seen.Add(list.Id))
                continue;
            result.Add(list);
            if (result.Count == MaxSourceLists)
                break;
        }

        return result;
    }

    public void SetRecipientContactIds(IEnumerable<int> ids)
    {
        ArgumentNullException.ThrowIfNull(ids);
        var idList = ids.ToList();
        if (idList.Count == 0)
        {
            Recipients = [];
            return;
        }

        AttachedLists = [];
        PrefillListId = null;

        // Preserve names already resolved from suggestions so the chip list keeps the
        // right labels when the user navigates back through the wizard.
        var existingById = Recipients.ToDictionary(r => r.Id);
        Recipients = [.. idList.Select(id =>
            existingById.TryGetValue(id, out var hit)
                ? hit
                : new SendEmailComposeRecipient(id, string.Empty, string.Empty))];
    }

    public void SetEmailListId(int? id)
    {
        if (id.HasValue)
        {
            Recipients = [];
            // The existing attached list is kept when it is already the only one with this id, so
            // its resolved name and subscriber count are not replaced by the "List #id"
            // placeholder.
            if (AttachedLists.Count != 1 || AttachedLists[0].Id != id.Value)
            {
                AttachedLists = [new SendEmailComposeAttachedList(id.Value, $"List #{id.Value}")];
            }

            PrefillListId = id.Value;
        }
        else
        {
            AttachedLists = [];
            PrefillListId = null;
        }
    }

    public void SelectTemplate(
        ShareTemplateResponse template,
        IEnumerable<ShareTemplateCustomTagResponse>? customTags = null)
    {
        ArgumentNullException.ThrowIfNull(template);
        SelectedTemplate = template;
        PendingTemplateId = null;

        // Reset personalize state so fields are driven by the new template's tags rather than
        // whatever the previous template left behind.
        SelectedTemplateCustomTags = [.. (customTags ?? []).OrderBy(t => t.Position)];
        CustomTagValues = [];
        SubjectLines = [];
        SelectedEmailFragments = [];

        // Pruning runs after SelectedTemplate is set and PendingTemplateId is cleared, so
        // SelectedTemplateId already returns the new template's id.
        PruneShareLinksForSelectedTemplate();

        // A template with a null Subject leaves Subject empty, which keeps IsSubjectComplete false
        // until the user types one.
        Subject = template.Subject ?? string.Empty;
    }

    public void ClearSelectedTemplate()
    {
        SelectedTemplate = null;
        PendingTemplateId = null;
        SelectedTemplateCustomTags = [];
        CustomTagValues = [];
        SubjectLines = [];
        SelectedEmailFragments = [];
        Subject = string.Empty;
    }

    public void SetSubjectLines(IEnumerable<ShareTemplateSubjectLineResponse> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        SubjectLines = lines.OrderBy(l => l.Position).ToList();
    }

    public void SetSelectedEmailFragments(
        IEnumerable<SendEmailComposeEmailFragmentSelection> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        var seen = new HashSet<int>();
        // The first item for each id wins and later duplicates are dropped. seen.Add is false on a
        // repeat, and enumerating with ToList once keeps the order stable.
        SelectedEmailFragments = items.Where(item => seen.Add(item.Id)).ToList();
    }

    public void RemoveEmailFragment(int id) =>
        SelectedEmailFragments.RemoveAll(f => f.Id == id);

    public void ClearEmailFragments() => SelectedEmailFragments = [];

    public void SetSelectedPresentations(
        IEnumerable<SendEmailComposePresentationSelection> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        var seen = new HashSet<int>();
        SelectedPresentations = items.Where(item => seen.Add(item.Id)).ToList();
    }

    public void RemovePresentation(int id) =>
        SelectedPresentations.RemoveAll(p => p.Id == id);

    /// <summary>
    /// Replaces the selection at <paramref name="selection"/> by id. No-op
    /// if the id is not currently selected (which would indicate a stale
    /// dialog callback after the user already removed the row).
    /// </summary>
    public void ReplacePresentationSelection(
        SendEmailComposePresentationSelection selection)
    {
        ArgumentNullException.ThrowIfNull(selection);
        var index = SelectedPresentations.FindIndex(p => p.Id == selection.Id);
        if (index < 0)
            return;
        SelectedPresentations[index] = selection;
    }

    public void ClearPresentations() => SelectedPresentations = [];

    public void SetSelectedSpaces(IEnumerable<SendEmailComposeSpaceSelection> spaces)
    {
        ArgumentNullException.ThrowIfNull(spaces);
        var seen = new HashSet<int>();
        SelectedSpaces = spaces.Where(space => seen.Add(space.Id)).ToList();
    }

    public void RemoveSpace(int id) =>
        SelectedSpaces.RemoveAll(s => s.Id == id);

    public void ClearSpaces() => SelectedSpaces = [];

    /// <summary>
    /// Removes staged file/folder selections that do not fit the selected template
    /// so Send cannot be blocked by an invisible selected item.
    /// </summary>
    public void PruneShareLinksForSelectedTemplate()
    {
        // SelectedTemplateId falls back to PendingTemplateId, so selections can be pruned against
        // a template that has not finished loading yet.
        var templateId = SelectedTemplateId;
        SelectedPresentations = SendEmailShareLinkFiltering
            .PrunePresentations(SelectedPresentations, templateId);
        SelectedSpaces = SendEmailShareLinkFiltering
            .PruneSpaces(SelectedSpaces, templateId);
    }

    /// <summary>
    /// Adds <paramref name="selection"/> if no presentation with the same id
    /// is already selected. Idempotent for callers that want to "ensure" a
    /// presentation is part of the draft before launching a campaign.
    /// </summary>
    public void EnsurePresentation(SendEmailComposePresentationSelection selection)
    {
        ArgumentNullException.ThrowIfNull(selection);
        if (SelectedPresentations.Exists(p => p.Id == selection.Id))
            return;
        // A new presentation is inserted at the front rather than appended. An existing row with
        // the same id is left unchanged, even if its data differs from the one passed in.
        SelectedPresentations.Insert(0, selection);
    }

    /// <summary>
    /// Stores personalize text for a template custom tag, keyed by the tag id.
    /// Call again with <see cref="string.Empty"/> to clear it.
    /// </summary>
    public void SetCustomTagValue(int tagId, string value) =>
        CustomTagValues[tagId] = value;

    /// <summary>
    /// Builds the custom tag <see cref="BuildCampaignCommand.CustomTags"/> payload from the
    /// selected template's tags and entered values. Only native-personalize tags are sent;
    /// blank optional tags are skipped.
    /// </summary>
    public List<ShareTemplateCustomTagValue> BuildCustomTagsCampaignPayload()
    {
        var customTags = new List<ShareTemplateCustomTagValue>();
        // Tags that are not native personalize fields are never sent, even when a value was stored
        // for them.
        foreach (var tag in SelectedTemplateCustomTags.Where(t => t.IsNativePersonalizeField))
        {
            // A missing key and a null value are both treated as an empty string. A required tag
            // is still sent with an empty Value, while an empty optional tag is left out.
            CustomTagValues.TryGetValue(tag.Id, out var raw);
            var text = raw ?? string.Empty;

            // Required tags are sent even when the user clears them.
            if (string.IsNullOrEmpty(text) && !tag.IsRequired)
                continue;

            customTags.Add(new ShareTemplateCustomTagValue
            {
                Id = tag.Id,
                Slug = tag.Slug,
                TagName = tag.TagName,
                Value = text
            });
        }

        return customTags;
    }
}

/// <summary>
/// Lightweight snapshot of a Jodit email fragment selected in compose (desktop).
/// Equality is by <see cref="Id"/>.
/// </summary>
public sealed class SendEmailComposeEmailFragmentSelection : IEquatable<SendEmailComposeEmailFragmentSelection>
{
    public SendEmailComposeEmailFragmentSelection(
        int id,
        string? name,
        string? displayLabel = null,
        string? slug = null)
    {
        Id = id;
        Name = name ?? string.Empty;
        // A blank or whitespace label falls back to Name. Name is never null, so DisplayLabel is
        // never null either.
        DisplayLabel = string.IsNullOrWhiteSpace(displayLabel) ? Name : displayLabel;
        Slug = slug ?? string.Empty;
    }

    public int Id { get; }

    public string Name { get; }

    /// <summary>Label shown in the picker; falls back to <see cref="Name"/> when blank.</summary>
    public string DisplayLabel { get; }

    public string Slug { get; }

    public static SendEmailComposeEmailFragmentSelection From(EmailFragmentResponse fragment)
    {
        ArgumentNullException.ThrowIfNull(fragment);
        return new SendEmailComposeEmailFragmentSelection(
            fragment.Id,
            fragment.Name,
            fragment.DisplayLabel,
            fragment.Slug);
    }

    public bool Equals(SendEmailComposeEmailFragmentSelection? other) =>
        other is not null && Id == other.Id;

    public override bool Equals(object? obj) =>
        obj is SendEmailComposeEmailFragmentSelection other && Equals(other);

    /// <summary>
    /// The hash uses only Id, to match the id-only equality. Two selections with the same id but
    /// different names are equal.
    /// </summary>
    public override int GetHashCode() => Id;
}

/// <summary>
/// Optional seed applied once when <c>Views.Desktop.SendEmail.SendEmailComposeView</c>
/// loads. <see cref="ContactId"/> pre-fills the recipient row, <see cref="ListId"/> attaches
/// a list, <see cref="PresentationId"/> stages a presentation and <see cref="TemplateId"/>
/// waits for the templates list to load.
/// Displayed presentation rows use a generic label when only the id is known — the draft
/// still contains the full id for build-campaign.
///
/// <para>An <see cref="IEquatable{T}"/> snapshot so the view's load-once guard can
/// short-circuit on equal props instead of re-applying prefill.</para>
/// </summary>
public sealed class SendEmailComposePrefill : IEquatable<SendEmailComposePrefill>
{
    public int? ContactId { get; init; }

    public int? ListId { get; init; }

    public int? PresentationId { get; init; }

    public int? TemplateId { get; init; }

    /// <summary>Shared empty descriptor — view constructor uses this as the default.</summary>
    public static SendEmailComposePrefill Blank { get; } = new();

    /// <summary>True when a presentation was handed off, so the template must take share links.</summary>
    public bool HasPresentationPrefill => PresentationId is not null;

    /// <summary>True when none of the hand-off ids are present.</summary>
    public bool IsBlank =>
        ContactId is null && ListId is null && PresentationId is null && TemplateId is null;

    /// <summary>
    /// All four ids are compared, so prefills are equal only when every hand-off field matches,
    /// nulls included.
    /// </summary>
    public bool Equals(SendEmailComposePrefill? other) =>
        other is not null &&
        ContactId == other.ContactId &&
        ListId == other.ListId &&
        PresentationId == other.PresentationId &&
        TemplateId == other.TemplateId;

    public override bool Equals(object? obj) => Equals(obj as SendEmailComposePrefill);

    public override int GetHashCode() =>
        HashCode.Combine(ContactId, ListId, PresentationId, TemplateId);
}
