/*
 * Creates or edits one event lead, which can be prefilled from a scanned contact, and can embed
 * the event's qualification form. The constructor builds the view model from app services, copies
 * its values into the input boxes, sets up the CRM card, and starts loading the form only after
 * the window has loaded. Saving copies the boxes back into the view model, validates, saves the
 * attendee, and then binds the form to the saved Id and submits it. The dialog closes with
 * DialogResult true only after both steps succeed, or after a delete. The form state, load flag
 * and submit flag are shared between Save and the Closing handler, which reports an unanswered
 * provider scan.
 */
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using Microsoft.EntityFrameworkCore;
using ZaltaNix.Models;
using Wpf.Ui.Controls;
using MessageBox = System.Windows.MessageBox;

namespace ZaltaNix.Views.Congresses;

public partial class AttendeeFormDialog : FluentWindow
{
    /// <summary>
    /// Holds the lead's field values. No binding is shown: values are copied into the boxes in the
    /// constructor and copied back in SyncBoxesToViewModel.
    /// </summary>
    private readonly AttendeeFormViewModel _viewModel;
    private readonly EventEntity _event;
    /// <summary>
    /// This flag does two things: it hides the Delete button, and it is passed to the approval gate
    /// when the dialog is cancelled.
    /// </summary>
    private readonly bool _discardUnansweredProviderScan;
    /// <summary>
    /// Stays null when there is no event form, when TryLoadAsync returns null, or when loading
    /// throws. Every use is null-checked, so in those cases Save works as a plain attendee save.
    /// </summary>
    private FormViewModel? _formViewModel;
    private FormQuestionPresenter? _presenter;
    private bool _hasEventForm;
    /// <summary>
    /// Set only after a successful form submission in Save_Click.
    /// </summary>
    private bool _formSubmitted;
    /// <summary>
    /// Starts true, so dialogs without an event form are never treated as still loading. It is set
    /// false only when the form section is shown, and set back to true in LoadEmbeddedFormAsync's
    /// finally block.
    /// </summary>
    private bool _formLoadFinished = true;

    /// <summary>
    /// Set only on a successful save. After a delete the dialog closes with DialogResult true and
    /// this left null.
    /// </summary>
    public AttendeeEntity? SavedAttendee { get; private set; }

    /// <summary>
    /// True when this dialog created the attendee row only to host the
    /// event qualification form — but the user left it unanswered. The
    /// caller should remove the orphan row and the scan it created.
    /// </summary>
    public bool ShouldDiscardScanAttendee { get; private set; }

    public AttendeeFormDialog(EventEntity ev,
        AttendeeEntity? attendee = null,
        ScannedContactEntity? prefillFrom = null,
        int? scannedContactId = null,
        bool discardUnansweredProviderScan = false)
    {
        InitializeComponent();

        _event = ev;
        _discardUnansweredProviderScan = discardUnansweredProviderScan;
        RequiredHint.Text = "Fill in the required fields before saving.";

        var eventDataService = App.GetService<EventDataService>();
        var scanner = App.GetService<ContactScannerService>();
        var settingsService = App.GetService<ISettingsService>();
        var logger = App.GetService<Microsoft.Extensions.Logging.ILogger<AttendeeFormViewModel>>();

        _viewModel = new AttendeeFormViewModel(eventDataService, scanner, settingsService, logger);

        // The team lookup runs before Initialize because the CRM flags and label are passed into
        // it. If the lookup fails, everything is off and the label is null.
        var (crmEnabled, crmProviderLabel, formsEnabled) = ResolveTeamPresentation();

        if (prefillFrom != null)
        {
            // A prefilled dialog is always initialised as new. The scanned contact Id falls back
            // to the prefill row's own Id when none is given.
            _viewModel.Initialize(ev, null, true, scannedContactId ?? prefillFrom.Id, crmEnabled, crmProviderLabel);
            _viewModel.PrefillFromScannedContact(prefillFrom, scannedContactId ?? prefillFrom.Id);
        }
        else
        {
            // The attendee may be null here. The view model decides IsNewAttendee, which sets the
            // title and Delete button visibility below.
            _viewModel.Initialize(ev, attendee, false, scannedContactId, crmEnabled, crmProviderLabel);
        }

        Title = _viewModel.IsNewAttendee ? "New Lead" : "Edit Lead";
        // Delete is shown only for an existing lead that is not a provider-scan attendee the
        // caller may discard.
        DeleteButton.Visibility = _viewModel.IsNewAttendee || discardUnansweredProviderScan
            ? Visibility.Collapsed
            : Visibility.Visible;

        // Populate fields
        SalutationField.Value = _viewModel.Salutation;
        FirstNameBox.Text = _viewModel.FirstName;
        LastNameBox.Text = _viewModel.LastName;
        EmailBox.Text = _viewModel.Email;
        MobilePhoneBox.Text = _viewModel.MobilePhone;
        WorkPhoneBox.Text = _viewModel.Phone;
        JobTitleBox.Text = _viewModel.JobTitle;
        DegreeBox.Text = _viewModel.Degree;
        DesignationBox.Text = _viewModel.Designation;
        SpecialtyBox.Text = _viewModel.Specialty;
        NpiBox.Text = _viewModel.Npi;
        LinkedinBox.Text = _viewModel.LinkedinUrl;
        CompanyBox.Text = _viewModel.Company;
        IndustryBox.Text = _viewModel.Industry;
        Street1Box.Text = _viewModel.Street1;
        Street2Box.Text = _viewModel.Street2;
        CityBox.Text = _viewModel.City;
        StateBox.Text = _viewModel.State;
        PostalCodeBox.Text = _viewModel.PostalCode;
        CountryBox.Text = _viewModel.Country;
        NoteBox.Text = _viewModel.Note;

        // Runs after the view model is initialised, because ShowCrmSection, SendToCrm and
        // CrmObjectType come from it.
        ConfigureCrmSection();

        // A freshly created provider attendee exists only so the form can
        // attach to it. If the user closes the dialog leaving it unanswered,
        // report the provider scan as orphaned.
        Closing += (_, _) =>
        {
            // A completed save or delete closes with DialogResult true, so only cancelled closes
            // ask the gate whether the provider scan should be discarded.
            if (DialogResult == true) return;
            // When no form was loaded, this is null: Completion is passed as null and HasRequired
            // as false.
            var required = _formViewModel?.ScanRequired();
            ShouldDiscardScanAttendee = AttendeeApprovalGate.ShouldDiscardUnansweredScan(
                _discardUnansweredProviderScan,
                _formSubmitted, _hasEventForm, _formLoadFinished,
                required?.Completion, required?.HasRequired ?? false);
        };

        // Whether the form is shown depends on the event's FormId, the team's forms flag, and
        // whether the event is already in the past.
        _hasEventForm = AttendeeApprovalGate.ShouldShowEventForm(
            ev.FormId, formsEnabled, ev.IsInPast());
        if (_hasEventForm)
        {
            Width = 720;
            // Marks the form as loading so that Save_Click and the Closing gate both see a pending
            // form until LoadEmbeddedFormAsync finishes.
            _formLoadFinished = false;
            // A new attendee can't be saved against a half-loaded form —
            // saving would create an attendee with no response attached.
            SaveButton.IsEnabled = false;
            EventFormSection.Visibility = Visibility.Visible;
            EventFormLoading.Visibility = Visibility.Visible;
            // Loading is deferred to the Loaded event so the window appears first with its loading
            // indicator visible.
            Loaded += async (_, _) => await LoadEmbeddedFormAsync();
        }

        Loaded += (_, _) =>
        {
            FirstNameBox.Focus();
        };
    }

    /// <summary>
    /// Returns (crmEnabled, crmProviderLabel, formsEnabled) for the current
    /// operator's team. Returns (false, null, false) when the current user or
    /// team row is missing or the lookup fails.
    /// </summary>
    private static (bool crmEnabled, string? crmProviderLabel, bool formsEnabled) ResolveTeamPresentation()
    {
        // Any exception during the lookup gives the same all-off result as a missing user or team.
        try
        {
            var factory = App.GetService<IDbContextFactory<ZaltaNixDbContext>>();
            using var db = factory.CreateDbContext();
            // Read-only queries on a short-lived context, so no change tracking is needed.
            var user = db.Users.AsNoTracking().FirstOrDefault(u => u.IsCurrentUser);
            if (user == null) return (false, null, false);

            var team = db.Teams.AsNoTracking().FirstOrDefault(t => t.Id == user.TeamId);
            if (team == null) return (false, null, false);

            // Both team flags must be true for the CRM option to appear.
            var crmEnabled = team.ShowCRMButton && team.CrmEnabled;
            // The label falls back in order. If CrmProviderName is blank and CrmName is "X", the
            // label is "X"; if both are blank it is "CRM". So this path never returns a null
            // label.
            var label = !string.IsNullOrWhiteSpace(team.CrmProviderName)
                ? team.CrmProviderName
                : !string.IsNullOrWhiteSpace(team.CrmName)
                    ? team.CrmName : "CRM";
            return (crmEnabled, label, team.FormsEnabled);
        }
        catch
        {
            return (false, null, false);
        }
    }

    /// <summary>
    /// Renders the CRM card when the view model allows it. Otherwise hides
    /// it entirely. The toggle controls whether the object type picker shows.
    /// </summary>
    private void ConfigureCrmSection()
    {
        if (!_viewModel.ShowCrmSection)
        {
            CrmSection.Visibility = Visibility.Collapsed;
            return;
        }

        CrmSection.Visibility = Visibility.Visible;
        SendToCrmBox.Content = $"Save to {_viewModel.CrmProviderLabel}";
        SendToCrmBox.IsChecked = _viewModel.SendToCrm;

        // The object type is selected before visibility is applied, so the picker shows the stored
        // type when it appears.
        SelectCrmObjectType(_viewModel.CrmObjectType);
        UpdateCrmObjectTypeVisibility();

        CrmFooterHint.Text = $"Send this attendee's information to your {_viewModel.CrmProviderLabel} system.";
    }

    private void SelectCrmObjectType(string type)
    {
        // Matches item Tags against the normalised type, ignoring case. If no item matches, the
        // current selection is left as it is.
        var normalized = AttendeeFormViewModel.NormalizeCrmObjectType(type);
        foreach (var item in CrmObjectTypeBox.Items.OfType<ComboBoxItem>())
        {
            if (string.Equals(item.Tag?.ToString(), normalized, StringComparison.OrdinalIgnoreCase))
            {
                CrmObjectTypeBox.SelectedItem = item;
                break;
            }
        }
    }

    /// <summary>
    /// Handles both checking and unchecking the box, so the object type picker follows the toggle.
    /// </summary>
    private void SendToCrmBox_Changed(object sender, RoutedEventArgs e)
    {
        UpdateCrmObjectTypeVisibility();
    }

    private void UpdateCrmObjectTypeVisibility()
    {
        // IsChecked is nullable. An indeterminate (null) state is treated as unchecked.
        CrmObjectTypePanel.Visibility = SendToCrmBox.IsChecked == true
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    /// <summary>
    /// Called first in Save_Click, so validation and saving see the current text of every box.
    /// </summary>
    private void SyncBoxesToViewModel()
    {
        // A null salutation is stored as an empty string.
        _viewModel.Salutation = SalutationField.Value ?? string.Empty;
        _viewModel.FirstName = FirstNameBox.Text;
        _viewModel.LastName = LastNameBox.Text;
        _viewModel.Email = EmailBox.Text;
        _viewModel.MobilePhone = MobilePhoneBox.Text;
        _viewModel.Phone = WorkPhoneBox.Text;
        _viewModel.JobTitle = JobTitleBox.Text;
        _viewModel.Degree = DegreeBox.Text;
        _viewModel.Designation = DesignationBox.Text;
        _viewModel.Specialty = SpecialtyBox.Text;
        _viewModel.Npi = NpiBox.Text;
        _viewModel.LinkedinUrl = LinkedinBox.Text;
        _viewModel.Company = CompanyBox.Text;
        _viewModel.Industry = IndustryBox.Text;
        _viewModel.Street1 = Street1Box.Text;
        _viewModel.Street2 = Street2Box.Text;
        _viewModel.City = CityBox.Text;
        _viewModel.State = StateBox.Text;
        _viewModel.PostalCode = PostalCodeBox.Text;
        _viewModel.Country = CountryBox.Text;
        _viewModel.Note = NoteBox.Text;

        _viewModel.SendToCrm = SendToCrmBox.IsChecked == true;
        // CrmObjectType is only overwritten when the selected item carries a string Tag. Otherwise
        // the view model keeps its earlier value.
        if (CrmObjectTypeBox.SelectedItem is ComboBoxItem selectedObject
            && selectedObject.Tag is string selectedType)
        {
            _viewModel.CrmObjectType = selectedType;
        }
    }

    /// <summary>
    /// Loads the event's default form and renders it inside this dialog. The
    /// form gates the save: responses can only be recorded against the
    /// attendee, so an attendee is created first and the form attached onto
    /// it.
    /// </summary>
    private async System.Threading.Tasks.Task LoadEmbeddedFormAsync()
    {
        try
        {
            // Passes the attendee Id and any existing response Id, so an existing lead can reopen
            // its earlier response. A null result means there is no form to show.
            _formViewModel = await EmbeddedEventForm.TryLoadAsync(
                _event, _viewModel.AttendeeId, _viewModel.FormResponseId);

            if (_formViewModel == null)
            {
                EventFormSection.Visibility = Visibility.Collapsed;
                return;
            }

            // The presenter builds a control for each question and calls OnEmbeddedAnswerChanged
            // whenever an answer changes.
            _presenter = new FormQuestionPresenter(
                _formViewModel,
                OnEmbeddedAnswerChanged);

            EventFormTitle.Text = string.IsNullOrWhiteSpace(_formViewModel.FormData.Name)
                ? "Qualification"
                : _formViewModel.FormData.Name;

            RenderEmbeddedForm();
        }
        catch (Exception)
        {
            // A failed load hides the section and drops the form, so Save then runs without any
            // form step.
            EventFormSection.Visibility = Visibility.Collapsed;
            _formViewModel = null;
        }
        finally
        {
            // Runs for all three outcomes: loaded, missing or failed. It marks the load as
            // finished and re-enables Save, which the constructor had disabled.
            _formLoadFinished = true;
            EventFormLoading.Visibility = Visibility.Collapsed;
            SaveButton.IsEnabled = true;
        }
    }

    private void RenderEmbeddedForm()
    {
        if (_formViewModel == null || _presenter == null) return;

        // Each render rebuilds every question control from scratch for the current page.
        EventFormQuestions.Children.Clear();

        if (_formViewModel.FormData.ShowPageTitles &&
            !string.IsNullOrEmpty(_formViewModel.CurrentPage?.Name))
        {
            EventFormQuestions.Children.Add(new Wpf.Ui.Controls.TextBlock
            {
                Text = _formViewModel.CurrentPage.Name,
                FontTypography = FontTypography.Subtitle,
                Margin = new Thickness(0, 0, 0, 12)
            });
        }

        foreach (var q in _formViewModel.VisibleQuestions)
            EventFormQuestions.Children.Add(_presenter.Build(q));

        // Page navigation appears only for forms with more than one page. Previous is hidden on
        // the first page and Next on the last.
        var multiPage = _formViewModel.PageCount > 1;
        EventFormNav.Visibility = multiPage ? Visibility.Visible : Visibility.Collapsed;
        FormPrevButton.Visibility = _formViewModel.IsOnFirstPage ? Visibility.Collapsed : Visibility.Visible;
        FormNextButton.Visibility = _formViewModel.IsOnLastPage ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>Re-renders when a changed answer affects the visible
    /// questions, and hides the required hint once every required question
    /// is answered.</summary>
    private void OnEmbeddedAnswerChanged(FormQuestionData question)
    {
        if (_formViewModel == null) return;
        // NotifyAnswerChanged returns true when the answer changes which questions are visible;
        // only then is the page rebuilt.
        if (_formViewModel.NotifyAnswerChanged(question.Name))
            RenderEmbeddedForm();
        // The hint is only ever hidden here. It is shown by Save_Click when a required answer is
        // missing.
        if (RequiredHint.Visibility == Visibility.Visible
            && _formViewModel.ScanRequired().FirstUnanswered == null)
        {
            RequiredHint.Visibility = Visibility.Collapsed;
        }
    }

    private void FormPrev_Click(object sender, RoutedEventArgs e)
    {
        // Going back does not check the current page for errors.
        _formViewModel?.PreviousPage();
        RenderEmbeddedForm();
        EventFormSection.BringIntoView();
    }

    private void FormNext_Click(object sender, RoutedEventArgs e)
    {
        if (_formViewModel == null) return;
        // NextPage may set HasError instead of moving on. The page is re-rendered in either case,
        // so any error markers appear.
        _formViewModel.NextPage();
        RenderEmbeddedForm();

        if (_formViewModel.HasError)
        {
            ErrorBar.Message = _formViewModel.ErrorMessage ?? "Please complete all required fields on this page.";
            ErrorBar.IsOpen = true;
        }
        else
        {
            ErrorBar.IsOpen = false;
            EventFormSection.BringIntoView();
        }
    }

    private async void Save_Click(object sender, RoutedEventArgs e)
    {
        SyncBoxesToViewModel();

        // Returns silently while the form is loading. This only matters if Save is triggered while
        // the button is disabled.
        if (AttendeeApprovalGate.FormStillLoading(_hasEventForm, _formLoadFinished))
            return;

        if (!_viewModel.IsValid)
        {
            ErrorBar.Message = "Please enter at least a first name, last name, or email.";
            ErrorBar.IsOpen = true;
            return;
        }

        // Block approval until every required qualification question is answered.
        if (_formViewModel?.TryFocusUnansweredRequired() == true)
        {
            RenderEmbeddedForm();
            RequiredHint.Visibility = Visibility.Visible;
            FormQuestionLocator.BringIntoView(
                EventFormSection, _formViewModel.FocusedQuestionName);
            return;
        }
        RequiredHint.Visibility = Visibility.Collapsed;

        LoadingOverlay.Visibility = Visibility.Visible;
        // Save is disabled during the awaits below, so a second click cannot start a parallel
        // save.
        SaveButton.IsEnabled = false;

        // A null result means the save failed. The view model's ErrorMessage is shown if it has
        // one, otherwise a generic message.
        var result = await _viewModel.SaveAsync();

        if (result == null)
        {
            LoadingOverlay.Visibility = Visibility.Collapsed;
            SaveButton.IsEnabled = true;
            ErrorBar.Message = string.IsNullOrWhiteSpace(_viewModel.ErrorMessage)
                ? "Failed to save. Please try again."
                : _viewModel.ErrorMessage;
            ErrorBar.IsOpen = true;
            return;
        }

        // The saved row is handed back to the view model before the form is bound to its Id.
        _viewModel.AdoptSaved(result);

        // Now that the attendee exists, attach and submit the embedded form.
        // Submitting the response is what marks the attendee qualified.
        if (_formViewModel != null)
        {
            _formViewModel.BindAttendee(result.Id);
            // Responses can only attach to an existing attendee, so the form is submitted after
            // the attendee save, not before.
            await _formViewModel.SubmitAsync();

            // If submission fails, the attendee row already exists. Save is re-enabled so the user
            // can retry, which runs the attendee save again and then resubmits.
            if (!_formViewModel.IsSubmissionSuccessful)
            {
                LoadingOverlay.Visibility = Visibility.Collapsed;
                SaveButton.IsEnabled = true;
                if (_formViewModel.FocusedQuestionName != null)
                {
                    RenderEmbeddedForm();
                    RequiredHint.Visibility = Visibility.Visible;
                    FormQuestionLocator.BringIntoView(
                        EventFormSection, _formViewModel.FocusedQuestionName);
                }
                ErrorBar.Message = string.IsNullOrWhiteSpace(_formViewModel.ErrorMessage)
                    ? "Submission failed. Please check your connection and try again."
                    : _formViewModel.ErrorMessage;
                ErrorBar.IsOpen = true;
                // attendee already saved; don't close so they can retry the form
                return;
            }

            // Records the submission for the Closing gate. This close sets DialogResult true, so
            // the gate is skipped anyway.
            _formSubmitted = true;
        }

        LoadingOverlay.Visibility = Visibility.Collapsed;
        SavedAttendee = result;
        DialogResult = true;
        Close();
    }

    private async void Delete_Click(object sender, RoutedEventArgs e)
    {
        // The confirmation is shown on this window's own DialogHost as a destructive action.
        var confirmed = await AppDialogs.ShowConfirmOnHostAsync(DialogHost, Strings.Dialog_DeleteAttendee_Title,
            Strings.Dialog_DeleteAttendee_Message, Strings.Common_Delete, Strings.Common_Cancel, destructive: true);
        if (!confirmed) return;

        // The row is deleted as AttendeeDetailPage deletes it; the dialog then closes with
        // DialogResult true and SavedAttendee null, which tells the caller the lead is gone.
        ErrorBar.IsOpen = false;
        // The null-forgiving operator relies on Delete being shown only for existing leads, where
        // AttendeeId is set.
        if (await App.GetService<EventDataService>().DeleteAttendeeAsync(_event.Id, _viewModel.AttendeeId!))
        {
            DialogResult = true;
            Close();
            return;
        }
        // On failure the dialog stays open so the user can try again or cancel.
        ErrorBar.Message = "Failed to delete attendee.";
        ErrorBar.IsOpen = true;
    }
}
