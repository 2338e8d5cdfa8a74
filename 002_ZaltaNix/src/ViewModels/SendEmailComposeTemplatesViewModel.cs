/*
 * Backs a template picker inside email compose. It loads share templates from a local catalog,
 * then syncs online and reloads. It narrows them by segment, search text, brand and an optional
 * share-link requirement, and groups the resulting cards into rows whose column count follows the
 * available width. Selecting a template goes through a select pipeline, and a generation counter
 * lets only the newest selection report back. The brand choice is saved per team id read from
 * settings. InitializeAsync sets the real session and triggers the first load, so it must run
 * before other work relies on Session.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.Responses;
using ZaltaNix.Services;

namespace ZaltaNix.ViewModels;

public sealed partial class SendEmailComposeTemplatesViewModel : BaseViewModel
{
    /// <summary>
    /// Always added as the first entry of BrandChoices and used as the initial SelectedBrandChoice.
    /// </summary>
    public const string AllBrandsLabel = "All Brands";
    private readonly IShareTemplateCatalog _templates;
    private readonly ShareTemplateSelectPipeline _selectPipeline;
    private readonly IConnectivityService _connectivity;
    private readonly ISettingsService _settings;
    private readonly IAppDialogs _dialogs;
    private readonly ILogger<SendEmailComposeTemplatesViewModel> _logger;
    /// <summary>
    /// Incremented by each SelectTemplateCoreAsync call. A call whose number no longer matches has
    /// been overtaken by a newer one, so it neither reports its result nor clears
    /// IsEvaluatingSelection.
    /// </summary>
    private int _selectGeneration;
    /// <summary>
    /// Captured from settings in InitializeAsync; while null, the brand filter is neither loaded
    /// nor saved.
    /// </summary>
    private int? _teamId;
    /// <summary>
    /// While true, OnSelectedBrandChoiceChanged only raises notifications and skips saving and
    /// refiltering. It is set around programmatic assignments that must not write to settings.
    /// </summary>
    private bool _suppressBrandChoice;


    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _showLoadingOverlay;

    [ObservableProperty]
    private bool _isEvaluatingSelection;

    [ObservableProperty]
    private string? _loadError;

    [ObservableProperty]
    private bool _hasLoadError;

    [ObservableProperty]
    private string? _selectionError;

    [ObservableProperty]
    private bool _hasSelectionError;

    [ObservableProperty]
    private bool _showEmpty;

    [ObservableProperty]
    private bool _showList;

    /// <summary>
    /// Changing it raises the three IsXSegment notifications and reapplies the filter at once,
    /// without the debounce used for search.
    /// </summary>
    [ObservableProperty]
    private SendEmailComposeTemplateBrowserSegment _segment =
        SendEmailComposeTemplateBrowserSegment.All;

    [ObservableProperty]
    private string _selectedBrandChoice = AllBrandsLabel;

    [ObservableProperty]
    private string _emptyTitle = "No Templates";

    [ObservableProperty]
    private string _emptyDescription = "No email templates are available for this team.";

    [ObservableProperty]
    private bool _showBrandFilter;

    [ObservableProperty]
    private bool _requiresShareLinkTag;

    [ObservableProperty]
    private bool _showShareLinkFilterStatus;

    [ObservableProperty]
    private string _shareLinkFilterTitle = "Sending this file by email";

    [ObservableProperty]
    private string _shareLinkFilterDetail = string.Empty;

    [ObservableProperty]
    private bool _showClearFiltersButton;

    /// <summary>
    /// Layout defaults until UpdateLayoutForWidth receives a positive width.
    /// </summary>
    [ObservableProperty]
    private double _cardWidth = 320;

    [ObservableProperty]
    private double _screenshotHeight = 160;

    [ObservableProperty]
    private int _gridColumnCount = 3;

    public SendEmailComposeSession Session => _session;

    public SendEmailComposeTemplatesViewModel(
        IShareTemplateCatalog templates,
        ShareTemplateSelectPipeline selectPipeline,
        IConnectivityService connectivity,
        ISettingsService settings,
        IAppDialogs dialogs,
        ILogger<SendEmailComposeTemplatesViewModel> logger)
    {
        _templates = templates;
        _selectPipeline = selectPipeline;
        _connectivity = connectivity;
        _settings = settings;
        _dialogs = dialogs;
        _logger = logger;
        Title = "Choose Template";
    }

    public ObservableCollection<SendEmailComposeTemplateCardItem> FilteredTemplates { get; } = new();

    public ObservableCollection<SendEmailComposeTemplateCardRow> FilteredRows { get; } = new();

    public ObservableCollection<string> BrandChoices { get; } = new();

    public IReadOnlyList<SendEmailComposeTemplateBrowserSegment> Segments { get; } =
    [
        SendEmailComposeTemplateBrowserSegment.Featured,
        SendEmailComposeTemplateBrowserSegment.Recent,
        SendEmailComposeTemplateBrowserSegment.All
    ];

    public string SegmentFeaturedTitle =>
        SendEmailComposeTemplateBrowserSegmentUi.Title(SendEmailComposeTemplateBrowserSegment.Featured);

    public string SegmentRecentTitle =>
        SendEmailComposeTemplateBrowserSegmentUi.Title(SendEmailComposeTemplateBrowserSegment.Recent);

    public string SegmentAllTitle =>
        SendEmailComposeTemplateBrowserSegmentUi.Title(SendEmailComposeTemplateBrowserSegment.All);

    /// <summary>
    /// The setter reacts only to true, so a radio-style binding that unchecks this option leaves
    /// Segment as set by the newly checked one.
    /// </summary>
    public bool IsFeaturedSegment
    {
        get => Segment == SendEmailComposeTemplateBrowserSegment.Featured;
        set
        {
            if (value)
                Segment = SendEmailComposeTemplateBrowserSegment.Featured;
        }
    }

    public bool IsRecentSegment
    {
        get => Segment == SendEmailComposeTemplateBrowserSegment.Recent;
        set
        {
            if (value)
                Segment = SendEmailComposeTemplateBrowserSegment.Recent;
        }
    }

    public bool IsAllSegment
    {
        get => Segment == SendEmailComposeTemplateBrowserSegment.All;
        set
        {
            if (value)
                Segment = SendEmailComposeTemplateBrowserSegment.All;
        }
    }

    /// <summary>
    /// Constructed with null until InitializeAsync supplies the caller's session.
    /// </summary>
    private SendEmailComposeSession _session = new(null);
    private List<ShareTemplateResponse> _allTemplates = new();
    private List<ShareTemplateResponse> _recentTemplates = new();
    /// <summary>
    /// Shared by every keystroke, so scheduling a new delay supersedes the previous one.
    /// </summary>
    private readonly SearchDebouncer _searchDebounce = new();

    /// <summary>
    /// The order matters. The session is stored first because RequiresShareLinkTag, the filter and
    /// auto-select read it. The stored brand is applied without saving or filtering, since
    /// LoadAsync filters once the templates are in.
    /// </summary>
    public async Task InitializeAsync(
        SendEmailComposeSession session,
        CancellationToken ct = default)
    {
        _session = session ?? throw new ArgumentNullException(nameof(session));
        RequiresShareLinkTag = session.Prefill.HasPresentationPrefill;
        SearchText = string.Empty;
        // The generated setter only fires OnSegmentChanged when the value differs, so this
        // refilters only if another segment was active.
        Segment = SendEmailComposeTemplateBrowserSegment.All;

        _teamId = _settings.TeamId;
        var storedBrand = _teamId is { } teamId
            ? SendEmailComposeTemplateFilterStore.Load(_settings, teamId).BrandName
            : null;
        SetBrandChoice(storedBrand, persist: false, applyFilter: false);

        ClearSelectionError();
        await LoadAsync(ct);
    }

    partial void OnSearchTextChanged(string value)
    {
        // Fire-and-forget; the debounced pass runs ApplyFilter only if this text is still current
        // after the delay.
        _ = DebouncedApplyFilterAsync(value);
    }

    partial void OnSegmentChanged(SendEmailComposeTemplateBrowserSegment value)
    {
        OnPropertyChanged(nameof(IsFeaturedSegment));
        OnPropertyChanged(nameof(IsRecentSegment));
        OnPropertyChanged(nameof(IsAllSegment));
        ApplyFilter();
    }

    partial void OnSelectedBrandChoiceChanged(string value)
    {
        // Both depend on SelectedBrandChoice, so they are notified even when saving and filtering
        // are suppressed.
        OnPropertyChanged(nameof(SelectedBrand));
        OnPropertyChanged(nameof(HasActiveBrandFilter));

        if (_suppressBrandChoice)
            return;

        PersistBrandFilter();
        ApplyFilter();
    }

    public string? SelectedBrand =>
        SendEmailComposeTemplateBrowserCopy.ToBrandFilterValue(SelectedBrandChoice);

    public bool HasActiveBrandFilter => SelectedBrand is not null;

    /// <summary>
    /// Prefers the id of the loaded template object and falls back to the session's stored id when
    /// none is loaded yet.
    /// </summary>
    public int? SelectedTemplateId =>
        _session.SelectedTemplate?.Id ?? _session.SelectedTemplateId;

    public event Action? RequestClose;

    /// <summary>Raised when the details of a template should be shown.</summary>
    public event Action<ShareTemplateResponse>? RequestShowDetails;

    /// <summary>
    /// Recomputes card width, screenshot height and column count for the available width.
    /// </summary>
    public void UpdateLayoutForWidth(double availableWidth)
    {
        // Non-positive widths, such as before the view is measured, leave the layout unchanged.
        if (availableWidth <= 0)
            return;

        var nextCardWidth = SendEmailComposeTemplateGridLayout.CardWidthFor(availableWidth);
        var nextColumns = SendEmailComposeTemplateGridLayout.ColumnsForWidth(availableWidth);
        // Sub-half-pixel changes are ignored, e.g. 320 to 320.3 does not re-layout.
        var cardChanged = Math.Abs(CardWidth - nextCardWidth) >= 0.5;
        var columnsChanged = GridColumnCount != nextColumns;
        if (!cardChanged && !columnsChanged)
            return;

        CardWidth = nextCardWidth;
        ScreenshotHeight = SendEmailComposeTemplateGridLayout.ScreenshotHeightFor(nextCardWidth);
        // Rows are regrouped only when the column count changes; a width change alone just resizes
        // the existing cards.
        if (columnsChanged)
        {
            GridColumnCount = nextColumns;
            RebuildRows();
        }
    }

    /// <summary>
    /// Maps a stored brand name to a picker entry. The assignment is suppressed so that the persist
    /// and applyFilter flags alone decide whether settings are written and the list refreshed.
    /// </summary>
    private void SetBrandChoice(string? brandName, bool persist, bool applyFilter)
    {
        var choice = SendEmailComposeTemplateBrowserCopy.ToBrandChoice(brandName);
        if (!string.Equals(SelectedBrandChoice, choice, StringComparison.Ordinal))
        {
            _suppressBrandChoice = true;
            try
            {
                SelectedBrandChoice = choice;
            }
            finally
            {
                _suppressBrandChoice = false;
            }
        }

        if (persist)
            PersistBrandFilter();

        if (applyFilter)
            ApplyFilter();
    }

    private void PersistBrandFilter()
    {
        // No team id means there is no key to save under, so the choice stays in memory only.
        if (_teamId is not { } teamId)
            return;

        SendEmailComposeTemplateFilterStore.Save(
            _settings,
            teamId,
            new SendEmailComposeTemplateFilter { BrandName = SelectedBrand });
    }

    [RelayCommand]
    private async Task LoadAsync(CancellationToken ct = default)
    {
        // Loading starts with cleared errors so a retry does not keep showing the previous
        // failure.
        IsLoading = true;
        LoadError = null;
        HasLoadError = false;
        NotifyListState();

        try
        {
            // Fast pass: show the local cache first, then refresh online.
            await ApplyLocalAsync(ct);

            // When the cache already has templates, the spinner is dropped early so the list shows
            // while the online sync runs.
            if (_allTemplates.Count > 0)
            {
                IsLoading = false;
                NotifyListState();
            }

            // Runs against the cache first so a pending template found locally is selected without
            // waiting for the network; it runs again after the sync in case the template only
            // arrives then.
            await TryAutoSelectPendingAsync(ct);

            if (_connectivity.IsConnected)
            {
                try
                {
                    await _templates.SyncTemplatesAsync(ct);
                    await ApplyLocalAsync(ct);
                    await TryAutoSelectPendingAsync(ct);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Online template refresh failed; keeping local cache");

                    if (_allTemplates.Count == 0)
                    {
                        LoadError = "Something went wrong. Please try again.";
                        HasLoadError = true;
                    }
                }
            }
            else if (_allTemplates.Count == 0)
            {
                LoadError = "Templates aren’t available offline yet. Connect once to download them.";
                HasLoadError = true;
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Any other failure leaves no lists at all, so stale cards are removed along with the
            // data.
            _logger.LogWarning(ex, "Failed to load share templates for compose");
            LoadError = "Something went wrong. Please try again.";
            HasLoadError = true;
            _allTemplates = [];
            _recentTemplates = [];
            FilteredTemplates.Clear();
            RebuildRows();
        }
        finally
        {
            IsLoading = false;
            NotifyListState();
        }
    }

    private async Task ApplyLocalAsync(CancellationToken ct)
    {
        // Both reads are independent -- run them concurrently.
        var allTask = _templates.GetAllTemplatesAsync(ct);
        var recentTask = _templates.GetRecentTemplatesAsync(ct);
        // Awaiting the completed tasks afterwards just yields their results.
        await Task.WhenAll(allTask, recentTask);

        _allTemplates = await allTask;
        _recentTemplates = await recentTask;

        // Brands are taken only from templates that pass the share-link requirement, so a brand
        // whose templates are all excluded is not offered.
        var selectableTemplates = _allTemplates
            .Where(t => SendEmailShareLinkFiltering.IsSelectableComposeTemplate(t, RequiresShareLinkTag));

        RebuildBrandChoices(SendEmailComposeTemplateFilter.AvailableBrands(selectableTemplates));
        ApplyFilter();
    }

    private void RebuildBrandChoices(IReadOnlyList<string> brands)
    {
        // A brand that is no longer offered falls back to the all-brands choice. The saved setting
        // is not rewritten here because the assignment is suppressed.
        var savedBrand = SelectedBrand;
        if (savedBrand is not null &&
            !brands.Contains(savedBrand, StringComparer.Ordinal))
        {
            savedBrand = null;
        }

        // The brand picker only appears when there are at least two brands to choose between.
        ShowBrandFilter = brands.Count >= 2;

        _suppressBrandChoice = true;
        try
        {
            BrandChoices.Clear();
            BrandChoices.Add(AllBrandsLabel);
            foreach (var brand in brands)
                BrandChoices.Add(brand);

            SelectedBrandChoice = SendEmailComposeTemplateBrowserCopy.ToBrandChoice(savedBrand);
        }
        finally
        {
            _suppressBrandChoice = false;
        }
    }

    [RelayCommand]
    private void ClearFilters()
    {
        // Clearing the search schedules a debounced filter, while the brand reset below filters
        // and saves immediately.
        SearchText = string.Empty;
        SetBrandChoice(null, persist: true, applyFilter: true);
    }

    [RelayCommand]
    private void ShowDetails(ShareTemplateResponse? template)
    {
        if (template == null)
            return;

        RequestShowDetails?.Invoke(template);
    }

    [RelayCommand]
    private async Task SelectTemplateAsync(ShareTemplateResponse? template)
    {
        if (template == null)
            return;

        // Picking the already selected template does nothing, so it neither reruns the pipeline
        // nor closes the picker.
        if (_session.SelectedTemplate?.Id == template.Id)
            return;

        // A confirmation is asked only when a template is selected and personalization answers
        // exist, since those would be cleared.
        if (_session.SelectedTemplate is not null && _session.CustomTagValues.Count > 0)
        {
            var confirmed = await _dialogs.ConfirmAsync(
                "Change template?",
                "Changing the template clears your personalization answers.",
                "Change Template",
                destructive: true);
            if (!confirmed)
                return;
        }

        // The picker closes only when the pipeline applied the template; failures and overtaken
        // calls keep it open.
        if (await SelectTemplateCoreAsync(template))
        {
            RefreshSelectedFlags();
            RequestClose?.Invoke();
        }
    }

    /// <summary>Runs a template through the select pipeline; true when it was applied.</summary>
    public async Task<bool> SelectTemplateCoreAsync(
        ShareTemplateResponse template,
        CancellationToken ct = default)
    {
        // Can be called directly, e.g. from TryAutoSelectPendingAsync, so the confirmation and
        // same-id checks in SelectTemplateAsync do not apply here.
        ArgumentNullException.ThrowIfNull(template);

        var generation = Interlocked.Increment(ref _selectGeneration);

        IsEvaluatingSelection = true;
        ClearSelectionError();

        try
        {
            // Prefer the full template detail over the list shape when available.
            var full = await _templates.GetTemplateAsync(template.Id, ct);
            // A null result from the catalog keeps the list item passed in.
            if (full is not null)
                template = full;

            // The isCurrent lambda reads the field each time it is called, so the pipeline can
            // tell mid-run whether a newer selection has started.
            var result = await _selectPipeline.SelectAsync(
                _session,
                template,
                isCurrent: () => generation == _selectGeneration,
                ct);

            // An overtaken call returns false without touching SelectionError, leaving error
            // reporting to the newer call.
            if (generation != _selectGeneration)
                return false;

            if (result.IsFailed)
            {
                SelectionError = result.ErrorMessage;
                HasSelectionError = true;
                return false;
            }

            // A result that neither failed nor was applied also returns false.
            return result.Status == ShareTemplateSelectStatus.Applied;
        }
        finally
        {
            // Only the newest call clears the busy flag, so an older call finishing late does not
            // hide the indicator of a newer one.
            if (generation == _selectGeneration)
                IsEvaluatingSelection = false;
        }
    }

    private async Task TryAutoSelectPendingAsync(CancellationToken ct)
    {
        // Priority: the draft's pending id, then the prefill id, then the stored id when no
        // template object is loaded.
        var pendingId = _session.Draft.PendingTemplateId
            ?? _session.Prefill.TemplateId
            ?? (_session.SelectedTemplate is not null ? null : _session.SelectedTemplateId);

        if (_session.SelectedTemplate is not null || pendingId is not { } tid)
            return;

        // Only ids present in the loaded list are selected; the pipeline result is ignored and
        // flags are refreshed either way.
        var template = _allTemplates.FirstOrDefault(t => t.Id == tid);
        if (template is null)
            return;

        await SelectTemplateCoreAsync(template, ct);
        RefreshSelectedFlags();
    }

    private void ApplyFilter()
    {
        var filter = new SendEmailComposeTemplateFilter { BrandName = SelectedBrand };
        var items = SendEmailComposeTemplateFilter.Apply(
            Segment,
            _allTemplates,
            _recentTemplates,
            SearchText,
            filter,
            t => SendEmailShareLinkFiltering.IsSelectableComposeTemplate(t, RequiresShareLinkTag));

        // Read once so every card is compared against the same id.
        var selectedId = SelectedTemplateId;

        // Same ids & order: refresh selection flags in place instead of rebuilding the cards.
        if (SameTemplateIds(FilteredTemplates, items))
        {
            // Same ids in the same order: only the selection flags change, which avoids rebuilding
            // the rows.
            foreach (var row in FilteredTemplates)
                row.IsSelected = selectedId == row.Id;

            NotifyListState();
            return;
        }

        // Different set: reuse the existing card for any template still present
        // instead of rebuilding every card.
        var existing = new Dictionary<int, SendEmailComposeTemplateCardItem>(FilteredTemplates.Count);
        // TryAdd keeps the first card when an id repeats.
        foreach (var row in FilteredTemplates)
            existing.TryAdd(row.Id, row);

        FilteredTemplates.Clear();

        foreach (var template in items)
        {
            // A reused card keeps its existing instance; it is not rebuilt from the newly loaded
            // response.
            var row = existing.TryGetValue(template.Id, out var current)
                ? current
                : new SendEmailComposeTemplateCardItem(template);
            row.IsSelected = selectedId == template.Id;
            FilteredTemplates.Add(row);
        }

        RebuildRows();
        NotifyListState();
    }

    private void RebuildRows()
    {
        // Each chunk from BuildRows, at most GridColumnCount cards, becomes one row object.
        FilteredRows.Clear();
        foreach (var row in SendEmailComposeTemplateGridLayout.BuildRows(FilteredTemplates, GridColumnCount))
            FilteredRows.Add(new SendEmailComposeTemplateCardRow(row));
    }

    private static bool SameTemplateIds(
        IReadOnlyList<SendEmailComposeTemplateCardItem> current,
        IReadOnlyList<ShareTemplateResponse> rows)
    {
        // Order-sensitive: ids [1, 2] against [2, 1] count as different and force a rebuild.
        if (current.Count != rows.Count)
            return false;

        for (var i = 0; i < rows.Count; i++)
        {
            if (current[i].Id != rows[i].Id)
                return false;
        }

        return true;
    }

    /// <summary>Syncs card selected flags from <see cref="_session"/>'s selected template id.</summary>
    private void RefreshSelectedFlags()
    {
        var selectedId = SelectedTemplateId;
        foreach (var row in FilteredTemplates)
            row.IsSelected = selectedId == row.Id;

        // SelectedTemplateId is computed from the session, so its change has to be announced by
        // hand.
        OnPropertyChanged(nameof(SelectedTemplateId));
    }

    private async Task DebouncedApplyFilterAsync(string raw)
    {
        // Each keystroke restarts a 200 ms wait; a false result from WaitAsync ends this pass.
        _searchDebounce.Schedule(200);
        if (!await _searchDebounce.WaitAsync())
            return;

        // A newer keystroke schedules its own filter; skip the stale pass.
        if (!string.Equals(SearchText, raw, StringComparison.Ordinal))
            return;

        ApplyFilter();
    }

    private void ClearSelectionError()
    {
        SelectionError = null;
        HasSelectionError = false;
    }

    private void NotifyListState()
    {
        // Both counts receive the filtered count.
        var state = ListPaneState.Compute(
            isLoading: IsLoading,
            totalCount: FilteredTemplates.Count,
            visibleCount: FilteredTemplates.Count,
            hasError: HasLoadError);

        ShowLoadingOverlay = state.ShowLoadingOverlay;
        ShowEmpty = state.ShowEmpty;
        ShowList = state.ShowList;

        var selectedName = _session.SelectedPresentations.FirstOrDefault()?.Name;
        // The share-link status line appears only when that filter is required and at least one
        // template is listed.
        ShowShareLinkFilterStatus =
            RequiresShareLinkTag &&
            FilteredTemplates.Count > 0;
        ShareLinkFilterDetail = SendEmailShareLinkFilterMessaging.StatusDetail(selectedName)!;

        var hasSearch = !string.IsNullOrWhiteSpace(SearchText);
        var empty = SendEmailComposeTemplateBrowserCopy.ResolveEmpty(
            hasSearch,
            HasActiveBrandFilter,
            requiresShareLinkTag: RequiresShareLinkTag && FilteredTemplates.Count == 0 && !hasSearch,
            shareLinkMessage: SendEmailShareLinkFilterMessaging.EmptyMessage(selectedName),
            Segment);
        EmptyTitle = empty.Title;
        EmptyDescription = empty.Description;
        // The clear-filters button requires the empty state to be visible as well as the copy
        // asking for it.
        ShowClearFiltersButton = ShowEmpty && empty.ShowClearFilters;
    }

    public void CancelPendingWork()
    {
        // Only the pending search pass is cancelled; loading and template selection continue.
        _searchDebounce.Cancel();
    }
}
