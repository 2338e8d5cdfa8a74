using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.Congresses;

/// <summary>
/// The Congresses tab: the congress list beside a detail pane. Selecting a congress shows its
/// <see cref="AttendeeListPage"/> in the pane; attendee pages are pushed on top of it
/// (<see cref="CongressesSplitNavigation"/>).
/// </summary>
public partial class CongressesPage : Page
{
    public CongressesViewModel ViewModel { get; }

    public CongressesPage()
    {
        InitializeComponent();
        ViewModel = App.GetService<CongressesViewModel>();
        DataContext = ViewModel;
        TimeFilterBox.ItemsSource = Enum.GetValues<CongressTimeFilter>()
            .Select(f => new KeyValuePair<CongressTimeFilter, string>(f, CongressesViewModel.LabelFor(f)))
            .ToList();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        ScreenTracker.SetScreen(ScreenNames.Congresses);
        ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        await ViewModel.LoadCongressesAsync();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e) =>
        ViewModel.PropertyChanged -= OnViewModelPropertyChanged;

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A list refresh carries the selection over by id; that swap is not a user pick and keeps
        // the open attendee pages.
        if (e.PropertyName != nameof(CongressesViewModel.SelectedCongress) || ViewModel.SuppressSelectionSync)
            return;
        _ = ShowCongressAsync(ViewModel.SelectedCongress);
    }

    private async Task ShowCongressAsync(EventEntity? congress)
    {
        if (congress is null)
        {
            Split.ClearDetail();
            return;
        }

        var page = new AttendeeListPage();
        // Shown before the attendees load so the pane follows the pick at once.
        Split.ShowDetail(page, $"eventId={congress.Id}");
        await page.InitializeAsync(congress);
    }
}
