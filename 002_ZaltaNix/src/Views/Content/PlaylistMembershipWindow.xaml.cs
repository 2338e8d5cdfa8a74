/*
 * Lets the user switch the pending Media in or out of each listed playlist, or create a new
 * playlist for it, while the caller makes every actual change through three async callbacks. Each
 * toggle or save goes through RunAsync, which sets _busy, disables the list and name buttons,
 * turns exceptions into ErrorText and re-enables the controls afterwards. After a successful
 * change, the rows are fetched again through the reload callback and refilled into the bound
 * collection. The shared PlaylistMembershipCreateState carries create-and-add progress across save
 * attempts and is reset only by New. Changed becomes the dialog result when Done closes the list
 * view.
 */
using System.Windows.Input;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Services;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content;

/// <summary>
/// Multi-select playlist membership manager: toggle existing playlists, then
/// optionally create one and add the pending Media in the same step.
/// </summary>
public partial class PlaylistMembershipWindow : FluentWindow
{
    private readonly System.Collections.ObjectModel.ObservableCollection<PlaylistMembershipRow> _rows = [];
    private readonly System.Func<int, bool, System.Threading.Tasks.Task> _toggleAsync;
    private readonly System.Func<string, PlaylistMembershipCreateState, System.Threading.Tasks.Task> _saveNewAsync;
    private readonly System.Func<System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyList<PlaylistMembershipRow>>> _reloadAsync;
    /// <summary>
    /// Lives for the whole window so that a retried save sees how far the previous attempt got;
    /// New_Click resets it, but a failed save does not.
    /// </summary>
    private readonly PlaylistMembershipCreateState _create = new();
    private bool _busy;

    public PlaylistMembershipWindow(
        System.Collections.Generic.IReadOnlyList<PlaylistMembershipRow> rows,
        System.Func<int, bool, System.Threading.Tasks.Task> toggleAsync,
        System.Func<string, PlaylistMembershipCreateState, System.Threading.Tasks.Task> saveNewAsync,
        System.Func<System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyList<PlaylistMembershipRow>>> reloadAsync)
    {
        // InitializeComponent must run before Replace, because Replace sets EmptyText.
        InitializeComponent();
        _toggleAsync = toggleAsync;
        _saveNewAsync = saveNewAsync;
        _reloadAsync = reloadAsync;
        Replace(rows);
        MembershipList.ItemsSource = _rows;
        // Any close request, including one from the title bar, is refused while a callback is
        // running, so the window cannot close in the middle of a change.
        Closing += (_, e) => { if (_busy) e.Cancel = true; };
    }

    /// <summary>
    /// Set after any successful toggle or save, and also when a save created a playlist even though
    /// a later step failed; Done returns it as DialogResult.
    /// </summary>
    public bool Changed { get; private set; }

    private async void MembershipList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_busy || RowFromClick(e.OriginalSource as System.Windows.DependencyObject) is not { } row)
        {
            return;
        }

        await RunAsync(async () =>
        {
            // Passes the row's current membership flag, so the callback decides whether this click
            // adds or removes; the list is then reloaded rather than edited, so the flags shown
            // come from the caller's data.
            await _toggleAsync(row.LocalId, row.ContainsPresentation);
            Changed = true;
            Replace(await _reloadAsync());
        }, Strings.Playlist_CouldNotUpdate);
    }

    private void New_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_busy)
        {
            return;
        }
        // Starting a new name clears the create progress, so the next save creates a fresh
        // playlist instead of reusing one from an earlier attempt.
        _create.LocalId = null;
        _create.Added = false;
        NameBox.Text = string.Empty;
        ShowName(true);
        NameBox.Focus();
    }

    private void NameCancel_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!_busy)
        {
            ShowName(false);
        }
    }

    private void NameBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) =>
        NameSaveButton.IsEnabled = !_busy && NameBox.Text.Trim().Length > 0;

    private void NameBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter saves only when the Save button would be enabled, meaning the trimmed name is
        // non-empty and nothing is running; Handled stops the key from going any further.
        if (e.Key != Key.Enter || !NameSaveButton.IsEnabled)
        {
            return;
        }
        e.Handled = true;
        NameSave_Click(sender, e);
    }

    private async void NameSave_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        var name = NameBox.Text.Trim();
        if (name.Length == 0 || _busy)
        {
            return;
        }

        await RunAsync(async () =>
        {
            try
            {
                // The callback records in _create how far it committed, so a retry after a partial
                // failure can continue from there.
                await _saveNewAsync(name, _create);
                Changed = true;
                Replace(await _reloadAsync());
                ShowName(false);
            }
            catch (PlaylistNameRejectedException exception)
            {
                // Keep the create phase active so the retry targets the
                // pending playlist instead of creating another playlist.
                WindowTitleBar.Title = Strings.Playlist_RenameTitle;
                NameSaveButton.Content = Strings.Playlist_Save;
                // Rethrown so that RunAsync shows the message and ShowName(false) is skipped,
                // which leaves the name pane open for a retry.
                throw new PlaylistNameRejectedException(exception.Message);
            }
        }, Strings.Playlist_CouldNotSave);
        // RunAsync catches every exception, so this line also runs after failures: a playlist
        // created before a later step failed still counts as a change.
        if (_create.LocalId.HasValue)
        {
            Changed = true;
        }
    }

    private void Done_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_busy)
        {
            return;
        }
        // While the name pane is open, Done is labelled Cancel and only returns to the list;
        // _create keeps its state until the next New.
        if (NamePane.Visibility == System.Windows.Visibility.Visible)
        {
            ShowName(false);
            return;
        }
        DialogResult = Changed;
        Close();
    }

    /// <summary>
    /// Only one operation runs at a time: every caller checks _busy first, and the Closing handler
    /// uses the same flag.
    /// </summary>
    private async System.Threading.Tasks.Task RunAsync(
        System.Func<System.Threading.Tasks.Task> work, string fallback)
    {
        _busy = true;
        MembershipList.IsEnabled = false;
        NameSaveButton.IsEnabled = false;
        NameCancelButton.IsEnabled = false;
        ErrorText.Visibility = System.Windows.Visibility.Collapsed;
        try
        {
            await work();
        }
        catch (PlaylistNameRejectedException exception)
        {
            // Both playlist error types are worded through PlaylistEditMessages.For; any other
            // exception shows the fallback text the caller passed in.
            ShowError(PlaylistEditMessages.For(exception));
        }
        catch (PlaylistEditException exception)
        {
            ShowError(PlaylistEditMessages.For(exception));
        }
        catch (System.Exception)
        {
            ShowError(fallback);
        }
        finally
        {
            _busy = false;
            MembershipList.IsEnabled = true;
            NameCancelButton.IsEnabled = true;
            // Save is re-enabled only for a non-empty trimmed name, matching the rule in
            // NameBox_TextChanged.
            NameSaveButton.IsEnabled = NameBox.Text.Trim().Length > 0;
        }
    }

    private void ShowName(bool naming)
    {
        NamePane.Visibility = naming ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        ListPane.Visibility = naming ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        DoneButton.Content = naming ? Strings.Common_Cancel : Strings.Common_Done;
        // The title is set on every call, which overwrites the rename title set after a rejected
        // name.
        WindowTitleBar.Title = naming ? Strings.Playlist_New : Strings.Playlist_AddTo;
        if (!naming)
        {
            // Leaving the name pane hides its error; entering keeps any error, and RunAsync clears
            // it when the next operation starts.
            ErrorText.Visibility = System.Windows.Visibility.Collapsed;
        }
    }

    private void Replace(System.Collections.Generic.IReadOnlyList<PlaylistMembershipRow> rows)
    {
        // The bound collection is refilled in place, so the ItemsSource set in the constructor
        // stays valid.
        _rows.Clear();
        foreach (var row in rows)
        {
            _rows.Add(row);
        }
        EmptyText.Visibility = _rows.Count == 0
            ? System.Windows.Visibility.Visible
            : System.Windows.Visibility.Collapsed;
    }

    /// <summary>
    /// Walks up from the clicked element to the first FrameworkElement whose DataContext is a row.
    /// Visual parents are used for Visual and Visual3D, and logical parents for anything else, such
    /// as text elements that VisualTreeHelper does not accept. Returns null when the click did not
    /// land inside a row.
    /// </summary>
    private static PlaylistMembershipRow? RowFromClick(System.Windows.DependencyObject? source)
    {
        while (source is not null)
        {
            if (source is System.Windows.FrameworkElement { DataContext: PlaylistMembershipRow row })
            {
                return row;
            }
            source = source is System.Windows.Media.Visual or System.Windows.Media.Media3D.Visual3D
                ? System.Windows.Media.VisualTreeHelper.GetParent(source)
                : System.Windows.LogicalTreeHelper.GetParent(source);
        }
        return null;
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = System.Windows.Visibility.Visible;
    }
}

/// <summary>Out-param for create-and-add: how far the flow has committed,
/// so a failed add does not duplicate the already-created playlist on retry.</summary>
public sealed class PlaylistMembershipCreateState
{
    /// <summary>Set once the new playlist was created.</summary>
    public int? LocalId { get; set; }

    /// <summary>Set once the pending Media was added to it.</summary>
    public bool Added { get; set; }
}
