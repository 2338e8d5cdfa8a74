/*
 * The template picker page for the email being composed, sharing the compose page's view model and
 * session. The view model asks the page to close or to show a template's details through events. A
 * details dialog that returns true selects that template through the view model's async command.
 * Each load attaches a viewport helper that reports width changes to the view model and
 * re-initializes from the session. Unloading detaches that helper and cancels pending work.
 */
using System.Windows;
using System.Windows.Controls;
using ZaltaNix.Helpers;
using ZaltaNix.Models.Responses;
using ZaltaNix.ViewModels;

namespace ZaltaNix.Views.Email;

public partial class SendEmailComposeTemplatesPage : Page
{
    private readonly SendEmailComposeViewModel _composeViewModel;
    /// <summary>
    /// Holds the attachment from ListViewportCap.Attach. It is disposed before every new attach, so
    /// repeated loads never leave two attachments reporting widths.
    /// </summary>
    private IDisposable? _listViewport;

    public SendEmailComposeTemplatesViewModel ViewModel { get; }

    public SendEmailComposeTemplatesPage(SendEmailComposeViewModel composeViewModel)
    {
        ArgumentNullException.ThrowIfNull(composeViewModel);

        _composeViewModel = composeViewModel;
        InitializeComponent();
        ViewModel = App.GetService<SendEmailComposeTemplatesViewModel>();
        DataContext = ViewModel;
        ViewModel.RequestClose += CloseEditor;
        ViewModel.RequestShowDetails += OnRequestShowDetails;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        ScreenTracker.SetScreen("email");
        // The constructor already subscribed these handlers, so removing before adding keeps the
        // first load from subscribing them twice.
        ViewModel.RequestClose -= CloseEditor;
        ViewModel.RequestClose += CloseEditor;
        ViewModel.RequestShowDetails -= OnRequestShowDetails;
        ViewModel.RequestShowDetails += OnRequestShowDetails;
        _listViewport?.Dispose();
        _listViewport = ListViewportCap.Attach(this, TemplateViewport, TemplateGrid, ViewModel.UpdateLayoutForWidth);
        await ViewModel.InitializeAsync(_composeViewModel.Session);
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _listViewport?.Dispose();
        _listViewport = null;
        // The handlers are removed on unload and added again in OnLoaded, so once unloaded and
        // reloaded this page still gets close or details requests.
        ViewModel.RequestClose -= CloseEditor;
        ViewModel.RequestShowDetails -= OnRequestShowDetails;
        ViewModel.CancelPendingWork();
    }

    private void Back_Click(object sender, RoutedEventArgs e) => CloseEditor();

    /// <summary>
    /// Writes session changes back to the compose view model before leaving. With no back entry, it
    /// opens a new compose page around the same view model.
    /// </summary>
    private void CloseEditor()
    {
        _composeViewModel.RefreshFromSession();
        _composeViewModel.SchedulePreviewRefresh();
        if (!ShellNavigation.TryGoBack(this, "SendEmailComposeTemplatesPage"))
        {
            ShellNavigation.NavigateTo(
                this,
                new SendEmailComposePage(_composeViewModel),
                "from=TemplatesDone");
        }
    }

    private async void OnRequestShowDetails(ShareTemplateResponse template)
    {
        // The selection state is matched by template id, so the dialog shows "Selected" and blocks
        // reuse for the current template.
        var isSelected = ViewModel.SelectedTemplateId == template.Id;
        var dialog = new SendEmailComposeTemplateDetailsDialog(template, isSelected)
        {
            Owner = Window.GetWindow(this),
        };

        if (dialog.ShowDialog() is not true)
        {
            return;
        }

        // Runs only after the dialog closed with true, which the dialog allows only for a template
        // not yet selected.
        await ViewModel.SelectTemplateCommand.ExecuteAsync(template);
    }
}
