using System.Windows;

namespace ZaltaNix.Services;

/// <summary>
/// Tracks presentation windows by PresentationId so that repeated Open
/// calls for the same activation focus the existing window rather than
/// stacking new ones. Also tracks the local web server bound to each
/// window so (1) the per-presentation /api/reload-css endpoint can find
/// it, and (2) the app can stop the listener when the window closes —
/// otherwise `await using` on the URL path would tear down the
/// customer's server the moment StartPresentationUrl returned.
/// </summary>
public sealed class PresentationWindowManager
{
    /// <summary>
    /// Internal snapshot of an open presentation. Kept as a single struct
    /// (rather than parallel dictionaries) so SessionId, the web server, and
    /// the viewer-vs-URL distinction can't drift out of sync under the lock.
    /// </summary>
    private readonly record struct OpenEntry(Window Window, string SessionId, PresentationWebServer? WebServer, bool IsViewer);

    private readonly Dictionary<int, OpenEntry> _open = new();
    private readonly object _lock = new();

    private static PresentationWindowManager? _instance;
    /// <summary>
    /// The lazy initializer is not locked, so the first access should come from one thread.
    /// </summary>
    public static PresentationWindowManager Instance => _instance ??= new PresentationWindowManager();

    /// <summary>True if a presentation registered as the viewer is open.</summary>
    public bool HasOpenPresentations
    {
        // Only entries added via Register count; RegisterUrl windows never make this true.
        get { lock (_lock) { foreach (var e in _open.Values) if (e.IsViewer) return true; return false; } }
    }

    public int OpenCount { get { lock (_lock) return _open.Count; } }

    /// <summary>SessionId of the open presentation, or null if that id isn't open.</summary>
    public string? GetSessionId(int presentationId)
    {
        lock (_lock) return _open.TryGetValue(presentationId, out var e) ? e.SessionId : null;
    }

    public bool IsOpen(int presentationId) { lock (_lock) return _open.ContainsKey(presentationId); }

    /// <summary>The window for an open presentation, or null. Used to close the old one
    /// after Rebind (reactivation) so the playback session restarts clean.</summary>
    public Window? TryGetWindow(int presentationId) { lock (_lock) return _open.TryGetValue(presentationId, out var e) ? e.Window : null; }

    /// <summary>Register a presentation window. Optionally also tracks
    /// the web server so reload-css can locate it and tear-down can
    /// stop it deterministically when the window closes.</summary>
    public void Register(int presentationId, Window window, string sessionId, PresentationWebServer? webServer = null)
    {
        Add(presentationId, window, sessionId, webServer, isViewer: true);
    }

    /// <summary>Register a window opened via a local URL (PDF / unsupported / no-assets fallback).
    /// It has no embedded GenHTTP server and is NOT the Library viewer, so HasOpenPresentations
    /// (which drives update deferral) is deliberately left false.</summary>
    public void RegisterUrl(int presentationId, Window window, string sessionId)
    {
        Add(presentationId, window, sessionId, null, isViewer: false);
    }

    private void Add(int presentationId, Window window, string sessionId, PresentationWebServer? webServer, bool isViewer)
    {
        // Registering an id that is already open replaces its entry without stopping the previous
        // entry's web server.
        lock (_lock) _open[presentationId] = new OpenEntry(window, sessionId, webServer, isViewer);
    }

    /// <summary>Raised (with the removed PresentationId) whenever a window is unregistered.
    /// Lets the Library grid refresh its "Open" badges without polling.</summary>
    public event Action<int>? PresentationClosed;

    /// <summary>Re-key an open presentation to a new PresentationId (reactivation). The window
    /// stays open. Updates the SessionId (so the new activation's QR keeps working) and drops the old
    /// id's webServer reference — the new activation's server instance registers its own.</summary>
    public void Rebind(int fromPresentationId, int toPresentationId, string sessionId)
    {
        lock (_lock)
        {
            // An unknown source id is a silent no-op.
            if (!_open.TryGetValue(fromPresentationId, out var e)) return;
            // Stop runs while the lock is held, so other manager calls wait until it returns.
            e.WebServer?.Stop();                 // tear down the old instance's streaming loops
            _open.Remove(fromPresentationId);
            // The new entry keeps the same window but has no server until the new activation
            // registers one; an entry already under the target id is overwritten.
            _open[toPresentationId] = e with { SessionId = sessionId, WebServer = null };
        }
    }

    public void Unregister(int presentationId)
    {
        lock (_lock)
        {
            if (!_open.TryGetValue(presentationId, out var e)) return;
            e.WebServer?.Stop();                 // deterministic listener teardown
            _open.Remove(presentationId);
        }
        // Raised outside the lock so handlers can call back into the manager without deadlocking.
        PresentationClosed?.Invoke(presentationId);
    }

    public IReadOnlyList<int> OpenPresentationIds { get { lock (_lock) return _open.Keys.ToList(); } }

    public void CloseAll()
    {
        List<(Window Window, PresentationWebServer? WebServer)> copy;
        lock (_lock)
        {
            // The snapshot is taken and the map emptied under the lock, so Close handlers that
            // call Unregister find nothing and return early.
            copy = _open.Values.Select(e => (e.Window, e.WebServer)).ToList();
            _open.Clear();
        }
        // PresentationClosed is not raised for windows closed here.
        foreach (var (win, server) in copy)
        {
            server?.Stop();                      // tear down listener + streaming loops before close
            // Exceptions from Close are swallowed so one failing window doesn't stop the rest from
            // closing.
            try { win.Close(); } catch { /* window may already be closing */ }
        }
    }
}
