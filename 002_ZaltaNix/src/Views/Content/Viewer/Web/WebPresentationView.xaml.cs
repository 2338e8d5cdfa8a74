/*
 * Shows presentation content for a view model in a WebView2 control, loading either a remote URL
 * or a local folder served under a virtual host name. Each load, whether from Loaded or Reload,
 * first waits for the browser core. It then rewrites the user agent, attaches the navigation,
 * pop-up and download handlers once, and re-registers the document-start scripts before
 * navigating. Each navigation, pop-up and download whose URI parses as absolute is offered to
 * TryHandleNavigation, which decides whether it goes ahead. When the view model reports a local
 * web server, a script swaps window.localStorage for an in-memory store mirrored to that server.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.Content.Viewer.Web;

public partial class WebPresentationView : UserControl
{
    private readonly PresentationViewerViewModel _viewModel;
    /// <summary>
    /// Keeps the CoreWebView2 handlers from being attached twice, since NavigateAsync runs on every
    /// Loaded and every Reload; reset on Unloaded so a later Loaded attaches them again.
    /// </summary>
    private bool _navigationHooked;

    /// <summary>
    /// Per-URI decision: true lets the request go ahead and opens pop-ups in this view, false
    /// cancels it; when null, navigations and downloads go ahead and pop-ups are dropped.
    /// </summary>
    public Func<Uri, bool>? TryHandleNavigation { get; set; }

    public WebPresentationView(PresentationViewerViewModel viewModel)
    {
        _viewModel = viewModel;
        InitializeComponent();
        // Loaded can fire again if the control is re-added to the visual tree, and each time the
        // whole load sequence reruns.
        Loaded     += async (_, _) => await NavigateAsync();
        Unloaded   += (_, _) => UnhookNavigation();
    }

    /// <summary>
    /// The returned task is discarded; NavigateAsync catches its own exceptions, so nothing is left
    /// unobserved.
    /// </summary>
    public void Reload() => _ = NavigateAsync();

    private async Task NavigateAsync()
    {
        try
        {
            // CoreWebView2 stays null until this completes, so every later step depends on it.
            await HtmlViewer.EnsureCoreWebView2Async();

            ApplyPresentationUserAgent();
            HookNavigation();

            // Scripts are registered before Navigate so they already run when the new document is
            // created.
            await InjectDocumentCreatedScriptsAsync();

            // ContentUrl wins over LocalFilePath; if both are empty nothing is loaded, though
            // handlers and scripts are still set up.
            if (!string.IsNullOrEmpty(_viewModel.ContentUrl))
            {
                HtmlViewer.CoreWebView2.Navigate(_viewModel.ContentUrl!);
            }
            else if (!string.IsNullOrEmpty(_viewModel.LocalFilePath))
            {
                // Maps the folder to a host name so the page loads over http and its relative URLs
                // resolve inside that folder; DenyCors refuses cross-origin access to these
                // resources.
                HtmlViewer.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    "zaltanix-content.local",
                    _viewModel.LocalFilePath,
                    Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.DenyCors);
                // The entry page is always index.html at the root of the mapped folder.
                HtmlViewer.CoreWebView2.Navigate(
                    "http://zaltanix-content.local/index.html");
            }
        }
        catch (Exception ex)
        {
            // Any failure only reaches debug output and leaves the view blank.
            Debug.WriteLine($"[WebPresentationView] {ex.Message}");
        }
    }

    private void HookNavigation()
    {
        // The null check lets this run safely before the core has been created.
        if (_navigationHooked || HtmlViewer.CoreWebView2 is null) return;
        HtmlViewer.CoreWebView2.NewWindowRequested   += OnNewWindowRequested;
        HtmlViewer.CoreWebView2.NavigationStarting   += OnNavigationStarting;
        HtmlViewer.CoreWebView2.DownloadStarting     += OnDownloadStarting;
        _navigationHooked = true;
    }

    private void UnhookNavigation()
    {
        // Does nothing when the handlers were never attached or the core never came up.
        if (!_navigationHooked || HtmlViewer.CoreWebView2 is null) return;
        HtmlViewer.CoreWebView2.NewWindowRequested   -= OnNewWindowRequested;
        HtmlViewer.CoreWebView2.NavigationStarting   -= OnNavigationStarting;
        HtmlViewer.CoreWebView2.DownloadStarting     -= OnDownloadStarting;
        _navigationHooked = false;
    }

    private void OnNewWindowRequested(
        object? sender,
        Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs e)
    {
        // Setting Handled stops WebView2 from opening a separate window in every case; an approved
        // URI loads in this same view, and a rejected or unparsable one is dropped.
        e.Handled = true;
        if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out var uri)) return;
        if (TryHandleNavigation?.Invoke(uri) is true)
            HtmlViewer.CoreWebView2.Navigate(uri.AbsoluteUri);
    }

    private void OnNavigationStarting(
        object? sender,
        Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e)
    {
        // Unparsable URIs are let through, and only an explicit false cancels, so a null callback
        // allows every navigation.
        if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out var uri)) return;
        if (TryHandleNavigation?.Invoke(uri) is false)
            e.Cancel = true;
    }

    private void OnDownloadStarting(
        object? sender,
        Microsoft.Web.WebView2.Core.CoreWebView2DownloadStartingEventArgs e)
    {
        // Uses the same rule as navigation, applied to the download's source URI.
        if (!Uri.TryCreate(e.DownloadOperation.Uri, UriKind.Absolute, out var uri)) return;
        if (TryHandleNavigation?.Invoke(uri) is false)
            e.Cancel = true;
    }

    private void ApplyPresentationUserAgent()
    {
        var settings = HtmlViewer.CoreWebView2.Settings;
        // Builds the new agent from the value currently set, which after a reload is the one
        // written by the previous call.
        settings.UserAgent = PresentationWebViewUserAgent.WithPlatformToken(settings.UserAgent);
    }

    /// <summary>
    /// Holds the ids WebView2 returns for each registered document-created script, so they can be
    /// removed before registering again.
    /// </summary>
    private readonly List<string> _injectedScriptIds = [];

    private void ClearInjectedScripts()
    {
        foreach (var id in _injectedScriptIds)
            HtmlViewer.CoreWebView2.RemoveScriptToExecuteOnDocumentCreated(id);
        _injectedScriptIds.Clear();
    }

    private async Task AddDocumentCreatedScriptAsync(string source)
    {
        var id = await HtmlViewer.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(source);
        _injectedScriptIds.Add(id);
    }

    private async Task InjectDocumentCreatedScriptsAsync()
    {
        // Removing earlier registrations first keeps each reload from stacking copies that would
        // all run on every new document.
        ClearInjectedScripts();

        // Scripts run at document start in the order they were registered, so this flag and the
        // loopback script come before the localStorage shim.
        await AddDocumentCreatedScriptAsync("window.IS_ZALTANIX_WINDOWS_APP = true;");

        if (!string.IsNullOrEmpty(_viewModel.LoopbackSecret))
        {
            // Registered only when a secret is present; an empty or null secret adds no script.
            await AddDocumentCreatedScriptAsync(PresentationLoopbackAuth.DocumentStartScript(_viewModel.LoopbackSecret));
        }

        // The prefetch and the storage shim apply only to content from the local web server.
        if (!_viewModel.IsLocalWebServer) return;

        // The JSON is spliced raw into script text, so it must be a valid JavaScript expression;
        // the shim reads it as an array of objects with key and value.
        var prefetchJson = await _viewModel.GetLocalStoragePrefetchJsonAsync();
        await AddDocumentCreatedScriptAsync($"window.__ML_LS_PREFETCH__ = {prefetchJson};");
        // Document-start shim that replaces window.localStorage with an in-memory Map kept in step
        // with the local server. It seeds the Map from native storage, then lets prefetched
        // entries overwrite it. Native keys absent from the prefetch are posted to the server and
        // removed natively only after the post succeeds. Native keys already in the prefetch are
        // then removed natively; reads never wait on the network, since they are served from the
        // Map. Writes update the Map first and post in the background, with
        // failures ignored.
        await AddDocumentCreatedScriptAsync("""
(function() {
    var BASE_URL = '/zaltanix/api/localstorage';
    var _nativeGetItem    = Storage.prototype.getItem.bind(localStorage);
    var _nativeRemoveItem = Storage.prototype.removeItem.bind(localStorage);
    var _nativeClear      = Storage.prototype.clear.bind(localStorage);
    var _nativeLength     = function() { return localStorage.length; };
    var _nativeKey        = Storage.prototype.key.bind(localStorage);
    var store = new Map();
    var nativeLen = 0;
    try { nativeLen = _nativeLength(); } catch(e) {}
    for (var i = 0; i < nativeLen; i++) {
        var k = _nativeKey(i);
        if (k !== null) store.set(k, _nativeGetItem(k));
    }
    var prefetch = window.__ML_LS_PREFETCH__ || [];
    for (var j = 0; j < prefetch.length; j++) {
        store.set(prefetch[j].key, prefetch[j].value);
    }
    var prefetchKeys = new Set(prefetch.map(function(e) { return e.key; }));
    var syncedKeys = [];
    for (var m = 0; m < nativeLen; m++) {
        var nk = _nativeKey(m);
        if (nk !== null && !prefetchKeys.has(nk)) {
            (function(key, val) {
                fetch(BASE_URL, {
                    method: 'POST',
                    headers: { 'Content-Type': 'application/json' },
                    body: JSON.stringify({ key: key, value: val })
                }).then(function(r) { if (r.ok) { try { _nativeRemoveItem(key); } catch(e) {} } }).catch(function() {});
            })(nk, _nativeGetItem(nk));
        } else if (nk !== null) {
            syncedKeys.push(nk);
        }
    }
    for (var s = 0; s < syncedKeys.length; s++) {
        try { _nativeRemoveItem(syncedKeys[s]); } catch(e) {}
    }
    var proxy = {
        getItem: function(key) { return store.has(String(key)) ? store.get(String(key)) : null; },
        setItem: function(key, value) {
            var k = String(key), v = String(value);
            store.set(k, v);
            fetch(BASE_URL, {
                method: 'POST',
                headers: { 'Content-Type': 'application/json' },
                body: JSON.stringify({ key: k, value: v })
            }).catch(function() {});
        },
        removeItem: function(key) {
            var k = String(key);
            store.delete(k);
            try { _nativeRemoveItem(k); } catch(e) {}
            fetch(BASE_URL + '/item?key=' + encodeURIComponent(k), { method: 'DELETE' }).catch(function() {});
        },
        clear: function() {
            store.clear();
            try { _nativeClear(); } catch(e) {}
            fetch(BASE_URL, { method: 'DELETE' }).catch(function() {});
        },
        get length() { return store.size; },
        key: function(index) {
            var keys = Array.from(store.keys());
            return (index >= 0 && index < keys.length) ? keys[index] : null;
        }
    };
    var handler = {
        get: function(target, prop) {
            if (prop in target) return target[prop];
            if (typeof prop === 'string') return store.get(prop) !== undefined ? store.get(prop) : undefined;
            return undefined;
        },
        set: function(target, prop, value) {
            if (prop in target) { target[prop] = value; return true; }
            if (typeof prop === 'string') {
                var v = String(value);
                store.set(prop, v);
                fetch(BASE_URL, {
                    method: 'POST',
                    headers: { 'Content-Type': 'application/json' },
                    body: JSON.stringify({ key: prop, value: v })
                }).catch(function() {});
                return true;
            }
            return false;
        },
        has: function(target, prop) { return (prop in target) || store.has(prop); }
    };
    var wrapped = typeof Proxy !== 'undefined' ? new Proxy(proxy, handler) : proxy;
    try {
        Object.defineProperty(window, 'localStorage', { get: function() { return wrapped; }, configurable: true });
    } catch(e) {
        window.localStorage = wrapped;
    }
})();
""");
    }
}
