/*
 * A master-detail page for email lists. The view model supplies the lists and the current
 * selection, and the split view shows a detail page for the selected list. SyncDetailPane hands
 * FeatureSplitDetailSync the empty and prompt texts, the selected id, the open detail's id, and
 * callbacks to show or drop the detail. It runs on selection changes, on IsEmpty or SelectedList
 * changes, and after initialization. The detail page reports updates, deletions and copies through
 * a host, whose callbacks reload the lists from the database and then refresh or clear the detail.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.EmailLists;

public partial class EmailListsPage : Page
{
    private EmailListDetailPage? _detailPage;
    /// <summary>
    /// Kept in a field so that the same delegate instance can be removed later; a new lambda would
    /// not match and would never unsubscribe.
    /// </summary>
    private readonly PropertyChangedEventHandler _emptyCopyHandler;

    private const string NoListsTitle = "No Lists Yet";
    private const string NoListsMessage = "Create a list from the sidebar to get started.";

    public EmailListsViewModel ViewModel { get; }

    private static string SelectListTitle => Localization.Strings.EmailLists_Select_Title;
    private static string SelectListMessage => Localization.Strings.EmailLists_Select_Message;

    public EmailListsPage()
    {
        InitializeComponent();
        ViewModel = App.GetService<EmailListsViewModel>();
        DataContext = ViewModel;
        _emptyCopyHandler = (_, e) =>
        {
            if (e.PropertyName is "IsEmpty" or "SelectedList")
                SyncDetailPane();
        };
        ViewModel.PropertyChanged += _emptyCopyHandler;

        Loaded += async (_, _) =>
        {
            ScreenTracker.SetScreen("email_lists");
            // Removing before adding leaves exactly one subscription whether or not Unloaded ran
            // earlier, so showing the page again does not double the handler. The same pattern
            // applies to Unloaded below.
            ViewModel.PropertyChanged -= _emptyCopyHandler;
            ViewModel.PropertyChanged += _emptyCopyHandler;
            Unloaded -= OnUnloaded;
            Unloaded += OnUnloaded;
            await ViewModel.InitializeAsync();
            SyncDetailPane();
        };
        Unloaded += OnUnloaded;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Stops view-model property changes from driving this page while it is unloaded; Loaded
        // attaches the handler again.
        ViewModel.PropertyChanged -= _emptyCopyHandler;
        Unloaded -= OnUnloaded;
    }

    private void SyncDetailPane()
    {
        // The id and detail callbacks are lambdas, so Apply reads the current _detailPage when it
        // calls them rather than a value captured earlier.
        FeatureSplitDetailSync.Apply(
            Split,
            ViewModel.SuppressSelectionSync,
            ViewModel.IsEmpty,
            NoListsTitle,
            NoListsMessage,
            SelectListTitle,
            SelectListMessage,
            ViewModel.SelectedList?.Id,
            () => _detailPage?.ListId,
            id => ShowDetail(id),
            () => _detailPage = null);
    }

    private void ListsView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SyncDetailPane();
    }

    private Task ShowDetailAsync(int? listId)
    {
        // A null id falls back to whatever state the view model implies, such as the empty or
        // select-a-list placeholder.
        if (listId == null)
        {
            SyncDetailPane();
            return Task.CompletedTask;
        }

        ShowDetail(listId.Value);
        return Task.CompletedTask;
    }

    private void ShowDetail(int listId)
    {
        var host = new EmailListDetailHost
        {
            OnUpdated = OnDetailListUpdated,
            OnDeleted = OnDetailListDeleted,
            OnCopied = OnDetailListCopied
        };

        _detailPage = new EmailListDetailPage(listId, false, host);
        // The second argument is a key built from the id; for list 7 it is "listId=7".
        Split.ShowDetail(_detailPage, $"listId={listId}");
    }

    private async Task OnDetailListUpdated()
    {
        await ViewModel.ReloadFromDatabaseAsync();
        // The reload may change selection and clear the detail, so the detail page is checked
        // again before it reloads its own data.
        if (_detailPage != null)
            await _detailPage.ViewModel.ReloadLocalAsync();
    }

    private async Task OnDetailListDeleted()
    {
        // Dropped before the reload, so any sync triggered by it sees no open detail page.
        _detailPage = null;
        Split.ClearDetail();
        await ViewModel.ReloadFromDatabaseAsync();
        SyncDetailPane();
    }

    private async Task OnDetailListCopied(int newId)
    {
        await ViewModel.ReloadFromDatabaseAsync();
        // Selects the copy when the reloaded lists contain it, otherwise null. The detail for
        // newId is shown in either case.
        ViewModel.SelectedList = ViewModel.Lists.FirstOrDefault(l => l.Id == newId);
        await ShowDetailAsync(newId);
    }

    private async void Refresh_Click(object sender, RoutedEventArgs e)
    {
        if (ViewModel.RefreshCommand.CanExecute(null))
            await ViewModel.RefreshCommand.ExecuteAsync(null);
    }

    private async void NewList_Click(object sender, RoutedEventArgs e)
    {
        if (!ViewModel.CanCreateList)
            return;

        var dialog = new EmailListEditDialog("New email list", "", "")
        {
            Owner = Window.GetWindow(this)
        };

        // A cancelled edit dialog leaves the view model's create fields untouched.
        if (dialog.ShowDialog() != true)
            return;

        ViewModel.CreateName = dialog.ListName;
        ViewModel.CreateDescription = dialog.ListDescription;

        if (ViewModel.CreateListCommand.CanExecute(null))
            await ViewModel.CreateListCommand.ExecuteAsync(null);

        // Checked even when the command could not run, so an error left from earlier is also
        // reported here.
        if (ViewModel.HasError)
        {
            await App.GetService<Contracts.IAppDialogs>().AlertAsync("Create list",
                ViewModel.ErrorMessage ?? "Could not create list.");
            return;
        }

        // Opens the detail for whatever list the view model selected after creation, if any.
        if (ViewModel.SelectedList is { } newList)
            await ShowDetailAsync(newList.Id);
    }
}
