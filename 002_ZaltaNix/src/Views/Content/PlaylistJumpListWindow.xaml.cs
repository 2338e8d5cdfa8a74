using System.Windows.Input;
using ZaltaNix.Helpers;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content;

/// <summary>
/// Modal list of the operator's playlists. A click picks one and closes this
/// dialog; the caller owns what picking means.
/// </summary>
public partial class PlaylistJumpListWindow : FluentWindow
{
    public PlaylistJumpListWindow(System.Collections.Generic.IReadOnlyList<PlaylistJumpRow> rows)
    {
        InitializeComponent();
        // The caller's list is bound directly and this window never changes it.
        JumpList.ItemsSource = rows;
    }

    /// <summary>
    /// The picked local playlist id; null when this dialog closed without a
    /// pick. ShowDialog() == true implies this is not null.
    /// </summary>
    public int? SelectedPresentationId { get; private set; }

    private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void JumpList_MouseLeftButtonUp(
        object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Clicks on empty space leave SelectedItem unchanged, so this handler can also pick the
        // row that was already selected.
        if (JumpList.SelectedItem is not PlaylistJumpRow row)
        {
            return;
        }
        // The id is set before DialogResult, because setting DialogResult closes the dialog and
        // the caller reads the id after ShowDialog returns.
        SelectedPresentationId = row.Id;
        DialogResult = true;
        Close();
    }
}
