/*
 * Contract for running automatic or manual update checks, optionally owned by a WPF window.
 */
using System.Windows;

namespace ZaltaNix.Contracts;

public interface IAppUpdateCoordinator
{
    bool IsBusy { get; }

    Task RunAutoCheckAsync(Window? owner = null);

    Task RunManualCheckAsync(Window? owner = null);
}
