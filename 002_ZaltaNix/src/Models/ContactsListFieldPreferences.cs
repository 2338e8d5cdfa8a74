/*
 * Loads nine field-visibility flags from the settings service when constructed, and saves each
 * flag back whenever it changes afterwards. Each generated property setter calls its
 * OnShow*Changed hook, which passes Persist the same key the constructor read from. During
 * construction _ready stays false, so the initial loads do not write their values straight back.
 * It must be set only after every flag is loaded.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZaltaNix.Contracts;

namespace ZaltaNix.Models;

/// <summary>
/// Toggles for which fields each contact card / grid row in
/// <c>ContactsListWindow</c> displays. Each flag is read from
/// <see cref="ISettingsService"/> with a composite <c>ContactsTable_Show*</c>
/// key and written back through a fire-and-forget write whenever it changes.
/// </summary>
public sealed partial class ContactsListFieldPreferences : ObservableObject
{
    private readonly ISettingsService _settings;
    /// <summary>
    /// False until the constructor has loaded every flag; Persist ignores changes while it is
    /// false.
    /// </summary>
    private bool _ready;

    /// <summary>
    /// Title is the only flag that starts visible, matching the default of true used when its key
    /// is read.
    /// </summary>
    [ObservableProperty] private bool _showTitle = true;
    [ObservableProperty] private bool _showDesignation;
    [ObservableProperty] private bool _showSpecialty;
    [ObservableProperty] private bool _showLeadSource;
    [ObservableProperty] private bool _showInCrm;
    [ObservableProperty] private bool _showNpi;
    [ObservableProperty] private bool _showLevel;
    [ObservableProperty] private bool _showTier;
    [ObservableProperty] private bool _showSegment;

    public ContactsListFieldPreferences(ISettingsService settings)
    {
        _settings = settings;
        ShowTitle = settings.GetValue("ContactsTable_ShowTitle", true);
        ShowDesignation = settings.GetValue("ContactsTable_ShowDesignation", false);
        ShowSpecialty = settings.GetValue("ContactsTable_ShowSpecialty", false);
        ShowLeadSource = settings.GetValue("ContactsTable_ShowLeadSource", false);
        ShowInCrm = settings.GetValue("ContactsTable_ShowInCrm", false);
        // The key spells NPI in capitals; the change hook below uses the same spelling, so a saved
        // value reads back.
        ShowNpi = settings.GetValue("ContactsTable_ShowNPI", false);
        ShowLevel = settings.GetValue("ContactsTable_ShowLevel", false);
        ShowTier = settings.GetValue("ContactsTable_ShowTier", false);
        ShowSegment = settings.GetValue("ContactsTable_ShowSegment", false);
        _ready = true;
    }

    private void Persist(string key, bool value)
    {
        if (!_ready)
        {
            return;
        }

        // The write is started but not awaited, so any failure is not seen here.
        _ = _settings.SetValueAsync(key, value);
    }

    partial void OnShowTitleChanged(bool value) => Persist("ContactsTable_ShowTitle", value);
    partial void OnShowDesignationChanged(bool value) => Persist("ContactsTable_ShowDesignation", value);
    partial void OnShowSpecialtyChanged(bool value) => Persist("ContactsTable_ShowSpecialty", value);
    partial void OnShowLeadSourceChanged(bool value) => Persist("ContactsTable_ShowLeadSource", value);
    partial void OnShowInCrmChanged(bool value) => Persist("ContactsTable_ShowInCrm", value);
    partial void OnShowNpiChanged(bool value) => Persist("ContactsTable_ShowNPI", value);
    partial void OnShowLevelChanged(bool value) => Persist("ContactsTable_ShowLevel", value);
    partial void OnShowTierChanged(bool value) => Persist("ContactsTable_ShowTier", value);
    partial void OnShowSegmentChanged(bool value) => Persist("ContactsTable_ShowSegment", value);
}
