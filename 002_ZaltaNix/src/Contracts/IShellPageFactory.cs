/*
 * Declares creation of WPF pages either by a generic type constrained to Page or by a runtime
 * Type.
 */
using System;
using System.Windows.Controls;

namespace ZaltaNix.Contracts;

public interface IShellPageFactory
{
    TPage Create<TPage>() where TPage : Page;
    Page Create(Type pageType);
}
