/*
 * Binds the settings page to an injected SettingsViewModel and records the settings screen each
 * time the page loads. It also opens the developer settings dialog modally over the page's window.
 */
using ZaltaNix.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZaltaNix.Views.Settings;

public partial class SettingsPage : Page
{
    public SettingsViewModel ViewModel { get; }

    public SettingsPage(SettingsViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        DataContext = ViewModel;

        Loaded += (_, _) => Helpers.ScreenTracker.SetScreen("settings");
    }

    private void ShowDeveloperSettings_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new DeveloperSettingsDialog { Owner = Window.GetWindow(this) };
        dialog.ShowDialog();
    }
}
