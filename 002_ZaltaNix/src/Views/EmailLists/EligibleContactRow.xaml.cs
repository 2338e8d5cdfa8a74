using System.Windows.Controls;

namespace ZaltaNix.Views.EmailLists;

/// <summary>One contact (a <c>UserContactEntity</c>) that can be added to an email list.</summary>
public partial class EligibleContactRow : UserControl
{
    public EligibleContactRow() => InitializeComponent();
}
