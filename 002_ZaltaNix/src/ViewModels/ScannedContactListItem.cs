using CommunityToolkit.Mvvm.ComponentModel;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;

namespace ZaltaNix.ViewModels;

/// <summary>
/// Immutable display row for a scanned contact in the list pane.
/// </summary>
public sealed class ScannedContactListItem : ObservableObject
{
	public int Id { get; init; }

	/// <summary>
	/// Owner of the scan — used for client-side filtering only (not tied to UI labels).
	/// </summary>
	public int UserId { get; init; }

	public DateTime? CreatedAt { get; init; }

	public string DisplayName { get; init; } = string.Empty;

	public string CompanyName { get; init; } = string.Empty;

	public string MatchStatus { get; init; } = string.Empty;

	public string MatchStatusLabel { get; init; } = string.Empty;

	public string Status { get; init; } = string.Empty;

	public string DateLabel { get; init; } = string.Empty;

	public string? Email { get; init; }

	public string? JobTitle { get; init; }

	public string? ScannedByName { get; init; }

	/// <summary>Company and/or job title line for the list row.</summary>
	public string? SecondaryInfo { get; init; }

	/// <summary>Caption shown when the scan failed; otherwise null.</summary>
	public string? ErrorCaption { get; init; }

	/// <summary>Name of the teammate who scanned the contact when showing scanner attribution, otherwise null.</summary>
	public string? ScannerAttributionText { get; init; }

	public string? ImageUrl { get; init; }

	public bool HasImageUrl => !string.IsNullOrWhiteSpace(ImageUrl);

	public bool HasEmail => !string.IsNullOrWhiteSpace(Email);

	public bool HasSecondaryInfo => !string.IsNullOrWhiteSpace(SecondaryInfo);

	public bool HasErrorCaption => !string.IsNullOrWhiteSpace(ErrorCaption);

	public bool HasScannerAttribution => !string.IsNullOrWhiteSpace(ScannerAttributionText);

	/// <summary>Whether the scanned contact was matched.</summary>
	public bool IsMatched { get; init; }

	/// <summary>True when the metadata line has a formatted date.</summary>
	public bool HasDate => !string.IsNullOrWhiteSpace(DateLabel);

	/// <summary>True when attribution and date are both shown (separator applies).</summary>
	public bool HasMetaDot => HasScannerAttribution && HasDate;

	/// <summary>
	/// Whether visible fields match — used to avoid <see cref="System.Collections.ObjectModel.ObservableCollection{T}.Clear"/>
	/// on periodic list refresh (which causes scroll jump).
	/// </summary>
	public bool SameListVisuals(ScannedContactListItem other) =>
		Id == other.Id
		&& DisplayName == other.DisplayName
		&& MatchStatusLabel == other.MatchStatusLabel
		&& SecondaryInfo == other.SecondaryInfo
		&& ErrorCaption == other.ErrorCaption
		&& ScannerAttributionText == other.ScannerAttributionText
		&& DateLabel == other.DateLabel
		&& ImageUrl == other.ImageUrl
		&& IsMatched == other.IsMatched;

	/// <summary>
	/// This overload never shows attribution, because no current user is given.
	/// </summary>
	public static ScannedContactListItem FromEntity(ScannedContactEntity e) =>
		FromEntity(e, null, showScannerAttribution: false);

	public static ScannedContactListItem FromEntity(
		ScannedContactEntity e,
		int? currentUserId,
		bool showScannerAttribution)
	{
		// CompanyName is trimmed here and later searched by the view model, so leading spaces
		// never affect a match.
		var company = e.CompanyName?.Trim() ?? string.Empty;
		var jobTitle = e.JobTitle?.Trim();
		var secondary = BuildSecondaryInfo(company, jobTitle);
		var contactEmail = string.IsNullOrWhiteSpace(e.Email) ? null : e.Email.Trim();

		// The label and the matched flag both come from the raw match status; the discarded output
		// is not used for list rows.
		ContactScannerMatchDisplay.Resolve(e.MatchStatus, out var statusLabel, out _, out var isMatched);

		// An error caption is shown only for a "failure" status, compared without case; other
		// statuses ignore ErrorMessage.
		var rowError = string.Equals(e.Status, "failure", StringComparison.OrdinalIgnoreCase)
			? ContactScannerUiText.NormalizeErrorMessage(e.ErrorMessage)
			: null;

		string? attribution = null;
		// Attribution needs the flag, a known current user and a scan by someone else; a blank
		// ScannedByName yields no attribution.
		if (showScannerAttribution
			&& currentUserId.HasValue
			&& e.UserId != currentUserId.Value)
		{
			var name = e.ScannedByName?.Trim();
			if (!string.IsNullOrEmpty(name))
				attribution = name;
		}

		return new ScannedContactListItem
		{
			Id = e.Id,
			UserId = e.UserId,
			CreatedAt = e.CreatedAt,
			DisplayName = string.IsNullOrWhiteSpace(e.DisplayName) ? "Unidentified" : e.DisplayName.Trim(),
			CompanyName = company,
			MatchStatus = e.MatchStatus ?? string.Empty,
			MatchStatusLabel = statusLabel,
			Status = e.Status ?? string.Empty,
			DateLabel = FormatListDate(e.CreatedAt),
			Email = contactEmail,
			JobTitle = jobTitle,
			ScannedByName = e.ScannedByName,
			SecondaryInfo = secondary,
			ErrorCaption = rowError,
			ScannerAttributionText = attribution,
			ImageUrl = string.IsNullOrWhiteSpace(e.ImageUrl) ? null : e.ImageUrl.Trim(),
			IsMatched = isMatched
		};
	}

	public static string? BuildSecondaryInfo(string? company, string? jobTitle)
	{
		var hasCompany = !string.IsNullOrWhiteSpace(company);
		var hasTitle = !string.IsNullOrWhiteSpace(jobTitle);
		if (!hasCompany && !hasTitle) return null;
		// Company with title gives "Acme • Engineer"; with only one of them that value is used
		// alone, and with neither the result is null.
		if (!hasCompany) return jobTitle!.Trim();
		if (!hasTitle) return company!.Trim();
		return $"{company!.Trim()} • {jobTitle!.Trim()}";
	}

	/// <summary>
	/// Short local date for list rows (<c>May 11</c> or <c>May 11, 2025</c>).
	/// </summary>
	public static string FormatListDate(DateTime? dt)
	{
		if (!dt.HasValue) return string.Empty;
		// Only UTC values are converted; Local and Unspecified values are shown unchanged.
		var local = dt.Value.Kind == DateTimeKind.Utc ? dt.Value.ToLocalTime() : dt.Value;
		// The year is shown only outside the current local year, for example "May 11" this year
		// but "May 11, 2024" for a scan from 2024.
		return local.Year != DateTime.Now.Year
			? local.ToString("MMM d, yyyy")
			: local.ToString("MMM d");
	}
}
