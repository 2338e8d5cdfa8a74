/*
 * Modal window around UserContactFormViewModel for entering or changing a contact. On Loaded it
 * initializes the view model from the optional contact and prepopulated query, then sets the title
 * and focuses the first-name box. Save and Delete close with DialogResult true only when the view
 * model reports success, and Delete first asks for confirmation on the window's own dialog host.
 * Any other close with unsaved changes is held back until the user agrees to discard them.
 */
using System.ComponentModel;
using ZaltaNix.Data.Entities;
using ZaltaNix.Localization;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Contacts;

public partial class EditContactDialog : FluentWindow
{
    private bool _allowClose;
    private readonly UserContactEntity? _contact;
    private readonly string? _prepopulatedQuery;

    public UserContactFormViewModel ViewModel { get; }

    public UserContactEntity? SavedContact => ViewModel.SavedContact;

    public EditContactDialog(UserContactEntity? contact = null, string? prepopulatedQuery = null)
    {
        _contact = contact;
        _prepopulatedQuery = prepopulatedQuery;
        InitializeComponent();
        ViewModel = App.GetService<UserContactFormViewModel>();
        DataContext = ViewModel;

        Loaded += async (_, _) =>
        {
            await ViewModel.InitializeAsync(_contact, _prepopulatedQuery);
            Title = ViewModel.FormTitle;
            FirstNameBox.Focus();
        };
    }

    private void SalutationField_CatalogLoaded(object? sender, IReadOnlyList<ContactSalutationEntity> rows) =>
        ViewModel.SalutationRows = rows;

    private async void Save_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (await ViewModel.SaveContactAsync())
        {
            // Set before Close so OnClosing lets this close through without the discard prompt.
            _allowClose = true;
            DialogResult = true;
            Close();
        }
    }

    private async void Delete_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var confirmed = await AppDialogs.ShowConfirmOnHostAsync(
            DialogHost,
            "Delete Contact",
            "Delete this contact? This cannot be undone.",
            "Delete",
            Strings.Common_Cancel,
            destructive: true);
        if (!confirmed)
        {
            return;
        }

        if (await ViewModel.DeleteContactAsync())
        {
            _allowClose = true;
            DialogResult = true;
            Close();
        }
    }

    private async void OnClosing(object? sender, CancelEventArgs e)
    {
        if (_allowClose || DialogResult == true)
        {
            return;
        }

        if (!ViewModel.HasChanges)
        {
            return;
        }

        // Cancel must be set before the first await, because the closing event completes once this
        // handler yields; the window stays open and is closed again below only if the user
        // confirms the discard.
        e.Cancel = true;
        var discard = await AppDialogs.ShowConfirmOnHostAsync(
            DialogHost,
            "Discard Changes",
            "You have unsaved changes. Are you sure you want to discard them?",
            "Discard",
            Strings.Common_Cancel,
            destructive: true);
        if (!discard)
        {
            return;
        }

        _allowClose = true;
        DialogResult = false;
        Close();
    }
}
