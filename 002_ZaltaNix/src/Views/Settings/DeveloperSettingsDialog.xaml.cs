/*
 * Hosts the developer settings view model, resolved from the app's service provider, as a modal
 * dialog. Done awaits the view model's apply command before reporting success, and Cancel reports
 * false without applying anything.
 */
using System.Windows;
using Wpf.Ui.Appearance;
using ZaltaNix.Localization;
using WinButton = System.Windows.Controls.Button;

namespace ZaltaNix.Views.Settings;

public partial class DeveloperSettingsDialog : Wpf.Ui.Controls.FluentWindow
{
    public ViewModels.DeveloperSettingsViewModel ViewModel { get; }

    public DeveloperSettingsDialog()
    {
        ViewModel = App.GetService<ViewModels.DeveloperSettingsViewModel>();
        InitializeComponent();
        DataContext = ViewModel;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;

    private async void Done_Click(object sender, RoutedEventArgs e)
    {
        await ViewModel.ApplyCommand.ExecuteAsync(null);
        DialogResult = true;
    }
}
