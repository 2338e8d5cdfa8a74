/*
 * Multi-select picker window that binds to the members view model it is given and hands the chosen
 * contacts to that view model's add command. It closes with DialogResult true so the caller can
 * refresh.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.EmailLists;

/// <summary>Modal multi-select picker for adding eligible contacts to an email list.</summary>
public partial class AddContactsToListDialog : FluentWindow
{
  private readonly EmailListMembersViewModel _vm;

  public AddContactsToListDialog(EmailListMembersViewModel vm)
  {
    _vm = vm;
    InitializeComponent();
    DataContext = vm;
    Title = "Add people to this list";
  }

  private void ContactsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    // The button label follows the selection count: 0 gives "Add to list", 1 gives "Add 1 person",
    // and 3 gives "Add 3 people".
    AddButton.IsEnabled = ContactsList.SelectedItems.Count > 0;
    var count = ContactsList.SelectedItems.Count;
    AddButton.Content = count switch
    {
      0 => "Add to list",
      1 => "Add 1 person",
      _ => $"Add {count} people"
    };
  }

  private void Cancel_Click(object sender, RoutedEventArgs e)
  {
    DialogResult = false;
    Close();
  }

  private async void Add_Click(object sender, RoutedEventArgs e)
  {
    var selected = ContactsList.SelectedItems.Cast<object>().ToList();
    if (selected.Count == 0)
    {
      await ZaltaNix.App.GetService<ZaltaNix.Contracts.IAppDialogs>().AlertAsync(
        "Nothing selected",
        "Tap one or more people in the list first.");
      return;
    }

    // When the command cannot execute, nothing is added, but DialogResult is still set to true, so
    // the caller refreshes anyway.
    if (_vm.AddContactsCommand.CanExecute(selected))
      await _vm.AddContactsCommand.ExecuteAsync(selected);

    DialogResult = true;
    Close();
  }
}
