/*
 * Drives a multi-select picker of spaces for the composed email. Configure stores the template id
 * and seeds the base class selection with the ids of the initially selected spaces. LoadAsync then
 * fetches spaces, keeps those with a positive id that are not expired and are eligible for that
 * template, sorts them by display name, and hands them to the base class as catalog items. Commit
 * resolves the chosen ids back to full selections and applies them to the compose view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.Responses;
using Microsoft.Extensions.Logging;
using ZaltaNix.Helpers;

namespace ZaltaNix.ViewModels;

/// <summary>
/// Multi-select picker for the spaces linked in a composed email.
/// </summary>
public sealed class SendEmailComposeSpacesPickerViewModel : SendEmailComposeMultiSelectPickerViewModel
{
    /// <summary>
    /// Maps id to selection for the latest load; it is cleared on each load so spaces that are no
    /// longer returned cannot be resolved.
    /// </summary>
    private readonly Dictionary<int, SendEmailComposeSpaceSelection> _byId = new();
    private readonly Func<Task<List<SpaceResponse>>> _fetch;
    private IReadOnlyList<SendEmailComposeSpaceSelection> _initial = Array.Empty<SendEmailComposeSpaceSelection>();
    private int? _templateId;

    /// <summary>
    /// Binds the fetch delegate to the API's GetSpacesForUserAsync.
    /// </summary>
    public SendEmailComposeSpacesPickerViewModel(
        IZaltaNixApi api,
        ILogger<SendEmailComposeSpacesPickerViewModel> logger)
        : this(api.GetSpacesForUserAsync, logger)
    {
    }

    public SendEmailComposeSpacesPickerViewModel(
        Func<Task<List<SpaceResponse>>> fetch,
        ILogger logger)
        : base(logger)
    {
        _fetch = fetch;
    }

    public override string NavigationTitle => "Select Spaces";
    public override string SearchPrompt => "Search spaces";
    public override string EmptyTitle => "No Spaces";
    public override string EmptyDescription => "No spaces are available for this template.";
    public override string RootAutomationId => "SendEmailComposeSpacesPickerRoot";

    /// <summary>
    /// LoadAsync filters by the template id stored here, so this should run before the catalog
    /// loads.
    /// </summary>
    public void Configure(int? selectedTemplateId, IReadOnlyList<SendEmailComposeSpaceSelection> initiallySelected)
    {
        _templateId = selectedTemplateId;
        _initial = initiallySelected;
        ResetSelection(initiallySelected.Select(i => i.Id));
    }

    public override void Commit(SendEmailComposeViewModel compose)
        => compose.ApplySpaceSelections(BuildSelections());

    protected override async Task LoadAsync()
    {
        var spaces = await _fetch();
        _byId.Clear();
        var items = new List<SendEmailComposeMultiSelectItem>();

        var filtered = spaces
            .Where(s => s.Id > 0 && !s.IsExpired)
            .Where(s => SendEmailShareLinkFiltering.IsSpaceEligible(s.ShareTemplateId, _templateId))
            .OrderBy(s => s.DisplayName, LocalizedStandardComparer.Instance);

        foreach (var s in filtered)
        {
            var selection = s.ToSelection();
            // The indexer overwrites, so a repeated id keeps the later space in the map, although
            // both still become items.
            _byId[selection.Id] = selection;
            items.Add(new SendEmailComposeMultiSelectItem(
                selection.Id,
                selection.Name,
                selection.Subtitle,
                selection.ImageUrl,
                isSelected: false));
        }

        ReplaceCatalog(items);
    }

    /// <summary>
    /// Besides the base match, a query also matches the subtitle, ignoring case under the current
    /// culture.
    /// </summary>
    protected override bool ItemMatchesSearch(SendEmailComposeMultiSelectItem item, string query)
        => base.ItemMatchesSearch(item, query)
           || (item.Subtitle?.Contains(query, StringComparison.CurrentCultureIgnoreCase) == true);

    public IReadOnlyList<SendEmailComposeSpaceSelection> BuildSelections()
        => ResolveSelected(_byId, _initial, static s => s.Id);
}
