/*
 * Turns catalog labels into a de-duplicated list of (presentation id, label id) pairs. It also
 * reports whether any label carried a presentation id list at all; a label with an id of 0 or less
 * still sets that flag but adds no rows.
 */
namespace ZaltaNix.Helpers;

using System.Collections.Generic;

using ZaltaNix.Models.Responses;

/// <summary>
/// Presentation↔label junction rows built from the catalog's labels.
/// </summary>
public static class PresentationLabelJunctions
{
    public static Catalog FromCatalog(IEnumerable<LabelResponse> labels)
    {
        // Holds the pairs already emitted, so a label listing presentation 2 twice yields one row;
        // row order follows first appearance.
        var seen = new HashSet<(int PresentationId, int LabelId)>();
        var rows = new List<(int PresentationId, int LabelId)>();
        var includes = false;

        foreach (var label in labels)
        {
            if (label.PresentationIds == null)
                continue;
            includes = true;
            if (label.Id <= 0)
                continue;
            foreach (var pid in label.PresentationIds)
            {
                if (pid <= 0)
                    continue;
                if (seen.Add((pid, label.Id)))
                    rows.Add((pid, label.Id));
            }
        }

        return new Catalog(rows, includes);
    }

    public readonly record struct Catalog(List<(int PresentationId, int LabelId)> Rows, bool IncludesIds);
}
