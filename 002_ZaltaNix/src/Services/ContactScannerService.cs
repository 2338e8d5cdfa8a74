/*
 * Wraps the contact-scanning API with a local database cache. IdentifyAsync uploads an image, then
 * polls the server by the returned id until the status is terminal, and stores that final record
 * through UpsertAsync. SyncListAsync walks the whole server list page by page, upserting each page
 * and then deleting cached rows that were not seen. GetLocalAsync and GetByIdAsync read only from
 * the cache. UpdateAsync, ResolveAsync and DeleteAsync call the server first and then mirror the
 * result locally. Each operation opens its own short-lived DbContext from the factory, so tracked
 * entities are never shared between calls.
 */
using System.IO;
using System.Net;
using ZaltaNix.Contracts;
using ZaltaNix.Contracts.Api;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Refit;

namespace ZaltaNix.Services;

/// <summary>
/// Contact Scanner API client: upload business card photos, poll for OCR/AI results, maintain local cache.
/// </summary>
public sealed class ContactScannerService
{
    /// <summary>
    /// Worst-case polling is the 1 s initial delay plus 20 intervals of 3 s, about 61 s plus
    /// request time, spread over 21 requests.
    /// </summary>
    private static readonly TimeSpan InitialPollDelay = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(3);
    private const int MaxPollAttempts = 20;
    /// <summary>
    /// Limits consecutive transient poll failures only. A successful poll resets the count, so
    /// failures separated by successes never add up to this limit.
    /// </summary>
    private const int MaxNetworkErrorRetries = 10;

    private readonly IZaltaNixApi _api;
    private readonly IDbContextFactory<ZaltaNixDbContext> _dbFactory;
    private readonly ISettingsService _settings;
    private readonly ILogger<ContactScannerService> _logger;

    public ContactScannerService(
        IZaltaNixApi api,
        IDbContextFactory<ZaltaNixDbContext> dbFactory,
        ISettingsService settings,
        ILogger<ContactScannerService> logger)
    {
        _api = api;
        _dbFactory = dbFactory;
        _settings = settings;
        _logger = logger;
    }

    /// <summary>
    /// Upload a JPEG business card, poll until identification completes, and return the result when ready, failed, or timed out.
    /// </summary>
    public async Task<ContactScannerIdentifyResult> IdentifyAsync(
        byte[] jpeg,
        string? language = null,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // A null or zero-length image is rejected before anything is reported or sent.
        ArgumentNullException.ThrowIfNull(jpeg);
        if (jpeg.Length == 0)
        {
            throw new ArgumentException("Image bytes are empty.", nameof(jpeg));
        }

        progress?.Report("uploading");

        ScannedContactSubmitResponse submit;
        try
        {
            // Wraps the caller's array read-only without copying. The stream is disposed as soon
            // as the upload call returns.
            await using var ms = new MemoryStream(jpeg, writable: false);
            var part = new StreamPart(ms, "scanned_contact.jpg", "image/jpeg");
            submit = await _api.IdentifyContactAsync(part, language, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so the general catch below does not turn it into a Failed
            // result.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Contact Scanner upload failed");
            // Upload errors become a Failed result rather than an exception. The user-facing text
            // comes from MessageForUpload, and the raw exception message is passed along as
            // detail.
            return new ContactScannerIdentifyResult.Failed(MessageForUpload(ex), ex.Message);
        }

        _logger.LogInformation(
            "Contact Scanner submitted id={Id} task={TaskId} status={Status}",
            submit.Id,
            submit.TaskId,
            submit.Status);

        progress?.Report("processing");

        await Task.Delay(InitialPollDelay, cancellationToken).ConfigureAwait(false);

        var networkErrorCount = 0;
        // The inclusive bound gives attempts 0 through 20, which is 21 polls in total.
        for (var attempt = 0; attempt <= MaxPollAttempts; attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ScannedContactResponse latest;
            try
            {
                latest = await _api.GetScannedContactAsync(submit.Id, cancellationToken)
                    .ConfigureAwait(false);
                // Resets the transient-error streak after any successful poll.
                networkErrorCount = 0;

                // A non-terminal status is not cached. It falls through to the delay and the next
                // attempt.
                if (ContactScannerStatus.IsTerminal(latest.Status))
                {
                    var entity = await UpsertAsync(latest, SerializeResponse(latest), cancellationToken).ConfigureAwait(false);
                    progress?.Report(latest.Status);
                    // The case-insensitive check runs on the stored entity. Any other terminal
                    // status returns Ready with the cached row.
                    if (string.Equals(entity.Status, "failure", StringComparison.OrdinalIgnoreCase))
                    {
                        // Uses the error text taken from the stored entity when one is available,
                        // otherwise a generic message.
                        var message = ContactScannerUiText.TryGetErrorMessage(entity) ?? "Identification failed. Please try again.";
                        return new ContactScannerIdentifyResult.Failed(message);
                    }

                    return new ContactScannerIdentifyResult.Ready(entity);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex) when (IsTransient(ex))
            {
                // With MaxNetworkErrorRetries at 10, the tenth consecutive transient failure ends
                // the loop. Each failure still consumes one of the 21 attempts.
                networkErrorCount++;
                _logger.LogWarning(ex, "Contact Scanner poll transient error {Retry}/{Max} for id={Id}", networkErrorCount, MaxNetworkErrorRetries, submit.Id);
                if (networkErrorCount >= MaxNetworkErrorRetries)
                {
                    return new ContactScannerIdentifyResult.Failed(
                        "Repeated connection errors while identifying this person. Please check your network and try again.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Contact Scanner poll failed for id={Id}", submit.Id);
                // Errors that IsTransient rejects, such as a 4xx response, end identification at
                // once without retrying.
                return new ContactScannerIdentifyResult.Failed("Failed to check identification status. Please try again.");
            }

            // Skips the wait after the last attempt, so the timeout result is returned without an
            // extra 3 s delay.
            if (attempt < MaxPollAttempts)
            {
                await Task.Delay(PollInterval, cancellationToken).ConfigureAwait(false);
            }
        }

        // Reached only after every attempt either returned a non-terminal status or failed
        // transiently below the retry limit.
        return new ContactScannerIdentifyResult.Failed("Identification is taking longer than expected. Please try again.");
    }

    /// <summary>User-facing message when upload/submit fails.</summary>
    public static string MessageForUpload(Exception ex)
    {
        // Only a 503 from the API gets the availability message. Every other failure gets the
        // generic connection message.
        if (ex is ApiException { StatusCode: HttpStatusCode.ServiceUnavailable })
        {
            return "Contact Scanner is not available for your team right now.";
        }

        return "Upload failed. Please check your connection and try again.";
    }

    /// <summary>True when a poll failure looks like a transient network issue worth retrying.</summary>
    public static bool IsTransient(Exception ex)
    {
        if (ex is HttpRequestException)
        {
            return true;
        }

        // A zero status code or any 5xx code counts as transient. For example, 502 is retried and
        // 404 is not.
        return ex is ApiException api
            && ((int)api.StatusCode == 0 || (int)api.StatusCode >= 500);
    }

    /// <summary>
    /// Paginates GET /contact-scanner, upserts all rows into the local cache, and removes rows no longer on the server (full replace).
    /// </summary>
    public async Task<int> SyncListAsync(CancellationToken cancellationToken = default)
    {
        // When the feature is disabled, the method returns 0 without calling the API or opening
        // the database.
        if (!_settings.CanUseContactScanner)
        {
            _logger.LogDebug("Contact Scanner sync skipped — feature disabled");
            return 0;
        }

        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);

        // Collects every Id received across all pages. The delete step after the loop relies on
        // it.
        var seenIds = new HashSet<int>();
        // Holds entities added during this run, so an Id repeated on a later page updates the same
        // instance instead of adding a duplicate.
        var sessionAdded = new Dictionary<int, ScannedContactEntity>();
        var totalCount = 0;
        string? cursor = null;

        do
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Pages of up to 500 rows. A null cursor requests the first page.
            var page = await _api.GetScannedContactsAsync(per_page: 500, cursor: cursor, cancellationToken).ConfigureAwait(false);

            if (page.Data is { Count: > 0 })
            {
                // Bulk-load the entities this page may update instead of round-tripping per row.
                var pageIds = page.Data.Select(r => r.Id).Distinct().ToList();
                var existingOnPage = await db.ScannedContacts
                    .Where(c => pageIds.Contains(c.Id))
                    .ToDictionaryAsync(c => c.Id, cancellationToken)
                    .ConfigureAwait(false);

                foreach (var response in page.Data)
                {
                    seenIds.Add(response.Id);
                    var responseJson = SerializeResponse(response);

                    if (existingOnPage.TryGetValue(response.Id, out var existing)
                        || sessionAdded.TryGetValue(response.Id, out existing))
                    {
                        // Overwrites the tracked entity in place. SaveChangesAsync below writes
                        // the change.
                        response.ApplyTo(existing, responseJson);
                    }
                    else
                    {
                        var created = response.ToEntity(responseJson);
                        await db.ScannedContacts.AddAsync(created, cancellationToken).ConfigureAwait(false);
                        sessionAdded[response.Id] = created;
                        // Also registers the new entity in the page dictionary, so a duplicate Id
                        // within the same page updates it rather than adding it twice.
                        existingOnPage[response.Id] = created;
                    }
                }

                // Counts every received row, so an Id repeated across pages is counted each time.
                totalCount += page.Data.Count;

                // Release the server response graph as soon as it is mapped into the entities.
                page.Data.Clear();
            }

            // Persist each page instead of holding the whole collection until the end.
            await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            // The loop stops when the server returns a null or empty cursor. Pages with no data
            // are still saved and followed.
            cursor = page.NextCursor;
        } while (!string.IsNullOrEmpty(cursor));

        // Drop local rows no longer present on the server; ExecuteDeleteAsync applies immediately, no extra save needed.
        if (seenIds.Count == 0)
        {
            // An empty server list clears the whole cache.
            await db.ScannedContacts.ExecuteDeleteAsync(cancellationToken).ConfigureAwait(false);
        }
        else
        {
            // Removes any cached row whose Id appeared on no page. This completes the full-replace
            // behaviour.
            await db.ScannedContacts
                .Where(c => !seenIds.Contains(c.Id))
                .ExecuteDeleteAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        _logger.LogInformation("Contact Scanner synced {Count} record(s)", totalCount);
        return totalCount;
    }

    /// <summary>Local cache, newest first, optionally filtered by text.</summary>
    public async Task<List<ScannedContactEntity>> GetLocalAsync(string? search = null, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        // No tracking is needed because the results are read-only projections returned to the
        // caller.
        IQueryable<ScannedContactEntity> query = db.ScannedContacts.AsNoTracking();

        if (!string.IsNullOrWhiteSpace(search))
        {
            // The search text is trimmed, escaped, then wrapped. For example, "50%_off" becomes
            // "%50\%\_off%", which matches the literal text anywhere in a field.
            var pattern = "%" + EscapeLikePattern(search.Trim()) + "%";
            // DisplayName and CompanyName are matched directly. The nullable columns are
            // null-checked before LIKE is applied.
            query = query.Where(c =>
                EF.Functions.Like(c.DisplayName, pattern, "\\")
                || EF.Functions.Like(c.CompanyName, pattern, "\\")
                || (c.Email != null && EF.Functions.Like(c.Email, pattern, "\\"))
                || (c.Phone != null && EF.Functions.Like(c.Phone, pattern, "\\"))
                || (c.JobTitle != null && EF.Functions.Like(c.JobTitle, pattern, "\\")));
        }

        // Return a lean projection without the raw response JSON; ResponseJson stays "{}".
        // Call sites that need raw data load by Id via GetByIdAsync.
        return await query
            .OrderByDescending(c => c.CreatedAt)
            .ThenByDescending(c => c.Id)
            .Select(c => new ScannedContactEntity
            {
                Id = c.Id,
                TeamId = c.TeamId,
                UserId = c.UserId,
                DisplayName = c.DisplayName,
                CompanyName = c.CompanyName,
                MatchStatus = c.MatchStatus,
                Status = c.Status,
                ImageUrl = c.ImageUrl,
                CreatedAt = c.CreatedAt,
                UpdatedAt = c.UpdatedAt,
                Email = c.Email,
                JobTitle = c.JobTitle,
                Phone = c.Phone,
                ScannedByName = c.ScannedByName,
                ErrorMessage = c.ErrorMessage,
                ResponseJson = "{}",
            })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>Load one cached row by id (null if unknown).</summary>
    public async Task<ScannedContactEntity?> GetByIdAsync(int id, CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        // Returns the full row including ResponseJson, unlike GetLocalAsync, or null when the Id
        // is not cached.
        return await db.ScannedContacts.AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == id, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>PATCH editable fields; refreshes local cache.</summary>
    public async Task<ScannedContactEntity?> UpdateAsync(int id, Dictionary<string, object> body, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(body);
        // If the PATCH throws, the exception propagates and the cache is left unchanged. The
        // server's response is what gets cached.
        var response = await _api.PatchScannedContactAsync(id, body, cancellationToken).ConfigureAwait(false);
        return await UpsertAsync(response, SerializeResponse(response), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Mark resolved (required to commit); updates cache.</summary>
    public async Task<ScannedContactEntity?> ResolveAsync(int id, Dictionary<string, object>? fieldUpdates = null, CancellationToken cancellationToken = default)
    {
        // Copies the caller's dictionary so it is not mutated. The resolved flag overrides any
        // value the caller supplied under that key.
        var body = fieldUpdates != null ? new Dictionary<string, object>(fieldUpdates) : new Dictionary<string, object>();
        body["resolved"] = true;
        return await UpdateAsync(id, body, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Soft-delete on server and remove from local cache.</summary>
    public async Task DeleteAsync(int id, CancellationToken cancellationToken = default)
    {
        // The server delete runs first. If it throws, the local row stays. A row missing from the
        // cache afterwards is not an error.
        await _api.DeleteScannedContactAsync(id, cancellationToken).ConfigureAwait(false);

        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var existing = await db.ScannedContacts.FirstOrDefaultAsync(c => c.Id == id, cancellationToken).ConfigureAwait(false);
        if (existing != null)
        {
            db.ScannedContacts.Remove(existing);
            await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Updates the matching row or inserts a new one in a fresh context. The returned entity is no
    /// longer tracked once that context is disposed.
    /// </summary>
    private async Task<ScannedContactEntity> UpsertAsync(
        ScannedContactResponse response,
        string responseJson,
        CancellationToken cancellationToken)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken).ConfigureAwait(false);
        var existing = await db.ScannedContacts.FirstOrDefaultAsync(c => c.Id == response.Id, cancellationToken).ConfigureAwait(false);
        if (existing != null)
        {
            response.ApplyTo(existing, responseJson);
            await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            return existing;
        }

        var entity = response.ToEntity(responseJson);
        await db.ScannedContacts.AddAsync(entity, cancellationToken).ConfigureAwait(false);
        await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return entity;
    }

    /// <summary>
    /// Tries the source-generated serializer context first, then reflection with JsonOptions, and
    /// falls back to "{}" if both throw. That is the same placeholder GetLocalAsync uses.
    /// </summary>
    private static string SerializeResponse(ScannedContactResponse response)
    {
        try
        {
            return System.Text.Json.JsonSerializer.Serialize(
                response,
                Serialization.ZaltaNixJsonContext.Default.ScannedContactResponse);
        }
        catch
        {
            // Fallback for unexpected runtime-only JSON (should not hit for known contract types).
            try
            {
                return System.Text.Json.JsonSerializer.Serialize(response, JsonOptions);
            }
            catch
            {
                return "{}";
            }
        }
    }

    /// <summary>
    /// Used only by the reflection fallback in SerializeResponse. Null properties are omitted from
    /// the output.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>
    /// Escapes LIKE wildcards so search text matches literally.
    /// Paired with <c>EF.Functions.Like(column, pattern, "\")</c>.
    /// </summary>
    private static string EscapeLikePattern(string value)
    {
        // Backslashes are doubled first so the escapes added for % and _ are not doubled again.
        // For example, "a_b\c" becomes "a\_b\\c".
        return value
            .Replace("\\", "\\\\", StringComparison.Ordinal)
            .Replace("%", "\\%", StringComparison.Ordinal)
            .Replace("_", "\\_", StringComparison.Ordinal);
    }
}
