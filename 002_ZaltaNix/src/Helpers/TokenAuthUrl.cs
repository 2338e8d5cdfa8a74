using ZaltaNix.Contracts;

namespace ZaltaNix.Helpers;

/// <summary>
/// Builds legacy token-auth URLs: {apiBase}/login/token?token=&lt;jwt&gt;&amp;to=&lt;encoded path&gt;
/// </summary>
public static class TokenAuthUrl
{
	public static string Build(ISettingsService settings, string redirectPath)
	{
		System.ArgumentNullException.ThrowIfNull(settings);
		if (string.IsNullOrWhiteSpace(redirectPath))
			throw new ArgumentException("Redirect path is required.", nameof(redirectPath));

		// Only the redirect is escaped; its own query string, such as presentation_id, is encoded
		// into the single to value.
		var to = Uri.EscapeDataString(redirectPath);
		// The token is inserted unescaped, and a trailing slash on the endpoint is trimmed to
		// avoid a double slash.
		return $"{settings.ApiEndpoint.TrimEnd('/')}/login/token?token={settings.ApiToken}&to={to}";
	}

	/// <summary>Bare compose URL → new-share modal (matches macOS router path).</summary>
	public static string ComposeEmailPath() => "/v2/mobile/email/send";

	public static string ComposeEmailPathForPresentation(int presentationId) =>
		$"/v2/mobile/email/send?presentation_id={presentationId}";

	public static string ComposeEmailPathForContact(int contactId, int? templateId = null)
	{
		var path = $"/v2/mobile/email/send?contact_id={contactId}";
		if (templateId is { } tid)
			path += $"&template_id={tid}";
		return path;
	}

	public static string ComposeEmailPathForAddress(string email, int? templateId = null)
	{
		// The address is escaped because it is user-supplied and may contain characters such as +
		// or &.
		var path = $"/v2/mobile/email/send?email={Uri.EscapeDataString(email)}";
		if (templateId is { } tid)
			path += $"&template_id={tid}";
		return path;
	}

	public static string ComposeEmailPathForList(int listId) =>
		$"/v2/mobile/email/send?list_id={listId}";

	/// <summary>Web CRM connect — same page macOS opens (web prefs in app).</summary>
	public static string ConnectCrmPath(int userId) =>
		$"/app/users/{userId}/connect-crm?source=windows";

	/// <summary>
	/// Signed connect-CRM URL for the browser, or null if CRM off / not signed in.
	/// </summary>
	public static string? BuildConnectCrm(ISettingsService settings)
	{
		System.ArgumentNullException.ThrowIfNull(settings);
		if (!settings.CrmEnabled)
			return null;
		// A missing or non-positive user ID yields null instead of a link.
		if (settings.UserId is not { } userId || userId <= 0)
			return null;
		// Checked here because Build itself does not validate the token.
		if (string.IsNullOrWhiteSpace(settings.ApiToken))
			return null;

		return Build(settings, ConnectCrmPath(userId));
	}
}
