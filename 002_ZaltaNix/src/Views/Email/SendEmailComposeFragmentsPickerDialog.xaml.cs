using System.Windows;
using System.Windows.Input;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Email;

/// <summary>
/// Picks the email fragments of the compose's template. Clicking a row toggles it; Insert writes
/// the pending selection back to the session and closes with true.
/// </summary>
public partial class SendEmailComposeFragmentsPickerDialog : FluentWindow
{
    private readonly CancellationTokenSource _cts = new();

    public SendEmailComposeFragmentsPickerViewModel ViewModel { get; }

    public SendEmailComposeFragmentsPickerDialog(SendEmailComposeSession session)
    {
        ViewModel = App.GetService<SendEmailComposeFragmentsPickerViewModel>();
        ViewModel.Initialize(session);
        InitializeComponent();
        DataContext = ViewModel;
        Loaded += async (_, _) => await ViewModel.LoadAsync(_cts.Token);
        // Closing stops the thumbnail loads still running for this picker.
        Closed += (_, _) =>
        {
            _cts.Cancel();
            _cts.Dispose();
        };
    }

    private void FragmentList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // The row under the pointer is toggled, so a click on empty space toggles nothing.
        if ((e.OriginalSource as FrameworkElement)?.DataContext is FragmentPickerRow row)
            ViewModel.ToggleFragmentCommand.Execute(row);
    }

    private void FragmentList_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is Key.Space or Key.Enter)
        {
            if (FragmentList.SelectedItem is FragmentPickerRow row)
                ViewModel.ToggleFragmentCommand.Execute(row);
            e.Handled = true;
        }
    }

    private async void Retry_Click(object sender, RoutedEventArgs e) => await ViewModel.LoadAsync(_cts.Token);

    private void Insert_Click(object sender, RoutedEventArgs e)
    {
        if (!ViewModel.CanInsert)
            return;
        ViewModel.CommitSelection();
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
