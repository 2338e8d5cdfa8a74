/*
 * Names whether an app update may proceed, or why it is blocked.
 */
namespace ZaltaNix.Contracts;

public enum AppUpdateBlockReason
{
    Allowed = 0,
    TeamDisabled = 1,
    MdmPolicy = 2,
    AutoPreferenceOff = 3,
    Throttled = 4,
    NotInstalled = 5,
}
