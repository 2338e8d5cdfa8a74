using ZaltaNix.Helpers;
using ZaltaNix.Tests.Services;
using ZaltaNix.Tests.Services2;

namespace ZaltaNix.Tests.Dashboard;

/// <summary>
/// The addresses DashboardPage and MetabasePage open (the pages themselves host WebView2 and do
/// not run here).
/// </summary>
public class DashboardAddressTests
{
    [Fact]
    public async Task Dashboard_SignsInThroughTheTokenLink_AndMetabase_OpensTheAddressItsAuthReturns()
    {
        var settings = FakeSettings.Create(new() { ["ApiEndpoint"] = "https://api.test/", ["ApiToken"] = "tok" });
        var server = ScriptedServer.Json("""{"url":"https://metabase.test/embed/dashboard/abc"}""");

        var dashboard = TokenAuthUrl.Build(settings, "/v2/mobile/user/dashboard");
        var metabase = await server.Api().GetMetabaseAuthAsync(settings.ApiToken);

        Assert.Equal("https://api.test/login/token?token=tok&to=%2Fv2%2Fmobile%2Fuser%2Fdashboard", dashboard);
        Assert.Equal("/api/app/metabase/auth?api_token=tok", server.Requests[0].PathAndQuery);
        Assert.Equal("https://metabase.test/embed/dashboard/abc", metabase.Url);
    }
}
