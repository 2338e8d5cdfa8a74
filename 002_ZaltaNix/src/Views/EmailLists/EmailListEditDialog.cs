/*
 * Dialog for a list's name and description. Save runs the name through the validator and shows its
 * message inline on failure; otherwise it closes with DialogResult true so the caller can read
 * ListName and ListDescription.
 */
using System.Windows;
using ZaltaNix.Helpers;
using Wpf.Ui.Controls;

namespace ZaltaNix.Views.EmailLists;

public partial class EmailListEditDialog : FluentWindow
{
  /// <summary>
  /// Both properties read the text boxes directly, so callers read them after ShowDialog returns.
  /// </summary>
  public string ListName => NameBox.Text;
  public string ListDescription => DescriptionBox.Text;

  public EmailListEditDialog(string title, string name, string? description, bool showPromotionHint = false)
  {
    InitializeComponent();
    Title = title;
    NameBox.Text = name;
    DescriptionBox.Text = description ?? "";
    PromotionHint.IsOpen = showPromotionHint;
    Loaded += (_, _) => NameBox.Focus();
  }

  private void Save_Click(object sender, RoutedEventArgs e)
  {
    var outcome = EmailListNameValidator.Validate(NameBox.Text);
    if (!outcome.IsValid)
    {
      NameErrorText.Text = outcome.ErrorMessage;
      NameErrorText.Visibility = Visibility.Visible;
      return;
    }

    NameErrorText.Text = "";
    NameErrorText.Visibility = Visibility.Collapsed;

    DialogResult = true;
    Close();
  }
}
