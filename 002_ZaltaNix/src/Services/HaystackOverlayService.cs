using System.Diagnostics;
using System.Windows;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.ViewModels;
using ZaltaNix.Views.Haystack;

namespace ZaltaNix.Services;

/// <summary>
/// Owns the single Haystack assistant window. Unlike a modal dialog, this
/// window is non-modal and is brought forward when its owner is activated.
///
/// The same <see cref="HaystackViewModel"/> instance is reused when the
/// assistant is restored after intentional UI concealment (e.g. composing an
/// email), so an answer is not lost just because the window was hidden.
/// </summary>
public sealed class HaystackOverlayService
{
    private readonly ISettingsService _settings;
    private HaystackViewModel? _viewModel;
    private HaystackWindow? _window;
    private Window? _owner;
    private bool _restoreAfterCompose;
    private bool _closingForHandoff;

    public HaystackOverlayService(ISettingsService settings)
    {
        _settings = settings;
    }

    public bool CanOpen => _settings.CanUseHaystack;

    /// <summary>
    /// The currently bound assistant ViewModel, or null when no conversation is
    /// active.
    /// </summary>
    public HaystackViewModel? ActiveViewModel => _viewModel;

    public bool IsOpen => _window is { IsVisible: true };

    public void Open(Window? owner)
    {
        if (!CanOpen)
            return;

        _owner = owner ?? Application.Current?.MainWindow;
        _viewModel ??= App.GetService<HaystackViewModel>();
        // Fire-and-forget; runs on every Open, including when an already loaded window is only
        // activated.
        _ = _viewModel.InitializeAsync();

        // A loaded window is reused, so at most one assistant window exists at a time.
        if (_window is { IsLoaded: true })
        {
            _window.Activate();
            return;
        }

        _window = new HaystackWindow(_viewModel, this) { Owner = _owner };
        _window.Closed += OnWindowClosed;
        HookOwner();
        _window.Show();
        _window.Activate();
    }

    /// <summary>
    /// Closes for a user-initiated open from another entry point, so the fresh
    /// window does not restore stale state.
    /// </summary>
    public void CloseForOpen()
    {
        _restoreAfterCompose = false;
        // Dropped before closing so the Closed handler cannot keep it and the next Open resolves a
        // new ViewModel.
        _viewModel = null;
        CloseWindow();
    }

    /// <summary>
    /// Closes for intentional UI concealment (composing an email). The live
    /// ViewModel is kept and the window is restored after navigation returns.
    /// </summary>
    public void CloseForCompose()
    {
        // Restore is only worth it when there is an answer to show; an empty conversation is
        // simply closed.
        _restoreAfterCompose = _viewModel?.HasAnswer ?? false;
        CloseWindow();
    }

    /// <summary>
    /// Reopens the assistant if it was closed for compose and the current
    /// navigation is not still part of the compose flow.
    /// </summary>
    public void TryRestoreAfterCompose(object? navigatedPage)
    {
        if (!_restoreAfterCompose)
            return;

        // Navigation inside the compose shell keeps the flag set, so restore waits until the user
        // leaves the compose flow.
        if (navigatedPage is not null && IsComposeStack(navigatedPage))
            return;

        // The answer may have been cleared while hidden; drop the pending restore instead of
        // reopening an empty assistant.
        if (_viewModel?.HasAnswer != true)
        {
            _restoreAfterCompose = false;
            return;
        }

        _restoreAfterCompose = false;
        var owner = _owner ?? Application.Current?.MainWindow;
        Open(owner);
    }

    public void OpenHelp()
    {
        try
        {
            Process.Start(new ProcessStartInfo("https://help.example/article/329-what-is-the-ai-assistant") { UseShellExecute = true });
        }
        catch { }
    }

    private void CloseWindow()
    {
        if (_window is null)
            return;

        // Set before Close so the synchronous Closed handler and any owner activation during close
        // see a handoff and keep the ViewModel alive.
        _closingForHandoff = true;
        var window = _window;
        // Cleared before Close so Open calls made while the window is closing build a new window
        // rather than reuse this one.
        _window = null;
        UnhookOwner();
        window.Close();
        _closingForHandoff = false;
    }

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        if (sender is Window window)
            window.Closed -= OnWindowClosed;

        _window = null;
        UnhookOwner();

        // Keep the ViewModel alive for compose handoff; release it for normal
        // user-initiated closes so the next open starts fresh.
        if (!_closingForHandoff && !_restoreAfterCompose)
            _viewModel = null;
    }

    private void HookOwner()
    {
        if (_owner is null)
            return;

        // Removing first keeps a single subscription when the same owner is hooked again.
        _owner.Activated -= OnOwnerActivated;
        _owner.Activated += OnOwnerActivated;
    }

    private void UnhookOwner()
    {
        if (_owner is null)
            return;

        _owner.Activated -= OnOwnerActivated;
    }

    private void OnOwnerActivated(object? sender, EventArgs e)
    {
        // Ignores owner activation raised while the window is being closed deliberately.
        if (_closingForHandoff)
            return;

        if (_window is not null && _window.IsVisible)
            _window.Activate();
    }

    private static bool IsComposeStack(object page) =>
        EmailComposeNavigation.IsComposeShellPage(page);
}
