using System.Net;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Dtos;
using ZaltaNix.Models.Requests;
using Refit;

namespace ZaltaNix.Services;

/// <summary>
/// Still-image and provider lead-capture logic as testable methods.
/// </summary>
public sealed class LeadCaptureOrchestrator
{
    private readonly IZaltaNixApi _api;
    private readonly ContactScannerService _contactScanner;
    private readonly ISettingsService _settings;

    /// <summary>Initializes a new instance of the <see cref="LeadCaptureOrchestrator"/> class.</summary>
    public LeadCaptureOrchestrator(
        IZaltaNixApi api,
        ContactScannerService contactScanner,
        ISettingsService settings)
    {
        _api = api;
        _contactScanner = contactScanner;
        _settings = settings;
    }

    /// <summary>
    /// Barcode decode + provider-vs-Contact-Scanner decision for one captured still.
    /// </summary>
    public async Task<StillAnalysis> AnalyzeStillAsync(byte[] jpegBytes, string? provider, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(jpegBytes);
        if (jpegBytes.Length == 0)
        {
            // An empty image skips decoding and goes straight to the Contact Scanner path with no
            // badge code.
            return new StillAnalysis(null, LeadCapturePath.ContactScanner);
        }

        // Decoding runs off the calling thread. The token can only stop the work before it starts,
        // not a decode already running.
        var raw = await Task.Run(() => BarcodeStillDecoder.DecodeBarcode(jpegBytes), cancellationToken).ConfigureAwait(false);
        // A missing or whitespace-only decode counts as no barcode. Otherwise the text is trimmed
        // so the decision sees the bare code.
        var badgeCode = string.IsNullOrWhiteSpace(raw?.Text) ? null : raw.Text.Trim();
        var path = LeadCaptureDecision.Decide(badgeCode, provider);
        return new StillAnalysis(badgeCode, path);
    }

    /// <summary>Validation kind required by the selected partner name.</summary>
    public static ProviderValidationKind GetValidationKind(string? provider)
    {
        // A null or blank provider needs no validation.
        var p = provider?.Trim() ?? string.Empty;
        if (p.Length == 0)
        {
            return ProviderValidationKind.None;
        }

        // Matching is a case-insensitive substring test, so any name containing a token matches.
        // If a name contains both tokens, the first check wins.
        var lower = p.ToLowerInvariant();
        if (lower.Contains("compusystems", StringComparison.Ordinal))
        {
            return ProviderValidationKind.FirstLetterOfLastName;
        }

        if (lower.Contains("xpressleads", StringComparison.Ordinal))
        {
            return ProviderValidationKind.LastName;
        }

        return ProviderValidationKind.None;
    }

    /// <summary>
    /// Submits a badge scan to the provider (HTTP 422 validation, transport failure).
    /// </summary>
    public async Task<ProviderScanResult> SubmitProviderBadgeAsync(
        int eventId,
        string badgeCode,
        string check,
        string lastName,
        CancellationToken cancellationToken = default)
    {
        // A blank code is rejected here, before any network call.
        if (string.IsNullOrWhiteSpace(badgeCode))
        {
            return new ProviderScanResult.Failed("Badge code is empty.");
        }

        try
        {
            var request = new BadgeScanRequest
            {
                BadgeData = badgeCode.Trim(),
                Check = check,
                LastName = lastName
            };

            var dto = await _api.ScanBadgeAsync(eventId, request).ConfigureAwait(false);
            return new ProviderScanResult.Success(dto.ToEntity());
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.UnprocessableEntity)
        {
            // This default is kept when the 422 body is missing, unreadable or has no "message"
            // key.
            var message = "Badge validation failed.";
            try
            {
                // The body is read as a flat string map. Any other shape throws into the catch
                // below and keeps the default.
                var body = await ex.GetContentAsAsync<Dictionary<string, string>?>().ConfigureAwait(false);
                message = body?.GetValueOrDefault("message") ?? message;
            }
            catch
            {
                // Ignore body parse failures; keep default message.
            }

            return new ProviderScanResult.ValidationFailed(message);
        }
        catch (Exception)
        {
            // Every other error maps to one fixed user-facing message, and the exception detail is
            // not returned.
            return new ProviderScanResult.Failed("Could not read badge. Please try again or enter manually.");
        }
    }

    /// <summary>
    /// OCR via event Contact Scanner, with language hint from settings.
    /// </summary>
    public async Task<ContactScannerIdentifyResult> IdentifyViaContactScannerAsync(
        byte[] jpegBytes,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(jpegBytes);
        // The language hint is read on each call, so a changed setting applies to the next scan.
        var languageHint = ContactScannerLanguages.ToApiHint(_settings.ContactScannerLanguage);
        return await _contactScanner
            .IdentifyAsync(jpegBytes, languageHint, progress, cancellationToken)
            .ConfigureAwait(false);
    }
}

/// <summary>
/// Lead scan outcome for barcode badge path (after helper-level decode + decision).
/// </summary>
public abstract record ProviderScanResult
{
    /// <summary>Successful scan with attendee entity.</summary>
    public sealed record Success(AttendeeEntity Attendee) : ProviderScanResult;

    /// <summary>HTTP 422 validation message from API body.</summary>
    public sealed record ValidationFailed(string Message) : ProviderScanResult;

    /// <summary>Transport or unexpected error.</summary>
    public sealed record Failed(string Message) : ProviderScanResult;
}
