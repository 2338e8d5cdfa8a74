using System;
using ZaltaNix.Contracts;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace ZaltaNix.Services;

/// <summary>
/// DI-aware <see cref="IShellPageFactory"/> backed by the host's
/// <see cref="IServiceProvider"/>. Prefers a service-provider resolved instance (so
/// pages with constructor-injected services get them), and
/// falls back to <see cref="Activator.CreateInstance(Type)"/> for pages
/// with parameterless ctors.
/// </summary>
public sealed class ShellPageFactory : IShellPageFactory
{
    private readonly IServiceProvider _services;

    public ShellPageFactory(IServiceProvider services)
    {
        _services = services;
    }

    public TPage Create<TPage>() where TPage : Page => (TPage)Create(typeof(TPage));

    public Page Create(Type pageType)
    {
        ArgumentNullException.ThrowIfNull(pageType);
        if (!typeof(Page).IsAssignableFrom(pageType))
            throw new ArgumentException($"Type {pageType.Name} is not a Page.", nameof(pageType));

        // A DI registration takes priority, so its lifetime and constructor injection apply.
        // Activator is used only when nothing is registered.
        if (_services.GetService(pageType) is Page fromDi)
            return fromDi;

        try
        {
            // A parameterless constructor that does not exist surfaces as MissingMethodException
            // and is rewrapped with registration guidance.
            return (Page)Activator.CreateInstance(pageType)!;
        }
        catch (MissingMethodException ex)
        {
            throw new InvalidOperationException(
                $"Page '{pageType.FullName}' is not registered in DI and has no public parameterless constructor. " +
                $"Register it with services.AddTransient<{pageType.Name}>() and inject dependencies via the page ctor (MLWIN-299).",
                ex);
        }
    }
}
