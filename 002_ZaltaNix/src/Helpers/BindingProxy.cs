using System.Windows;

namespace ZaltaNix.Helpers;

/// <summary>
///     Proxy object for binding outside visual tree (e.g. in GridView columns)
/// </summary>
public sealed class BindingProxy : Freezable
{
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register(nameof(Data), typeof(object), typeof(BindingProxy));

    public object Data
    {
        get => GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    /// <summary>
    /// Freezable needs this factory for cloning; the Freezable base lets the proxy inherit a
    /// DataContext outside the visual tree.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
        return new BindingProxy();
    }
}
