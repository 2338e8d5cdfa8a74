using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using ZaltaNix.Data.Entities;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Helpers;

/// <summary>
/// Packs the local log queue into the backend's batch contract — 10 to 1000 entries
/// per request and a 512 KB JSONL body cap — with an adaptive target (grow after a
/// fully-acknowledged run, shrink to the floor on a retryable failure). An oversized
/// row never wedges the queue — it ships alone.
/// </summary>
public static class LogBatchPacker
{
    /// <summary>
    /// The smallest adaptive batch target.
    /// </summary>
    public const int MinBatchSize = 10;

    public const int MaxBatchSize = 1000;

    public const int InitialTargetBatchSize = 100;

    /// <summary>
    /// The 512 KB JSONL request-body budget.
    /// </summary>
    public const int JsonByteBudget = 512 * 1024;

    /// <summary>
    /// Clamps a proposed adaptive target into <c>[10, min(connectionCeiling,1000)]</c>.
    /// </summary>
    public static int ClampTarget(int adaptiveTarget, int connectionCeiling = MaxBatchSize)
        => Math.Clamp(adaptiveTarget, MinBatchSize, Math.Min(connectionCeiling, MaxBatchSize));

    /// <summary>
    /// Doubles the adaptive target. Never exceeds the connection ceiling.
    /// </summary>
    public static int GrowTarget(int adaptiveTarget, int connectionCeiling = MaxBatchSize)
        => ClampTarget(adaptiveTarget * 2, connectionCeiling);

    /// <summary>
    /// Snaps the adaptive target back to the floor on a retryable failure, so the next
    /// attempt is the smallest batch the contract accepts.
    /// </summary>
    public static int ShrinkTarget()
        => MinBatchSize;

    /// <summary>
    /// Packs rows from an already ordered candidate window, preserving its order.
    ///
    /// Lands whole rows until either <paramref name="fetchLimit"/>
    /// complete entries are included or adding another would exceed
    /// <paramref name="byteBudget"/>. A single row whose own encoded line is
    /// already larger than the budget is still returned on its own (never
    /// skipped or blocked), so it cannot strand the queue behind it.
    /// </summary>
    public static IReadOnlyList<LogEntryEntity> Pack(
        IReadOnlyList<LogEntryEntity> orderedCandidates,
        int fetchLimit,
        int byteBudget = JsonByteBudget)
    {
        if (orderedCandidates.Count == 0 || fetchLimit <= 0 || byteBudget <= 0)
        {
            return Array.Empty<LogEntryEntity>();
        }

        // Fewer candidates than the limit simply packs them all within the budget.
        int limit = Math.Min(fetchLimit, orderedCandidates.Count);

        // The initial capacity is capped so a large limit does not preallocate a big list.
        var packed = new List<LogEntryEntity>(Math.Min(limit, 64));
        int totalBytes = 0;

        for (int i = 0; i < limit; i++)
        {
            var entry = orderedCandidates[i];
            int lineBytes = EstimateRequestBytes(entry);

            // The first row is always taken, even over budget, so one huge row goes alone instead
            // of blocking the queue.
            if (packed.Count == 0)
            {
                packed.Add(entry);
                totalBytes = lineBytes;
                continue;
            }

            // The 1 counts the newline between lines. Example: 500 KB used plus a 20 KB line
            // passes 512 KB, so packing stops here and the row waits.
            if (totalBytes + 1 + lineBytes > byteBudget)
            {
                // Stopping here rather than skipping keeps the order intact; a later smaller row
                // never jumps ahead.
                break;
            }

            packed.Add(entry);
            totalBytes += 1 + lineBytes;
        }

        return packed;
    }

    /// <summary>
    /// UTF-8 byte count of a single JSONL line (no trailing newline) — the unit
    /// <see cref="Pack"/> budgets against.
    /// </summary>
    public static int EstimateRequestBytes(LogEntryEntity e)
    {
        // Uses the same options as the body, so the estimate matches the bytes actually sent.
        string json = JsonSerializer.Serialize(ToJsonlLine(e), JsonOptions);
        return Encoding.UTF8.GetByteCount(json);
    }

    /// <summary>
    /// Maps the entity onto the backend's per-entry JSON shape; the platform is always
    /// "windows".
    /// </summary>
    public static LogJsonlLine ToJsonlLine(LogEntryEntity e)
        => new()
        {
            Id = e.Id,
            Uuid = e.Uuid,
            Level = e.Level,
            Message = e.Message,
            TimestampMs = e.TimestampMs,
            Category = e.Category,
            UserId = e.UserId,
            TeamId = e.TeamId,
            AppVersion = e.AppVersion,
            OsVersion = e.OsVersion,
            Platform = "windows",
            MemoryUsageBytes = e.MemoryUsageBytes,
            MemoryAvailableBytes = e.MemoryAvailableBytes,
            Metadata = e.Metadata,
            IsSynced = false
        };

    /// <summary>
    /// Newline-separated JSON objects (JSONL) encoding of the given entries, in
    /// exactly the order given.
    /// </summary>
    public static byte[] ToJsonlBytes(IEnumerable<LogEntryEntity> entries)
    {
        using var ms = new MemoryStream();
        bool first = true;
        foreach (var entry in entries)
        {
            if (!first)
            {
                // Line Feed between JSONL records.
                ms.WriteByte(MinBatchSize);
            }

            first = false;
            var line = JsonSerializer.SerializeToUtf8Bytes(ToJsonlLine(entry), JsonOptions);
            ms.Write(line);
        }

        return ms.ToArray();
    }

    /// <summary>
    /// The JSONL body as <c>application/x-ndjson</c> content, not a JSON array.
    /// </summary>
    public static HttpContent ToJsonlContent(IEnumerable<LogEntryEntity> entries) =>
        new ByteArrayContent(ToJsonlBytes(entries))
        {
            Headers = { ContentType = new MediaTypeHeaderValue("application/x-ndjson") }
        };

    /// <summary>
    /// Same mapping as <see cref="ToJsonlLine"/>.
    /// </summary>
    public static LogJsonlLine ToRequest(LogEntryEntity e) => ToJsonlLine(e);

    /// <summary>
    /// Null fields are omitted, shortening each line and the byte estimate alike.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
}
