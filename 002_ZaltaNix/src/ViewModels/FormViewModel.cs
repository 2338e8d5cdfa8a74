using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;

namespace ZaltaNix.ViewModels;

public sealed partial class FormViewModel : BaseViewModel
{
    /// <summary>
    /// FormViewModel drives one multi-page qualification form for one attendee: page navigation,
    /// required-field checks, conditional visibility, and partial and final saves.
    /// </summary>
    private readonly IZaltaNixApi                       _api;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly Microsoft.Extensions.Logging.ILogger<FormViewModel>  _logger;
    private          string                                _attendeeId;
    private          int                                   _currentPageIndex;
    /// <summary>
    /// Cached result of ScanRequired; reset to null whenever an answer changes or stored responses
    /// are applied, so the scan never reflects stale answers.
    /// </summary>
    private          RequiredQuestionScan?                 _requiredScan;
    /// <summary>
    /// Built lazily on first use from every question's VisibleIf and never rebuilt, since the
    /// form's questions do not change after construction.
    /// </summary>
    private          HashSet<string>?                      _visibilityDrivers;
    /// <summary>
    /// Lets one save run at a time, so a save started before the first POST has returned waits
    /// for its id and PUTs instead of POSTing a second row.
    /// </summary>
    private readonly SemaphoreSlim                         _saveGate = new(1, 1);

    public FormData    FormData  { get; }
    public FormAnswers Answers   { get; }

    /// <summary>
    /// Set once the first partial/final save returns a server id. Subsequent
    /// partials and the final submit then PUT the existing response instead of
    /// POSTing a duplicate row.
    /// </summary>
    public int? ExistingResponseId { get; set; }

    /// <summary>The event the form is filled in for; cached responses are stored under it.</summary>
    public int EventId { get; init; }

    [ObservableProperty] private ObservableCollection<FormQuestionData> _visibleQuestions = new();
    [ObservableProperty] private bool _isSubmitting;
    [ObservableProperty] private bool _isSubmissionSuccessful;

    public string? FocusedQuestionName { get; private set; }

    // ── Page navigation ───────────────────────────────────────────────────────

    public FormViewModel(
        FormData formData,
        string attendeeId,
        IZaltaNixApi api,
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        Microsoft.Extensions.Logging.ILogger<FormViewModel> logger)
    {
        _api        = api;
        _dbFactory  = dbFactory;
        _logger     = logger;
        FormData      = formData;
        Answers       = new FormAnswers(formData.AllQuestions);
        _attendeeId   = attendeeId;
        Title         = formData.Name.Length > 0 ? formData.Name : "Qualification";
        // Must run after Answers is created, because the VisibleIf conditions are evaluated
        // against it.
        RefreshVisibleQuestions();
    }

    /// <summary>The page currently shown, or null when the form has no pages
    /// or the index is out of range.</summary>
    public FormPageData? CurrentPage =>
        FormData.Pages.Count > 0 && _currentPageIndex < FormData.Pages.Count
            ? FormData.Pages[_currentPageIndex] : null;

    public bool IsOnFirstPage => _currentPageIndex == 0;
    /// <summary>
    /// With zero pages this is true at index 0 (0 &gt;= -1), so NextPage on an empty form saves
    /// without moving.
    /// </summary>
    public bool IsOnLastPage  => _currentPageIndex >= FormData.Pages.Count - 1;
    /// <summary>
    /// Clamped to 1 so a form with no pages still reports one page and the indicator stays empty.
    /// </summary>
    public int  PageCount     => Math.Max(FormData.Pages.Count, 1);
    public int  DisplayPage   => _currentPageIndex + 1;

    /// <summary>The "Page N of M" progress text; empty for single-page forms.</summary>
    public string PageIndicator => PageCount <= 1
        ? string.Empty
        : $"Page {DisplayPage} of {PageCount}";

    [RelayCommand]
    public void NextPage()
    {
        // Reject if any visible required question on the current page is unanswered.
        foreach (var q in VisibleQuestions)
        {
            if (!q.IsRequired) continue;
            if (!Answers.HasAnswer(q.Name))
            {
                SetError("Please complete all required fields on this page.");
                return;
            }
        }

        ClearError();
        FocusedQuestionName = null;
        // Fire-and-forget: navigation does not wait on the network, and PostPartialAsync swallows
        // every failure so an offline save never stops paging.
        _ = PostPartialAsync();
        if (!IsOnLastPage)
        {
            // On the last page NextPage only validates and saves a partial; the final save goes
            // through SubmitAsync.
            ShowPageIndex(_currentPageIndex + 1);
        }
    }

    [RelayCommand]
    public void PreviousPage()
    {
        if (IsOnFirstPage) return;
        ClearError();
        FocusedQuestionName = null;
        ShowPageIndex(_currentPageIndex - 1);
    }

    /// <summary>
    /// Covers every question in the form, not just the current page, counting only questions that
    /// are required and currently visible. Completion is answered/required, e.g. 3 of 4 answered
    /// gives 0.75; with no required questions it is 1.0.
    /// </summary>
    public RequiredQuestionScan ScanRequired()
    {
        if (_requiredScan is { } cached)
        {
            return cached;
        }

        string? firstUnanswered = null;
        int firstUnansweredPageIndex = -1;
        int required = 0;
        int answered = 0;

        foreach (var question in FormData.AllQuestions)
        {
            if (!question.IsRequired || !IsQuestionVisible(question))
            {
                continue;
            }

            required++;
            if (Answers.HasAnswer(question.Name))
            {
                answered++;
                continue;
            }

            if (firstUnanswered is null)
            {
                firstUnanswered = question.Name;
                // PageNumber is 1-based, so page 2 maps to index 1. A question with no page number
                // (0 or less) falls back to the current page.
                firstUnansweredPageIndex = question.PageNumber > 0
                    ? question.PageNumber - 1
                    : _currentPageIndex;
            }
        }

        double completion = required == 0 ? 1.0 : (double)answered / required;
        _requiredScan = new RequiredQuestionScan(
            required > 0,
            completion,
            firstUnanswered,
            firstUnansweredPageIndex);
        return _requiredScan.Value;
    }

    /// <summary>
    /// Returns true when something is still unanswered, after moving to its page and setting the
    /// focus and error text; the caller should then abort the save.
    /// </summary>
    public bool TryFocusUnansweredRequired()
    {
        var scan = ScanRequired();
        if (scan.FirstUnanswered is null)
        {
            FocusedQuestionName = null;
            return false;
        }

        if (scan.PageIndex != _currentPageIndex)
        {
            ShowPageIndex(scan.PageIndex);
        }

        FocusedQuestionName = scan.FirstUnanswered;
        SetError("Fill in the required fields before saving.");
        return true;
    }

    public bool NotifyAnswerChanged(string questionName)
    {
        _requiredScan = null;
        // Visibility is recomputed only when the changed question is referenced in some VisibleIf;
        // other answers just invalidate the required scan.
        if (!AffectsVisibility(questionName))
        {
            return false;
        }

        RefreshVisibleQuestions();
        return true;
    }

    /// <summary>Switch the attendee the answers are submitted for without
    /// rebuilding the ViewModel.</summary>
    public void BindAttendee(string attendeeId)
    {
        _attendeeId = attendeeId;
    }

    /// <summary>
    /// Stash the server id and prefill answers from a previously-saved response.
    /// </summary>
    public void NoteExistingResponse(int? serverResponseId, string? responsesJson)
    {
        // Only a positive id is kept; null or 0 leaves any existing id in place so later saves
        // still PUT.
        if (serverResponseId is > 0)
        {
            ExistingResponseId = serverResponseId;
        }
        if (!string.IsNullOrWhiteSpace(responsesJson))
        {
            Answers.ApplyStoredResponses(responsesJson);
        }
        _requiredScan = null;
        RefreshVisibleQuestions();
    }

    // ── Submission ────────────────────────────────────────────────────────────

    [RelayCommand]
    public async Task SubmitAsync()
    {
        // The required check runs before the IsSubmitting guard, so a blocked submit never sets
        // the busy flag.
        if (TryFocusUnansweredRequired())
        {
            return;
        }

        if (IsSubmitting) return;
        IsSubmitting = true;
        ClearError();

        try
        {
            // Any server failure here skips the local cache and success flag and is reported by
            // the outer catch.
            var data = await SendAnswersAsync();

            // Cache locally; a failure here doesn't fail the submission.
            try
            {
                // Without an attendee id there is no key for the cached row, so caching is skipped
                // while the server submission still counts as successful.
                if (!string.IsNullOrEmpty(_attendeeId))
                {
                    await using var db = await _dbFactory.CreateDbContextAsync();
                    var json = JsonSerializer.Serialize(data);
                    // At most one cached row per attendee and form: an existing row is overwritten
                    // rather than duplicated.
                    var existing = await db.FormResponses
                        .FirstOrDefaultAsync(r => r.AttendeeId == _attendeeId && r.FormId == FormData.Id);
                    if (existing is not null)
                    {
                        existing.EventId = EventId;
                        existing.Responses = json;
                        existing.SubmittedAt = DateTime.UtcNow;
                    }
                    else
                    {
                        db.FormResponses.Add(new FormResponseEntity
                        {
                            AttendeeId  = _attendeeId,
                            FormId      = FormData.Id,
                            EventId     = EventId,
                            Responses   = json,
                            SubmittedAt = DateTime.UtcNow
                        });
                    }
                    await db.SaveChangesAsync();
                }
            }
            catch (Exception cacheEx)
            {
                _logger.LogWarning(cacheEx, "Could not cache form response locally");
            }

            IsSubmissionSuccessful = true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Form submission error");
            SetError("Submission failed. Please check your connection and try again.");
        }
        finally
        {
            IsSubmitting = false;
        }
    }

    // ── Helpers ───────────────────────────────────────────────────────────────

    private void RefreshVisibleQuestions()
    {
        // With no current page, falls back to all questions of the form.
        var visible = (CurrentPage?.Questions ?? FormData.AllQuestions.ToList())
            .Where(q => string.IsNullOrEmpty(q.VisibleIf)
                     || VisibleIfEvaluator.Evaluate(q.VisibleIf, Answers))
            .ToList();

        VisibleQuestions.Clear();
        foreach (var q in visible) VisibleQuestions.Add(q);
    }

    private async Task PostPartialAsync()
    {
        // Partial saves need an attendee; without one nothing is sent, so no response id is
        // created early.
        if (string.IsNullOrEmpty(_attendeeId)) return;
        try { await SendAnswersAsync(); }
        catch { /* fire-and-forget */ }
    }

    /// <summary>
    /// Shared POST-or-PUT path. Used for both per-page partial saves and the final
    /// submit. Records the server-assigned id on first save so subsequent saves
    /// update the existing response rather than adding a duplicate.
    /// </summary>
    private async Task<Dictionary<string, object?>> SendAnswersAsync()
    {
        await _saveGate.WaitAsync();
        try
        {
            var data = Answers.ToSubmissionDictionary();
            // Once an id is known every later save updates that response, keeping one server row
            // per form fill-in.
            if (ExistingResponseId is { } existingId)
            {
                await _api.UpdateFormResponseAsync(existingId, new { Responses = data });
                return data; // PUT bodies don't carry attendeeId (server URL identifies the row)
            }

            var response = await _api.SubmitFormResponseAsync(FormData.Id, new { Responses = data, AttendeeId = _attendeeId });
            // An id of 0 or less is not stored, so the next save will POST again.
            if (response.Id > 0)
            {
                ExistingResponseId = response.Id;
            }
            return data;
        }
        finally
        {
            _saveGate.Release();
        }
    }

    private bool AffectsVisibility(string questionName)
    {
        _visibilityDrivers ??= BuildVisibilityDrivers();
        return _visibilityDrivers.Contains(questionName);
    }

    private HashSet<string> BuildVisibilityDrivers()
    {
        // Ordinal comparison, so question names must match the VisibleIf references exactly,
        // including case.
        var drivers = new HashSet<string>(StringComparer.Ordinal);
        foreach (var question in FormData.AllQuestions)
        {
            VisibleIfDrivers.Collect(question.VisibleIf, drivers);
        }

        return drivers;
    }

    private void ShowPageIndex(int index)
    {
        // No bounds check here; callers pass only indexes from navigation or from a scan's page
        // index.
        _currentPageIndex = index;
        RefreshVisibleQuestions();
        OnPropertyChanged(nameof(IsOnFirstPage));
        OnPropertyChanged(nameof(IsOnLastPage));
        OnPropertyChanged(nameof(DisplayPage));
        OnPropertyChanged(nameof(PageIndicator));
    }

    private bool IsQuestionVisible(FormQuestionData question) =>
        string.IsNullOrEmpty(question.VisibleIf)
        || VisibleIfEvaluator.Evaluate(question.VisibleIf, Answers);
}

/// <summary>
/// Aggregated required-question status across all visible questions.
/// Computed once via <see cref="FormViewModel.ScanRequired"/> and cached until
/// an answer changes.
/// </summary>
public readonly record struct RequiredQuestionScan(
    bool HasRequired,
    double Completion,
    string? FirstUnanswered,
    int PageIndex);
