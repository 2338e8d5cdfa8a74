using ZaltaNix.Helpers;

namespace ZaltaNix.Contracts;

/// <summary>Abstraction over Office install detection so it can be replaced with a fake.</summary>
public interface IOfficeAppInstallDetector
{
    /// <summary>
    /// Lets tests substitute a fake; a null path means the executable could not be located.
    /// </summary>
    bool IsInstalled(OfficeAppKind app);
    string? TryGetExecutablePath(OfficeAppKind app);
}
