/*
 * Lists the members of one email list and lets the user remove them one at a time or in bulk, or
 * add contacts through a picker dialog. The view model from the app's services holds the member
 * data and select mode. The page copies the ListBox selection into it only while select mode is
 * on. After a remove, an add, or a successful back navigation, the optional onListUpdated callback
 * lets the opener refresh its own view.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Contracts;
using ZaltaNix.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.EmailLists;

public partial class EmailListMembersPage : System.Windows.Controls.Page
{
  private readonly int _listId;
  /// <summary>
  /// Set while the page clears the selection itself, so the SelectionChanged that follows is not
  /// pushed back into the view model.
  /// </summary>
  private bool _suppressSelectionSync;
  private readonly Func<Task>? _onListUpdated;
  public EmailListMembersViewModel ViewModel { get; }

  public EmailListMembersPage(int listId, Func<Task>? onListUpdated = null)
  {
    _listId = listId;
    _onListUpdated = onListUpdated;
    InitializeComponent();
    ViewModel = App.GetService<EmailListMembersViewModel>();
    DataContext = ViewModel;
    // Entering or leaving select mode starts from an empty selection, on screen as in the view model.
    ViewModel.PropertyChanged += (_, e) =>
    {
      if (e.PropertyName == nameof(ViewModel.IsSelectMode))
        ClearListSelection();
    };

    Loaded += async (_, _) =>
    {
      ScreenTracker.SetScreen("email_list_members");
      await ViewModel.InitializeAsync(listId).ConfigureAwait(true);
    };
  }

  private async void Back_Click(object sender, RoutedEventArgs e)
  {
    // Back goes through the enclosing split view. When there is no split view or it cannot go
    // back, the callback is not invoked.
    if (this.FindVisualParent<FeatureSplitView>()?.TryGoBack() != true)
      return;

    if (_onListUpdated is not null)
      await _onListUpdated();
  }

  private void MembersList_SelectionChanged(object sender, SelectionChangedEventArgs? e)
  {
    if (_suppressSelectionSync || !ViewModel.IsSelectMode)
      return;
    ViewModel.SyncSelectionFromList(MembersList.SelectedItems.Cast<ZaltaNix.Data.Entities.MailcoachSubscriberEntity>());
  }

  private void DeliverabilityHelp_Click(object sender, RoutedEventArgs e)
  {
    var window = new EmailDeliverabilityHelpDialog
    {
      Owner = Window.GetWindow(this)
    };
    window.ShowDialog();
  }

  private async void ContextRemove_Click(object sender, RoutedEventArgs e)
  {
    if (!ViewModel.IsOnline)
      return;
    if (MembersList.SelectedItem is not ZaltaNix.Data.Entities.MailcoachSubscriberEntity member)
      return;

    // A blank or whitespace display name falls back to "this contact" in the confirmation text.
    var name = string.IsNullOrWhiteSpace(member.DisplayName) ? "this contact" : member.DisplayName;
    if (!await ZaltaNix.App.GetService<ZaltaNix.Contracts.IAppDialogs>().ConfirmAsync(
          "Remove from list",
          "Remove " + name + " from this list?\n\nThey stay in your contacts — only this email list changes.",
          "Remove",
          true))
      return;

    if (ViewModel.RemoveOneCommand.CanExecute(member))
      await ViewModel.RemoveOneCommand.ExecuteAsync(member);

    // The callback runs whenever the user confirmed, whether or not the command was able to
    // execute.
    if (_onListUpdated is not null)
      await _onListUpdated();
  }

  private async void RemoveSelected_Click(object sender, RoutedEventArgs e)
  {
    if (!ViewModel.CanRemoveSelected)
      return;

    var count = ViewModel.SelectedCount;
    // A count of 1 uses the singular wording; a count of 3 reads "3 selected contacts will be
    // removed…".
    var message = count == 1
      ? "1 selected contact will be removed from this email list. They are not deleted from Contacts."
      : $"{count} selected contacts will be removed from this email list. They are not deleted from Contacts.";

    if (!await ZaltaNix.App.GetService<ZaltaNix.Contracts.IAppDialogs>().ConfirmAsync("Remove from list", message, "Remove", true))
      return;

    if (ViewModel.RemoveSelectedCommand.CanExecute(null))
      await ViewModel.RemoveSelectedCommand.ExecuteAsync(null);

    if (_onListUpdated is not null)
      await _onListUpdated();
  }

  private async void AddContacts_Click(object sender, RoutedEventArgs e)
  {
    if (!ViewModel.CanAddPeople)
      return;

    // Eligible contacts are loaded before the picker opens, because the picker binds to this same
    // view model instance.
    await ViewModel.LoadEligibleContactsCommand.ExecuteAsync(null);
    var picker = new AddContactsToListDialog(ViewModel)
    {
      Owner = Window.GetWindow(this)
    };
    if (picker.ShowDialog() == true && _onListUpdated is not null)
      await _onListUpdated();
  }

  public void ClearListSelection()
  {
    // The try/finally resets the flag even if clearing throws, so later selection changes still
    // sync.
    _suppressSelectionSync = true;
    try
    {
      MembersList.SelectedItems.Clear();
    }
    finally
    {
      _suppressSelectionSync = false;
    }
  }
}
