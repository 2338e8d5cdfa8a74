/*
 * A modal details view for one share template, bound to itself. The constructor derives all
 * display values once. When the template is already selected, the use button is disabled and
 * labelled "Selected", and the dialog cannot close with true.
 */
using System.Windows;
using Wpf.Ui.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;

namespace ZaltaNix.Views.Email;

public partial class SendEmailComposeTemplateDetailsDialog : FluentWindow
{
    public SendEmailComposeTemplateDetailsDialog(
        ShareTemplateResponse template,
        bool isSelected)
    {
        ArgumentNullException.ThrowIfNull(template);

        // These get-only properties raise no change notifications, so they are all set before
        // DataContext and InitializeComponent let bindings read them.
        ShareTemplate = template;
        DisplaySubject = SendEmailComposeTemplateBrowserCopy.DisplaySubject(template.Subject);
        CanUseTemplate = !isSelected;
        UseButtonText = isSelected ? "Selected" : "Use This Template";
        ExpiresText = SendEmailComposeTemplateBrowserCopy.FormatExpiresDate(template.ExpiresAt);
        // Example: no subject, a blank brand name and no expiry date give false, hiding the
        // metadata area.
        HasMetadata = DisplaySubject is not null ||
            !string.IsNullOrWhiteSpace(template.EffectiveBrandName) ||
            ExpiresText is not null;
        DataContext = this;
        InitializeComponent();
    }

    public ShareTemplateResponse ShareTemplate { get; }

    public string? DisplaySubject { get; }

    public bool CanUseTemplate { get; }

    public string UseButtonText { get; }

    public string? ExpiresText { get; }

    public bool HasMetadata { get; }

    private void Use_Click(object sender, RoutedEventArgs e)
    {
        if (!CanUseTemplate)
        {
            return;
        }

        DialogResult = true;
        Close();
    }
}
