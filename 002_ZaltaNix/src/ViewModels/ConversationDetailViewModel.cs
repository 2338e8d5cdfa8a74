/*
 * Backs a single message thread view. InitializeAsync first shows the locally cached messages,
 * then syncs with the service and reloads, while marking the conversation as read at the same
 * time. A generation counter is bumped on each load, and every async continuation checks it, so
 * results from an older load never overwrite a newer one. Rows carry a date divider and a
 * show-time flag, worked out from the neighbouring messages. SendAsync clears the compose box at
 * once, restores it on failure and appends the sent message; list and conversation updates are
 * routed through the dispatcher.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Messaging;
using ZaltaNix.Services;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.ViewModels;

public sealed partial class ConversationDetailViewModel : BaseViewModel
{
    private readonly MessagingService _service;
    private readonly ILogger<ConversationDetailViewModel> _logger;
    private readonly System.Windows.Threading.Dispatcher _dispatcher;
    /// <summary>
    /// Incremented by each InitializeAsync. Every continuation compares the value it captured with
    /// this field and returns early when a later load has started.
    /// </summary>
    private int _loadGeneration;

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private bool _isSending;
    [ObservableProperty] private string _composeText = string.Empty;
    [ObservableProperty] private ObservableCollection<MessageRowItem> _messages = [];
    [ObservableProperty] private bool _canSend;
    [ObservableProperty] private bool _showEmptyThread;
    [ObservableProperty] private bool _showThread;

    public SinchConversationEntity? Conversation { get; private set; }
    public int ConversationId { get; private set; }

    /// <summary>
    /// Called with the refreshed entity after mark-as-read or a successful send, so the owner can
    /// replace its own copy.
    /// </summary>
    public Action<SinchConversationEntity>? OnConversationChanged { get; set; }

    public ConversationDetailViewModel(
        MessagingService service,
        ILogger<ConversationDetailViewModel> logger,
        System.Windows.Threading.Dispatcher dispatcher)
    {
        _service = service;
        _logger = logger;
        _dispatcher = dispatcher;
    }

    /// <summary>
    /// Sets identity, title and send state only; no messages are loaded here.
    /// </summary>
    public void Attach(SinchConversationEntity conversation)
    {
        Conversation = conversation;
        ConversationId = conversation.Id;
        Title = conversation.ContactName;
        UpdateCanSend();
    }

    public async Task InitializeAsync(SinchConversationEntity conversation, CancellationToken ct = default)
    {
        Attach(conversation);
        // For example, if a refresh starts while load 1 is awaiting sync, the field becomes 2, so
        // load 1 drops its results at its next check.
        var generation = ++_loadGeneration;
        IsLoading = true;
        UpdateThreadFlags();
        ClearError();

        // Mark-as-read starts before the fetch and runs concurrently. The finally block awaits it,
        // so this method does not finish before it, even on the early returns.
        var markTask = ApplyMarkAsReadAsync(conversation.Id, generation, ct);
        try
        {
            try
            {
                // The cached list is shown first and clears IsLoading, so the thread appears
                // before the network sync finishes.
                var cached = await _service.GetMessagesAsync(conversation.Id, ct).ConfigureAwait(true);
                if (generation != _loadGeneration)
                    return;

                await RunOnUiAsync(() =>
                {
                    if (generation != _loadGeneration)
                        return;
                    ReplaceMessages(cached);
                    IsLoading = false;
                });

                // A failed sync is reported as false rather than thrown; the list is still
                // reloaded below and the failure only sets the error text.
                var syncOk = await _service.SyncMessagesAsync(conversation.Id, ct).ConfigureAwait(true);

                if (generation != _loadGeneration)
                    return;

                var messages = await _service.GetMessagesAsync(conversation.Id, ct).ConfigureAwait(true);
                if (generation != _loadGeneration)
                    return;

                await RunOnUiAsync(() =>
                {
                    if (generation != _loadGeneration)
                        return;
                    ReplaceMessages(messages);
                    // If the sync failed and nothing is stored, a generic network error is shown;
                    // if cached messages exist, they stay visible with a could-not-refresh note.
                    if (!syncOk)
                        SetError(messages.Count == 0
                            ? UserFacingNetworkMessage.GenericNetwork
                            : UserFacingNetworkMessage.CouldNotRefresh);
                });
            }
            catch (Exception ex)
            {
                await RunOnUiAsync(() =>
                {
                    // The exception may come before the first replace, so IsLoading and the thread
                    // flags are reset here as well.
                    if (generation != _loadGeneration)
                        return;
                    IsLoading = false;
                    UpdateThreadFlags();
                    TrySetNetworkError(
                        ex,
                        _logger,
                        UserFacingNetworkMessage.GenericNetwork,
                        "Load messages error");
                });
            }
        }
        finally
        {
            await markTask.ConfigureAwait(true);
        }
    }

    private async Task ApplyMarkAsReadAsync(int conversationId, int generation, CancellationToken ct)
    {
        try
        {
            var updated = await _service.MarkConversationAsReadAsync(conversationId, ct).ConfigureAwait(true);
            // A null result leaves the current conversation as it is.
            if (updated is null || generation != _loadGeneration)
                return;

            await RunOnUiAsync(() =>
            {
                if (generation != _loadGeneration)
                    return;
                Conversation = updated;
                Title = updated.ContactName;
                OnConversationChanged?.Invoke(updated);
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Mark conversation {Id} as read failed", conversationId);
        }
    }

    /// <summary>
    /// Runs the action inline on the UI thread; otherwise it queues the action on the dispatcher
    /// and returns a task that completes once the action has run.
    /// </summary>
    private Task RunOnUiAsync(Action action)
    {
        if (_dispatcher.CheckAccess())
        {
            action();
            return Task.CompletedTask;
        }

        return _dispatcher.InvokeAsync(action).Task;
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        if (Conversation is null)
            return;

        // Reruns the full load with no cancellation token, which also bumps the generation and
        // discards any load still in flight.
        await InitializeAsync(Conversation).ConfigureAwait(true);
    }

    [RelayCommand]
    public async Task SendAsync()
    {
        // The trimmed text is sent, but the untrimmed original is kept in previous so that a
        // failure restores exactly what was typed.
        var text = ComposeText.Trim();
        // Checking IsSending blocks a second send while one is still pending.
        if (string.IsNullOrEmpty(text) || IsSending)
            return;

        IsSending = true;
        var previous = ComposeText;
        ComposeText = string.Empty;
        UpdateCanSend();
        ClearError();

        try
        {
            // Conversation must have been attached before a send, because it is dereferenced
            // without a check.
            var result = await _service.SendMessageAsync(Conversation!.Id, text).ConfigureAwait(true);
            if (result is not null)
            {
                // The conversation is re-read after sending, so the owner receives the stored
                // entity as it is after the send.
                var updated = await _service.GetConversationAsync(Conversation.Id).ConfigureAwait(true);
                await RunOnUiAsync(() =>
                {
                    AppendMessage(result);
                    if (updated is not null)
                    {
                        Conversation = updated;
                        OnConversationChanged?.Invoke(updated);
                    }
                });
            }
            else
            {
                ComposeText = previous;
                UpdateCanSend();
                SetError("Failed to send message. Check your connection and try again.");
            }
        }
        catch (Exception ex)
        {
            ComposeText = previous;
            UpdateCanSend();
            TrySetNetworkError(
                ex,
                _logger,
                "Failed to send message.",
                "Send message failed");
        }
        finally
        {
            IsSending = false;
            UpdateCanSend();
        }
    }

    private void UpdateCanSend()
    {
        // Whitespace-only text disables sending, which matches the trim check in SendAsync.
        CanSend = !IsSending && !string.IsNullOrWhiteSpace(ComposeText);
    }

    private void ReplaceMessages(List<SinchMessageEntity> messages)
    {
        // Assigns a new collection instead of mutating the old one, so the bound view gets a
        // single property change.
        Messages = new ObservableCollection<MessageRowItem>(BuildRows(messages));
        UpdateThreadFlags();
    }

    private void AppendMessage(SinchMessageEntity entity)
    {
        // The time shows only on the last message of a run. When the new message continues the
        // previous one, the old last row is rebuilt with its time hidden.
        var previous = Messages.Count > 0 ? Messages[^1].Entity : null;
        if (previous is not null && Messages.Count > 0
            && MessageDisplay.IsSequenced(entity.Sender, entity.SentAt, previous.Sender, previous.SentAt))
        {
            var last = Messages[^1];
            Messages[^1] = new MessageRowItem(last.Entity, last.DateDivider, false);
        }

        // The divider is decided against the previous last message's date, as BuildRows does.
        var divider = MessageDisplay.DateDivider(entity.SentAt, previous?.SentAt);
        Messages.Add(new MessageRowItem(entity, divider, showTime: true));
        UpdateThreadFlags();
    }

    private void UpdateThreadFlags()
    {
        ShowEmptyThread = !IsLoading && Messages.Count == 0;
        ShowThread = !IsLoading && Messages.Count > 0;
    }

    /// <summary>
    /// Each row's divider compares the message with the one before it, and its time is hidden when
    /// IsSequenced says the next message continues it. For example, with three messages that are
    /// sequenced in turn, only the third shows a time.
    /// </summary>
    private static List<MessageRowItem> BuildRows(IReadOnlyList<SinchMessageEntity> messages)
    {
        var rows = new List<MessageRowItem>(messages.Count);
        for (var i = 0; i < messages.Count; i++)
        {
            var entity = messages[i];
            var previous = i > 0 ? messages[i - 1] : null;
            var next = i < messages.Count - 1 ? messages[i + 1] : null;
            var divider = MessageDisplay.DateDivider(entity.SentAt, previous?.SentAt);
            var sequenced = MessageDisplay.IsSequenced(entity.Sender, entity.SentAt, next?.Sender, next?.SentAt);
            rows.Add(new MessageRowItem(entity, divider, !sequenced));
        }

        return rows;
    }

    /// <summary>
    /// These generated change hooks keep the derived flags (CanSend, ShowThread, ShowEmptyThread)
    /// current whenever their inputs change.
    /// </summary>
    partial void OnIsLoadingChanged(bool value) => UpdateThreadFlags();

    partial void OnIsSendingChanged(bool value) => UpdateCanSend();

    partial void OnComposeTextChanged(string value) => UpdateCanSend();
}
