/*
 * Shows a web page in a window through a WebView2 control. The title/URI constructor stores the
 * address and waits for Loaded to start navigation. NavigateAsync first initializes the browser
 * core, then navigates. Closing the window disposes the browser.
 */
using ZaltaNix.Helpers;
using System;
using System.Threading.Tasks;
using GdPicture14;
using ZaltaNix.Contracts;
using Microsoft.Web.WebView2.Core;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content.Viewer.Url
{
    public sealed partial class UrlPresentationWindow : FluentWindow
    {
        private Uri? _source;

        public UrlPresentationWindow()
        {
            InitializeComponent();
            NativeHostResizeInset.Bind(this, Browser);
            Closed += OnClosed;
        }

        /// <summary>
        /// A blank or whitespace title becomes "Link", and the custom title bar shows the same text
        /// as the window title.
        /// </summary>
        public UrlPresentationWindow(string title, Uri source) : this()
        {
            ArgumentNullException.ThrowIfNull(source);
            Title = string.IsNullOrWhiteSpace(title) ? "Link" : title;
            ChromeTitleBar.Title = Title;
            _source = source;
            // Navigation waits for Loaded because the WebView2 control needs to be part of a
            // loaded window before its core can be created.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The handler unsubscribes itself so a second Loaded event does not start navigation
            // again.
            Loaded -= OnLoaded;
            _ = NavigateAsync();
        }

        private async Task NavigateAsync()
        {
            if (_source is null) return;
            try
            {
                // CoreWebView2 is only usable after this await completes, so Navigate must come
                // after it.
                await Browser.EnsureCoreWebView2Async();
                Browser.CoreWebView2.Navigate(_source.AbsoluteUri);
            }
            catch (Exception) { }
        }

        private void OnClosed(object? sender, EventArgs e)
        {
            Closed -= OnClosed;
            try
            {
                Browser.Dispose();
            }
            catch { }
        }
    }
}
