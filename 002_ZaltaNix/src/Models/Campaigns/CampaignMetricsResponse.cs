/*
 * Data model for a campaign's summary metrics, bound by System.Text.Json to snake_case property
 * names, plus helpers that turn a rate into percentage text. Both formatters multiply the rate by
 * 100 and clamp the result to 0–100, so a value above 1 shows as 100 and a negative value shows as
 * 0. FormatRate always keeps one decimal. DisplayPercentString drops the decimal when the value is
 * near a whole number.
 */
using System.Text.Json.Serialization;

namespace ZaltaNix.Models.Campaigns;

/// <summary>
/// Summary metrics for a campaign.
/// </summary>
public sealed class CampaignMetricsResponse
{
    [JsonPropertyName("created_count")]
    public int CreatedCount { get; set; }

    [JsonPropertyName("delivered_count")]
    public int DeliveredCount { get; set; }

    [JsonPropertyName("delivered_rate")]
    public double DeliveredRate { get; set; }

    [JsonPropertyName("open_count")]
    public int OpenCount { get; set; }

    [JsonPropertyName("unique_open_count")]
    public int UniqueOpenCount { get; set; }

    [JsonPropertyName("open_rate")]
    public double OpenRate { get; set; }

    [JsonPropertyName("click_count")]
    public int ClickCount { get; set; }

    [JsonPropertyName("unique_click_count")]
    public int UniqueClickCount { get; set; }

    [JsonPropertyName("click_rate")]
    public double ClickRate { get; set; }

    [JsonPropertyName("unsubscribe_count")]
    public int UnsubscribeCount { get; set; }

    /// <summary>
    /// HasSecondaryMetricActivity reads the unique counts, not the raw unsubscribe, complaint and
    /// failed counts.
    /// </summary>
    [JsonPropertyName("unique_unsubscribe_count")]
    public int UniqueUnsubscribeCount { get; set; }

    [JsonPropertyName("unsubscribe_rate")]
    public double UnsubscribeRate { get; set; }

    [JsonPropertyName("complaint_count")]
    public int ComplaintCount { get; set; }

    [JsonPropertyName("unique_complaint_count")]
    public int UniqueComplaintCount { get; set; }

    [JsonPropertyName("complaint_rate")]
    public double ComplaintRate { get; set; }

    [JsonPropertyName("failed_count")]
    public int FailedCount { get; set; }

    [JsonPropertyName("unique_failed_count")]
    public int UniqueFailedCount { get; set; }

    [JsonPropertyName("failed_rate")]
    public double FailedRate { get; set; }

    /// <summary>
    /// Nullable, unlike the counts and rates, so a missing score stays null instead of reading as
    /// zero.
    /// </summary>
    [JsonPropertyName("engagement_score")]
    public double? EngagementScore { get; set; }

    [JsonPropertyName("metrics_calculated_at")]
    public DateTimeOffset? MetricsCalculatedAt { get; set; }

    [JsonPropertyName("summary_mail_sent_at")]
    public DateTimeOffset? SummaryMailSentAt { get; set; }

    /// <summary>True when unsubscribe, complaint, or failed counts are non-zero.</summary>
    [JsonIgnore]
    public bool HasSecondaryMetricActivity =>
        UniqueUnsubscribeCount > 0 ||
        UniqueComplaintCount > 0 ||
        UniqueFailedCount > 0;

    /// <summary>Formats 0–1 rates as percentage text (e.g. 0.42 → 42.0%).</summary>
    public static string FormatRate(double rate)
    {
        // Clamping bounds the output, e.g. 1.2 gives "100.0%", -0.1 gives "0.0%" and 0.4237 gives
        // "42.4%". The interpolation uses the current culture's decimal separator.
        var percent = Math.Clamp(rate * 100, 0.0, 100.0);
        return $"{percent:0.0}%";
    }

    /// <summary>
    /// Compact 0–100 figure for metric rings (trailing <c>.0</c> stripped, e.g. <c>42</c> or <c>12.5</c>).
    /// Use with a <c>%</c> suffix in UI.
    /// </summary>
    public static string DisplayPercentString(double rate)
    {
        // Same clamp as FormatRate, so out-of-range rates give "0" or "100".
        var p = Math.Clamp(rate * 100, 0.0, 100.0);
        if (p == 0d)
            return "0";
        if (p == 100d)
            return "100";
        // Values within 0.05 of a whole number print as that integer. For example, 0.4199 gives
        // 41.99, which is 0.01 from 42 and so prints as "42". 0.125 gives 12.5 and falls through
        // to "12.5".
        if (Math.Abs(p - Math.Round(p)) < 0.05d)
            return ((int)Math.Round(p)).ToString();
        return p.ToString("0.0");
    }
}
