/*
 * Builds its own CrmCustomersViewModel from services resolved through App.GetService, passes the
 * optional session id, and sets it as DataContext. Each scope toggle button carries its scope in
 * Tag. Clicking one writes the view model's SelectedScope, and the view model's change
 * notifications then resync the checked state of all scope buttons. The search, download and
 * delete handlers run the matching view model commands. Download-all (when customers exist) and
 * delete-all must first be confirmed on DialogHost. A ConnectCrmRequested event opens a modal
 * connect dialog, then asks the view model to refresh.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;

using Wpf.Ui.Controls;

using Microsoft.Extensions.Logging;

using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;

namespace ZaltaNix.Views.CRM;

/// <summary>
/// CRM customer management page lets the user filter customers by scope via toggle buttons,
/// and download customers from the connected CRM system.
/// </summary>
public partial class CrmCustomersPage : Page
{
    private readonly string? _sessionId;

    /// <summary>
    /// Gets the view model.
    /// </summary>
    public CrmCustomersViewModel ViewModel { get; }

    /// <summary>
    /// Gets or sets the content dialog host.
    /// </summary>
    public ContentDialogHost? DialogHost { get; set; }

    /// <summary>
    /// Stays empty until the page's first Loaded, so a scope update before then touches no buttons.
    /// </summary>
    private ToggleButton[] _scopeButtons = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="CrmCustomersPage"/> class.
    /// </summary>
    public CrmCustomersPage(string? sessionId = null)
    {
        InitializeComponent();
        _sessionId = sessionId;

        var dataService = App.GetService<CrmDataService>();
        var logger = App.GetService<ILogger<CrmCustomersViewModel>>();
        var dispatcher = App.GetService<System.Windows.Threading.Dispatcher>();
        ViewModel = new CrmCustomersViewModel(dataService, logger, dispatcher, _sessionId);
        DataContext = ViewModel;

        Loaded += OnPageLoaded;
        ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        ViewModel.ConnectCrmRequested += OnConnectCrmRequested;

        // Handlers are detached on Unloaded and reattached in OnPageLoaded, because a page can be
        // unloaded and loaded again during navigation.
        Unloaded += (_, _) =>
        {
            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
            ViewModel.ConnectCrmRequested -= OnConnectCrmRequested;
        };
    }

    private async void OnPageLoaded(object sender, RoutedEventArgs e)
    {
        // Removing before adding leaves exactly one subscription, whether the constructor already
        // added it or Unloaded removed it.
        ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        ViewModel.ConnectCrmRequested -= OnConnectCrmRequested;
        ViewModel.ConnectCrmRequested += OnConnectCrmRequested;
        // Each button's Tag must equal a SelectedScope value for UpdateScopeButtonStates to check
        // it.
        _scopeButtons = [ScopeAll, ScopeAccounts, ScopeHcps, ScopeContacts, ScopeRecent, ScopeSelected];
        UpdateScopeButtonStates(ViewModel.SelectedScope);
        await ViewModel.LoadCommand.ExecuteAsync(null);
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ViewModel.SelectedScope))
        {
            // BeginInvoke queues the update on this page's dispatcher, so the buttons are touched
            // on the UI thread even if the event comes from another thread.
            Dispatcher.BeginInvoke(() => UpdateScopeButtonStates(ViewModel.SelectedScope));
        }
    }

    private void UpdateScopeButtonStates(string selectedScope)
    {
        foreach (var btn in _scopeButtons)
        {
            // Tags are compared as strings, so only the matching button is checked; a button with
            // no Tag is always unchecked.
            btn.IsChecked = btn.Tag?.ToString() == selectedScope;
        }
    }

    private void Scope_Click(object sender, RoutedEventArgs e)
    {
        if (sender is ToggleButton btn && btn.Tag is string scope)
        {
            ViewModel.SelectedScope = scope;
            // A ToggleButton flips itself on click, so clicking the already-selected scope would
            // uncheck it. This forces it back on.
            btn.IsChecked = true;
        }
    }

    private async void SearchBox_QuerySubmitted(object sender, RoutedEventArgs e)
    {
        await ViewModel.SearchCommand.ExecuteAsync(null);
    }

    private async void DownloadAll_Click(object sender, RoutedEventArgs e)
    {
        // The confirmation only appears when customers already exist. With a count of zero, the
        // download runs straight away.
        if (ViewModel.CustomerCount > 0 &&
            !await ConfirmOnHostAsync(
                "Reload Customer Data",
                $"This will refresh all your customer data from {ViewModel.CrmName} and clear your current selection. Please ensure you have a stable internet connection. This may take a few minutes.",
                "Reload"))
        {
            return;
        }

        await ViewModel.DownloadAllCommand.ExecuteAsync(null);
    }

    private async void DownloadRecent_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.DownloadRecentCommand.ExecuteAsync(null);
    }

    private async void DeleteAll_Click(object sender, RoutedEventArgs e)
    {
        // Without a DialogHost, ConfirmOnHostAsync returns false, so nothing is deleted.
        if (!await ConfirmOnHostAsync(
            "Delete All Customers",
            "This will remove all customers from the app. Your data is safe — it won't be deleted from your CRM. You can re-download customers at any time.",
            "Delete",
            destructive: true))
        {
            return;
        }

        await ViewModel.DeleteAllCustomersCommand.ExecuteAsync(null);
    }

    private async void OnConnectCrmRequested(object? sender, EventArgs e)
    {
        // A null, empty or whitespace URL means the CRM connection is unavailable, so an alert is
        // shown instead of the dialog.
        var crmUrl = Helpers.TokenAuthUrl.BuildConnectCrm(App.GetService<ISettingsService>());
        if (string.IsNullOrWhiteSpace(crmUrl))
        {
            await AlertOnHostAsync("Connect CRM", "Your CRM doesn't support this.");
            return;
        }

        var dialog = new ConnectCrmDialog(crmUrl) { Owner = Window.GetWindow(this) };
        // ShowDialog blocks until the dialog closes, so the refresh below runs after it closes,
        // whatever the user did in it.
        dialog.ShowDialog();

        await ViewModel.RefreshAfterCrmConnectionAsync();
    }

    private async Task<bool> ConfirmOnHostAsync(string title, string message, string primary, bool destructive = false)
    {
        // With no host there is no way to confirm, so the guarded action is treated as cancelled.
        if (DialogHost is null)
        {
            return false;
        }

        return await AppDialogs.ShowConfirmOnHostAsync(DialogHost, title, message, primary, Strings.Common_Cancel, destructive);
    }

    private async Task AlertOnHostAsync(string title, string message)
    {
        // With no host, the alert is skipped silently.
        if (DialogHost is null)
        {
            return;
        }

        await AppDialogs.ShowAlertOnHostAsync(DialogHost, title, message);
    }
}
