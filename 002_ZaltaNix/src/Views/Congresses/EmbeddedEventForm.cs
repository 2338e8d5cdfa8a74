using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZaltaNix.Data;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models;
using ZaltaNix.Services;
using ZaltaNix.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace ZaltaNix.Views.Congresses;

/// <summary>
/// Loads an event's attached form behind a <see cref="FormViewModel"/>, together
/// with the attendee's stored answers.
/// </summary>
internal static class EmbeddedEventForm
{
    /// <summary>
    /// The event's form as a <see cref="FormViewModel"/> for the attendee, noting
    /// the stored response (<paramref name="formResponseId"/>, else the attendee's
    /// latest) — or null when the event has no form.
    /// </summary>
    public static async Task<FormViewModel?> TryLoadAsync(
        EventEntity ev, string attendeeId, int? formResponseId, CancellationToken ct = default)
    {
        // An event without an attached form yields null, so the caller shows no embedded form.
        if (ev.FormId is not int formId) return null;

        var downloader = App.GetService<FormDownloader>();
        var entity = await downloader.GetFormByIdAsync(formId, ct).ConfigureAwait(true);
        if (entity is null)
        {
            // Not synced to this device yet — fetch the event's forms and retry once.
            await downloader.SyncFormsAsync(ct).ConfigureAwait(true);
            // This is a single retry after one sync. If the form is still missing, the method
            // returns null rather than looping.
            entity = await downloader.GetFormByIdAsync(formId, ct).ConfigureAwait(true);
        }
        if (entity is null) return null;

        var form = FormData.FromJson(entity.Id, entity.Name, entity.Fields);
        // Unparseable JSON or a form with zero pages is treated like having no form at all.
        if (form is null || form.Pages.Count == 0) return null;

        var vm = new FormViewModel(
            form, attendeeId, App.GetService<ZaltaNix.Contracts.Api.IZaltaNixApi>(),
            App.GetService<IDbContextFactory<ZaltaNixDbContext>>(),
            App.GetService<ILogger<FormViewModel>>()) { EventId = ev.Id };

        // Pre-fill the stored answers so re-scans edit rather than overwrite.
        var storedResponses = await ReadStoredResponsesAsync(form.Id, attendeeId, formResponseId, ct);
        // The id is passed on even when the answers came from the latest-response fallback, or
        // when no answers were found.
        vm.NoteExistingResponse(formResponseId, storedResponses);
        return vm;
    }

    /// <summary>
    /// Looks up by explicit id first. When there is no id or no matching row, it falls back to the
    /// attendee's most recently submitted response for this form. An empty attendee id skips that
    /// fallback.
    /// </summary>
    private static async Task<string?> ReadStoredResponsesAsync(
        int formId, string attendeeId, int? formResponseId, CancellationToken ct)
    {
        var dbFactory = App.GetService<IDbContextFactory<ZaltaNixDbContext>>();
        await using var db = await dbFactory.CreateDbContextAsync(ct);
        FormResponseEntity? response = null;
        if (formResponseId is int responseId)
            response = await db.FormResponses.AsNoTracking()
                .FirstOrDefaultAsync(r => r.Id == responseId, ct);
        if (response is null && !string.IsNullOrEmpty(attendeeId))
            response = await db.FormResponses.AsNoTracking()
                .Where(r => r.AttendeeId == attendeeId && r.FormId == formId)
                .OrderByDescending(r => r.SubmittedAt)
                .FirstOrDefaultAsync(ct);
        // A blank or whitespace-only stored payload counts as no answers and becomes null.
        return string.IsNullOrWhiteSpace(response?.Responses) ? null : response.Responses;
    }
}
