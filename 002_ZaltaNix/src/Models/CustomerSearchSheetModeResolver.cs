namespace ZaltaNix.Models;

/// <summary>
/// Maps the loading / downloading flags plus customer collection
/// non-emptiness and CRM token presence onto the sheet's display mode.
/// Pure function with no side effects.
/// </summary>
public static class CustomerSearchSheetModeResolver
{
    public static CustomerSearchSheetMode Resolve(
        bool isLoadingTokens,
        bool isDownloadingFromCrm,
        bool hasCustomers,
        bool hasCrmToken)
    {
        // Checks run in priority order: loading tokens beats an active download, which beats
        // having customers. So a busy flag always hides any customer results.
        if (isLoadingTokens)
        {
            return CustomerSearchSheetMode.Loading;
        }

        if (isDownloadingFromCrm)
        {
            return CustomerSearchSheetMode.DownloadProgress;
        }

        if (hasCustomers)
        {
            return CustomerSearchSheetMode.Searching;
        }

        // Only reached when there are no customers: with a CRM token the user is offered a
        // download, without one they are sent to connect.
        return hasCrmToken
            ? CustomerSearchSheetMode.DownloadPrompt
            : CustomerSearchSheetMode.Connecting;
    }
}
