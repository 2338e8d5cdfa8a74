using System.Windows;
using Microsoft.Web.WebView2.Core;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Login;

/// <summary>
/// Dialog that hosts WebView2 for the SSO login flow.
/// Watches for the zaltanix:// callback URI to extract the auth token.
/// </summary>
public partial class SsoLoginDialog : FluentWindow
{
	private readonly string _ssoUrl;
	private const string CallbackScheme = "zaltanix://";

	/// <summary>The auth token extracted from the callback URI, or null if cancelled.</summary>
	public string? ExtractedToken
	{
		get; private set;
	}

	public SsoLoginDialog(string ssoUrl)
	{
		InitializeComponent();
		_ssoUrl = ssoUrl;

		// Start WebView2 init as soon as the window loads
		Loaded += async (_, _) => await InitWebViewAsync();
	}

	private async Task InitWebViewAsync()
	{
		try
		{
			await SsoWebView.EnsureCoreWebView2Async();

			SsoWebView.CoreWebView2.NavigationStarting += CoreWebView2_NavigationStarting;
			SsoWebView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;

			SsoWebView.CoreWebView2.Navigate(_ssoUrl);
		}
		catch (Exception)
		{
			// If WebView2 fails to init, leave the loading screen showing
		}
	}

	/// <summary>
	/// Matching is case-insensitive, so a callback in any letter case is caught and cancelled
	/// before WebView2 tries to load it.
	/// </summary>
	private void CoreWebView2_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs args)
	{
		// Intercept the zaltanix:// callback before WebView2 tries to navigate to it
		if (args.Uri.StartsWith(CallbackScheme, StringComparison.OrdinalIgnoreCase))
		{
			args.Cancel = true;
			ExtractedToken = ParseTokenFromUri(args.Uri);
			// Close is queued rather than called directly, so the window does not close while the
			// navigation event is still being handled.
			Dispatcher.BeginInvoke(Close);
		}
	}

	/// <summary>
	/// This runs on every completed navigation, including failed ones, so the loading panel is
	/// hidden even when the page errors.
	/// </summary>
	private void CoreWebView2_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs args)
	{
		// Navigation completed — dismiss the loading screen and show WebView
		Dispatcher.BeginInvoke(() =>
		{
			LoadingPanel.Visibility = Visibility.Collapsed;
			SsoWebView.Visibility = Visibility.Visible;
		});
	}

	/// <summary>Parses the "token" query parameter from the callback URI.</summary>
	private static string? ParseTokenFromUri(string uri)
	{
		var queryStart = uri.IndexOf('?');
		if (queryStart < 0)
		{
			return null;
		}

		var query = uri[(queryStart + 1)..];
		foreach (var param in query.Split('&'))
		{
			// Only the first '=' separates name from value, so a value may itself contain '='.
			var parts = param.Split('=', 2);
			if (parts.Length == 2 && parts[0].Equals("token", StringComparison.OrdinalIgnoreCase))
			{
				return Uri.UnescapeDataString(parts[1]);
			}
		}

		return null;
	}
}
