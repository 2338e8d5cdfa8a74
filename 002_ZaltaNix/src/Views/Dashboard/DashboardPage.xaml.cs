/*
 * Shows the user's dashboard web page in a WebView2 and switches between loading, error and
 * browser panels. Each load, on page load or from Retry, resets the panels to the loading state.
 * It then builds a token-authenticated URL for the dashboard path, makes sure the browser core
 * exists and navigates to the URL. The completion handler hides the spinner and shows either the
 * browser or the error panel, depending on IsSuccess.
 */
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;

namespace ZaltaNix.Views.Dashboard;

public partial class DashboardPage : Page
{
    /// <summary>
    /// Guards against attaching the completion handler again on a later load or retry, which would
    /// run it twice per navigation.
    /// </summary>
    private bool _navigationHandlerAttached;

    public DashboardPage()
    {
        InitializeComponent();
        Loaded += async (_, _) =>
        {
            ScreenTracker.SetScreen("dashboard");
            await LoadDashboardAsync();
        };
    }

    private async Task LoadDashboardAsync()
    {
        LoadingPanel.Visibility = Visibility.Visible;
        ErrorPanel.Visibility = Visibility.Collapsed;
        DashboardWebView.Visibility = Visibility.Collapsed;

        try
        {
            var settings = App.GetService<ISettingsService>();
            var url = TokenAuthUrl.Build(settings, "/v2/mobile/user/dashboard");

            await DashboardWebView.EnsureCoreWebView2Async();
            // A missing core is turned into an exception, so the catch below shows the error
            // panel.
            var core = DashboardWebView.CoreWebView2
                       ?? throw new InvalidOperationException("WebView2 core failed to initialize.");

            if (!_navigationHandlerAttached)
            {
                core.NavigationCompleted += OnNavigationCompleted;
                _navigationHandlerAttached = true;
            }

            core.Navigate(url);
        }
        catch (Exception)
        {
            // Covers failures before navigation begins; failed navigations are handled in
            // OnNavigationCompleted instead.
            LoadingPanel.Visibility = Visibility.Collapsed;
            ErrorPanel.Visibility = Visibility.Visible;
        }
    }

    private void OnNavigationCompleted(object? sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs args)
    {
        LoadingPanel.Visibility = Visibility.Collapsed;

        if (args.IsSuccess)
        {
            DashboardWebView.Visibility = Visibility.Visible;
        }
        else
        {
            ErrorPanel.Visibility = Visibility.Visible;
        }
    }

    private async void RetryButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadDashboardAsync();
    }
}
