/*
 * Holds the progress, status, error and name of one item in a bulk download. Status drives the
 * boolean flags and a rank used to order the items.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZaltaNix.ViewModels;

public sealed partial class BulkDownloadItemViewModel : ObservableObject
{
    [ObservableProperty] private double _progress;
    [ObservableProperty] private BulkItemStatus _status;
    [ObservableProperty] private string _errorMessage;

    /// <summary>
    /// Init-only, so an item keeps the same Id after it is created.
    /// </summary>
    public int Id { get; init; }

    public bool IsPending => Status == BulkItemStatus.Pending;
    public bool IsDownloading => Status == BulkItemStatus.Downloading;
    public bool IsCompleted => Status == BulkItemStatus.Completed;
    public bool IsFailed => Status == BulkItemStatus.Failed;

    /// <summary>
    /// Items being downloaded rank first, then completed, pending and failed items; any other
    /// status ranks last at 4.
    /// </summary>
    public int SortOrder => Status switch
    {
        BulkItemStatus.Downloading => 0,
        BulkItemStatus.Completed => 1,
        BulkItemStatus.Pending => 2,
        BulkItemStatus.Failed => 3,
        _ => 4
    };

    /// <summary>
    /// SortOrder also depends on Status and is raised here, so bindings to it refresh
    /// on status changes.
    /// </summary>
    partial void OnStatusChanged(BulkItemStatus value)
    {
        // Each flag is computed from Status, so all of them have to be raised whenever Status
        // changes.
        OnPropertyChanged(nameof(IsPending));
        OnPropertyChanged(nameof(IsDownloading));
        OnPropertyChanged(nameof(IsCompleted));
        OnPropertyChanged(nameof(IsFailed));
        OnPropertyChanged(nameof(SortOrder));
    }

    [ObservableProperty] private string _name = string.Empty;
}
