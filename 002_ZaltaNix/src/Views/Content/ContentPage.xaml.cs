/*
 * Hosts the content library page: builds its ContentViewModel from services taken from the App
 * container, gives card buttons a download/uninstall command, and keeps both library lists'
 * MaxHeight capped to the visible viewport. Events from the presentation data service, playlist
 * sync service, CRM service and notification service lead to database reloads, toolbar updates or
 * badge refreshes. Handlers are added in the constructor or on Loaded, added again with
 * remove-then-add on Loaded so only one copy stays attached, and removed on Unloaded. Resizes pass
 * through a 100 ms timer before re-capping, and diagnostic logging is merged into one idle-time
 * snapshot. Folder, label, notification and uninstall actions show a dialog first and then pass
 * the user's answer to the view model.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Controls;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Models;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using ZaltaNix.Views.CRM;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content
{
    public partial class ContentPage : Page
    {
        /// <summary>
        /// Assigned once in the constructor; the null! initializer only silences the nullable
        /// warning until then.
        /// </summary>
        public ContentViewModel ViewModel { get; private set; } = null!;

        /// <summary>
        /// Created only in the constructor. OnPageUnloaded disposes both handles and sets them to
        /// null.
        /// </summary>
        private IDisposable? _gridWheel;
        private IDisposable? _listWheel;

        // Coalesce ListBox diagnostics on the dispatcher.
        private bool _perfSnapshotQueued;
        /// <summary>
        /// Each new request overwrites this, so when several requests merge into one snapshot, the
        /// last reason is the one logged.
        /// </summary>
        private string _perfReason = "";

        // Last viewport cap applied to both lists' MaxHeight.
        private readonly ILogger<ContentPage> _logger;
        /// <summary>
        /// Zero means no cap has been applied yet. It is passed back into ResolveCap as the
        /// previous cap, and ContentViewport_SizeChanged uses a value of zero or less to force a
        /// re-cap.
        /// </summary>
        private double _viewportCap;
        /// <summary>
        /// Created on the first list resize; OnPageUnloaded stops it, detaches it and drops it.
        /// </summary>
        private DispatcherTimer? _gridResizeDebounce;
        /// <summary>
        /// Service references kept so OnPageUnloaded can unsubscribe from the same instances.
        /// _crmDataService is filled lazily and cleared on unload.
        /// </summary>
        private PresentationDataService? _dataService;
        private PlaylistSyncService? _playlists;
        private CrmDataService? _crmDataService;

        public ContentPage()
        {
            // Must run first: FindResource and every named element used below exist only after the
            // XAML has loaded.
            InitializeComponent();

            // Wire the proxy so XAML can bind to this page's ToggleCardDownloadCommand
            // without a RelativeSource Ancestor lookup (which fails on cards wrapped
            // in TreeViewItem / ListBoxItem inside a TreeView data tree).
            ((BindingProxy)FindResource("ContentPageProxy")).Data = this;

            // Both views end 96px above the bottom edge; thickness order is L,T,R,B.
            var bottomInset = new Thickness(0, 0, 0, ContentGridLayout.ScrollerFabClearance);
            ContentUnifiedList.Padding = bottomInset;
            ContentPresentationList.Padding = bottomInset;

            // One screen wheel per library list, stepping by one grid row.
            double wheelRowStep = ContentGridLayout.GridCellSize.Height;
            // With the step set to one cell height, each wheel notch moves the list by exactly one
            // grid row.
            _gridWheel = LibraryPixelScroll.Attach(ContentUnifiedList, wheelRowStep);
            _listWheel = LibraryPixelScroll.Attach(ContentPresentationList, wheelRowStep);

            // The services are resolved here and passed positionally, so this order has to match
            // the ContentViewModel constructor's parameters.
            var dataService = App.GetService<PresentationDataService>();
            var downloadService = App.GetService<IPresentationDownloadService>();
            var downloadOrchestrator = App.GetService<PresentationDownloadOrchestrator>();
            var openService = App.GetService<PresentationOpenService>();
            var searchService = App.GetService<SearchService>();
            var remoteSearchService = App.GetService<PresentationRemoteSearchService>();
            var analyticsService = App.GetService<SearchAnalyticsService>();
            var settingsService = App.GetService<ISettingsService>();
            var exportService = App.GetService<IPresentationExportService>();
            var successFeedback = App.GetService<ITransientSuccessFeedback>();
            var dialogs = App.GetService<IAppDialogs>();
            var authService = App.GetService<IAuthenticationService>();
            var teamSwitch = App.GetService<TeamSwitchService>();
            var connectivity = App.GetService<IConnectivityService>();
            var playlists = App.GetService<PlaylistEditor>();
            var playlistSync = App.GetService<PlaylistSyncService>();
            var vmLogger = App.GetService<ILogger<ContentViewModel>>();
            _logger = App.GetService<ILogger<ContentPage>>();
            var dispatcher = App.GetService<Dispatcher>();

            ViewModel = new ContentViewModel(
                dataService,
                downloadService,
                downloadOrchestrator,
                openService,
                searchService,
                remoteSearchService,
                analyticsService,
                settingsService,
                exportService,
                successFeedback,
                dialogs,
                authService,
                teamSwitch,
                connectivity,
                playlists,
                playlistSync,
                vmLogger,
                dispatcher);

            // ChangeExtension only swaps the extension of the session log path, so "session.jsonl"
            // is logged as "session.log" for the text log.
            _logger.LogInformation(
                "ContentPerf sessionLog={Jsonl} textLog={Text}",
                ZaltaNixPaths.LogPath,
                Path.ChangeExtension(ZaltaNixPaths.LogPath, ".log"));

            // The XAML binds each card's download button to this command and
            // passes the card's presentation as the parameter.
            ToggleCardDownloadCommand = CreateToggleCardDownloadCommand(ToggleCardDownloadAsync);

            // The page's DataContext is the view model. XAML reaches the page itself only through
            // the proxy set above.
            DataContext = ViewModel;
            Loaded += OnPageLoaded;
            Unloaded += OnPageUnloaded;

            _dataService = dataService;
            // These handlers are also re-added on Loaded after a removal, so a page that was
            // unloaded and then loaded again still has exactly one subscription.
            _dataService.DataSynced += OnDataSynced;
            _dataService.TeamChanged += OnTeamChanged;

            _playlists = playlistSync;
            _playlists.LibraryChanged += OnPlaylistLibraryChanged;

            ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        // ── Remove from Playlist (right-click on a card) ────────────────────
        // Anchored to the exact card that was right-clicked (walk up the visual
        // tree from the click to the card's DataContext). Only offered when the
        // view model shows playlist removal.
        private void Content_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The != true test also returns early when ViewModel is null, because the
            // null-conditional result is then null.
            if (ViewModel?.ShowPlaylistRemove != true)
            {
                return;
            }

            var card = FindCard(e.OriginalSource as DependencyObject);
            if (card == null)
            {
                return;
            }

            // A new menu is built on every right-click; nothing holds a reference to it after it
            // closes.
            var item = new Wpf.Ui.Controls.MenuItem
            {
                Header = Strings.Playlist_Remove,
                Icon = new SymbolIcon { Symbol = SymbolRegular.Delete20, FontSize = 16 }
            };

            // The card is captured from this click, so the removal targets the card under the
            // pointer even if the selection changes before the item is chosen.
            item.Click += async (_, _) =>
            {
                if (ViewModel != null)
                {
                    await ViewModel.RemoveFromPlaylistAsync(card.Presentation);
                }
            };

            // Falls back to the page as placement target when the original source is not a
            // UIElement, such as a text element inside a card.
            var menu = new System.Windows.Controls.ContextMenu { PlacementTarget = e.OriginalSource as UIElement ?? this };
            menu.Items.Add(item);
            menu.IsOpen = true;
            // Marking the preview event handled stops the right-button-up event from routing
            // further.
            e.Handled = true;
        }

        /// <summary>
        /// Climbs visual parents for Visual and Visual3D nodes and logical parents for anything
        /// else. VisualTreeHelper.GetParent accepts only visual nodes, so text content elements
        /// would break a purely visual walk. Returns the first DataContext that is a card, or null
        /// at the root.
        /// </summary>
        private static PresentationCardViewModel? FindCard(DependencyObject? source)
        {
            while (source != null)
            {
                if (source is FrameworkElement fe && fe.DataContext is PresentationCardViewModel card)
                {
                    return card;
                }

                source = source is Visual or System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(source)
                    : LogicalTreeHelper.GetParent(source);
            }

            return null;
        }

        private void FolderTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is ContentFolderTreeNode node && ViewModel != null)
            {
                // The returned task is not awaited, so this handler returns while the folder
                // contents load.
                ViewModel.SelectFolderTreeNodeCommand.ExecuteAsync(node);
            }
        }

        public CommunityToolkit.Mvvm.Input.IAsyncRelayCommand<PresentationEntity> ToggleCardDownloadCommand { get; }

        /// <summary>
        /// AllowConcurrentExecutions keeps the command enabled while an earlier toggle is still
        /// running. A second card, or a second click on the same card, can therefore start while
        /// the first download is still in progress; by default an AsyncRelayCommand turns
        /// CanExecute off while it runs.
        /// </summary>
        public static CommunityToolkit.Mvvm.Input.IAsyncRelayCommand<PresentationEntity> CreateToggleCardDownloadCommand(
            Func<PresentationEntity, Task> execute)
        {
            return new AsyncRelayCommand<PresentationEntity>(
                execute,
                AsyncRelayCommandOptions.AllowConcurrentExecutions);
        }

        /// <summary>
        /// An installed presentation goes through a confirmed uninstall. Any other presentation
        /// starts a download, or cancels the one running. A null parameter does nothing.
        /// </summary>
        private async Task ToggleCardDownloadAsync(PresentationEntity? presentation)
        {
            if (presentation == null || ViewModel is null)
            {
                return;
            }

            // Installed presentations are removed only after the user confirms. Declining the
            // dialog returns without calling the view model.
            if (presentation.Installed)
            {
                var confirm = await App.GetService<IAppDialogs>().ConfirmAsync(
                    "Remove Content",
                    $"Remove \"{presentation.Name}\" from this device?",
                    "Remove",
                    true);
                if (!confirm)
                {
                    return;
                }

                await ViewModel.UninstallPresentationAsync(presentation);
            }
            else
            {
                await ViewModel.DownloadPresentationAsync(presentation);
            }
        }

        /// <summary>
        /// Every size change stops and restarts the 100 ms timer, so a drag-resize re-caps only
        /// once, after resizing has paused for 100 ms. The Tick handler is removed before it is
        /// added so repeated events attach it only once.
        /// </summary>
        private void ContentUnifiedList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _logger.LogDebug(
                "ContentPerf SizeChanged prevW={PrevW:0.#} newW={NewW:0.#} prevH={PrevH:0.#} newH={NewH:0.#} widthChanged={WidthChanged}",
                e.PreviousSize.Width, e.NewSize.Width, e.PreviousSize.Height, e.NewSize.Height, e.WidthChanged);

            _gridResizeDebounce ??= new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _gridResizeDebounce.Stop();
            _gridResizeDebounce.Tick -= GridResizeDebounce_Tick;
            _gridResizeDebounce.Tick += GridResizeDebounce_Tick;
            _gridResizeDebounce.Start();
        }

        /// <summary>
        /// Width-only changes are left to the list's debounced resize path.
        /// </summary>
        private void ContentViewport_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            // Only a height change (or no cap yet) forces a re-cap.
            if (e.HeightChanged || _viewportCap <= 0)
            {
                CapListToViewport();
            }
        }

        private void GridResizeDebounce_Tick(object? sender, EventArgs e)
        {
            // Stopping in the tick makes the timer fire once per burst of resizes.
            _gridResizeDebounce?.Stop();
            CapListToViewport();
            QueuePerfSnapshot("size");
        }

        /// <summary>
        /// Derives the cap from the viewport height, the window height and the previous cap. A
        /// result of zero or less is ignored, so the stored cap and both lists' MaxHeight keep
        /// their previous values.
        /// </summary>
        private void CapListToViewport()
        {
            var viewportHeight = ContentViewport.ActualHeight;
            // The second value is the height of the hosting window, not of the page. It is 0 when
            // the page is not yet inside a window.
            var pageHeight = (Window.GetWindow(this))?.ActualHeight ?? 0;
            var cap = ListViewportCap.ResolveCap(viewportHeight, pageHeight, _viewportCap);
            if (cap <= 0)
            {
                return;
            }

            _viewportCap = cap;
            ApplyMaxHeight(ContentUnifiedList, cap);
            ApplyMaxHeight(ContentPresentationList, cap);
        }

        /// <summary>
        /// Writes MaxHeight only when it differs from the cap by more than 0.5 px, which skips
        /// layout passes caused by sub-pixel jitter. For example, 600.2 against a cap of 600.5 is
        /// left alone, while 600 against 601 is updated. The default MaxHeight is positive
        /// infinity; its difference from the cap is infinite, so it is always replaced.
        /// </summary>
        private void ApplyMaxHeight(FrameworkElement target, double cap)
        {
            var prior = target.MaxHeight;
            if (double.IsNaN(target.MaxHeight) || Math.Abs(target.MaxHeight - cap) > 0.5)
            {
                target.MaxHeight = cap;
                // An infinite or NaN previous maximum is logged as -1.
                _logger.LogDebug(
                    "ContentPerf capList name={Name} cap={Cap:0.#} listH={ListH:0.#} priorMax={PriorMax:0.#}",
                    target.Name,
                    cap,
                    target.ActualHeight,
                    double.IsInfinity(prior) || double.IsNaN(prior) ? -1 : prior);
            }
        }

        // Turn off the NavigationView's outer scrolling so only the list scrolls.
        private void EnsureOuterScrollOff()
        {
            // Looks for the nearest NavigationView ancestor; if the page is not hosted in one,
            // nothing is changed.
            var shell = VisualTreeHelpers.FindVisualParent<NavigationView>(this);
            if (shell != null)
            {
                NavigationViewScrollFix.Apply(shell, this);
            }
        }

        /// <summary>
        /// Merges any number of requests made before the dispatcher runs into a single snapshot.
        /// The flag is cleared before writing, so a request made during the write queues a new
        /// snapshot.
        /// </summary>
        private void QueuePerfSnapshot(string reason)
        {
            _perfReason = reason;
            if (_perfSnapshotQueued)
            {
                return;
            }

            _perfSnapshotQueued = true;
            // ContextIdle: run after Loaded/layout work without blocking the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _perfSnapshotQueued = false;
                WritePerfSnapshot(_perfReason);
            }), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Looks for the template part PART_ContentHost first, then checks only the list's direct
        /// visual children. WritePerfSnapshot falls back to a deep search when both fail.
        /// </summary>
        private static ScrollViewer? FindListScrollViewer(ListBox list)
        {
            if (list.Template?.FindName("PART_ContentHost", list) is ScrollViewer named)
            {
                return named;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(list); i++)
            {
                if (VisualTreeHelper.GetChild(list, i) is ScrollViewer sv)
                {
                    return sv;
                }
            }

            return null;
        }

        /// <summary>
        /// Re-caps the lists before measuring, so taking a snapshot can itself change MaxHeight.
        /// The realized count is -1 when no wrap panel is found, and an infinite MaxHeight is
        /// logged as -1. Any exception is logged as a warning and not rethrown, because this runs
        /// from a dispatcher callback.
        /// </summary>
        private void WritePerfSnapshot(string reason)
        {
            try
            {
                var list = ContentUnifiedList;
                var wrap = VisualTreeHelpers.FindVisualChild<ContentLibraryWrapPanel>(list);
                var listSv = FindListScrollViewer(list)
                    ?? VisualTreeHelpers.FindVisualChild<ScrollViewer>(list);
                var window = Window.GetWindow(this);

                CapListToViewport();

                var columns = ContentViewModel.ComputeGridColumns(list.ActualWidth);
                _logger.LogDebug(
                    "ContentPerf snapshot reason={Reason} winW={WinW:0.#} winH={WinH:0.#} pageH={PageH:0.#} hostH={HostH:0.#} listW={ListW:0.#} listH={ListH:0.#} maxH={MaxH:0.#} viewportH={ViewportH:0.#} extentH={ExtentH:0.#} offsetY={OffsetY:0.#} canContentScroll={CanScroll} isVirtualizing={IsVirt} scrollUnit={Unit} realized={Realized} presentations={Presentations} columns={Columns} grid={Grid} folder={Folder}",
                    reason,
                    window?.ActualWidth ?? 0,
                    window?.ActualHeight ?? 0,
                    ActualHeight,
                    ContentViewport.ActualHeight,
                    list.ActualWidth,
                    list.ActualHeight,
                    double.IsInfinity(list.MaxHeight) ? -1 : list.MaxHeight,
                    listSv?.ViewportHeight ?? 0,
                    listSv?.ExtentHeight ?? 0,
                    listSv?.VerticalOffset ?? 0,
                    ScrollViewer.GetCanContentScroll(list),
                    VirtualizingPanel.GetIsVirtualizing(list),
                    VirtualizingPanel.GetScrollUnit(list),
                    wrap?.Children.Count ?? -1,
                    ViewModel?.LibraryItems.Count ?? 0,
                    columns,
                    ViewModel?.IsGridView ?? false,
                    ViewModel?.CurrentSpecialFolderId);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "ContentPerf snapshot failed");
            }
        }

        private void OnTeamChanged(object? sender, TeamChangedEventArgs e)
        {
            ViewModel?.HandleRemoteTeamChanged(e);
            // Passes false for both the visible and filled flags after a team switch, until a
            // later customer or sync event applies a fresh state.
            CustomerSearchButtonAccess.Apply(CustomerButton, CustomerIcon, false, false);
        }

        private async void OnPlaylistLibraryChanged(object? sender, EventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            // A library change that arrives while the view model is applying a playlist edit,
            // refreshing, loading or running a background catalog sync is dropped without a
            // reload.
            if (ViewModel.IsApplyingPlaylistEdit || ViewModel.IsRefreshing || ViewModel.IsLoading ||
                ViewModel.IsBackgroundCatalogSyncing)
            {
                return;
            }

            try
            {
                // The handler is async void, so a reload failure is caught and logged here instead
                // of escaping to the dispatcher.
                await ViewModel.ReloadFromDbAsync();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Reload after playlist library change failed");
            }
        }

        private async void OnDataSynced(object? sender, EventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            // The reload is skipped during refresh, load or background sync. The customer toolbar
            // below still refreshes either way, and it catches its own errors.
            if (!(ViewModel.IsRefreshing || ViewModel.IsLoading || ViewModel.IsBackgroundCatalogSyncing))
            {
                try
                {
                    await ViewModel.ReloadFromDbAsync();
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Reload after DataSynced failed");
                }
            }

            await ApplyCustomerSearchToolbarAsync();
        }

        private async void LabelFilter_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel is null)
            {
                return;
            }

            // Labels are reloaded and the options rebuilt before the dialog opens, so the picker
            // lists current labels. The dialog gets a copied list.
            await ViewModel.LabelFilter.ReloadAsync();
            ViewModel.LabelFilter.RebuildOptions();
            var dlg = new ContentLabelPickerDialog(ViewModel.LabelFilter.Options.ToList(), ViewModel.LabelFilter.SelectedOption)
            {
                Owner = Window.GetWindow(this)
            };
            // ShowDialog blocks until the picker closes; only an accepted result changes the
            // filter.
            if (dlg.ShowDialog() == true)
            {
                await ViewModel.SelectLabelFilterAsync(dlg.ChosenName);
            }
        }

        private async void CreateFolder_Click(object sender, RoutedEventArgs e)
        {
            var name = await App.GetService<IAppDialogs>().PromptAsync("New Folder", "Folder name", 100, "Create");
            // A null result means the prompt was cancelled, and no folder is created.
            if (name != null)
            {
                await ViewModel.CreateFolderCommand.ExecuteAsync(name);
            }
        }

        private async void RenameFolder_Click(object sender, RoutedEventArgs e)
        {
            // With no current folder there is nothing to rename, so the prompt is never shown.
            if (ViewModel.CurrentFolder is not { } folder)
            {
                return;
            }

            var name = await App.GetService<IAppDialogs>().PromptAsync("Rename Folder", $"New name for \"{folder.Name}\"", 100, "Rename");
            if (name != null)
            {
                await ViewModel.RenameFolderAsync(folder, name);
            }
        }

        private async void DeleteFolder_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.CurrentFolder is not { } folder)
            {
                return;
            }

            // Deletion runs only when the confirmation returns true.
            if (await App.GetService<IAppDialogs>().ConfirmAsync("Delete Folder", $"Delete \"{folder.Name}\"?", Strings.Common_Delete, true))
            {
                await ViewModel.DeleteFolderAsync(folder);
            }
        }

        private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The three checks are independent, so a single notification can match more than one
            // of them.
            if (e.PropertyName == nameof(ContentViewModel.IsBulkDownloadComplete) &&
                ViewModel.IsBulkDownloadComplete)
            {
                UpdateBulkCompletionUI();
            }

            if (e.PropertyName == nameof(ContentViewModel.IsGridView))
            {
                // Queued at Loaded priority, which runs after pending layout and render work, so
                // the re-cap measures the view that was just switched in.
                Dispatcher.BeginInvoke(CapListToViewport, DispatcherPriority.Loaded);
            }

            if (e.PropertyName is nameof(ContentViewModel.LibraryItems)
                or nameof(ContentViewModel.CurrentSpecialFolderId)
                or nameof(ContentViewModel.IsLoading))
            {
                QueuePerfSnapshot(e.PropertyName ?? "vm");
            }
        }
        
        /// <summary>
        /// WPF can unload and reload a page during navigation. Everything removed here except the
        /// wheel handles is re-attached in OnPageLoaded, and Detach is paired with the Attach call
        /// made there.
        /// </summary>
        private void OnPageUnloaded(object sender, RoutedEventArgs e)
        {
            _gridWheel?.Dispose();
            _listWheel?.Dispose();
            _gridWheel = null;
            _listWheel = null;

            _gridResizeDebounce?.Stop();
            if (_gridResizeDebounce != null)
            {
                _gridResizeDebounce.Tick -= GridResizeDebounce_Tick;
            }

            _gridResizeDebounce = null;
            AppNotificationService.Shared.PropertyChanged -= OnNotificationsChanged;

            if (_dataService != null)
            {
                _dataService.DataSynced -= OnDataSynced;
                _dataService.TeamChanged -= OnTeamChanged;
            }

            if (_playlists != null)
            {
                _playlists.LibraryChanged -= OnPlaylistLibraryChanged;
            }

            if (_crmDataService != null)
            {
                _crmDataService.CurrentCustomersChanged -= OnCurrentCustomersChanged;
                _crmDataService = null;
            }

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                ViewModel.Detach();
            }
        }

        /// <summary>
        /// With 5 successes and 0 failures this shows "Download complete" and "5 presentations
        /// downloaded successfully."; with 1 success the word stays singular. With 3 successes and
        /// 2 failures it shows "3 downloaded, 2 failed" and the retry hint. The brushes come from
        /// resources, with fixed fallback colors.
        /// </summary>
        private void UpdateBulkCompletionUI()
        {
            if (ViewModel is null)
            {
                return;
            }

            var success = ViewModel.BulkDownloadSuccessCount;
            var failed = ViewModel.BulkDownloadFailureCount;

            BulkCompletionText.Text = failed == 0
                ? "Download complete"
                : $"{success} downloaded, {failed} failed";

            BulkCompletionSubText.Text = failed > 0
                ? "Tap \"Retry Failed\" to try again."
                : $"{success} presentation{(success == 1 ? "" : "s")} downloaded successfully.";

            BulkCompletionIcon.Symbol = failed == 0 ? SymbolRegular.CheckmarkCircle24 : SymbolRegular.ErrorCircle24;
            BulkCompletionIcon.Foreground = failed == 0
                ? ResourceBrush.Get("MlSuccessBrush", Brushes.ForestGreen)
                : ResourceBrush.Get("MlErrorBrush", Brushes.DarkRed);
        }

        private async void NotificationBell_Click(object sender, RoutedEventArgs e)
        {
            var owner = Window.GetWindow(this);
            // The dialog is modal. The badge is refreshed after it closes because reading
            // notifications there can change the unread count.
            var dialog = new ContentNotificationListDialog { Owner = owner };
            dialog.ShowDialog();
            RefreshNotificationBadge();

            // An activated notification is handled only after the dialog has closed.
            if (dialog.ActivatedNotification is AppNotificationData notification)
            {
                await HandleNotificationActionAsync(notification);
            }
        }

        private void RefreshNotificationBadge()
        {
            // Zero hides the badge, and any count above 99 shows as "99+", so 150 unread shows
            // "99+".
            var count = AppNotificationService.Shared.UnreadCount;
            NotificationBadge.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
            NotificationBadge.Value = count > 99 ? "99+" : count.ToString();
            BellIcon.Symbol = count > 0 ? SymbolRegular.Alert16 : SymbolRegular.Alert20;
        }

        private async System.Threading.Tasks.Task HandleNotificationActionAsync(AppNotificationData n)
        {
            try
            {
                // Only notifications that resolve to a presentation id do anything. A failure to
                // open or download is shown as an alert with the exception message.
                if (NotificationActivation.TryGetOpenPresentationId(n, out int id))
                {
                    var owner = System.Windows.Window.GetWindow(this);
                    await App.GetService<PresentationOpenService>().OpenOrDownloadAsync(id, owner);
                }
            }
            catch (Exception ex)
            {
                await App.GetService<IAppDialogs>().AlertAsync("Notifications",
                    "Could not open content: " + ex.Message);
            }
        }

        /// <summary>
        /// Layout fixes, toolbar state and subscriptions are set up before the initial data is
        /// awaited, so events raised during loading already reach their handlers.
        /// </summary>
        private async void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            ScreenTracker.SetScreen("content_home");
            EnsureOuterScrollOff();
            CapListToViewport();
            UpdateToolbarVisibility();
            AttachCrmToolbar();

            // Removing before adding keeps a single subscription across repeated Loaded events.
            AppNotificationService.Shared.PropertyChanged -= OnNotificationsChanged;
            AppNotificationService.Shared.PropertyChanged += OnNotificationsChanged;
            RefreshNotificationBadge();

            if (_dataService != null)
            {
                _dataService.DataSynced -= OnDataSynced;
                _dataService.DataSynced += OnDataSynced;
                _dataService.TeamChanged -= OnTeamChanged;
                _dataService.TeamChanged += OnTeamChanged;
            }

            if (_playlists != null)
            {
                _playlists.LibraryChanged -= OnPlaylistLibraryChanged;
                _playlists.LibraryChanged += OnPlaylistLibraryChanged;
            }

            if (ViewModel != null)
            {
                ViewModel.Attach();
                ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                ViewModel.PropertyChanged += OnViewModelPropertyChanged;
            }

            try
            {
                // The snapshot and auto-sync run only after a successful initial load. A failure
                // is shown through SetError, and auto-sync is skipped. The auto-sync task is not
                // awaited.
                await ViewModel.LoadInitialDataCommand.ExecuteAsync(null);
                QueuePerfSnapshot("loaded");
                App.GetService<DataAutoSyncService>().TryAutoSyncAsync();
            }
            catch (Exception ex)
            {
                ViewModel?.SetError($"Failed to load page: {ex.Message}");
            }
        }

        private void OnNotificationsChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AppNotificationService.UnreadCount)
                || e.PropertyName == nameof(AppNotificationService.Notifications))
            {
                // Invoke runs the badge refresh on the page's UI thread and waits for it,
                // whichever thread raised the change.
                Dispatcher.Invoke(RefreshNotificationBadge);
            }
        }

        private void ReportContentError_Click(object sender, RoutedEventArgs e)
        {
            App.GetService<HelpScoutSupportService>().OpenReportProblem(Window.GetWindow(this), "Error loading content");
        }

        private void HaystackButton_Click(object sender, RoutedEventArgs e)
        {
            App.GetService<HaystackOverlayService>().Open(Window.GetWindow(this));
        }

        private void CustomerButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CrmCustomerPickerDialog(null) { Owner = Window.GetWindow(this) };
            dialog.ShowDialog();
        }

        private void ViewModeToggle_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            // Flipping IsGridView also raises the property change that queues a re-cap in
            // OnViewModelPropertyChanged; the icon is updated here directly.
            ViewModel.IsGridView = !ViewModel.IsGridView;
            UpdateViewModeIcon();
        }

        private void UpdateViewModeIcon()
        {
            if (ViewModel == null)
            {
                return;
            }

            // Show list icon in grid mode (to switch to list), grid icon in list mode (to switch to grid)
            ViewModeIcon.Symbol = ViewModel.IsGridView ? SymbolRegular.List24 : SymbolRegular.GridDots24;
        }

        private async void PresentationList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walk up from the click target to resolve the presentation card from the
            // actual source; fall back to the selected item.
            var card = FindPresentationCardFromSource(e.OriginalSource as DependencyObject);

            // The selected item is used only when no card is found under the click and the sender
            // is a Selector.
            if (card == null && sender is Selector sel)
            {
                card = sel.SelectedItem as PresentationCardViewModel;
            }

            if (card == null || ViewModel == null)
            {
                return;
            }

            await ViewModel.OpenPresentationCommand.ExecuteAsync(card);
        }

        /// <summary>
        /// Walks visual parents only and returns the first card DataContext it finds, or null at
        /// the root.
        /// </summary>
        private static PresentationCardViewModel? FindPresentationCardFromSource(DependencyObject? src)
        {
            while (src != null)
            {
                if (src is FrameworkElement fe && fe.DataContext is PresentationCardViewModel card)
                {
                    return card;
                }

                src = VisualTreeHelper.GetParent(src);
            }

            return null;
        }

        private void UpdateToolbarVisibility()
        {
            var settings = App.GetService<ISettingsService>();
            HaystackButton.Visibility = settings.CanUseHaystack ? Visibility.Visible : Visibility.Collapsed;
            UpdateViewModeIcon();
            // The task is discarded; ApplyCustomerSearchToolbarAsync catches and logs its own
            // errors.
            _ = ApplyCustomerSearchToolbarAsync();
        }

        private void AttachCrmToolbar()
        {
            // Resolved on first use and kept until unload. Removing before adding keeps one
            // handler across repeated loads.
            _crmDataService ??= App.GetService<CrmDataService>();
            _crmDataService.CurrentCustomersChanged -= OnCurrentCustomersChanged;
            _crmDataService.CurrentCustomersChanged += OnCurrentCustomersChanged;
        }

        private void OnCurrentCustomersChanged(object? sender, CurrentCustomersChangedEventArgs e)
        {
            // The setting is read on the thread that raised the event; only the button update is
            // posted to the UI thread.
            var visible = App.GetService<ISettingsService>().ShowCustomerButton;
            Dispatcher.BeginInvoke(() => CustomerSearchButtonAccess.Apply(CustomerButton, CustomerIcon, visible, e.HasCurrent));
        }

        private async Task ApplyCustomerSearchToolbarAsync()
        {
            try
            {
                // Uses the cached CRM service if present, otherwise resolves one without storing
                // it. The snapshot is taken first, then applied on the UI thread. A failure is
                // logged only at debug level and leaves the button as it was.
                var (visible, filled) = await (_crmDataService ?? App.GetService<CrmDataService>())
                    .SnapshotCustomerSearchToolbarAsync();
                await Dispatcher.InvokeAsync(() => CustomerSearchButtonAccess.Apply(
                    CustomerButton,
                    CustomerIcon,
                    visible,
                    filled));
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Customer Search toolbar refresh failed");
            }
        }
    }
}
