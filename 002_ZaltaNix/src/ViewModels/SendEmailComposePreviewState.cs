/*
 * Holds the state of a campaign compose preview pane. This state covers the recipient options for
 * a switcher, the header labels and the HTML body returned by a server render call. Callers first
 * hand over a session with Attach. PrepareAsync then loads the recipient options and the Reply-To
 * address together and refreshes the labels, and RenderAsync asks the API to render the session's
 * selected template for the draft and the effective contact. Setting SelectedRecipient from
 * outside starts a new render, while reselection inside the class does not. Overlapping renders
 * are settled by a cancellation source and a generation counter, so a superseded render's result
 * or failure is dropped.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Helpers;
using ZaltaNix.Data;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;
using ZaltaNix.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.ViewModels;

/// <summary>Campaign compose live preview driven by one server-rendered HTML body.</summary>
public sealed partial class SendEmailComposePreviewState : ObservableObject
{
    private readonly IZaltaNixApi _api;
    private readonly EmailListDataService _emailLists;
    private readonly ISettingsService _settings;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly ILogger _logger;

    /// <summary>
    /// Cancelled when a newer render starts or when Cancel runs.
    /// </summary>
    private CancellationTokenSource? _renderCts;
    /// <summary>
    /// Bumped once per render. A finished render applies its result only if its captured number
    /// still matches: if render 3 returns after render 4 has started, render 3 is discarded.
    /// </summary>
    private int _renderGeneration;
    /// <summary>
    /// Key of the audience whose options are loaded, so unchanged list audiences are not fetched
    /// again. It is null for chip recipients.
    /// </summary>
    private string? _loadedAudienceKey;
    private SendEmailComposeSession? _session;
    private SendEmailComposePreviewRecipient? _selectedRecipient;
    /// <summary>
    /// Stays true until Attach sets it. When it is false, RenderAsync shows the not-connected
    /// message instead of calling the API.
    /// </summary>
    private bool _isOnline = true;

    public ObservableCollection<SendEmailComposePreviewRecipient> RecipientOptions { get; } = new();

    /// <summary>
    /// The public setter renders. Code in this class calls SetSelectedRecipient with render false
    /// when it must not.
    /// </summary>
    public SendEmailComposePreviewRecipient? SelectedRecipient
    {
        get => _selectedRecipient;
        set => SetSelectedRecipient(value, render: true);
    }

    [ObservableProperty] private bool _showRecipientSwitcher;
    [ObservableProperty] private string _from = string.Empty;
    [ObservableProperty] private string _replyTo = string.Empty;
    [ObservableProperty] private string _to = "No recipients yet";
    [ObservableProperty] private string _cc = string.Empty;
    [ObservableProperty] private string _bcc = string.Empty;
    [ObservableProperty] private string _subject = string.Empty;
    [ObservableProperty] private string? _html;
    [ObservableProperty] private bool _isUpdating;
    [ObservableProperty] private string? _error;

    /// <summary>
    /// HTML takes priority over an error, so an earlier preview stays visible while re-rendering or
    /// after a failed re-render. The loading state shows only when there is neither HTML nor an
    /// error.
    /// </summary>
    public bool HasHtml => !string.IsNullOrWhiteSpace(Html);
    public bool HasError => !string.IsNullOrWhiteSpace(Error);
    public bool ShowLoading => !HasHtml && !HasError && IsUpdating;
    public bool ShowError => HasError && !HasHtml;

    public SendEmailComposePreviewState(
        IZaltaNixApi api,
        EmailListDataService emailLists,
        ISettingsService settings,
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        ILogger logger)
    {
        _api = api;
        _emailLists = emailLists;
        _settings = settings;
        _dbFactory = dbFactory;
        _logger = logger;
    }

    /// <summary>
    /// Required before the other methods do anything, since they return early without a session. It
    /// neither loads options nor renders.
    /// </summary>
    public void Attach(SendEmailComposeSession session, bool isOnline)
    {
        ArgumentNullException.ThrowIfNull(session);
        _session = session;
        _isOnline = isOnline;
    }

    public void Reset()
    {
        // Cancelling first makes an in-flight render see its token cancelled, so it returns
        // without refilling the cleared pane.
        Cancel();
        // Forces the next refresh to reload options.
        _loadedAudienceKey = null;
        _session = null;
        RecipientOptions.Clear();
        SetSelectedRecipient(null, render: false);
        ShowRecipientSwitcher = false;
        From = string.Empty;
        ReplyTo = string.Empty;
        To = "No recipients yet";
        Cc = string.Empty;
        Bcc = string.Empty;
        Subject = string.Empty;
        Html = null;
        Error = null;
        IsUpdating = false;
        NotifyPaneState();
    }

    public void Cancel()
    {
        _renderCts?.Cancel();
        _renderCts?.Dispose();
        _renderCts = null;
    }

    public async Task PrepareAsync(CancellationToken ct = default)
    {
        // Both loads run concurrently. The labels are refreshed after both finish.
        await Task.WhenAll(
            RefreshRecipientOptionsAsync(ct),
            LoadReplyToAsync(ct));
        UpdateHeaderLabels();
    }

    public async Task RefreshRecipientOptionsAsync(CancellationToken ct = default)
    {
        if (_session is null) return;

        var key = AudienceKey(_session);
        SendEmailComposePreviewRecipient? previous;
        // With two or more lists, options come from the session's merge preview, but only when its
        // list ids match the session's current ids. Otherwise the options are empty.
        if (_session.AttachedLists.Count >= 2)
        {
            if (_loadedAudienceKey != key)
            {
                _loadedAudienceKey = key;
                var merge = _session.ListMergePreview;
                var contacts = merge is not null &&
                               IntIdSequence.Equal(merge.ListIds, _session.EmailListIds)
                    ? merge.Contacts
                    : Array.Empty<SendEmailComposePreviewRecipient>();
                ReplaceOptions(contacts);
            }
        }
        else if (_session.AttachedList is { } listSummary)
        {
            if (_loadedAudienceKey != key)
            {
                // Fetches at most SwitcherLimit subscribers. The key is stored only after an
                // uncancelled fetch, so a cancelled load is retried on the next refresh.
                var first100 = await _emailLists.GetSubscribersAsync(listSummary.Id, null, SendEmailComposePreviewRecipients.SwitcherLimit, ct);
                if (ct.IsCancellationRequested) return;
                _loadedAudienceKey = key;
                ReplaceOptions(SendEmailComposePreviewRecipients.FromSubscribers(first100));
            }
        }
        else
        {
            // Chip recipients are always rebuilt. Clearing the key makes a later switch back to a
            // list reload.
            _loadedAudienceKey = null;
            ReplaceOptions(SendEmailComposePreviewRecipients.FromContacts(_session.Recipients));
        }

        // Keeps the current selection if an equal option still exists, otherwise takes the first
        // option, or null when there are none. With [A,B,C] and B selected, B stays; after a
        // switch to [D,E], D is selected.
        var selected = SelectedRecipient;
        previous = selected is null
            ? null
            : RecipientOptions.FirstOrDefault(o => o.Equals(selected));
        if (previous is null && RecipientOptions.Count > 0)
            previous = RecipientOptions[0];

        // Refreshing the options never starts a render by itself.
        SetSelectedRecipient(previous, render: false);
        // A switcher only helps when there are at least two choices.
        ShowRecipientSwitcher = RecipientOptions.Count > 1;
        UpdateHeaderLabels();
    }

    public int? EffectiveUserContactId =>
        _session is null
            ? null
            : SendEmailComposePreviewRecipients.EffectiveUserContactId(
                SelectedRecipient,
                _session.RecipientContactIds,
                RecipientOptions);

    public async Task LoadReplyToAsync(CancellationToken ct = default)
    {
        // Cleared first, so a missing user or a failed lookup leaves it empty rather than stale.
        ReplyTo = string.Empty;
        if (_settings.UserId is not { } userId) return;

        try
        {
            // Uses a short-lived context and reads only the Email column, with no tracking.
            await using var db = await _dbFactory.CreateDbContextAsync(ct);
            var email = await db.Users.AsNoTracking()
                .Where(u => u.Id == userId)
                .Select(u => u.Email)
                .FirstOrDefaultAsync(ct);
            if (!string.IsNullOrWhiteSpace(email))
                ReplyTo = email;
        }
        catch (Exception ex)
        {
            // The preview continues without a Reply-To.
            _logger.LogDebug(ex, "Preview Reply-To lookup failed");
        }
    }

    /// <summary>Calls campaign preview-render and replaces the right pane if the request is still current.</summary>
    public async Task RenderAsync()
    {
        if (_session?.SelectedTemplate is null) return;

        // Only Error changes here, so any HTML already shown stays visible.
        if (!_isOnline)
        {
            Error = UserFacingNetworkMessage.NotConnected;
            NotifyPaneState();
            return;
        }

        _renderCts?.Cancel();
        _renderCts = new CancellationTokenSource();
        var ct = _renderCts.Token;
        // The generation and the contact id are captured before the await, so later selection
        // changes cannot alter this request.
        var generation = Interlocked.Increment(ref _renderGeneration);
        var previewContactId = EffectiveUserContactId;

        IsUpdating = true;
        Error = null;
        NotifyPaneState();

        try
        {
            var template = _session.SelectedTemplate;
            var request = SendEmailComposeCampaignPayload.Preview(
                _session.Draft,
                previewContactId);

            var render = await _api.RenderShareTemplateAsync(template.Id, request);
            // The token is not passed to the API call, so a superseded request still completes and
            // its result is dropped here.
            if (ct.IsCancellationRequested || generation != _renderGeneration) return;

            ApplyRender(render);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            // A failure of a superseded render is ignored.
            if (generation != _renderGeneration) return;
            _logger.LogDebug(ex, "Full preview render failed");
            Error = UserFacingNetworkMessage.ForFailure(ex, "Couldn't render preview.");
        }
        finally
        {
            // Only the current render clears IsUpdating, so an older one finishing cannot hide a
            // newer render's loading state.
            if (generation == _renderGeneration)
                IsUpdating = false;
            NotifyPaneState();
        }
    }

    private void ApplyRender(ShareTemplateRenderResponse render)
    {
        // Prefers Html, then Content. An empty string leaves HasHtml false.
        Html = render.Html ?? render.Content ?? string.Empty;
        From = SendEmailComposePreviewRecipients.FormatFrom(render.FromName, render.FromAddress);
        // Uses the server subject when present, else the draft subject or a placeholder.
        if (!string.IsNullOrWhiteSpace(render.Subject))
            Subject = render.Subject;
        else
            Subject = FallbackSubject();
        UpdateHeaderLabels();
    }

    private void ReplaceOptions(
        IReadOnlyList<SendEmailComposePreviewRecipient> options)
    {
        // Updates the same collection in place, so bound views keep their instance.
        RecipientOptions.Clear();
        foreach (var option in options)
            RecipientOptions.Add(option);
    }

    private void SetSelectedRecipient(
        SendEmailComposePreviewRecipient? recipient,
        bool render)
    {
        // An equal value is a no-op: no notification, label update or render.
        if (Equals(_selectedRecipient, recipient)) return;
        _selectedRecipient = recipient;
        OnPropertyChanged(nameof(SelectedRecipient));
        UpdateHeaderLabels();
        if (render)
            _ = RenderAsync();
    }

    private void UpdateHeaderLabels()
    {
        // The summary draws on the selection, the options and the attached lists' names, with null
        // names when there is no session.
        To = SendEmailComposePreviewRecipients.ToSummary(
            SelectedRecipient,
            RecipientOptions,
            _session is null
                ? null
                : SendEmailListAudienceSummary.CanvasNames(_session.AttachedLists));

        var template = _session?.SelectedTemplate;
        Cc = template?.CcRecipients is { Count: > 0 } cc
            ? string.Join(", ", cc)
            : string.Empty;
        Bcc = template?.BccRecipients is { Count: > 0 } bcc
            ? string.Join(", ", bcc)
            : string.Empty;

        // Fills the subject only when it is blank, so a server-rendered subject is not
        // overwritten.
        if (string.IsNullOrWhiteSpace(Subject))
            Subject = FallbackSubject();
    }

    /// <summary>
    /// Lists 4 and 7 with UniqueCount 120 give "merge:4,7:120". Without a merge preview the count
    /// is -1, so the key changes once a preview arrives and the options reload. A single list 9
    /// gives "list:9".
    /// </summary>
    private static string AudienceKey(SendEmailComposeSession session)
    {
        if (session.AttachedLists.Count >= 2)
        {
            var ids = string.Join(",", session.EmailListIds);
            var uq = session.ListMergePreview?.UniqueCount ?? -1;
            return $"merge:{ids}:{uq}";
        }

        if (session.AttachedList is { } single)
            return $"list:{single.Id}";

        return "chips:" + string.Join(",", session.RecipientContactIds);
    }

    private string FallbackSubject()
    {
        var draft = _session?.Subject;
        // Blank or whitespace draft subjects become "(No subject)".
        return string.IsNullOrWhiteSpace(draft) ? "(No subject)" : draft;
    }

    private void NotifyPaneState()
    {
        // These are computed properties, so they are raised together whenever their inputs change.
        OnPropertyChanged(nameof(HasHtml));
        OnPropertyChanged(nameof(HasError));
        OnPropertyChanged(nameof(ShowLoading));
        OnPropertyChanged(nameof(ShowError));
    }

    /// <summary>
    /// Each of the three inputs to the pane state re-raises the derived flags.
    /// </summary>
    partial void OnHtmlChanged(string? value) => NotifyPaneState();

    partial void OnIsUpdatingChanged(bool value) => NotifyPaneState();

    partial void OnErrorChanged(string? value) => NotifyPaneState();

    /// <summary>
    /// Retry simply runs a fresh render through the same generation logic.
    /// </summary>
    [RelayCommand]
    private Task RetryAsync() => RenderAsync();
}
