/*
 * Hosts the main navigation shell: it routes sidebar clicks, deep links and footer requests to
 * pages or content folders, and keeps the offline, network-quality, sync and team-switch
 * indicators in step with service events. The constructor subscribes to service events and
 * marshals each UI update onto the dispatcher. OnShellLoaded opens ContentPage, applies the
 * current connectivity and team-switch state, wires the menu items, and queues the taskbar-pin
 * offer, the update check and deep-link draining at idle priority. Folder requests act directly on
 * a visible ContentPage's view model; otherwise they are recorded through ContentNavigation and a
 * new ContentPage is opened. _lastShellPage holds the page last reported by the content presenter,
 * so per-page footer and layout work runs once per change.
 */
namespace ZaltaNix.Views;

using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;

using ZaltaNix.Contracts;
using ZaltaNix.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Localization;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using ZaltaNix.Views.Campaigns;
using ZaltaNix.Views.Congresses;
using ZaltaNix.Views.Contacts;
using ZaltaNix.Views.ContactScanner;
using ZaltaNix.Views.Content;
using ZaltaNix.Views.Dashboard;
using ZaltaNix.Views.Email;
using ZaltaNix.Views.EmailLists;
using ZaltaNix.Views.Messaging;
using ZaltaNix.Views.Metabase;
using ZaltaNix.Views.SentEmails;
using ZaltaNix.Views.Search;
using ZaltaNix.Views.Settings;

using System.Collections.Frozen;

using Microsoft.Extensions.Logging;

using Wpf.Ui;
using Wpf.Ui.Controls;

public partial class MainShell : Page
{
	/// <summary>
	/// Maps a sidebar item's Tag string to the page type HandleNavigationAsync opens. Lookups are
	/// ordinal and case-sensitive, so a tag of "search" finds no entry and the click does nothing.
	/// </summary>
	private static readonly FrozenDictionary<string, Type> DestinationPages =
		new Dictionary<string, Type>(StringComparer.Ordinal)
		{
			["Search"] = typeof(SearchPage),
			["Email"] = typeof(SendEmailComposePage),
			["EmailLists"] = typeof(EmailListsPage),
			["Campaigns"] = typeof(CampaignsListPage),
			["SentEmails"] = typeof(SentEmailsPage),
			["Congresses"] = typeof(CongressesPage),
			["Contacts"] = typeof(ContactsPage),
			["ContactScanner"] = typeof(ContactScannerListPage),
			["Messaging"] = typeof(MessagingPage),
			["Dashboard"] = typeof(DashboardPage),
			["Metabase"] = typeof(MetabasePage),
			["Settings"] = typeof(SettingsPage),
		}.ToFrozenDictionary(StringComparer.Ordinal);
	private readonly IConnectivityService _connectivity;
	private readonly PresentationDataService _dataService;
	private readonly TeamSwitchService _teamSwitch;
	private readonly NetworkQualityService _networkQuality;
	private readonly ISnackbarService _snackbar;
	private readonly IShellPageFactory _pages;
	private readonly IAppUpdateCoordinator _appUpdates;
	private readonly IContentDialogService _contentDialogs;
	private readonly ISettingsService _settings;
	private readonly PendingDeepLinkService _pendingDeepLinks;
	private readonly PresentationOpenService _open;
	private readonly PlaylistSyncService _playlists;
	/// <summary>
	/// These loggers use fixed category strings rather than this class's name, so the taskbar-pin,
	/// update and deep-link messages written here carry those categories.
	/// </summary>
	private readonly ILogger _taskbarPinLog;
	private readonly ILogger _appUpdateLog;
	private readonly ILogger _deepLinkLog;
	/// <summary>
	/// Compared by reference in ApplyShellPageChanged, so a repeated Navigated notification for the
	/// same page instance is ignored.
	/// </summary>
	private object? _lastShellPage;

	public MainShell(
		IConnectivityService connectivity,
		PresentationDataService dataService,
		TeamSwitchService teamSwitch,
		NetworkQualityService networkQuality,
		ISnackbarService snackbar,
		IShellPageFactory pages,
		IAppUpdateCoordinator appUpdates,
		IContentDialogService contentDialogs,
		ISettingsService settings,
		PendingDeepLinkService pendingDeepLinks,
		PresentationOpenService open,
		PlaylistSyncService playlists,
		ILoggerFactory loggerFactory)
	{
		_connectivity = connectivity;
		_dataService = dataService;
		_teamSwitch = teamSwitch;
		_networkQuality = networkQuality;
		_snackbar = snackbar;
		_pages = pages;
		_appUpdates = appUpdates;
		_contentDialogs = contentDialogs;
		_settings = settings;
		_pendingDeepLinks = pendingDeepLinks;
		_open = open;
		_playlists = playlists;
		_taskbarPinLog = loggerFactory.CreateLogger("ZaltaNix.Helpers.TaskbarPin");
		_appUpdateLog = loggerFactory.CreateLogger("ZaltaNix.Services.AppUpdateCoordinator");
		_deepLinkLog = loggerFactory.CreateLogger("ZaltaNix.Services.PendingDeepLinkService");
		// Must run before the subscriptions below, because ProfileFooter and the bars are named
		// XAML elements that exist only after InitializeComponent.
		this.InitializeComponent();
		this.ProfileFooter.SettingsRequested += this.ProfileFooter_SettingsRequested;
		this.ProfileFooter.EditProfileRequested += this.ProfileFooter_EditProfileRequested;
		this.ProfileFooter.SwitchTeamsRequested += this.ProfileFooter_SwitchTeamsRequested;
		// BeginInvoke queues the update on the page's dispatcher, so the bar is touched on the UI
		// thread whichever thread raises the event.
		this._connectivity.ConnectivityChanged += (_, isConnected) => this.Dispatcher.BeginInvoke(new Action(() =>
		{
			this.ApplyOfflineBar(isConnected);
		}));
		this._dataService.DataSynced += (_, _) => this.Dispatcher.BeginInvoke(new Action(() =>
		{
			this.SyncBar.IsOpen = false;
			this.UpdateSidebarVisibility();
			this.ProfileFooter.RefreshAsync();
			// When ContentPage is the visible page, the switch is not completed here. Otherwise
			// completion starts and its task is discarded.
			if (this._teamSwitch.IsSwitching &&
				ShellNavigation.GetVisiblePage(this.NavView) is not ContentPage)
			{
				_ = this._teamSwitch.CompleteSwitchAsync();
			}
		}));
		// A Func<bool> is used because the lambda body is an assignment expression that yields the
		// bool assigned.
		this._dataService.SyncStarted += (_, _) => this.Dispatcher.BeginInvoke(new Func<bool>(() => this.SyncBar.IsOpen = true));
		// BeginSwitch runs directly on the raising thread; the overlay itself is redrawn through
		// the StateChanged handler below, which is marshalled.
		this._dataService.TeamChanged += (_, e) => { this._teamSwitch.BeginSwitch(e.NewTeamName); };
		this._teamSwitch.StateChanged += (_, _) =>
			this.Dispatcher.BeginInvoke(new Action(this.ApplyTeamSwitchOverlay));
		this._networkQuality.QualityChanged += (_, degraded) =>
			this.Dispatcher.BeginInvoke(new Func<bool>(() => this.NetworkQualityBar.IsOpen = degraded && !this.OfflineBar.IsOpen));
		this._snackbar.SetSnackbarPresenter(this.RootSnackbarPresenter);
		this.Loaded += this.OnShellLoaded;
	}

	private void OnShellLoaded(object sender, RoutedEventArgs e)
	{
		this.HookContentPresenterNavigation();
		// The content presenter can be absent before NavView has loaded. In that case hooking is
		// retried once from OnNavViewLoaded.
		if (ShellNavigation.GetContentPresenter(this.NavView) is null)
		{
			this.NavView.Loaded += this.OnNavViewLoaded;
		}

		// Every Loaded opens a fresh ContentPage as the starting page.
		ShellNavigation.NavigateTo(this.NavView, this._pages.Create<ContentPage>());
		this.ApplyOfflineBarStrings();
		// Connectivity is reconciled with the OS before IsConnected is read, so the bar reflects
		// the current state rather than the last event.
		this._connectivity.ReconcileFromOs();
		this.ApplyOfflineBar(this._connectivity.IsConnected);
		this.ApplyTeamSwitchOverlay();
		this.NetworkQualityBar.IsOpen = this._networkQuality.IsDegraded && !this.OfflineBar.IsOpen;
		// Registers the presenter again on each load, after the registration made in the
		// constructor.
		this._snackbar.SetSnackbarPresenter(this.RootSnackbarPresenter);
		this.UpdateSidebarVisibility();
		// Top-level and footer items are wired separately; WireNavigationItems recurses into
		// nested items.
		this.WireNavigationItems(this.NavView.MenuItems);
		this.WireNavigationItems(this.NavView.FooterMenuItems);

		var window = Window.GetWindow(this);
		if (window is not null)
		{
			// Removing before adding keeps exactly one Activated handler if Loaded fires more than
			// once.
			window.Activated -= this.OnHostWindowActivated;
			window.Activated += this.OnHostWindowActivated;
		}

		// ApplicationIdle defers these until queued rendering and input work is done. The returned
		// tasks are discarded, so each method handles its own failures.
		this.Dispatcher.BeginInvoke(new Action(() =>
		{
			this.RunPostPaintShellOffersAsync();
		}), DispatcherPriority.ApplicationIdle);

		this.Dispatcher.BeginInvoke(new Action(() =>
		{
			this.DrainPendingDeepLinksAsync();
		}), DispatcherPriority.ApplicationIdle);
	}

	/// <summary>
	/// Does nothing unless the host window is a MainWindow currently showing the shell.
	/// TryBeginExecute claims a pending link, and CompleteExecute runs in finally with false when
	/// resolving or dispatching threw or the action was unknown. A pending compose prefill is then
	/// drained on its own, whether or not a link was pending.
	/// </summary>
	internal async Task DrainPendingDeepLinksAsync()
	{
		var main = Window.GetWindow(this) as MainWindow;
		if (main is null || !main.ShowsShell)
		{
			return;
		}

		if (this._pendingDeepLinks.TryBeginExecute(out var pending))
		{
			var executed = false;
			try
			{
				await this._pendingDeepLinks.ResolvePendingCrmAsync(pending).ConfigureAwait(true);
				executed = await this.DispatchPendingActionAsync(pending, main).ConfigureAwait(true);
			}
			catch (Exception ex)
			{
				this._deepLinkLog.LogWarning(ex, "Deep-link execute failed for {Action}", pending.Action);
			}
			finally
			{
				this._pendingDeepLinks.CompleteExecute(executed);
			}
		}

		// The prefill check sits outside the earlier try, and only OpenFromPage failures are
		// caught and logged at debug level.
		if (!EmailComposeNavigation.HasPendingPrefill)
		{
			return;
		}

		try
		{
			EmailComposeNavigation.OpenFromPage(
				main,
				EmailComposeNavigation.TakePendingPrefill());
		}
		catch (Exception ex)
		{
			this._deepLinkLog.LogDebug(ex, "Pending compose drain failed");
		}
	}

	private async Task<bool> DispatchPendingActionAsync(
		XCallbackDeepLink.ParseResult pending,
		MainWindow main)
	{
		// The when guards route open-presentation without a PresentationId and open-folder without
		// a FolderId to default, which reports the link as not executed. compose-email reports
		// success without acting here; the prefill drain in DrainPendingDeepLinksAsync handles any
		// pending compose.
		switch (pending.Action)
		{
			case "open-presentation" when pending.PresentationId is { } presentationId:
				await this._open.OpenFromDeepLinkAsync(presentationId, main).ConfigureAwait(true);
				return true;
			case "open-main":
				await this.ApplyContentDeepLinkAsync(
						specialFolderId: -1,
						folderId: null,
						labelId: pending.LabelId)
					.ConfigureAwait(true);
				return true;
			case "open-folder" when pending.FolderId is { } folderId:
				await this.ApplyContentDeepLinkAsync(
						specialFolderId: null,
						folderId: folderId,
						labelId: pending.LabelId)
					.ConfigureAwait(true);
				return true;
			case "compose-email":
				return true;
			default:
				return false;
		}
	}

	internal async Task ApplyContentDeepLinkAsync(int? specialFolderId, int? folderId, int? labelId = null)
	{
		// The navigation tag favours folder over label over main. For example, folderId 12 with
		// labelId 3 gives "from=XCallbackOpenFolder&folderId=12".
		var tag = folderId is { } fid
			? $"from=XCallbackOpenFolder&folderId={fid}"
			: labelId is { } lid
				? $"from=XCallbackLabel&labelId={lid}"
				: "from=XCallbackOpenMain";

		// With ContentPage already visible, the view model is driven in place: the label filter
		// first, then either the folder or a special folder.
		if (ShellNavigation.GetVisiblePage(this.NavView) is ContentPage page &&
			page.ViewModel is { } vm)
		{
			NavigationLog.To(nameof(ContentPage), tag);
			if (labelId is { } labelFilterId)
			{
				await vm.ApplyLabelFilterFromDeepLinkAsync(labelFilterId);
			}

			if (folderId is { } idToOpen)
			{
				// If the folder id cannot be opened, Home is loaded instead of leaving the
				// previous folder.
				if (!await vm.NavigateToFolderByIdAsync(idToOpen))
				{
					await vm.LoadSpecialFolderCommand.ExecuteAsync(ContentSpecialFolders.Home);
				}

				return;
			}

			// An explicit specialFolderId wins. Otherwise -6 is used when a label is given and -1
			// when not. open-main always passes -1, so -1 is loaded even with a label, while a
			// null specialFolderId with labelId 5 loads -6.
			await vm.LoadSpecialFolderCommand.ExecuteAsync(
				labelId is { }
					? specialFolderId ?? -6
					: specialFolderId ?? -1);
			return;
		}

		// With no usable ContentPage, the label and folder are recorded in ContentNavigation
		// before the new ContentPage is created and navigated to.
		if (labelId is { } pendingLabel)
		{
			ContentNavigation.SetPendingLabel(pendingLabel);
		}

		if (folderId is { } navFolderId)
		{
			ContentNavigation.SetPendingFolder(navFolderId);
			ShellNavigation.NavigateTo(
				this.NavView,
				this._pages.Create<ContentPage>(),
				tag);
			return;
		}

		await this.NavigateToSpecialFolderAsync(
			labelId is { }
				? specialFolderId ?? -6
				: specialFolderId ?? -1,
			tag);
	}

	/// <summary>
	/// Runs sequentially, so the update check starts only after the pin offer has finished or been
	/// skipped.
	/// </summary>
	private async Task RunPostPaintShellOffersAsync()
	{
		await this.TryOfferTaskbarPinAsync();
		await this.TryAutoUpdateCheckAsync();
	}

	private async Task TryAutoUpdateCheckAsync()
	{
		try
		{
			await this._appUpdates.RunAutoCheckAsync(Window.GetWindow(this)).ConfigureAwait(true);
		}
		catch (Exception ex)
		{
			this._appUpdateLog.LogWarning(ex, "Auto update check failed");
		}
	}

	/// <summary>
	/// Each activation reconciles connectivity with the OS and starts a pending playlist sync
	/// without awaiting it.
	/// </summary>
	private void OnHostWindowActivated(object? sender, EventArgs e)
	{
		this._connectivity.ReconcileFromOs();
		this.ApplyOfflineBar(this._connectivity.IsConnected);
		_ = this._playlists.SyncIfPendingAsync();
	}

	private async Task TryOfferTaskbarPinAsync()
	{
		var log = this._taskbarPinLog;
		try
		{
			log.LogInformation("Taskbar pin: shell offer starting");
			if (!await TaskbarPin.ShouldOfferPinPromptAsync(this._settings, log).ConfigureAwait(true))
			{
				return;
			}

			// If no dialog host is registered yet, it waits for one dispatcher pass at Loaded
			// priority, checks once more, and skips the offer when the host is still missing.
			if (this._contentDialogs.GetDialogHostEx() is null)
			{
				await this.Dispatcher.InvokeAsync(() => { }, DispatcherPriority.Loaded);
				if (this._contentDialogs.GetDialogHostEx() is null)
				{
					log.LogWarning("Taskbar pin: ContentDialog host not set — skip offer");
					return;
				}
			}

			var dialog = new ContentDialog
			{
				Title = "Pin ZaltaNix?",
				Content = "Keep ZaltaNix one click away on the taskbar.",
				PrimaryButtonText = "Pin to taskbar",
				CloseButtonText = "Not now",
				IsSecondaryButtonEnabled = false,
				DefaultButton = ContentDialogButton.Primary,
				PrimaryButtonIcon = new SymbolIcon { Symbol = SymbolRegular.Pin24, Filled = true },
				DataContext = ContentDialogBindStub.Instance,
			};

			// Gives the dialog a stable automation id and name so UI automation can locate it.
			AutomationProperties.SetAutomationId(dialog, "TaskbarPinContentDialog");
			AutomationProperties.SetName(dialog, "Pin to taskbar prompt");

			log.LogInformation("Taskbar pin: ContentDialog shown");
			// Only the primary button requests the pin. Close, or any other result, records the
			// prompt as dismissed through DismissPrompt.
			if (await this._contentDialogs.ShowAsync(dialog, CancellationToken.None).ConfigureAwait(true) == ContentDialogResult.Primary)
			{
				await TaskbarPin.RequestPinAsync(this._settings, log).ConfigureAwait(true);
			}
			else
			{
				TaskbarPin.DismissPrompt(this._settings);
			}
		}
		catch (Exception ex)
		{
			log.LogWarning(ex, "Taskbar pin: shell offer failed");
		}
	}

	private void ApplyOfflineBar(bool isConnected)
	{
		// Closing the offline bar does not reopen the quality bar; that waits for the next
		// QualityChanged event.
		this.OfflineBar.IsOpen = !isConnected;
		if (this.OfflineBar.IsOpen)
		{
			this.NetworkQualityBar.IsOpen = false;
		}
	}

	private void ApplyOfflineBarStrings()
	{
		this.OfflineBar.Title = Strings.Network_Offline_Title;
		this.OfflineBar.Message = Strings.Network_Offline_Message;
	}

	private void ApplyTeamSwitchOverlay()
	{
		// An error takes precedence over an active switch. The error state shows the Done button,
		// which calls Dismiss; with neither state set, the overlay is collapsed.
		if (this._teamSwitch.HasError)
		{
			this.TeamSwitchOverlay.Visibility = Visibility.Visible;
			this.TeamSwitchSpinner.Visibility = Visibility.Collapsed;
			this.TeamSwitchErrorIcon.Visibility = Visibility.Visible;
			this.TeamSwitchTitle.Text = Strings.Shell_TeamSwitch_Failed;
			this.TeamSwitchSubtitle.Text =
				this._teamSwitch.ErrorMessage ?? Strings.Shell_TeamSwitch_FailedMessage;
			this.TeamSwitchDoneButton.Visibility = Visibility.Visible;
			return;
		}

		if (this._teamSwitch.IsSwitching)
		{
			this.TeamSwitchOverlay.Visibility = Visibility.Visible;
			this.TeamSwitchSpinner.Visibility = Visibility.Visible;
			this.TeamSwitchErrorIcon.Visibility = Visibility.Collapsed;
			this.TeamSwitchTitle.Text = Strings.Shell_TeamSwitch_Title;
			this.TeamSwitchSubtitle.Text =
				Strings.Format("Shell_TeamSwitch_Loading", this._teamSwitch.TargetTeamName);
			this.TeamSwitchDoneButton.Visibility = Visibility.Collapsed;
			return;
		}

		this.TeamSwitchOverlay.Visibility = Visibility.Collapsed;
	}

	private void TeamSwitchDone_Click(object sender, RoutedEventArgs e) => this._teamSwitch.Dismiss();

	/// <summary>
	/// Recurses into each item's MenuItems, so nested entries get the same Click handler. Detaching
	/// before attaching keeps repeated calls from stacking handlers.
	/// </summary>
	private void WireNavigationItems(System.Collections.IEnumerable items)
	{
		foreach (var item in items)
		{
			if (item is NavigationViewItem nav)
			{
				nav.Click -= this.NavigationItem_Click;
				nav.Click += this.NavigationItem_Click;
				if (nav.MenuItems.Count > 0)
				{
					this.WireNavigationItems(nav.MenuItems);
				}
			}
		}
	}

	/// <summary>
	/// async void is needed to match the Click event signature.
	/// </summary>
	private async void NavigationItem_Click(object sender, RoutedEventArgs e)
	{
		if (sender is NavigationViewItem item)
		{
			await this.HandleNavigationAsync(item);
		}
	}

	public void UpdateSidebarVisibility()
	{
		// The three email-related entries share the CanSendEmail check. Tags missing from this
		// map, such as Search, Contacts, Dashboard and Settings, keep their current visibility.
		// Empty section headers are then collapsed.
		var visibility = new Dictionary<string, bool>(StringComparer.Ordinal)
		{
			["Email"] = ShellNavigationAccess.CanSendEmail(this._settings),
			["EmailLists"] = ShellNavigationAccess.CanSendEmail(this._settings),
			["Campaigns"] = this._settings.CanUseCampaigns,
			["SentEmails"] = ShellNavigationAccess.CanSendEmail(this._settings),
			["Metabase"] = this._settings.CanUseMetabase,
			["Congresses"] = this._settings.CanAttendEvents,
			["Messaging"] = this._settings.CanSendSms,
			["ContactScanner"] = this._settings.CanUseContactScanner,
		};

		foreach (var item in this.NavView.MenuItems.Cast<object>()
										  .Concat(this.NavView.FooterMenuItems.Cast<object>()))
		{
			if (item is NavigationViewItem nav &&
				nav.Tag?.ToString() is { } tag &&
				visibility.TryGetValue(tag, out var show))
			{
				nav.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		NavigationViewSectionHeaders.CollapseEmptySections(this.NavView.MenuItems);
	}

	private void ProfileFooter_SettingsRequested(object? sender, EventArgs e)
	{
		// Returns early so clicking Settings while it is shown does not create a second
		// SettingsPage.
		if (ShellNavigation.GetVisiblePage(this.NavView) is SettingsPage)
		{
			return;
		}

		ShellNavigation.NavigateTo(
			this.NavView,
			this._pages.Create<SettingsPage>());
	}

	private void ProfileFooter_EditProfileRequested(object? sender, EventArgs e)
	{
		var dialog = new EditProfileDialog { Owner = Window.GetWindow(this) };
		// The footer is refreshed and success is shown only when the modal dialog returns true.
		if (dialog.ShowDialog() == true)
		{
			App.GetService<ITransientSuccessFeedback>().ShowSuccess(Strings.EditProfile_Updated);
			this.ProfileFooter.RefreshAsync();
		}
	}

	private async void ProfileFooter_SwitchTeamsRequested(object? sender, EventArgs e)
	{
		var settingsVm = App.GetService<SettingsViewModel>();
		// Teams are loaded before the switch UI runs. The callback opens ContentPage tagged
		// "from=TeamSwitch".
		await settingsVm.EnsureTeamsLoadedAsync();
		await TeamSwitchUi.RunAsync(
			settingsVm,
			this._teamSwitch,
			Window.GetWindow(this),
			() => ShellNavigation.NavigateTo(
				this.NavView,
				this._pages.Create<ContentPage>(),
				"from=TeamSwitch"));
	}

	private async Task HandleNavigationAsync(NavigationViewItem item)
	{
		var tag = item.Tag?.ToString() ?? "";
		if (string.IsNullOrEmpty(tag))
		{
			return;
		}

		// A tag such as "SpecialFolder_-3" parses to -3, since int.TryParse accepts a leading
		// sign. "SpecialFolder_x" fails to parse and falls through to the page lookup, which finds
		// nothing.
		if (tag.StartsWith("SpecialFolder_", StringComparison.Ordinal) &&
			int.TryParse(tag.AsSpan("SpecialFolder_".Length), out var specialId))
		{
			await this.NavigateToSpecialFolderAsync(specialId, tag);
			return;
		}

		if (!DestinationPages.TryGetValue(tag, out var pageType))
		{
			return;
		}

		// A new page is created only when the visible page is of a different type, so re-clicking
		// the current entry keeps its state.
		if (ShellNavigation.GetVisiblePage(this.NavView)?.GetType() != pageType)
		{
			ShellNavigation.NavigateTo(this.NavView, this._pages.Create(pageType));
		}
	}

	private async Task NavigateToSpecialFolderAsync(int specialId, string tag)
	{
		// Mirrors ApplyContentDeepLinkAsync. A visible ContentPage loads the folder in place;
		// otherwise the id is recorded as pending and a new ContentPage is opened.
		if (ShellNavigation.GetVisiblePage(this.NavView) is ContentPage page &&
			page.ViewModel is { } vm)
		{
			NavigationLog.To(nameof(ContentPage), tag);
			await vm.LoadSpecialFolderCommand.ExecuteAsync(specialId);
			return;
		}

		ContentNavigation.SetPendingSpecialFolder(specialId);
		ShellNavigation.NavigateTo(this.NavView, this._pages.Create<ContentPage>(), tag);
	}

	private void OnNavViewLoaded(object? sender, RoutedEventArgs e)
	{
		// Unsubscribes first so this one-shot handler runs once.
		this.NavView.Loaded -= this.OnNavViewLoaded;
		this.HookContentPresenterNavigation();
	}

	/// <summary>
	/// NavigationViewContentPresenter exposes the Navigated event.
	/// </summary>
	private void HookContentPresenterNavigation()
	{
		// Called from both OnShellLoaded and OnNavViewLoaded, and returns quietly while the
		// presenter does not exist yet.
		var content = ShellNavigation.GetContentPresenter(this.NavView);
		if (content is null)
		{
			return;
		}

		content.Navigated -= this.OnContentPresenterNavigated;
		content.Navigated += this.OnContentPresenterNavigated;
	}

	private void OnContentPresenterNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
	{
		this.ApplyShellPageChanged(e.Content);
	}

	private void ApplyShellPageChanged(object? page)
	{
		// Reference equality, so navigating to a new instance of the same page type still counts
		// as a change.
		if (this._lastShellPage == page)
		{
			return;
		}

		var previous = this._lastShellPage;
		this._lastShellPage = page;
		// The footer's account state is active only while SettingsPage is shown, and leaving
		// Settings refreshes the footer.
		this.ProfileFooter.IsAccountActive = page is SettingsPage;
		if (previous is SettingsPage)
		{
			this.ProfileFooter.RefreshAsync();
		}

		NavigationViewScrollFix.Apply(this.NavView, page);
		if (page is Page fillablePage)
		{
			PageLayerFill.Apply(fillablePage);
		}

		if (page is not null)
		{
			NavigationLog.ToFromShell(page.GetType());
		}

		// Runs on every page change, including a null page.
		App.GetService<HaystackOverlayService>().TryRestoreAfterCompose(page);
	}
}
