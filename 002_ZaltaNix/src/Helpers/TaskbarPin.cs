/*
 * Manages pinning the app to the Windows taskbar and a one-time offer to pin it.
 * EnsureAppUserModelId tags the process with a fixed app ID. GetAvailabilityAsync refreshes the
 * Start shortcut, then asks the WinRT TaskbarManager whether pinning is possible, and turns any
 * error into Unavailable. ShouldOfferPinPromptAsync and RequestPinAsync both rely on that check
 * and share the persistent "taskbar_pin_prompt_completed" setting; CompletePrompt sets it once the
 * offer should not return.
 */
using Microsoft.Extensions.Logging;
using ZaltaNix.Contracts;
using ZaltaNix.Localization;
using Windows.UI.Shell;

namespace ZaltaNix.Helpers;

/// <summary>
/// Taskbar pinning via WinRT TaskbarManager. Process AUMID (ZaltaNix.Desktop) must match
/// the Start-menu shortcut so RequestPinCurrentAppAsync can complete.
/// </summary>
public static class TaskbarPin
{
	/// <summary>
	/// Results are checked in order: unsupported first, then not allowed, then already pinned.
	/// Unavailable means the check threw.
	/// </summary>
	public enum Availability
	{
		CanPin,
		AlreadyPinned,
		NotAllowed,
		NotSupported,
		Unavailable
	}

	public readonly record struct SettingsPresentation(string StatusText, string ButtonText, bool CanPin);

	[System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true)]
	private static extern int SetCurrentProcessExplicitAppUserModelID(
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string appID);

	/// <summary>
	/// Returns nothing. A non-zero HRESULT is logged in hex, and any exception from the native call
	/// is logged and swallowed, so callers never see a failure.
	/// </summary>
	public static void EnsureAppUserModelId(ILogger? log = null)
	{
		try
		{
			var hr = SetCurrentProcessExplicitAppUserModelID("ZaltaNix.Desktop");
			if (hr != 0)
				log?.LogWarning("Taskbar pin: SetCurrentProcessExplicitAppUserModelID failed hr=0x{Hr:X8} id={Id}", hr, "ZaltaNix.Desktop");
			else
				log?.LogInformation("Taskbar pin: process AUMID set to {Id}", "ZaltaNix.Desktop");
		}
		catch (Exception ex)
		{
			log?.LogWarning(ex, "Taskbar pin: failed to set process AUMID");
		}
	}

	public static async Task<Availability> GetAvailabilityAsync(ILogger? log = null)
	{
		try
		{
			// Runs before every TaskbarManager query, so both the offer decision and the pin
			// request refresh the shortcut first.
			ShellStartShortcut.EnsureZaltaNixWithAumid(log);

			var taskbar = TaskbarManager.GetDefault();
			log?.LogInformation("Taskbar pin: IsSupported={Supported} IsPinningAllowed={Allowed}",
				taskbar.IsSupported,
				taskbar.IsPinningAllowed);

			if (!taskbar.IsSupported)
				return Availability.NotSupported;
			if (!taskbar.IsPinningAllowed)
				return Availability.NotAllowed;

			var pinned = await taskbar.IsCurrentAppPinnedAsync();
			log?.LogInformation("Taskbar pin: IsCurrentAppPinned={Pinned}", pinned);
			return pinned ? Availability.AlreadyPinned : Availability.CanPin;
		}
		catch (Exception ex)
		{
			// Any exception, including one from the shortcut step, becomes Unavailable instead of
			// propagating.
			log?.LogWarning(ex, "Taskbar pin availability check failed");
			return Availability.Unavailable;
		}
	}

	/// <summary>
	/// Only CanPin enables the button. Unavailable and any other value fall to the unknown status
	/// with the Pin label.
	/// </summary>
	public static SettingsPresentation GetSettingsPresentation(Availability availability) =>
		availability switch
		{
			Availability.CanPin => new(Strings.Settings_Taskbar_StatusCanPin, Strings.Settings_Taskbar_Pin, true),
			Availability.AlreadyPinned => new(Strings.Settings_Taskbar_StatusPinned, Strings.Settings_Taskbar_Pinned, false),
			Availability.NotAllowed => new(Strings.Settings_Taskbar_StatusNotAllowed, Strings.Settings_Taskbar_Pin, false),
			Availability.NotSupported => new(Strings.Settings_Taskbar_StatusNotSupported, Strings.Settings_Taskbar_Pin, false),
			_ => new(Strings.Settings_Taskbar_StatusUnknown, Strings.Settings_Taskbar_Pin, false),
		};

	public static async Task<bool> ShouldOfferPinPromptAsync(ISettingsService settings, ILogger? log = null)
	{
		// Once this flag is set, no availability probe runs again.
		if (settings.GetValue<bool>("taskbar_pin_prompt_completed", false))
		{
			log?.LogInformation("Taskbar pin: skip — prompt already completed");
			return false;
		}

		var availability = await GetAvailabilityAsync(log);
		switch (availability)
		{
			case Availability.CanPin:
				log?.LogInformation("Taskbar pin: will show in-app offer");
				return true;
			// These outcomes are treated as final and mark the prompt done. NotAllowed below
			// leaves the flag unset, so a later call checks again.
			case Availability.AlreadyPinned:
			case Availability.NotSupported:
			case Availability.Unavailable:
				CompletePrompt(settings);
				log?.LogInformation("Taskbar pin: skip — {Availability}", availability);
				return false;
			case Availability.NotAllowed:
				log?.LogInformation("Taskbar pin: skip — pinning not allowed (need Start menu shortcut / policy)");
				return false;
			default:
				return false;
		}
	}

	/// <summary>Call only after user consents — shows Windows shell pin UI.</summary>
	public static async Task<bool> RequestPinAsync(ISettingsService settings, ILogger? log = null)
	{
		try
		{
			// Availability is checked again here instead of reusing the result from the offer.
			var availability = await GetAvailabilityAsync(log);
			if (availability != Availability.CanPin)
			{
				if (availability == Availability.AlreadyPinned)
				{
					CompletePrompt(settings);
					return true;
				}

				log?.LogInformation("Taskbar pin request aborted: {Availability}", availability);
				if (availability is Availability.NotSupported or Availability.Unavailable)
					CompletePrompt(settings);
				return false;
			}

			var taskbar = TaskbarManager.GetDefault();
			// The prompt is marked done whatever the user chooses, so a declined request is not
			// offered again. The returned flag reports the outcome.
			var pinned = await taskbar.RequestPinCurrentAppAsync();
			CompletePrompt(settings);
			log?.LogInformation("Taskbar pin request completed; pinned={Pinned}", pinned);
			return pinned;
		}
		catch (Exception ex)
		{
			log?.LogWarning(ex, "Taskbar pin request failed");
			CompletePrompt(settings);
			return false;
		}
	}

	public static void DismissPrompt(ISettingsService settings) => CompletePrompt(settings);

	private static void CompletePrompt(ISettingsService settings)
	{
		// The write's task is discarded, which keeps this method synchronous. FlushPending is
		// called straight after it.
		_ = settings.SetValueAsync("taskbar_pin_prompt_completed", true);
		settings.FlushPending();
	}
}
