/*
 * Shows modal Wpf.Ui content dialogs for confirmations, alerts and single-line text prompts. The
 * instance methods go through the injected IContentDialogService and its default host. The
 * internal static variants instead build each dialog on a ContentDialogHost that the caller
 * supplies, then call ShowAsync on the dialog itself. Both prompt paths use CreatePrompt to build
 * the text box and its guard against blank input, and ReadPrompt to turn the result into trimmed
 * text or null. Every dialog gets ContentDialogBindStub.Instance as its DataContext.
 */
using ZaltaNix.Contracts;
using ZaltaNix.Helpers;
using ZaltaNix.Localization;
using Wpf.Ui;
using Wpf.Ui.Controls;
using TextBox = Wpf.Ui.Controls.TextBox;
using ContentDialog = Wpf.Ui.Controls.ContentDialog;

namespace ZaltaNix.Services;

/// <summary>
/// <see cref="IAppDialogs"/> 的實作,包裝 Wpf.Ui <see cref="IContentDialogService"/>。
/// </summary>
public sealed class AppDialogs(IContentDialogService contentDialogs) : IAppDialogs
{
    public async Task<bool> ConfirmAsync(
        string title,
        string message,
        string? primaryText = null,
        bool destructive = false,
        string? closeText = null,
        CancellationToken cancellationToken = default,
        bool isDefaultConfirm = true)
    {
        // Null captions fall back to the localized OK and Cancel strings, so callers pass text
        // only when they want different wording.
        primaryText ??= Strings.Common_OK;
        closeText ??= Strings.Common_Cancel;

        // The secondary button is disabled, so the outcome is either Primary (confirm) or anything
        // else (not confirmed). A destructive action gets a danger-styled primary button and makes
        // Close the default. For example, destructive false with isDefaultConfirm true makes
        // Primary the default, and isDefaultConfirm false alone also moves the default to Close.
        var dialog = new ContentDialog
        {
            Title = title,
            Content = message,
            PrimaryButtonText = primaryText,
            CloseButtonText = closeText,
            IsSecondaryButtonEnabled = false,
            PrimaryButtonAppearance = destructive ? ControlAppearance.Danger : ControlAppearance.Primary,
            DefaultButton = destructive || !isDefaultConfirm ? ContentDialogButton.Close : ContentDialogButton.Primary,
        };
        dialog.DataContext = ContentDialogBindStub.Instance;
        // ConfigureAwait(true) brings the continuation back to the captured context, which is the
        // UI thread when the caller is on the UI.
        var result = await contentDialogs.ShowAsync(dialog, cancellationToken).ConfigureAwait(true);
        // Only the primary button counts as yes. The close button or any other result returns
        // false.
        return result == ContentDialogResult.Primary;
    }

    public async Task AlertAsync(
        string title,
        string message,
        string? closeText = null,
        CancellationToken cancellationToken = default)
    {
        closeText ??= Strings.Common_OK;
        // Only the close button is enabled, so the dialog is a plain acknowledgement and its
        // result is ignored.
        var dialog = new ContentDialog
        {
            Title = title,
            Content = message,
            CloseButtonText = closeText,
            IsPrimaryButtonEnabled = false,
            IsSecondaryButtonEnabled = false,
            DefaultButton = ContentDialogButton.Close,
        };
        dialog.DataContext = ContentDialogBindStub.Instance;
        await contentDialogs.ShowAsync(dialog, cancellationToken).ConfigureAwait(true);
    }

    /// <inheritdoc />
    public Task<bool> ConfirmDeleteAttendeeAsync(CancellationToken cancellationToken = default) =>
        ConfirmAsync(
            Strings.Dialog_DeleteAttendee_Title,
            Strings.Dialog_DeleteAttendee_Message,
            Strings.Common_Delete,
            destructive: true,
            cancellationToken: cancellationToken);

    public async Task<string?> PromptAsync(
        string title,
        string prompt,
        int maxLength,
        string? primaryText = null,
        string? closeText = null,
        CancellationToken cancellationToken = default)
    {
        // Caption defaults are applied here because CreatePrompt takes non-null captions.
        var (dialog, box) = CreatePrompt(title, prompt, maxLength, primaryText ?? Strings.Common_OK, closeText ?? Strings.Common_Cancel);
        var result = await contentDialogs.ShowAsync(dialog, cancellationToken).ConfigureAwait(true);
        // The await above resumes on the captured context. ReadPrompt needs this because it reads
        // the TextBox, which is a UI control.
        return ReadPrompt(result, box);
    }

    // ─────────── 限定範圍到單一 ContentDialogHost 的對話框 ───────────
    // 明確指定 Host,對話框就只占該 Host 所在的區塊。

    internal static async Task<bool> ShowConfirmOnHostAsync(
        ContentDialogHost host,
        string title,
        string message,
        string? primaryText,
        string? closeText,
        bool destructive = false,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(host);
        // Passing host to the constructor places the dialog in that host's area instead of the
        // service's default host. Unlike ConfirmAsync, primaryText and closeText are used exactly
        // as given with no localized fallback, and there is no isDefaultConfirm option.
        var dialog = new ContentDialog(host)
        {
            Title = title,
            Content = message,
            PrimaryButtonText = primaryText,
            CloseButtonText = closeText,
            IsSecondaryButtonEnabled = false,
            PrimaryButtonAppearance = destructive ? ControlAppearance.Danger : ControlAppearance.Primary,
            DefaultButton = destructive ? ContentDialogButton.Close : ContentDialogButton.Primary,
        };
        dialog.DataContext = ContentDialogBindStub.Instance;
        // The dialog is shown through its own ShowAsync because the host was bound at construction
        // and a static method has no injected service.
        var result = await dialog.ShowAsync(cancellationToken).ConfigureAwait(true);
        return result == ContentDialogResult.Primary;
    }

    internal static async Task ShowAlertOnHostAsync(
        ContentDialogHost host,
        string title,
        string message,
        string? closeText = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(host);
        var dialog = new ContentDialog(host)
        {
            Title = title,
            Content = message,
            CloseButtonText = closeText ?? Strings.Common_OK,
            IsPrimaryButtonEnabled = false,
            IsSecondaryButtonEnabled = false,
            DefaultButton = ContentDialogButton.Close,
        };
        dialog.DataContext = ContentDialogBindStub.Instance;
        await dialog.ShowAsync(cancellationToken).ConfigureAwait(true);
    }

    internal static async Task<string?> ShowPromptOnHostAsync(
        ContentDialogHost host,
        string title,
        string prompt,
        int maxLength,
        string? initialText = null,
        string? primaryText = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(host);
        // The close caption is always the localized Cancel here; only the primary caption can be
        // overridden.
        var (dialog, box) = CreatePrompt(title, prompt, maxLength, primaryText ?? Strings.Common_OK, Strings.Common_Cancel, host);
        if (!string.IsNullOrEmpty(initialText))
        {
            // Prefilled text is selected in full so the first keystroke replaces it. A null or
            // empty initialText leaves the box blank.
            box.Text = initialText;
            box.SelectAll();
        }
        var result = await dialog.ShowAsync(cancellationToken).ConfigureAwait(true);
        return ReadPrompt(result, box);
    }

    /// <summary>
    /// 組出 TextBox + 說明文字 + 確認/取消的 ContentDialog;
    /// host 為 null 用預設 Host,否則用指定 host。
    /// 空值不可確認(Closing 取消)。
    /// </summary>
    private static (ContentDialog Dialog, TextBox Box) CreatePrompt(
        string title,
        string prompt,
        int maxLength,
        string primaryText,
        string closeText,
        ContentDialogHost? host = null)
    {
        // A positive maxLength caps the input. Zero or a negative value maps to 0, which a WPF
        // TextBox treats as no limit, so -5 allows any length.
        var box = new TextBox { MaxLength = maxLength > 0 ? maxLength : 0 };
        var content = new System.Windows.Controls.StackPanel();
        content.Children.Add(new TextBlock
        {
            Text = prompt,
            TextWrapping = System.Windows.TextWrapping.Wrap,
            Margin = new System.Windows.Thickness(0, 0, 0, 12),
        });
        content.Children.Add(box);

        // A null host uses the parameterless constructor, which lets the instance PromptAsync
        // leave placement to the dialog service.
        var dialog = host is null
            ? new ContentDialog()
            : new ContentDialog(host);
        dialog.Title = title;
        dialog.Content = content;
        dialog.PrimaryButtonText = primaryText;
        dialog.CloseButtonText = closeText;
        dialog.IsSecondaryButtonEnabled = false;
        dialog.DefaultButton = ContentDialogButton.Primary;
        dialog.DataContext = ContentDialogBindStub.Instance;
        // Focus is set once the dialog has loaded, so the user can type straight away.
        dialog.Loaded += (_, _) => box.Focus();
        dialog.Closing += (_, e) =>
        {
            // Confirming with an empty or whitespace-only box cancels the closing, so the dialog
            // stays open. Closing through any other button is not blocked. As a result, ReadPrompt
            // sees non-blank text on a Primary result.
            if (e.Result == ContentDialogResult.Primary && string.IsNullOrWhiteSpace(box.Text))
            {
                e.Cancel = true; // 空值不可確認
            }
        };
        return (dialog, box);
    }

    /// <summary>讀提示對話框結果:回 trim 後名稱;取消(或關閉)回 null。</summary>
    private static string? ReadPrompt(ContentDialogResult result, TextBox box) =>
        result == ContentDialogResult.Primary ? box.Text.Trim() : null;
}
