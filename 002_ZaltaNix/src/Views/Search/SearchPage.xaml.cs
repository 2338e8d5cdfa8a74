/*
 * Code-behind for the search screen: it builds SearchViewModel by hand from services resolved from
 * the app container, binds it, and on load records the screen, loads recent searches and applies a
 * query passed over from the top bar. The AutoSuggestBox copies its text into ViewModel.Query on
 * each change and on non-empty submit, and a click opens the recent-search list only while the
 * query is empty. Clicking a result row or pressing Enter or Space on it routes by result type to
 * open a presentation, go to a contact or attendee page, or select a CRM customer. Failures and
 * confirmations are reported through the view model.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using System.Windows.Threading;
using ZaltaNix.Contracts;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using ZaltaNix.Views.Contacts;
using ZaltaNix.Views.Congresses;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Search;

public partial class SearchPage : Page
{
    public SearchViewModel ViewModel { get; }

    public SearchPage()
    {
        InitializeComponent();
        var searchService = App.GetService<SearchService>();
        var analyticsService = App.GetService<SearchAnalyticsService>();
        var logger = App.GetService<ILogger<SearchViewModel>>();
        var dispatcher = App.GetService<Dispatcher>();
        var settingsService = App.GetService<ISettingsService>();
        var successFeedback = App.GetService<ITransientSuccessFeedback>();
        // The view model is constructed directly, so each service it needs is fetched above and
        // passed in constructor order.
        ViewModel = new SearchViewModel(searchService, analyticsService, logger, dispatcher, settingsService, successFeedback);
        DataContext = ViewModel;
        Loaded += OnPageLoaded;
    }

    private void OnPageLoaded(object sender, RoutedEventArgs e)
    {
        ScreenTracker.SetScreen("search");
        ViewModel.LoadRecentSearches();

        // Check for pending query from top bar navigation
        var pendingQuery = SearchNavigation.TakePendingQuery();
        if (!string.IsNullOrWhiteSpace(pendingQuery))
        {
            ViewModel.Query = pendingQuery;
            // The box text is set as well, so the visible field shows the same query the view
            // model holds.
            SearchBox.Text = pendingQuery;
        }

        // Recent searches: show below the field only when they click it (query empty)
        SearchBox.IsSuggestionListOpen = false;
    }

    private void SearchBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not AutoSuggestBox box)
        {
            return;
        }

        // The list opens only when the query is empty and at least one recent search exists; this
        // preview handler never sets Handled, so the click still reaches the box.
        if (!string.IsNullOrEmpty(ViewModel.Query) || ViewModel.RecentSearches.Count == 0)
        {
            return;
        }

        // Focus is moved into the box first when it is not already inside, then the suggestion
        // list is opened.
        if (!box.IsKeyboardFocusWithin)
        {
            box.Focus();
        }

        box.IsSuggestionListOpen = true;
    }

    private void SearchBox_TextChanged(object sender, RoutedEventArgs e)
    {
        if (sender is AutoSuggestBox box)
        {
            ViewModel.Query = box.Text;
        }
    }

    private void SearchBox_QuerySubmitted(object sender, RoutedEventArgs e)
    {
        // Submitting an empty box leaves the current query unchanged.
        if (sender is AutoSuggestBox box && !string.IsNullOrEmpty(box.Text))
        {
            ViewModel.Query = box.Text;
        }
    }

    private async void ResultRow_Click(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement element || element.DataContext is not SearchResultItem item)
        {
            return;
        }

        // Click on email action otherwise opens the contact
        if (item.Type == SearchResultType.Contact && e.OriginalSource is DependencyObject src &&
            VisualTreeHelpers.FindVisualParent<System.Windows.Controls.Button>(src) != null)
        {
            return;
        }

        await ActivateResultAsync(item);
    }

    private async void ResultRow_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is not (Key.Enter or Key.Space))
        {
            return;
        }

        if (sender is not FrameworkElement element || element.DataContext is not SearchResultItem item)
        {
            return;
        }

        // Handled is set only after the row is confirmed to carry a result item, so other keys and
        // other rows pass through.
        e.Handled = true;
        await ActivateResultAsync(item);
    }

    private Task ActivateResultAsync(SearchResultItem item)
    {
        // Any other result type completes at once and does nothing.
        return item.Type switch
        {
            SearchResultType.Presentation => OpenPresentationAsync(item),
            SearchResultType.Contact => OpenContactAsync(item),
            SearchResultType.Attendee => OpenAttendeeAsync(item),
            SearchResultType.Customer => SelectCustomerAsync(item),
            _ => Task.CompletedTask
        };
    }

    private async Task OpenPresentationAsync(SearchResultItem item)
    {
        // Ids arrive as strings; a value such as "42" opens presentation 42, and a non-numeric id
        // is ignored.
        if (!int.TryParse(item.Id, out var presentationId))
        {
            return;
        }

        // The open is recorded before the async open call, so it is recorded even if that call
        // throws.
        ViewModel.RecordOpenFromSearch(presentationId);
        var owner = Window.GetWindow(this);
        var openService = App.GetService<PresentationOpenService>();
        await openService.OpenOrDownloadAsync(presentationId, owner, null, false, null);
    }

    private Task OpenContactAsync(SearchResultItem item)
    {
        if (!int.TryParse(item.Id, out var contactId))
        {
            return Task.CompletedTask;
        }

        var detailPage = new UserContactDetailPage(contactId);
        // The third argument is a semicolon-separated key=value string, for example
        // contactId=42;from=MegaSearch for contact 42.
        ShellNavigation.NavigateTo(this, detailPage, $"contactId={contactId};from=MegaSearch");
        return Task.CompletedTask;
    }

    private void ContactEmail_Click(object sender, RoutedEventArgs e)
    {
        // Handled is set before any check, so the click never bubbles up to the row handler, even
        // on early return.
        e.Handled = true;
        // The result item is read from Tag, not DataContext.
        if (sender is not FrameworkElement element || element.Tag is not SearchResultItem item)
        {
            return;
        }

        if (!ViewModel.CanSendEmails || !int.TryParse(item.Id, out var contactId))
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(item.Email))
        {
            return;
        }

        EmailComposeNavigation.OpenFromPage(this, TokenAuthUrl.ComposeEmailPathForContact(contactId));
    }

    private async Task OpenAttendeeAsync(SearchResultItem item)
    {
        // An attendee needs both its id and EventId, because the detail page takes both the
        // attendee and its event.
        if (string.IsNullOrWhiteSpace(item.Id) || item.EventId is null) return;

        var eventId = item.EventId.Value;

        try
        {
            var dbFactory = App.GetService<IDbContextFactory<ZaltaNixDbContext>>();
            // A fresh context is created per call and disposed at the end; both reads use
            // AsNoTracking because nothing is saved.
            await using var db = await dbFactory.CreateDbContextAsync();

            var attendee = await db.Attendees.AsNoTracking()
                .FirstOrDefaultAsync(a => a.Id == item.Id);
            var evt = await db.Events.AsNoTracking()
                .FirstOrDefaultAsync(e => e.Id == eventId);

            // If either row is missing from the local database, the error reports that the
            // attendee is unavailable offline.
            if (attendee == null || evt == null)
            {
                ViewModel.SetError("Attendee is not available offline.");
                return;
            }

            var page = new AttendeeDetailPage(attendee, evt);
            ShellNavigation.NavigateTo(this, page, $"eventId={eventId};attendeeId={item.Id};from=MegaSearch");
        }
        catch (Exception)
        {
            ViewModel.SetError("Could not open attendee.");
        }
    }

    private async Task SelectCustomerAsync(SearchResultItem item)
    {
        if (string.IsNullOrWhiteSpace(item.Id)) return;

        try
        {
            var crmService = App.GetService<CrmDataService>();
            await crmService.SelectCustomerAsync(item.Id, null);

            // Update item list so the new current customer is marked correctly
            foreach (var c in ViewModel.Customers)
                c.IsCurrent = string.Equals(c.Id, item.Id, StringComparison.Ordinal);

            ViewModel.ShowSuccess($"Selected customer: {item.Title}");
        }
        catch (Exception)
        {
            ViewModel.SetError("Could not select customer.");
        }
    }
}
