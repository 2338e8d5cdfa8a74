using ZaltaNix.Contracts;

namespace ZaltaNix.Helpers;

/// <summary>Keeps the template browser's filter per team in the settings store.</summary>
public static class SendEmailComposeTemplateFilterStore
{
    private static string Key(int teamId) => $"send_email_compose_template_filter_{teamId}";

    /// <summary>The team's saved filter; an empty filter when none is saved or it cannot be read.</summary>
    public static SendEmailComposeTemplateFilter Load(ISettingsService settings, int teamId) =>
        settings.GetValue<SendEmailComposeTemplateFilter>(Key(teamId)) ?? new SendEmailComposeTemplateFilter();

    public static void Save(ISettingsService settings, int teamId, SendEmailComposeTemplateFilter filter) =>
        _ = settings.SetValueAsync(Key(teamId), filter);
}
