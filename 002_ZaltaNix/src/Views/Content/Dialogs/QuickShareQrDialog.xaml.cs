/*
 * A modal window finds a contact and creates a shared link for one presentation, then shows that
 * link as a QR code the user can copy. On load it reads the team capabilities, the recent searches
 * saved in settings and the current CRM customers; if there is exactly one current customer, it
 * searches that customer's contacts at once. Each search goes through RunSearchAsync, which
 * cancels earlier work and bumps a generation counter so late responses are dropped.
 * ApplySearchAsync then fills the results, or opens the contact editor when nothing is found and
 * creation is allowed. The shared flags _busy, _selected and _shareUrl drive UpdateActions, which
 * Show calls on every view change.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Requests;
using ZaltaNix.Services;
using Microsoft.Extensions.Logging;
using Wpf.Ui.Controls;
using TextBox = Wpf.Ui.Controls.TextBox;

namespace ZaltaNix.Views.Content.Dialogs;

public sealed partial class QuickShareQrDialog : FluentWindow
{
    /// <summary>
    /// Show maps each value to one panel; Idle can also reveal the recent-searches section.
    /// </summary>
    private enum SheetBody { Idle, Searching, Results, Empty, Link }

    private readonly PresentationEntity _presentation;
    private readonly ILogger<QuickShareQrDialog> _logger;
    private readonly List<QuickShareQrCustomer> _customers = new();
    private readonly List<QuickShareQrRecentSearch> _recent = new();
    /// <summary>
    /// Cancelled only when the window closes; it ends the two-second wait after a copy.
    /// </summary>
    private readonly CancellationTokenSource _dismissCts = new();
    /// <summary>
    /// Replaced on each search and cancelled by InvalidateWork; the token is checked after the API
    /// call returns, so a cancelled search throws its result away.
    /// </summary>
    private CancellationTokenSource? _searchCts;
    private CancellationTokenSource? _createCts;
    /// <summary>
    /// InvalidateWork increments this counter; a search compares its captured value after each
    /// await, and a mismatch means a newer search or a reset has taken over.
    /// </summary>
    private int _searchGeneration;
    /// <summary>
    /// While true, UpdateActions disables the inputs, and Search_Click and Create_Click return
    /// early.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Set once a search finishes or fails; together with _selected and _shareUrl it tells
    /// QueryBox_TextChanged whether clearing the box needs a full reset.
    /// </summary>
    private bool _searched;
    private bool _canCreateContacts;
    /// <summary>
    /// Held while RecentList.SelectedItem is reset to null, because that reset raises
    /// SelectionChanged again.
    /// </summary>
    private bool _pickingRecent;
    private QuickShareQrContact? _selected;
    private string? _shareUrl;

    public QuickShareQrDialog(PresentationEntity presentation)
    {
        _presentation = presentation;
        _logger = App.GetService<ILogger<QuickShareQrDialog>>();
        InitializeComponent();
        Closing += OnClosing;
        // The async lambda is void, so its exceptions are caught here; the IsLoaded check skips
        // the error bar if the window has already closed.
        Loaded += async (_, _) =>
        {
            try
            {
                await LoadInitialAsync();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "QR share sheet failed to open");
                if (IsLoaded)
                    ShowError("Couldn't open QR share", UserFacingNetworkMessage.ForFailure(ex, "Could not open QR share."));
            }
        };
    }

    private async Task LoadInitialAsync()
    {
        // Capabilities load first so _canCreateContacts is set before an automatic search can
        // offer to create a contact.
        await LoadCapabilitiesAsync();
        LoadRecent();
        await LoadCustomersAsync();
        // With exactly one customer the search sets the body itself, so Show(Idle) is skipped.
        // With zero or several, the sheet goes idle, and the customers section appears only when
        // there are two or more.
        if (_customers.Count == 1)
        {
            var currentOnly = _customers[0];
            QueryBox.Text = currentOnly.Name;
            await SearchCrmAsync(currentOnly);
            return;
        }

        Show(SheetBody.Idle);
        QueryBox.Focus();
    }

    private async Task LoadCapabilitiesAsync()
    {
        try
        {
            var capabilities = await App.GetService<ITeamCapabilitiesService>().GetAsync();
            _canCreateContacts = capabilities.CanCreateContacts;
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "QR share team flags unavailable");
            // When the flags can't be read, contact creation is turned off.
            _canCreateContacts = false;
        }
    }

    private async Task LoadCustomersAsync()
    {
        try
        {
            var customers = await App.GetService<CrmDataService>().GetCurrentCustomersAsync();
            _customers.Clear();
            _customers.AddRange(QuickShareQrCustomer.FromCurrent(customers));
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "QR share could not load current customers");
            // A failed load leaves the list empty, so no customers are shown and no automatic
            // search runs.
            _customers.Clear();
        }

        CustomersList.ItemsSource = _customers;
        CustomersHeader.Text = QuickShareQrRequests.SelectedCustomersHeader(_customers.Count);
    }

    private void LoadRecent()
    {
        var json = App.GetService<ISettingsService>()
            .GetValue<string?>("QuickShareRecentSearches", null);
        _recent.Clear();
        // A missing setting arrives here as null and is passed to Load unchanged.
        _recent.AddRange(QuickShareQrRecentSearches.Load(json));
        RecentList.ItemsSource = _recent;
    }

    /// <summary>
    /// Typing only refreshes which buttons are enabled. An empty box with nothing searched,
    /// selected or linked just returns to Idle. Otherwise, clearing the box cancels any search or
    /// create in flight and wipes the results, the QR image and the error.
    /// </summary>
    private void QueryBox_TextChanged(object? sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        if (!string.IsNullOrEmpty(QueryBox.Text))
        {
            UpdateActions();
            return;
        }

        if (!_searched && _selected is null && _shareUrl is null)
        {
            UpdateActions();
            Show(SheetBody.Idle);
            return;
        }

        InvalidateWork();
        // Cleared here because a cancelled search's finally block no longer resets _busy once the
        // generation has moved on.
        _busy = false;
        ResetSearchState();
        Show(SheetBody.Idle);
    }

    private void QueryBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter searches only when the button is enabled, that is, when the sheet is not busy and
        // the text is not blank.
        if (e.Key != Key.Enter || !SearchButton.IsEnabled)
            return;
        e.Handled = true;
        Search_Click(sender, e);
    }

    private void Search_Click(object sender, RoutedEventArgs e)
    {
        if (_busy)
            return;
        // The returned task is not awaited; GuardUiAsync catches and reports its own exceptions.
        GuardUiAsync(SearchQueryAsync(QueryBox.Text));
    }

    private async void ClearRecent_Click(object sender, RoutedEventArgs e)
    {
        _recent.Clear();
        // The source is set to null and back because a List<T> raises no change notifications, so
        // the list would not refresh otherwise.
        RecentList.ItemsSource = null;
        RecentList.ItemsSource = _recent;
        Show(SheetBody.Idle);
        try
        {
            // The in-memory list is already empty, so a failed clear of the saved setting is only
            // logged.
            await QuickShareQrRecentSearches.ClearAsync(App.GetService<ISettingsService>());
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "QR recent search clear failed");
        }
    }

    private void CustomersList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (CustomersList.SelectedItem is not QuickShareQrCustomer customer)
            return;

        // Clearing the selection lets the same customer be picked again; the change it raises
        // returns early at the type test.
        CustomersList.SelectedItem = null;
        // This text is not empty, so the TextChanged handler only refreshes the buttons and does
        // not reset the search.
        QueryBox.Text = customer.Name;
        GuardUiAsync(SearchCrmAsync(customer));
    }

    private void RecentList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if (_pickingRecent || RecentList.SelectedItem is not QuickShareQrRecentSearch recent)
            return;

        _pickingRecent = true;
        RecentList.SelectedItem = null;
        _pickingRecent = false;
        QueryBox.Text = recent.Query;
        GuardUiAsync(SearchQueryAsync(recent.Query));
    }

    private void ResultsList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // Any item that is not a contact, including a cleared selection, sets _selected to null,
        // which disables Create.
        _selected = ResultsList.SelectedItem as QuickShareQrContact;
        UpdateActions();
    }

    private void Create_Click(object sender, RoutedEventArgs e)
    {
        if (_busy || _selected is null || _shareUrl is not null)
            return;
        // The query text goes in as a snapshot, so the recent-search entry records the query that
        // found this contact.
        GuardUiAsync(CreateLinkAsync(_selected, QueryBox.Text));
    }

    private async void Copy_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_shareUrl))
            return;
        try
        {
            System.Windows.Clipboard.SetText(_shareUrl);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "QR share link copy failed");
            ShowError("Couldn't copy link", "Could not copy the share link.");
            return;
        }

        CopyButton.Content = "Copied";
        CopyButton.IsEnabled = false;
        App.GetService<ITransientSuccessFeedback>().ShowSuccess("Link copied");
        // After two seconds the dialog is accepted; if the window closes first, the cancelled
        // token skips that step.
        try { await Task.Delay(TimeSpan.FromSeconds(2), _dismissCts.Token); }
        catch (OperationCanceledException) { return; }
        QuickShareFeedback.TryAcceptDialog(this);
    }

    /// <summary>
    /// Search and create handle most of their own errors; this reports whatever escapes them, such
    /// as failures in UI updates or the editor dialog.
    /// </summary>
    private async Task GuardUiAsync(Task work)
    {
        try
        {
            await work;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "QR share action failed for presentation {PresentationId}", _presentation.Id);
            if (IsLoaded)
                ShowError("Couldn't create QR code", UserFacingNetworkMessage.ForFailure(ex, "Could not generate share link."));
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    private void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // Bumping the generation and cancelling the tokens makes any response that arrives after
        // closing discard itself.
        InvalidateWork();
        _dismissCts.Cancel();
    }

    private async Task SearchQueryAsync(string query)
    {
        UserContactSearchRequest request;
        try
        {
            request = QuickShareQrRequests.ForQuery(query);
        }
        catch (ArgumentException)
        {
            return;
        }

        var contacts = await RunSearchAsync(request);
        // A null result means the search was cancelled, went stale or failed, and any failure has
        // already been reported.
        if (contacts is null)
            return;
        await ApplySearchAsync(contacts);
    }

    private async Task SearchCrmAsync(QuickShareQrCustomer customer)
    {
        var contacts = await RunSearchAsync(QuickShareQrRequests.ForCrm(customer.Object, customer.ObjectId));
        if (contacts is null)
            return;
        await ApplySearchAsync(contacts);
    }

    private async Task<List<QuickShareQrContact>?> RunSearchAsync(UserContactSearchRequest request)
    {
        // Cancels the previous search and create first; the generation is captured after the bump,
        // so this search has its own number.
        InvalidateWork();
        var generation = _searchGeneration;
        var cts = new CancellationTokenSource();
        _searchCts = cts;
        _busy = true;
        _searched = false;
        _selected = null;
        _shareUrl = null;
        ResultsList.ItemsSource = null;
        ClearError();
        Show(SheetBody.Searching);

        try
        {
            var responses = await App.GetService<IZaltaNixApi>()
                .SearchUserContactsAsync(request);
            // The response is dropped if the window has closed, a newer search has started or this
            // search was cancelled.
            if (!IsLoaded || generation != _searchGeneration || cts.IsCancellationRequested)
                return null;
            return QuickShareQrContact.MapResponses(responses);
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception ex)
        {
            // A stale search fails silently. A current one shows the error with the Empty body and
            // sets _searched, so clearing the box resets everything.
            if (!IsLoaded || generation != _searchGeneration)
                return null;
            _logger.LogWarning(
                ex,
                "QR contact search failed for presentation {PresentationId}",
                _presentation.Id);
            _searched = true;
            ShowError("Couldn't search contacts", UserFacingNetworkMessage.ForFailure(ex, "Could not search contacts."));
            Show(SheetBody.Empty);
            return null;
        }
        finally
        {
            // Only the current search releases _busy; a stale one leaves it to the search that
            // replaced it.
            if (generation == _searchGeneration)
            {
                _busy = false;
                UpdateActions();
            }
        }
    }

    private async Task ApplySearchAsync(List<QuickShareQrContact> contacts)
    {
        _searched = true;
        _busy = false;
        if (contacts.Count == 0)
        {
            Show(SheetBody.Empty);
            // With no matches and creation allowed, the editor opens prefilled with the text in
            // the box.
            if (_canCreateContacts && _selected is null)
                await OfferNewContactAsync(QueryBox.Text);
            return;
        }

        ResultsList.ItemsSource = contacts;
        // The header text is built from the number of results.
        ResultsHeader.Text = QuickShareQrRequests.ResultsHeader(contacts.Count);

        Show(SheetBody.Results);
    }

    /// <summary>
    /// The editor blocks until closed. If a contact is saved, it becomes the only selected result
    /// and its link is created straight away, without pressing Create.
    /// </summary>
    private async Task OfferNewContactAsync(string query)
    {
        var saved = ShowEditor(query);
        // A cancelled editor, or a saved contact whose Id is zero or less, ends here.
        if (saved is null || saved.Id <= 0)
            return;

        var contact = QuickShareQrContact.FromEntity(saved);
        _selected = contact;
        ResultsList.ItemsSource = new List<QuickShareQrContact> { contact };
        ResultsList.SelectedItem = contact;
        await CreateLinkAsync(contact, query);
    }

    private UserContactEntity? ShowEditor(string query)
    {
        var dialog = new Contacts.EditContactDialog(null, query) { Owner = this };
        // ShowDialog returns true only when the editor was accepted; false or null both count as
        // cancelled.
        if (dialog.ShowDialog() != true)
            return null;
        return dialog.SavedContact;
    }

    private async Task CreateLinkAsync(QuickShareQrContact contact, string querySnapshot)
    {
        // An earlier create is cancelled, and the spinner takes the Create button's place until
        // the finally block runs.
        _createCts?.Cancel();
        var cts = new CancellationTokenSource();
        _createCts = cts;
        _busy = true;
        ClearError();
        CreateButton.Visibility = Visibility.Collapsed;
        CreateRing.Visibility = Visibility.Visible;
        UpdateActions();

        try
        {
            _logger.LogInformation(
                "Creating QR share link for presentation {PresentationId} contact {UserContactId}",
                _presentation.Id,
                contact.Id);
            var response = await App.GetService<IZaltaNixApi>().CreateSharedLinkAsync(
                QuickShareQrRequests.CreateLink(_presentation.Id, contact.Id));
            // Closing or clearing the box during the call cancels this token, so the response is
            // discarded.
            if (!IsLoaded || cts.IsCancellationRequested)
                return;
            // A response without a URL is reported as a failure and no link is shown.
            if (string.IsNullOrWhiteSpace(response.ShareUrl))
            {
                ShowError("Couldn't create QR code", "Could not generate share link.");
                return;
            }

            _shareUrl = response.ShareUrl;
            _logger.LogInformation(
                "QR share link created for presentation {PresentationId} contact {UserContactId}",
                _presentation.Id,
                contact.Id);
            // Saving the recent search catches its own errors, so the link is shown even if the
            // save fails.
            await RememberSearchAsync(contact, querySnapshot);
            ShowLink(contact, response.ShareUrl);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            if (!IsLoaded || cts.IsCancellationRequested)
                return;
            _logger.LogWarning(
                ex,
                "QR share link failed for presentation {PresentationId} contact {UserContactId}",
                _presentation.Id,
                contact.Id);
            ShowError("Couldn't create QR code", UserFacingNetworkMessage.ForFailure(ex, "Could not generate share link."));
        }
        finally
        {
            _busy = false;
            CreateRing.Visibility = Visibility.Collapsed;
            // The Create button comes back only while no link exists, so the user can retry after
            // a failure.
            CreateButton.Visibility = _shareUrl is null ? Visibility.Visible : Visibility.Collapsed;
            UpdateActions();
        }
    }

    private async Task RememberSearchAsync(QuickShareQrContact contact, string querySnapshot)
    {
        // The in-memory list is replaced before saving, so the new entry stays in this session
        // even if the settings write fails.
        var recent = QuickShareQrRecentSearches.Add(_recent, contact, querySnapshot, DateTimeOffset.Now);
        _recent.Clear();
        _recent.AddRange(recent);
        try
        {
            await App.GetService<ISettingsService>().SetValueAsync(
                "QuickShareRecentSearches",
                QuickShareQrRecentSearches.Serialize(recent));
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "QR recent search save failed");
        }
    }

    private void ShowLink(QuickShareQrContact contact, string url)
    {
        ContactNameText.Text = contact.Name;
        UrlBox.Text = url;
        CopyButton.Content = "Copy";
        CopyButton.IsEnabled = true;
        // The link card appears before the QR code is drawn, so the URL can still be copied if
        // encoding fails.
        Show(SheetBody.Link);

        try
        {
            QrImage.Source = EncodeQr(url);
        }
        catch (Exception ex)
        {
            QrImage.Source = null;
            _logger.LogWarning(ex, "QR image failed for presentation {PresentationId}", _presentation.Id);
            ShowError("Couldn't draw QR code", "The link is ready. Copy it if the code does not appear.");
        }
    }

    private static BitmapImage EncodeQr(string url)
    {
        using var generator = new QRCoder.QRCodeGenerator();
        // Level H is the highest QR error-correction level, so the code still scans when part of
        // it is damaged.
        using var data = generator.CreateQrCode(url, QRCoder.QRCodeGenerator.ECCLevel.H);
        // The argument 8 sets the number of pixels drawn for each QR module.
        var png = new QRCoder.PngByteQRCode(data).GetGraphic(8);
        using var memory = new System.IO.MemoryStream(png, writable: false);
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        // OnLoad reads the whole stream during EndInit, so the MemoryStream can be disposed when
        // the method returns; Freeze makes the bitmap read-only.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = memory;
        bitmap.EndInit();
        bitmap.Freeze();
        return bitmap;
    }

    /// <summary>
    /// Each call cancels pending search and create work and starts a new generation, so any earlier
    /// search counts as stale.
    /// </summary>
    private void InvalidateWork()
    {
        _searchCts?.Cancel();
        _createCts?.Cancel();
        _searchGeneration++;
    }

    /// <summary>
    /// Leaves _busy alone; callers that reset during a search clear it themselves.
    /// </summary>
    private void ResetSearchState()
    {
        _searched = false;
        _selected = null;
        _shareUrl = null;
        ResultsList.ItemsSource = null;
        QrImage.Source = null;
        ClearError();
    }

    private void Show(SheetBody body)
    {
        // Recents show only in Idle with a blank box and at least one entry. For example, after
        // typing "ann" the Idle body hides them.
        var showRecents = body == SheetBody.Idle && string.IsNullOrWhiteSpace(QueryBox.Text) && _recent.Count > 0;
        SetVisible(RecentSection, showRecents);
        SetVisible(SearchingPanel, body == SheetBody.Searching);
        SetVisible(ResultsSection, body == SheetBody.Results);
        SetVisible(EmptyState, body == SheetBody.Empty);
        SetVisible(LinkCard, body == SheetBody.Link);
        // The customers list shows for every body except Link, and only when there are two or more
        // customers.
        SetVisible(CustomersSection, body != SheetBody.Link && _customers.Count > 1);
        UpdateActions();
    }

    private static void SetVisible(UIElement element, bool visible)
        => element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

    private void UpdateActions()
    {
        var idle = !_busy;
        var hasText = !string.IsNullOrWhiteSpace(QueryBox.Text);
        CloseButton.IsEnabled = idle;
        QueryBox.IsEnabled = idle;
        SearchButton.IsEnabled = idle && hasText;
        CustomersList.IsEnabled = idle;
        RecentList.IsEnabled = idle;
        ResultsList.IsEnabled = idle;
        // Once a link exists, the Create button is hidden and its gap and column shrink to zero,
        // so the remaining buttons take the whole row.
        var createAvailable = _shareUrl is null;
        CreateButton.IsEnabled = idle && createAvailable && _selected is not null;
        // While the spinner is visible the button stays collapsed, but its column keeps its width.
        CreateButton.Visibility = createAvailable && CreateRing.Visibility != Visibility.Visible
            ? Visibility.Visible
            : Visibility.Collapsed;
        CreateGap.Width = createAvailable ? new GridLength(8) : new GridLength(0);
        CreateColumn.Width = createAvailable ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
    }

    private void ShowError(string title, string message)
    {
        ErrorBar.Title = title;
        ErrorBar.Message = message;
        ErrorBar.IsOpen = true;
    }

    /// <summary>
    /// Search and create call this first, so an old error does not stay on screen next to new
    /// results.
    /// </summary>
    private void ClearError() => ErrorBar.IsOpen = false;
}
