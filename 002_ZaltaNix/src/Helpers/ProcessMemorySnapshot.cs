/*
 * Captures the current process's working set and the GC's total available memory as nullable byte
 * counts; any failure returns default, with both values null.
 */
namespace ZaltaNix.Helpers;

using System.Diagnostics;

public readonly record struct ProcessMemorySnapshot(
    long? UsageBytes,
    long? AvailableBytes)
{
    public static ProcessMemorySnapshot Current()
    {
        try
        {
            using var proc = Process.GetCurrentProcess();
            var workingSet = proc.WorkingSet64;
            if (workingSet <= 0) workingSet = 0;

            // Total memory available to the runtime
            long? totalPhys = null;
            // This has its own try so that a failure reading GC info still returns the working
            // set.
            try
            {
                var gcInfo = GC.GetGCMemoryInfo();
                if (gcInfo.TotalAvailableMemoryBytes > 0)
                    totalPhys = gcInfo.TotalAvailableMemoryBytes;
            }
            catch { }

            return new ProcessMemorySnapshot(
                UsageBytes: workingSet > 0 ? workingSet : null,
                AvailableBytes: totalPhys);
        }
        catch
        {
            return default;
        }
    }
}
