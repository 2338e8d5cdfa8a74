/*
 * Hosts a WebView2 browser in a dialog that loads the CRM connection URL it is given and watches
 * where the browser navigates. When the window has loaded, the browser core is started, both
 * navigation handlers are attached and the page is requested. If any step fails, an error box
 * appears and the dialog closes with a false result. When a navigation targets the app's callback
 * scheme, the dialog cancels it, sets Connected and closes with a true result.
 */
using System.Windows;
using Wpf.Ui.Controls;
using Microsoft.Web.WebView2.Core;

namespace ZaltaNix.Views.CRM;

public partial class ConnectCrmDialog : FluentWindow
{
    private const string CallbackScheme = "zaltanix://";

    public bool Connected { get; private set; }

    private readonly string _connectUrl;

    public ConnectCrmDialog(string connectUrl)
    {
        InitializeComponent();
        _connectUrl = connectUrl;
        Loaded += async (_, _) => await InitWebViewAsync();
    }

    private async Task InitWebViewAsync()
    {
        try
        {
            await OAuthWebView.EnsureCoreWebView2Async();
            OAuthWebView.CoreWebView2.NavigationStarting += OnNavigationStarting;
            OAuthWebView.CoreWebView2.NavigationCompleted += OnNavigationCompleted;
            OAuthWebView.CoreWebView2.Navigate(_connectUrl);
        }
        catch (Exception)
        {
            System.Windows.MessageBox.Show("Could not load the CRM connection page.", "Error",
                System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            DialogResult = false;
            Close();
        }
    }

    private void OnNavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs args)
    {
        if (args.Uri.StartsWith(CallbackScheme, StringComparison.OrdinalIgnoreCase))
        {
            // Cancelling stops the browser from trying to load the custom-scheme address itself.
            args.Cancel = true;
            Connected = true;
            // The close is queued on the dispatcher, so it runs after this navigation handler has
            // returned.
            Dispatcher.BeginInvoke(() =>
            {
                DialogResult = true;
                Close();
            });
        }
    }

    private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs args)
    {
        // Once the CRM login page has loaded, swap the spinner for the WebView.
        Dispatcher.BeginInvoke(() =>
        {
            LoadingPanel.Visibility = Visibility.Collapsed;
            OAuthWebView.Visibility = Visibility.Visible;
        });
    }
}
