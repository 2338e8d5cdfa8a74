/*
 * Decides on the client whether the user may create contacts, and builds the messages shown when
 * creation is refused, naming the CRM when one is known.
 */
namespace ZaltaNix.Helpers;

/// <summary>
/// Client-side gate for POST /contacts/new (macOS ContactsViewModel). Not a security boundary —
/// server remains authoritative.
/// </summary>
public static class UserContactCreateAccess
{
	public const string TeamMemberRole = "Team Member";

	/// <summary>
	/// Ordinal comparison: only the exact text "Team Member" matches, so "team member" or null
	/// count as not a member.
	/// </summary>
	public static bool IsTeamMember(string? currentTeamRole) =>
		string.Equals(currentTeamRole, TeamMemberRole, StringComparison.Ordinal);

	public static bool CanCreateContacts(
		string? currentTeamRole,
		bool membersCanCreateContacts,
		bool adminsCanCreateContacts)
	{
		// Non-members, including a null or unknown role, follow the admin setting; members follow
		// the member setting.
		if (!IsTeamMember(currentTeamRole))
			return adminsCanCreateContacts;

		return membersCanCreateContacts;
	}

	/// <summary>
	/// Same rule as the role-based overload, with membership already decided by the caller.
	/// </summary>
	public static bool CanCreateContacts(
		bool isTeamMember,
		bool membersCanCreate,
		bool adminsCanCreate)
	{
		if (!isTeamMember)
			return adminsCanCreate;

		return membersCanCreate;
	}

	/// <summary>
	/// Prefers the trimmed CRM name, falls back to the trimmed provider name, and returns null when
	/// both are empty or whitespace.
	/// </summary>
	public static string? CrmDisplayName(string? crmName, string? crmProviderName)
	{
		var name = crmName?.Trim();
		if (!string.IsNullOrEmpty(name))
			return name;

		var provider = crmProviderName?.Trim();
		return string.IsNullOrEmpty(provider) ? null : provider;
	}

	/// <summary>Toast / warning copy when API returns 403 for POST /contacts/new.</summary>
	public static string ContactMustComeFromCrmMessage(string? crmDisplayName) =>
		string.IsNullOrWhiteSpace(crmDisplayName)
			? $"No contact found with that email. In your CRM, add the person if they're missing, or add this email to their record, then sync your contacts."
			: $"No contact found with that email. In {crmDisplayName.Trim()}, add the person if they're missing, or add this email to their record, then sync your contacts.";

	/// <summary>
	/// Returns exactly the 403 message text.
	/// </summary>
	public static string CreateForbiddenMessage(string? crmDisplayName) =>
		ContactMustComeFromCrmMessage(crmDisplayName);

	/// <summary>Body text for the info dialog when create-contact is denied by company setting.</summary>
	public static string CreateDeniedDialogMessage(string? crmDisplayName) =>
		string.IsNullOrWhiteSpace(crmDisplayName)
			? "Your company's settings require new contacts to be created in your CRM first. Once created, sync your contacts to access them here."
			: $"Your company's settings require new contacts to be created in {crmDisplayName.Trim()} first. Once created, sync your contacts to access them here.";
}
