/*
 * Checks whether PresentationPromptService asks for a customer before a presentation opens. Each
 * ask builds the service fresh over a mutable settings dictionary and a CRM service on a temporary
 * database, so changing a dictionary entry between calls changes what the next ask sees.
 * CustomerSelectionState is cleared in the constructor and in Dispose, so each test starts and
 * ends with no remembered choice.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.Services;

/// <summary>
/// The "prompt for a customer before a session" rule. CustomerSelectionState is process-wide, so
/// every class that touches it runs in one collection.
/// </summary>
[Collection(nameof(CustomerSelectionState))]
public sealed class PresentationPromptTests : IDisposable
{
    private readonly TempDb _db = new();
    /// <summary>
    /// By default the team setting asks, with a 30-minute timeout.
    /// </summary>
    private readonly Dictionary<string, object?> _settings = new() { ["PromptForCustomerBeforeSession"] = true, ["PromptForCustomerTimeoutMinutes"] = 30 };
    private static readonly PresentationEntity Presentation = new() { Id = 4, Name = "Deck" };

    public PresentationPromptTests() => CustomerSelectionState.Clear();

    public void Dispose()
    {
        CustomerSelectionState.Clear();
        _db.Dispose();
    }

    private Task<bool> Ask(bool isFirstPresentation = true)
    {
        var settings = FakeSettings.Create(_settings);
        // The CRM service gets a null API client, so only its local reads are used.
        var crm = new CrmDataService(null!, _db.Factory, settings, NullLogger<CrmDataService>.Instance);
        return new PresentationPromptService(settings, crm, NullLogger<PresentationPromptService>.Instance)
            .ShouldPromptForCustomerAsync(Presentation, isFirstPresentation);
    }

    [Fact]
    public async Task TeamPrompt_AsksOnTheFirstPresentationOfASession_NotForOnesOpenedBesideIt()
    {
        Assert.True(await Ask());
        // A presentation opened beside the first one of a session is not asked about.
        Assert.False(await Ask(isFirstPresentation: false));

        _settings["PromptForCustomerBeforeSession"] = false;
        Assert.False(await Ask());
    }

    [Fact]
    public async Task DeveloperOverride_WinsOverTheTeamSettingBothWays()
    {
        _settings["PromptForCustomerBeforeSession"] = false;
        _settings[Constants.PrefDevPromptVisibilityOverride] = true;
        Assert.True(await Ask());

        _settings["PromptForCustomerBeforeSession"] = true;
        _settings[Constants.PrefDevPromptVisibilityOverride] = false;
        Assert.False(await Ask());
    }

    [Fact]
    public async Task EarlierChoices_SkipTheQuestion_WhileTheyHold()
    {
        // A remembered no-customer choice suppresses the prompt, and so does a preselection from a
        // deep link.
        CustomerSelectionState.RememberNoCustomerPreference(10);
        Assert.False(await Ask());

        CustomerSelectionState.RecordDeepLinkCrmPreselection();
        Assert.False(await Ask());

        // A recent pick counts only while a customer is still current.
        CustomerSelectionState.RecordSelection();
        // A recorded selection alone still asks, because no current customer exists in the
        // database yet.
        Assert.True(await Ask());
        await using (var db = _db.NewContext())
        {
            db.Customers.Add(new CustomerEntity { Id = "c-1", Name = "St. Mary", IsCurrent = true });
            await db.SaveChangesAsync();
        }
        // Once a current customer row is stored, the recent pick suppresses the prompt.
        Assert.False(await Ask());

        // A pick older than the timeout (here the developer override of 0 minutes) asks again.
        _settings[Constants.PrefDevPromptTimeoutOverride] = 0;
        Assert.True(await Ask());
    }
}
