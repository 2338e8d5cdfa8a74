using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Controls;

/// <summary>
/// Profile footer of the shell's sidebar: avatar, name and email line, and a menu with edit
/// profile, switch teams, settings, report a problem and sign out. The first three are raised as
/// events for the shell to handle; the last two run on <see cref="SidebarProfileViewModel"/>.
/// </summary>
public partial class SidebarProfileControl : UserControl
{
    public static readonly DependencyProperty IsAccountActiveProperty = DependencyProperty.Register(
        nameof(IsAccountActive), typeof(bool), typeof(SidebarProfileControl),
        new PropertyMetadata(false, static (d, e) => ((SidebarProfileControl)d).ApplyActiveChrome((bool)e.NewValue)));

    public SidebarProfileViewModel ViewModel { get; }

    public SidebarProfileControl()
    {
        InitializeComponent();
        ViewModel = App.GetService<SidebarProfileViewModel>();
        DataContext = ViewModel;
        // Read on load too, so the identity shows before the first sync ends, and offline.
        Loaded += (_, _) => _ = ViewModel.RefreshAsync();
        // The view model listens to a static photo-changed event; disposing it on unload lets a
        // replaced shell's footer go.
        Unloaded += (_, _) => ViewModel.Dispose();
    }

    public event EventHandler? SettingsRequested;

    public event EventHandler? EditProfileRequested;

    public event EventHandler? SwitchTeamsRequested;

    /// <summary>True while the Settings page is shown; the footer is then drawn as selected.</summary>
    public bool IsAccountActive
    {
        get => (bool)GetValue(IsAccountActiveProperty);
        set => SetValue(IsAccountActiveProperty, value);
    }

    /// <summary>Reloads name, email line, team count and photo from the database.</summary>
    public Task RefreshAsync() => ViewModel.RefreshAsync();

    private void ProfileButton_Click(object sender, RoutedEventArgs e)
    {
        var menu = ProfileButton.ContextMenu;
        menu.PlacementTarget = ProfileButton;
        menu.Placement = PlacementMode.Top;
        menu.IsOpen = true;
    }

    private void EditProfile_Click(object sender, RoutedEventArgs e) => EditProfileRequested?.Invoke(this, EventArgs.Empty);

    private void SwitchTeams_Click(object sender, RoutedEventArgs e) => SwitchTeamsRequested?.Invoke(this, EventArgs.Empty);

    private void Settings_Click(object sender, RoutedEventArgs e) => SettingsRequested?.Invoke(this, EventArgs.Empty);

    private void ApplyActiveChrome(bool active)
    {
        if (active)
            ProfileButton.SetResourceReference(BackgroundProperty, "ControlFillColorSecondaryBrush");
        else
            ProfileButton.ClearValue(BackgroundProperty);
        NameText.FontWeight = active ? FontWeights.SemiBold : FontWeights.Normal;
    }
}
