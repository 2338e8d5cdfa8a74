using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using ZaltaNix.Localization;

namespace ZaltaNix.Models
{
    /// <summary>
    /// Available interface languages. Persisted as the raw BCP-47 culture string
    /// (or "system").
    /// </summary>
    public sealed class AppLanguageOption
    {
        public AppLanguage Language { get; init; }
        public string RawValue { get; init; } = string.Empty;
        public string DisplayName { get; init; } = string.Empty;
    }

    public static class AppLanguageExtensions
    {
        /// <summary>
        /// The match is exact and case-sensitive, so "EN" or "fr-ca" resolve to System. Null and
        /// empty also mean System.
        /// </summary>
        public static AppLanguage FromRawValue(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return AppLanguage.System;
            return AllOptions.FirstOrDefault(o => o.RawValue == raw)?.Language ?? AppLanguage.System;
        }

        /// <summary>
        /// Throws if the language has no row in AllOptions.
        /// </summary>
        public static string ToRawValue(this AppLanguage language) =>
            AllOptions.First(o => o.Language == language).RawValue;

        public static string GetDisplayName(this AppLanguage language) =>
            AllOptions.First(o => o.Language == language).DisplayName;

        /// <summary>
        /// Applies the persisted UI culture (or OS culture when rawValue is
        /// null/empty) to the current thread and the WPF dispatcher-thread defaults.
        /// Must be invoked before any view is constructed so XAML-side
        /// {x:Static Strings.*} bindings see the new culture.
        /// </summary>
        public static void ApplyCulture(string rawValue)
        {
            CultureInfo culture;
            try
            {
                // "system" must match the System row's RawValue exactly. Any other text is handed
                // to CultureInfo.
                if (string.IsNullOrEmpty(rawValue) || rawValue == "system")
                    culture = CultureInfo.InstalledUICulture;
                else
                    culture = new CultureInfo(rawValue);
            }
            catch (CultureNotFoundException)
            {
                // An unknown culture name falls back to the OS UI culture instead of aborting
                // startup.
                culture = CultureInfo.InstalledUICulture;
            }

            // Setting both the current-thread values and the DefaultThread values means this
            // thread and any thread created afterwards format and look up resources in the same
            // culture.
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.CurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
        }

        /// <summary>
        /// Forces every new element in the application to pick up the current
        /// UI culture as <c>xml:lang</c>.
        /// </summary>
        public static void ApplyFrameworkLanguage()
        {
            // Reads CurrentUICulture, so ApplyCulture has to run first or elements get the old
            // language.
            var lang = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);
            try
            {
                // Type metadata can be overridden only once per type. A second call throws
                // ArgumentException, which the handler below catches.
                System.Windows.FrameworkElement.LanguageProperty.OverrideMetadata(
                    typeof(System.Windows.FrameworkElement),
                    new FrameworkPropertyMetadata(lang));
            }
            catch (ArgumentException)
            {
                // Metadata was already overridden by a previous call; update any
                // live windows directly so they render in the new culture.
                if (Application.Current is null) return;
                // Only windows that are open now are updated. Elements created later keep the
                // language from the first override.
                foreach (System.Windows.Window window in Application.Current.Windows)
                    window.Language = lang;
            }
        }

        /// <summary>
        /// Restarts the running process. Intended for the language-change flow,
        /// which needs to re-seed every view's <c>{x:Static Strings.*}</c>
        /// bindings under the new culture, since WPF doesn't re-evaluate those
        /// bindings on a culture change.
        /// </summary>
        public static void RestartProcess()
        {
            var exe = Environment.ProcessPath;
            // Without a known executable path no restart happens, and the current process keeps
            // running with the old bindings.
            if (string.IsNullOrEmpty(exe)) return;
            // The new instance is started before shutdown, so both processes exist briefly and the
            // new one must tolerate the old one still holding resources.
            Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true });
            Application.Current?.Shutdown();
        }

        public static IReadOnlyList<AppLanguageOption> AllOptions { get; } = new[]
        {
            new AppLanguageOption { Language = AppLanguage.System,             RawValue = "system",    DisplayName = Strings.Settings_Language_System },
            new AppLanguageOption { Language = AppLanguage.English,            RawValue = "en",        DisplayName = "English" },
            new AppLanguageOption { Language = AppLanguage.Danish,             RawValue = "da",        DisplayName = "Dansk — Danish" },
            new AppLanguageOption { Language = AppLanguage.Dutch,              RawValue = "nl",        DisplayName = "Nederlands — Dutch" },
            new AppLanguageOption { Language = AppLanguage.French,             RawValue = "fr",        DisplayName = "Français — French" },
            new AppLanguageOption { Language = AppLanguage.FrenchCanadian,     RawValue = "fr-CA",     DisplayName = "Français (Canada) — French Canadian" },
            new AppLanguageOption { Language = AppLanguage.German,             RawValue = "de",        DisplayName = "Deutsch — German" },
            new AppLanguageOption { Language = AppLanguage.Hindi,              RawValue = "hi",        DisplayName = "हिन्दी — Hindi" },
            new AppLanguageOption { Language = AppLanguage.Italian,            RawValue = "it",        DisplayName = "Italiano — Italian" },
            new AppLanguageOption { Language = AppLanguage.Japanese,           RawValue = "ja",        DisplayName = "日本語 — Japanese" },
            new AppLanguageOption { Language = AppLanguage.Korean,             RawValue = "ko",        DisplayName = "한국어 — Korean" },
            new AppLanguageOption { Language = AppLanguage.Polish,             RawValue = "pl",        DisplayName = "Polski — Polish" },
            new AppLanguageOption { Language = AppLanguage.PortugueseBrazil,   RawValue = "pt-BR",     DisplayName = "Português (Brasil) — Portuguese (Brazil)" },
            new AppLanguageOption { Language = AppLanguage.Spanish,            RawValue = "es",        DisplayName = "Español — Spanish" },
            new AppLanguageOption { Language = AppLanguage.SpanishLatinAmerica,RawValue = "es-419",    DisplayName = "Español (Latinoamérica) — Spanish (Latin America)" },
            new AppLanguageOption { Language = AppLanguage.SimplifiedChinese,  RawValue = "zh-Hans",   DisplayName = "中文 (简体) — Simplified Chinese" },
            new AppLanguageOption { Language = AppLanguage.TraditionalChinese, RawValue = "zh-Hant",   DisplayName = "中文 (繁體) — Traditional Chinese" },
        };
    }
}
