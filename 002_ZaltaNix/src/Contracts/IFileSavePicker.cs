using System.Windows;

namespace ZaltaNix.Contracts;

/// <summary>
/// View-models depend on this instead of the WPF dialog type, so tests can supply a fake.
/// </summary>
public interface IFileSavePicker
{
    /// <summary>
    /// Shows a save-file dialog and returns the chosen path, or <c>null</c> if the user cancelled.
    /// Kept abstract so view-models stay decoupled from WPF's <c>Microsoft.Win32.SaveFileDialog</c>
    /// and so the call surface stays minimal — callers get a path or nothing.
    /// </summary>
    string? ShowSaveDialog(Window owner, string? initialDirectory, string fileName, string filter, string? defaultExt);
}
