/*
 * Runs the login page by calling into its view model and answering the view model's events. An SSO
 * start opens a modal web dialog and passes the returned token back. A successful login switches
 * the owning main window to the shell. A request to enable Windows Hello asks the user before
 * saving the credentials. On load, the page checks Windows Hello and tries a Windows Hello login
 * at once if saved credentials exist and it is available. Enter in the email or password box runs
 * the primary action, and keyboard focus follows the view model's state.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.Login;

/// <summary>Login page. Two steps: enter email, then enter password.</summary>
public partial class LoginPage : Page
{
	/// <summary>Troubleshooting article opened by the "Having trouble?" link below the Sign In button.</summary>
	public const string HelpArticleUrl = "https://help.vendor.example/article/467-how-to-log-in-to-the-windows-app";

	public LoginViewModel ViewModel
	{
		get;
	}

	private readonly IAppDialogs _dialogs;

	public LoginPage(LoginViewModel viewModel, IAppDialogs dialogs)
	{
		ViewModel = viewModel;
		_dialogs = dialogs;
		InitializeComponent();
		// DataContext is set after InitializeComponent, so bindings resolve against the view model
		// once the controls exist.
		DataContext = ViewModel;
		AppVersionText.Text = AppVersionInfo.LoginDisplay;
		ViewModel.PropertyChanged += ViewModel_PropertyChanged;
		ViewModel.SsoStarted += ViewModel_SsoStarted;
		ViewModel.LoginSucceeded += ViewModel_LoginSucceeded;
		ViewModel.WindowsHelloEnableRequested += ViewModel_WindowsHelloEnableRequested;
		SetInitialRegionSelection();
		Loaded += async (_, _) =>
		{
			ScreenTracker.SetScreen("login");
			await ViewModel.CheckWindowsHelloAsync();
			// The automatic attempt needs both flags; otherwise the user signs in by hand.
			if (ViewModel.WindowsHelloCredentialsSaved && ViewModel.WindowsHelloAvailable)
			{
				await ViewModel.LoginWithWindowsHelloCommand.ExecuteAsync(null);
			}
		};
	}

	private async void ViewModel_SsoStarted(object? sender, string ssoUrl)
	{
		var dialog = new SsoLoginDialog(ssoUrl)
		{
			Owner = Window.GetWindow(this)
		};
		dialog.ShowDialog();

		// ShowDialog blocks until the dialog closes; a null or empty token counts as cancelled and
		// is reported as an error.
		if (!string.IsNullOrEmpty(dialog.ExtractedToken))
		{
			await ViewModel.CompleteSsoAsync(dialog.ExtractedToken);
		}
		else
		{
			ViewModel.SetError("SSO was cancelled or did not complete.");
		}
	}

	private void ViewModel_LoginSucceeded(object? sender, EventArgs e)
	{
		// The as cast yields null when the hosting window is not a MainWindow, and then nothing
		// navigates.
		var mainWindow = Window.GetWindow(this) as MainWindow;
		mainWindow?.NavigateToShell();
	}

	private async void ViewModel_WindowsHelloEnableRequested(object? sender, (string Email, string Password) args)
	{
		var enable = await _dialogs.ConfirmAsync(
			"Save with Windows Hello",
			"Would you like to sign in with Windows Hello next time?",
			primaryText: "Enable");
		// The credentials go back to the view model only if the user confirms; declining does
		// nothing.
		if (enable)
		{
			await ViewModel.ConfirmEnableWindowsHelloAsync(args.Email, args.Password);
		}
	}

	private void HelpButton_Click(object sender, RoutedEventArgs e)
	{
		try
		{
			// UseShellExecute is required so the shell opens the link in the default browser
			// instead of treating it as an executable.
			Process.Start(new ProcessStartInfo(HelpArticleUrl) { UseShellExecute = true });
		}
		catch
		{
			// Ignore — link failures should not break the login flow.
		}
	}

	private async void WindowsHelloButton_Click(object sender, RoutedEventArgs e)
	{
		await ViewModel.LoginWithWindowsHelloCommand.ExecuteAsync(null);
	}

	private void OnRegionRadioChecked(object sender, RoutedEventArgs e)
	{
		if (sender is RadioButton rb)
		{
			var regionCode = rb.Tag?.ToString();
			// A radio button whose Tag is missing or empty selects no region.
			if (!string.IsNullOrEmpty(regionCode))
			{
				ViewModel.SelectRegionCommand.Execute(regionCode);
			}
		}
	}

	private async void OnEmailKeyDown(object sender, KeyEventArgs e)
	{
		// Both key handlers require CanContinue, so Enter does nothing while the primary action is
		// unavailable.
		if (e.Key == Key.Enter && ViewModel.CanContinue)
		{
			await ViewModel.PrimaryActionCommand.ExecuteAsync(null);
		}
	}

	private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
	{
		if (sender is Wpf.Ui.Controls.PasswordBox pb)
		{
			// The password is copied on every change, so the view model always holds the box's
			// current value.
			ViewModel.Password = pb.Password;
		}
	}

	private async void OnPasswordKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Enter && ViewModel.CanContinue)
		{
			await ViewModel.PrimaryActionCommand.ExecuteAsync(null);
		}
	}

	private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(LoginViewModel.CurrentState))
		{
			// BeginInvoke queues the focus change to run later on the UI thread instead of inside
			// the change notification; states other than these two leave focus where it is.
			Dispatcher.BeginInvoke(() =>
			{
				switch (ViewModel.CurrentState)
				{
					case LoginViewModel.LoginState.EmailInput:
						EmailTextBox?.Focus();
						break;

					case LoginViewModel.LoginState.PasswordInput:
						PasswordBox?.Focus();
						break;
				}
			});
		}
	}

	private void SetInitialRegionSelection()
	{
		// Initialize radio buttons based on current selected region
		if (ViewModel.SelectedRegion == "eu")
		{
			// The comparison is exact and case-sensitive, so any other value, null included,
			// selects the global button.
			EuRadioButton.IsChecked = true;
		}
		else
		{
			GlobalRadioButton.IsChecked = true; // Default to global
		}
	}
}
