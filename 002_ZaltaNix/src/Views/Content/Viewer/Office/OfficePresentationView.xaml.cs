/*
 * Shows a file's name and opens the file in the program the shell links to it, either at once or
 * from the Open button.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ZaltaNix.Views.Content.Viewer.Office;

public partial class OfficePresentationView : UserControl
{
    private readonly string _localPath;

    public OfficePresentationView(string localPath, bool autoLaunch = true)
    {
        _localPath = localPath;
        InitializeComponent();
        FileNameText.Text = string.IsNullOrEmpty(localPath)
            ? "File not available."
            : Path.GetFileName(localPath);

        // Auto-launch needs a non-empty path that exists. The Open button skips these checks and
        // relies on the catch in Launch.
        if (autoLaunch && !string.IsNullOrEmpty(localPath) && File.Exists(localPath))
            Launch();
    }

    private void OpenFile_Click(object sender, RoutedEventArgs e) => Launch();

    private void Launch()
    {
        try
        {
            // UseShellExecute hands the path to the shell, which picks the app. Any failure shows
            // a warning box instead of throwing.
            var psi = new ProcessStartInfo(_localPath) { UseShellExecute = true };
            Process.Start(psi);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Could not open file in Office:\n{ex.Message}",
                "Open failed", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
