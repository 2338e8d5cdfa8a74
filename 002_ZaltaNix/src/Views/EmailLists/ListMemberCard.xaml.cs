using System.Windows.Controls;

namespace ZaltaNix.Views.EmailLists;

/// <summary>One subscriber of an email list (a <c>MailcoachSubscriberEntity</c>) in the members list.</summary>
public partial class ListMemberCard : UserControl
{
    public ListMemberCard() => InitializeComponent();
}
