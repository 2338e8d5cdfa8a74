/*
 * Result of a contact scan identification: Ready carrying the scanned entity, or Failed with a
 * message and optional detail.
 */
using ZaltaNix.Data.Entities;

namespace ZaltaNix.Services;

public abstract record ContactScannerIdentifyResult
{
    public sealed record Ready(ScannedContactEntity Entity) : ContactScannerIdentifyResult;

    public sealed record Failed(string Message, string? Detail = null) : ContactScannerIdentifyResult;
}
