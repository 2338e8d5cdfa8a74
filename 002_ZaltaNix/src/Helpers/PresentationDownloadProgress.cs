using ZaltaNix.Data.Entities;

namespace ZaltaNix.Helpers;

/// <summary>Byte-weighted progress of a presentation download.</summary>
public static class PresentationDownloadProgress
{
    /// <summary>Sum of the rows' sizes; unknown (zero or negative) sizes add nothing.</summary>
    public static long SumExpectedBytes(IEnumerable<PresentationFileEntity> files)
    {
        ArgumentNullException.ThrowIfNull(files);
        long total = 0;
        foreach (var file in files)
        {
            if (file.Size > 0)
                total += file.Size;
        }
        return total;
    }

    /// <summary>
    /// Fraction 0..1 of <paramref name="expectedBytes"/> read so far. Without a known total it
    /// stays 0, and reads beyond the total (sizes reported too small) stop at 1.
    /// </summary>
    public static double FromBytes(long bytesRead, long expectedBytes)
    {
        if (expectedBytes <= 0 || bytesRead <= 0)
            return 0;
        return Math.Min(1.0, (double)bytesRead / expectedBytes);
    }
}
