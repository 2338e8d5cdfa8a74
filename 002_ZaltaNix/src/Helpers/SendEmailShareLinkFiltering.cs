using ZaltaNix.Models.EmailCompose;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Helpers;

/// <summary>
/// Pure filters for share-link pickers: template scope vs selected template.
/// </summary>
public static class SendEmailShareLinkFiltering
{
    /// <summary>
    /// A file can appear on the current template when it is shareable at all and,
    /// for template-scoped files (<c>share_template_id != 0</c>), matches the selected template.
    /// </summary>
    public static bool IsPresentationEligible(
        bool canBeSharedViaEmail,
        int shareTemplateId,
        bool isTemplateRequired,
        int? selectedTemplateId)
    {
        // Not shareable by email rules the file out before any template check.
        if (!canBeSharedViaEmail)
        {
            return false;
        }

        // A file is template-scoped only when both the required flag is set and it names a
        // template; id 0 means any template.
        if (!isTemplateRequired || shareTemplateId == 0)
        {
            return true;
        }

        // A scoped file is hidden while no template is chosen.
        return selectedTemplateId is not null && shareTemplateId == selectedTemplateId.Value;
    }

    /// <summary>
    /// A space can appear on the current template when it is not template-scoped
    /// (<c>template_id</c> null or 0) or matches the selected template.
    /// </summary>
    public static bool IsSpaceEligible(int? shareTemplateId, int? selectedTemplateId)
    {
        // Null and 0 both mean the space is not tied to a template.
        if (shareTemplateId is null or 0)
        {
            return true;
        }

        return selectedTemplateId is not null && shareTemplateId == selectedTemplateId;
    }

    /// <summary>Templates that offer Files (<c>has_file_tag</c>) or Spaces (<c>has_space_tag</c>).</summary>
    public static bool RequiresShareLinks(ShareTemplateResponse? template) =>
        template?.HasEitherLinkTag == true;

    /// <summary>
    /// Selectable for Send Email compose: app templates or templates that can be selected.
    /// When the context requires share links we exclude any template without has_file_tag or has_space_tag.
    /// </summary>
    public static bool IsSelectableComposeTemplate(ShareTemplateResponse template, bool requireLinkTag)
    {
        ArgumentNullException.ThrowIfNull(template);

        // A template must be either an app template or selectable; failing both excludes it
        // regardless of link tags.
        if (!template.IsApp && !template.CanBeSelected)
        {
            return false;
        }

        if (requireLinkTag && !template.HasEitherLinkTag)
        {
            return false;
        }

        return true;
    }

    /// <summary>True when at least one file or space is selected for the share-link context.</summary>
    public static bool HasShareLinkSelection(
        IReadOnlyList<SendEmailComposePresentationSelection> presentations,
        IReadOnlyList<SendEmailComposeSpaceSelection> spaces) =>
        presentations.Count > 0 || spaces.Count > 0;

    /// <summary>Drop selections that no longer fit the chosen template.</summary>
    public static List<SendEmailComposePresentationSelection> PrunePresentations(
        IEnumerable<SendEmailComposePresentationSelection> items,
        int? templateId) =>
        items.Where(i => i.IsEligible(templateId)).ToList();

    /// <summary>Drop selections that no longer fit the chosen template.</summary>
    public static List<SendEmailComposeSpaceSelection> PruneSpaces(
        IEnumerable<SendEmailComposeSpaceSelection> items,
        int? templateId) =>
        items.Where(i => i.IsEligible(templateId)).ToList();

}
