/*
 * Shows the shared app notification list in a dialog and keeps its empty text and buttons in step
 * with it. The rows bind straight to the service's collection, so changes made through the service
 * show up in the list by themselves. The empty text and button states are worked out only by
 * RefreshChrome, which runs at construction and after mark-all or clear.
 */
using System.Windows;
using System.Windows.Input;
using ZaltaNix.Models;
using ZaltaNix.Services;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.Content;

/// <summary>
/// The in-app notification list. Clicking a notification marks it read and closes the dialog; the
/// caller acts on <see cref="ActivatedNotification"/>.
/// </summary>
public partial class ContentNotificationListDialog : FluentWindow
{
    private readonly AppNotificationService _notifications = AppNotificationService.Shared;

    public ContentNotificationListDialog()
    {
        InitializeComponent();
        NotificationList.ItemsSource = _notifications.Notifications;
        RefreshChrome();
    }

    /// <summary>The notification the user clicked; null when the dialog closed otherwise.</summary>
    public AppNotificationData? ActivatedNotification { get; private set; }

    private void NotificationList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (NotificationList.SelectedItem is not AppNotificationData notification)
            return;
        _notifications.MarkRead(notification.Id);
        ActivatedNotification = notification;
        // Setting DialogResult closes the modal dialog with true. The notification is marked read
        // before that, so the caller gets it already marked.
        DialogResult = true;
    }

    private void MarkAllRead_Click(object sender, RoutedEventArgs e)
    {
        _notifications.MarkAllRead();
        RefreshChrome();
    }

    private void Clear_Click(object sender, RoutedEventArgs e)
    {
        _notifications.Clear();
        RefreshChrome();
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    private void RefreshChrome()
    {
        var any = _notifications.Notifications.Count > 0;
        EmptyText.Visibility = any ? Visibility.Collapsed : Visibility.Visible;
        ClearButton.IsEnabled = any;
        // The list size enables Clear, but only unread items enable Mark all read. A list where
        // every item is read therefore leaves Clear enabled and Mark all read disabled.
        MarkAllReadButton.IsEnabled = _notifications.UnreadCount > 0;
    }
}
