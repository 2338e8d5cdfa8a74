using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using Microsoft.EntityFrameworkCore;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Congresses
{
    /// <summary>
    /// Displays and processes an event's qualification form for an attendee.
    /// </summary>
    public sealed partial class AttendeeFormPage : Page
    {
        private EventEntity? _event;
        private AttendeeEntity? _attendee;
        private FormViewModel? _viewModel;
        private FormQuestionPresenter? _presenter;

        /// <summary>The attendee was created by a scan and should be discarded if the form is
        /// left with required questions unanswered.</summary>
        private readonly bool _isFromScan;
        private bool _hasEventForm;
        private bool _formLoadFinished;
        private bool _formSubmitted;
        private bool _scanLeaveHandled;

        public AttendeeFormPage() => InitializeComponent();

        /// <summary>
        /// Creates the page for an event/attendee pair and wires its lifecycle handlers.
        /// </summary>
        /// <param name="isFromScan">
        /// True when the attendee was just created by a scan and should be discarded if the
        /// form is left with required questions unanswered.
        /// </param>
        public AttendeeFormPage(EventEntity ev, AttendeeEntity attendee, bool isFromScan = false) : this()
        {
            _event = ev;
            _attendee = attendee;
            _isFromScan = isFromScan;

            Loaded += async (_, _) => await InitializeFormAsync();

            // Unloaded also covers leaving by other means than the back button; the
            // _scanLeaveHandled flag keeps this from repeating a discard that Back_Click already
            // did.
            Unloaded += async (_, _) => await DiscardScanAttendeeIfRequiredAsync();
        }

        private async Task InitializeFormAsync()
        {
            // An event only has a form to show when it references one and the current kiosk's
            // team has forms enabled (the form module is team-gated).
            _hasEventForm = AttendeeApprovalGate.ShouldShowEventForm(
                _event?.FormId,
                await ReadFormsEnabledAsync(),
                _event?.IsInPast(null) ?? false);

            if (!_hasEventForm)
            {
                // Marked finished even though no form exists, so the discard gate can tell "no
                // form" apart from "still loading".
                _formLoadFinished = true;
                ShowState(noForm: true);
                return;
            }

            try
            {
                // Passing the attendee's existing FormResponseId lets a previously saved response
                // be reopened instead of starting a new one.
                var loaded = await EmbeddedEventForm.TryLoadAsync(_event!, _attendee?.Id, _attendee?.FormResponseId);
                _viewModel = loaded;
                // Set before the null check so a load that finds no form still counts as finished
                // for the discard gate.
                _formLoadFinished = true;

                if (_viewModel == null)
                {
                    ShowState(noForm: true);
                    return;
                }

                _presenter = new FormQuestionPresenter(_viewModel, OnAnswerChanged);
                // An empty form name falls back to the default title.
                PageTitle.Text = _viewModel.FormData.Name.Length > 0 ? _viewModel.FormData.Name : "Qualification";
                RenderCurrentPage();
                ShowState(form: true);
            }
            catch (Exception)
            {
                // A failed load is treated like an event with no form, and the load still counts
                // as finished.
                _formLoadFinished = true;
                ShowState(noForm: true);
            }
        }

        /// <summary>
        /// Reads whether the form module is enabled for the current kiosk user's team.
        /// </summary>
        /// <returns>True when the current user's team has forms enabled.</returns>
        private static async Task<bool> ReadFormsEnabledAsync()
        {
            try
            {
                var dbFactory = App.GetService<IDbContextFactory<ZaltaNixDbContext>>();
                await using var db = await dbFactory.CreateDbContextAsync();
                UserEntity? user = await db.Users
                    .AsNoTracking()
                    .FirstOrDefaultAsync(u => u.IsCurrentUser);
                // No current user means forms count as disabled for this kiosk.
                if (user == null) return false;

                TeamEntity? team = await db.Teams
                    .AsNoTracking()
                    .FirstOrDefaultAsync(t => t.Id == user.TeamId);
                return team?.FormsEnabled ?? false;
            }
            catch
            {
                // Any database failure is treated as forms disabled, which hides the form rather
                // than surfacing an error.
                return false;
            }
        }

        /// <summary>
        /// Each flag controls one panel, so exactly the requested states are visible; calling it
        /// with no arguments collapses everything. The navigation bar is shown only alongside the
        /// questions.
        /// </summary>
        private void ShowState(bool loading = false, bool noForm = false, bool form = false, bool success = false)
        {
            LoadingPanel.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
            NoFormPanel.Visibility = noForm ? Visibility.Visible : Visibility.Collapsed;
            QuestionsScroll.Visibility = form ? Visibility.Visible : Visibility.Collapsed;
            NavBar.Visibility = form ? Visibility.Visible : Visibility.Collapsed;
            SuccessPanel.Visibility = success ? Visibility.Visible : Visibility.Collapsed;
        }

        private void RenderCurrentPage()
        {
            if (_viewModel == null) return;
            // The page is rebuilt from scratch each time, so controls are never reused across
            // pages.
            QuestionsPanel.Children.Clear();
            ErrorBar.IsOpen = false;

            // Progress
            if (_viewModel.PageCount > 1)
            {
                ProgressPanel.Visibility = Visibility.Visible;
                ProgressText.Text = _viewModel.PageIndicator;
                // DisplayPage over PageCount gives a 0..1 fraction to match the bar's Maximum of
                // 1; for example, page 2 of 4 gives 0.5.
                ProgressBar.Value = (double)_viewModel.DisplayPage / _viewModel.PageCount;
            }
            else ProgressPanel.Visibility = Visibility.Collapsed;

            // Page title
            var page = _viewModel.CurrentPage;
            if (_viewModel.FormData.ShowPageTitles && !string.IsNullOrEmpty(page?.Name))
            {
                QuestionsPanel.Children.Add(new Wpf.Ui.Controls.TextBlock
                {
                    Text = page.Name,
                    FontTypography = FontTypography.Subtitle,
                    Margin = new Thickness(0, 0, 0, 12),
                    Foreground = ResourceBrush.Get("AccentTextFillColorPrimaryBrush", System.Windows.Media.Brushes.DodgerBlue)
                });
            }

            // Questions
            foreach (var q in _viewModel.VisibleQuestions)
                QuestionsPanel.Children.Add(_presenter!.Build(q));

            // Nav buttons
            PrevButton.Visibility = _viewModel.IsOnFirstPage ? Visibility.Collapsed : Visibility.Visible;
            NextButton.Content = _viewModel.IsOnLastPage ? "Submit" : "Next";
        }

        private async void Next_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel == null) return;
            ErrorBar.IsOpen = false;

            // On the last page, Next acts as Submit. Success sets _formSubmitted, which stops the
            // scan attendee from being discarded on leave.
            if (_viewModel.IsOnLastPage)
            {
                await _viewModel.SubmitAsync();
                if (_viewModel.IsSubmissionSuccessful)
                {
                    _formSubmitted = true;
                    ShowState(success: true);
                }
                else if (_viewModel.HasError)
                {
                    // Re-render the whole page (required markers may now show) and scroll to the
                    // first required question that's still unanswered.
                    RenderCurrentPage();
                    ErrorBar.Message = _viewModel.ErrorMessage;
                    ErrorBar.IsOpen = true;
                    FormQuestionLocator.BringIntoView(QuestionsPanel, _viewModel.FocusedQuestionName);
                }
            }
            else
            {
                // NextPage validates the current page first; on error the view model stays on the
                // same page, so nothing is re-rendered and the typed answers remain in the
                // controls.
                _viewModel.NextPage();
                if (_viewModel.HasError)
                {
                    // Required answers missing — show the error and stay on this page, without
                    // losing what the user already answered.
                    ErrorBar.Message = _viewModel.ErrorMessage;
                    ErrorBar.IsOpen = true;
                }
                else
                {
                    RenderCurrentPage();
                    QuestionsScroll.ScrollToTop();
                }
            }
        }

        private void Prev_Click(object sender, RoutedEventArgs e)
        {
            // Going back does not validate, so the error bar is simply cleared.
            _viewModel?.PreviousPage();
            ErrorBar.IsOpen = false;
            RenderCurrentPage();
            QuestionsScroll.ScrollToTop();
        }

        private async void Back_Click(object sender, RoutedEventArgs e)
        {
            // Navigation only happens after the discard check succeeds; if the delete fails the
            // page stays open with the error bar showing, so the attendee is not orphaned by
            // leaving.
            if (!await DiscardScanAttendeeIfRequiredAsync().ConfigureAwait(true))
                return; // attendee could not be removed; stay on this page
            // Inside the split view, going back there takes priority over shell navigation.
            if (CongressesSplitNavigation.TryGoBackAndRefreshList(this))
                return;
            if (_event == null)
            {
                ShellNavigation.TryGoBack(this, nameof(AttendeeFormPage));
                return;
            }
            // If there is nothing to go back to, a fresh attendee list for this event is built and
            // opened.
            await ShellNavigation.TryGoBackOrNavigateAsync(this, nameof(AttendeeFormPage), async () =>
            {
                AttendeeListPage page = new();
                await page.InitializeAsync(_event).ConfigureAwait(true);
                return page;
            }, $"eventId={_event.Id};from=AttendeeForm");
        }

        /// <summary>
        /// A scan creates the attendee before the form is shown. If the form cannot be approved
        /// (no form, no questions, or a required question is unanswered) leaving the page would
        /// leave an approved attendee with no qualification data, so it is removed.
        /// </summary>
        /// <returns>False only when the attendee had to be removed but could not be.</returns>
        private async Task<bool> DiscardScanAttendeeIfRequiredAsync()
        {
            if (_scanLeaveHandled || _event == null || _attendee == null)
                return true;

            // Null when no form was loaded; the gate then receives a null completion and
            // HasRequired as false.
            RequiredQuestionScan? scan = _viewModel?.ScanRequired();

            if (AttendeeApprovalGate.ShouldDiscardUnansweredScan(
                    _isFromScan,
                    _formSubmitted,
                    _hasEventForm,
                    _formLoadFinished,
                    scan?.Completion,
                    scan?.HasRequired ?? false))
            {
                // Set before the await so a second leave path (Back_Click, then Unloaded) does not
                // delete the same attendee twice while the first delete is still running.
                _scanLeaveHandled = true;
                EventDataService dataService = App.GetService<EventDataService>();
                if (await dataService.DeleteAttendeeAsync(_event.Id, _attendee.Id).ConfigureAwait(true))
                    return true;

                // Cleared again on a failed delete so a later leave attempt can retry the removal
                // instead of being skipped.
                _scanLeaveHandled = false;
                ErrorBar.Message = "Could not remove this attendee. Answer the required questions, or try leaving again.";
                ErrorBar.IsOpen = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called by the presenter for each answer edit; it re-renders only when the set of visible
        /// questions changed.
        /// </summary>
        private void OnAnswerChanged(Models.FormQuestionData q)
        {
            // Selecting a dropdown parent reveals/hides its child question, so the visible page
            // can change — re-render when it does (keeps your other typed answers).
            if (_viewModel?.NotifyAnswerChanged(q.Name) ?? false)
                RenderCurrentPage();
        }
    }
}
