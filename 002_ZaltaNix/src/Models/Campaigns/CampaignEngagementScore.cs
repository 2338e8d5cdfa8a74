/*
 * Turns a numeric engagement score into a rating band, then into that band's label, range text and
 * brush resource key. It also decides when a campaign has too few recipients or emails for any
 * score. When TryGetSampleShortage returns a value, UnavailableTitle and UnavailableMessage supply
 * the text shown in place of a score.
 */
namespace ZaltaNix.Models.Campaigns;

/// <summary>Band thresholds and copy for engagement scoring.</summary>
public static class CampaignEngagementScore
{
    /// <summary>Minimum recipients and tracked emails before showing a score.</summary>
    public const int MinimumSampleSize = 10;

    public enum SampleSizeShortage
    {
        Recipients,
        EmailsSent,
    }

    /// <summary>
    /// Bands are tested top-down with strict lower bounds. So 90 itself is Good, 90.01 is Excellent
    /// and 15 is Poor. Scores above 100 are Excellent, and negative scores and NaN fail every
    /// comparison and land in Poor.
    /// </summary>
    public static CampaignEngagementRating RatingFor(double score) =>
        score switch
        {
            > 90 => CampaignEngagementRating.Excellent,
            > 70 => CampaignEngagementRating.Good,
            > 40 => CampaignEngagementRating.Fair,
            > 15 => CampaignEngagementRating.BelowAverage,
            _ => CampaignEngagementRating.Poor,
        };

    public static string DisplayName(CampaignEngagementRating rating) =>
        rating switch
        {
            CampaignEngagementRating.Excellent => "Excellent",
            CampaignEngagementRating.Good => "Good",
            CampaignEngagementRating.Fair => "Fair",
            CampaignEngagementRating.BelowAverage => "Below Average",
            CampaignEngagementRating.Poor => "Poor",
            _ => rating.ToString(),
        };

    /// <summary>
    /// The ranges are written in whole numbers. A rating outside the five known values gives an
    /// empty string.
    /// </summary>
    public static string RangeLabel(CampaignEngagementRating rating) =>
        rating switch
        {
            CampaignEngagementRating.Excellent => "91–100",
            CampaignEngagementRating.Good => "71–90",
            CampaignEngagementRating.Fair => "41–70",
            CampaignEngagementRating.BelowAverage => "16–40",
            CampaignEngagementRating.Poor => "0–15",
            _ => "",
        };

    /// <summary>
    /// Out-of-range input is clamped, so 120 shows as 100 and -5 as 0.
    /// </summary>
    public static string DisplayScoreString(double score)
    {
        var clamped = Math.Clamp(score, 0, 100);
        // Prints a whole number when the score is within 0.05 of one, otherwise one decimal. For
        // example, 72.96 prints 73, while 72.94 is 0.06 away from 73 and prints 72.9.
        return Math.Abs(clamped - Math.Round(clamped)) < 0.05
            ? ((int)Math.Round(clamped)).ToString()
            : clamped.ToString("0.0");
    }

    /// <summary>
    /// Recipients are checked before emails, so a campaign short on both reports only Recipients. A
    /// null Metrics counts as zero emails, and exactly 10 of each passes the check.
    /// </summary>
    public static SampleSizeShortage? TryGetSampleShortage(CampaignResponse campaign)
    {
        if (campaign.VerifiedCount < MinimumSampleSize)
            return SampleSizeShortage.Recipients;

        if ((campaign.Metrics?.CreatedCount ?? 0) < MinimumSampleSize)
            return SampleSizeShortage.EmailsSent;

        return null;
    }

    /// <summary>
    /// Unknown ratings fall back to the Poor brush key rather than an empty one.
    /// </summary>
    public static string BrushKey(CampaignEngagementRating rating) =>
        rating switch
        {
            CampaignEngagementRating.Excellent => "MlCampaignEngagementExcellentBrush",
            CampaignEngagementRating.Good => "MlCampaignEngagementGoodBrush",
            CampaignEngagementRating.Fair => "MlCampaignEngagementFairBrush",
            CampaignEngagementRating.BelowAverage => "MlCampaignEngagementBelowAverageBrush",
            CampaignEngagementRating.Poor => "MlCampaignEngagementPoorBrush",
            _ => "MlCampaignEngagementPoorBrush",
        };

    public static string UnavailableTitle(SampleSizeShortage shortage) =>
        shortage switch
        {
            SampleSizeShortage.Recipients => "Not enough recipients",
            SampleSizeShortage.EmailsSent => "Not enough emails",
            _ => "Score unavailable",
        };

    /// <summary>
    /// currentCount comes from the caller and is placed into the text as given. Nothing checks that
    /// it matches the shortage kind.
    /// </summary>
    public static string UnavailableMessage(SampleSizeShortage shortage, int currentCount)
    {
        var minimum = MinimumSampleSize;
        return shortage switch
        {
            SampleSizeShortage.Recipients =>
                $"Engagement scores need at least {minimum} recipients. This campaign has {currentCount}, so a score won’t be calculated.",
            SampleSizeShortage.EmailsSent =>
                $"Engagement scores need at least {minimum} emails. This campaign has {currentCount}, so a score won’t be calculated.",
            _ => "A score isn’t available for this campaign.",
        };
    }
}
