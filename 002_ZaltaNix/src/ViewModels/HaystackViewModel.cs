using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Models.Requests;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.ViewModels;

public sealed partial class HaystackViewModel : BaseViewModel
{
    /// <summary>
    /// Stores the inverse of HistoryShowTeam; the constructor reads it with a default of true, so
    /// team history starts off.
    /// </summary>
    public const string ShowOnlyMineSettingsKey = "haystackShowOnlyMine";
    public const string DefaultDisclaimer = "AI can make mistakes. Please double-check responses.";
    public const string HelpArticleUrl = "https://help.example/article/329-what-is-the-ai-assistant";
    /// <summary>
    /// Screen-reader status texts passed to Announce, which writes them to LiveStatus.
    /// </summary>
    public const string LiveProcessing = "Processing your question...";
    public const string LiveAnswerReceived = "Answer received";

    /// <summary>
    /// Every panel-visibility flag and both commands' CanExecute depend on this, so each change
    /// re-raises all of them.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(ShowSearching),
        nameof(ShowEmpty),
        nameof(ShowAnswer),
        nameof(ShowRecent),
        nameof(ShowHistoryList),
        nameof(ShowHistoryEmpty),
        nameof(CanAsk),
        nameof(CanClear),
        nameof(ShowNoAnswerGuidance),
        nameof(IsCompleteMiss))]
    [NotifyCanExecuteChangedFor(
        nameof(AskQuestionCommand),
        nameof(ResetFormCommand))]
    private bool _isAsking;

    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(ShowHistoryList),
        nameof(ShowHistoryEmpty))]
    private bool _isLoadingHistory;

    /// <summary>
    /// Switches between the history list and the searching/answer/empty views; the Show* flags
    /// below are all derived from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(ShowRecent),
        nameof(ShowHistoryList),
        nameof(ShowHistoryEmpty),
        nameof(ShowEmpty),
        nameof(ShowAnswer),
        nameof(ShowSearching))]
    private bool _showHistory;

    [ObservableProperty]
    private bool _historyShowTeam;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(
        nameof(AskQuestionCommand),
        nameof(ResetFormCommand))]
    private string _question = string.Empty;

    [ObservableProperty]
    private string _historySearch = string.Empty;

    /// <summary>
    /// Null means no answer is on screen. AnswerFound and HasSources carry no notification
    /// attributes, so ApplyResponseAsync and ClearAnswerChrome raise the flags that depend on them
    /// by hand.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(HasAnswer),
        nameof(HasAnswerText),
        nameof(ShowEmpty),
        nameof(ShowAnswer),
        nameof(ShowSearching),
        nameof(IsCompleteMiss),
        nameof(ShowNoAnswerGuidance),
        nameof(HeaderLabel),
        nameof(ShowPlainAnswer),
        nameof(CanClear))]
    [NotifyCanExecuteChangedFor(nameof(ResetFormCommand))]
    private HaystackResponse? _currentResponse;

    [ObservableProperty]
    private bool _answerFound;

    [ObservableProperty]
    private string _answerPlain = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ConfidenceAutomationName))]
    private string _confidenceText = string.Empty;

    [ObservableProperty]
    private bool _hasSources;

    [ObservableProperty]
    private string _disclaimerText = DefaultDisclaimer;

    [ObservableProperty]
    private string _liveStatus = string.Empty;

    [ObservableProperty]
    private ObservableCollection<HaystackSourceItem> _sources = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowPlainAnswer))]
    private ObservableCollection<HaystackMarkdownBlock> _markdownBlocks = new();

    [ObservableProperty]
    private bool _copiedFeedback;

    [ObservableProperty]
    private int? _currentRating;

    [ObservableProperty]
    private ObservableCollection<HaystackRecentItem> _history = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(ShowHistoryList),
        nameof(ShowHistoryEmpty))]
    private bool _historyIsEmpty;

    /// <summary>
    /// Unfiltered server list. Search changes refilter from it without refetching, and an empty
    /// list makes ToggleHistory fetch again.
    /// </summary>
    private List<HaystackResponse> _historyRaw = new();

    public bool HasAnswer => CurrentResponse is not null;

    /// <summary>
    /// Markdown text is checked first, and the plain answer only when the markdown is null.
    /// </summary>
    public bool HasAnswerText =>
        !string.IsNullOrWhiteSpace(CurrentResponse?.AnswerMarkdown ?? CurrentResponse?.Answer ?? string.Empty);

    /// <summary>
    /// The view flags are exclusive. For example, IsAsking true with ShowHistory true gives false
    /// for ShowSearching, ShowRecent and ShowAnswer, so ShowEmpty is true.
    /// </summary>
    public bool ShowSearching => IsAsking && CurrentResponse is null && !ShowHistory;

    public bool ShowRecent => ShowHistory && !IsAsking;

    public bool ShowHistoryList => ShowRecent && !IsLoadingHistory && !HistoryIsEmpty;

    public bool ShowHistoryEmpty => ShowRecent && !IsLoadingHistory && HistoryIsEmpty;

    public bool ShowAnswer => HasAnswer && !ShowHistory && !IsAsking;

    public bool ShowEmpty => !ShowSearching && !ShowRecent && !ShowAnswer;

    /// <summary>
    /// Guidance appears only when the server found no answer and no source row survived local
    /// lookup; IsCompleteMiss additionally needs no answer text at all.
    /// </summary>
    public bool ShowNoAnswerGuidance => ShowAnswer && !AnswerFound && !HasSources;

    public bool IsCompleteMiss => ShowNoAnswerGuidance && !HasAnswerText;

    /// <summary>
    /// Plain text is the fallback only when markdown parsing produced no blocks.
    /// </summary>
    public bool ShowPlainAnswer => HasAnswerText && MarkdownBlocks.Count == 0;

    public string HeaderLabel =>
        AnswerFound
            ? Strings.Haystack_AnswerFound
            : HasSources
                ? Strings.Haystack_RelatedFiles
                : Strings.Haystack_LimitedInformation;

    public string ConfidenceAutomationName =>
        string.IsNullOrEmpty(ConfidenceText)
            ? string.Empty
            : ConfidenceText + " confidence";

    public bool CanAsk => !IsAsking && !string.IsNullOrWhiteSpace(Question);

    public bool CanClear => !IsAsking && (!string.IsNullOrWhiteSpace(Question) || CurrentResponse is not null);

    private readonly IZaltaNixApi _api;
    private readonly ILogger<HaystackViewModel> _logger;
    private readonly System.Windows.Threading.Dispatcher _dispatcher;
    private readonly ISettingsService _settings;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;

    public HaystackViewModel(
        IZaltaNixApi api,
        ILogger<HaystackViewModel> logger,
        System.Windows.Threading.Dispatcher dispatcher,
        ISettingsService settings,
        IDbContextFactory<ZaltaNixDbContext> dbFactory)
    {
        _api = api;
        _logger = logger;
        _dispatcher = dispatcher;
        _settings = settings;
        _dbFactory = dbFactory;
        Title = "AI Assistant";
        // The setting means "only mine", so it is negated; with nothing stored it reads true and
        // team scope is off.
        HistoryShowTeam = !_settings.GetValue<bool>(ShowOnlyMineSettingsKey, true);
    }

    /// <summary>
    /// Loads only the team disclaimer; LoadDisclaimerAsync swallows its own failures, so this does
    /// not throw for database errors.
    /// </summary>
    public async Task InitializeAsync(CancellationToken ct = default)
    {
        await LoadDisclaimerAsync(ct);
    }

    [RelayCommand(CanExecute = nameof(CanAsk))]
    public async Task AskQuestionAsync()
    {
        var q = Question.Trim();
        // The command's CanExecute covers this too, but the method is public and can be called
        // directly.
        if (string.IsNullOrEmpty(q) || IsAsking)
        {
            return;
        }

        // ShowSearching needs IsAsking true, ShowHistory false and CurrentResponse null, so all
        // three are set before the request and the spinner shows at once.
        IsAsking = true;
        ShowHistory = false;
        CurrentResponse = null;
        ClearAnswerChrome();
        ClearError();
        Announce(LiveProcessing);

        try
        {
            var response = await _api.HaystackAskAsync(new HaystackAskRequest { Question = q });
            await ApplyResponseAsync(response);
            Announce(LiveAnswerReceived);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Haystack ask error");
            // The user sees HaystackErrorCopy's message for the exception; the previous answer was
            // already cleared above, so nothing stale remains on screen.
            SetError(HaystackErrorCopy.FromException(ex));
        }
        finally
        {
            // Runs on success and failure alike, re-enabling Ask and Clear.
            IsAsking = false;
        }
    }

    [RelayCommand]
    public void ToggleHistory()
    {
        ShowHistory = !ShowHistory;
        // Fetches only while nothing is held, so an empty server result triggers a fetch again on
        // each opening.
        if (ShowHistory && _historyRaw.Count == 0)
        {
            _ = LoadHistoryAsync();
        }
    }

    [RelayCommand]
    public async Task SetHistoryScopeAsync(bool showTeam)
    {
        // Same scope: load only if nothing is held. Otherwise persist the inverted value, then
        // reload.
        if (HistoryShowTeam == showTeam)
        {
            if (_historyRaw.Count == 0)
            {
                await LoadHistoryAsync();
            }
            return;
        }

        HistoryShowTeam = showTeam;
        await _settings.SetValueAsync(ShowOnlyMineSettingsKey, !showTeam);
        await LoadHistoryAsync();
    }

    [RelayCommand]
    public async Task LoadHistoryAsync()
    {
        // A call made during a load returns here. The scope captured below is compared after the
        // load, so a switch made meanwhile is not lost: loading "mine" and switching to team
        // mid-flight ends with "mine" != "all" and a second load.
        if (IsLoadingHistory)
        {
            return;
        }

        IsLoadingHistory = true;
        var scope = HistoryShowTeam ? "all" : "mine";
        try
        {
            var items = await _api.GetHaystackHistoryAsync(scope, "desc", 50);
            // A null result counts as an empty list.
            _historyRaw = items ?? new List<HaystackResponse>();
            RebuildHistoryRows();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "History load error");
            // On failure the list is emptied so the view shows its empty state rather than rows
            // from the previous scope.
            _historyRaw = new List<HaystackResponse>();
            RebuildHistoryRows();
        }
        finally
        {
            IsLoadingHistory = false;
        }

        // A scope switch made while this load ran was skipped above, so it is loaded now.
        if (scope != (HistoryShowTeam ? "all" : "mine"))
        {
            await LoadHistoryAsync();
        }
    }

    [RelayCommand]
    public async Task SelectRecentAsync(HaystackRecentItem? item)
    {
        if (item is null)
        {
            return;
        }

        // Replays the stored response without a new API call and puts its original question back
        // in the input.
        Question = item.Response.Question;
        ShowHistory = false;
        await ApplyResponseAsync(item.Response);
    }

    [RelayCommand(CanExecute = nameof(CanClear))]
    public void ResetForm()
    {
        Question = string.Empty;
        CurrentResponse = null;
        ClearAnswerChrome();
        ClearError();
        LiveStatus = string.Empty;
    }

    /// <summary>
    /// Thumbs up sends rating 5; thumbs down sends 1.
    /// </summary>
    [RelayCommand]
    public async Task RateUpAsync() => await SubmitRatingAsync(5);

    [RelayCommand]
    public async Task RateDownAsync() => await SubmitRatingAsync(1);

    public bool TryGetCopyText(out string text)
    {
        // Copies the plain Answer field, not the markdown.
        text = CurrentResponse?.Answer ?? string.Empty;
        return !string.IsNullOrWhiteSpace(text);
    }

    public void MarkCopied() => CopiedFeedback = true;

    public void Announce(string message) => LiveStatus = message;

    private async Task SubmitRatingAsync(int rating)
    {
        if (CurrentResponse is null)
        {
            return;
        }

        ClearError();
        try
        {
            var updated = await _api.RateHaystackResponseAsync(
                CurrentResponse.Id,
                new HaystackRatingRequest { Rating = rating });
            // The server returns the updated response; reapplying it refreshes CurrentRating and
            // the rest of the answer state.
            await ApplyResponseAsync(updated);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Rating error");
            SetError(HaystackErrorCopy.FromException(ex));
        }
    }

    private async Task ApplyResponseAsync(HaystackResponse response)
    {
        // CurrentResponse is set first so its attribute-driven flags update; the flags that depend
        // on AnswerFound and HasSources are raised last, after sources are resolved.
        CurrentResponse = response;
        AnswerFound = response.AnswerFound;
        AnswerPlain = response.Answer ?? string.Empty;
        CurrentRating = response.Rating;
        ApplyConfidence(response.Confidence);
        ApplyMarkdown(response);
        await RebuildValidSourcesAsync(response);

        OnPropertyChanged(nameof(HasAnswerText));
        OnPropertyChanged(nameof(HeaderLabel));
        OnPropertyChanged(nameof(ShowNoAnswerGuidance));
        OnPropertyChanged(nameof(IsCompleteMiss));
    }

    private void ApplyMarkdown(HaystackResponse response)
    {
        var md = response.AnswerMarkdown;
        // Whitespace or null markdown gives zero blocks, which turns ShowPlainAnswer on. A new
        // collection is assigned so its property notifies ShowPlainAnswer.
        var blocks = string.IsNullOrWhiteSpace(md)
            ? Array.Empty<HaystackMarkdownBlock>()
            : HaystackMarkdown.Parse(md);
        MarkdownBlocks = new ObservableCollection<HaystackMarkdownBlock>(blocks);
    }

    private void ApplyConfidence(string? confidence)
    {
        // Case-insensitive; null or any other value gives an empty label, which also empties
        // ConfidenceAutomationName.
        ConfidenceText = confidence?.ToLowerInvariant() switch
        {
            "high" => "High",
            "medium" => "Medium",
            "low" => "Low",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Resolves sources against the local DB (authorization + documentName lookup).
    /// </summary>
    private async Task RebuildValidSourcesAsync(HaystackResponse response)
    {
        var items = new List<HaystackSourceItem>();
        // With no sources the database is not opened, but the empty list is still dispatched so
        // old rows are cleared.
        if (response.Sources.Count > 0)
        {
            await using var db = await _dbFactory.CreateDbContextAsync();

            // Distinct ids let one query fetch all referenced presentations.
            var ids = new HashSet<int>();
            foreach (var s in response.Sources)
            {
                ids.Add(s.PresentationId);
            }

            var presentations = await db.Presentations
                .AsNoTracking()
                .Where(p => ids.Contains(p.Id))
                .ToListAsync();

            var byId = presentations.ToDictionary(p => p.Id);

            // Stays null when no team id is set or the team row is missing; both team-gated flags
            // are then false.
            TeamFlags? team = null;
            if (_settings.TeamId.HasValue)
            {
                var tid = _settings.TeamId.Value;
                var teamEntity = await db.Teams.AsNoTracking().FirstOrDefaultAsync(t => t.Id == tid);
                if (teamEntity is not null)
                {
                    team = new TeamFlags(
                        teamEntity.QuickshareAppEnabled,
                        teamEntity.QuickshareLinkEnabled,
                        teamEntity.HaystackDisclaimer);
                }
            }

            // A non-blank team disclaimer replaces the default text, as LoadDisclaimerAsync also
            // does.
            if (!string.IsNullOrWhiteSpace(team?.Disclaimer))
            {
                DisclaimerText = team.Disclaimer;
            }

            foreach (var s in response.Sources)
            {
                // Sources with no local presentation are dropped. For example, three sources with
                // two held locally give two rows and HasSources true.
                if (!byId.TryGetValue(s.PresentationId, out var p))
                {
                    continue;
                }

                // Positionally, this value becomes CanQuickShare, canEmailAccess becomes
                // CanSendEmail and canShare becomes CanCreateQr in HaystackSourceItem.From.
                var canEmailTeam = (team?.QuickshareAppEnabled ?? false)
                    && _settings.CanSendEmails
                    && p.CanBeSharedViaEmail;
                var canEmailAccess = ShellNavigationAccess.CanBeSentViaEmail(_settings, p.CanBeSharedViaEmail);
                var canShare = (team?.QuickshareLinkEnabled ?? false) && p.CanBeSharedViaLink;

                items.Add(HaystackSourceItem.From(s, p, canEmailTeam, canEmailAccess, canShare));
            }
        }

        // Awaited, so ApplyResponseAsync finishes only after Sources and HasSources are updated on
        // the dispatcher thread.
        await _dispatcher.InvokeAsync(() =>
        {
            Sources = new ObservableCollection<HaystackSourceItem>(items);
            HasSources = Sources.Count > 0;
            OnPropertyChanged(nameof(HeaderLabel));
            OnPropertyChanged(nameof(ShowNoAnswerGuidance));
            OnPropertyChanged(nameof(IsCompleteMiss));
        });
    }

    private void RebuildHistoryRows()
    {
        // Runs on every search change; teamMode decides whether rows may show the asker's name.
        var filtered = FilterAndDedupe(_historyRaw, HistorySearch);
        var teamMode = HistoryShowTeam;
        var rows = new List<HaystackRecentItem>(filtered.Count);
        foreach (var item in filtered)
        {
            rows.Add(HaystackRecentItem.From(item, teamMode));
        }

        // Queued without awaiting, so History and HistoryIsEmpty change after this method returns.
        _dispatcher.BeginInvoke(() =>
        {
            History = new ObservableCollection<HaystackRecentItem>(rows);
            HistoryIsEmpty = History.Count == 0;
        });
    }

    /// <summary>
    /// Filters by a case-insensitive substring of question or answer (a blank term keeps
    /// everything), then keeps one entry per trimmed, case-insensitive question. The first
    /// occurrence's position is kept, but a found answer replaces an unfound one: ["Pricing?"
    /// unfound, "pricing? " found] gives one entry at index 0 holding the found item.
    /// </summary>
    public static IReadOnlyList<HaystackResponse> FilterAndDedupe(
        IEnumerable<HaystackResponse> items,
        string? search)
    {
        var term = search?.Trim() ?? string.Empty;
        var indexByQuestion = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var result = new List<HaystackResponse>();

        foreach (var item in items)
        {
            if (term.Length > 0
                && !ContainsOrdinalIgnoreCase(item.Question, term)
                && !ContainsOrdinalIgnoreCase(item.Answer, term))
            {
                continue;
            }

            var key = item.Question.Trim();
            if (indexByQuestion.TryGetValue(key, out var index))
            {
                if (item.AnswerFound && !result[index].AnswerFound)
                {
                    result[index] = item;
                }

                continue;
            }

            indexByQuestion[key] = result.Count;
            result.Add(item);
        }

        return result;
    }

    private static bool ContainsOrdinalIgnoreCase(string? haystack, string needle)
        => !string.IsNullOrEmpty(haystack)
           && haystack.Contains(needle, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Failures are logged at debug level and ignored, leaving the current disclaimer in place.
    /// </summary>
    private async Task LoadDisclaimerAsync(CancellationToken ct)
    {
        try
        {
            if (!_settings.TeamId.HasValue)
            {
                return;
            }

            var teamId = _settings.TeamId.Value;
            await using var db = await _dbFactory.CreateDbContextAsync(ct);
            var team = await db.Teams.AsNoTracking().FirstOrDefaultAsync(t => t.Id == teamId, ct);
            if (!string.IsNullOrWhiteSpace(team?.HaystackDisclaimer))
            {
                DisclaimerText = team.HaystackDisclaimer!;
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Haystack disclaimer load skipped");
        }
    }

    /// <summary>
    /// Resets every field derived from an answer and assigns fresh empty collections. The dependent
    /// flags are raised by hand because these fields have no attribute links to them.
    /// </summary>
    private void ClearAnswerChrome()
    {
        AnswerFound = false;
        AnswerPlain = string.Empty;
        ConfidenceText = string.Empty;
        HasSources = false;
        CurrentRating = null;
        CopiedFeedback = false;
        Sources = new ObservableCollection<HaystackSourceItem>();
        MarkdownBlocks = new ObservableCollection<HaystackMarkdownBlock>();
        OnPropertyChanged(nameof(HasAnswerText));
        OnPropertyChanged(nameof(HeaderLabel));
        OnPropertyChanged(nameof(ShowNoAnswerGuidance));
        OnPropertyChanged(nameof(IsCompleteMiss));
    }

    /// <summary>
    /// Keeps the bound CanAsk and CanClear values and both commands in step with typing.
    /// </summary>
    partial void OnQuestionChanged(string value)
    {
        OnPropertyChanged(nameof(CanAsk));
        OnPropertyChanged(nameof(CanClear));
        AskQuestionCommand.NotifyCanExecuteChanged();
        ResetFormCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Refilters the held history locally; no server call.
    /// </summary>
    partial void OnHistorySearchChanged(string value)
    {
        RebuildHistoryRows();
    }

    /// <summary>
    /// Snapshot of the team row fields that gate sharing and supply the disclaimer.
    /// </summary>
    private sealed record TeamFlags(bool QuickshareAppEnabled, bool QuickshareLinkEnabled, string? Disclaimer);
}
