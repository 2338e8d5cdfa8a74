/*
 * Hosts one conversation thread: the page resolves its view model from the app's service container
 * and binds it, and the conversation constructor then attaches the entity and a change callback,
 * loads messages on Loaded and scrolls to the bottom. Both the Send button and the Enter key send
 * through the view model's send command, each guarded by CanSend and followed by a scroll. Any
 * change to the Messages property also queues a scroll. The template picker only fills the
 * composer text and does not send.
 */
using ZaltaNix.Data.Entities;
using ZaltaNix.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZaltaNix.Views.Messaging;

public sealed partial class ConversationDetailPage : Page
{
    public ConversationDetailViewModel ViewModel { get; }
    public int ConversationId { get; }

    public ConversationDetailPage()
    {
        InitializeComponent();
        ViewModel = App.GetService<ConversationDetailViewModel>();
        DataContext = ViewModel;
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so ViewModel and DataContext exist before
    /// Attach runs; ConversationId is set only here, so a page built with the parameterless
    /// constructor keeps 0.
    /// </summary>
    public ConversationDetailPage(SinchConversationEntity conversation,
        Action<SinchConversationEntity>? onConversationChanged) : this()
    {
        ConversationId = conversation.Id;
        ViewModel.Attach(conversation);
        ViewModel.OnConversationChanged = onConversationChanged;

        Loaded += async (_, _) =>
        {
            await ViewModel.InitializeAsync(conversation);
            ScrollToBottom();
        };

        ViewModel.PropertyChanged += (_, e) =>
        {
            // BeginInvoke queues the scroll on the dispatcher instead of running it inside the
            // property change notification.
            if (e.PropertyName == nameof(ConversationDetailViewModel.Messages))
                Dispatcher.BeginInvoke(ScrollToBottom);
        };
    }

    private void ScrollToBottom() => MessagesScroll.ScrollToBottom();

    private async void Send_Click(object sender, RoutedEventArgs e)
    {
        if (!ViewModel.CanSend) return;
        await ViewModel.SendCommand.ExecuteAsync(null);
        ScrollToBottom();
    }

    private async void MessageInput_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter without modifiers sends
        if (e.Key != Key.Return || Keyboard.Modifiers != ModifierKeys.None) return;
        // Enter is marked handled even when CanSend is false, so the key press is not processed
        // further by the input box.
        e.Handled = true;
        if (!ViewModel.CanSend) return;
        await ViewModel.SendCommand.ExecuteAsync(null);
        ScrollToBottom();
    }

    private void Templates_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new TemplatePickerDialog(ViewModel.Conversation.SinchContactId)
        {
            Owner = Window.GetWindow(this)
        };
        // Only a confirmed dialog with non-empty rendered text replaces ComposeText; cancelling
        // leaves the current draft untouched.
        if (dialog.ShowDialog() == true && !string.IsNullOrEmpty(dialog.RenderedContent))
        {
            // Preload composer; user still controls send
            ViewModel.ComposeText = dialog.RenderedContent;
        }
    }
}
