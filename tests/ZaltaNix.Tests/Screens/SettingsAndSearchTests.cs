using Microsoft.Extensions.Logging.Abstractions;
using ZaltaNix.Data.Entities;
using ZaltaNix.Services;
using ZaltaNix.Tests.Services;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Tests.Screens;

/// <summary>
/// The edit-profile and developer settings dialogs through the parts of their view models that
/// load no WPF type, and the global search's sections through SearchService (SearchViewModel
/// needs the WPF dispatcher) with the limits the view model asks for: 5 per kind, 50 for an
/// expanded one, 0 for a kind filtered off.
/// </summary>
public sealed class SettingsAndSearchTests : IDisposable
{
    private readonly TempDb _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task EditProfile_LoadsTheUser_AndTypedValuesCountAsChanges()
    {
        var server = ScriptedServer.Json(
            """{"id":7,"first_name":"Ada","last_name":"Lovelace","email":"ada@x.test","phone":"555 0199"}""");
        var profile = new EditProfileViewModel(server.Api(), _db.NewContext(), null!, NullLogger<EditProfileViewModel>.Instance);
        await profile.InitializeAsync();
        Assert.Equal(("Ada", "Lovelace", "ada@x.test", "555 0199"), (profile.FirstName, profile.LastName, profile.Email, profile.Phone));
        Assert.False(profile.HasChanges);

        (profile.FirstName, profile.LastName, profile.Email, profile.Phone) = ("Grace", "Hopper", "grace@x.test", "555 0100");
        Assert.True(profile.HasChanges);
    }

    [Fact]
    public void DeveloperSettings_OpenWithTheOverridesThatApplyStored()
    {
        // ApplyAsync can't run here (it names App), so this reads back what it writes: the minutes
        // or -1, and the visibility or no key.
        DeveloperSettingsViewModel Open(Dictionary<string, object?> values) => new(
            FakeSettings.Create(new(values) { ["PromptForCustomerTimeoutMinutes"] = 10, ["ConcurrentDownloads"] = 6 }),
            null!, null!, null!, NullLogger<DeveloperSettingsViewModel>.Instance);

        var set = Open(new() { ["dev_prompt_for_customer_timeout_minutes_override"] = 3, ["dev_prompt_for_customer_before_session_override"] = false });
        Assert.Equal((6, true, 3, true, false), (set.ConcurrentDownloads, set.IsTimeoutOverrideActive, set.PromptTimeoutOverride,
            set.IsPromptVisibilityOverrideActive, set.PromptVisibilityOverride));

        var off = Open(new() { ["dev_prompt_for_customer_timeout_minutes_override"] = -1 });
        Assert.Equal((false, 10, false, true), (off.IsTimeoutOverrideActive, off.PromptTimeoutOverride,
            off.IsPromptVisibilityOverrideActive, off.PromptVisibilityOverride));
    }

    [Fact]
    public async Task Search_ShowsTheDefaultCountWithTheTotal_AllWhenExpanded_AndNoneOfAKindFilteredOff()
    {
        await using (var db = _db.NewContext())
        {
            db.Presentations.AddRange(Enumerable.Range(1, 7).Select(id => new PresentationEntity { Id = id, Name = $"Cardiology {id}" }));
            db.UserContacts.Add(new UserContactEntity { Id = 1, Name = "Ann Lee", CompanyName = "Cardiology Labs" });
            await db.SaveChangesAsync();
        }
        var search = new SearchService(_db.Factory, NullLogger<SearchService>.Instance);

        var collapsed = await search.SearchAsync("cardio", 5, 5, 0, 0);
        Assert.Equal((5, 7, 1), (collapsed.Presentations.Count, collapsed.PresentationTotal, collapsed.Contacts.Count));

        var expanded = await search.SearchAsync("cardio", 50, 0, 0, 0);
        Assert.Equal((7, 7), (expanded.Presentations.Count, expanded.PresentationTotal));
        Assert.Equal((0, 0), (expanded.Contacts.Count, expanded.ContactTotal));
    }
}
