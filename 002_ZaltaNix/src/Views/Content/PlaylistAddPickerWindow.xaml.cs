using System.Windows.Input;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using ZaltaNix.Services;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content;

/// <summary>
/// The secondary "Add to Playlist" picker: lists the given playlists and
/// adds each on its own call. A successful add drops that row; a failed one
/// shows the error and keeps the picker open. The caller decides what
/// "adding" is — this window owns only the filter and the per-row interaction.
/// </summary>
public partial class PlaylistAddPickerWindow : FluentWindow
{
    private readonly System.Collections.Generic.List<PlaylistAddRow> _all;
    private readonly System.Collections.ObjectModel.ObservableCollection<PlaylistAddRow> _shown = [];
    private readonly System.Func<int, System.Threading.Tasks.Task> _addAsync;
    private bool _adding;

    public PlaylistAddPickerWindow(
        System.Collections.Generic.IReadOnlyList<PlaylistAddRow> rows,
        System.Func<int, System.Threading.Tasks.Task> addAsync)
    {
        _addAsync = addAsync;
        // The picker keeps its own copy of the rows, so removing added rows never touches the
        // caller's list.
        _all = [.. rows];
        InitializeComponent();
        // This runs after InitializeComponent because ApplyFilter writes EmptyText. FilterBox is
        // already set, so the filter starts empty and every row shows.
        ApplyFilter();
        PickerList.ItemsSource = _shown;
        // While an add is in flight, every close path is refused, title-bar close included, so the
        // awaited callback never finishes against a closed window.
        Closing += (_, e) => { if (_adding) e.Cancel = true; };
    }

    /// <summary>True once at least one add attempt succeeded.</summary>
    public bool AddedAny { get; private set; }

    private void FilterBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) =>
        ApplyFilter();

    private void ApplyFilter()
    {
        // An empty or all-whitespace filter shows every row. Matching ignores case under the
        // current culture.
        var text = FilterBox?.Text.Trim() ?? string.Empty;

        _shown.Clear();
        foreach (var row in _all)
        {
            if (text.Length == 0 ||
                row.Name.Contains(text, System.StringComparison.CurrentCultureIgnoreCase))
            {
                _shown.Add(row);
            }
        }
        EmptyText.Visibility = _shown.Count == 0
            ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    }

    private async void PickerList_MouseLeftButtonUp(
        object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Rows are found from the click's original source rather than SelectedItem, so clicking
        // the row that is already selected still adds it.
        if (_adding || RowFromClick(e.OriginalSource as System.Windows.DependencyObject) is not { } row)
        {
            return;
        }

        _adding = true;
        // The list is disabled to block a second click during the await. _adding also guards
        // against clicks that arrive before the disable takes effect.
        PickerList.IsEnabled = false;
        ErrorText.Visibility = System.Windows.Visibility.Collapsed;
        try
        {
            await _addAsync(row.Id);
            AddedAny = true;
            // Removal is by Id, so every row sharing that Id goes, and the filter is reapplied to
            // refresh the shown list.
            _all.RemoveAll(item => item.Id == row.Id);
            ApplyFilter();
        }
        catch (PlaylistEditException exception)
        {
            ShowError(PlaylistEditMessages.For(exception));
        }
        catch (System.Exception)
        {
            ShowError(Strings.Playlist_CouldNotAdd);
        }
        finally
        {
            _adding = false;
            PickerList.IsEnabled = true;
        }
    }

    /// <summary>Done is blocked while an add is in flight.</summary>
    private void Done_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        if (_adding)
        {
            return;
        }
        // The result is true when at least one add succeeded, even if later adds failed.
        DialogResult = AddedAny;
        Close();
    }

    /// <summary>The clicked row's data item, climbing the visual tree to the
    /// item's DataContext.</summary>
    private static PlaylistAddRow? RowFromClick(System.Windows.DependencyObject? source)
    {
        while (source is not null)
        {
            if (source is System.Windows.FrameworkElement { DataContext: PlaylistAddRow row })
            {
                return row;
            }
            // Non-visual elements such as a Run inside a TextBlock have no visual parent, so the
            // walk switches to the logical tree for them.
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
