/*
 * Declares creation of a WPF Window from a title string and a source Uri.
 */
using System;
using System.Windows;

namespace ZaltaNix.Contracts;

public interface IUrlPresentationWindowFactory
{
    Window Create(string title, Uri source);
}
