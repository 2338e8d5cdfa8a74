namespace ZaltaNix.Views.Campaigns
{
  /// <summary>
  /// Dialog describing how the campaign engagement score is calculated.
  /// </summary>
  public partial class CampaignEngagementScoreHelpDialog
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="CampaignEngagementScoreHelpDialog"/> class.
    /// </summary>
    public CampaignEngagementScoreHelpDialog() => InitializeComponent();

    /// <summary>
    /// Closing is the only action this dialog offers.
    /// </summary>
    private void Close_Click(object sender, System.Windows.RoutedEventArgs e) => Close();
  }
}
