using System.Collections.ObjectModel;
using System.Windows;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Services;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content;

/// <summary>
/// Puts the open playlist's presentations in a new order, one move at a time. Each move is handed
/// to the caller with the presentation id and its new index; a failed move shows the error and
/// leaves the list as it was.
/// </summary>
public partial class PlaylistReorderWindow : FluentWindow
{
    private readonly ObservableCollection<PlaylistReorderRow> _rows;
    private readonly Func<int, int, Task> _moveAsync;
    private bool _moving;

    public PlaylistReorderWindow(IReadOnlyList<PlaylistReorderRow> rows, Func<int, int, Task> moveAsync)
    {
        _rows = [.. rows];
        _moveAsync = moveAsync;
        InitializeComponent();
        OrderList.ItemsSource = _rows;
        UpdateButtons();
        // A move in flight keeps the window open, so its callback never lands on a closed window.
        Closing += (_, e) => { if (_moving) e.Cancel = true; };
    }

    /// <summary>True once at least one move succeeded.</summary>
    public bool Changed { get; private set; }

    private void OrderList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) =>
        UpdateButtons();

    private async void Up_Click(object sender, RoutedEventArgs e) => await MoveSelectedAsync(-1);

    private async void Down_Click(object sender, RoutedEventArgs e) => await MoveSelectedAsync(1);

    private async Task MoveSelectedAsync(int delta)
    {
        var from = OrderList.SelectedIndex;
        var to = from + delta;
        if (_moving || from < 0 || to < 0 || to >= _rows.Count)
            return;

        var row = _rows[from];
        _moving = true;
        OrderList.IsEnabled = false;
        UpButton.IsEnabled = false;
        DownButton.IsEnabled = false;
        ErrorText.Visibility = Visibility.Collapsed;
        try
        {
            await _moveAsync(row.Id, to);
            _rows.Move(from, to);
            OrderList.SelectedIndex = to;
            Changed = true;
        }
        catch (PlaylistEditException exception)
        {
            ShowError(PlaylistEditMessages.For(exception));
        }
        catch (Exception)
        {
            ShowError(Strings.Playlist_CouldNotReorder);
        }
        finally
        {
            _moving = false;
            OrderList.IsEnabled = true;
            UpdateButtons();
        }
    }

    private void UpdateButtons()
    {
        var index = OrderList.SelectedIndex;
        UpButton.IsEnabled = !_moving && index > 0;
        DownButton.IsEnabled = !_moving && index >= 0 && index < _rows.Count - 1;
    }

    private void Done_Click(object sender, RoutedEventArgs e)
    {
        if (_moving)
            return;
        DialogResult = Changed;
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }
}
