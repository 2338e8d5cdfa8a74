/*
 * Runs two sync jobs, one for email lists and one for share templates, each turned on by its own
 * settings flag, concurrently. It folds their outcomes into a single boolean. Each job catches and
 * logs its own exceptions, so one failing never stops the other, and a skipped job counts as
 * success.
 */
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;

namespace ZaltaNix.Services;

public sealed class MailcoachDomainSyncService
{
    private readonly EmailListDataService _emailLists;
    private readonly ShareTemplateDataService _shareTemplates;
    private readonly ISettingsService _settings;
    private readonly ILogger<MailcoachDomainSyncService> _logger;

    public MailcoachDomainSyncService(
        EmailListDataService emailLists,
        ShareTemplateDataService shareTemplates,
        ISettingsService settings,
        ILogger<MailcoachDomainSyncService> logger)
    {
        _emailLists = emailLists;
        _shareTemplates = shareTemplates;
        _settings = settings;
        _logger = logger;
    }

    public async Task<bool> SyncIfEnabledAsync()
    {
        var sendGate = _settings.CanSendEmails;
        var templateGate = _settings.SendEmailButtonEnabled;
        if (!sendGate && !templateGate)
        {
            _logger.LogDebug("Skip mailcoach domain sync — send email gates off");
            // With both flags off nothing runs, and true is returned so callers treat a disabled
            // sync as success.
            return true;
        }

        // A disabled side becomes an already-completed true task, so WhenAll always gets two
        // results and that side cannot fail the AND.
        var lists = sendGate
            ? TryListsAsync()
            : Task.FromResult(true);
        var templates = templateGate
            ? TryTemplatesAsync()
            : Task.FromResult(true);

        // Both tasks have already started here. Their Try wrappers catch exceptions, so this await
        // does not throw from a sync failure. Example: lists enabled and throwing, templates
        // disabled gives [false, true], so false.
        var results = await Task.WhenAll(lists, templates);
        return results[0] && results[1];
    }

    private async Task<bool> TryListsAsync()
    {
        try
        {
            await _emailLists.SyncAllListsAsync();
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Email list sync failed");
            return false;
        }
    }

    private async Task<bool> TryTemplatesAsync()
    {
        try
        {
            await _shareTemplates.SyncAllDomainAsync();
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Share template domain sync failed");
            return false;
        }
    }
}
