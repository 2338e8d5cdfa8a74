/*
 * A user control whose constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZaltaNix.Controls;

public partial class EmailListSubscriberRow : UserControl
{
    public EmailListSubscriberRow() => InitializeComponent();
}
