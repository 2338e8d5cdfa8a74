/*
 * Drives an assignable WPF Frame by page key, page type or Page instance, plus back navigation.
 */
using System.Windows.Controls;

namespace ZaltaNix.Contracts;

public interface INavigationService
{
    Frame? Frame { get; set; }
    bool NavigateTo(string pageKey, object? parameter = null);
    bool NavigateTo(Type pageType, object? parameter = null);
    bool NavigateTo(Page page);
    bool GoBack();
    bool CanGoBack { get; }
}
