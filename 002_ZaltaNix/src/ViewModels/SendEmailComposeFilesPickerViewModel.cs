/*
 * Supplies the file picker in the compose flow. It lists presentations that the catalog reports as
 * email-share eligible for a template, sorted by name, and turns the user's picks back into
 * selection objects for the compose view model. Configure must run before the base
 * InitializeAsync, because LoadAsync reads the stored template id and the base class seeds its
 * selected ids from the initial list.
 */
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.EmailCompose;

namespace ZaltaNix.ViewModels;

public sealed class SendEmailComposeFilesPickerViewModel : SendEmailComposeMultiSelectPickerViewModel
{
    private readonly IPresentationCatalogQueries _catalog;
    private int? _templateId;
    /// <summary>
    /// Catalog selections keyed by Id and rebuilt on each load; BuildSelections prefers these
    /// instances over the initial ones.
    /// </summary>
    private readonly Dictionary<int, SendEmailComposePresentationSelection> _byId = new();
    /// <summary>
    /// Starts empty so that BuildSelections has a non-null fallback list even before Configure
    /// runs.
    /// </summary>
    private IReadOnlyList<SendEmailComposePresentationSelection> _initial =
        Array.Empty<SendEmailComposePresentationSelection>();

    public SendEmailComposeFilesPickerViewModel(
        IPresentationCatalogQueries catalog,
        ILogger<SendEmailComposeFilesPickerViewModel> logger)
        : base(logger)
    {
        _catalog = catalog;
    }

    public override string NavigationTitle => "Select Files";
    public override string SearchPrompt => "Search files";
    public override string EmptyTitle => "No Files";
    public override string EmptyDescription => "No shareable files match this template and search.";
    public override string RootAutomationId => "SendEmailComposeFilesPickerRoot";

    public void Configure(
        int? selectedTemplateId,
        IReadOnlyList<SendEmailComposePresentationSelection> initiallySelected)
    {
        _templateId = selectedTemplateId;
        _initial = initiallySelected;
        // Selected ids are seeded from the initial list. On the first load no earlier catalog held
        // them, so ReplaceCatalog keeps every one, and ids the catalog does not offer are later
        // resolved from _initial.
        ResetSelection(initiallySelected.Select(i => i.Id));
    }

    public override void Commit(SendEmailComposeViewModel compose) =>
        compose.ApplyFileSelections(BuildSelections());

    protected override async Task LoadAsync()
    {
        var list = await _catalog.GetEmailShareEligibleAsync(_templateId);
        _byId.Clear();
        var projected = new List<SendEmailComposeMultiSelectItem>(list.Count);
        foreach (var s in list
                     .Select(ToSelection)
                     .OrderBy(p => p.Name, LocalizedStandardComparer.Instance))
        {
            _byId[s.Id] = s;
            // Rows are built unselected because the base RebuildFiltered, run after loading, sets
            // IsSelected from the selected ids. Subtitle is null, so HasSubtitle is false for
            // every file card.
            projected.Add(new SendEmailComposeMultiSelectItem(s.Id, s.Name, null, s.ThumbnailUrl,
                isSelected: false));
        }

        ReplaceCatalog(projected);
    }

    public IReadOnlyList<SendEmailComposePresentationSelection> BuildSelections() =>
        ResolveSelected(_byId, _initial, s => s.Id);

    private static SendEmailComposePresentationSelection ToSelection(PresentationEntity p) =>
        SendEmailComposePresentationSelection.FromEntity(p);
}
