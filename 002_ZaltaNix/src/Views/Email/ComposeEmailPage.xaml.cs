/*
 * Hosts a WebView2 compose screen: on load it builds a token URL from settings and the pending
 * compose path, navigates there, and switches between loading, error and web panels.
 * Navigation-completed, history and source events all lead to one check that, once the page source
 * is a campaign-sent URL, moves the shell to SendEmailComposePage. Two flags keep the handlers
 * attached only once and stop that hand-off from firing twice in one load.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using ZaltaNix.Contracts;
using ZaltaNix.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Email;

public partial class ComposeEmailPage : Page
{
    private bool _navigationHandlerAttached;
    /// <summary>
    /// Cleared on every load so a retry can hand off again.
    /// </summary>
    private bool _webHandoffTeardownDone;

    public ComposeEmailPage()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        ScreenTracker.SetScreen("email");
        await LoadComposeAsync();
    }

    private async Task LoadComposeAsync()
    {
        LoadingPanel.Visibility = Visibility.Visible;
        ErrorPanel.Visibility = Visibility.Collapsed;
        ComposeWebView.Visibility = Visibility.Collapsed;
        _webHandoffTeardownDone = false;

        try
        {
            var settings = App.GetService<ISettingsService>();
            var path = EmailComposeNavigation.TakePendingPath();
            var url = TokenAuthUrl.Build(settings, path);
            // The core must exist before handlers attach, since EnsureNavigationHandler returns
            // early while CoreWebView2 is null.
            await ComposeWebView.EnsureCoreWebView2Async();
            EnsureNavigationHandler();
            ComposeWebView.CoreWebView2!.Navigate(url);
        }
        catch
        {
            LoadingPanel.Visibility = Visibility.Collapsed;
            ErrorPanel.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Retries reuse the same core, so the flag stops duplicate subscriptions.
    /// </summary>
    private void EnsureNavigationHandler()
    {
        if (_navigationHandlerAttached || ComposeWebView.CoreWebView2 == null) return;
        ComposeWebView.CoreWebView2.NavigationCompleted += OnNavigationCompleted;
        ComposeWebView.CoreWebView2.HistoryChanged += OnHistoryChanged;
        ComposeWebView.CoreWebView2.SourceChanged += OnSourceChanged;
        _navigationHandlerAttached = true;
    }

    private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs args)
    {
        LoadingPanel.Visibility = Visibility.Collapsed;
        if (args.IsSuccess)
            ComposeWebView.Visibility = Visibility.Visible;
        else
            ErrorPanel.Visibility = Visibility.Visible;

        // Checked here and on history or source changes so the sent URL is caught whichever event
        // comes first.
        TryTeardownAfterWebSend();
    }

    private void OnHistoryChanged(object? sender, object e) => TryTeardownAfterWebSend();

    private void OnSourceChanged(object? sender, CoreWebView2SourceChangedEventArgs e) =>
        TryTeardownAfterWebSend();

    private void TryTeardownAfterWebSend()
    {
        if (_webHandoffTeardownDone || ComposeWebView.CoreWebView2 == null) return;
        if (!SendEmailWebHandoffUrl.IsCampaignSentUrl(ComposeWebView.CoreWebView2.Source))
            return;

        // Set before dispatching so later events from the same navigation queue no second page
        // change.
        _webHandoffTeardownDone = true;
        // BeginInvoke defers the page switch until the current WebView event handler returns.
        Dispatcher.BeginInvoke(() =>
            ShellNavigation.NavigateTo(this, new SendEmailComposePage(), "from=WebHandoffSent"));
    }

    private async void RetryButton_Click(object sender, RoutedEventArgs e) => await LoadComposeAsync();
}
