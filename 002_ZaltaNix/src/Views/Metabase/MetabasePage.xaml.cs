/*
 * Shows Metabase inside a WebView2 control by switching between three panels: loading, error and
 * the web view. Each load resets to the loading panel, checks the account flag and the stored API
 * token, asks the API for an auth URL and navigates the web view to it. Every failed check, bad
 * URL or thrown exception ends in ShowError with a message. The web view becomes visible only when
 * NavigationCompleted reports success. Retry reruns the whole sequence, and a flag keeps the
 * completion handler from being subscribed more than once.
 */
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Helpers;
using Microsoft.Web.WebView2.Core;

namespace ZaltaNix.Views.Metabase;

public partial class MetabasePage : Page
{
    /// <summary>
    /// Without this flag, each retry would add another NavigationCompleted subscription and the
    /// handler would run several times per navigation.
    /// </summary>
    private bool _navigationHandlerAttached;

    public MetabasePage()
    {
        InitializeComponent();
        Loaded += async (_, _) =>
        {
            ScreenTracker.SetScreen("metabase");
            await LoadMetabaseAsync();
        };
    }

    private async Task LoadMetabaseAsync()
    {
        // The web view stays hidden until OnNavigationCompleted sees success, so a failed or
        // half-loaded page is not shown.
        LoadingPanel.Visibility = Visibility.Visible;
        ErrorPanel.Visibility = Visibility.Collapsed;
        MetabaseWebView.Visibility = Visibility.Collapsed;

        try
        {
            var settings = App.GetService<ISettingsService>();

            if (!settings.CanUseMetabase)
            {
                ShowError("Metabase is not available for your account.");
                return;
            }

            if (string.IsNullOrWhiteSpace(settings.ApiToken))
            {
                ShowError("Authentication required. Please sign in again.");
                return;
            }

            var api = App.GetService<IZaltaNixApi>();
            var auth = await api.GetMetabaseAuthAsync(settings.ApiToken);

            // A null response, a blank URL or a URL that does not parse as absolute after trimming
            // all count as failure; otherwise metabaseUri holds the parsed address.
            if (string.IsNullOrWhiteSpace(auth?.Url) ||
                !Uri.TryCreate(auth.Url.Trim(), UriKind.Absolute, out var metabaseUri))
            {
                ShowError("Metabase could not be opened. Please try again later.");
                return;
            }

            // CoreWebView2 is null until this initialization completes, so the handler attach and
            // Navigate must come after it.
            await MetabaseWebView.EnsureCoreWebView2Async();

            if (!_navigationHandlerAttached && MetabaseWebView.CoreWebView2 != null)
            {
                MetabaseWebView.CoreWebView2.NavigationCompleted += OnNavigationCompleted;
                _navigationHandlerAttached = true;
            }

            // Navigate returns before the page loads; the loading panel stays up until
            // OnNavigationCompleted hides it.
            MetabaseWebView.CoreWebView2.Navigate(metabaseUri.AbsoluteUri);
        }
        catch (Exception)
        {
            ShowError("Metabase could not be opened. Please try again later.");
        }
    }

    private void ShowError(string message)
    {
        LoadingPanel.Visibility = Visibility.Collapsed;
        MetabaseWebView.Visibility = Visibility.Collapsed;
        ErrorText.Text = message;
        ErrorPanel.Visibility = Visibility.Visible;
    }

    private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs args)
    {
        LoadingPanel.Visibility = Visibility.Collapsed;

        if (args.IsSuccess)
        {
            MetabaseWebView.Visibility = Visibility.Visible;
        }
        else
        {
            ShowError("Metabase could not be opened. Please try again later.");
        }
    }

    private async void RetryButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadMetabaseAsync();
    }
}
