/*
 * Calls the static helpers directly on hand-built input and checks their results. The Api helper
 * builds a genuine Refit ApiException from a status code and a body, so CrmQueryBridge sees server
 * errors in the form Refit raises them. The caption test switches the current culture to invariant
 * and restores it in a finally block, so that a failing assertion cannot leave the culture changed
 * for later tests.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Refit;
using ZaltaNix.Helpers;
using ZaltaNix.Services;

namespace ZaltaNix.Tests.AppLogic;

/// <summary>Rules of the smaller app helpers: network error mapping, credentials, compose copy.</summary>
public class AppHelperRulesTests
{
    [Fact]
    public void ExceptionWalk_FindsMatchesInInnerAndAggregatedExceptions()
    {
        // The TimeoutException sits two levels down, as the inner exception of the second member
        // of an AggregateException. The walk must therefore follow InnerExceptions as well as
        // InnerException.
        var nested = new InvalidOperationException("outer",
            new AggregateException(new ArgumentException("a"), new Exception("b", new TimeoutException())));

        Assert.True(ExceptionWalk.Any(nested, e => e is TimeoutException));
        Assert.False(ExceptionWalk.Any(nested, e => e is HttpRequestException));
        // A null root gives false even for a predicate that accepts everything.
        Assert.False(ExceptionWalk.Any(null, _ => true));
        // A wrapped HttpRequestException is enough to count as a non-fatal network error.
        Assert.True(NonFatalNetworkException.Is(new Exception("wrap", new HttpRequestException())));
    }

    [Fact]
    public void ValidationMessages_OfABodyThatIsAnArray_AreEmpty()
    {
        const string body = """["Name is required"]""";

        // A JSON array is not the object these readers expect, so they yield nothing and do not
        // throw.
        Assert.Empty(ApiValidationMessages.Read(body));
        var field = ApiValidationMessages.ReadField(body, "name");
        Assert.Null(field.Field);
        Assert.Empty(field.Others);
        Assert.Null(HaystackErrorCopy.FirstValidationMessage(body));
    }

    [Fact]
    public async Task CrmQueryBridge_KeepsServerMeaning_NetworkIs503_RestIs500()
    {
        // A 403 from the server is reported as 401.
        Assert.Equal(401, CrmQueryBridge.MapException(await Api(HttpStatusCode.Forbidden, "{\"message\":\"expired\"}")).Status);

        // A 422 becomes 400, and the server's message is carried over into the body.
        var (status, body) = CrmQueryBridge.MapException(await Api(HttpStatusCode.UnprocessableEntity, "{\"message\":\"bad soql\"}"));
        Assert.Equal(400, status);
        Assert.Contains("bad soql", JsonSerializer.Serialize(body));

        // A network failure with no response at all becomes 503.
        Assert.Equal(503, CrmQueryBridge.MapException(new HttpRequestException("offline")).Status);
        // A 404 with an empty body and an unrelated exception both fall through to 500.
        Assert.Equal(500, CrmQueryBridge.MapException(await Api(HttpStatusCode.NotFound, "")).Status);
        Assert.Equal(500, CrmQueryBridge.MapException(new InvalidOperationException("x")).Status);
        // A missing query gets a fixed 400 with an error object, checked here through its
        // serialized JSON.
        Assert.Equal((400, "{\"error\":\"soql is required\"}"),
            (CrmQueryBridge.MissingSoql().Status, JsonSerializer.Serialize(CrmQueryBridge.MissingSoql().Result)));
    }

    [Fact]
    public void LogUploadCredentials_AreBase64OfIdAndSecret_OnlyWhenBothAreSet()
    {
        // The id " app " is trimmed to "app" and joined to the secret with a colon, and the result
        // is Base64 of the UTF-8 bytes.
        Assert.Equal("app:s3cret", Encoding.UTF8.GetString(Convert.FromBase64String(SwiftyBeaverConfiguration.Encode(" app ", "s3cret"))));
        // A secret of only whitespace counts as unset, so the result is an empty string instead of
        // credentials.
        Assert.Equal(string.Empty, SwiftyBeaverConfiguration.Encode("app", " "));
    }

    [Fact]
    public void TemplateBrowser_BrandChoiceRoundTrip_CaptionParts_EmptyStatePrecedence()
    {
        // A whitespace-only brand maps to a choice that converts back to no filter at all, while "
        // Acme " comes back trimmed.
        Assert.Null(SendEmailComposeTemplateBrowserCopy.ToBrandFilterValue(SendEmailComposeTemplateBrowserCopy.ToBrandChoice("  ")));
        Assert.Equal("Acme", SendEmailComposeTemplateBrowserCopy.ToBrandFilterValue(SendEmailComposeTemplateBrowserCopy.ToBrandChoice(" Acme ")));

        var previous = System.Globalization.CultureInfo.CurrentCulture;
        // Under the invariant culture the month name and the date layout in the expected caption
        // are fixed.
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        try
        {
            // The brand and the expiry are joined with " · ", and the whitespace-only third
            // argument adds nothing.
            Assert.Equal("Acme · Expires: Mar 5, 2026", SendEmailComposeTemplateBrowserCopy.FormatCaption("Acme", new DateTime(2026, 3, 5), " "));
            Assert.Equal(string.Empty, SendEmailComposeTemplateBrowserCopy.FormatCaption(null, null, null));
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = previous;
        }

        // Only the second flag differs from the next call. When it is set, the title is No Results
        // and the clear-filters option is shown.
        var filtered = SendEmailComposeTemplateBrowserCopy.ResolveEmpty(false, true, true, "share", SendEmailComposeTemplateBrowserSegment.Recent);
        Assert.Equal(("No Results", true), (filtered.Title, filtered.ShowClearFilters));
        var shareLink = SendEmailComposeTemplateBrowserCopy.ResolveEmpty(false, false, true, "share", SendEmailComposeTemplateBrowserSegment.Recent);
        // When the second flag is cleared, the passed text becomes the description and no
        // clear-filters option is shown.
        Assert.Equal(("share", false), (shareLink.Description, shareLink.ShowClearFilters));
        // With every flag false and no text, the All segment falls back to the No Templates title.
        Assert.Equal("No Templates", SendEmailComposeTemplateBrowserCopy.ResolveEmpty(false, false, false, null, SendEmailComposeTemplateBrowserSegment.All).Title);
    }

    private static async Task<ApiException> Api(HttpStatusCode code, string content)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, "https://api.example/api/salesforce/query");
        var response = new HttpResponseMessage(code) { Content = new StringContent(content, Encoding.UTF8, "application/json"), RequestMessage = request };
        // ApiException.Create reads the status and the body from the response, which gives the
        // bridge the same shape of exception that a failed Refit call would.
        return await ApiException.Create(request, HttpMethod.Post, response, new RefitSettings());
    }
}
