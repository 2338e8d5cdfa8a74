using System.Windows;
using ZaltaNix.ViewModels;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content;

/// <summary>
/// Library info for one card: thumbnail, name, badges, description and dates, with favorite and
/// save-a-copy through the content view model. "Open" closes with true and the caller opens (or
/// downloads) the presentation.
/// </summary>
public partial class PresentationDetailDialog : FluentWindow
{
    private readonly PresentationCardViewModel _card;
    private readonly ContentViewModel _viewModel;

    public PresentationDetailDialog(PresentationCardViewModel card, ContentViewModel viewModel)
    {
        _card = card;
        _viewModel = viewModel;
        InitializeComponent();
        DataContext = card;
        InstalledText.Text = card.Installed ? "Downloaded" : "Not downloaded";
        UpdateBookmarkButton();
    }

    private void Open_Click(object sender, RoutedEventArgs e) => DialogResult = true;

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    private async void Bookmark_Click(object sender, RoutedEventArgs e)
    {
        BookmarkButton.IsEnabled = false;
        try
        {
            await _viewModel.ToggleBookmarkCommand.ExecuteAsync(_card.Presentation);
        }
        finally
        {
            BookmarkButton.IsEnabled = true;
            UpdateBookmarkButton();
        }
    }

    private async void Export_Click(object sender, RoutedEventArgs e) =>
        await _viewModel.ExportPresentationCommand.ExecuteAsync(_card.Presentation);

    private void UpdateBookmarkButton() =>
        BookmarkButton.Content = _card.IsBookmarked ? "Remove from favorites" : "Add to favorites";
}
