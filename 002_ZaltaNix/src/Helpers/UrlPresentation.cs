/*
 * Tells link-type presentations apart from ones with a content pack and validates their external
 * address, with fixed texts for the failure cases.
 */
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <summary>
/// URL-type contacts/presentations (external link, not .lkr package).
/// </summary>
public static class UrlPresentation
{
	public const string InvalidUrlTitle = "Unable to Open Link";
	public const string InvalidUrlMessage = "This file has no web address.";
	public const string OfflineTitle = "You're Offline";
	public const string OfflineMessage = "Check your internet connection and try again.";

	public static bool HasContentPack(PresentationEntity? presentation)
	{
		ArgumentNullException.ThrowIfNull(presentation);
		return !PresentationTypeHelper.IsUrlType(presentation.Type);
	}

	public static bool TryGetExternalUri(string? externalUrl, out Uri? uri)
	{
		uri = null;
		if (string.IsNullOrWhiteSpace(externalUrl))
			return false;

		// Surrounding whitespace is trimmed before parsing.
		if (!Uri.TryCreate(externalUrl.Trim(), UriKind.Absolute, out var parsed))
			return false;
		if (parsed.Scheme != Uri.UriSchemeHttp && parsed.Scheme != Uri.UriSchemeHttps)
			return false;

		uri = parsed;
		return true;
	}
}
