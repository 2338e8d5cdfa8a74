namespace ZaltaNix.Helpers;

/// <summary>Labels of the template browser's segment picker.</summary>
public static class SendEmailComposeTemplateBrowserSegmentUi
{
    public static string Title(SendEmailComposeTemplateBrowserSegment segment) => segment switch
    {
        SendEmailComposeTemplateBrowserSegment.Featured => "Featured",
        SendEmailComposeTemplateBrowserSegment.Recent => "Recent",
        _ => "All",
    };
}
