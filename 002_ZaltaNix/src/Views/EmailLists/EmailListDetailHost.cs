using System;
using System.Threading.Tasks;

namespace ZaltaNix.Views.EmailLists;

/// <summary>Parent surface callbacks when the detail editor is embedded in the full-page split view.</summary>
public sealed class EmailListDetailHost
{
  /// <summary>
  /// Run after a successful save, and after a change on the members page.
  /// </summary>
  public required Func<Task> OnUpdated { get; init; }
  public required Func<Task> OnDeleted { get; init; }
  /// <summary>
  /// Receives the id of the new list so the parent surface can show the copy.
  /// </summary>
  public required Func<int, Task> OnCopied { get; init; }
}
