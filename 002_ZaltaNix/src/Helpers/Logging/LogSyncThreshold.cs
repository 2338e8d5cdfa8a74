using System;

namespace ZaltaNix.Helpers.Logging;

/// <summary>
/// Umbral de subida temprana de logs para evitar acumular miles de filas antes del cron diario.
/// </summary>
public static class LogSyncThreshold
{
    public const int Default = 10;

    /// <summary>
    /// Thresholds of zero or below become 1, which avoids division by zero in Crossed.
    /// </summary>
    public static int Clamp(int threshold) => Math.Max(1, threshold);

    /// <summary>
    /// True cuando el total de <c>&lt;user&gt;.log</c> cruza un múltiplo del umbral tras un batch.
    /// Ej. umbral 10: 8 → 11 (cruza 10); 19 → 20 (cruza 20); 2 → 9 (no).
    /// </summary>
    public static bool Crossed(int previousCount, int added, int threshold)
    {
        if (added <= 0)
        {
            return false;
        }

        var t = Clamp(threshold);
        // Compares bucket indices. With threshold 10, 8+3 gives buckets 0 and 1, so it crosses;
        // 10+5 gives 1 and 1, so it does not.
        return previousCount / t != (previousCount + added) / t;
    }
}
