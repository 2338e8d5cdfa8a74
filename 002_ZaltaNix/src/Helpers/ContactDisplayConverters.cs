/*
 * Turns bound values into display values for WPF bindings: a contact-count label and brushes for
 * sent-email status, campaign status and engagement chips. Each brush converter first reduces its
 * input, whatever its type, to a resource key or rating. It then resolves the brush through
 * ResourceBrush.Get with Gray as the second argument. None of them converts back, since
 * ConvertBack throws NotSupportedException.
 */
using System.Globalization;
using System.Windows.Data;
using ZaltaNix.Models.Campaigns;
using ZaltaNix.Models.SentEmails;

namespace ZaltaNix.Helpers;

public sealed class ContactCountLabelConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Any non-int value, null included, counts as zero and reads "0 contacts". A count of 1
        // gets the singular. 1234 reads "1,234 contacts" where the current culture uses comma
        // separators, because the interpolation formats with the current culture rather than the
        // culture argument.
        var count = value is int i ? i : 0;
        return count == 1 ? "1 contact" : $"{count:N0} contacts";
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

public sealed class SentEmailStatusBrushConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Strings go through TryParse before the key lookup. Anything unmatched, null included,
        // takes the key that ChipBrushKey gives for a null status.
        var key = value switch
        {
            SentEmailWebhookResponse webhook => webhook.HistoryChipBrushKey,
            SentEmailStatus status => SentEmailStatusParser.ChipBrushKey(status),
            SentEmailMessageResponse message => SentEmailStatusParser.ChipBrushKey(message.Status),
            string text => SentEmailStatusParser.ChipBrushKey(SentEmailStatusParser.TryParse(text)),
            _ => SentEmailStatusParser.ChipBrushKey(null),
        };
        return ResourceBrush.Get(key, System.Windows.Media.Brushes.Gray);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

public sealed class CampaignStatusBrushConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var key = value switch
        {
            CampaignResponse campaign => CampaignStatusParser.ChipBrushKey(campaign.Status),
            CampaignStatus status => CampaignStatusParser.ChipBrushKey(status),
            string text => CampaignStatusParser.ChipBrushKey(CampaignStatusParser.TryParse(text)),
            _ => CampaignStatusParser.ChipBrushKey(null),
        };
        return ResourceBrush.Get(key, System.Windows.Media.Brushes.Gray);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

public sealed class CampaignEngagementBrushConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only a boxed double goes through RatingFor, so a boxed int or null falls to Poor.
        var rating = value switch
        {
            CampaignEngagementRating r => r,
            double d => CampaignEngagementScore.RatingFor(d),
            _ => CampaignEngagementRating.Poor,
        };
        return ResourceBrush.Get(CampaignEngagementScore.BrushKey(rating), System.Windows.Media.Brushes.Gray);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
