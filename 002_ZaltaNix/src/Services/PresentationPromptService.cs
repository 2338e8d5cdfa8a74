using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.Services;

/// <summary>
/// The "prompt for a customer before a session" rule: whether opening a presentation should first
/// ask the user which CRM customer the session is for.
/// </summary>
public sealed class PresentationPromptService
{
    private readonly ISettingsService _settings;
    private readonly CrmDataService _crm;
    private readonly ILogger<PresentationPromptService> _logger;

    public PresentationPromptService(
        ISettingsService settings,
        CrmDataService crm,
        ILogger<PresentationPromptService> logger)
    {
        _settings = settings;
        _crm = crm;
        _logger = logger;
    }

    /// <summary>
    /// Asks only when the first presentation of a session opens and the team (or the developer
    /// override) turns the prompt on. No prompt while a deep-link customer is in effect, while an
    /// earlier "continue without a customer" choice holds, or while a customer chosen within the
    /// prompt timeout is still current.
    /// </summary>
    public async Task<bool> ShouldPromptForCustomerAsync(
        PresentationEntity presentation,
        bool isFirstPresentation,
        CancellationToken ct = default)
    {
        // A presentation opened beside others joins the running session and its customer.
        if (!isFirstPresentation)
            return false;

        // A developer override, when stored, wins over the team setting in either direction.
        var enabled = _settings.GetValue<bool?>(Constants.PrefDevPromptVisibilityOverride, null)
            ?? _settings.PromptForCustomerBeforeSession;
        if (!enabled)
            return false;

        if (CustomerSelectionState.HasDeepLinkPreselection)
            return false;

        var now = DateTime.UtcNow;
        if (CustomerSelectionState.NoCustomerUntilUtc is { } skippedUntil && skippedUntil > now)
            return false;

        // -1 means no developer override of the team's timeout.
        var overrideMinutes = _settings.GetValue(Constants.PrefDevPromptTimeoutOverride, -1);
        var timeoutMinutes = overrideMinutes != -1 ? overrideMinutes : _settings.PromptForCustomerTimeoutMinutes;
        if (CustomerSelectionState.LastSelectionUtc is { } chosenAt
            && chosenAt.AddMinutes(timeoutMinutes) > now
            && await _crm.HasCurrentCustomersAsync(ct))
            return false;

        _logger.LogDebug("Customer prompt required before presentation {Id}", presentation.Id);
        return true;
    }
}
