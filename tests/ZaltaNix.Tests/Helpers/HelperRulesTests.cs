/*
 * Tests standalone helper rules through their public static methods. The rules covered are WebVTT
 * and SRT cue parsing and lookup, x-callback deep links and their query parsing, the read-only SQL
 * guard, email list name validation, log URL redaction, campaign status parsing and action gates,
 * pack folder keys, culture-independent analytics timestamps, and PDF bookmark page clamping.
 */
using System.Globalization;
using ZaltaNix.Helpers;
using ZaltaNix.Helpers.Logging;
using ZaltaNix.Models.Campaigns;

namespace ZaltaNix.Tests.Helpers;

public class HelperRulesTests
{
    [Fact]
    public void WebVtt_ParsesCues_SkipsIdsAndBadCues_AndTextAtPicksLaterOverlap()
    {
        // The input includes a numeric cue id, cue settings after the timing, a <b> tag, a timing
        // without hours, and a cue that ends before it starts.
        const string vtt = "WEBVTT\n\n1\n00:00:01.000 --> 00:00:04.500 align:start\n<b>Hello</b>\nworld\n\n"
                         + "00:02.000 --> 00:03.000\nLater\n\n00:05.000 --> 00:04.000\nBackwards\n";

        var cues = WebVttParser.ParseVtt(vtt);

        // The cue that runs backwards is dropped, leaving two cues.
        Assert.Equal(2, cues.Count);
        Assert.Equal(new WebVttParser.Cue(TimeSpan.FromSeconds(1), TimeSpan.FromMilliseconds(4500), "Hello\nworld"), cues[0]);
        // At 2.5 s both cues overlap, and the one that starts later wins.
        Assert.Equal("Later", WebVttParser.TextAt(cues, TimeSpan.FromSeconds(2.5)));
        // The later cue ends at 3 s and is not counted at its end, so the first cue's text is
        // returned.
        Assert.Equal("Hello\nworld", WebVttParser.TextAt(cues, TimeSpan.FromSeconds(3)));
        Assert.Null(WebVttParser.TextAt(cues, TimeSpan.FromMilliseconds(4500)));
        // SRT uses a comma before the fraction, and a one-digit fraction is accepted.
        Assert.Single(WebVttParser.ParseSrt("1\n00:00:01,5 --> 00:00:02,000\nSrt\n"));
    }

    [Theory]
    [InlineData("ZALTANIX://x-callback-url/OPEN-PRESENTATION?presentation_id=12", true, "open-presentation", 12)]
    [InlineData("zaltanix://x-callback-url/open-presentation?presentation_id=0", false, null, null)]
    [InlineData("zaltanix://x-callback-url/open-folder?folder_id=0", false, null, null)]
    [InlineData("zaltanix://x-callback-url/delete-all", false, null, null)]
    [InlineData("https://x-callback-url/open-main", false, null, null)]
    public void DeepLink_AcceptsKnownActionsWithTheirIds(string url, bool ok, string? action, int? presentationId)
    {
        Assert.Equal(ok, XCallbackDeepLink.TryParse(url, out var result));
        Assert.Equal(action, result?.Action);
        Assert.Equal(presentationId, result?.PresentationId);
    }

    [Fact]
    public void DeepLink_CrmContextNeedsKindAndId_QueryKeepsLastValue()
    {
        // Keys match case-insensitively, so crm_related_id=7 overrides the earlier " 42". The key
        // "flag" has no equals sign and maps to an empty string.
        var query = XCallbackDeepLink.ParseQuery("?crm_related_object=Account&CRM_RELATED_ID=%2042&crm_related_id=7&flag&=x");

        Assert.True(XCallbackDeepLink.TryGetCrmContext(query, out var kind, out var id, out var name));
        Assert.Equal(("Account", "7", null), (kind, id, name));
        Assert.Equal(string.Empty, query["flag"]);
        // A kind without an id gives no CRM context.
        Assert.False(XCallbackDeepLink.TryGetCrmContext(XCallbackDeepLink.ParseQuery("crm_related_object=A"), out _, out _, out _));
    }

    [Theory]
    [InlineData("SELECT name, updated_at FROM presentations", true)]
    [InlineData("-- note\nWITH t AS (SELECT 1) SELECT replace(name, 'a', 'b') FROM t", true)]
    [InlineData("SELECT 1; DELETE FROM presentations", false)]
    [InlineData("PRAGMA table_info(x)", false)]
    [InlineData("/* unclosed SELECT 1", false)]
    [InlineData("-- only a comment", false)]
    public void SqlGuard_AllowsOnlyReadQueries(string sql, bool safe)
        => Assert.Equal(safe, PresentationSqliteSqlGuard.IsSafeReadQuery(sql));

    [Fact]
    public void EmailListName_TrimsThenChecksLength()
    {
        static EmailListNameValidator.Outcome V(string name) => EmailListNameValidator.Validate(name);

        Assert.Equal(EmailListNameValidator.OutcomeKind.Empty, V("   ").Kind);
        // "abcd" is four characters once trimmed, which is too short, and a failed outcome carries
        // no TrimmedName. Five characters passes, as "Booth" shows.
        Assert.Equal((EmailListNameValidator.OutcomeKind.TooShort, null), (V("  abcd  ").Kind, V("  abcd  ").TrimmedName));
        Assert.Equal(EmailListNameValidator.OutcomeKind.TooLong, V(new string('x', 101)).Kind);
        Assert.Equal((true, "Booth"), (V("  Booth  ").IsValid, V("  Booth  ").TrimmedName));
        // 100 characters is the longest valid name; 101 is too long.
        Assert.True(V(new string('x', 100)).IsValid);
    }

    [Fact]
    public void LogUrlRedaction_HidesQueryValues()
    {
        // The scheme and host are dropped, and any query is replaced with "?*".
        Assert.Equal("/api/app/login?*", LogUrlRedaction.ForLog("https://host/api/app/login?token=secret"));
        Assert.Equal("/api/users", LogUrlRedaction.ForLog(new Uri("https://host/api/users")));
        Assert.Equal("relative/path?*", LogUrlRedaction.ForLog("relative/path?token=x"));
        // A null URL gives an empty string.
        Assert.Equal("", LogUrlRedaction.ForLog((string?)null));
    }

    [Fact]
    public void CampaignStatus_ParsesNamesAndGatesActions()
    {
        // Parsing ignores case, and an unknown name gives null.
        Assert.Equal(CampaignStatus.Sent, CampaignStatusParser.TryParse("SENT"));
        Assert.Null(CampaignStatusParser.TryParse("bounced"));
        Assert.True(CampaignStatusParser.CanSendImmediately(CampaignStatus.Scheduled));
        Assert.False(CampaignStatusParser.CanCancel(CampaignStatus.Sent));
        Assert.True(CampaignStatusParser.CanDelete(CampaignStatus.Canceled));
        // A null status uses the draft brush key.
        Assert.Equal("MlCampaignStatusDraftBrush", CampaignStatusParser.ChipBrushKey(null));
    }

    [Fact]
    public void PackKey_OfACodeWithASlash_IsOneFolderName()
        => Assert.Equal("Q1_2024", PresentationUpdateStaging.PackKey("Q1/2024", 5));

    [Fact]
    public void SearchAnalyticsStamp_IsGregorianIso8601_UnderAThaiCulture()
    {
        // The culture is restored in finally, so a failure does not leave later tests running
        // under th-TH.
        var previous = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        try
        {
            // th-TH uses the Thai Buddhist calendar by default, so the stamp has to be formatted
            // independently of culture to stay Gregorian, with milliseconds and a Z suffix.
            Assert.Equal("2025-03-04T05:06:07.008Z", PresentationSearchAnalytics.Iso8601FromMilliseconds(1741064767008));
        }
        finally
        {
            CultureInfo.CurrentCulture = previous;
        }
    }

    [Fact]
    public void PdfBookmarkPage_ClampsToTheDocument_AtLeastPageOne()
        => Assert.Equal(1, UserPdfBookmarkPages.ToViewerPage(3, 0));
}
