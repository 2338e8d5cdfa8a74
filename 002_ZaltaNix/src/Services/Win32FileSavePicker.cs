/*
 * Shows the Win32 save-file dialog and returns the chosen path, or null if the user cancels.
 */
using System.Windows;
using ZaltaNix.Contracts;
using Microsoft.Win32;

namespace ZaltaNix.Services;

/// <summary>
/// <see cref="IFileSavePicker"/> backed by the standard Win32 save-file dialog.
/// </summary>
public sealed class Win32FileSavePicker : IFileSavePicker
{
   /// <summary>
   /// An empty or whitespace filter falls back to all files. The dialog adds the default extension
   /// and asks before overwriting.
   /// </summary>
   public string? ShowSaveDialog(Window? owner, string? initialDirectory, string fileName, string filter, string defaultExt)
   {
      var dialog = new SaveFileDialog
      {
         InitialDirectory = initialDirectory,
         FileName = fileName,
         Filter = string.IsNullOrWhiteSpace(filter) ? "All files (*.*)|*.*" : filter,
         DefaultExt = defaultExt,
         AddExtension = true,
         OverwritePrompt = true,
         CheckPathExists = true
      };

      // With an owner, the dialog is modal to that window. ShowDialog returns true only when the
      // user confirms.
      bool? result = owner is null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
      return result == true ? dialog.FileName : null;
   }
}
