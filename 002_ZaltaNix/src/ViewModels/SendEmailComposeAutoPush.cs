namespace ZaltaNix.ViewModels;

/// <summary>Which mutation (if any) to push to the email WebView after a pending send-email modal resolution is applied.</summary>
public enum SendEmailComposeAutoPush
{
    /// <summary>
    /// None pushes nothing to the WebView; Recipients pushes only the recipient rows; Template
    /// pushes the new template definition.
    /// </summary>
    None,
    /// <summary>Only recipient rows changed.</summary>
    Recipients,
    /// <summary>Selected template changed — push the new template definition.</summary>
    Template,
}
