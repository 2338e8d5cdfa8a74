/*
 * Lets the user choose a CRM customer for a session and reports the choice through Outcome. A
 * CrmCustomersPage is hosted in the frame, and its view model becomes the dialog's data context.
 * Select confirms the choice through that view model and records it. Skip clears the current
 * customers and remembers a no-customer preference for a timeout in minutes. The page's
 * continue-without-CRM request takes the same Skip path. Cancel, or any close without a true
 * DialogResult, reports Cancel.
 */
using System.Windows;
using ZaltaNix.Contracts;
using ZaltaNix.Models;
using ZaltaNix.Services;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.CRM;

public partial class CrmCustomerPickerDialog : FluentWindow
{
    private readonly string _sessionId;
    private CrmCustomersPage? _page;

    public CustomerPickerOutcome Outcome { get; private set; }

    public CrmCustomerPickerDialog(string sessionId)
    {
        InitializeComponent();
        _sessionId = sessionId;
        Loaded += OnLoaded;
        Closed += (_, _) =>
        {
            // Closing through the window frame never sets DialogResult, so this path also reports
            // Cancel. Skip and Select set Outcome before DialogResult, so their value survives
            // here.
            if (DialogResult != true)
                Outcome = CustomerPickerOutcome.Cancel;
        };
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _page = new CrmCustomersPage(_sessionId) { DialogHost = PickerDialogHost };
        _page.ViewModel.ContinueWithoutCrmRequested += (_, _) =>
            Skip_Click(this, new RoutedEventArgs());
        ContentFrame.Navigate(_page);
        DataContext = _page.ViewModel;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Outcome = CustomerPickerOutcome.Cancel;
        DialogResult = false;
    }

    private async void Skip_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            await App.GetService<CrmDataService>().ClearCurrentCustomersAsync();
            var timeout = App.GetService<ISettingsService>()
                .GetValue<int>("PromptForCustomerTimeoutMinutes", 10);
            // A missing timeout falls back to 10 minutes, and so does a non-positive one: a stored
            // 0 or -5 becomes 10.
            if (timeout <= 0)
                timeout = 10;
            CustomerSelectionState.RememberNoCustomerPreference(timeout);
            Outcome = CustomerPickerOutcome.Skip;
            // Setting DialogResult on a modal window closes it. A failure earlier in this method
            // leaves the dialog open and shows the error on the picker's own host.
            DialogResult = true;
        }
        catch (Exception ex)
        {
            await AppDialogs.ShowAlertOnHostAsync(PickerDialogHost, "CRM",
                "Could not skip customer selection: " + ex.Message);
        }
    }

    private async void Select_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // With no customer selected, the click does nothing and the dialog stays open.
            if (_page?.ViewModel.SelectedCustomer == null)
                return;

            await _page.ViewModel.ConfirmSelectionAsync();
            CustomerSelectionState.RecordSelection();
            Outcome = CustomerPickerOutcome.Selected;
            DialogResult = true;
        }
        catch (Exception ex)
        {
            await AppDialogs.ShowAlertOnHostAsync(PickerDialogHost, "CRM",
                "Could not confirm selection: " + ex.Message);
        }
    }
}
