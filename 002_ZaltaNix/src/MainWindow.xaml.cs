using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Services;
using ZaltaNix.Views;
using ZaltaNix.Views.Login;
using Wpf.Ui.Controls;
using Wpf.Ui;

namespace ZaltaNix;

public partial class MainWindow : FluentWindow
{
    // Factory for the pages hosted in the root frame (login page, main shell).
    private readonly IShellPageFactory _pages;

    // Last non-minimized WindowState, captured on every StateChanged. Used to
    // restore from minimized and persisted with the window placement on close.
    private WindowState _lastNonMinimizedState;

    public MainWindow(ThemeService themeService, IContentDialogService contentDialogService,
                      ISettingsService settings, IShellPageFactory pages,
                      UserInteractionModeWatcher interactionMode)
    {
        // Stored for the navigation methods; each navigation asks the factory for a fresh page
        // instance.
        _pages = pages;

        // Register with ThemeService BEFORE InitializeComponent.
        themeService.RegisterWindow(this);
        InitializeComponent();

        // Wire the ContentDialogHost BEFORE the first navigation.
        contentDialogService.SetDialogHost(RootContentDialogHost);

        interactionMode.Attach(this);

        // Restore position + size + state from the saved placement BEFORE the
        // first navigation. Returns the restored WindowState as the seed for the
        // StateChanged tracker below.
        _lastNonMinimizedState = MainWindowPlacement.Restore(this, settings);

        // Track the last non-minimized state.
        StateChanged += (_, _) =>
        {
            // Skipping Minimized keeps the value usable both for restoring and for saving, so a
            // session closed while minimized reopens maximized or normal rather than minimized.
            if (WindowState != WindowState.Minimized) _lastNonMinimizedState = WindowState;
        };

        // Persist on close so the next launch lands where this session left off.
        Closing += (_, _) => MainWindowPlacement.Save(this, settings, _lastNonMinimizedState);
    }

    /// <summary>
    /// Restores from minimized (to the last non-minimized state) and brings the
    /// window to the foreground via <see cref="ExistingWindowActivator"/>.
    /// </summary>
    public void RestoreAndActivate()
    {
        // Minimized is never recorded by the StateChanged handler, so the fallback to Normal only
        // applies if the restored placement seed itself was Minimized; restoring to Minimized
        // would leave the window hidden.
        if (WindowState == WindowState.Minimized)
            WindowState = _lastNonMinimizedState == WindowState.Minimized
                ? WindowState.Normal
                : _lastNonMinimizedState;
        // Runs even when the window was not minimized, so a visible but background window is still
        // brought forward.
        ExistingWindowActivator.ActivateOrFlash(this);
    }

    /// <summary>True once the root frame hosts the <see cref="MainShell"/>.</summary>
    internal bool ShowsShell => RootFrame.Content is MainShell;

    /// <summary>The root-frame-hosted <see cref="MainShell"/>, or null when it is
    /// not shown.</summary>
    internal MainShell? TryGetShell() => RootFrame.Content as MainShell;

    /// <summary>
    /// Navigates to the authenticated shell via the page factory.
    /// </summary>
    public void NavigateToShell()
    {
        NavigationLog.To("MainShell", null);
        // Navigating replaces the root frame content, so ShowsShell and TryGetShell reflect this
        // page once the frame has applied the navigation.
        RootFrame.Navigate(_pages.Create<MainShell>());
    }

    /// <summary>
    /// Navigates back to the login page via the page factory.
    /// </summary>
    public void NavigateToLogin()
    {
        NavigationLog.To("LoginPage", null);
        RootFrame.Navigate(_pages.Create<LoginPage>());
    }
}
