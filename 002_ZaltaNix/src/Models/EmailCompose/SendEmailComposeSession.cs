/*
 * Wraps a SendEmailComposeDraft seeded from a prefill, and most members simply forward to it. On
 * top of the draft, the session adds verification gating, a per-address auto-verify cache with an
 * in-flight set, and a merge preview for multi-list sends. IsEmailVerificationAvailable switches
 * completeness between strict and hard-block-ignoring checks and empties the blocked-recipient
 * lists when off. List and recipient mutations clear the merge preview, and
 * RefreshListMergePreviewAsync reloads it. A generation counter discards responses that finish
 * after a newer refresh or clear.
 */
using ZaltaNix.Contracts.Api;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Models.EmailCompose;

/// <summary>
/// Encapsulates draft/session state for the Send email compose page.
/// Prefill is captured at entry and used for dirty-exit discard confirmation.
/// </summary>
public sealed class SendEmailComposeSession
{
    /// <summary>
    /// Bumped by every refresh and every clear. A refresh keeps its own value and applies its
    /// response only if the counter still matches. Example: refresh A takes 1, a list is removed
    /// (2), and A's response is then dropped because 1 != 2.
    /// </summary>
    private int _mergePreviewGeneration;

    /// <summary>
    /// Normalized emails whose auto-verify gate is currently awaited; a non-empty set drives
    /// IsVerifyingRecipients.
    /// </summary>
    private readonly HashSet<string> _verifyingEmails = new(StringComparer.Ordinal);
    /// <summary>
    /// Gate results keyed by normalized email, so adding the same address again reuses the outcome
    /// without calling either delegate; only ResetAfterSend empties it.
    /// </summary>
    private readonly Dictionary<string, SendEmailComposeVerifyGateResult> _autoVerifyCache =
        new(StringComparer.Ordinal);
    /// <summary>
    /// Ids of the lists whose preview last failed or couldn't be fetched offline.
    /// IsListMergePreviewFailed holds only while the current ids equal this sequence, so changing
    /// the lists alone ends the failed state.
    /// </summary>
    private int[] _listMergePreviewFailedIds = Array.Empty<int>();

    public SendEmailComposePrefill Prefill { get; }

    public SendEmailComposeDraft Draft { get; private set; }

    /// <summary>
    /// True when the employee's site has <c>enable_email_verification</c> turned on.
    /// </summary>
    public bool IsEmailVerificationAvailable { get; set; }

    /// <summary>
    /// True when the employee's site has <c>require_state_field</c> enabled.
    /// </summary>
    public bool RequiresUsState { get; set; }

    /// <summary>
    /// Empty text from AudienceMessage becomes null, so callers can test for null alone.
    /// </summary>
    public string? UsStateBlockMessage =>
        UserContactUsState.AudienceMessage(Draft.UsStateBlockedEmails) is { Length: > 0 } message
            ? message
            : null;

    /// <summary>Changes when recipients or lists change so US-state checks re-run.</summary>
    public string UsStateAudienceKey =>
        $"{RequiresUsState}|" +
        $"{string.Join(',', Draft.EmailListIds)}|{string.Join(',', Draft.RecipientContactIds)}";

    /// <summary>True once we have auto-advanced from To to the first required destination.</summary>
    public bool DidAutoPushInitialDestination { get; set; }

    /// <summary>Deduplicated preview when 2+ lists are attached; null until loaded or single-list.</summary>
    public SendEmailListMergePreview? ListMergePreview { get; private set; }

    /// <summary>
    /// A missing prefill falls back to Blank. The same Prefill kept here seeds the draft and is
    /// consulted again by SelectTemplate.
    /// </summary>
    public SendEmailComposeSession(SendEmailComposePrefill? prefill = null)
    {
        Prefill = prefill ?? SendEmailComposePrefill.Blank;
        Draft = SendEmailComposeDraft.Empty();
        Draft.ApplyPrefill(Prefill);
    }

    public bool IsDirty => Draft.IsDirty;

    public bool CanSend
    {
        get
        {
            // With site verification off, hard-blocked recipients don't hold back completeness.
            var recipientsComplete = IsEmailVerificationAvailable
                ? Draft.IsRecipientsSectionComplete
                : Draft.IsRecipientsSectionCompleteIgnoringHardBlocks;

            // Fragments count only when the section is enabled; all five conditions must hold to
            // send.
            var fragmentsComplete = !EmailFragmentsEnabled
                || Draft.IsFragmentsSectionComplete;

            return recipientsComplete
                   && Draft.IsTemplateSectionComplete
                   && Draft.IsPersonalizeSectionComplete
                   && fragmentsComplete
                   && Draft.IsSubjectComplete;
        }
    }

    /// <summary>True while one or more recipient rows are running the auto-verify gate.</summary>
    public bool IsVerifyingRecipients =>
        IsEmailVerificationAvailable && _verifyingEmails.Count > 0;

    /// <summary>
    /// This list and the three below are empty when verification is off, matching the relaxed
    /// recipient check used by CanSend.
    /// </summary>
    public IReadOnlyList<SendEmailComposeRecipient> HardBlockedRecipients =>
        IsEmailVerificationAvailable
            ? Draft.HardBlockedRecipients
            : Array.Empty<SendEmailComposeRecipient>();

    public IReadOnlyList<SendEmailComposeRecipient> WillBounceBlockedRecipients =>
        IsEmailVerificationAvailable
            ? SendEmailComposeRecipientVerification.WillBounceBlocked(Draft.Recipients)
            : Array.Empty<SendEmailComposeRecipient>();

    public IReadOnlyList<SendEmailComposeRecipient> PriorBounceBlockedRecipients =>
        IsEmailVerificationAvailable
            ? SendEmailComposeRecipientVerification.PriorBounceBlocked(Draft.Recipients)
            : Array.Empty<SendEmailComposeRecipient>();

    public IReadOnlyList<SendEmailComposeRecipient> CautionDeliverabilityRecipients =>
        IsEmailVerificationAvailable
            ? SendEmailComposeRecipientVerification.CautionDeliverability(Draft.Recipients)
            : Array.Empty<SendEmailComposeRecipient>();

    /// <summary>
    /// Starts an empty draft without re-applying Prefill and drops cached gates, in-flight markers
    /// and the merge preview. Clearing the preview bumps the generation, so a pending refresh is
    /// discarded. The site flags and EmailFragmentsEnabled are kept.
    /// </summary>
    public void ResetAfterSend()
    {
        Draft = SendEmailComposeDraft.Empty();
        DidAutoPushInitialDestination = false;
        _autoVerifyCache.Clear();
        _verifyingEmails.Clear();
        ClearListMergePreview();
    }

    /// <summary>
    /// Runs per-row auto-verify for a newly dispatched chip. Returns the possibly updated
    /// recipient (deliverability stamped or cleared). Degrades to ungated on verify failure
    /// or when <paramref name="isOnline"/> is false — manual tap-to-verify still works.
    /// </summary>
    public async Task<SendEmailComposeRecipient> PrepareRecipientForAddAsync(
        SendEmailComposeRecipient recipient,
        Func<string, CancellationToken, Task<EmailVerificationVerifyResponse>> verifyEmail,
        Func<string, CancellationToken, Task<bool>> didLastMessageBounce,
        bool isOnline,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(recipient);
        ArgumentNullException.ThrowIfNull(verifyEmail);
        ArgumentNullException.ThrowIfNull(didLastMessageBounce);

        // With verification off, any stamped verification state is stripped before the row is
        // added.
        if (!IsEmailVerificationAvailable)
        {
            return SendEmailComposeRecipientVerification.StrippingVerificationState(recipient);
        }

        // An already blocked row is rebuilt with its existing reason or, through
        // GetValueOrDefault, the enum's default value, so the row always carries a non-null
        // HardBlockReason.
        if (SendEmailComposeRecipientVerification.IsBlockedForSend(recipient.Deliverability))
        {
            return new SendEmailComposeRecipient(
                recipient.Id,
                recipient.Name,
                recipient.Email,
                recipient.Deliverability,
                recipient.HardBlockReason.GetValueOrDefault());
        }

        // States that ShouldAutoVerify rejects pass through unchanged, with no calls made.
        if (!SendEmailComposeRecipientVerification.ShouldAutoVerify(recipient.Deliverability))
        {
            return recipient;
        }

        var key = SendEmailComposeRecipientVerification.NormalizedEmail(recipient.Email);
        // An address that normalizes to empty can't be keyed in the cache or set, so the row is
        // returned as it is.
        if (key.Length == 0)
        {
            return recipient;
        }

        // Offline, a FailOpenAllow carrying the current deliverability, or the enum default when
        // none, is applied and not cached, so a later online add still runs the gate.
        if (!isOnline)
        {
            return SendEmailComposeRecipientVerification.Applying(
                new SendEmailComposeVerifyGateResult.FailOpenAllow(recipient.Deliverability.GetValueOrDefault()),
                recipient);
        }

        if (_autoVerifyCache.TryGetValue(key, out var cached))
        {
            return SendEmailComposeRecipientVerification.Applying(cached, recipient);
        }

        // Marked in-flight before the await; the finally clears the mark on success, exception or
        // cancellation.
        _verifyingEmails.Add(key);
        try
        {
            var gateResult = await RunAutoVerifyGateAsync(
                    recipient.Email, verifyEmail, didLastMessageBounce, ct)
                .ConfigureAwait(false);

            // Cancellation noticed after the gate returns skips caching and fails open.
            // Cancellation raised as OperationCanceledException inside the gate propagates out of
            // this method instead.
            if (ct.IsCancellationRequested)
            {
                return SendEmailComposeRecipientVerification.Applying(
                    new SendEmailComposeVerifyGateResult.FailOpenAllow(recipient.Deliverability.GetValueOrDefault()),
                    recipient);
            }

            // Only gate results that completed without cancellation reach the cache.
            _autoVerifyCache[key] = gateResult;
            return SendEmailComposeRecipientVerification.Applying(gateResult, recipient);
        }
        finally
        {
            _verifyingEmails.Remove(key);
        }
    }

    /// <summary>
    /// Calls verifyEmail first, and calls didLastMessageBounce only when the address is valid and
    /// allows verification. A verify failure, or cancellation right after it, yields anyCallFailed
    /// true. An invalid or disallowed address is judged on the verify result alone. A failed bounce
    /// lookup passes a null bounce with anyCallFailed false.
    /// </summary>
    private static async Task<SendEmailComposeVerifyGateResult> RunAutoVerifyGateAsync(
        string email,
        Func<string, CancellationToken, Task<EmailVerificationVerifyResponse>> verifyEmail,
        Func<string, CancellationToken, Task<bool>> didLastMessageBounce,
        CancellationToken ct)
    {
        EmailVerificationVerifyResponse verify;
        try
        {
            verify = await verifyEmail(email, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Rethrown before the general catch so cancellation isn't mistaken for a service
            // failure.
            throw;
        }
        catch
        {
            return SendEmailComposeRecipientVerification.EvaluateGate(null, null, anyCallFailed: true);
        }

        if (ct.IsCancellationRequested)
        {
            return SendEmailComposeRecipientVerification.EvaluateGate(null, null, anyCallFailed: true);
        }

        if (verify.IsInvalid || !verify.AllowsVerification)
        {
            return SendEmailComposeRecipientVerification.EvaluateGate(verify, null, anyCallFailed: false);
        }

        try
        {
            var bounced = await didLastMessageBounce(email, ct).ConfigureAwait(false);
            return SendEmailComposeRecipientVerification.EvaluateGate(verify, bounced, anyCallFailed: false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch
        {
            // A failed bounce lookup does not mark the gate as failed; the verify result still
            // decides, with bounce status unknown.
            return SendEmailComposeRecipientVerification.EvaluateGate(verify, null, anyCallFailed: false);
        }
    }

    public IReadOnlyList<SendEmailComposeRecipient> Recipients => Draft.Recipients;
    public SendEmailComposeAttachedList? AttachedList => Draft.AttachedList;
    public IReadOnlyList<SendEmailComposeAttachedList> AttachedLists => Draft.AttachedLists;
    public IReadOnlyList<int> EmailListIds => Draft.EmailListIds;
    /// <summary>
    /// Needs at least two lists, since a merge preview applies only to multi-list sends.
    /// </summary>
    public bool IsListMergePreviewFailed =>
        Draft.EmailListIds is { Count: >= 2 } emailListIds
        && IntIdSequence.Equal(emailListIds, _listMergePreviewFailedIds);
    public ShareTemplateResponse? SelectedTemplate => Draft.SelectedTemplate;
    public int? SelectedTemplateId => Draft.SelectedTemplateId;
    public IReadOnlyList<ShareTemplateCustomTagResponse> SelectedTemplateCustomTags => Draft.SelectedTemplateCustomTags;
    public IReadOnlyDictionary<int, string> CustomTagValues => Draft.CustomTagValues;
    public IReadOnlyList<ShareTemplateSubjectLineResponse> SubjectLines => Draft.SubjectLines;
    public IReadOnlyList<SendEmailComposeEmailFragmentSelection> SelectedEmailFragments => Draft.SelectedEmailFragments;
    public IReadOnlyList<int> EmailFragmentIds => Draft.EmailFragmentIds;

    /// <summary>True when the browse API returned fragments and the section is shown/required.</summary>
    public bool EmailFragmentsEnabled { get; set; }

    public bool RequiresEmailFragments => Draft.RequiresEmailFragments;

    /// <summary>
    /// The same fragments rule CanSend applies.
    /// </summary>
    public bool IsFragmentsSectionComplete =>
        !EmailFragmentsEnabled || Draft.IsFragmentsSectionComplete;

    public void SetSubjectLines(IEnumerable<ShareTemplateSubjectLineResponse> lines)
        => Draft.SetSubjectLines(lines);

    public void SetSelectedEmailFragments(IEnumerable<SendEmailComposeEmailFragmentSelection> items)
        => Draft.SetSelectedEmailFragments(items);

    public void RemoveEmailFragment(int id) => Draft.RemoveEmailFragment(id);

    public void ClearEmailFragments() => Draft.ClearEmailFragments();
    public IReadOnlyList<SendEmailComposePresentationSelection> SelectedPresentations => Draft.SelectedPresentations;
    public IReadOnlyList<SendEmailComposeSpaceSelection> SelectedSpaces => Draft.SelectedSpaces;
    public IReadOnlyList<int> PresentationIds => Draft.PresentationIds;
    public IReadOnlyList<int> SpaceIds => Draft.SpaceIds;

    public string Subject
    {
        get => Draft.Subject;
        set => Draft.Subject = value;
    }

    public IReadOnlyList<int> RecipientContactIds => Draft.RecipientContactIds;
    public int? EmailListId => Draft.EmailListId;
    public bool HasRecipientsSelection => Draft.HasRecipientsSelection;
    public IReadOnlyList<SendEmailComposeRecipient> RecipientsMissingNames => Draft.RecipientsMissingNames;

    /// <summary>
    /// Mirrors the recipient check inside CanSend.
    /// </summary>
    public bool IsRecipientsSectionComplete =>
        IsEmailVerificationAvailable
            ? Draft.IsRecipientsSectionComplete
            : Draft.IsRecipientsSectionCompleteIgnoringHardBlocks;

    public bool RequiresShareLinks => Draft.RequiresShareLinks;
    public bool HasShareLinkSelection => Draft.HasShareLinkSelection;
    public bool IsPersonalizeSectionComplete => Draft.IsPersonalizeSectionComplete;
    public bool IsTemplateSectionComplete => Draft.IsTemplateSectionComplete;
    public bool IsSubjectComplete => Draft.IsSubjectComplete;

    /// <summary>
    /// Adding or replacing recipients invalidates the merge preview; RemoveRecipient and
    /// ClearRecipients below forward without clearing it.
    /// </summary>
    public void AddRecipient(SendEmailComposeRecipient recipient)
    {
        Draft.AddRecipient(recipient);
        ClearListMergePreview();
    }

    public void RemoveRecipient(int id) => Draft.RemoveRecipient(id);

    public void ClearRecipients() => Draft.ClearRecipients();

    public void ReplaceRecipients(IEnumerable<SendEmailComposeRecipient> newRecipients)
    {
        Draft.ReplaceRecipients(newRecipients);
        ClearListMergePreview();
    }

    public void SetAttachedList(SendEmailComposeAttachedList list) =>
        SetAttachedLists(new[] { list });

    public void SetAttachedLists(IEnumerable<SendEmailComposeAttachedList> lists)
    {
        ArgumentNullException.ThrowIfNull(lists);
        var beforeIds = Draft.EmailListIds;
        Draft.SetAttachedLists(lists);
        // The preview is cleared only when the ids differ as judged by IntIdSequence.Equal, so
        // re-setting the same lists keeps an existing preview or failed state.
        if (!IntIdSequence.Equal(beforeIds, Draft.EmailListIds))
        {
            ClearListMergePreview();
        }
    }

    public void RemoveAttachedList(int id)
    {
        Draft.RemoveAttachedList(id);
        ClearListMergePreview();
    }

    public void ClearAttachedList()
    {
        Draft.ClearAttachedList();
        ClearListMergePreview();
    }

    /// <summary>
    /// Refreshes merge preview after list attach/detach. Returns true when session state changed.
    /// </summary>
    public async Task<bool> RefreshListMergePreviewAsync(
        IZaltaNixApi api,
        bool isOnline,
        ILogger? logger = null,
        CancellationToken ct = default)
    {
        // Returns true only when session state changed. With fewer than two lists, any stored
        // preview or failure is cleared. If the loaded preview already matches these ids, nothing
        // happens. Offline or without an api, a failure is recorded for these ids. Otherwise the
        // preview is fetched and applied unless a newer refresh or clear has happened meanwhile.
        var emailListIds = Draft.EmailListIds;
        if (emailListIds.Count < 2)
        {
            // With nothing stored, there is nothing to clear and no change to report.
            if (ListMergePreview is null && _listMergePreviewFailedIds.Length == 0)
            {
                return false;
            }

            ClearListMergePreview();
            return true;
        }

        var current = ListMergePreview;
        if (current is not null && IntIdSequence.Equal(current.ListIds, emailListIds))
        {
            return false;
        }

        // Recording the ids makes IsListMergePreviewFailed true for exactly these lists. Example:
        // lists [4, 9] while offline store [4, 9]; attaching a third list changes the ids and
        // clears it.
        if (!isOnline || api is null)
        {
            ListMergePreview = null;
            // Reuses the draft's array when it already is an int[], otherwise copies the ids.
            _listMergePreviewFailedIds = emailListIds as int[] ?? emailListIds.ToArray();
            return true;
        }

        // Interlocked gives this call its own generation, which is compared again after the await.
        var generation = Interlocked.Increment(ref _mergePreviewGeneration);
        try
        {
            var response = await api.GetEmailListsMergePreviewAsync(emailListIds);
            // A newer refresh or any clear since this call began makes the response stale. A stale
            // or cancelled response is dropped and reported as no change.
            if (generation != _mergePreviewGeneration || ct.IsCancellationRequested)
            {
                return false;
            }

            ListMergePreview = SendEmailListMergePreview.FromResponse(response, emailListIds);
            _listMergePreviewFailedIds = Array.Empty<int>();
            return true;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Stale failures are dropped the same way and not logged.
            if (generation != _mergePreviewGeneration)
            {
                return false;
            }

            logger?.LogError(ex, "Email list merge preview failed");
            ListMergePreview = null;
            _listMergePreviewFailedIds = emailListIds as int[] ?? emailListIds.ToArray();
            return true;
        }
    }

    /// <summary>
    /// Bumping the generation here invalidates any in-flight refresh, so it can't restore a preview
    /// for the old lists.
    /// </summary>
    private void ClearListMergePreview()
    {
        Interlocked.Increment(ref _mergePreviewGeneration);
        ListMergePreview = null;
        _listMergePreviewFailedIds = Array.Empty<int>();
    }

    /// <summary>
    /// Captures the prefilled presentation before Draft.SelectTemplate, then restores it with
    /// EnsurePresentation. A prefilled presentation still selected at that point stays selected
    /// across the template change; one the user already removed is not re-added.
    /// </summary>
    public void SelectTemplate(
        ShareTemplateResponse template,
        IEnumerable<ShareTemplateCustomTagResponse>? customTags = null)
    {
        SendEmailComposePresentationSelection? prefillPresentation = null;
        if (Prefill.PresentationId is { } prefillPresentationId)
        {
            prefillPresentation = Draft.SelectedPresentations.FirstOrDefault(p => p.Id == prefillPresentationId);
        }

        Draft.SelectTemplate(template, customTags);

        if (prefillPresentation is not null)
        {
            Draft.EnsurePresentation(prefillPresentation);
        }
    }

    public void ClearSelectedTemplate() => Draft.ClearSelectedTemplate();

    public void SetSelectedPresentations(IEnumerable<SendEmailComposePresentationSelection> items) =>
        Draft.SetSelectedPresentations(items);

    public void ReplacePresentation(SendEmailComposePresentationSelection selection) =>
        Draft.ReplacePresentationSelection(selection);

    public void RemovePresentation(int id) => Draft.RemovePresentation(id);

    public void ClearPresentations() => Draft.ClearPresentations();

    public void SetSelectedSpaces(IEnumerable<SendEmailComposeSpaceSelection> spaces) =>
        Draft.SetSelectedSpaces(spaces);

    public void RemoveSpace(int id) => Draft.RemoveSpace(id);

    public void ClearSpaces() => Draft.ClearSpaces();

    public void SetCustomTagValue(int tagId, string? value) => Draft.SetCustomTagValue(tagId, value);
}
