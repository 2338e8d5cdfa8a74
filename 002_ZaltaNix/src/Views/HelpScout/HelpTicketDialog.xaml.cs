/*
 * Runs a support-ticket dialog: the subject and message text boxes are copied into the view model,
 * and the Send button is enabled from its CanSubmit flag. A screenshot held as PNG bytes is shown
 * as a preview and can be replaced from a file or removed. Sending runs the view model's submit
 * command while a progress ring shows. When the view model reports success, a message box appears
 * and the window closes with DialogResult true.
 */
using System.Windows;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.HelpScout;

/// <summary>Dialog for creating a HelpScout support ticket with an optional screenshot.</summary>
public partial class HelpTicketDialog : FluentWindow
{
	private readonly HelpTicketViewModel _viewModel;

	public HelpTicketDialog(string? prefilledSubject = null)
	{
		InitializeComponent();

		_viewModel = new HelpTicketViewModel(App.GetService<HelpScoutTicketService>(), prefilledSubject);

		// The handler is attached before any submit can run, so the ShowDialog call that opened
		// this window returns true on success.
		_viewModel.SubmissionSucceeded += (_, _) =>
		{
			System.Windows.MessageBox.Show("We'll get back to you soon.", "Ticket Submitted", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
			DialogResult = true;
			Close();
		};

		// The prefilled subject is put into the box first because UpdateSendEnabled copies box
		// text back into the view model; in the other order an empty box would overwrite the
		// prefilled subject.
		SubjectBox.Text = _viewModel.Subject;
		UpdateScreenshotPreview();
		UpdateSendEnabled();
	}

	private void UpdateSendEnabled()
	{
		_viewModel.Subject = SubjectBox.Text;
		_viewModel.Message = MessageTextBox.Text;
		SendButton.IsEnabled = _viewModel.CanSubmit;
	}

	private void UpdateScreenshotPreview()
	{
		var png = _viewModel.ScreenshotPng;
		// A null array and a zero-length array are handled alike: the panel collapses and the old
		// image is cleared.
		if (png is null || png.Length == 0)
		{
			ScreenshotPanel.Visibility = Visibility.Collapsed;
			ScreenshotImage.Source = null;
			return;
		}

		ScreenshotPanel.Visibility = Visibility.Visible;
		using var stream = new System.IO.MemoryStream(png);
		var image = new System.Windows.Media.Imaging.BitmapImage();
		image.BeginInit();
		// OnLoad decodes the whole stream during EndInit, so the image stays valid after the using
		// disposes the MemoryStream when the method returns.
		image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
		image.StreamSource = stream;
		image.EndInit();
		image.Freeze();
		ScreenshotImage.Source = image;
	}

	private async void Send_Click(object sender, RoutedEventArgs e)
	{
		_viewModel.Subject = SubjectBox.Text;
		_viewModel.Message = MessageTextBox.Text;

		if (!_viewModel.CanSubmit)
		{
			return;
		}

		// Send stays disabled while the await runs, which blocks a second submit; any earlier
		// error is hidden first.
		SendButton.IsEnabled = false;
		SubmitRing.Visibility = Visibility.Visible;
		ErrorText.Visibility = Visibility.Collapsed;

		await _viewModel.SubmitCommand.ExecuteAsync(null);

		SubmitRing.Visibility = Visibility.Collapsed;
		SendButton.IsEnabled = _viewModel.CanSubmit;

		// An error text is shown only when the view model set one.
		if (_viewModel.SubmissionError is not null)
		{
			ErrorText.Text = _viewModel.SubmissionError;
			ErrorText.Visibility = Visibility.Visible;
		}
	}

	private void Cancel_Click(object sender, RoutedEventArgs e)
	{
		DialogResult = false;
		Close();
	}

	private void ReplaceScreenshot_Click(object sender, RoutedEventArgs e)
	{
		var dialog = new Microsoft.Win32.OpenFileDialog
		{
			Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif",
			Title = "Choose a screenshot",
		};

		if (dialog.ShowDialog() != true)
		{
			return;
		}

		// A read failure, or an exception from ReplaceScreenshot, shows a warning and leaves the
		// current screenshot as it was.
		try
		{
			var bytes = System.IO.File.ReadAllBytes(dialog.FileName);
			_viewModel.ReplaceScreenshot(bytes);
			UpdateScreenshotPreview();
		}
		catch (Exception ex)
		{
			System.Windows.MessageBox.Show(ex.Message, "Could not load image", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
		}
	}

	private void RemoveScreenshot_Click(object sender, RoutedEventArgs e)
	{
		_viewModel.RemoveScreenshot();
		UpdateScreenshotPreview();
	}

	// Wire the textbox TextChanged events once controls are initialized.
	protected override void OnContentRendered(EventArgs e)
	{
		base.OnContentRendered(e);
		// From here on, every keystroke in either box updates the view model and the Send button
		// state.
		SubjectBox.TextChanged += (_, _) => UpdateSendEnabled();
		MessageTextBox.TextChanged += (_, _) => UpdateSendEnabled();
	}
}
