/*
 * Checks that launch shows the home page built from the brand and feature lists the app fetched
 * from the server at start-up.
 */
using DeviceStandIn;
using Xunit;

namespace TorvaNia.Tests
{
    public class StartupTests : AppTest
    {
        [Fact]
        public void LaunchShowsHomePageWithBrandFromServer()
        {
            var screen = Phone.Screen;
            Assert.Contains("Store Locator", screen);
            Assert.Contains("Messages", screen);       // a custom process from the brand's metadata
            Assert.Contains(Server.Requests, r => r.Path.EndsWith("Company/GetBrand"));
            Assert.Contains(Server.Requests, r => r.Path.EndsWith("Company/GetFeatures"));
        }
    }
}
