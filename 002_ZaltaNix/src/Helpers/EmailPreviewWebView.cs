using System.Windows;
using Microsoft.Web.WebView2.Wpf;

namespace ZaltaNix.Helpers;

/// <summary>
/// Attached <c>Html</c> for the WebView2 that shows an email preview: the bound HTML is loaded as an inert
/// document (<see cref="EmailHtmlPreview"/>), link navigation is refused and the 600px layout is zoomed to
/// the view's width.
/// </summary>
public static class EmailPreviewWebView
{
    public static readonly DependencyProperty HtmlProperty = DependencyProperty.RegisterAttached(
        "Html", typeof(string), typeof(EmailPreviewWebView), new PropertyMetadata(null, OnHtmlChanged));

    private static readonly DependencyProperty IsPreparedProperty = DependencyProperty.RegisterAttached(
        "IsPrepared", typeof(bool), typeof(EmailPreviewWebView), new PropertyMetadata(false));

    public static string? GetHtml(DependencyObject element) => (string?)element.GetValue(HtmlProperty);

    public static void SetHtml(DependencyObject element, string? value) => element.SetValue(HtmlProperty, value);

    private static async void OnHtmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not WebView2 view)
            return;

        try
        {
            await view.EnsureCoreWebView2Async();
            if (!(bool)view.GetValue(IsPreparedProperty))
            {
                view.SetValue(IsPreparedProperty, true);
                view.CoreWebView2.NavigationStarting += (_, args) =>
                    args.Cancel = !EmailHtmlPreview.ShouldAllowNavigation(args.Uri);
                view.SizeChanged += (_, _) => FitZoom(view);
                await view.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(EmailHtmlPreview.InertScript);
            }

            // Reads the value again: a newer one may have been bound while the awaits ran.
            view.NavigateToString(EmailHtmlPreview.EnsureDocument(GetHtml(view) ?? string.Empty));
            FitZoom(view);
        }
        catch (Exception)
        {
            // No WebView2 runtime (or the view closed meanwhile): the preview pane stays empty.
        }
    }

    private static void FitZoom(WebView2 view)
    {
        if (EmailHtmlPreview.TryZoomFactor(view.ActualWidth, out var zoom))
            view.ZoomFactor = zoom;
    }
}
