/*
 * Hosts the messaging split view, with the conversation list on one side and a detail pane on the
 * other. Changes to the view model's empty state or selection, list selection events and
 * conversations created in the new-conversation dialog all go through SyncDetailPane, which hands
 * the pane decision to FeatureSplitDetailSync.Apply. A shown detail page is built from the
 * selected row, and thread updates from it flow back into the list through Upsert. After the first
 * load the page may show an SMS opt-in notice once, remembered in settings.
 */
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Controls;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Messaging;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Messaging;

public sealed partial class MessagingPage : Page
{
    public MessagingViewModel ViewModel { get; }

    private ConversationDetailPage? _detailPage;
    /// <summary>
    /// The handler is kept in one field so that OnLoaded and OnUnloaded detach and reattach the
    /// same subscription on the view model.
    /// </summary>
    private readonly System.ComponentModel.PropertyChangedEventHandler _listChanged;
    /// <summary>
    /// Limits the opt-in check to one run per page instance, even if the page is loaded again.
    /// </summary>
    private bool _onboardingChecked;

    public MessagingPage()
    {
        InitializeComponent();
        ViewModel = App.GetService<MessagingViewModel>();
        DataContext = ViewModel;

        _listChanged = OnListPropertyChanged;
        ViewModel.PropertyChanged += _listChanged;

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        ScreenTracker.SetScreen("messaging");
        // Removing before adding leaves exactly one subscription, both on a reload after
        // OnUnloaded and when the page was never unloaded. The Unloaded pair below does the same.
        ViewModel.PropertyChanged -= _listChanged;
        ViewModel.PropertyChanged += _listChanged;
        Unloaded -= OnUnloaded;
        Unloaded += OnUnloaded;
        await ViewModel.InitializeAsync();
        // Syncing after InitializeAsync means IsEmpty and SelectedConversation already reflect the
        // loaded list.
        SyncDetailPane();

        await ShowOptInOnboardingIfNeededAsync();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Stops this page from reacting to the view model from App's services while it is not
        // shown. OnLoaded subscribes again.
        ViewModel.PropertyChanged -= _listChanged;
        Unloaded -= OnUnloaded;
    }

    private void OnListPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these two properties decide which pane is shown, so other property changes are
        // ignored.
        if (e.PropertyName is nameof(MessagingViewModel.IsEmpty) or nameof(MessagingViewModel.SelectedConversation))
            SyncDetailPane();
    }

    private void ConversationList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SyncDetailPane();
    }

    private void SyncDetailPane()
    {
        // The callbacks give Apply three things: the id of the conversation now in the detail
        // page, a way to open a detail for an id, and a way to drop the stored page reference.
        FeatureSplitDetailSync.Apply(
            Split,
            ViewModel.SuppressSelectionSync,
            ViewModel.IsEmpty,
            MessagingViewModel.EmptyListTitle,
            MessagingViewModel.EmptyListMessage,
            MessagingViewModel.SelectTitle,
            MessagingViewModel.SelectMessage,
            ViewModel.SelectedConversation?.Id,
            getDetailId: () => _detailPage?.ConversationId,
            onShowDetail: id =>
            {
                // The selection is read again when the callback runs, and the detail opens only if
                // it still has the requested id.
                var selected = ViewModel.SelectedConversation;
                if (selected != null && selected.Id == id)
                    ShowConversationDetail(selected);
            },
            onClearDetail: () => _detailPage = null);
    }

    private void ShowConversationDetail(ConversationRowItem row)
    {
        // OnThreadChanged lets the detail page push changed conversation entities back into the
        // list.
        _detailPage = new ConversationDetailPage(row.Entity, OnThreadChanged);
        Split.ShowDetail(_detailPage, $"conversation={row.Id}");
        // Either flag triggers the local mark. For example, IsRead true with UnreadCount 2 still
        // marks the row read.
        if (!row.IsRead || row.UnreadCount > 0)
            ViewModel.MarkLocallyRead(row.Id);
    }

    private void OnThreadChanged(SinchConversationEntity entity)
    {
        ViewModel.Upsert(entity);
    }

    private void Refresh_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.RefreshCommand.ExecuteAsync(null);
    }

    private void NewConversation_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new NewConversationDialog { Owner = Window.GetWindow(this) };
        // A cancelled dialog, or one closed without a conversation, leaves the current selection
        // alone.
        if (dialog.ShowDialog() != true || dialog.CreatedConversation == null)
            return;

        ViewModel.Select(dialog.CreatedConversation);
        // The explicit sync opens the detail for the new conversation right after it is selected.
        SyncDetailPane();
    }

    private async Task ShowOptInOnboardingIfNeededAsync()
    {
        if (_onboardingChecked)
            return;

        // The flag is set before any await, so overlapping loads cannot show the notice twice.
        _onboardingChecked = true;
        var settings = App.GetService<ISettingsService>();
        if (settings.GetValue("hasSMSOptInOnboardingShown", false))
            return;

        // The setting is saved before the alert appears, so the notice counts as shown even if the
        // alert is dismissed at once.
        await settings.SetValueAsync("hasSMSOptInOnboardingShown", true);

        var dialogs = App.GetService<IAppDialogs>();
        await dialogs.AlertAsync(
            "SMS Customer Opt-In",
            "By law, customers must explicitly opt in to receive SMS messages from your team. ZaltaNix provides a QR code and registration link to make this easy. Tap 'New Text' to share an opt-in link with your contacts.",
            "Got it");
    }
}
