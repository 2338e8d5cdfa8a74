/*
 * Lets the user pick a team from the view model's list, filtered by a search box. The choice is
 * exposed as SelectedTeamId after Switch closes the dialog with true.
 */
using System.Windows;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Settings;

public partial class TeamSwitcherDialog : FluentWindow
{
    private readonly ViewModels.SettingsViewModel _viewModel;

    public int? SelectedTeamId { get; private set; }

    public TeamSwitcherDialog(ViewModels.SettingsViewModel viewModel)
    {
        _viewModel = viewModel;
        InitializeComponent();
        RebuildList(string.Empty);
    }

    private void RebuildList(string filter)
    {
        TeamListPanel.Children.Clear();
        // Matching is a case-insensitive substring test: filter "dev" keeps "DevOps" and "Web
        // Dev", and an empty filter keeps every team.
        foreach (var team in _viewModel.Teams.Where(t => string.IsNullOrEmpty(filter)
                     || t.Name.Contains(filter, StringComparison.OrdinalIgnoreCase)))
        {
            // A choice survives refiltering, because SelectedTeamId takes precedence over
            // CurrentTeamId when the radios are rebuilt.
            var radio = new System.Windows.Controls.RadioButton
            {
                Content = team.Name,
                IsChecked = team.Id == (SelectedTeamId ?? _viewModel.CurrentTeamId),
                Tag = team.Id,
                GroupName = "TeamPicker",
                Margin = new Thickness(0, 4, 0, 0)
            };
            // Attached after IsChecked is set, so the pre-checked current team never fills
            // SelectedTeamId. It stays null until the user checks a radio.
            radio.Checked += (s, _) => SelectedTeamId = (int)((System.Windows.Controls.RadioButton)s).Tag;
            TeamListPanel.Children.Add(radio);
        }
    }

    private void SearchBox_TextChanged(object sender, RoutedEventArgs e)
    {
        if (sender is AutoSuggestBox box)
            RebuildList(box.Text ?? string.Empty);
    }

    private void Switch_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
