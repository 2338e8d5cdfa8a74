/*
 * Tracks the state of a team switch for a bound overlay: BeginSwitch marks it running and arms a
 * 60-second watchdog, and CompleteSwitchAsync, FailSwitch or Dismiss end it. Every state change
 * runs on the dispatcher's thread through RunOnUi, then raises property-change notifications and
 * StateChanged. Completion is held until the overlay has been up for MinimumDisplaySeconds,
 * measured from _startedUtc. The watchdog clears state only while a switch is still running, so a
 * failure message stays visible until Dismiss or a new BeginSwitch.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace ZaltaNix.Services;

public sealed class TeamSwitchService : INotifyPropertyChanged
{
    /// <summary>
    /// Completion is held back so the overlay stays up at least this long; finishing 2 s after
    /// BeginSwitch waits another 3 s.
    /// </summary>
    public const double MinimumDisplaySeconds = 5;
    public const double TimeoutSeconds = 60;

    private readonly Dispatcher _dispatcher;
    /// <summary>
    /// Token source of the pending watchdog; each BeginSwitch replaces it, and CancelTimeout
    /// cancels, disposes and nulls it.
    /// </summary>
    private CancellationTokenSource? _timeoutCts;
    private DateTime _startedUtc;

    public TeamSwitchService(Dispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? StateChanged;

    public bool IsSwitching
    {
        get => _isSwitching;
        private set
        {
            // Setting the same value raises nothing; IsVisible is also raised because it is
            // derived from this flag.
            if (_isSwitching == value) return;
            _isSwitching = value;
            Raise();
            Raise(nameof(IsVisible));
        }
    }

    public string TargetTeamName
    {
        get => _targetTeamName;
        private set
        {
            if (_targetTeamName == value) return;
            _targetTeamName = value;
            Raise();
        }
    }

    public string? ErrorMessage
    {
        get => _errorMessage;
        private set
        {
            if (_errorMessage == value) return;
            _errorMessage = value;
            Raise();
            Raise(nameof(HasError));
        }
    }

    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    /// <summary>
    /// Stays true after a failure, so the error keeps the overlay shown even though IsSwitching is
    /// false.
    /// </summary>
    public bool IsVisible => IsSwitching || HasError;

    private bool _isSwitching;
    private string _targetTeamName    = string.Empty;
    private string? _errorMessage;

    public void BeginSwitch(string teamName)
    {
        RunOnUi(() =>
        {
            // A blank name falls back to "team"; any other name is trimmed.
            TargetTeamName = string.IsNullOrWhiteSpace(teamName) ? "team" : teamName.Trim();
            ErrorMessage = null;
            IsSwitching = true;
            _startedUtc = DateTime.UtcNow;
            StartTimeout();
            StateChanged?.Invoke(this, EventArgs.Empty);
        });
    }

    public void FailSwitch(string message)
    {
        // Cancelling first stops the watchdog from later resetting and wiping the error set below.
        CancelTimeout();
        RunOnUi(() =>
        {
            ErrorMessage = string.IsNullOrWhiteSpace(message) ? "Team switch failed." : message;
            IsSwitching = false;
            StateChanged?.Invoke(this, EventArgs.Empty);
        });
    }

    public async Task CompleteSwitchAsync()
    {
        CancelTimeout();

        // If BeginSwitch never ran, _startedUtc is DateTime.MinValue, elapsed is huge and no delay
        // happens.
        var elapsed = DateTime.UtcNow - _startedUtc;
        var remainingSeconds = MinimumDisplaySeconds - elapsed.TotalSeconds;
        if (remainingSeconds > 0)
            await Task.Delay(TimeSpan.FromSeconds(remainingSeconds)).ConfigureAwait(false);

        // After ConfigureAwait(false) the code may be on a pool thread, so the reset is marshalled
        // back to the UI thread.
        RunOnUi(() =>
        {
            Reset();
            StateChanged?.Invoke(this, EventArgs.Empty);
        });
    }

    public void Dismiss()
    {
        CancelTimeout();
        RunOnUi(() =>
        {
            Reset();
            StateChanged?.Invoke(this, EventArgs.Empty);
        });
    }

    private void Reset()
    {
        IsSwitching = false;
        TargetTeamName = string.Empty;
        ErrorMessage = null;
    }

    private void StartTimeout()
    {
        CancelTimeout();
        _timeoutCts = new CancellationTokenSource();
        var token = _timeoutCts.Token;

        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(TimeoutSeconds), token).ConfigureAwait(false);
                // Covers a cancel that lands just as the delay completes.
                if (token.IsCancellationRequested) return;

                RunOnUi(() =>
                {
                    // A switch already completed, failed or dismissed is left untouched, so an
                    // error message survives the timeout.
                    if (!IsSwitching) return;
                    Reset();
                    StateChanged?.Invoke(this, EventArgs.Empty);
                });
            }
            catch (OperationCanceledException)
            {
                // Normal path — switch finished before the watchdog.
            }
        }, token);
    }

    private void CancelTimeout()
    {
        try { _timeoutCts?.Cancel(); }
        catch { /* disposed */ }
        _timeoutCts?.Dispose();
        _timeoutCts = null;
    }

    private void RunOnUi(Action action)
    {
        // Invoke is synchronous, so a background caller blocks until the state change has run on
        // the UI thread.
        if (_dispatcher.CheckAccess())
            action();
        else
            _dispatcher.Invoke(action);
    }

    private void Raise([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
