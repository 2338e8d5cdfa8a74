using ZaltaNix.Helpers;
using ZaltaNix.Tests.Services;

namespace ZaltaNix.Tests.Dashboard;

/// <summary>
/// The token link DashboardPage opens (the page itself hosts WebView2 and does not run here; MetabasePage asks for its
/// address in its own code-behind, so that call is not tested).
/// </summary>
public class DashboardAddressTests
{
    [Fact]
    public void Dashboard_SignsInThroughTheTokenLink()
    {
        var settings = FakeSettings.Create(new() { ["ApiEndpoint"] = "https://api.test/", ["ApiToken"] = "tok" });

        Assert.Equal("https://api.test/login/token?token=tok&to=%2Fv2%2Fmobile%2Fuser%2Fdashboard",
            TokenAuthUrl.Build(settings, "/v2/mobile/user/dashboard"));
    }
}
