/*
 * Backs the email compose canvas. It keeps a SendEmailComposeSession and copies its state into
 * bindable properties through RefreshFromSession, asks the view to navigate through delegate
 * properties, and renders a debounced server-side preview. It also checks a US-state requirement
 * on recipients before sending and sends the campaign in a retry loop. The expected order is
 * constructor, Initialize, then HydratePrefillAsync. After that, each command changes Session,
 * calls RefreshFromSession and usually schedules a preview; Detach undoes the connectivity
 * subscription and cancels pending work. Two generation counters make sure that only the newest
 * async gate check or preview render is applied.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;
using ZaltaNix.Services;
using Microsoft.EntityFrameworkCore;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Refit;
using ApiException = Refit.ApiException;

namespace ZaltaNix.ViewModels;

public sealed partial class SendEmailComposeViewModel : BaseViewModel
{
    private readonly IConnectivityService _connectivity;
    private readonly UserContactDataService _contacts;
    private readonly EmailListDataService _emailLists;
    private readonly IZaltaNixApi _api;
    private readonly PresentationDataService _presentations;
    private readonly ISettingsService _settings;
    private readonly ITransientSuccessFeedback _successFeedback;
    private readonly IAppDialogs _dialogs;
    private readonly ITeamCapabilitiesService _teamCapabilities;
    private readonly ILogger<SendEmailComposeViewModel> _logger;
    /// <summary>
    /// Incremented by every RefreshUsStateGateAsync call. A finished evaluation applies its result
    /// only while this still equals the value it took, so the newest call wins.
    /// </summary>
    private int _usStateGateGeneration;
    /// <summary>
    /// Owned by RunPreviewAsync, which cancels and disposes the previous source before creating a
    /// new one. Detach and ResetAfterSend cancel it and set it to null.
    /// </summary>
    private CancellationTokenSource? _previewCts;
    /// <summary>
    /// Incremented per preview run and by ResetAfterSend. A render result, an error or the end of
    /// loading is applied only when the run's captured generation still matches, so late responses
    /// from older runs are dropped.
    /// </summary>
    private int _previewGeneration;
    /// <summary>
    /// Makes HydratePrefillAsync run once per Initialize. ResetAfterSend sets it to true so a
    /// cleared canvas is not refilled from the old prefill.
    /// </summary>
    private bool _didHydratePrefill;
    private SendEmailComposeRecipientPrepare? _recipientPrepare;
    /// <summary>
    /// False until RecipientsSetChanged records its first snapshot. Initialize clears it so the
    /// first refresh after opening always rebuilds the expandable list.
    /// </summary>
    private bool _hasRecipientsSnapshot;

    public const string PreviewFooterOffline = "Connect to the internet to see a live preview.";
    public const string PreviewFooterPersonalize = "Updates as you personalize.";
    /// <summary>
    /// Prefixed to the user-facing failure text in RunPreviewAsync's error branch; PreviewFooter
    /// then shows the combined text.
    /// </summary>
    public const string PreviewFooterFailedPrefix = "Preview couldn't update: ";
    public const string SubjectLockedFooter = "This template's subject can't be edited.";
    /// <summary>
    /// Returned by BuildTemplateFooter while CanOpenTemplate is false, which means no recipients
    /// are selected.
    /// </summary>
    public const string TemplateLockedUntilRecipientsFooter = "Add a recipient first.";
    public const string TemplateChooseFooter = "Choose a template to see personalization and sharing options.";

    [ObservableProperty]
    private bool _hasSelectedTemplate;

    [ObservableProperty]
    private string? _recipientsFooter;

    [ObservableProperty]
    private bool _hasRecipientsFooter;

    /// <summary>
    /// Set by ApplyRecipientsFooter. It is true when the footer blocks sending, from a US-state
    /// message or bounce-blocked recipients with verification available, and false when the footer
    /// is only advice.
    /// </summary>
    [ObservableProperty]
    private bool _isHardBlockRecipientsFooter;

    [ObservableProperty]
    private string? _templateFooter;

    [ObservableProperty]
    private bool _hasTemplateFooter;

    [ObservableProperty]
    private string? _subjectFooter;

    [ObservableProperty]
    private bool _hasSubjectFooter;

    [ObservableProperty]
    private string? _statusMessage;

    [ObservableProperty]
    private bool _showStatusMessage;

    /// <summary>
    /// Mirrors Session.CanSend. The send button actually uses IsSendEnabled, which also needs
    /// IsOnline and !IsSending.
    /// </summary>
    [ObservableProperty]
    private bool _canSend;

    [ObservableProperty]
    private bool _isDirty;

    [ObservableProperty]
    private bool _showPersonalize;

    [ObservableProperty]
    private bool _showShareLinks;

    [ObservableProperty]
    private bool _showFragments;

    [ObservableProperty]
    private bool _showPreview;

    [ObservableProperty]
    private string _fragmentsSummary = "Select fragments";

    [ObservableProperty]
    private string? _fragmentsFooter;

    [ObservableProperty]
    private bool _hasFragmentsFooter;

    [ObservableProperty]
    private string _fragmentsSelectButtonTitle = "Select Fragments";

    /// <summary>
    /// True only when there is more than one subject line, so a single subject line gets no picker.
    /// </summary>
    [ObservableProperty]
    private bool _hasSubjectLines;

    [ObservableProperty]
    private string _shareLinksSummary = "Add files";

    [ObservableProperty]
    private bool _showShareLinksEmpty;

    [ObservableProperty]
    private bool _showShareLinksSelection;

    [ObservableProperty]
    private bool _showRemoveAllLinks;

    [ObservableProperty]
    private string? _personalizeFooter;

    [ObservableProperty]
    private bool _hasPersonalizeFooter;

    /// <summary>
    /// Guards ExecuteSendAsync against re-entry and feeds IsSendEnabled; it is reset in a finally
    /// block so a failure cannot leave it stuck.
    /// </summary>
    [ObservableProperty]
    private bool _isSending;

    [ObservableProperty]
    private bool _isPreviewLoading;

    [ObservableProperty]
    private string? _previewHtml;

    [ObservableProperty]
    private string? _previewError;

    [ObservableProperty]
    private bool _hasPreviewError;

    [ObservableProperty]
    private bool _hasPreviewHtml;

    [ObservableProperty]
    private string? _templateImageUrl;

    [ObservableProperty]
    private bool _showCancel;

    /// <summary>
    /// Only has a visible effect while CanExpandRecipients is also true; see
    /// ShowRecipientsExpandedList.
    /// </summary>
    [ObservableProperty]
    private bool _isRecipientsExpanded;

    /// <summary>
    /// True only when individual recipients are chosen and no list is attached; set in
    /// SyncRecipientsExpandState.
    /// </summary>
    [ObservableProperty]
    private bool _canExpandRecipients;

    /// <summary>Routed by the view: navigate to recipients picker.</summary>
    public Action? RequestOpenRecipients { get; set; }

    /// <summary>Routed by the view: navigate to template browser.</summary>
    public Action? RequestOpenTemplates { get; set; }

    /// <summary>Routed by the view: open file picker overlay.</summary>
    public Action? RequestOpenFilePicker { get; set; }

    /// <summary>Routed by the view: open space picker overlay.</summary>
    public Action? RequestOpenSpacePicker { get; set; }

    /// <summary>Routed by the view: show send confirmation (schedule or now).</summary>
    public Func<Task>? RequestSendDialog { get; set; }

    /// <summary>Routed by the view: replace compose content with the full-page preview.</summary>
    public Action? RequestShowPreview { get; set; }

    /// <summary>Routed by the view: open the fragments picker overlay.</summary>
    public Action? RequestOpenFragmentsPicker { get; set; }

    /// <summary>True when the recipients panel shows its expanded list.</summary>
    public bool ShowRecipientsExpandedList => IsRecipientsExpanded && CanExpandRecipients;

    /// <summary>Header action: toggle the recipients list when it can expand, else open recipients.</summary>
    public IRelayCommand ToNamesCommand =>
        CanExpandRecipients ? ToggleRecipientsExpandedCommand : OpenRecipientsCommand;

    /// <summary>
    /// Starts as a session built from null until Initialize replaces it with one built from the
    /// prefill or the blank prefill.
    /// </summary>
    public SendEmailComposeSession Session { get; private set; } = new(null);

    [ObservableProperty]
    private bool _isOnline = true;

    [ObservableProperty]
    private string _toSummary = "Add Recipients";

    [ObservableProperty]
    private string _templateSummary = "Choose Template";

    [ObservableProperty]
    private string _subject = string.Empty;

    [ObservableProperty]
    private bool _isSubjectEditable = true;

    /// <summary>
    /// Not source-generated, so NotifyPreviewChrome raises its change after setting
    /// TemplateImageUrl.
    /// </summary>
    public bool HasTemplateImage => !string.IsNullOrWhiteSpace(TemplateImageUrl);

    /// <summary>
    /// These collections are rebuilt by the Rebuild* helpers. Each helper clears its collection and
    /// re-adds items from the matching Session list, so the session stays the single source of
    /// truth.
    /// </summary>
    public ObservableCollection<SendEmailComposeRecipient> RecipientDetails { get; } = [];
    public ObservableCollection<SendEmailComposeTagFieldItem> TagFields { get; } = [];
    public ObservableCollection<ShareTemplateSubjectLineResponse> SubjectLines { get; } = [];
    public ObservableCollection<SendEmailComposePresentationSelection> SelectedFiles { get; } = [];
    public ObservableCollection<SendEmailComposeSpaceSelection> SelectedSpaces { get; } = [];
    public ObservableCollection<SendEmailComposeEmailFragmentSelection> SelectedFragments { get; } = [];

    public SendEmailComposeViewModel(
        IConnectivityService connectivity,
        UserContactDataService contacts,
        EmailListDataService emailLists,
        IZaltaNixApi api,
        PresentationDataService presentations,
        ISettingsService settings,
        IDbContextFactory<ZaltaNix.Data.ZaltaNixDbContext> dbFactory,
        ITransientSuccessFeedback successFeedback,
        IAppDialogs dialogs,
        ITeamCapabilitiesService teamCapabilities,
        ILogger<SendEmailComposeViewModel> logger)
    {
        _connectivity = connectivity;
        _contacts = contacts;
        _emailLists = emailLists;
        _api = api;
        _presentations = presentations;
        _settings = settings;
        _successFeedback = successFeedback;
        _dialogs = dialogs;
        _teamCapabilities = teamCapabilities;
        _logger = logger;
        // dbFactory is used only to build this preview state. The same instance lives for the view
        // model's lifetime and is reset by Initialize and ResetAfterSend.
        FullPreview = new(api, emailLists, settings, dbFactory, logger);
        Title = "New Email";
    }

    /// <summary>Resets the canvas back to a clean state. Optional prefill seeds list/contact/presentation/template hints.</summary>
    public void Initialize(SendEmailComposePrefill? prefill = null)
    {
        // A missing prefill becomes the blank prefill, so Session.Prefill is never null after
        // Initialize.
        Session = new SendEmailComposeSession(prefill ?? SendEmailComposePrefill.Blank);
        // Setting flags are copied into the session at open time. A settings change made while
        // composing is not picked up until the next Initialize.
        Session.IsEmailVerificationAvailable = _settings.CanVerifyEmails;
        Session.EmailFragmentsEnabled = _settings.EmailFragmentsEnabled;
        _didHydratePrefill = false;
        _hasRecipientsSnapshot = false;
        // Emptying both snapshot arrays together with _hasRecipientsSnapshot makes the next
        // RecipientsSetChanged report a change.
        _expandListIds = [];
        _expandChipIds = [];
        IsRecipientsExpanded = false;
        // Clears state left by the previous compose session.
        FullPreview.Reset();
        IsOnline = _connectivity.IsConnected;
        // Replace the handler on each Initialize — singleton connectivity would otherwise accumulate one dispatch per open.
        _connectivity.ConnectivityChanged -= OnConnectivityChanged;
        _connectivity.ConnectivityChanged += OnConnectivityChanged;
        // Cleared so a gate result from before this open is not treated as covering the new
        // audience.
        _usStateAudienceKey = "";
        // Runs synchronously before the async gate load, so bindings reflect the new session right
        // away.
        RefreshFromSession();
        ClearStatus();
        // Fire-and-forget. The capability lookup catches every exception itself, and the gate
        // refresh swallows cancellation.
        _ = LoadUsStateRequirementAsync();
        _logger.LogDebug(
            "Compose canvas init contact={ContactId} list={ListId} template={TemplateId} presentation={PresentationId}",
            Session.Prefill.ContactId,
            Session.Prefill.ListId,
            Session.Prefill.TemplateId,
            Session.Prefill.PresentationId);
    }

    private async Task LoadUsStateRequirementAsync()
    {
        var required = false;
        try
        {
            // The team capability lookup decides whether recipients must have a US state.
            var caps = await _teamCapabilities.GetAsync();
            required = caps.UserContactUsStateRequired;
        }
        catch (Exception ex)
        {
            // A failed lookup leaves required false, so compose is not blocked when the flag
            // cannot be read.
            _logger.LogDebug(ex, "Team US-state flag unavailable");
        }

        Session.RequiresUsState = required;
        await RefreshUsStateGateAsync();
    }

    /// <summary>
    /// Re-resolves which audience recipients are missing a state and updates the session's hard block. Each call is a
    /// full re-check, so a superseded read is dropped rather than allowed to overwrite newer results.
    /// </summary>
    internal async Task RefreshUsStateGateAsync()
    {
        // Example: call A takes generation 1 and call B takes 2. If A finishes after B, it sees 2
        // ≠ 1 and returns without overwriting B's result.
        var generation = Interlocked.Increment(ref _usStateGateGeneration);
        IReadOnlyList<string> blocked;
        try
        {
            // ConfigureAwait(true) resumes on the captured context, because the steps after it set
            // bound properties.
            blocked = await SendEmailUsStateGate.EvaluateAsync(Session, _contacts, _logger).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // A cancelled evaluation leaves the previous block list and CanSend unchanged.
            return;
        }

        if (generation != Volatile.Read(ref _usStateGateGeneration))
            return;

        // The blocked addresses feed Session.UsStateBlockMessage and Session.CanSend, which the
        // next three lines read back.
        Session.Draft.SetUsStateBlockedEmails(blocked);
        _usStateAudienceKey = Session.UsStateAudienceKey;
        CanSend = Session.CanSend;
        ApplyRecipientsFooter();
        NotifySendEnabled();
    }

    public async Task HydratePrefillAsync(CancellationToken ct = default)
    {
        // A second call after a completed hydration is a no-op. Cancellation below returns before
        // the flag is set, so a later call can retry.
        if (_didHydratePrefill)
            return;

        // Returns how many prefilled contacts could not be resolved. The fetch delegate reads
        // connectivity at call time, so it uses the live state rather than the state at open.
        var unresolved = await RecipientPrepare.HydratePrefillContactsAsync(
            Session,
            (id, token) => _contacts.GetOrFetchContactByIdAsync(id, _connectivity.IsConnected, token),
            ct);
        if (ct.IsCancellationRequested)
            return;

        // The list is loaded only when a list id is set and nothing is attached yet, so a list the
        // user already attached is not replaced.
        Task<EmailListEntity?>? listTask = null;
        if (Session.EmailListId is { } listId && Session.AttachedLists.Count == 0)
            listTask = _emailLists.GetListAsync(listId, ct);

        Task<PresentationEntity?>? presentationTask;
        // The presentation is reloaded only when the prefill id is already among the selected
        // presentations. The loaded entity then replaces that entry through ReplacePresentation.
        if (_presentations is not null
            && Session.Prefill.PresentationId is { } presentationId
            && Session.SelectedPresentations.Any(p => p.Id == presentationId))
        {
            presentationTask = _presentations.GetPresentationByIdAsync(presentationId);
        }
        else
        {
            presentationTask = null;
        }

        // Both tasks start before either is awaited, so the list and presentation lookups overlap.
        if (listTask is not null)
        {
            var listEntity = await listTask.ConfigureAwait(true);
            if (listEntity is not null)
                Session.SetAttachedList(SendEmailComposeAttachedList.FromEntity(listEntity));
        }

        if (presentationTask is not null)
        {
            var presentationEntity = await presentationTask.ConfigureAwait(true);
            if (presentationEntity is not null)
                Session.ReplacePresentation(SendEmailComposePresentationSelection.FromEntity(presentationEntity));
        }

        // Only an unresolved count above zero sets the status. The canvas still opens with
        // whatever did load.
        if (unresolved > 0)
        {
            SetStatus("A prefilled recipient couldn't be loaded. Add them from your contacts or try again when online.");
        }

        // Marks hydration done, then rebuilds bindings and queues a preview with the resolved
        // data.
        _didHydratePrefill = true;
        RefreshFromSession();
        SchedulePreviewRefresh();
    }

    /// <summary>
    /// Created on first use. The connectivity delegate reads IsConnected each time it runs, not
    /// once here.
    /// </summary>
    private SendEmailComposeRecipientPrepare RecipientPrepare =>
        _recipientPrepare ??= SendEmailComposeRecipientPrepare.FromApi(_api, () => _connectivity.IsConnected);

    /// <summary>
    /// Counterpart to Initialize. It stops connectivity callbacks and in-flight previews but leaves
    /// Session untouched, so the canvas can be reopened or re-initialized.
    /// </summary>
    public void Detach()
    {
        _connectivity.ConnectivityChanged -= OnConnectivityChanged;
        _previewCts?.Cancel();
        _previewCts?.Dispose();
        _previewCts = null;
        FullPreview.Cancel();
    }

    partial void OnIsOnlineChanged(bool value)
    {
        NotifySendEnabled();
        // CanOpenSpacePicker depends on IsOnline, so the command must re-query it.
        OpenSpacePickerCommand.NotifyCanExecuteChanged();
        NotifyPreviewChrome();
    }

    partial void OnSubjectChanged(string value)
    {
        // RefreshFromSession assigns Subject = Session.Subject, which re-enters this handler. The
        // equality check stops that from marking the draft dirty again or scheduling another
        // preview.
        if (Session.Subject == value) return;
        // The null-coalesce keeps Session.Subject a non-null string even if a binding pushes null.
        Session.Subject = value ?? string.Empty;
        CanSend = Session.CanSend;
        IsDirty = Session.IsDirty;
        NotifySendEnabled();
        SchedulePreviewRefresh();
    }

    partial void OnCanSendChanged(bool value) => NotifySendEnabled();
    partial void OnIsSendingChanged(bool value) => NotifySendEnabled();

    partial void OnIsRecipientsExpandedChanged(bool value) =>
        OnPropertyChanged(nameof(ShowRecipientsExpandedList));

    /// <summary>
    /// ToNamesCommand switches between toggle and open-recipients based on this flag, so its change
    /// is raised too.
    /// </summary>
    partial void OnCanExpandRecipientsChanged(bool value)
    {
        ToggleRecipientsExpandedCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(ToNamesCommand));
        // Collapses the list when it can no longer expand, so a stale expanded state does not
        // return later.
        if (!value)
            IsRecipientsExpanded = false;
        OnPropertyChanged(nameof(ShowRecipientsExpandedList));
    }

    /// <summary>
    /// The event may come from a background thread. It is applied on the UI dispatcher with a
    /// blocking Invoke, or directly when there is no dispatcher (no running Application) or the
    /// caller is already on it.
    /// </summary>
    private void OnConnectivityChanged(object? sender, bool isConnected)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.CheckAccess())
        {
            ApplyConnectivity();
            return;
        }

        try
        {
            dispatcher.Invoke(ApplyConnectivity);
        }
        catch (TaskCanceledException)
        {
            // Dispatcher stopping - fall back to direct update so page closers can finish.
            ApplyConnectivity();
        }

        void ApplyConnectivity()
        {
            IsOnline = isConnected;
            NotifySendEnabled();
            NotifyPreviewChrome();
            // Only a reconnect triggers network work: the list merge preview and a debounced
            // preview render. Going offline only updates bindings.
            if (isConnected)
            {
                _ = RefreshListMergePreviewAsync();
                SchedulePreviewRefresh();
            }
        }
    }

    /// <summary>
    /// IsSendEnabled is computed, so every input it depends on calls this to raise its change.
    /// </summary>
    private void NotifySendEnabled() => OnPropertyChanged(nameof(IsSendEnabled));

    /// <summary>Rebuilds the expandable recipient list off the session; runs at most once per distinct set.</summary>
    private void SyncRecipientsExpandState()
    {
        if (!RecipientsSetChanged())
            return;

        // Any change to the recipient set collapses the list first.
        IsRecipientsExpanded = false;
        // Expansion is allowed only for individually picked recipients. Attached lists never
        // expand.
        CanExpandRecipients = Session.AttachedLists.Count == 0 && Session.Recipients.Count > 0;
        RebuildRecipientDetails();
    }

    /// <summary>
    /// Keeps one of two snapshots: list ids when lists are attached, or recipient (chip) ids
    /// otherwise. Example: snapshot [4,7] with recipients [4,7] returns false; adding 9 returns
    /// true and stores [4,7,9]; attaching a list stores its ids and empties the chip ids.
    /// </summary>
    private bool RecipientsSetChanged()
    {
        if (Session.AttachedLists.Count > 0)
        {
            var listIds = Session.EmailListIds;
            // An empty chip snapshot confirms the previous snapshot was also in list mode before
            // the list ids are compared.
            if (_hasRecipientsSnapshot && _expandChipIds.Length == 0 && IntIdSequence.Equal(_expandListIds, listIds))
                return false;
            _hasRecipientsSnapshot = true;
            _expandListIds = listIds.ToArray();
            _expandChipIds = [];
            return true;
        }

        var recipients = Session.Recipients;
        // Comparison is order-sensitive, so recipients [7,4] against snapshot [4,7] count as a
        // change.
        if (_hasRecipientsSnapshot && _expandListIds.Length == 0 && _expandChipIds.Length == recipients.Count && ChipIdsMatch(_expandChipIds, recipients))
            return false;
        _hasRecipientsSnapshot = true;
        _expandListIds = [];
        var chipIds = new int[recipients.Count];
        for (var i = 0; i < recipients.Count; i++)
            chipIds[i] = recipients[i].Id;
        _expandChipIds = chipIds;
        return true;
    }

    /// <summary>
    /// Compares position by position; a length mismatch returns false before indexing.
    /// </summary>
    private static bool ChipIdsMatch(int[] ids, IReadOnlyList<SendEmailComposeRecipient> recipients)
    {
        if (ids.Length != recipients.Count)
            return false;
        for (var i = 0; i < ids.Length; i++)
        {
            if (ids[i] != recipients[i].Id)
                return false;
        }
        return true;
    }

    /// <summary>
    /// The detail list is left empty whenever lists are attached, matching the CanExpandRecipients
    /// rule.
    /// </summary>
    private void RebuildRecipientDetails()
    {
        RecipientDetails.Clear();
        if (Session.AttachedLists.Count > 0)
            return;

        foreach (var recipient in Session.Recipients)
            RecipientDetails.Add(recipient);
    }

    /// <summary>
    /// The single sync point from Session to bindings. Order matters. ShowPersonalize reads
    /// TagFields after RebuildTagFields. BuildPersonalizeFooter reads ShowPersonalize.
    /// ShowFragments reads HasSelectedTemplate. BuildFragmentsFooter reads ShowFragments. Moving
    /// these lines changes the footers shown.
    /// </summary>
    public void RefreshFromSession()
    {
        SyncRecipientsExpandState();
        ToSummary = BuildToSummary();
        TemplateSummary = Session.SelectedTemplate?.Name ?? "Choose Template";
        // Re-enters OnSubjectChanged, which returns at once because Session.Subject already equals
        // the value.
        Subject = Session.Subject;
        HasSelectedTemplate = Session.SelectedTemplate is not null;
        // With no template, the subject stays editable.
        IsSubjectEditable = Session.SelectedTemplate?.IsSubjectEditable ?? true;
        CanSend = Session.CanSend;
        IsDirty = Session.IsDirty;
        IsOnline = _connectivity.IsConnected;
        ApplyRecipientsFooter();
        TemplateFooter = BuildTemplateFooter();
        HasTemplateFooter = !string.IsNullOrEmpty(TemplateFooter);
        SubjectFooter = BuildSubjectFooter();
        HasSubjectFooter = !string.IsNullOrEmpty(SubjectFooter);
        RebuildTagFields();
        RebuildSubjectLines();
        RebuildSelectedFiles();
        RebuildSelectedSpaces();
        RebuildSelectedFragments();
        ShowPersonalize = TagFields.Count > 0;
        // The section also appears when links exist even though the template does not require
        // them, so the user can still remove them.
        ShowShareLinks = Session.RequiresShareLinks || Session.SelectedPresentations.Count > 0 || Session.SelectedSpaces.Count > 0;
        ShowFragments = HasSelectedTemplate && _settings.EmailFragmentsEnabled && Session.RequiresEmailFragments;
        ShowPreview = HasSelectedTemplate;
        var hasLinks = Session.SelectedPresentations.Count > 0 || Session.SelectedSpaces.Count > 0;
        ShowShareLinksEmpty = ShowShareLinks && !hasLinks;
        ShowShareLinksSelection = ShowShareLinks && hasLinks;
        ShowRemoveAllLinks = hasLinks;
        ShareLinksSummary = BuildShareLinksSummary();
        ShowCancel = Session.IsDirty;
        PersonalizeFooter = BuildPersonalizeFooter();
        HasPersonalizeFooter = !string.IsNullOrEmpty(PersonalizeFooter);
        FragmentsSummary = BuildFragmentsSummary();
        FragmentsFooter = BuildFragmentsFooter();
        HasFragmentsFooter = !string.IsNullOrEmpty(FragmentsFooter);
        // Example: no fragments chosen and a single-select template gives "Select Fragment"; one
        // fragment chosen gives "Add More Fragments" in either mode.
        FragmentsSelectButtonTitle = Session.SelectedEmailFragments.Count > 0
            ? "Add More Fragments"
            : Session.SelectedTemplate is not null && SendEmailFragmentValidation.IsSingleSelectMode(Session.SelectedTemplate)
                ? "Select Fragment"
                : "Select Fragments";
        NotifyPreviewChrome();
        NotifySendEnabled();
        OnPropertyChanged(nameof(CanOpenTemplate));
        OpenTemplateCommand.NotifyCanExecuteChanged();
    }

    private void RebuildTagFields()
    {
        TagFields.Clear();
        // Only native personalize tags are shown, ordered by Position. A tag with no stored value
        // gets a null starting value from TryGetValue.
        foreach (var tag in Session.SelectedTemplateCustomTags
                     .Where(t => t.IsNativePersonalizeField)
                     .OrderBy(t => t.Position))
        {
            Session.CustomTagValues.TryGetValue(tag.Id, out var value);
            // Each field reports edits back through OnTagValueChanged rather than writing to
            // Session itself.
            TagFields.Add(new SendEmailComposeTagFieldItem(tag, value, OnTagValueChanged));
        }
    }

    /// <summary>
    /// Updates only the fields that an edit changes. A full RefreshFromSession would clear and
    /// recreate TagFields while the user is typing into one of them.
    /// </summary>
    private void OnTagValueChanged(int tagId, string value)
    {
        Session.SetCustomTagValue(tagId, value);
        CanSend = Session.CanSend;
        IsDirty = Session.IsDirty;
        PersonalizeFooter = BuildPersonalizeFooter();
        HasPersonalizeFooter = !string.IsNullOrEmpty(PersonalizeFooter);
        NotifySendEnabled();
        SchedulePreviewRefresh();
    }

    private void RebuildSubjectLines()
    {
        SubjectLines.Clear();
        foreach (var line in Session.SubjectLines)
            SubjectLines.Add(line);
        // A single subject line gives nothing to choose from, so the picker shows only from two
        // lines up.
        HasSubjectLines = SubjectLines.Count > 1;
    }

    private void RebuildSelectedFiles()
    {
        SelectedFiles.Clear();
        foreach (var presentation in Session.SelectedPresentations)
            SelectedFiles.Add(presentation);
    }

    private void RebuildSelectedSpaces()
    {
        SelectedSpaces.Clear();
        foreach (var space in Session.SelectedSpaces)
            SelectedSpaces.Add(space);
    }

    private void RebuildSelectedFragments()
    {
        SelectedFragments.Clear();
        foreach (var fragment in Session.SelectedEmailFragments)
            SelectedFragments.Add(fragment);
    }

    private string BuildFragmentsSummary()
    {
        var count = Session.SelectedEmailFragments.Count;
        // Example: three fragments give "3 fragments selected"; exactly one shows that fragment's
        // DisplayLabel.
        return count switch
        {
            0 => "No fragments selected",
            1 => Session.SelectedEmailFragments[0].DisplayLabel,
            _ => $"{count} fragments selected",
        };
    }

    private string? BuildFragmentsFooter()
    {
        // Returns null while the section is hidden, so HasFragmentsFooter stays false.
        if (!ShowFragments)
            return null;

        // A count-based validation message takes precedence; the template's general requirement
        // text is shown only when the count is valid.
        return SendEmailFragmentValidation.ValidationMessage(Session.SelectedEmailFragments.Count, Session.SelectedTemplate)
            ?? SendEmailFragmentValidation.RequirementMessage(Session.SelectedTemplate);
    }

    private string BuildShareLinksSummary()
    {
        // Reached only when ShowShareLinks is true and nothing is selected. Otherwise the helper
        // builds text from the two counts.
        if (Session.SelectedPresentations.Count == 0 && Session.SelectedSpaces.Count == 0)
            return "This email needs content links — add at least one file or space.";

        return SendEmailShareLinkSelectionSummary.Text(Session.SelectedPresentations.Count, Session.SelectedSpaces.Count);
    }

    private string? BuildPersonalizeFooter()
    {
        // Depends on ShowPersonalize having been set earlier in RefreshFromSession.
        if (!ShowPersonalize)
            return null;

        var missing = SendEmailCustomTagValidation.MissingRequiredTagNames(Session.SelectedTemplateCustomTags, Session.CustomTagValues);
        if (missing.Count == 0)
            return null;

        // Example: missing ["First name"] gives "Fill in First name to send."; two names give
        // "Fill in required fields: " followed by the names joined with ", ".
        return missing.Count == 1
            ? $"Fill in {missing[0]} to send."
            : "Fill in required fields: " + string.Join(", ", missing);
    }

    /// <summary>
    /// Picks where a fresh open should land - once per open, so going Back can't strand the user in a redirect loop.
    /// Template when one is pending; a blank open with no recipients goes to the recipients picker.
    /// </summary>
    public SendEmailComposeAutoPush ConsumeAutoPush()
    {
        if (Session.DidAutoPushInitialDestination)
            return SendEmailComposeAutoPush.None;

        // The flag is set before the decision, so even a None result uses up the one auto-push.
        Session.DidAutoPushInitialDestination = true;

        if (Session.Draft.PendingTemplateId is not null)
            return SendEmailComposeAutoPush.Template;

        // A prefilled open without recipients is not redirected; only a fully blank open goes to
        // the recipients picker.
        if (Session.Prefill.IsBlank && !Session.HasRecipientsSelection)
            return SendEmailComposeAutoPush.Recipients;

        return SendEmailComposeAutoPush.None;
    }

    private string BuildToSummary() => SendEmailComposeToSummary.ForCanvas(Session);

    /// <summary>
    /// Refreshes the list merge preview; when it changed, updates the To summary and the full preview's recipient options.
    /// </summary>
    public async Task RefreshListMergePreviewAsync(CancellationToken ct = default)
    {
        bool changed;
        try
        {
            // The session reports whether the merge preview changed. Current connectivity is
            // passed so the session can decide whether to call the API.
            changed = await Session.RefreshListMergePreviewAsync(_api, _connectivity.IsConnected, _logger, ct);
        }
        catch (OperationCanceledException)
        {
            // On cancellation the To summary and recipient options are left as they were.
            return;
        }

        if (!changed)
            return;

        ToSummary = BuildToSummary();
        // Keeps the full preview's recipient choices in step with the merged list.
        await FullPreview.RefreshRecipientOptionsAsync(ct);
    }

    private void ApplyRecipientsFooter()
    {
        RecipientsFooter = BuildRecipientsFooter();
        HasRecipientsFooter = !string.IsNullOrEmpty(RecipientsFooter);
        // Verification-based bounces block only when verification is available. A US-state message
        // blocks regardless.
        IsHardBlockRecipientsFooter = Session.UsStateBlockMessage is not null
            || (Session.IsEmailVerificationAvailable
                && (Session.WillBounceBlockedRecipients.Count > 0 || Session.PriorBounceBlockedRecipients.Count > 0));
    }

    private string? BuildRecipientsFooter()
    {
        // Priority order: US-state block, then missing names, then deliverability notices. Only
        // the first matching message is shown.
        if (Session.UsStateBlockMessage is { } usStateMessage)
            return usStateMessage;

        if (Session.RecipientsMissingNames.Count > 0)
            return "Add a name for each recipient before sending.";

        // Without verification, no deliverability text is shown even if bounce data exists.
        if (!Session.IsEmailVerificationAvailable)
            return null;

        return SendEmailComposeDeliverabilityNotice.BuildFooterMessage(
            Session.IsVerifyingRecipients,
            Session.WillBounceBlockedRecipients,
            Session.PriorBounceBlockedRecipients,
            Session.CautionDeliverabilityRecipients);
    }

    private string? BuildTemplateFooter()
    {
        // The recipients lock takes precedence over any template message.
        if (!CanOpenTemplate)
            return TemplateLockedUntilRecipientsFooter;
        if (Session.SelectedTemplate is null)
            return Session.Draft.PendingTemplateId is { } id
                ? $"Template #{id} will open in the template browser for confirmation."
                : TemplateChooseFooter;
        return null;
    }

    /// <summary>Template browse is gated behind having recipients.</summary>
    public bool CanOpenTemplate => Session.HasRecipientsSelection;

    private string? BuildSubjectFooter()
    {
        // Comparing with false leaves the footer off when no template is selected (the value is
        // null).
        if (Session.SelectedTemplate?.IsSubjectEditable == false)
            return SubjectLockedFooter;
        return null;
    }

    [RelayCommand]
    private void SelectSubjectLine(ShareTemplateSubjectLineResponse? line)
    {
        if (line is null) return;
        // Goes through OnSubjectChanged, which writes the session, updates dirty state and
        // schedules a preview.
        Subject = line.Subject;
    }

    [RelayCommand]
    private void OpenRecipients() => RequestOpenRecipients?.Invoke();

    private bool CanToggleRecipientsExpanded() => CanExpandRecipients;

    [RelayCommand(CanExecute = nameof(CanToggleRecipientsExpanded))]
    private void ToggleRecipientsExpanded()
    {
        // Guards direct calls as well; CanExecute only covers command invocation.
        if (!CanExpandRecipients)
            return;
        IsRecipientsExpanded = !IsRecipientsExpanded;
    }

    [RelayCommand(CanExecute = nameof(CanOpenTemplate))]
    private void OpenTemplate()
    {
        // Repeats the CanExecute check for direct callers.
        if (!CanOpenTemplate)
            return;
        RequestOpenTemplates?.Invoke();
    }

    [RelayCommand]
    private void OpenFilePicker() => RequestOpenFilePicker?.Invoke();

    /// <summary>
    /// The space picker is enabled only while online; OnIsOnlineChanged re-queries it.
    /// </summary>
    private bool CanOpenSpacePicker() => IsOnline;

    [RelayCommand(CanExecute = nameof(CanOpenSpacePicker))]
    private void OpenSpacePicker() => RequestOpenSpacePicker?.Invoke();

    [RelayCommand]
    private void OpenFragmentsPicker() => RequestOpenFragmentsPicker?.Invoke();

    [RelayCommand]
    private void RemoveFragment(SendEmailComposeEmailFragmentSelection? fragment)
    {
        if (fragment is null)
            return;
        // Same pattern for each removal: change the session, rebuild every binding, then queue a
        // debounced preview.
        Session.RemoveEmailFragment(fragment.Id);
        RefreshFromSession();
        SchedulePreviewRefresh();
    }

    [RelayCommand]
    private void RemoveFile(SendEmailComposePresentationSelection? file)
    {
        if (file is null)
            return;
        Session.RemovePresentation(file.Id);
        RefreshFromSession();
        SchedulePreviewRefresh();
    }

    [RelayCommand]
    private void RemoveSpace(SendEmailComposeSpaceSelection? space)
    {
        if (space is null)
            return;
        Session.RemoveSpace(space.Id);
        RefreshFromSession();
        SchedulePreviewRefresh();
    }

    public void ApplyFileSelections(IEnumerable<SendEmailComposePresentationSelection> files)
    {
        // Replaces the whole selection with the picker result rather than merging it.
        Session.SetSelectedPresentations(files);
        RefreshFromSession();
        SchedulePreviewRefresh();
    }

    public void ApplySpaceSelections(IEnumerable<SendEmailComposeSpaceSelection> spaces)
    {
        Session.SetSelectedSpaces(spaces);
        RefreshFromSession();
        SchedulePreviewRefresh();
    }

    [RelayCommand]
    private void RemoveAllLinks()
    {
        // Clears both link kinds so ShowShareLinksEmpty appears again when the template requires
        // links.
        Session.ClearPresentations();
        Session.ClearSpaces();
        RefreshFromSession();
        SchedulePreviewRefresh();
    }

    /// <summary>Supplied by the view: returns false if the user backs out of confirming a discard.</summary>
    public Func<Task<bool>>? RequestConfirmDiscard { get; set; }

    [RelayCommand]
    private async Task DiscardAsync()
    {
        // With no confirmation delegate supplied, discarding happens without asking.
        if (RequestConfirmDiscard is not null && !await RequestConfirmDiscard())
            return;

        // Discard reuses the post-send reset, which also cancels any preview in flight.
        ResetAfterSend();
    }

    /// <summary>API client exposed to the view.</summary>
    public IZaltaNixApi Api => _api;

    [RelayCommand]
    private async Task SendAsync()
    {
        // A disabled send explains why: the US-state message when there is one, otherwise a
        // general checklist.
        if (!IsSendEnabled)
        {
            SetStatus(Session.UsStateBlockMessage
                ?? "Complete recipients, template, and required fields while online to send.");
            return;
        }

        // When the view supplies a send dialog, this method only awaits it and sends nothing
        // itself.
        if (RequestSendDialog is not null)
        {
            await RequestSendDialog();
            return;
        }

        // Without a dialog the draft is sent immediately.
        await ExecuteSendAsync(SendEmailComposeCampaignPayload.SendNow(Session.Draft));
    }

    /// <summary>
    /// Sends the campaign; on failure the user is offered a retry of the same request.
    /// </summary>
    public async Task ExecuteSendAsync(BuildAndSendCampaignRequest request)
    {
        // Each loop pass is one attempt. The loop ends on success, on a re-entrant call, or when
        // the user declines the retry prompt.
        ArgumentNullException.ThrowIfNull(request);
        while (true)
        {
            // A concurrent call returns silently instead of sending twice.
            if (IsSending) return;

            IsSending = true;
            ClearStatus();
            string? failure = null;
            try
            {
                // The state gate is re-checked just before sending, so a recipient change since
                // the last check is seen; a block becomes the failure text.
                await RefreshUsStateGateAsync();
                var blockMessage = Session.UsStateBlockMessage;
                if (blockMessage is not null)
                {
                    failure = blockMessage;
                }
                else
                {
                    var response = await _api.BuildAndSendCampaignAsync(request);
                    // Only an accepted response counts as success. Any other status is logged with
                    // its flags and treated as a failure.
                    if (response.IsAccepted)
                    {
                        // The toast text depends on whether the request was scheduled.
                        _successFeedback.ShowSuccess(request.IsScheduled ? "Email Scheduled" : "Email Sent");
                        ResetAfterSend();
                        return;
                    }

                    _logger.LogWarning(
                        "build-and-send was not accepted campaignId={CampaignId} queued={Queued} scheduled={Scheduled} sent={Sent} sending={Sending} canceled={Canceled}",
                        response.CampaignId, response.IsQueued, response.IsScheduled, response.IsSent, response.IsSending, response.IsCanceled);
                    failure = Strings.Compose_SendFailed_NotAccepted;
                }
            }
            catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.UnprocessableEntity)
            {
                // For a 422 response, server validation messages are shown one per line; with
                // none, the generic text is used.
                var details = ApiValidationMessages.Read(ex.Content);
                failure = details.Count > 0
                    ? string.Join("\n", details)
                    : Strings.Compose_SendFailed_Generic;
                _logger.LogWarning(ex, "build-and-send rejected the audience");
            }
            catch (Exception ex)
            {
                // Non-API failures log status 0.
                var failureStatus = ex is ApiException apiException ? (int)apiException.StatusCode : 0;
                _logger.LogWarning(ex, "build-and-send failed status={Status}", failureStatus);
                failure = UserFacingNetworkMessage.ForFailure(ex, Strings.Compose_SendFailed_Generic);
            }
            finally
            {
                // Cleared before the retry dialog, so the send button state is current while the
                // dialog is open.
                IsSending = false;
            }

            // Confirming (Retry) loops and resends the same request object; closing ends the
            // method with the draft kept.
            if (!await _dialogs.ConfirmAsync(Strings.Compose_SendFailed_Title, failure ?? Strings.Compose_SendFailed_Generic, Strings.Compose_SendFailed_Retry, closeText: Strings.Compose_SendFailed_Close))
                return;
        }
    }

    [RelayCommand]
    private async Task RefreshPreviewAsync() => await RunPreviewAsync(immediate: true);

    [RelayCommand]
    private async Task OpenFullPreviewAsync()
    {
        // Attaching and preparing before the view switches means the page has recipient data;
        // rendering happens after it is shown.
        FullPreview.Attach(Session, IsOnline);
        await FullPreview.PrepareAsync();
        RequestShowPreview?.Invoke();
        await FullPreview.RenderAsync();
    }

    /// <summary>
    /// The latest applied render response, cleared by ResetAfterSend.
    /// </summary>
    public ShareTemplateRenderResponse? LastRender { get; private set; }

    /// <summary>How many times the debounced preview re-render has been requested this session.</summary>
    public int PreviewScheduleCount { get; private set; }

    /// <summary>
    /// Preview chrome is always refreshed, even when the render is skipped for no template or
    /// offline.
    /// </summary>
    public void SchedulePreviewRefresh()
    {
        NotifyPreviewChrome();
        if (!HasSelectedTemplate || !IsOnline)
            return;

        PreviewScheduleCount++;
        // The logged generation is the value RunPreviewAsync is expected to take.
        _logger.LogDebug(
            "Compose preview scheduled template={TemplateId} subjectLen={SubjectLen} generation={Generation}",
            Session.SelectedTemplate?.Id,
            Session.Subject?.Length ?? 0,
            _previewGeneration + 1);
        // Fire-and-forget; RunPreviewAsync catches every exception from the delay and the render.
        _ = RunPreviewAsync(immediate: false);
    }

    private async Task RunPreviewAsync(bool immediate)
    {
        if (Session.SelectedTemplate is null)
            return;

        // Offline clears any old error, so PreviewFooter shows the offline text instead.
        if (!IsOnline)
        {
            HasPreviewError = false;
            PreviewError = null;
            NotifyPreviewChrome();
            return;
        }

        // Each new run cancels the previous run's pending delay. Example: edits at 0s and 1s
        // cancel the first wait at 1s, and the only render starts at about 2.5s.
        _previewCts?.Cancel();
        _previewCts?.Dispose();
        _previewCts = new CancellationTokenSource();
        var ct = _previewCts.Token;
        // Captured before the delay, so later runs invalidate this one even while it is still
        // waiting.
        var generation = Interlocked.Increment(ref _previewGeneration);

        if (!immediate)
        {
            try
            {
                await Task.Delay(1500, ct);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }

        IsPreviewLoading = true;
        PreviewError = null;
        HasPreviewError = false;
        NotifyPreviewChrome();
        try
        {
            var template = Session.SelectedTemplate;
            _logger.LogDebug("Compose preview render start template={TemplateId}", template.Id);
            // The first individual recipient's id, when there is one, is sent for merge fields;
            // the flag value is passed unchanged.
            var request = SendEmailComposeCampaignPayload.Preview(
                Session.Draft,
                Session.Recipients.FirstOrDefault()?.Id,
                true);
            // No token is passed here, so a superseded run is detected only after the response
            // arrives, by the check that follows.
            var response = await _api.RenderShareTemplateAsync(template.Id, request);
            if (ct.IsCancellationRequested || generation != _previewGeneration)
                return;

            LastRender = response;
            // Html is preferred, then Content, else an empty string; HasPreviewHtml stays false
            // for whitespace.
            var html = response.Html ?? response.Content ?? string.Empty;
            PreviewHtml = html;
            HasPreviewHtml = !string.IsNullOrWhiteSpace(html);
            HasPreviewError = false;
            PreviewError = null;
            _logger.LogDebug("Compose preview render ok template={TemplateId} htmlLen={HtmlLen}", template.Id, html.Length);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Errors from superseded runs are ignored, so they cannot overwrite a newer preview.
            if (generation != _previewGeneration)
                return;

            _logger.LogDebug(ex, "Preview render failed");
            PreviewError = PreviewFooterFailedPrefix + UserFacingNetworkMessage.ForFailure(ex, "Something went wrong. Please try again.");
            HasPreviewError = true;
        }
        finally
        {
            // Only the newest run clears the loading flag, so an older run finishing does not hide
            // a newer run's spinner.
            if (generation == _previewGeneration)
            {
                IsPreviewLoading = false;
                NotifyPreviewChrome();
            }
        }
    }

    /// <summary>
    /// The preview flags below are computed properties, so their changes are raised here by hand
    /// after the template image URL is updated.
    /// </summary>
    private void NotifyPreviewChrome()
    {
        TemplateImageUrl = Session.SelectedTemplate?.ImageUrl;
        OnPropertyChanged(nameof(HasTemplateImage));
        OnPropertyChanged(nameof(ShowPreviewPlaceholder));
        OnPropertyChanged(nameof(ShowPreviewScreenshot));
        OnPropertyChanged(nameof(ShowPreviewNeutralPlaceholder));
        OnPropertyChanged(nameof(ShowPreviewRenderingOverlay));
        OnPropertyChanged(nameof(ShowPreviewUpdating));
        OnPropertyChanged(nameof(PreviewFooter));
    }

    /// <summary>
    /// Test entry points call the same session methods as the UI, then RefreshFromSession.
    /// </summary>
    public void ApplyTemplateForTesting(ShareTemplateResponse template, IEnumerable<ShareTemplateCustomTagResponse>? customTags = null)
    {
        Session.SelectTemplate(template, customTags);
        RefreshFromSession();
    }

    public void AddRecipientForTesting(SendEmailComposeRecipient recipient)
    {
        Session.AddRecipient(recipient);
        RefreshFromSession();
    }

    public void RemoveRecipientForTesting(int id)
    {
        Session.RemoveRecipient(id);
        RefreshFromSession();
    }

    /// <summary>
    /// Incrementing the generation invalidates a render already in flight, even though its network
    /// call cannot be cancelled.
    /// </summary>
    public void ResetAfterSend()
    {
        Session.ResetAfterSend();
        // Set to true so a later HydratePrefillAsync does not bring back the old prefill.
        _didHydratePrefill = true;
        _previewCts?.Cancel();
        _previewCts?.Dispose();
        _previewCts = null;
        Interlocked.Increment(ref _previewGeneration);
        LastRender = null;
        PreviewHtml = null;
        HasPreviewHtml = false;
        PreviewError = null;
        HasPreviewError = false;
        IsPreviewLoading = false;
        FullPreview.Reset();
        RefreshFromSession();
    }

    private void SetStatus(string message)
    {
        StatusMessage = message;
        ShowStatusMessage = true;
    }

    private void ClearStatus()
    {
        StatusMessage = null;
        ShowStatusMessage = false;
    }

    // Expose services used by the picker sub flows so the page code-behind doesn't hold references.
    public PresentationDataService Presentations => _presentations;

    // Fullscreen subject/body preview state. Lives on its own type so the editing canvas stays separate.
    public SendEmailComposePreviewState FullPreview { get; }

    /// <summary>
    /// Placeholder shows until real HTML exists; it uses the template screenshot when an image URL
    /// exists, else a neutral placeholder.
    /// </summary>
    public bool ShowPreviewPlaceholder => ShowPreview && !HasPreviewHtml;
    public bool ShowPreviewScreenshot => ShowPreviewPlaceholder && HasTemplateImage;
    public bool ShowPreviewNeutralPlaceholder => ShowPreviewPlaceholder && !HasTemplateImage;
    /// <summary>
    /// The full overlay covers an empty preview; once HTML exists, a smaller "updating" indicator
    /// is used instead.
    /// </summary>
    public bool ShowPreviewRenderingOverlay => IsPreviewLoading && !HasPreviewHtml;
    public bool ShowPreviewUpdating => IsPreviewLoading && HasPreviewHtml;
    /// <summary>
    /// Example: online with an error and not loading shows the error text; while a retry is loading
    /// it falls back to the personalize text.
    /// </summary>
    public string PreviewFooter => !ShowPreview
        ? string.Empty
        : !IsOnline
            ? PreviewFooterOffline
            : HasPreviewError && !IsPreviewLoading
                ? PreviewError ?? PreviewFooterPersonalize
                : PreviewFooterPersonalize;
    /// <summary>
    /// All three inputs raise NotifySendEnabled when they change.
    /// </summary>
    public bool IsSendEnabled => CanSend && IsOnline && !IsSending;

    /// <summary>Audience key the last US-state gate result covers.</summary>
    private string _usStateAudienceKey = "";

    /// <summary>Expansion snapshot keys - which list ids / chip ids populated the expandable recipients list.</summary>
    private int[] _expandListIds = [];
    /// <summary>
    /// Ids of individually picked recipients, in session order; empty in list mode, which
    /// RecipientsSetChanged uses to tell the two modes apart.
    /// </summary>
    private int[] _expandChipIds = [];
}
