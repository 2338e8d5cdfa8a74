/*
 * Applies a chosen share template to a compose session only after its custom tags, and for
 * multi-subject templates its subject lines, have been loaded. Each lookup tries the local store
 * first and refreshes over the network only when the store returns nothing and the device is
 * connected. Missing tags fail the selection; missing subject lines do not. The optional isCurrent
 * callback is checked after the awaits, so a selection overtaken by a newer one returns Superseded
 * and leaves the session untouched.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.Responses;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Services;

/// <summary>
/// Resolves custom tags + subject lines, then applies template selection to a share session.
/// </summary>
public sealed class ShareTemplateSelectPipeline
{
    public const string OfflineTagsUnavailableMessage =
        "This template’s fields aren’t available offline yet. Connect once to download them.";

    private const string OnlineTagsUnavailableFallback = "Couldn’t load template fields. Try again.";

    private readonly IShareTemplateSelectStore _store;
    private readonly IConnectivityService _connectivity;
    private readonly ILogger<ShareTemplateSelectPipeline> _logger;

    public ShareTemplateSelectPipeline(
        IShareTemplateSelectStore store,
        IConnectivityService connectivity,
        ILogger<ShareTemplateSelectPipeline> logger)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<ShareTemplateSelectResult> SelectAsync(
        SendEmailComposeSession session,
        ShareTemplateResponse template,
        Func<bool>? isCurrent = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(template);

        // A null callback means the selection is never treated as superseded.
        bool Current() => isCurrent?.Invoke() ?? true;

        var tagsOutcome = await ResolveTagsForSelectAsync(template, Current, ct);
        if (tagsOutcome.Status == TagResolveStatus.Superseded)
            return ShareTemplateSelectResult.Superseded();
        if (tagsOutcome.Status == TagResolveStatus.Failed)
            return ShareTemplateSelectResult.Failed(tagsOutcome.ErrorMessage!);
        // Checked again because the tag resolver returns Ok without consulting isCurrent, so a
        // newer selection may have started during that await.
        if (!Current())
            return ShareTemplateSelectResult.Superseded();

        List<ShareTemplateSubjectLineResponse>? subjectLines = null;
        // Subject lines are fetched only when more than one exists; with a count of 0 or 1
        // SetSubjectLines is not called.
        if (template.SubjectLinesCount > 1)
        {
            subjectLines = await ResolveSubjectLinesForSelectAsync(template, ct);
            if (!Current())
                return ShareTemplateSelectResult.Superseded();
        }

        // Tags is non-null here because only the Ok outcome remains and Ok always sets it; the
        // session is first changed after every await has passed.
        session.SelectTemplate(template, tagsOutcome.Tags!);
        if (subjectLines is not null)
            session.SetSubjectLines(subjectLines);

        return ShareTemplateSelectResult.Applied();
    }

    private async Task<TagResolveOutcome> ResolveTagsForSelectAsync(
        ShareTemplateResponse template,
        Func<bool> isCurrent,
        CancellationToken ct)
    {
        var tags = await _store.GetCustomTagsAsync(template.Id, ct);
        // A cached tag list is used even when online, so a refresh happens only when the store has
        // no rows for this template.
        if (tags.Count > 0)
            return TagResolveOutcome.Ok(tags);

        if (!template.HasCustomTags)
            return TagResolveOutcome.Ok(tags);

        if (_connectivity.IsConnected)
        {
            try
            {
                var refreshed = await _store.RefreshCustomTagsAsync(template.Id, ct);
                return TagResolveOutcome.Ok(refreshed);
            }
            catch (Exception ex)
            {
                // A failure is reported only for a still-current selection; a stale one becomes
                // Superseded without logging. Cancellation of ct also arrives here as an
                // exception.
                if (!isCurrent())
                    return TagResolveOutcome.Superseded();
                _logger.LogWarning(ex, "Custom tags failed for template {TemplateId}", template.Id);
                return TagResolveOutcome.Failed(UserFacingNetworkMessage.ForFailure(ex, OnlineTagsUnavailableFallback));
            }
        }

        // Offline with no cached tags for a template that declares tags: the selection fails with
        // the offline message.
        return TagResolveOutcome.Failed(OfflineTagsUnavailableMessage);
    }

    private async Task<List<ShareTemplateSubjectLineResponse>> ResolveSubjectLinesForSelectAsync(
        ShareTemplateResponse template,
        CancellationToken ct)
    {
        var lines = await _store.GetSubjectLinesAsync(template.Id, ct);
        // Returns the cached lines, or the empty list when offline, without a network call.
        if (lines.Count > 0 || !_connectivity.IsConnected)
            return lines;

        try
        {
            return await _store.RefreshSubjectLinesAsync(template.Id, ct);
        }
        catch (Exception ex)
        {
            // Subject lines are optional, so a refresh failure is logged at debug level and the
            // empty local list is returned.
            _logger.LogDebug(ex, "Subject lines optional fetch failed for {TemplateId}", template.Id);
            return lines;
        }
    }

    private enum TagResolveStatus { Ok, Failed, Superseded }

    private sealed class TagResolveOutcome
    {
        public TagResolveStatus Status { get; init; }
        public List<ShareTemplateCustomTagResponse>? Tags { get; init; }
        public string? ErrorMessage { get; init; }

        public static TagResolveOutcome Ok(List<ShareTemplateCustomTagResponse> tags) =>
            new() { Status = TagResolveStatus.Ok, Tags = tags };

        public static TagResolveOutcome Failed(string message) =>
            new() { Status = TagResolveStatus.Failed, ErrorMessage = message };

        public static TagResolveOutcome Superseded() =>
            new() { Status = TagResolveStatus.Superseded };
    }
}

public enum ShareTemplateSelectStatus
{
    Applied,
    Failed,
    Superseded
}

/// <summary>
/// The private constructor and three factories keep ErrorMessage set only for Failed; Superseded is
/// neither Succeeded nor IsFailed.
/// </summary>
public sealed class ShareTemplateSelectResult
{
    public ShareTemplateSelectStatus Status { get; }
    public string? ErrorMessage { get; }

    public bool Succeeded => Status == ShareTemplateSelectStatus.Applied;
    public bool IsFailed => Status == ShareTemplateSelectStatus.Failed;

    private ShareTemplateSelectResult(ShareTemplateSelectStatus status, string? errorMessage)
    {
        Status = status;
        ErrorMessage = errorMessage;
    }

    public static ShareTemplateSelectResult Applied() => new(ShareTemplateSelectStatus.Applied, null);
    public static ShareTemplateSelectResult Failed(string errorMessage) => new(ShareTemplateSelectStatus.Failed, errorMessage);
    public static ShareTemplateSelectResult Superseded() => new(ShareTemplateSelectStatus.Superseded, null);
}
