/*
 * Shows one email list's details and routes each user action to a view model resolved from the
 * app's services. The page initializes that view model on Loaded. Edit, copy and delete each ask
 * the user through a dialog before running view model commands. They report success through the
 * optional host callbacks, which are used when the page sits in a split view. Managing members
 * pushes a members page into the enclosing split view rather than navigating away. Email, edit,
 * copy and delete all return early while CanMutate is false.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using ZaltaNix.Contracts;
using ZaltaNix.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.EmailLists;

public partial class EmailListDetailPage : System.Windows.Controls.Page
{
  private readonly int _listId;
  private readonly bool _localOnly;
  private readonly EmailListDetailHost? _host;

  public EmailListDetailViewModel ViewModel { get; }

  public int ListId => _listId;

  public EmailListDetailPage(int listId, bool localOnly = false, EmailListDetailHost? host = null)
  {
    _listId = listId;
    _localOnly = localOnly;
    _host = host;
    InitializeComponent();
    ViewModel = App.GetService<EmailListDetailViewModel>();
    DataContext = ViewModel;

    // Initialization waits for Loaded instead of running in the constructor, and
    // ConfigureAwait(true) keeps the continuation on the UI thread.
    Loaded += async (_, _) =>
    {
      ScreenTracker.SetScreen("email_list_detail");
      await ViewModel.InitializeAsync(listId, localOnly).ConfigureAwait(true);
    };
  }

  private void ManageContacts_Click(object sender, MouseButtonEventArgs e) => OpenMembers();

  private void OpenMembers()
  {
    // Subscriber sync is cancelled before the members page takes over. The members page gets a
    // callback that forwards to the host's OnUpdated, or returns a completed task when there is no
    // host.
    ViewModel.CancelSubscriberSync();
    var page = new EmailListMembersPage(_listId, onListUpdated: () => _host?.OnUpdated() ?? Task.CompletedTask);
    // When no FeatureSplitView ancestor is found, nothing is pushed.
    this.FindVisualParent<FeatureSplitView>()?.PushDetail(page, $"listId={_listId}");
  }

  private void DeliverabilityHelp_Click(object sender, RoutedEventArgs e)
  {
    var window = new EmailDeliverabilityHelpDialog
    {
      Owner = Window.GetWindow(this)
    };
    window.ShowDialog();
  }

  private void Email_Click(object sender, RoutedEventArgs e)
  {
    if (!ViewModel.CanMutate)
      return;
    EmailComposeNavigation.OpenFromPage(this, new SendEmailComposePrefill { ListId = _listId });
  }

  private async void Edit_Click(object sender, RoutedEventArgs e)
  {
    if (!ViewModel.CanMutate)
      return;
    var dialog = new EmailListEditDialog(
      "Edit list",
      ViewModel.List?.Name ?? "",
      ViewModel.List?.EmailListDescription,
      ViewModel.ShowPromotionHint)
    {
      Owner = Window.GetWindow(this)
    };
    var result = dialog.ShowDialog();
    if (result != true)
      return;

    ViewModel.EditName = dialog.ListName;
    ViewModel.EditDescription = dialog.ListDescription;

    if (ViewModel.SaveEditCommand.CanExecute(null))
      await ViewModel.SaveEditCommand.ExecuteAsync(null);

    // The host hears about the edit only when the save left no error.
    if (!ViewModel.HasError && _host is not null)
      await _host.OnUpdated();
  }

  private async void Copy_Click(object sender, RoutedEventArgs e)
  {
    if (!ViewModel.CanMutate)
      return;
    // A list named Sales suggests "Sales - COPY"; with no list loaded, the null name concatenates
    // as empty, giving " - COPY".
    var suggestedName = ViewModel.List?.Name + " - COPY";
    var dialog = new EmailListEditDialog(
      "Copy list",
      suggestedName,
      null,
      showPromotionHint: false)
    {
      Owner = Window.GetWindow(this)
    };
    var result = dialog.ShowDialog();
    if (result != true)
      return;

    ViewModel.CopyName = dialog.ListName;
    var copiedId = await ViewModel.CopyListAndGetIdAsync();
    // A returned id with a host present hands off to OnCopied and skips the error check.
    // Otherwise, only a view model error produces an alert.
    if (copiedId is { } id && _host is not null)
    {
      await _host.OnCopied(id);
      return;
    }

    if (ViewModel.HasError)
      await ZaltaNix.App.GetService<ZaltaNix.Contracts.IAppDialogs>().AlertAsync(
        "Copy list",
        ViewModel.ErrorMessage ?? "Copy failed.");
  }

  private async void Delete_Click(object sender, RoutedEventArgs e)
  {
    if (!ViewModel.CanMutate)
      return;
    var name = ViewModel.List?.Name ?? "this list";
    if (!await ZaltaNix.App.GetService<ZaltaNix.Contracts.IAppDialogs>().ConfirmAsync(
          "Delete list",
          $"Delete “{name}”? This cannot be undone.",
          "Delete",
          true))
      return;

    try
    {
      if (!ViewModel.DeleteListCommand.CanExecute(null))
        return;
      await ViewModel.DeleteListCommand.ExecuteAsync(null);

      // A failed delete throws (the view model rethrows), so the host is told only after success.
      if (_host is not null)
        await _host.OnDeleted();
    }
    catch
    {
      if (ViewModel.HasError)
        await ZaltaNix.App.GetService<ZaltaNix.Contracts.IAppDialogs>().AlertAsync(
          "Delete list",
          ViewModel.ErrorMessage ?? "Delete failed.");
    }
  }
}
