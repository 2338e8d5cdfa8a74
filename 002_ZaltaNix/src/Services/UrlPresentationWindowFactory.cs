/*
 * Creates, without showing, a UrlPresentationWindow for the given title and source.
 */
using System.Windows;
using ZaltaNix.Contracts;
using ZaltaNix.Views.Content.Viewer.Url;

namespace ZaltaNix.Services;

public sealed class UrlPresentationWindowFactory : IUrlPresentationWindowFactory
{
    public Window Create(string title, Uri source)
    {
        return new UrlPresentationWindow(title, source);
    }
}
