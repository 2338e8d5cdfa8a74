/*
 * Collects a trimmed playlist name and hands it to the caller's save callback, closing with
 * DialogResult true only after that callback completes. The Mode picks the title, the button text
 * and, for Copy, a hint. While a save runs, _saving disables Save and Cancel and the Closing
 * handler refuses to close. Any failure shows ErrorText and leaves the typed name in place for
 * another try.
 */
using System.Windows.Input;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Services;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content;

/// <summary>
/// Shared name dialog for playlist create / rename / copy. A failed save
/// keeps the dialog open with the name intact.
/// </summary>
public partial class PlaylistNameWindow : FluentWindow
{
    public enum Mode { New, Rename, Copy }

    /// <summary>
    /// Read again on the save failure path, where New and Copy change the dialog's labels.
    /// </summary>
    private readonly PlaylistNameWindow.Mode _mode;
    private readonly System.Func<string, System.Threading.Tasks.Task> _save;
    private bool _saving;

    public PlaylistNameWindow(
        PlaylistNameWindow.Mode mode, string initialName, System.Func<string, System.Threading.Tasks.Task> save)
    {
        InitializeComponent();
        _mode = mode;
        _save = save;
        Closing += (_, e) => { if (_saving) e.Cancel = true; };

        // Any mode other than Rename or Copy, which means New, gets the new-playlist title and the
        // Create button.
        var title = mode switch
        {
            PlaylistNameWindow.Mode.Rename => Strings.Playlist_RenameTitle,
            PlaylistNameWindow.Mode.Copy => Strings.Playlist_CopyTitle,
            _ => Strings.Playlist_New,
        };
        Title = title;
        WindowTitleBar.Title = title;
        SaveButton.Content = mode switch
        {
            PlaylistNameWindow.Mode.Rename => Strings.Playlist_Save,
            PlaylistNameWindow.Mode.Copy => Strings.Playlist_CreateCopy,
            _ => Strings.Playlist_Create,
        };
        if (mode == PlaylistNameWindow.Mode.Copy)
        {
            HintText.Text = Strings.Playlist_CopyHint;
            HintText.Visibility = System.Windows.Visibility.Visible;
        }

        NameBox.Text = initialName;
        // Focus and selection wait for Loaded, so typing replaces the whole initial name.
        Loaded += (_, _) =>
        {
            NameBox.Focus();
            NameBox.SelectAll();
        };
        // Sets the starting Save state from initialName, so an empty or blank name starts with
        // Save disabled.
        UpdateSaveEnabled();
    }

    private void NameBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) =>
        UpdateSaveEnabled();

    private void NameBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Enter goes through the same checks as the button: it is ignored while a save runs or
        // while the name is blank.
        if (e.Key != Key.Enter || !SaveButton.IsEnabled)
        {
            return;
        }
        e.Handled = true;
        Save_Click(sender, e);
    }

    private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_saving)
        {
            return;
        }
        DialogResult = false;
        Close();
    }

    private async void Save_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var name = NameBox.Text.Trim();
        if (name.Length == 0 || _saving)
        {
            return;
        }

        // UpdateSaveEnabled reads _saving, so the flag must be set before it runs.
        _saving = true;
        UpdateSaveEnabled();
        CancelButton.IsEnabled = false;
        ErrorText.Visibility = System.Windows.Visibility.Collapsed;
        try
        {
            await _save(name);
            // Cleared first: the Closing handler refuses to close while a save is in flight.
            _saving = false;
            DialogResult = true;
            Close();
        }
        catch (PlaylistNameRejectedException exception)
        {
            // After a rejected name, New switches to the rename title, and New or Copy relabel the
            // button to Save, so the retry is presented as a rename.
            ShowError(PlaylistEditMessages.For(exception));
            if (_mode == PlaylistNameWindow.Mode.New)
            {
                Title = Strings.Playlist_RenameTitle;
                WindowTitleBar.Title = Title;
            }
            if (_mode is PlaylistNameWindow.Mode.New or PlaylistNameWindow.Mode.Copy)
            {
                SaveButton.Content = Strings.Playlist_Save;
            }
        }
        catch (PlaylistEditException exception)
        {
            ShowError(PlaylistEditMessages.For(exception));
        }
        catch (System.Exception)
        {
            ShowError(Strings.Playlist_CouldNotSave);
        }
        finally
        {
            // Also runs after a successful Close; on failure it restores Cancel and works out Save
            // again from the current text.
            _saving = false;
            CancelButton.IsEnabled = true;
            UpdateSaveEnabled();
        }
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = System.Windows.Visibility.Visible;
    }

    private void UpdateSaveEnabled() =>
        SaveButton.IsEnabled = !_saving && NameBox.Text.Trim().Length > 0;
}
