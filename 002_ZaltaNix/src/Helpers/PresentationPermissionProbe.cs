/*
 * Reports the current permission state for camera, microphone, location, Bluetooth, the photo
 * library and Windows Hello as anonymous objects. Device classes go through ProbeDeviceClass and
 * Map into one of the From* tables. Bluetooth is checked as an app capability, photos by touching
 * the Pictures library, and biometrics through UserConsentVerifier. Probe failures map to a
 * not-determined or unavailable shape instead of throwing. The static overrides replace the
 * platform calls and are shared by every instance.
 */
namespace ZaltaNix.Helpers;

using System;
using System.Threading.Tasks;

using Windows.Devices.Enumeration;
using Windows.Security.Authorization.AppCapabilityAccess;
using Windows.Security.Credentials.UI;
using Windows.Storage;

/// <summary>
/// Read-only probe of current platform permission status: never triggers a consent dialog,
/// it only observes current platform status.
/// </summary>
internal sealed class PresentationPermissionProbe
{
    /// <summary>
    /// When set, its result replaces the platform status for every device class.
    /// </summary>
    internal static Func<DeviceClass, DeviceAccessStatus>? DeviceAccessOverride { get; set; }
    /// <summary>
    /// ProbePhotoLibrary returns this as it is and skips the platform check.
    /// </summary>
    internal static object? PhotoLibraryOverride { get; set; }
    internal static Func<Task<UserConsentVerifierAvailability>>? BiometricOverride { get; set; }

    public object Camera() => ProbeDeviceClass(DeviceClass.VideoCapture, Kind.Media);

    public object Microphone() => ProbeDeviceClass(DeviceClass.AudioCapture, Kind.Media);

    public object Location() => ProbeDeviceClass(DeviceClass.Location, Kind.Location);

    public object Bluetooth() => ProbeBluetooth();

    public object PhotoLibrary() => ProbePhotoLibrary();

    public ValueTask<object> BiometricAsync() => ProbeBiometricAsync();

    /// <summary>
    /// Allowed is the only ready state; any status not listed, including Unspecified, becomes
    /// "not_determined".
    /// </summary>
    public static object FromMedia(DeviceAccessStatus status) => status switch
    {
        DeviceAccessStatus.Allowed => new { state = "authorized", ready = true },
        DeviceAccessStatus.DeniedByUser => new { state = "denied", ready = false },
        DeviceAccessStatus.DeniedBySystem => new { state = "restricted", ready = false },
        _ => new { state = "not_determined", ready = false },
    };

    public static object FromLocation(DeviceAccessStatus status) => status switch
    {
        DeviceAccessStatus.Allowed => new { state = "authorized_always", ready = true },
        DeviceAccessStatus.DeniedByUser => new { state = "denied", ready = false },
        DeviceAccessStatus.DeniedBySystem => new { state = "restricted", ready = false },
        _ => new { state = "not_determined", ready = false },
    };

    public static object FromBluetooth(DeviceAccessStatus status) => status switch
    {
        DeviceAccessStatus.Allowed => new { state = "allowed_always", ready = true },
        DeviceAccessStatus.DeniedByUser => new { state = "denied", ready = false },
        DeviceAccessStatus.DeniedBySystem => new { state = "restricted", ready = false },
        _ => new { state = "not_determined", ready = false },
    };

    /// <summary>
    /// Only Available reports true; values not listed, such as DeviceNotPresent, report method
    /// "none" with no reason.
    /// </summary>
    public static object FromBiometric(UserConsentVerifierAvailability availability) => availability switch
    {
        UserConsentVerifierAvailability.Available => new { available = true, method = "windows_hello", reason = (string?)null },
        UserConsentVerifierAvailability.NotConfiguredForUser => new { available = false, method = "windows_hello", reason = "Windows Hello is not configured" },
        UserConsentVerifierAvailability.DisabledByPolicy => new { available = false, method = "windows_hello", reason = "Windows Hello is disabled by policy" },
        UserConsentVerifierAvailability.DeviceBusy => new { available = false, method = "windows_hello", reason = "Windows Hello is busy" },
        _ => new { available = false, method = "none", reason = (string?)null },
    };

    public object ProbeDeviceClass(DeviceClass deviceClass, Kind kind)
    {
        DeviceAccessStatus status;
        try
        {
            // The ?. call makes the override's result nullable, so the platform query runs only
            // when no override is set.
            status = DeviceAccessOverride?.Invoke(deviceClass)
                ?? DeviceAccessInformation.CreateFromDeviceClass(deviceClass).CurrentStatus;
        }
        catch
        {
            // A throw from the override or from the platform becomes Unspecified, which each table
            // reports as not_determined.
            status = DeviceAccessStatus.Unspecified;
        }
        return Map(kind, status);
    }

    /// <summary>
    /// Kind.Media and any unlisted value fall back to the media table.
    /// </summary>
    private static object Map(Kind kind, DeviceAccessStatus status) => kind switch
    {
        Kind.Location => FromLocation(status),
        Kind.Bluetooth => FromBluetooth(status),
        _ => FromMedia(status),
    };

    public object ProbeBluetooth()
    {
        try
        {
            var capability = AppCapability.Create("bluetooth");
            // Capability statuses are translated into DeviceAccessStatus so that the same
            // Bluetooth table applies.
            return FromBluetooth(MapCapability(capability.CheckAccess()));
        }
        catch
        {
            return FromBluetooth(DeviceAccessStatus.Unspecified);
        }
    }

    public object ProbePhotoLibrary()
    {
        if (PhotoLibraryOverride is { } stub)
            return stub;

        try
        {
            // Reading the property is the probe: success counts as authorized,
            // UnauthorizedAccessException as denied, and any other failure as not determined.
            _ = KnownFolders.PicturesLibrary;
            return FromMedia(DeviceAccessStatus.Allowed);
        }
        catch (UnauthorizedAccessException)
        {
            return FromMedia(DeviceAccessStatus.DeniedByUser);
        }
        catch
        {
            return FromMedia(DeviceAccessStatus.Unspecified);
        }
    }

    public async ValueTask<object> ProbeBiometricAsync()
    {
        try
        {
            var override_ = BiometricOverride;
            var availability = override_ is not null
                ? await override_().ConfigureAwait(false)
                : await UserConsentVerifier.CheckAvailabilityAsync();
            return FromBiometric(availability);
        }
        catch (Exception ex)
        {
            // Unlike the table shapes, this one passes the exception message out as the reason.
            return new { available = false, method = "none", reason = ex.Message };
        }
    }

    /// <summary>
    /// Values with no counterpart, such as UserPromptRequired or NotDeclaredByApp, become
    /// Unspecified.
    /// </summary>
    private static DeviceAccessStatus MapCapability(AppCapabilityAccessStatus status) => status switch
    {
        AppCapabilityAccessStatus.Allowed => DeviceAccessStatus.Allowed,
        AppCapabilityAccessStatus.DeniedByUser => DeviceAccessStatus.DeniedByUser,
        AppCapabilityAccessStatus.DeniedBySystem => DeviceAccessStatus.DeniedBySystem,
        _ => DeviceAccessStatus.Unspecified,
    };

    internal enum Kind
    {
        Media,
        Location,
        Bluetooth,
    }
}
