namespace ZaltaNix.ViewModels;

/// <summary>Time slice chip above the congress list.</summary>
public enum CongressTimeFilter
{
    /// <summary>
    /// CurrentAndUpcoming is the default slice and includes congresses still running.
    /// </summary>
    CurrentAndUpcoming, // default - congresses still running or starting
    Past,               // strictly-past congresses
    All                 // no time filter
}
