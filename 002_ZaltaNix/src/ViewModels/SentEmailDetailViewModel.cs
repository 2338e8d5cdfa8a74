/*
 * Backs the detail view for one sent email: message metadata is fetched first, then the raw HTML
 * body and the event history load separately so the metadata can appear without waiting for them.
 * InitializeAsync records the id, optionally shows a matching seed message, and calls ReloadAsync,
 * which starts the HTML load without awaiting it and loads history when the history tab is
 * selected. Each reload cancels the previous one through a shared cancellation source whose token
 * is passed to the loads it starts. History loads also use a generation counter so that only the
 * newest request writes results. The selected tab decides which pane loads.
 */
namespace ZaltaNix.ViewModels;

using System.Collections.ObjectModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Contracts;
using Helpers;
using Models.SentEmails;
using Services;

public sealed partial class SentEmailDetailViewModel : BaseViewModel
{
    private readonly SentEmailsService _service;
    private readonly ISettingsService _settings;
    private readonly ILogger<SentEmailDetailViewModel> _logger;
    private readonly Dispatcher _dispatcher;
    /// <summary>
    /// Zero or negative means no message is set; every load and refresh method returns early in
    /// that case.
    /// </summary>
    private int _messageId;
    /// <summary>
    /// Owned by the current ReloadAsync. Its token is handed to the HTML and history loads started
    /// there, so a newer reload cancels them too.
    /// </summary>
    private CancellationTokenSource? _loadCts;
    private CancellationTokenSource? _historyCts;
    /// <summary>
    /// Incremented by each history load. A load whose captured value no longer matches discards its
    /// results and error, because a newer load owns them.
    /// </summary>
    private int _historyGeneration;
    /// <summary>
    /// Set once the body has been fetched or has failed. No member here clears it, so later
    /// LoadHtmlAsync calls return at once.
    /// </summary>
    private bool _didLoadContent;
    /// <summary>
    /// Once true, RefreshAfterListReloadAsync refreshes history even when the history tab is not
    /// selected.
    /// </summary>
    private bool _didLoadHistory;

    public SentEmailDetailViewModel(
        SentEmailsService service,
        ISettingsService settings,
        ILogger<SentEmailDetailViewModel> logger,
        Dispatcher dispatcher)
    {
        _service = service;
        _settings = settings;
        _logger = logger;
        _dispatcher = dispatcher;
        Title = "Sent Email";
    }

    public int MessageId => _messageId;

    /// <summary>
    /// Only ApplyMessage sets this. It is not a generated property, so ApplyMessage raises the
    /// change notification itself.
    /// </summary>
    public SentEmailMessageResponse? Message { get; private set; }

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private bool _hasMessage;
    [ObservableProperty] private string _subjectDisplay = string.Empty;
    [ObservableProperty] private string _statusDisplay = string.Empty;
    [ObservableProperty] private string _fromDisplay = string.Empty;
    [ObservableProperty] private string _replyToDisplay = string.Empty;
    [ObservableProperty] private string _toDisplay = string.Empty;
    [ObservableProperty] private string _createdDisplay = string.Empty;
    [ObservableProperty] private string? _htmlBody;
    [ObservableProperty] private bool _isLoadingHtml;
    [ObservableProperty] private bool _isLoadingHistory;
    [ObservableProperty] private ObservableCollection<SentEmailWebhookResponse> _history = new();
    [ObservableProperty] private bool _historyEmpty;
    [ObservableProperty] private bool _showSendEmail;
    [ObservableProperty] private bool _showBack;
    [ObservableProperty] private bool _hasReplyTo;
    [ObservableProperty] private bool _showContentUnavailable;
    [ObservableProperty] private int _selectedTabIndex;
    [ObservableProperty] private bool _showContentTab = true;
    [ObservableProperty] private bool _showHistoryTab;

    public async Task InitializeAsync(
        int messageId,
        SentEmailMessageResponse? seed = null,
        CancellationToken ct = default)
    {
        _messageId = messageId;
        // The seed is applied only when its Id matches, so cached list data can show before the
        // fetch finishes.
        if (seed is not null && seed.Id == messageId)
            ApplyMessage(seed);

        await ReloadAsync();
    }

    [RelayCommand]
    public async Task ReloadAsync()
    {
        if (_messageId <= 0)
            return;

        // The old source is cancelled before it is replaced, so in-flight calls holding its token
        // stop. It is disposed only after the new source is in place.
        var previous = _loadCts;
        previous?.Cancel();
        _loadCts = new CancellationTokenSource();
        previous?.Dispose();
        var token = _loadCts.Token;
        IsLoading = true;
        ClearError();

        try
        {
            // When offline, this sets an error and returns. Any seeded fields and HasMessage stay
            // as they were.
            if (!_service.IsOnline)
            {
                SetError(UserFacingNetworkMessage.NotConnected);
                IsLoading = false;
                return;
            }

            // ConfigureAwait(true) resumes on the captured context, so the property setters below
            // run on the UI thread.
            var message = await _service.GetMessageAsync(_messageId, token).ConfigureAwait(true);
            // The fetch can finish just as a newer reload cancels this one. Throwing here stops an
            // older message from overwriting newer state.
            token.ThrowIfCancellationRequested();
            ApplyMessage(message);
            HasMessage = true;
            IsLoading = false;

            // Start HTML load without awaiting; show metadata immediately.
            _ = LoadHtmlAsync(token);

            // Index 1 is the history tab. Passing force restarts any running history load, linked
            // to this reload's token.
            if (SelectedTabIndex == 1)
                _ = LoadHistoryAsync(token, true);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Cancellation is swallowed because a newer reload owns the state. Any other failure
            // becomes a user-facing error, and the loading state ends.
            await _dispatcher.InvokeAsync(() =>
            {
                TrySetNetworkError(ex, _logger, UserFacingNetworkMessage.GenericNetwork, "Load sent email failed");
                IsLoading = false;
            });
        }
    }

    public async Task RefreshAfterListReloadAsync()
    {
        // Skipped while a full reload is running, since that reload already fetches fresh data.
        if (_messageId <= 0 || IsLoading)
            return;

        await RefreshMetadataAsync();

        if (SelectedTabIndex == 1 || _didLoadHistory)
            await LoadHistoryAsync(force: true);
    }

    private async Task RefreshMetadataAsync()
    {
        // Unlike ReloadAsync, this does not cancel other loads, and it reports no errors. When
        // offline, or when the fetch fails, the current display is kept.
        if (!_service.IsOnline)
            return;

        try
        {
            var message = await _service.GetMessageAsync(_messageId).ConfigureAwait(true);
            ApplyMessage(message);
            HasMessage = true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Refresh sent email {Id} metadata failed", _messageId);
        }
    }

    public async Task LoadHtmlAsync(CancellationToken ct = default)
    {
        // Returns when the body is already loaded or a load is in progress.
        if (_messageId <= 0 || _didLoadContent || IsLoadingHtml)
            return;

        IsLoadingHtml = true;
        ShowContentUnavailable = false;
        try
        {
            var raw = await _service.GetRawHtmlAsync(_messageId, ct).ConfigureAwait(true);

            // A blank or whitespace body shows the content-unavailable placeholder instead of an
            // empty page.
            if (string.IsNullOrWhiteSpace(raw))
            {
                HtmlBody = null;
                ShowContentUnavailable = true;
            }
            else
            {
                HtmlBody = raw;
                ShowContentUnavailable = false;
            }

            _didLoadContent = true;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            // A failure also marks the content as loaded, so it is not retried automatically. Only
            // a cancellation of this call's own token leaves it unloaded.
            _logger.LogWarning(ex, "Raw HTML load failed for {Id}", _messageId);
            HtmlBody = null;
            ShowContentUnavailable = true;
            _didLoadContent = true;
        }
        finally
        {
            // This is cleared before the retry below. Otherwise the retry would hit the
            // in-progress guard and return without loading.
            IsLoadingHtml = false;
        }

        // A superseded load leaves content unloaded; the current load fetches it instead.
        if (!_didLoadContent && ct.IsCancellationRequested && _loadCts is { IsCancellationRequested: false } current)
            await LoadHtmlAsync(current.Token);
    }

    public async Task LoadHistoryAsync(CancellationToken ct = default, bool force = false)
    {
        if (_messageId <= 0)
            return;

        // Without force, a request made while a load is running is dropped. With force, the
        // running load is cancelled and replaced.
        if (IsLoadingHistory && !force)
            return;

        var previous = _historyCts;
        previous?.Cancel();
        // The source is linked when the caller passes a cancellable token, so cancelling the
        // reload also cancels history. Tab switches and list refreshes get a standalone source.
        _historyCts = ct.CanBeCanceled
            ? CancellationTokenSource.CreateLinkedTokenSource(ct)
            : new CancellationTokenSource();
        previous?.Dispose();

        // For example, load A takes 3 and load B takes 4. When A's fetch returns, 3 ≠ 4, so A
        // returns without touching History, and B clears IsLoadingHistory later.
        var generation = ++_historyGeneration;
        var token = _historyCts.Token;
        IsLoadingHistory = true;

        try
        {
            var events = await _service.GetHistoryAsync(_messageId, token).ConfigureAwait(true);
            if (generation != _historyGeneration)
                return;

            token.ThrowIfCancellationRequested();

            var list = new List<SentEmailWebhookResponse>(events);

            // Backfill recipient domain from the primary recipient.
            var domain = EmailDomain(Message?.PrimaryRecipientEmail);
            if (domain is not null)
            {
                foreach (var row in list)
                    row.RecipientDomain ??= domain;
            }

            // Synthesize a "Created" row.
            if (Message?.CreatedAt is { } createdAt)
            {
                // Falls back through the reply-to name and the from name, then the fixed text.
                var sender = FirstNonEmpty(Message.GetReplyToName(), Message.FromName) ?? "ZaltaNix";
                // Id -1 sets this row apart from fetched events. The list is re-sorted descending
                // by SortKey only when this row is added; otherwise the server order is kept.
                list.Add(new SentEmailWebhookResponse
                {
                    Id = -1,
                    Event = "Created",
                    EventAt = createdAt,
                    EventTimestamp = createdAt.ToUnixTimeSeconds(),
                    DetailOverride = $"{sender} created the message.",
                });
                list = list.OrderByDescending(r => r.SortKey).ToList();
            }

            if (generation != _historyGeneration)
                return;

            // The collection is replaced as a whole, so the binding gets one change notification
            // rather than one per row.
            History = new ObservableCollection<SentEmailWebhookResponse>(list);
            HistoryEmpty = History.Count == 0;
            _didLoadHistory = true;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            if (generation != _historyGeneration)
                return;

            _logger.LogWarning(ex, "Webhook history failed for {Id}", _messageId);
            // The previous History is left in place, and HistoryEmpty is recomputed from what is
            // still shown.
            HistoryEmpty = History.Count == 0;
            SetError("Couldn't load message history.");
        }
        finally
        {
            // Only the newest load clears the flag, so an older load finishing does not hide the
            // spinner of a newer one.
            if (generation == _historyGeneration)
                IsLoadingHistory = false;
        }
    }

    private void ApplyMessage(SentEmailMessageResponse message)
    {
        Message = message;
        OnPropertyChanged(nameof(Message));
        SubjectDisplay = message.ListSubtitle;
        StatusDisplay = message.StatusDisplay;
        FromDisplay = FormatPerson(message.FromName, message.EffectiveFromEmail);
        var replyToEmail = message.GetReplyToEmail();
        HasReplyTo = !string.IsNullOrWhiteSpace(replyToEmail);
        // The reply-to text is empty when there is no reply-to address.
        ReplyToDisplay = HasReplyTo ? FormatPerson(message.GetReplyToName(), replyToEmail) : string.Empty;
        ToDisplay = message.DisplayTo;
        CreatedDisplay = message.CreatedDisplay;
        // Send Email opens compose for the recipient's contact, so it needs one and the permission.
        ShowSendEmail = _settings.CanSendEmails && message.ComposeContactId is not null;
    }

    private static string FormatPerson(string? name, string? email)
    {
        if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(email))
            return $"{name} <{email}>";
        if (!string.IsNullOrWhiteSpace(email))
            return email!;
        if (!string.IsNullOrWhiteSpace(name))
            return name!;
        return "—";
    }

    /// <summary>
    /// Returns null when both values are blank, so the caller's own fallback applies.
    /// </summary>
    private static string? FirstNonEmpty(string? first, string? second)
    {
        if (!string.IsNullOrWhiteSpace(first))
            return first;
        if (!string.IsNullOrWhiteSpace(second))
            return second;
        return null;
    }

    private static string? EmailDomain(string? email)
    {
        // A null email gives -1 and so null. "user@" gives null because the '@' is the last
        // character, and text without '@' also gives null.
        var at = email?.LastIndexOf('@') ?? -1;
        return at < 0 || at >= email!.Length - 1 ? null : email[(at + 1)..];
    }

    /// <summary>
    /// Index 0 is content and 1 is history. Any other value hides both panes and takes the history
    /// branch.
    /// </summary>
    partial void OnSelectedTabIndexChanged(int value)
    {
        ShowContentTab = value == 0;
        ShowHistoryTab = value == 1;

        if (value == 0)
        {
            // Once the body has loaded, this call returns at once.
            _ = LoadHtmlAsync();
        }
        else
        {
            // History is forced, so each switch to the history tab fetches it again.
            _ = LoadHistoryAsync(force: true);
        }
    }
}
