/*
 * Lists what must be dealt with before a presentation opens, in a fixed order. InternalUseOnly
 * comes first when the presentation is flagged, then OpenInstructions when the service says the
 * instructions should show for this id and frequency. An empty list means there is no gate.
 */
namespace ZaltaNix.Helpers;

using System;
using System.Collections.Generic;

using ZaltaNix.Data.Entities;
using ZaltaNix.Models;
using ZaltaNix.Services;

public static class PresentationOpenGates
{
    public static IReadOnlyList<PresentationOpenGate> Build(
        PresentationEntity presentation,
        OpenInstructionsService openInstructionsService)
    {
        ArgumentNullException.ThrowIfNull(presentation);
        ArgumentNullException.ThrowIfNull(openInstructionsService);

        var gates = new List<PresentationOpenGate>(2);
        if (presentation.IsInternalUseOnly)
            gates.Add(PresentationOpenGate.InternalUseOnly);
        if (openInstructionsService.ShouldShow(
                presentation.Id,
                presentation.OpenInstructions,
                presentation.OpenInstructionsFrequency))
            gates.Add(PresentationOpenGate.OpenInstructions);
        return gates;
    }
}
