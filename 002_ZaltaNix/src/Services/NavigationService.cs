/*
 * Keeps a map from string keys to page types and drives a single WPF Frame, which callers must
 * assign through the Frame property before navigating. String keys resolve to types, and types are
 * created by reflection. Each navigation or back step is recorded through NavigationLog first. If
 * no Frame is set, navigation logs a warning and returns false instead of throwing.
 */
using System.Windows.Controls;
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Helpers.Logging;

namespace ZaltaNix.Services;

public sealed class NavigationService : INavigationService
{
    private readonly ILogger<NavigationService> _logger;
    /// <summary>
    /// RegisterPage fills this map by indexer assignment, so registering an existing key replaces
    /// the type stored under it.
    /// </summary>
    private readonly Dictionary<string, Type> _pages = [];

    public NavigationService(ILogger<NavigationService> logger)
    {
        _logger = logger;
    }

    public Frame? Frame { get; set; }

    public bool CanGoBack => Frame?.CanGoBack == true;

    public void RegisterPage(string key, Type pageType)
    {
        _pages[key] = pageType;
    }

    public bool NavigateTo(string pageKey, object? parameter = null)
    {
        if (_pages.TryGetValue(pageKey, out var pageType))
            return NavigateTo(pageType, parameter);

        _logger.LogWarning("NavigateTo unknown page key {PageKey}", pageKey);
        return false;
    }

    public bool NavigateTo(Type pageType, object? parameter = null)
    {
        if (Frame is null)
        {
            _logger.LogWarning("NavigateTo {PageType} with null Frame", pageType.Name);
            return false;
        }

        NavigationLog.To(pageType, null);
        // Activator.CreateInstance needs a public parameterless constructor on the page type;
        // without one it throws out of this method instead of returning false.
        var page = Activator.CreateInstance(pageType);
        return Frame.Navigate(page, parameter);
    }

    public bool NavigateTo(Page page)
    {
        ArgumentNullException.ThrowIfNull(page);

        if (Frame is null)
        {
            _logger.LogWarning("NavigateTo instance {PageType} with null Frame", page.GetType().Name);
            return false;
        }

        NavigationLog.To(page.GetType(), null);
        return Frame.Navigate(page);
    }

    public bool GoBack()
    {
        if (!CanGoBack)
            return false;

        NavigationLog.Back(null);
        Frame?.GoBack();
        return true;
    }
}
