/*
 * Maps each AppearanceMode to the string stored in settings and to a localized display name.
 * AllOptions is the single table that all three lookups search.
 */
using System.Collections.Generic;
using System.Linq;
using ZaltaNix.Localization;

namespace ZaltaNix.Models
{
    /// <summary>
    /// Appearance mode definition
    /// </summary>
    public sealed class AppearanceModeOption
    {
        public AppearanceMode Mode { get; init; }
        public string RawValue { get; init; } = string.Empty;
        public string DisplayName { get; init; } = string.Empty;
    }

    public static class AppearanceModeExtensions
    {
        /// <summary>
        /// First throws InvalidOperationException when a mode has no row in AllOptions, so every
        /// enum value needs an entry there; GetDisplayName depends on the same table.
        /// </summary>
        public static string ToRawValue(this AppearanceMode mode) =>
            AllOptions.First(o => o.Mode == mode).RawValue;

        public static AppearanceMode FromRawValue(string raw)
        {
            // A null, empty or unmatched string falls back to System, and the match is
            // case-sensitive, so "dark" gives System rather than Dark.
            if (string.IsNullOrEmpty(raw)) return AppearanceMode.System;
            return AllOptions.FirstOrDefault(o => o.RawValue == raw)?.Mode ?? AppearanceMode.System;
        }

        public static string GetDisplayName(this AppearanceMode mode) =>
            AllOptions.First(o => o.Mode == mode).DisplayName;

        public static IReadOnlyList<AppearanceModeOption> AllOptions { get; } = new[]
        {
            new AppearanceModeOption { Mode = AppearanceMode.System, RawValue = "System", DisplayName = Strings.Settings_Appearance_System },
            new AppearanceModeOption { Mode = AppearanceMode.Light,  RawValue = "Light",  DisplayName = Strings.Settings_Appearance_Light },
            new AppearanceModeOption { Mode = AppearanceMode.Dark,   RawValue = "Dark",   DisplayName = Strings.Settings_Appearance_Dark },
        };
    }
}
