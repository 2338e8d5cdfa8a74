/*
 * Runs the team switch flow: with more than one team it shows the switcher dialog, and only a
 * confirmed pick of a different team goes on. The switch service is told the switch began, then
 * that it failed or completed. A failure carries the view model's error, a default message, or the
 * exception's text. After a completed switch, navigateHome runs.
 */
using ZaltaNix.Localization;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Helpers;

/// <summary>
/// Mirrors old Settings → Team switcher dialog + loading screen.
/// </summary>
public static class TeamSwitchUi
{
	public static async Task RunAsync(
		SettingsViewModel settings,
		TeamSwitchService switcher,
		System.Windows.Window owner,
		Action navigateHome)
	{
		if (settings.Teams.Count <= 1)
			return;

		var dialog = new Views.Settings.TeamSwitcherDialog(settings) { Owner = owner };
		if (dialog.ShowDialog() != true || dialog.SelectedTeamId is null)
			return;

		if (dialog.SelectedTeamId == settings.CurrentTeamId)
			return;

		var teamId = dialog.SelectedTeamId.Value;
		var teamName = settings.Teams.FirstOrDefault(t => t.Id == teamId)?.Name ?? "team";
		switcher.BeginSwitch(teamName);
		try
		{
			await settings.SwitchTeamCommand.ExecuteAsync(teamId);
			if (settings.HasError)
			{
				switcher.FailSwitch(settings.ErrorMessage ?? Strings.Shell_TeamSwitch_FailedMessage);
				return;
			}

			await switcher.CompleteSwitchAsync();
			navigateHome();
		}
		catch (Exception ex)
		{
			switcher.FailSwitch(ex.Message);
		}
	}
}
